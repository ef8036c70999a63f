// Stand-in for Vuforia 6 (Unity extension): the camera device, the renderer's video background texture, runtime
// utilities, and the stand-in's camera input (StubCamera: which targets are held in front of the camera; input
// verbs `show <target>` / `hide <target>`).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public partial class CameraDevice
    {
        public enum CameraDirection { CAMERA_DEFAULT, CAMERA_BACK, CAMERA_FRONT }
        public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_TRIGGERAUTO, FOCUS_MODE_CONTINUOUSAUTO, FOCUS_MODE_INFINITY, FOCUS_MODE_MACRO }

        private static CameraDevice s_Instance;
        private bool _initialized, _active;
        private CameraDirection _direction = CameraDirection.CAMERA_DEFAULT;

        public static CameraDevice Instance
        {
            get
            {
                UnityStub.PluginState.Check();
                return s_Instance ?? (s_Instance = new CameraDevice());
            }
        }

        /// <summary>The focus mode last set successfully.</summary>
        public FocusMode CurrentFocusMode { get; private set; } = FocusMode.FOCUS_MODE_NORMAL;

        public bool Init(CameraDirection direction)
        {
            if (_initialized) return false;
            _initialized = true;
            // The default camera of a phone is its back camera.
            _direction = direction == CameraDirection.CAMERA_DEFAULT ? CameraDirection.CAMERA_BACK : direction;
            return true;
        }

        public bool Deinit()
        {
            if (!_initialized) return false;
            Stop();
            _initialized = false;
            return true;
        }

        public bool Start()
        {
            if (!_initialized || _active) return false;
            _active = true;
            Debug.Log("Vuforia: camera started, " + _direction);
            VuforiaRenderer.Instance.CreateVideoBackground();
            return true;
        }

        public bool Stop()
        {
            if (!_active) return false;
            _active = false;
            return true;
        }

        public bool IsActive() => _active;

        public CameraDirection GetCameraDirection() => _direction;

        public bool SetFocusMode(FocusMode mode)
        {
            if (!_initialized) return false;
            CurrentFocusMode = mode;
            return true;
        }

        internal static void Reset() => s_Instance = null;
    }

    public partial class VuforiaRenderer
    {
        private static VuforiaRenderer s_Instance;
        public static VuforiaRenderer Instance
        {
            get
            {
                UnityStub.PluginState.Check();
                return s_Instance ?? (s_Instance = new VuforiaRenderer());
            }
        }

        /// <summary>The texture the camera image is drawn into (made when the camera starts).</summary>
        public Texture VideoBackgroundTexture { get; private set; }

        internal void CreateVideoBackground()
        {
            if (!VideoBackgroundTexture) VideoBackgroundTexture = new Texture2D(640, 480) { name = "VideoBackground" };
        }

        internal static void Reset() => s_Instance = null;
    }

    public static partial class VuforiaRuntimeUtilities
    {
        public static bool IsPlayMode() => Application.isEditor;

        public static bool IsWSARuntime() => Application.platform.ToString().StartsWith("WSAPlayer", StringComparison.Ordinal);
    }

    public partial class VuforiaUnity
    {
        public enum StorageType { STORAGE_APP, STORAGE_APPRESOURCE, STORAGE_ABSOLUTE }
    }

    /// <summary>
    /// The stand-in's camera picture: the names of the targets now held in front of the camera. A name that is a
    /// trackable of an active data set gets TRACKED at the next Vuforia update while the camera and the object
    /// tracker run; any other name is a cloud target, answered by a running cloud recognition.
    /// </summary>
    public static class StubCamera
    {
        private static readonly List<string> s_Visible = new List<string>();
        private static bool s_Registered;

        internal static void RegisterVerbs()
        {
            if (s_Registered) return;
            s_Registered = true;
            UnityStub.InputDevice.Register("show", arg => Show(arg), "show <target>: hold a target (image) in front of the AR camera");
            UnityStub.InputDevice.Register("hide", arg => Hide(arg), "hide <target>: take a target away from the AR camera");
        }

        /// <summary>Targets now in front of the camera, in the order they were shown.</summary>
        public static IReadOnlyList<string> Visible => s_Visible;

        public static void Show(string targetName)
        {
            targetName = (targetName ?? "").Trim();
            if (targetName.Length == 0) throw new UnityStub.InputDevice.InputException("usage: show <target>");
            UnityStub.PluginState.Check();
            if (!s_Visible.Contains(targetName)) s_Visible.Add(targetName);
        }

        public static void Hide(string targetName)
        {
            targetName = (targetName ?? "").Trim();
            if (targetName.Length == 0) throw new UnityStub.InputDevice.InputException("usage: hide <target>");
            UnityStub.PluginState.Check();
            s_Visible.Remove(targetName);
        }

        public static bool IsVisible(string targetName) => s_Visible.Contains(targetName);

        internal static void Reset() => s_Visible.Clear();
    }
}
