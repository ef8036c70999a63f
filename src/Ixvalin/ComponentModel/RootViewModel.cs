using System.Collections;
using Vuforia;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// Starts the application's life: Loading from Awake, then, once the Vuforia camera that the
    /// launcher starts is running, Started and Loaded, which the other view models wait for (the
    /// focus mode and the background texture need the camera).
    /// </summary>
    public sealed class RootViewModel : VuforiaViewModel
    {
        protected override void Awake()
        {
            base.Awake();
            ApplicationState = ApplicationState.Loading;
        }

        private IEnumerator Start()
        {
            while (!CameraDevice.Instance.IsActive())
                yield return null;

            VuforiaState = VuforiaState.Started;
            ApplicationState = ApplicationState.Loaded;
        }
    }
}
