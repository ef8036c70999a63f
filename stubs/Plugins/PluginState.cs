// Part of the plugin stand-ins (Vuforia, TouchScript, Everyplay, Java classes): registers their input verbs with the
// Unity stand-in's input device when the plugin assembly is first used, and clears their static state on a reset.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityStub
{
    /// <summary>
    /// The plugin stand-ins' start and static state: <see cref="Init"/> (run on first use of the plugins, or by the first
    /// JNI object) registers the input verbs and the Java classes; <see cref="Reset"/> clears the state.
    /// </summary>
    public static class PluginState
    {
        private static bool s_Init;
        private static int s_LastFrame;

#pragma warning disable CA2255 // the plugins register their input verbs when first used
        [ModuleInitializer]
#pragma warning restore CA2255
        public static void Init()
        {
            if (s_Init) return;
            s_Init = true;
            Vuforia.StubCamera.RegisterVerbs();
            TouchScript.StubTouch.RegisterVerbs();
            global::UniWebView.RegisterVerbs();
            JavaSide.JavaState.Register();
        }

        /// <summary>
        /// Clears the cameras' targets, Vuforia's camera/trackers/data sets, Everyplay's recording and the Java side
        /// (the activity's records, registered SDK apps). Also done by itself when the frame count went back (Player.Reset).
        /// </summary>
        public static void Reset()
        {
            Vuforia.StubCamera.Reset();
            Vuforia.CameraDevice.Reset();
            Vuforia.TrackerManager.Reset();
            Vuforia.VuforiaRenderer.Reset();
            Everyplay.Reset();
            JavaSide.JavaState.Reset();
            s_LastFrame = Time.frameCount;
        }

        /// <summary>Called on use of the plugins' static state: a frame count lower than last seen means a reset.</summary>
        internal static void Check()
        {
            if (Time.frameCount < s_LastFrame) Reset();
            s_LastFrame = Time.frameCount;
        }
    }
}
