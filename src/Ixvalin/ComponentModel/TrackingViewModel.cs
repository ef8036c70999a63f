/*
 * Drives the Vuforia camera from application events and commands. It stops and restarts the camera
 * on pause and resume, flips between front and back cameras, applies the focus mode, and moves the
 * shared Vuforia state to Idle on StopTracking. A camera switch takes two steps: OnSwitchCamera
 * only sets CameraDirection, which queues CameraDirectionChanged, and the camera is reinitialized
 * in OnCameraDirectionChanged when that event arrives.
 */
using Ixvalin.ComponentModel.Configuration;
using Vuforia;

namespace Ixvalin.ComponentModel
{
	public sealed class TrackingViewModel : VuforiaViewModel
	{
		
		[Configurable( "vuforia.camera.autofocus" )]
		private bool _autoFocus;
		private CameraDevice.FocusMode _focusMode;

		public CameraDevice.FocusMode FocusMode
		{
			get { return _focusMode; }
			set
			{
				if (_focusMode == value) {
					return;
				}
				
				_focusMode = value;
				OnPropertyChanged("FocusMode");
			}
		}

		[EventSystem.EventCallback(ApplicationEvent.Paused)]
		void OnPause()
		{
			// The shared Paused flag turns repeated Paused events into no-ops until a Resumed
			// event clears it.
			if (Paused) {
				return;
			}

			if ( CameraDevice.Instance.IsActive() ) {
				CameraDevice.Instance.Stop();
			}

			Paused = true;
		}

		[EventSystem.EventCallback(ApplicationEvent.Resumed)]
		void OnResume()
		{
			if (!Paused) {
				return;
			}

			if ( !CameraDevice.Instance.IsActive() ) {
				CameraDevice.Instance.Start();
			}

			Paused = false;
		}

		[EventSystem.EventCallback(ApplicationCommand.SwitchCamera)]
		void OnSwitchCamera()
		{
			switch (CameraDirection)
			{
				case CameraDevice.CameraDirection.CAMERA_DEFAULT:
				case CameraDevice.CameraDirection.CAMERA_BACK:
					CameraDirection = CameraDevice.CameraDirection.CAMERA_FRONT;
					break;
				case CameraDevice.CameraDirection.CAMERA_FRONT:
					CameraDirection = CameraDevice.CameraDirection.CAMERA_BACK;
					break;
			}
		}

		[EventSystem.EventCallback(ApplicationCommand.StopTracking)]
		void OnStopTracking()
		{
			VuforiaState = VuforiaState.Idle;
		}

		[EventSystem.EventCallback(ApplicationCommand.TriggerFocus)]
		void OnTriggerFocus()
		{
			CameraDevice.Instance.SetFocusMode(FocusMode);
		}

		protected override void OnApplicationStateChanged(ApplicationState state)
		{
			base.OnApplicationStateChanged(state);

			switch (state) {
				case ApplicationState.Loaded:
					// Continuous autofocus is chosen only if the configuration enables it and the
					// device accepts it; the && means the device is not asked when configuration
					// disables it. Otherwise trigger autofocus is kept, and OnTriggerFocus
					// reapplies it on demand.
					FocusMode = _autoFocus && CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO)
						? CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO
						: CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO;
					break;
			}
		}

		protected override void OnCameraDirectionChanged(CameraDevice.CameraDirection direction)
		{
			base.OnCameraDirectionChanged(direction);

			CameraDevice.Instance.Stop();
			CameraDevice.Instance.Deinit();
			// With fewer than two webcams, the requested direction is replaced by CAMERA_DEFAULT.
			if (UnityEngine.WebCamTexture.devices.Length < 2)
				direction = CameraDevice.CameraDirection.CAMERA_DEFAULT;

			CameraDevice.Instance.Init(direction);
			CameraDevice.Instance.Start();
		}
	}
}
