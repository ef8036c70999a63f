using System.Collections;
using IxvaLin.Core.Event;
using IxvaLin.Core.Module;
using Vuforia;

namespace IxvaLin.App
{
    /// <summary>
    /// Starts the AR camera (the scene's VuforiaBehaviour): the camera device runs with a new video background, the
    /// object tracker is initialised and stopped, and the data sets of an earlier run are dropped so the database
    /// loads anew. Fails when the scene has no AR camera or the camera does not start. While installed it answers
    /// the camera's user actions: pause, resume and switch (raising "ActionResponds/Camera Switched" with whether
    /// the front camera is now in use).
    /// </summary>
    public class VuforiaLauncher : MonoModule<VuforiaLauncher>, IEventListener<string>
    {
        private void OnEnable()
        {
            EventCenter.RegisterListener(this);
        }

        private void OnDisable()
        {
            EventCenter.UnRegisterListener(this);
        }

        protected override void OnEnter()
        {
            base.OnEnter();
            EventCenter.RaiseEvent(this, "VuforiaLauncher/Started");
        }

        protected override IEnumerator OnExecute()
        {
            if (VuforiaBehaviour.Instance == null)
            {
                Debug.LogError("The scene has no AR camera (VuforiaBehaviour)");
                yield return ModuleState.Failure;
            }

            // Vuforia starts with the AR camera; wait for that frame.
            yield return null;

            CameraDevice camera = CameraDevice.Instance;
            camera.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
            camera.Stop();
            if (!camera.Start())
            {
                Debug.LogError("The camera could not be started");
                yield return ModuleState.Failure;
            }

            camera.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);

            ObjectTracker tracker = TrackerManager.Instance.InitTracker<ObjectTracker>();
            tracker.Stop();
            tracker.DestroyAllDataSets(true);

            yield return ModuleState.Success;
        }

        protected override void OnExit()
        {
            base.OnExit();
            EventCenter.RaiseEvent(this, "VuforiaLauncher/Finished");
        }

        public void Invoke(Event<string> @event)
        {
            switch (@event.Name)
            {
                case "UserActions/Pause Camera":
                    CameraDevice.Instance.Stop();
                    break;

                case "UserActions/Resume Camera":
                    CameraDevice.Instance.Start();
                    break;

                case "UserActions/Switch Camera":
                    SwitchCamera(@event.GetData<bool>());
                    break;
            }
        }

        private void SwitchCamera(bool front)
        {
            CameraDevice camera = CameraDevice.Instance;
            bool active = camera.IsActive();
            camera.Deinit();
            if (!camera.Init(front ? CameraDevice.CameraDirection.CAMERA_FRONT : CameraDevice.CameraDirection.CAMERA_BACK))
            {
                Debug.LogError("The camera could not be switched");
            }

            if (active)
            {
                camera.Start();
            }

            EventCenter.RaiseEvent(this, "ActionResponds/Camera Switched", camera.GetCameraDirection() == CameraDevice.CameraDirection.CAMERA_FRONT);
        }
    }
}
