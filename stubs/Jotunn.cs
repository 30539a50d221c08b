// Plain stand-in for the Jotunn modding library: its logger, button configs and the InputManager that
// registers a button's key with the game's ZInput. The server's version check is not rebuilt.
using System;
using BepInEx.Configuration;
using Jotunn.Configs;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }

    public static class Logger
    {
        public static void LogInfo(object data) => System.Console.Out.WriteLine("[Info] " + data);
        public static void LogError(object data) => System.Console.Out.WriteLine("[Error] " + data);
    }
}

namespace Jotunn.Configs
{
    public class ButtonConfig
    {
        public string Name { get; set; }
        public ConfigEntry<KeyboardShortcut> ShortcutConfig { get; set; }
        public string Hint { get; set; }
        public bool ActiveInGUI { get; set; }
    }
}

namespace Jotunn.Managers
{
    public class InputManager
    {
        public static InputManager Instance { get; } = new InputManager();

        /// <summary>Binds the button's key in ZInput under its name; throws when the name is taken or there is no ZInput.</summary>
        public void AddButton(string modGuid, ButtonConfig buttonConfig)
        {
            if (ZInput.instance == null) throw new InvalidOperationException("ZInput is not ready");
            ZInput.instance.AddButton(buttonConfig.Name, buttonConfig.ShortcutConfig.Value.MainKey);
        }
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, EveryoneMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforce, VersionStrictness strictness)
        {
        }
    }
}

namespace Jotunn.Extensions
{
    // src/ imports this namespace; it calls nothing in it.
    internal static class Unused
    {
    }
}
