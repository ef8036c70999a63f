// Stand-in for the Unity engine: colliders and ray queries (a box collider's box in world space through its transform; a
// 2D box in the XY plane at its transform's z, as Unity's 2D physics has it), Input (set by the input device), AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityStub;

namespace UnityEngine
{
    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public partial struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public partial class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        /// <summary>Where the ray enters this collider within maxDistance; a disabled or inactive collider, or a ray starting inside, hits nothing.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !gameObject.activeInHierarchy || !Enter(ray, out float t, out Vector3 normal) || t > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.origin + ray.direction * t, normal = normal, distance = t, collider = this };
            return true;
        }

        /// <summary>Distance along the ray to where it enters the shape (none for a collider without one).</summary>
        internal virtual bool Enter(Ray ray, out float distance, out Vector3 normal) { distance = 0; normal = Vector3.zero; return false; }
    }
    public partial class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center, m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        /// <summary>Slab test in the box's own space (the ray taken through the inverse transform keeps its distances).</summary>
        internal override bool Enter(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            o -= center;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            distance = 0; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float h = Math.Abs(size[i]) / 2;
                if (Math.Abs(d[i]) < 1e-9f) { if (Math.Abs(o[i]) > h) return false; continue; }
                float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; axis = i; }
                far = Math.Min(far, t2);
            }
            if (near > far || near < 0) return false;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0 ? -1 : 1;
            distance = near;
            normal = transform.rotation * n;
            return true;
        }
    }
    public partial class Collider2D : Behaviour
    {
        [SerializeField] private Vector2 m_Offset;
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        /// <summary>Where the ray meets the plane z = transform z inside the shape (turned by the z rotation, scaled by lossyScale x y).</summary>
        internal bool Hit(Ray ray, out float distance, out Vector3 point)
        {
            Vector3 p = transform.position, s = transform.lossyScale;
            distance = Math.Abs(ray.direction.z) < 1e-9f ? -1 : (p.z - ray.origin.z) / ray.direction.z;
            point = ray.origin + ray.direction * distance;
            if (distance < 0 || s.x == 0 || s.y == 0) return false;
            float a = -transform.eulerAngles.z * Mathf.Deg2Rad, x = point.x - p.x, y = point.y - p.y;
            var local = new Vector2(((float)Math.Cos(a) * x - (float)Math.Sin(a) * y) / s.x, ((float)Math.Sin(a) * x + (float)Math.Cos(a) * y) / s.y);
            return Contains(local - offset);
        }

        internal virtual bool Contains(Vector2 local) => false;
    }
    public partial class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        internal override bool Contains(Vector2 local) => Math.Abs(local.x) <= Math.Abs(size.x) / 2 && Math.Abs(local.y) <= Math.Abs(size.y) / 2;
    }

    public sealed partial class Physics2D
    {
        /// <summary>The first enabled 2D collider along the ray within distance.</summary>
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance)
        {
            RaycastHit2D best = default;
            float nearest = float.PositiveInfinity;
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
                if (c.isActiveAndEnabled && c.Hit(ray, out float t, out Vector3 point) && t <= distance && t < nearest)
                {
                    nearest = t;
                    best = new RaycastHit2D { collider = c, point = point };
                }
            return best;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Empty by default; UnityStub.InputDevice sets the pointer and touches.</summary>
    public sealed partial class Input
    {
        internal static Vector3 s_Mouse;
        internal static readonly bool[] s_Held = new bool[3], s_Down = new bool[3], s_Up = new bool[3];
        internal static readonly List<Touch> s_Touches = new List<Touch>();

        public static Vector3 mousePosition => s_Mouse;
        public static bool GetMouseButton(int button) => button < 3 && s_Held[button];
        public static bool GetMouseButtonDown(int button) => button < 3 && s_Down[button];
        public static bool GetMouseButtonUp(int button) => button < 3 && s_Up[button];
        public static int touchCount => s_Touches.Count;
        public static Touch GetTouch(int index) => s_Touches[index];

        /// <summary>End of frame: one-frame states (down/up, ended touches) are cleared; moving touches become stationary.</summary>
        internal static void EndFrame()
        {
            Array.Clear(s_Down, 0, 3); Array.Clear(s_Up, 0, 3);
            s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < s_Touches.Count; i++)
            {
                Touch t = s_Touches[i];
                t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero;
                s_Touches[i] = t;
            }
        }

        internal static void Reset()
        {
            EndFrame();
            Array.Clear(s_Held, 0, 3);
            s_Touches.Clear();
            s_Mouse = Vector3.zero;
        }
    }

    /// <summary>
    /// A bundle file is plain text listing its contents, one per line: "asset: Name" or "scene: Name", each with the
    /// objects, components and field values indented under it (<see cref="BundleContent"/>).
    /// </summary>
    public partial class AssetBundle : Object
    {
        private static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        private readonly List<string> m_Assets = new List<string>();
        private readonly List<string> m_Scenes = new List<string>();
        private readonly Dictionary<string, BundleContent> m_Content = new Dictionary<string, BundleContent>();

        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path), Path.GetFileName(path)) : null;
        public static AssetBundle LoadFromMemory(byte[] binary) => LoadFromMemory(binary, "bundle");
        private static AssetBundle LoadFromMemory(byte[] binary, string name)
        {
            if (binary == null) return null;
            var b = new AssetBundle { m_Name = name };
            foreach (BundleContent entry in BundleContent.Parse(System.Text.Encoding.UTF8.GetString(binary)))
            {
                if (entry.Value.Length == 0) continue;
                if (entry.Kind == "asset") b.m_Assets.Add(entry.Value);
                else if (entry.Kind == "scene") b.m_Scenes.Add(entry.Value);
                else continue;
                b.m_Content[entry.Kind + ":" + entry.Value] = entry;
            }
            if (b.m_Assets.Count == 0 && b.m_Scenes.Count == 0)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
                return null;
            }
            foreach (AssetBundle other in s_Loaded.ToArray())
                if (!other.m_Destroyed && other.m_Assets.SequenceEqual(b.m_Assets) && other.m_Scenes.SequenceEqual(b.m_Scenes))
                {
                    Debug.LogError($"The AssetBundle '{name}' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
            s_Loaded.Add(b);
            foreach (string s in b.m_Scenes)
            {
                BundleContent scene = b.m_Content["scene:" + s];
                if (!Scenes.Exists(s)) Scenes.Register(s, () => BuildScene(scene));
            }
            return b;
        }

        public string[] GetAllScenePaths() => m_Scenes.Select(s => "Assets/" + s + ".unity").ToArray();
        private string Find(string name) =>
            m_Assets.FirstOrDefault(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(("assets/" + a + ".prefab"), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(name), a, StringComparison.OrdinalIgnoreCase));

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            string asset = Find(name);
            return asset == null ? null : Make(asset, type);
        }
        public T[] LoadAllAssets<T>() where T : Object => m_Assets.Select(a => Make(a, typeof(T))).OfType<T>().ToArray();
        /// <summary>
        /// A GameObject asset is a new template of that name with a blank mesh (MeshFilter + MeshRenderer) and the
        /// children, components and field values the bundle lists for it.
        /// </summary>
        private Object Make(string asset, Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return m_Content["asset:" + asset].Build(asset, go =>
                {
                    go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = asset };
                    go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = asset };
                });
            }
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            m_Destroyed = true;
        }
        internal static void ResetAll() => s_Loaded.Clear();

        /// <summary>Creates a bundle scene's root objects, with their components and fields, in the scene being loaded.</summary>
        private static void BuildScene(BundleContent scene)
        {
            foreach (BundleContent root in scene.Lines.Where(l => l.Kind == "child"))
                Instantiate(root.Build(root.Value)).name = root.Value;
        }
    }
}
