/*
 * Keeps each chest's single outgoing link as a ZDOID stored in that chest's own ZDO under one key,
 * and turns those links back into containers and readable chains. SetNext and ClearNext write the
 * key only after ContainerFinder.TryClaimForWrite succeeds. GetNextId reads it and returns None
 * for a chest without network data. ExpandChain and DescribeLink follow links hop by hop through
 * ResolveContainer, and both stop on a repeated ZDO uid so that a cycle cannot loop forever.
 */
using System.Collections.Generic;
using UnityEngine;
using ValheimChestChain.QuickStack;

namespace ValheimChestChain.Linking
{
    public static class ChestLinkStore
    {
        /// <summary>
        /// Changing this string would leave every link already saved in world data under the old
        /// key unread.
        /// </summary>
        public const string NextLinkKey = "ChestChain.Next";

        public static ZDOID GetNextId(Container container)
        {
            var zdo = container?.m_nview?.GetZDO();
            if (zdo == null) return ZDOID.None;
            return zdo.GetZDOID(NextLinkKey);
        }

        public static bool SetNext(Container container, ZDOID nextId)
        {
            if (container?.m_nview == null || !container.m_nview.IsValid()) return false;
            // The claim comes before GetZDO and Set. If it fails, nothing is written and the
            // callers report an ownership failure.
            if (!ContainerFinder.TryClaimForWrite(container)) return false;
            var zdo = container.m_nview.GetZDO();
            if (zdo == null) return false;
            zdo.Set(NextLinkKey, nextId);
            return true;
        }

        public static bool ClearNext(Container container)
        {
            // Clearing writes ZDOID.None rather than removing the key, and GetNextId then reads
            // that as no link.
            return SetNext(container, ZDOID.None);
        }

        public static Container ResolveContainer(ZDOID id)
        {
            // Returns null when the id is None, when the scene does not exist yet, when the id has
            // no live instance in the scene, or when the object found has no Container component.
            if (id.IsNone() || ZNetScene.instance == null) return null;
            var instance = ZNetScene.instance.FindInstance(id);
            if (instance == null) return null;
            return instance.GetComponent<Container>();
        }

        /// <summary>
        /// Example: A links to B, B links to C, and C has no link, so the result is A, B, C. If C
        /// linked back to A, A would be seen again and the walk would stop with A, B, C. A link
        /// target that cannot be resolved ends the list at the last resolved chest.
        /// </summary>
        public static List<Container> ExpandChain(Container start)
        {
            var result = new List<Container>();
            if (start == null) return result;

            var seen = new HashSet<ZDOID>();
            var current = start;

            while (current != null)
            {
                var zdo = current.m_nview?.GetZDO();
                if (zdo == null) break;
                if (!seen.Add(zdo.m_uid))
                {
                    ChestChainPlugin.LogDebug("Link cycle detected at " + current.name);
                    break;
                }

                result.Add(current);
                var nextId = GetNextId(current);
                if (nextId.IsNone()) break;
                current = ResolveContainer(nextId);
            }

            return result;
        }

        // Full chain from 'container' forward, horizontal: "A > B > C".
        // A chest without an outgoing link reads "A > нет".
        // Walks explicitly (not via ExpandChain) so a next-id that points to a
        // chest that can't be resolved still contributes its saved name (or "?")
        // to the label instead of silently truncating the chain. Cycle-safe by
        // zdo uid, and capped at six entries.
        public static string DescribeLink(Container container)
        {
            if (container == null) return "нет сундука";
            var labels = new List<string>(4);
            var seen = new HashSet<ZDOID>();
            Container current = container;
            // The cap is checked before each chest's label is added. A chain can therefore print
            // six resolved chests, plus one saved-name or "?" entry when the sixth chest points at
            // one that cannot be resolved.
            while (current != null && labels.Count < 6)
            {
                var zdo = current.m_nview?.GetZDO();
                if (zdo == null || !seen.Add(zdo.m_uid)) break;
                labels.Add(GetChestLabel(current));
                var nextId = GetNextId(current);
                if (nextId.IsNone()) break;
                var next = ResolveContainer(nextId);
                if (next == null)
                {
                    // Unresolved target: show its saved name (or "?") so the
                    // path reads A > B > ? instead of stopping at B.
                    string lbl = ChestNameStore.Get(nextId);
                    labels.Add(string.IsNullOrEmpty(lbl) ? "?" : lbl);
                    break;
                }
                current = next;
            }
            // The count is zero only when the starting chest has no ZDO, in which case the result
            // falls back to its plain label.
            if (labels.Count == 0) return GetChestLabel(container);
            // One label means the walk stopped after the first chest, usually because that chest
            // has no link, so the no-link suffix is appended.
            if (labels.Count == 1) return labels[0] + " > нет";
            return string.Join(" > ", labels.ToArray());
        }

        public static string GetChestLabel(Container container)
        {
            if (container == null) return "???";
            // A custom name set through ChestNameStore wins. Otherwise the result is m_name, or
            // the GameObject name if m_name is empty, passed through Localization when it exists.
            string userName = ChestNameStore.Get(container);
            if (!string.IsNullOrEmpty(userName)) return userName;
            string prefabName = container.m_name;
            if (string.IsNullOrEmpty(prefabName)) prefabName = container.name;
            if (Localization.instance != null) prefabName = Localization.instance.Localize(prefabName);
            return prefabName;
        }
    }
}
