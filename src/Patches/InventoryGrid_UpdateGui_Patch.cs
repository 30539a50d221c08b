using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using ValheimChestChain.Util;

namespace ValheimChestChain.Patches
{
    // Draws a small lock badge at the top-right corner of every player inventory
    // slot whose item carries the custom lock flag. Only the player's own
    // inventory grid is touched - chest grids are left alone.
    //
    // After each InventoryGrid.UpdateGui(): iterate its m_elements, read the item
    // via grid.GetItem(element.Position), and lazily create one Image badge per
    // slot icon, parented to that icon. Its visibility is toggled on every update.
    //
    // The icon sprite is built procedurally so no asset files are required.
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
    public static class InventoryGrid_UpdateGui_Patch
    {
        /// <summary>
        /// Built once on first use and shared by every badge; HideAndDontSave keeps it alive across
        /// scene loads.
        /// </summary>
        private static Sprite _lockSprite;

        private static void Postfix(InventoryGrid __instance)
        {
            // Only act on the player inventory grid.
            var gui = InventoryGui.instance;
            if (gui == null || __instance != gui.m_playerGrid) return;
            var elements = __instance.m_elements;
            if (elements == null) return;

            for (int i = 0; i < elements.Count; i++)
            {
                InventoryElement el = elements[i];
                if (el == null) continue;
                if (el.m_icon == null) continue;

                // Badges are keyed by the icon's instance id, so a grid that rebuilds its elements
                // gets fresh badges on the new icons.
                int key = el.m_icon.GetInstanceID();
                Image badge;
                // A cached badge that Unity has destroyed compares equal to null, so it is created
                // again instead of being reused.
                if (!Badges.TryGetValue(key, out badge) || badge == null)
                {
                    badge = CreateBadge(el.m_icon.rectTransform);
                    Badges[key] = badge;
                }

                // Unused slots count as unlocked, which hides any badge left over from an item
                // that has since moved.
                ItemDrop.ItemData item = el.m_used ? __instance.GetItem(el.Position) : null;
                bool locked = InventoryUtil.IsCustomLocked(item);
                // The flag is written only when it changes, because this runs on every grid
                // update.
                if (badge.enabled != locked) badge.enabled = locked;
            }
        }

        private static readonly System.Collections.Generic.Dictionary<int, Image> Badges = new System.Collections.Generic.Dictionary<int, Image>();

        private static Image CreateBadge(RectTransform icon)
        {
            var go = new GameObject("ChestChainLock");
            go.transform.SetParent(icon, false);
            var img = go.AddComponent<Image>();
            img.sprite = GetLockSprite();
            // The badge must not catch clicks, or it would block dragging and selecting the item
            // under it.
            img.raycastTarget = false;
            img.color = new Color(1f, 0.85f, 0.2f, 1f);
            var rt = img.rectTransform;
            rt.anchorMin = new Vector2(1f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(1f, 1f);
            rt.sizeDelta = new Vector2(16f, 16f);
            // Pivot and anchor are both top-right, so a positive offset pushes the 16x16 badge 2
            // px out past the icon's corner.
            rt.anchoredPosition = new Vector2(2f, 2f);
            return img;
        }

        // 16x16 pixel-art padlock: a solid ink block for the upper part, an ink
        // outline for the body below it, and a light keyhole slot inside the
        // block. The badge colour tints the whole sprite.
        private static Sprite GetLockSprite()
        {
            if (_lockSprite != null) return _lockSprite;
            var tex = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            tex.hideFlags = HideFlags.HideAndDontSave;
            var pixels = new Color32[16 * 16];
            var ink = new Color32(20, 16, 8, 255);

            // Every pixel call is bounds-checked first.
            void Dot(int x, int y)
            {
                if (x < 0 || y < 0 || x >= 16 || y >= 16) return;
                pixels[y * 16 + x] = ink;
            }

            // Body outline: rows 10 (top) + 13 (bottom), columns 4..11.
            for (int x = 4; x <= 11; x++) { Dot(x, 13); Dot(x, 10); }
            // Together with the row loop above, this gives an outline four rows tall, from row 10
            // through row 13, across columns 4 to 11.
            for (int y = 10; y <= 13; y++) { Dot(4, y); Dot(11, y); }

            // Solid block: rows 1..9, columns 2..13.
            for (int y = 1; y <= 9; y++)
            {
                for (int x = 2; x <= 13; x++)
                {
                    Dot(x, y);
                }
            }

            // Light keyhole: rows 3..6, columns 7..8.
            for (int y = 3; y <= 6; y++)
            {
                // The keyhole is written straight into the array in a light colour, after the
                // solid block is drawn, so it cuts through the ink.
                pixels[y * 16 + 7] = new Color32(255, 220, 80, 255);
                pixels[y * 16 + 8] = new Color32(255, 220, 80, 255);
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            // With 16 pixels per unit, the sprite is one unit square.
            _lockSprite = Sprite.Create(tex, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16f);
            _lockSprite.hideFlags = HideFlags.HideAndDontSave;
            return _lockSprite;
        }
    }
}
