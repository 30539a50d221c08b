/*
 * Turns the link, unlink and show-link hotkeys into edits of, and reports on, the chest chain,
 * working on whichever container the inventory GUI has open. Linking takes two presses, tracked in
 * one static field. The first press remembers the open chest as the source. The second writes the
 * open chest's ZDO id as the source's next link through ChestLinkStore. Each outcome is shown as a
 * centre-screen message, and any failure after the second press drops the pending source so the
 * next press starts over.
 */
using UnityEngine;
using ValheimChestChain.Util;

namespace ValheimChestChain.Linking
{
    public static class ChestLinkService
    {
        /// <summary>
        /// Holds the source chosen by the first link press. It persists across frames and across
        /// closing the chest until a link is written, a link attempt fails, an unlink succeeds, or
        /// ClearPending runs.
        /// </summary>
        private static Container _pendingSource;

        public static void TryToggleLink()
        {
            if (Player.m_localPlayer == null) return;
            var open = GetOpenContainer();
            if (open == null) { MessageUtil.Center("Open a chest to link it"); return; }

            if (_pendingSource == null)
            {
                _pendingSource = open;
                MessageUtil.Center("Источник: " + ChestLinkStore.GetChestLabel(open));
                return;
            }

            // Pressing again on the source itself keeps it pending, so the player can open another
            // chest and press once more.
            if (_pendingSource == open)
            {
                MessageUtil.Center("Choose a different chest for the link");
                return;
            }

            // Both ends are checked again here, because the source may have lost its network view
            // or its access since the first press.
            if (!IsValidLinkTarget(_pendingSource) || !IsValidLinkTarget(open))
            {
                MessageUtil.Center("Cannot link these chests");
                _pendingSource = null;
                return;
            }

            // Both chests need network data before the link can be written.
            var srcZdo = _pendingSource.m_nview.GetZDO();
            var dstZdo = open.m_nview.GetZDO();
            if (srcZdo == null || dstZdo == null)
            {
                MessageUtil.Center("Chest network data missing");
                _pendingSource = null;
                return;
            }

            // Only the source ZDO is written and the destination gets no back-link. Links are
            // therefore one-way, and a new link replaces the source's old one.
            if (!ChestLinkStore.SetNext(_pendingSource, dstZdo.m_uid))
            {
                MessageUtil.Center("Failed to write link (ownership)");
                _pendingSource = null;
                return;
            }

            // Show the full chain from the source, not only the single hop,
            // so the message reads as a coherent "A > B > C" path.
            MessageUtil.Center("Связано: " + ChestLinkStore.DescribeLink(_pendingSource));
            ChestChainPlugin.LogDebug($"Linked {srcZdo.m_uid} -> {dstZdo.m_uid}");
            _pendingSource = null;
        }

        public static void TryUnlinkCurrent()
        {
            var open = GetOpenContainer();
            if (open == null) { MessageUtil.Center("Open a chest to unlink"); return; }
            // This check comes first so that a chest without a link reports that, instead of
            // claiming write ownership just to store None again.
            if (ChestLinkStore.GetNextId(open).IsNone()) { MessageUtil.Center("This chest has no outgoing link"); return; }
            if (!ChestLinkStore.ClearNext(open)) { MessageUtil.Center("Failed to clear link (ownership)"); return; }
            // A successful unlink also drops any pending source, so a half-made link does not
            // survive it.
            _pendingSource = null;
            MessageUtil.Center("Unlinked " + ChestLinkStore.GetChestLabel(open));
        }

        public static void ShowCurrentLink()
        {
            var open = GetOpenContainer();
            if (open == null)
            {
                // With no chest open, the press still shows which chest is waiting as link source.
                if (_pendingSource != null) MessageUtil.Center("Pending link source: " + ChestLinkStore.GetChestLabel(_pendingSource));
                else MessageUtil.Center("Open a chest to inspect its link");
                return;
            }
            MessageUtil.Center("Связь: " + ChestLinkStore.DescribeLink(open));
        }

        public static void ClearPending()
        {
            _pendingSource = null;
        }

        public static bool HasPendingSource => _pendingSource != null;

        private static Container GetOpenContainer()
        {
            if (InventoryGui.instance == null) return null;
            return InventoryGui.instance.m_currentContainer;
        }

        private static bool IsValidLinkTarget(Container container)
        {
            // Access is checked against the local profile's player ID. Player.m_localPlayer is
            // only tested for presence.
            return container != null
                && container.m_nview != null
                && container.m_nview.IsValid()
                && container.GetInventory() != null
                && Player.m_localPlayer != null
                && Game.instance != null
                && container.CheckAccess(Game.instance.GetPlayerProfile().GetPlayerID());
        }
    }
}
