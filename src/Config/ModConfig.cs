/*
 * Binds every user setting of the mod to a BepInEx config file: six keyboard shortcuts, the
 * quick-stack search radius, three switches for items that must not move, one stacking switch and
 * a debug-log switch. The constructor must run with the plugin's ConfigFile before any entry is
 * read. Each Bind returns the entry with its saved value if the file already holds one, otherwise
 * the default given here. Consumers keep the ConfigEntry objects and read .Value when they need
 * it, so a changed value reaches them without rebuilding this class.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValheimChestChain.Config
{
    public class ModConfig
    {
        /// <summary>
        /// The shortcut entries are handed whole to InputBindings, which wraps them as Valheim
        /// keybinds. InputHandler reads their Value directly only when that registration failed.
        /// </summary>
        public ConfigEntry<KeyboardShortcut> QuickStackKey { get; }
        public ConfigEntry<KeyboardShortcut> LinkChestKey { get; }
        public ConfigEntry<KeyboardShortcut> UnlinkChestKey { get; }
        public ConfigEntry<KeyboardShortcut> ShowLinkKey { get; }
        public ConfigEntry<KeyboardShortcut> LockItemKey { get; }
        public ConfigEntry<KeyboardShortcut> NameChestKey { get; }

        /// <summary>
        /// Radius in world units. The range attached to its description keeps it between 2 and 80,
        /// so a saved 100 is clamped to 80.
        /// </summary>
        public ConfigEntry<float> SearchRadius { get; }
        public ConfigEntry<bool> SkipEquipped { get; }
        /// <summary>
        /// The three section 2 switches are separate opt-outs and all default to true, so out of
        /// the box equipped, hotbar and lock-flagged items are all left in place.
        /// </summary>
        public ConfigEntry<bool> SkipHotbar { get; }
        public ConfigEntry<bool> SkipCustomLocked { get; }
        /// <summary>
        /// When false, quick stack only tops off stacks already in a matching chest. When true,
        /// which is the default, it may also start new stacks there.
        /// </summary>
        public ConfigEntry<bool> AllowEmptySlotsInMatchingChest { get; }
        public ConfigEntry<bool> EnableDebugLogging { get; }

        public ModConfig(ConfigFile config)
        {
            QuickStackKey = config.Bind(
                "1 - General",
                "QuickStackKey",
                new KeyboardShortcut(KeyCode.H),
                "Quick Stack: move matching items into nearby chests. " +
                "Default is H because G opens the vanilla radial menu.");

            LinkChestKey = config.Bind(
                "1 - General",
                "LinkChestKey",
                new KeyboardShortcut(KeyCode.L),
                "While a chest is open: first press selects source, second press links the open chest as next in chain.");

            UnlinkChestKey = config.Bind(
                "1 - General",
                "UnlinkChestKey",
                new KeyboardShortcut(KeyCode.U),
                "While a chest is open: clear its outgoing link.");

            ShowLinkKey = config.Bind(
                "1 - General",
                "ShowLinkKey",
                new KeyboardShortcut(KeyCode.I),
                "While a chest is open: show current outgoing link.");

            LockItemKey = config.Bind(
                "1 - General",
                "LockItemKey",
                new KeyboardShortcut(KeyCode.K),
                "Toggle a lock on the inventory item under the cursor. " +
                "Locked items are not quick-stacked and show a lock icon.");

            NameChestKey = config.Bind(
                "1 - General",
                "NameChestKey",
                new KeyboardShortcut(KeyCode.N),
                "Open the sign-style name box for the open chest, or the chest you are looking at.");

            // This entry uses the ConfigDescription overload because only that overload carries an
            // acceptable-value range. The other entries pass a plain description string.
            SearchRadius = config.Bind(
                "1 - General",
                "SearchRadius",
                20f,
                new ConfigDescription(
                    "Radius around the player used to find chests for Quick Stack.",
                    new AcceptableValueRange<float>(2f, 80f)));

            SkipEquipped = config.Bind(
                "2 - Pinned items",
                "SkipEquipped",
                true,
                "Never move currently equipped items.");

            SkipHotbar = config.Bind(
                "2 - Pinned items",
                "SkipHotbar",
                true,
                "Never move items from the hotbar (first inventory row).");

            SkipCustomLocked = config.Bind(
                "2 - Pinned items",
                "SkipCustomLocked",
                true,
                "Never move items marked with ChestChain lock (custom data flag).");

            AllowEmptySlotsInMatchingChest = config.Bind(
                "3 - Stacking",
                "AllowEmptySlotsInMatchingChest",
                true,
                "If true, create new stacks in a matching chest when existing stacks are full. " +
                "If false, only top off existing stacks.");

            EnableDebugLogging = config.Bind(
                "4 - Debug",
                "EnableDebugLogging",
                false,
                "Write extra debug lines to the BepInEx log.");
        }
    }
}
