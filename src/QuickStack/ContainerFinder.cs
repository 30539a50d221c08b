/*
 * Finds the containers around a point and decides whether the local player may change one.
 * FindNearby runs a non-allocating physics sphere query, maps each collider to its parent
 * Container, drops duplicates and chests whose pivot lies outside the radius, and returns the rest
 * nearest first. The returned list and the buffers are static and reused, so each call overwrites
 * the previous result and a caller must be done with it before calling again. Writers run
 * CanModify and then TryClaimForWrite before touching a container's inventory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimChestChain.QuickStack
{
    public static class ContainerFinder
    {
        /// <summary>
        /// A query reports at most 256 colliders; any further hits inside the sphere are not seen.
        /// </summary>
        private static readonly Collider[] OverlapBuffer = new Collider[256];
        private static readonly List<Container> Result = new List<Container>(16);
        private static readonly HashSet<int> Seen = new HashSet<int>();
        /// <summary>
        /// int.MinValue marks the mask as not yet computed; it is filled on the first call.
        /// </summary>
        private static int _layerMask = int.MinValue;

        public static List<Container> FindNearby(Vector3 position, float radius)
        {
            Result.Clear();
            Seen.Clear();

            if (_layerMask == int.MinValue)
            {
                // Default piece layers covering containers (chest), plus generic solids.
                _layerMask = LayerMask.GetMask("piece", "piece_nonsolid", "Default", "static_solid", "vehicle");
            }

            int count = Physics.OverlapSphereNonAlloc(position, radius, OverlapBuffer, _layerMask, QueryTriggerInteraction.Collide);
            for (int i = 0; i < count; i++)
            {
                Collider col = OverlapBuffer[i];
                if (col == null) continue;
                // One chest can own several colliders, so the same container can turn up more than
                // once here; the id set below removes repeats.
                Container container = col.GetComponentInParent<Container>();
                if (container == null) continue;
                if (!IsUsableContainer(container)) continue;

                int id = container.GetInstanceID();
                if (!Seen.Add(id)) continue;

                // A collider can touch the sphere while the chest's pivot lies outside it; such
                // chests are left out.
                float dist = Vector3.Distance(position, container.transform.position);
                if (dist > radius) continue;

                Result.Add(container);
            }

            if (Result.Count == 0) return Result;

            Result.Sort((a, b) =>
                Vector3.Distance(position, a.transform.position)
                    .CompareTo(Vector3.Distance(position, b.transform.position)));

            return Result;
        }

        public static bool IsUsableContainer(Container container)
        {
            return container != null
                && container.m_nview != null
                && container.m_nview.IsValid()
                && container.GetInventory() != null;
        }

        public static bool CanModify(Container container, Player player)
        {
            if (!IsUsableContainer(container) || player == null || Game.instance == null) return false;

            long playerId = Game.instance.GetPlayerProfile().GetPlayerID();
            if (!container.CheckAccess(playerId)) return false;

            // Ward access is tested at the chest's position without flashing the ward.
            if (!PrivateArea.CheckAccess(container.transform.position, 0f, flash: false, wardCheck: false))
                return false;

            Container current = InventoryGui.instance != null ? InventoryGui.instance.m_currentContainer : null;
            // A chest already in use is refused unless it is the one this player has open.
            if (container.IsInUse() && current != container)
                return false;

            if (container.m_wagon != null && container.m_wagon.InUse() && current != container)
                return false;

            return true;
        }

        public static bool TryClaimForWrite(Container container)
        {
            if (container?.m_nview == null || !container.m_nview.IsValid()) return false;
            // Ownership is read again after ClaimOwnership, and the result reports whether this
            // client now owns the object.
            if (!container.m_nview.IsOwner())
            {
                container.m_nview.ClaimOwnership();
            }
            return container.m_nview.IsOwner();
        }
    }
}
