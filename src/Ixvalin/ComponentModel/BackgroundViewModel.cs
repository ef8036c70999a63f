/*
 * Switches the main camera between rendering into an off-screen RenderTexture and rendering to the
 * screen, following the application and tracking state. When the application reaches Loaded, a
 * texture sized by the configured quality is created, the tracking state is set to Idle and a Java
 * status-bar helper is told to hide. While Idle, the camera targets VideoTexture, which bindings
 * can display, and Tracking sends the camera back to the screen. Pause events, from the event
 * system and from Unity, detach the texture, and resume events reattach it only while the state is
 * still Idle.
 */
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
    public sealed class BackgroundViewModel : VuforiaViewModel
    {
        /// <summary>
        /// Fraction of the screen size used for the texture; see the Loaded case.
        /// </summary>
        [Configurable("interface.background.quality")]
        private float _quality;

        private RenderTexture _videoTexture;

        public RenderTexture VideoTexture
        {
            get { return _videoTexture; }
            private set
            {
                if (ReferenceEquals(_videoTexture, value))
                {
                    return;
                }

                _videoTexture = value;
                OnPropertyChanged("VideoTexture");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The camera is detached before the texture is released, so it never renders into a
            // released target. Camera.main may already be gone during teardown, hence the check.
            if (Camera.main)
            {
                Camera.main.targetTexture = null;
            }

            if (VideoTexture)
            {
                VideoTexture.Release();
            }
        }

        protected override void OnApplicationStateChanged(ApplicationState state)
        {
            base.OnApplicationStateChanged(state);

            switch (state)
            {
                case ApplicationState.Loaded:
                    // Resolution scales with the screen. For example, a quality of 0.5 on a
                    // 1920x1080 screen gives 960x540, with a 24-bit depth buffer. A quality of 0
                    // gives a zero-size texture. A texture from an earlier Loaded is released first.
                    if (VideoTexture)
                    {
                        VideoTexture.Release();
                    }
                    VideoTexture = new RenderTexture(
                        Mathf.FloorToInt(_quality * Screen.width),
                        Mathf.FloorToInt(_quality * Screen.height),
                        24,
                        RenderTextureFormat.ARGB32);
                    VuforiaState = VuforiaState.Idle;
                    // The using block disposes the Java class reference right after the static
                    // call.
                    using (var statusBar = new AndroidJavaClass("com.ixvalin.libeyesar.StatusBar"))
                    {
                        statusBar.CallStatic("hide");
                    }

                    break;
            }
        }

        protected override void OnVuforiaStateChanged(VuforiaState state)
        {
            base.OnVuforiaStateChanged(state);

            switch (state)
            {
                case VuforiaState.Idle:
                    Camera.main.targetTexture = VideoTexture;

                    break;
                case VuforiaState.Tracking:
                    Camera.main.targetTexture = null;

                    break;
            }
        }

        [EventCallback(ApplicationEvent.Paused)]
        private void OnPause()
        {
            if (VuforiaState == VuforiaState.Idle)
            {
                Camera.main.targetTexture = null;
            }
        }

        [EventCallback(ApplicationEvent.Resumed)]
        private void OnResume()
        {
            if (VuforiaState == VuforiaState.Idle)
            {
                Camera.main.targetTexture = VideoTexture;
            }
        }

        private void OnApplicationPause(bool paused)
        {
            // Unity pause notifications are ignored until loading has finished and the texture
            // exists.
            if (ApplicationState != ApplicationState.Loaded)
            {
                return;
            }

            if (paused)
            {
                Camera.main.targetTexture = null;
            }
            else if (!Paused && VuforiaState == VuforiaState.Idle)
            {
                Camera.main.targetTexture = VideoTexture;
            }
        }
    }
}
