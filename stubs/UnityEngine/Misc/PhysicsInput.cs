// Stand-in for the Unity engine: colliders, physics queries (no physics world: rays hit nothing), Input (set by the input device), AssetBundle.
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
        /// <summary>No physics geometry in the stand-in: a ray hits nothing.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
    }
    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
    public partial class Collider2D : Behaviour { }

    public sealed partial class Physics2D
    {
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance) => default;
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

        public string[] GetAllAssetNames() => m_Assets.Select(a => ("assets/" + a + ".prefab").ToLowerInvariant()).ToArray();
        public string[] GetAllScenePaths() => m_Scenes.Select(s => "Assets/" + s + ".unity").ToArray();
        public bool Contains(string name) => Find(name) != null;
        private string Find(string name) =>
            m_Assets.FirstOrDefault(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(("assets/" + a + ".prefab"), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(name), a, StringComparison.OrdinalIgnoreCase));

        public Object LoadAsset(string name) => LoadAsset(name, typeof(GameObject));
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            string asset = Find(name);
            return asset == null ? null : Make(asset, type);
        }
        public Object[] LoadAllAssets() => m_Assets.Select(a => Make(a, typeof(GameObject))).ToArray();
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
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(2, 2) { name = asset };
            if (type == typeof(TextAsset)) return new TextAsset("") { name = asset };
            if (type == typeof(AudioClip)) return AudioClip.Create(asset, 0, 1, 44100, false);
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
