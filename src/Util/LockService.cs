/*
 * Flips the quick-stack lock flag on the player-grid item under the mouse, marks the player
 * inventory changed, and shows a center message for the state it had before the flip.
 */
using UnityEngine;

namespace ValheimChestChain.Util
{
    public static class LockService
    {
        public static void TryToggleHovered()
        {
            var player = Player.m_localPlayer;
            var gui = InventoryGui.instance;
            if (player == null || gui == null || gui.m_playerGrid == null) return;

            InventoryElement element = gui.m_playerGrid.GetHoveredElement();
            if (element == null) return;

            ItemDrop.ItemData item = gui.m_playerGrid.GetItem(element.Position);
            if (item == null) return;

            bool before = InventoryUtil.IsCustomLocked(item);
            InventoryUtil.SetCustomLocked(item, !before);
            player.GetInventory().Changed();
            MessageUtil.Center(before ? "Разблокировано" : "Заблокировано");
        }
    }
}
