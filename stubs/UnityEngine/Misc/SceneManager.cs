// Stand-in for the Unity engine: UnityEngine.SceneManagement (scene bookkeeping; a registered builder populates a named scene).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityStub;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public partial struct Scene : IEquatable<Scene>
    {
        private readonly string m_Name;
        internal Scene(string name) { m_Name = name; }
        public string name => m_Name;
        public bool isLoaded => m_Name != null && SceneManager.s_Loaded.Contains(m_Name);
        public bool IsValid() => isLoaded;
        public GameObject[] GetRootGameObjects()
        {
            string n = m_Name;
            return Lifecycle.Objects.Where(g => !g.m_Destroyed && !g.m_Template && ReferenceEquals(g.transform.m_Parent, null) && g.m_Scene == n).ToArray();
        }
        public bool Equals(Scene o) => m_Name == o.m_Name;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Name?.GetHashCode() ?? 0;
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    public partial class SceneManager
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        internal const string MainScene = "Main";
        internal static readonly List<string> s_Loaded = new List<string> { MainScene };
        internal static string s_Active = MainScene;
        /// <summary>The scene being built: objects created meanwhile belong to it.</summary>
        internal static string LoadingScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(s_Active);
        public static Scene GetSceneByName(string name) => s_Loaded.Contains(name) ? new Scene(name) : default;

        internal static void Reset()
        {
            s_Loaded.Clear(); s_Loaded.Add(MainScene); s_Active = MainScene; LoadingScene = null;
            sceneLoaded = null;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Scenes.Exists(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (string s in s_Loaded.ToArray()) Unload(s);
            s_Loaded.Remove(sceneName);
            s_Loaded.Add(sceneName);
            if (mode == LoadSceneMode.Single) s_Active = sceneName;
            string prev = LoadingScene;
            LoadingScene = sceneName;
            // The scene's objects are built inside this call, and sceneLoaded fires before it
            // returns, while Unity finishes a LoadScene call on the next frame.
            try { Scenes.Build(sceneName); }
            finally { LoadingScene = prev; }
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
        }

        /// <summary>Loads on the next frame (as Unity does); the operation is done once the scene is built.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Scenes.Exists(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            MainThread.Post(() => { LoadScene(sceneName, mode); op.Finish(); });
            return op;
        }

        public static bool UnloadScene(string sceneName)
        {
            if (!s_Loaded.Contains(sceneName)) return false;
            Unload(sceneName);
            return true;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            if (!s_Loaded.Contains(sceneName)) return null;
            var op = new AsyncOperation();
            MainThread.Post(() => { Unload(sceneName); op.Finish(); });
            return op;
        }

        private static void Unload(string name)
        {
            if (name == DontDestroyScene) return;
            foreach (GameObject go in new Scene(name).GetRootGameObjects()) Lifecycle.DestroyNow(go);
            s_Loaded.Remove(name);
            if (s_Active == name) s_Active = s_Loaded.FirstOrDefault(s => s != DontDestroyScene) ?? MainScene;
        }
    }
}

namespace UnityStub
{
    /// <summary>Scene builders: what a named scene contains (as the built scene file would). The startup scene is "Main".</summary>
    public static class Scenes
    {
        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();

        /// <summary>Registers the builder that creates the objects of scene <paramref name="name"/> when it is loaded.</summary>
        public static void Register(string name, Action build) { lock (s_Builders) s_Builders[name] = build; }
        public static bool Exists(string name) { lock (s_Builders) return s_Builders.ContainsKey(name); }
        public static void Clear() { lock (s_Builders) s_Builders.Clear(); }

        internal static void Build(string name)
        {
            Action b;
            lock (s_Builders) s_Builders.TryGetValue(name, out b);
            b?.Invoke();
        }
    }
}
