/*
 * Intercepts left clicks on the player's own inventory grid: with either Alt key held, clicking an
 * item flips its quick stack lock flag and tells the player, while every other click falls through
 * to the game's normal handling.
 */
using HarmonyLib;
using ValheimChestChain.Util;
using UnityEngine;

namespace ValheimChestChain.Patches
{
    [HarmonyPatch(typeof(InventoryGrid), "OnLeftClick")]
    public static class InventoryGrid_OnLeftClick_Patch
    {
        // Alt + left click toggles the quick stack lock of an item
        private static bool Prefix(InventoryGrid __instance, UIInputHandler clickHandler)
        {
            if (!UnityEngine.Input.GetKey(KeyCode.LeftAlt) && !UnityEngine.Input.GetKey(KeyCode.RightAlt))
                return true;

            // Container grids and clicks with no GUI instance keep their normal behaviour.
            if (InventoryGui.instance == null || __instance != InventoryGui.instance.m_playerGrid)
                return true;

            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null || clickHandler == null)
                return true;

            Vector2i buttonPos = __instance.GetButtonPos(clickHandler.gameObject);
            var item = __instance.GetItem(buttonPos);
            if (item == null)
                return true;

            bool locked = InventoryUtil.IsCustomLocked(item);
            InventoryUtil.SetCustomLocked(item, !locked);

            localPlayer.GetInventory().Changed(true, true);
            // The message reads the old state, so a previously locked item reports "unlocked".
            MessageUtil.Center(locked ? "Item unlocked for Quick Stack" : "Item locked for Quick Stack");
            // Returning false skips the original handler, so the item is not picked up.
            return false;
        }
    }
}
