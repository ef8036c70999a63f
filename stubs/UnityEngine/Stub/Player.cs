// Stand-in for the Unity engine: the player loop driver (frames, Start/Update/LateUpdate, coroutines, destroys; stdin run loop).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace UnityStub
{
    /// <summary>Runs Unity's player loop: one frame per <see cref="Step"/>, simulated time.</summary>
    public static class Player
    {
        /// <summary>Simulated seconds per frame (Time.deltaTime at timeScale 1); also the wall-clock pacing of <see cref="Run"/>.</summary>
        public static float FrameTime { get; set; } = 1f / 30f;

        /// <summary>True once Application.Quit() was called (or the `quit` verb typed).</summary>
        public static bool QuitRequested => Application.s_Quit;

        /// <summary>Runs one frame: Start for new behaviours, Update, Invoke, coroutines, LateUpdate, destroys, end-of-frame.</summary>
        public static void Step()
        {
            MainThread.Claim();
            Time.Advance(FrameTime);
            MainThread.RunPending();
            RunStarts();
            foreach (MonoBehaviour mb in Lifecycle.Behaviours.ToArray())
                if (Running(mb)) Lifecycle.CallMessage(mb, "Update");
            Lifecycle.RunInvokes();
            Coroutines.Run();
            RunStarts();
            foreach (MonoBehaviour mb in Lifecycle.Behaviours.ToArray())
                if (Running(mb)) Lifecycle.CallMessage(mb, "LateUpdate");
            Lifecycle.RunDestroys();
            Coroutines.RunEndOfFrame();
            Input.EndFrame();
        }

        private static bool Running(MonoBehaviour mb) => mb.m_Started && mb.m_OnEnabled && !mb.m_Destroyed;

        private static void RunStarts()
        {
            bool again = true;
            while (again)
            {
                again = false;
                foreach (MonoBehaviour mb in Lifecycle.Behaviours.ToArray())
                {
                    if (mb.m_Started || !mb.m_OnEnabled || mb.m_Destroyed) continue;
                    mb.m_Started = true;
                    again = true;
                    // As in Unity, a behaviour gets OnApplicationPause(false) as it starts, after Awake.
                    Lifecycle.CallByName(mb, "OnApplicationPause", false, out _);
                    if (Lifecycle.CallMessage(mb, "Start") is System.Collections.IEnumerator e && mb.m_GameObject.IsLive)
                        Coroutines.Start(mb, e);
                }
            }
        }

        /// <summary>Steps frames until <paramref name="condition"/> holds or <paramref name="timeoutSeconds"/> of wall time pass.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.Elapsed.TotalSeconds > timeoutSeconds) return condition();
                Step();
                if (HttpJob.InFlight > 0) Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Steps <paramref name="frames"/> frames.</summary>
        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

        /// <summary>
        /// The example's loop: reads lines from standard input on a background thread, executes one line between two
        /// frames (<see cref="InputDevice.Execute"/>), and runs frames paced at <see cref="FrameTime"/> of wall time until
        /// Application.Quit(), `quit` or the end of input. Then sends OnApplicationQuit.
        /// </summary>
        public static void Run()
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true, Name = "stdin" };
            reader.Start();
            var sw = Stopwatch.StartNew();
            long frame = 0;
            while (!Application.s_Quit)
            {
                if (lines.TryTake(out string line)) InputDevice.Execute(line);
                if (Application.s_Quit || lines.IsCompleted) break;
                Step();
                frame++;
                double wait = frame * FrameTime - sw.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            Quit();
        }

        /// <summary>Sends OnApplicationPause(paused) to every active behaviour (as when the app goes to or leaves the background).</summary>
        public static void Pause(bool paused) => Broadcast("OnApplicationPause", paused);
        /// <summary>Sends OnApplicationFocus(focus) to every active behaviour.</summary>
        public static void Focus(bool focus) => Broadcast("OnApplicationFocus", focus);

        /// <summary>Sends OnApplicationQuit to every active behaviour, sets the quit flag and destroys the scene.</summary>
        public static void Quit()
        {
            Application.s_Quit = true;
            Broadcast("OnApplicationQuit", null);
            DestroyAll();
        }

        private static void Broadcast(string message, object arg)
        {
            foreach (MonoBehaviour mb in Lifecycle.Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_GameObject.IsLive && Lifecycle.FindMethod(mb.GetType(), message) != null)
                    Lifecycle.CallByName(mb, message, arg, out _);
        }

        /// <summary>
        /// Destroys every object (OnDisable/OnDestroy run), clears coroutines, invokes, prefabs, scenes, input verbs added by
        /// plugins stay; time goes back to 0, the quit flag and Application/SceneManager events are cleared.
        /// </summary>
        public static void Reset()
        {
            MainThread.Claim();
            DestroyAll();
            Lifecycle.Clear();
            Coroutines.All.Clear();
            MainThread.Clear();
            Prefabs.Clear();
            SceneManager.Reset();
            Application.ClearEvents();
            Time.Reset();
            Input.Reset();
            AssetBundle.ResetAll();
            UnityEngine.EventSystems.EventSystem.current = null;
            PlayerPrefs.Reload();
        }

        /// <summary>Destroys every object now (OnDisable/OnDestroy run).</summary>
        private static void DestroyAll()
        {
            // Again while any is left: an OnDestroy may make a new object (the app's event runner) meanwhile.
            while (Lifecycle.Objects.Any(go => !go.m_Destroyed && ReferenceEquals(go.transform.m_Parent, null)))
                foreach (GameObject go in Lifecycle.Objects.ToArray())
                    if (!go.m_Destroyed && ReferenceEquals(go.transform.m_Parent, null)) Lifecycle.DestroyNow(go);
        }
    }
}
