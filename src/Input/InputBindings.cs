/*
 * Registers the mod's hotkeys with Jotunn's InputManager and records whether that worked. Register
 * resets the list and the Ready flag, then adds the six buttons in turn, and sets Ready only after
 * all six went through without an exception. Callers check Ready to choose between IsDown, which
 * polls Valheim's ZInput by button name, and the raw BepInEx shortcut.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;
using ValheimChestChain.Config;

namespace ValheimChestChain.Input
{
    // Registers the six mod hotkeys as real Valheim keybinds via Jotunn
    // InputManager (ButtonConfig wrapping the BepInEx config entries). Registered
    // buttons show up in Valheim's own "Controls" dialog, and plugin code reads
    // them with ZInput.GetButtonDown(name).
    public static class InputBindings
    {
        /// <summary>
        /// Stays false if any Add call throws, even though the buttons added before it may already
        /// be registered with Jotunn.
        /// </summary>
        public static bool Ready { get; private set; }
        public static IReadOnlyList<ButtonConfig> Buttons => _buttons;

        private static readonly List<ButtonConfig> _buttons = new List<ButtonConfig>();

        public const string QuickStackName = "ChestChain_QuickStack";
        public const string LinkName = "ChestChain_Link";
        public const string UnlinkName = "ChestChain_Unlink";
        public const string ShowLinkName = "ChestChain_ShowLink";
        public const string LockItemName = "ChestChain_LockItem";
        public const string NameChestName = "ChestChain_NameChest";

        public static void Register(ModConfig config)
        {
            // Clearing first keeps a second Register call from listing each button twice in
            // Buttons.
            _buttons.Clear();
            Ready = false;
            try
            {
                Add(QuickStackName, "Быстрая раскладка", config.QuickStackKey, activeInGui: true);
                Add(LinkName, "Связать сундук", config.LinkChestKey, activeInGui: true);
                Add(UnlinkName, "Отвязать сундук", config.UnlinkChestKey, activeInGui: true);
                Add(ShowLinkName, "Показать связь", config.ShowLinkKey, activeInGui: true);
                Add(LockItemName, "Замок предмета", config.LockItemKey, activeInGui: true);
                Add(NameChestName, "Имя сундука", config.NameChestKey, activeInGui: true);
                Ready = true;
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogError("Failed to register keybinds: " + ex.Message);
            }
        }

        public static bool IsDown(string name)
        {
            // Returns false while ZInput has not been created yet, rather than calling
            // GetButtonDown before Valheim's input system exists.
            return ZInput.instance != null && ZInput.GetButtonDown(name);
        }

        private static void Add(string name, string hint, ConfigEntry<KeyboardShortcut> shortcut, bool activeInGui)
        {
            var buttonConfig = new ButtonConfig
            {
                Name = name,
                ShortcutConfig = shortcut,
                Hint = hint,
                ActiveInGUI = activeInGui
            };
            // The name passed here is the same string that IsDown later hands to
            // ZInput.GetButtonDown, so the two must match exactly.
            InputManager.Instance.AddButton(ChestChainPlugin.PluginGUID, buttonConfig);
            _buttons.Add(buttonConfig);
        }
    }
}
