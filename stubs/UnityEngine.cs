// Plain stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Rendering): only the members
// that src/ and the example host call. Objects, components and a transform tree live in memory; a frame is
// one static call; there is no renderer, physics engine or GPU behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None }
    public enum FilterMode { Point, Bilinear }
    public enum TextureFormat { RGBA32 = 4 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum KeyCode
    {
        None, Space, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftAlt, RightAlt, LeftControl
    }

    public class Object
    {
        private static int _nextId;
        private int _id = ++_nextId;
        internal bool m_destroyed;
        private string _name;
        public HideFlags hideFlags;

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => _id;

        // A destroyed object compares equal to null, as in Unity.
        private static bool IsNull(Object o) => o is null || o.m_destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => _id;

        internal Object Clone()
        {
            var copy = (Object)MemberwiseClone();
            copy._id = ++_nextId;
            return copy;
        }

        /// <summary>Destroys a GameObject with its children at once, calling OnDestroy on its behaviours.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) { c.gameObject.m_components.Remove(c); c.m_destroyed = true; }
            else if (obj is not null) obj.m_destroyed = true;
        }

        /// <summary>Deep copy of the object, its children and its components' fields.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = original.Copy();
            copy.transform.SetParent(parent, false);
            return copy;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return GameObject.Live.ToList().SelectMany(g => g.m_components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal List<Component> m_components = new List<Component>();
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new RectTransform());
            Live.Add(this);
        }

        public Transform transform => (Transform)m_components[0];

        /// <summary>Creates the component and calls its Awake, private too.</summary>
        public T AddComponent<T>() where T : Component
        {
            // Unity calls OnEnable right after Awake on an enabled behaviour; this stub calls only
            // Awake.
            var component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            component.SendMessage("Awake");
            return component;
        }

        private void Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// There is no active state in this stub, so every descendant counts and includeInactive is
        /// only passed on; in Unity, inactive objects are skipped when it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_components.OfType<T>()
                .Concat(transform.m_children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }

        internal GameObject Copy()
        {
            var copy = (GameObject)Clone();
            copy.m_components = new List<Component>();
            foreach (Component component in m_components) copy.Attach((Component)component.Clone());
            copy.transform.m_parent = null;
            copy.transform.m_children = new List<Transform>();
            Live.Add(copy);
            foreach (Transform child in transform.m_children) child.gameObject.Copy().transform.SetParent(copy.transform, false);
            return copy;
        }

        internal void DestroyTree()
        {
            if (m_destroyed) return;
            foreach (Transform child in transform.m_children.ToList()) child.gameObject.DestroyTree();
            foreach (Component component in m_components.ToList())
            {
                if (component is MonoBehaviour) component.SendMessage("OnDestroy");
                component.m_destroyed = true;
            }
            transform.SetParent(null, false);
            m_destroyed = true;
            Live.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);

        internal void SendMessage(string method)
        {
            // Unity's SendMessage reaches every component on the GameObject and by default logs an
            // error when none has the method. This calls only this component and does nothing when
            // the method is missing.
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, null);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here: setting it never calls OnEnable or OnDisable, as Unity does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>One frame: sets the frame time, calls Update on every live enabled behaviour, ends the key presses.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.unscaledDeltaTime = deltaTime;
            foreach (MonoBehaviour behaviour in FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
            {
                // Unity calls Start once before a behaviour's first Update; this stub never calls
                // Start.
                if (behaviour && behaviour.enabled) behaviour.SendMessage("Update");
            }
            Input.EndFrame();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => m_parent;
        // Rotation and scale are not applied.
        public Vector3 position => (m_parent == null ? Vector3.zero : m_parent.position) + localPosition;
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            newParent?.m_children.Add(this);
            if (worldPositionStays) localPosition = world - (newParent == null ? Vector3.zero : newParent.position);
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.m_parent)
                if (t == other) return true;
            return false;
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.m_children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public void SetAsLastSibling()
        {
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Add(this);
        }

        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition;
    }

    public static class Time
    {
        public static float unscaledDeltaTime;
    }

    /// <summary>Keys are fed by the host: held until released, down only in the frame they went down.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        public static void SetKey(KeyCode key, bool held)
        {
            if (!held) Held.Remove(key);
            else if (Held.Add(key)) Down.Add(key);
        }

        internal static void EndFrame() => Down.Clear();
    }

    public class Collider : Component
    {
    }

    public static class LayerMask
    {
        /// <summary>
        /// The index in this fixed list is the layer number, where Unity reads layer names from the
        /// project's settings.
        /// </summary>
        private static readonly string[] Names = { "Default", "piece", "piece_nonsolid", "static_solid", "vehicle" };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
        }
    }

    public static class Physics
    {
        /// <summary>Live colliders on a layer in the mask whose position lies within the radius.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            // queryTriggerInteraction is ignored, and only each collider's object position is
            // tested. Unity tests each collider's shape against the sphere and can leave triggers
            // out.
            int count = 0;
            foreach (Collider collider in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (count == results.Length) break;
                if ((layerMask & 1 << collider.gameObject.layer) != 0
                    && Vector3.Distance(collider.transform.position, position) <= radius)
                    results[count++] = collider;
            }
            return count;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer
    {
        /// <summary>The mesh's box around the object, set by the host.</summary>
        public Bounds localBounds;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        /// <summary>
        /// Only the object's position moves the box; Unity's bounds also take in rotation and
        /// scale.
        /// </summary>
        public Bounds bounds => new Bounds(localBounds.center + transform.position, localBounds.size);
    }

    public class Texture2D : Object
    {
        private Color32[] _pixels;
        public FilterMode filterMode;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            // The format and mipChain are ignored, and Apply does nothing, where Unity uploads the
            // pixels to the GPU.
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) => _pixels = colors;
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The rect, pivot and pixelsPerUnit are ignored; only the texture is kept.
            return new Sprite { texture = texture };
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 back => new Vector3(0, 0, -1);
        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a - b).sqrMagnitude);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        internal static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        internal Vector3 normalized => this * (1f / MathF.Sqrt(sqrMagnitude));
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>The rotation whose forward is along forward and whose up is as near upwards as it can be.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            Vector3 r = Vector3.Cross(upwards, f).normalized;
            Vector3 u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0)
            {
                float s = MathF.Sqrt(trace + 1f) * 2f;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = MathF.Sqrt(1f + r.x - u.y - f.z) * 2f;
                return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = MathF.Sqrt(1f + u.y - r.x - f.z) * 2f;
                return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float t = MathF.Sqrt(1f + f.z - r.x - u.y) * 2f;
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, 0.25f * t, (r.y - u.x) / t);
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            lo = new Vector3(MathF.Min(lo.x, point.x), MathF.Min(lo.y, point.y), MathF.Min(lo.z, point.z));
            hi = new Vector3(MathF.Max(hi.x, point.x), MathF.Max(hi.y, point.y), MathF.Max(hi.z, point.z));
            center = (lo + hi) * 0.5f;
            size = hi - lo;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }
}
