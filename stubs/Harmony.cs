// Plain stand-in for the one member of Harmony's BepInEx fork that src/ calls and Lib.Harmony lacks.
namespace HarmonyLib
{
    public static class HarmonyForkExtensions
    {
        /// <summary>Removes every patch made by this Harmony instance's Id.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
