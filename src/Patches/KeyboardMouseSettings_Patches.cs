/*
 * Adds rows to the keyboard settings screen for the mod's input buttons and keeps their labels
 * showing each button's hint. Before the game sets up its key list, a prefix copies an existing
 * binding row for each button not yet listed by name. It registers a new KeySetting that points at
 * the copied key widget and writes the hint into the row's first non-key text. After bindings
 * update, a postfix finds each of these rows by its "ChestChain_" name prefix and writes the hint
 * again. Both patches do nothing until InputBindings reports Ready.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using ValheimChestChain.Input;
namespace ValheimChestChain.Patches
{
    /// <summary>
    /// Clone an existing key-binding row for Jotunn's custom buttons so they show up in Settings -> Controls.
    /// </summary>
    [HarmonyPatch(typeof(Valheim.SettingsGui.KeyboardMouseSettings), nameof(Valheim.SettingsGui.KeyboardMouseSettings.SetupKeys))]
    public static class KeyboardMouseSettings_SetupKeys_Patch
    {
        private static void Prefix(Valheim.SettingsGui.KeyboardMouseSettings __instance)
        {
            // At least one existing binding is needed as a template to copy, so an empty list
            // leaves the screen unchanged.
            if (!InputBindings.Ready || __instance.m_keys == null || __instance.m_keys.Count == 0) return;
            foreach (var button in InputBindings.Buttons)
            {
                // Skipping names already present keeps repeated SetupKeys calls from adding
                // duplicate rows.
                if (button == null || HasKey(__instance, button.Name)) continue;
                TryCloneRow(__instance, button.Name, button.Hint);
            }
        }
        private static bool HasKey(Valheim.SettingsGui.KeyboardMouseSettings settings, string name)
        {
            foreach (var binding in settings.m_keys)
                if (binding != null && binding.m_keyName == name) return true;
            return false;
        }
        private static void TryCloneRow(Valheim.SettingsGui.KeyboardMouseSettings settings, string name, string hint)
        {
            Valheim.SettingsGui.KeySetting source = null;
            // The first entry with a key transform is the template; if no entry has one, nothing
            // is cloned.
            foreach (var binding in settings.m_keys)
                if (binding != null && binding.m_keyTransform != null) { source = binding; break; }
            if (source == null) return;

            RectTransform originalKey = source.m_keyTransform;
            // Walk up from the key binding till the parent holds at least one other key.
            // Cloning that row keeps the same label/key/layout widgets.
            Transform original = originalKey;
            // Climbs until the current node's parent also holds another binding's key, which makes
            // the current node one row among siblings. Example: Key sits under Row, which sits
            // under List with other rows. At Key, the parent Row holds no other key, so it moves
            // up; at Row, the parent List holds other keys, so it stops. If no ancestor qualifies,
            // the climb stops at the root.
            while (original.parent != null && CountOtherKeys(settings, original) == 0)
                original = original.parent;

            GameObject clone = Object.Instantiate(original.gameObject, original.parent);
            // The UpdateBindings postfix finds the row by this prefix.
            clone.name = $"ChestChain_{name}";
            clone.transform.SetAsLastSibling();

            RectTransform newKeyTransform = FindMatching(clone.transform, originalKey, original);
            // Destroying the clone on a failed lookup leaves no row without a registered binding.
            if (newKeyTransform == null) { Object.Destroy(clone); return; }

            settings.m_keys.Add(new Valheim.SettingsGui.KeySetting()
            {
                m_keyName = name,
                m_keyTransform = newKeyTransform,
                m_blockedButtons = new KeyCode[0],
            });

            SetActionLabel(clone.transform, newKeyTransform, hint);
        }
        private static int CountOtherKeys(Valheim.SettingsGui.KeyboardMouseSettings settings, Transform row)
        {
            int count = 0;
            foreach (var other in settings.m_keys)
            {
                if (other == null || other.m_keyTransform == null) continue;
                // Keys inside the candidate row itself are not counted; only keys in its siblings
                // count.
                if (other.m_keyTransform == row || other.m_keyTransform.IsChildOf(row)) continue;
                if (row.parent != null && other.m_keyTransform.IsChildOf(row.parent)) count++;
            }
            return count;
        }
        private static RectTransform FindMatching(Transform cloneRoot, RectTransform originalKey, Transform originalRow)
        {
            // When the key widget itself was copied, the clone root is the new key.
            if (originalRow == originalKey) return cloneRoot.GetComponent<RectTransform>();
            Transform relative = cloneRoot.Find(RelativePath(originalRow, originalKey));
            return relative != null ? relative.GetComponent<RectTransform>() : null;
        }
        private static string RelativePath(Transform root, Transform child)
        {
            var parts = new List<string>();
            // Collects names from the child up to, but not including, the root, then reverses
            // them, giving a path such as "Panel/Key". Transform.Find resolves this path in the
            // clone and returns the first match if sibling names repeat.
            for (Transform current = child; current != null && current != root; current = current.parent)
                parts.Add(current.name);
            parts.Reverse();
            return string.Join("/", parts.ToArray());
        }
        /// <summary>
        /// Changes the clone's label to the Hint: the first text that is not part of the key transform.
        /// </summary>
        public static void SetActionLabel(Transform row, RectTransform keyTransform, string hint)
        {
            if (row == null || string.IsNullOrEmpty(hint)) return;
            TMP_Text[] texts = row.GetComponentsInChildren<TMP_Text>(true);
            foreach (var text in texts)
                if (keyTransform == null || (text.transform != keyTransform && !text.transform.IsChildOf(keyTransform))) { text.text = hint; return; }
        }
    }
    [HarmonyPatch(typeof(Valheim.SettingsGui.KeyboardMouseSettings), nameof(Valheim.SettingsGui.KeyboardMouseSettings.UpdateBindings))]
    public static class KeyboardMouseSettings_UpdateBindings_Patch
    {
        private static void Postfix(Valheim.SettingsGui.KeyboardMouseSettings __instance)
        {
            if (!InputBindings.Ready || __instance.m_keys == null) return;
            foreach (var button in InputBindings.Buttons)
            {
                foreach (var binding in __instance.m_keys)
                {
                    if (binding == null || binding.m_keyName != button.Name || binding.m_keyTransform == null) continue;
                    // A binding whose row has no "ChestChain_" ancestor, such as one of the game's
                    // own rows with a matching name, ends at null and is skipped.
                    Transform row = binding.m_keyTransform;
                    while (row != null && !row.name.StartsWith("ChestChain_")) row = row.parent;
                    if (row != null) KeyboardMouseSettings_SetupKeys_Patch.SetActionLabel(row, binding.m_keyTransform, button.Hint);
                }
            }
        }
    }
}
