/*
 * Item helpers used by quick stack and by the lock toggle. IsPinned uses the config to decide
 * which items stay with the player: equipped items, items in the first grid row, and items
 * carrying the lock flag in m_customData. TryMoveItem either moves the item whole through
 * MoveItemToThis or only tops up matching stacks that have free room. In both cases it reports how
 * many units left the source.
 */
using System.Collections.Generic;
using Jotunn.Extensions;
using UnityEngine;

namespace ValheimChestChain.Util
{
    public static class InventoryUtil
    {
        /// <summary>customData key for a manual QS lock. Locked item = permanent exclusion.</summary>
        public const string LockedCustomDataKey = "ChestChain.Locked";

        public static bool IsPinned(ItemDrop.ItemData item, Player player)
        {
            if (item == null) return true;
            var cfg = ChestChainPlugin.ModConfig;

            if (cfg.SkipEquipped.Value)
            {
                if (item.m_equipped || player.IsItemEquiped(item)) return true;
            }

            // Grid row 0 is treated as the hotbar.
            if (cfg.SkipHotbar.Value && item.m_gridPos.y == 0) return true;

            if (cfg.SkipCustomLocked.Value && IsCustomLocked(item)) return true;

            return false;
        }

        public static bool IsCustomLocked(ItemDrop.ItemData item)
        {
            // Only the value "1" counts as locked; SetCustomLocked writes exactly that value or
            // removes the key.
            return item?.m_customData != null
                && item.m_customData.TryGetValue(LockedCustomDataKey, out string v)
                && v == "1";
        }

        public static void SetCustomLocked(ItemDrop.ItemData item, bool locked)
        {
            if (item == null) return;
            // The dictionary is created on demand, so items without custom data can be locked too.
            if (item.m_customData == null)
                item.m_customData = new Dictionary<string, string>();
            if (locked)
                item.m_customData[LockedCustomDataKey] = "1";
            else
                item.m_customData.Remove(LockedCustomDataKey);
        }

        public static bool IsMatchingStack(ItemDrop.ItemData a, ItemDrop.ItemData b)
        {
            return a != null && b != null && a.IsSameType(b);
        }

        public static bool ContainerHasMatchingItem(Inventory inventory, ItemDrop.ItemData item)
        {
            if (inventory == null || item == null) return false;
            foreach (var existing in inventory.GetAllItems())
            {
                if (IsMatchingStack(existing, item)) return true;
            }
            return false;
        }

        public static bool TryMoveItem(Inventory source, Inventory destination, ItemDrop.ItemData item, bool allowEmptySlots, out int movedAmount)
        {
            movedAmount = 0;
            if (source == null || destination == null || item == null || item.m_stack <= 0) return false;

            int incoming = item.m_stack;

            if (allowEmptySlots)
            {
                // The game chooses where the stack lands. The moved count comes from comparing
                // stack sizes before and after: for example, 50 incoming with 12 still in the
                // source gives 38 moved.
                destination.MoveItemToThis(source, item);
                if (!source.ContainsItem(item))
                {
                    movedAmount = incoming;
                }
                else
                {
                    movedAmount = Mathf.Max(0, incoming - item.m_stack);
                }
                return movedAmount > 0;
            }

            // The loop runs over a copy because merging changes the destination's item list.
            foreach (var existing in new List<ItemDrop.ItemData>(destination.GetAllItems()))
            {
                if (!IsMatchingStack(existing, item)) continue;

                // For example, a max stack of 50 with 30 present leaves 20 free; with 35 in hand,
                // 20 move and 15 are left for the next matching stack.
                int free = existing.m_shared.m_maxStackSize - existing.m_stack;
                if (free <= 0) continue;

                int toTransfer = Mathf.Min(free, item.m_stack);
                if (toTransfer <= 0) continue;

                if (destination.MoveItemToThis(source, item, toTransfer, existing.m_gridPos.x, existing.m_gridPos.y))
                {
                    // When the item has left the source entirely, 0 remain, whatever m_stack still
                    // says.
                    int remaining = source.ContainsItem(item) ? item.m_stack : 0;
                    movedAmount += Mathf.Max(0, incoming - remaining);
                    incoming = remaining;
                    if (incoming <= 0) break;
                }
                // A refused merge is left as the game decided; the next matching stack is tried.
            }

            // Changed is raised once, after all merges, and only when something moved.
            if (movedAmount > 0)
            {
                source.Changed();
                destination.Changed();
            }

            return movedAmount > 0;
        }
    }
}
