/*
 * Draws each chest's stored name as 3D text on the chest itself. Postfixes on Container.Awake and
 * OnDestroyed add chests to and remove them from the static Registered list, and a GetHoverName
 * postfix puts the stored name in the hover text. The component sits on the plugin object and
 * ticks every 0.75 seconds of unscaled time. On each tick, labels of chests farther than 36 units
 * from the player are hidden, and nearer chests go through Apply, which creates, moves or removes
 * one TextMeshPro child per chest, tracked in a Slot. Placement comes from the chest's merged mesh
 * bounds, either flat on a lid or on the front face.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using ValheimChestChain.Linking;

namespace ValheimChestChain.UI
{
    public class ChestSurfaceLabels : MonoBehaviour
    {
        /// <summary>
        /// Compared against sqrMagnitude, so the real limit is 36 * 36 = 1296 squared units.
        /// </summary>
        private const float NearDistance = 36f;
        private const float TickSeconds = 0.75f;

        /// <summary>
        /// The list is static so the Harmony postfixes can register chests without a component
        /// instance.
        /// </summary>
        private static readonly List<Container> Registered = new List<Container>(64);
        private sealed class Slot
        {
            public Container Container;
            public TextMeshPro Label;
            /// <summary>
            /// Shown holds the text last written to Label; when it equals the requested name, Apply
            /// skips the rebuild.
            /// </summary>
            public string Shown;
        }

        /// <summary>
        /// Slots of destroyed or unloaded containers are dropped each tick.
        /// </summary>
        private readonly List<Slot> _slots = new List<Slot>(64);

        private float _timer;
        /// <summary>
        /// Cached for all later calls once a font has been found.
        /// </summary>
        private static TMP_FontAsset _font;

        /// <summary>
        /// A linear scan keeps each container in the list only once.
        /// </summary>
        public static void Register(Container container)
        {
            if (container == null) return;
            for (int i = 0; i < Registered.Count; i++)
            {
                if (Registered[i] == container) return;
            }
            Registered.Add(container);
        }

        public static void Unregister(Container container)
        {
            Registered.Remove(container);
        }

        /// <summary>
        /// Redraws one label at once instead of waiting for the next tick; it does nothing when the
        /// plugin or its component is gone.
        /// </summary>
        public static void Notify(Container container)
        {
            ChestSurfaceLabels labels = ChestChainPlugin.Instance != null
                ? ChestChainPlugin.Instance.GetComponent<ChestSurfaceLabels>()
                : null;
            labels?.RefreshOne(container);
        }

        private void Update()
        {
            // Unscaled time keeps the timer advancing while the game is paused or slowed.
            _timer += Time.unscaledDeltaTime;
            if (_timer < TickSeconds) return;
            _timer = 0f;

            Player player = Player.m_localPlayer;
            if (player == null) return;

            Vector3 pos = player.transform.position;
            float limit = NearDistance * NearDistance;
            // Unity's == null is true for destroyed chests, so their slots are dropped here; their
            // labels were children of the chest and went with it.
            _slots.RemoveAll(s => s.Container == null);

            // The loop runs backwards so RemoveAt does not skip the element after a removed one.
            for (int i = Registered.Count - 1; i >= 0; i--)
            {
                Container container = Registered[i];
                if (container == null) { Registered.RemoveAt(i); continue; }

                // FindSlot creates a slot the first time a chest is seen, including chests that
                // are far away or unnamed.
                Slot slot = FindSlot(container);

                if ((container.transform.position - pos).sqrMagnitude > limit)
                {
                    SetVisible(slot, false);
                    continue;
                }

                Apply(slot, container, ChestNameStore.Get(container));
            }
        }

        private void RefreshOne(Container container)
        {
            if (container == null) return;
            Apply(FindSlot(container), container, ChestNameStore.Get(container));
        }

        private Slot FindSlot(Container container)
        {
            for (int i = 0; i < _slots.Count; i++)
            {
                if (_slots[i].Container == container) return _slots[i];
            }
            var s = new Slot { Container = container };
            _slots.Add(s);
            return s;
        }

        private static void SetVisible(Slot slot, bool visible)
        {
            if (slot?.Label == null) return;
            Renderer r = slot.Label.GetComponent<Renderer>();
            if (r != null) r.enabled = visible;
        }

        /// <summary>
        /// Covers three cases: an empty name removes the label, unchanged text only shows the label
        /// again, and any other text builds or reuses the label, then places and styles it.
        /// </summary>
        private static void Apply(Slot slot, Container container, string name)
        {
            if (slot == null) return;

            if (string.IsNullOrEmpty(name))
            {
                if (slot.Label != null)
                {
                    Destroy(slot.Label.gameObject);
                    slot.Label = null;
                    slot.Shown = null;
                }
                return;
            }

            if (slot.Label != null && slot.Shown == name)
            {
                SetVisible(slot, true);
                return;
            }

            TMP_FontAsset font = GetFont();
            // With no font yet, nothing is drawn and Shown stays unchanged, so the next tick tries
            // again.
            if (font == null) return;

            bool onLid = NameOnLid(container);
            Transform space = container.transform;
            Transform lidT = FindLid(container.transform);
            if (onLid && lidT != null)
                space = lidT;

            // When the chosen parent (lid or chest root) differs from the label's current parent,
            // the old label is destroyed and a new one is made under the right parent.
            if (slot.Label != null && slot.Label.transform.parent != space)
            {
                Destroy(slot.Label.gameObject);
                slot.Label = null;
            }

            if (slot.Label == null)
            {
                GameObject go = new GameObject("ChestChainSurfaceName");
                go.transform.SetParent(space, false);
                slot.Label = go.AddComponent<TextMeshPro>();

                MeshRenderer m = slot.Label.GetComponent<MeshRenderer>();
                if (m != null)
                {
                    m.shadowCastingMode = ShadowCastingMode.Off;
                    m.receiveShadows = true;
                }
            }

            // With no usable mesh bounds, the label keeps its previous transform and text; Shown
            // is not updated, so the next call tries again.
            if (!TryPlace(container, space, lidT, onLid,
                out Vector3 localPos, out Quaternion localRot, out Vector2 size))
            {
                return;
            }

            TextMeshPro label = slot.Label;
            label.transform.localPosition = localPos;
            label.transform.localRotation = localRot;
            label.transform.localScale = Vector3.one;

            label.font = font;
            label.richText = false;
            label.enableWordWrapping = false;
            label.alignment = TextAlignmentOptions.Center;
            label.overflowMode = TextOverflowModes.Ellipsis;
            // Auto-sizing fits the text into sizeDelta at a size between 0.25 and 2.2.
            label.enableAutoSizing = true;
            label.fontSizeMin = 0.25f;
            label.fontSizeMax = 2.2f;
            label.rectTransform.sizeDelta = size;
            // Chests whose name marks them as private or black get pale text; all others get dark
            // brown.
            label.color = UseLightInk(container)
                ? new Color(0.95f, 0.9f, 0.72f, 1f)
                : new Color(0.14f, 0.07f, 0.03f, 1f);
            label.text = name;

            slot.Shown = name;
            SetVisible(slot, true);
        }

        /// <summary>
        /// Only chests whose GameObject name contains "chest_wood" (case-insensitive) get the flat
        /// lid placement.
        /// </summary>
        private static bool NameOnLid(Container container)
        {
            string n = container != null ? container.gameObject.name : "";
            return n.IndexOf("chest_wood", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool UseLightInk(Container container)
        {
            string n = container != null ? container.gameObject.name : "";
            return n.IndexOf("private", System.StringComparison.OrdinalIgnoreCase) >= 0
                || n.IndexOf("black", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns the first descendant, inactive ones included, whose name contains "lid"
        /// (case-insensitive), in GetComponentsInChildren order; the root itself is skipped.
        /// </summary>
        private static Transform FindLid(Transform root)
        {
            Transform[] all = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < all.Length; i++)
            {
                Transform t = all[i];
                if (t == root) continue;
                if (t.name.IndexOf("lid", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    return t;
            }
            return null;
        }

        /// <summary>
        /// Works in the parent's local space. In lid mode, renderers under the lid count and the
        /// text lies 0.012 above the top, centred. In front mode, lid renderers are excluded and
        /// the text sits 0.012 in front of max z, at 38% of the height.
        /// </summary>
        private static bool TryPlace(
            Container container, Transform parent,
            Transform lid, bool onLid,
            out Vector3 localPos, out Quaternion localRot, out Vector2 size)
        {
            localPos = Vector3.zero;
            localRot = Quaternion.identity;
            size = new Vector2(0.6f, 0.2f);

            MeshRenderer[] meshes = parent.GetComponentsInChildren<MeshRenderer>(true);
            bool any = false;
            Bounds merged = new Bounds(Vector3.zero, Vector3.zero);

            for (int i = 0; i < meshes.Length; i++)
            {
                MeshRenderer mr = meshes[i];
                if (mr == null) continue;
                // The label's own renderer is skipped so an existing label does not enlarge the
                // bounds it is placed by.
                if (mr.GetComponent<TextMeshPro>() != null) continue;
                bool inLid = lid != null && mr.transform.IsChildOf(lid);
                if (!onLid && inLid) continue;
                Encapsulate(parent, mr.bounds, ref merged, ref any);
            }

            if (!any) return false;

            if (onLid)
            {
                localPos = new Vector3(
                    merged.center.x,
                    merged.max.y + 0.012f,
                    merged.center.z);
                // Makes the text lie flat, facing up (its readable side is -Z).
                localRot = Quaternion.LookRotation(Vector3.down, Vector3.back);
                // For example, a lid 1.0 wide and 0.5 deep gives a text box of 0.7 by 0.21.
                size = new Vector2(
                    Mathf.Clamp(merged.size.x * 0.7f, 0.35f, 1.3f),
                    Mathf.Clamp(merged.size.z * 0.42f, 0.16f, 0.55f));
                return true;
            }

            localPos = new Vector3(
                merged.center.x,
                merged.min.y + merged.size.y * 0.38f,
                merged.max.z + 0.012f);
            // Turns the readable side (-Z) out of the front face.
            localRot = Quaternion.LookRotation(Vector3.back, Vector3.up);
            // For example, a body 1.0 wide and 0.8 tall gives a text box of 0.62 by 0.176.
            size = new Vector2(
                Mathf.Clamp(merged.size.x * 0.62f, 0.35f, 1.2f),
                Mathf.Clamp(merged.size.y * 0.22f, 0.12f, 0.32f));
            return true;
        }

        /// <summary>
        /// Transforms all eight corners of the world-space box into space's local frame and grows
        /// localBounds around them. The first corner seeds the bounds through any, so the
        /// zero-sized starting Bounds at the origin is never included.
        /// </summary>
        private static void Encapsulate(Transform space, Bounds worldBounds, ref Bounds localBounds, ref bool any)
        {
            Vector3 center = worldBounds.center;
            Vector3 ext = worldBounds.extents;
            for (int sx = -1; sx <= 1; sx += 2)
            for (int sy = -1; sy <= 1; sy += 2)
            for (int sz = -1; sz <= 1; sz += 2)
            {
                Vector3 corner = center + Vector3.Scale(ext, new Vector3(sx, sy, sz));
                Vector3 localCorner = space.InverseTransformPoint(corner);
                if (!any)
                {
                    localBounds = new Bounds(localCorner, Vector3.zero);
                    any = true;
                }
                else
                {
                    localBounds.Encapsulate(localCorner);
                }
            }
        }

        /// <summary>
        /// Takes the font of the first sign in the scene that has one, and otherwise the
        /// inventory's container-name font; when neither exists it returns null and the search is
        /// repeated on the next call.
        /// </summary>
        private static TMP_FontAsset GetFont()
        {
            if (_font != null) return _font;

            Sign[] signs = UnityEngine.Object.FindObjectsByType<Sign>(FindObjectsSortMode.None);
            for (int i = 0; i < signs.Length; i++)
            {
                if (signs[i] == null || signs[i].m_textWidget == null) continue;
                if (signs[i].m_textWidget.font != null)
                {
                    _font = signs[i].m_textWidget.font;
                    return _font;
                }
            }

            InventoryGui gui = InventoryGui.instance;
            if (gui != null && gui.m_containerName != null && gui.m_containerName.font != null)
                _font = gui.m_containerName.font;

            return _font;
        }
    }

    /// <summary>
    /// Every container that wakes is registered, named or not; Update skips the unnamed ones in
    /// Apply.
    /// </summary>
    [HarmonyPatch(typeof(Container), nameof(Container.Awake))]
    public static class Container_Awake_LabelPatch
    {
        private static void Postfix(Container __instance)
        {
            ChestSurfaceLabels.Register(__instance);
        }
    }

    /// <summary>
    /// OnDestroyed removes the chest from the list right away; destroyed entries that stay in the
    /// list are also pruned in Update.
    /// </summary>
    [HarmonyPatch(typeof(Container), nameof(Container.OnDestroyed))]
    public static class Container_OnDestroyed_LabelPatch
    {
        private static void Postfix(Container __instance)
        {
            ChestSurfaceLabels.Unregister(__instance);
        }
    }

    /// <summary>
    /// The game's own hover name is kept when the stored name is empty or missing.
    /// </summary>
    [HarmonyPatch(typeof(Container), nameof(Container.GetHoverName))]
    public static class Container_GetHoverName_Patch
    {
        private static void Postfix(Container __instance, ref string __result)
        {
            string name = ChestNameStore.Get(__instance);
            if (!string.IsNullOrEmpty(name))
                __result = name;
        }
    }
}
