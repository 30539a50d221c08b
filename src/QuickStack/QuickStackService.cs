/*
 * Runs one quick-stack pass for the local player. Each item that is not pinned is pushed into
 * nearby modifiable containers that already hold a matching item, and into the chests chained to
 * them. Containers come from ContainerFinder.FindNearby, chains from ChestLinkStore.ExpandChain,
 * and the transfer itself from InventoryUtil.TryMoveItem. Each container that received items is
 * saved once at the end, and a center message reports the total count.
 */
using System.Collections.Generic;
using ValheimChestChain.Linking;
using ValheimChestChain.Util;

namespace ValheimChestChain.QuickStack
{
    public static class QuickStackService
    {
        public static void TryQuickStack()
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.IsTeleporting()) return;

            Inventory playerInventory = player.GetInventory();
            if (playerInventory == null) return;

            float radius = ChestChainPlugin.ModConfig.SearchRadius.Value;
            bool allowEmpty = ChestChainPlugin.ModConfig.AllowEmptySlotsInMatchingChest.Value;

            List<Container> nearby = ContainerFinder.FindNearby(player.transform.position, radius);
            ChestChainPlugin.LogDebug($"QuickStack: found {nearby.Count} containers in radius {radius}");

            // The loop runs over a copy because moving items changes the player's inventory while
            // the loop is running.
            var snapshot = new List<ItemDrop.ItemData>(playerInventory.GetAllItems());
            int totalMoved = 0;
            var touched = new HashSet<Container>();

            foreach (var item in snapshot)
            {
                if (item == null || item.m_stack <= 0) continue;
                if (InventoryUtil.IsPinned(item, player)) continue;
                if (!playerInventory.ContainsItem(item)) continue;

                List<Container> seeds = FindSeedContainers(nearby, item, player);
                if (seeds.Count == 0) continue;

                // Expand from every nearby seed; containers already visited for this stack are skipped.
                var processed = new HashSet<ZDOID>();
                // processed is keyed by ZDO id, so a chest reached from two seeds, or listed twice
                // across chains, gets only one attempt for this item.
                foreach (Container seed in seeds)
                {
                    // The loop stops once the whole stack is gone; after a partial move m_stack is
                    // smaller and the next container is tried.
                    if (!playerInventory.ContainsItem(item) || item.m_stack <= 0) break;
                    List<Container> expanded = ChestLinkStore.ExpandChain(seed);
                    foreach (Container container in expanded)
                    {
                        if (!playerInventory.ContainsItem(item) || item.m_stack <= 0) break;
                        ZDO zdo = container.m_nview != null ? container.m_nview.GetZDO() : null;
                        // Containers without a ZDO are not tracked in processed and can be tried
                        // again.
                        if (zdo != null && !processed.Add(zdo.m_uid)) continue;

                        if (TryDepositInto(container, player, playerInventory, item, allowEmpty, out int moved))
                        {
                            touched.Add(container);
                            totalMoved += moved;
                        }
                    }
                }
            }

            // Saving waits until all items are done, so a container filled by several items is
            // saved only once.
            foreach (var container in touched)
            {
                container.Save();
            }

            if (totalMoved > 0)
            {
                // The count is in units, not stacks: for example, 20 wood and 5 stone moved gives
                // "Quick Stack: 25 items".
                MessageUtil.Center($"Quick Stack: {totalMoved} items");
            }
            else
            {
                MessageUtil.Center("Quick Stack: nothing to store");
            }
        }

        private static bool TryDepositInto(
            Container container,
            Player player,
            Inventory playerInventory,
            ItemDrop.ItemData item,
            bool allowEmptySlots,
            out int moved)
        {
            moved = 0;
            if (!ContainerFinder.CanModify(container, player)) return false;

            if (!ContainerFinder.TryClaimForWrite(container))
            {
                ChestChainPlugin.LogDebug("Could not claim ownership for " + container.name);
                return false;
            }

            Inventory containerInventory = container.GetInventory();
            if (containerInventory == null) return false;

            bool hasMatch = InventoryUtil.ContainerHasMatchingItem(containerInventory, item);
            // With allowEmptySlots on, a chained chest without a matching stack can still take the
            // item into empty slots.
            if (!hasMatch && !allowEmptySlots) return false;

            if (!InventoryUtil.TryMoveItem(playerInventory, containerInventory, item, allowEmptySlots, out moved))
                return false;

            if (moved <= 0) return false;

            return true;
        }

        /// <summary>
        /// Seeds are the modifiable nearby containers that already hold a matching item, kept in
        /// the nearest-first order of nearby.
        /// </summary>
        private static List<Container> FindSeedContainers(List<Container> nearby, ItemDrop.ItemData item, Player player)
        {
            var seeds = new List<Container>();

            foreach (Container candidate in nearby)
            {
                if (!ContainerFinder.CanModify(candidate, player)) continue;
                Inventory inv = candidate.GetInventory();
                if (InventoryUtil.ContainerHasMatchingItem(inv, item))
                    seeds.Add(candidate);
            }

            return seeds;
        }
    }
}
