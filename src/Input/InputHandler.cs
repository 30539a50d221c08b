using System;
using BepInEx.Configuration;
using UnityEngine;
using ValheimChestChain.Config;
using ValheimChestChain.UI;

namespace ValheimChestChain.Input
{
    public class InputHandler : MonoBehaviour
    {
        private ModConfig _config;
        private Action _onQuickStack;
        private Action _onLink;
        private Action _onUnlink;
        private Action _onShowLink;
        private Action _onLockItem;

        /// <summary>
        /// The name-chest action is not passed in; Update calls ChestRename directly.
        /// </summary>
        public void Init(ModConfig config, Action onQuickStack,
                         Action onLink, Action onUnlink, Action onShowLink, Action onLockItem)
        {
            _config = config;
            _onQuickStack = onQuickStack;
            _onLink = onLink;
            _onUnlink = onUnlink;
            _onShowLink = onShowLink;
            _onLockItem = onLockItem;
        }

        private void Update()
        {
            if (_config == null || Player.m_localPlayer == null) return;

            // Never steal keystrokes while the console, chat or a text input
            // field has focus: typing a chest name would otherwise toggle links,
            // rename again, or trigger quick-stack mid-word.
            try
            {
                // If any of these checks throws, this frame's input is skipped rather than
                // possibly firing actions while the player types.
                if (Console.instance != null && Console.IsVisible()) return;
                if (Chat.instance != null && Chat.instance.HasFocus()) return;
                if (TextInput.IsVisible()) return;
            }
            catch { return; }

            // Each key is checked on its own, so several actions can fire in the same frame, in
            // this order.
            if (WasPressed(_config.QuickStackKey, InputBindings.QuickStackName)) _onQuickStack?.Invoke();
            if (WasPressed(_config.LinkChestKey, InputBindings.LinkName)) _onLink?.Invoke();
            if (WasPressed(_config.UnlinkChestKey, InputBindings.UnlinkName)) _onUnlink?.Invoke();
            if (WasPressed(_config.ShowLinkKey, InputBindings.ShowLinkName)) _onShowLink?.Invoke();
            if (WasPressed(_config.LockItemKey, InputBindings.LockItemName)) _onLockItem?.Invoke();
            if (WasPressed(_config.NameChestKey, InputBindings.NameChestName)) ChestRename.TryOpen();
        }

        // Poll Valheim's own registered keybind (visible in Controls menu,
        // remappable in-game) when available; fall back to raw BepInEx config
        // entry if Jotunn registration failed.
        private static bool WasPressed(ConfigEntry<KeyboardShortcut> shortcut, string buttonName)
        {
            if (InputBindings.Ready) return InputBindings.IsDown(buttonName);
            // KeyboardShortcut.IsDown is true only on the frame the main key goes down with all
            // its modifiers held.
            return shortcut != null && shortcut.Value.IsDown();
        }
    }
}
