// Stand-in for the Unity engine: Resources (text assets from Resources/ beside the program, prefabs from UnityStub.Prefabs), PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityStub;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    public partial class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        /// <summary>
        /// Reading asset before the load finishes gives null in this stub, whereas Unity stalls to
        /// complete the load and returns the asset.
        /// </summary>
        public Object asset => isDone ? m_Asset : null;
    }

    public sealed partial class Resources
    {
        private static readonly string[] ImageExt = { ".png", ".jpg", ".jpeg" };
        private static readonly string[] AudioExt = { ".wav", ".mp3", ".ogg" };

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        private static string FindFile(string path, IEnumerable<string> exts)
        {
            string full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, name + ".*").Concat(File.Exists(full) ? new[] { full } : new string[0])
                .Where(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name)
                .Where(f => !f.EndsWith(".meta"))
                .OrderBy(f => exts == null || exts.Contains(Path.GetExtension(f).ToLowerInvariant()) ? 0 : 1)
                .FirstOrDefault(f => exts == null || exts.Contains(Path.GetExtension(f).ToLowerInvariant()));
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = Prefabs.Get(path);
                if (go != null) return type == typeof(GameObject) || type == typeof(Object) ? go : go.GetComponent(type);
                if (type != typeof(Object)) return null;
            }
            if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
            {
                string f = FindFile(path, ImageExt);
                if (f == null) return null;
                var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(f) };
                tex.LoadImage(File.ReadAllBytes(f));
                return type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : (Object)tex;
            }
            if (type == typeof(AudioClip))
            {
                string f = FindFile(path, AudioExt);
                // The file's audio is never read: the clip comes from AudioClip.Create with 44100
                // samples, one channel, at 44100 Hz, unlike Unity, which loads the clip's real
                // sound data.
                return f == null ? null : AudioClip.Create(Path.GetFileNameWithoutExtension(f), 44100, 1, 44100, false);
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string f = FindFile(path, null);
                if (f == null) return null;
                return new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) };
            }
            // Any other type, such as Material, gives null in this stub, though Unity can load
            // assets of those types from Resources.
            return null;
        }

        /// <summary>Loads on a later frame, as Unity does.</summary>
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var req = new ResourceRequest();
            MainThread.Post(() => { req.m_Asset = Load(path, type); req.Finish(); });
            return req;
        }

        /// <summary>
        /// Nothing is unloaded here; the operation is simply finished at once, unlike Unity, which
        /// frees assets no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }

    /// <summary>Preferences persisted to a file (prefs.txt) under the stand-in's data folder.</summary>
    public sealed partial class PlayerPrefs
    {
        private static Dictionary<string, string> s_Values;
        private static string FilePath => Path.Combine(Settings.Data, "prefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) s_Values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return s_Values;
            }
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        private static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        internal static void Reload() { lock (typeof(PlayerPrefs)) s_Values = null; }

        /// <summary>
        /// Each set writes the whole file straight away, while Unity keeps changes in memory until
        /// Save or the application quits.
        /// </summary>
        public static void SetString(string key, string value) { lock (typeof(PlayerPrefs)) { Values[key] = value ?? ""; Save(); } }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static bool HasKey(string key) { lock (typeof(PlayerPrefs)) return Values.ContainsKey(key); }
        public static void Save()
        {
            lock (typeof(PlayerPrefs))
            {
                Directory.CreateDirectory(Settings.Data);
                File.WriteAllLines(FilePath, Values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
            }
        }
    }
}

namespace UnityStub
{
    using UnityEngine;

    /// <summary>Prefabs by resource path, as a Unity build holds them under Resources/.</summary>
    public static class Prefabs
    {
        private static readonly Dictionary<string, GameObject> s_Templates = new Dictionary<string, GameObject>();

        /// <summary>Makes a new template root (outside the scene, no lifecycle) to build a prefab on.</summary>
        public static GameObject New(string name) => new GameObject(name, true);

        /// <summary>
        /// Registers <paramref name="template"/> as the prefab at <paramref name="resourcePath"/>. A scene object is moved out
        /// of the scene (its hierarchy stops receiving messages); better build it with <see cref="New"/>.
        /// </summary>
        public static void Register(string resourcePath, GameObject template)
        {
            Transform root = template.transform.root;
            if (!root.gameObject.m_Template)
            {
                template.transform.SetParent(null, false);
                Lifecycle.ChangeLive(template, () => template.m_Template = true);
            }
            s_Templates[resourcePath] = template;
        }

        /// <summary>The template registered at the path, or null.</summary>
        public static GameObject Get(string resourcePath) =>
            s_Templates.TryGetValue(resourcePath, out GameObject go) && go ? go : null;

        public static void Clear() => s_Templates.Clear();
    }
}
