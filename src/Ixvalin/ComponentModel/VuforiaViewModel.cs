/*
 * Base for view models that share one Vuforia state, mode, pause flag and preview flag: the
 * backing fields are static, so every subclass instance reads and writes the same values. Setters
 * for state, mode and preview queue an application event instead of notifying directly. When each
 * instance receives that event, its handler raises PropertyChanged, so bindings update only after
 * the queue is delivered. CameraDirection keeps no value of its own and reads the device each
 * time.
 */
using UnityEngine;
using Vuforia;

namespace Ixvalin.ComponentModel
{
	public abstract class VuforiaViewModel : ApplicationViewModel
	{
		private static VuforiaState _vuforiaState;

		/// <summary>
		/// Current state of vuforia
		/// </summary>
		public VuforiaState VuforiaState {
			get { return _vuforiaState; }
			protected set {
				if (_vuforiaState == value) {
					return;
				}

				// The outgoing value is recorded first, so going from Idle to Tracked leaves
				// LastVuforiaState at Idle.
				_lastVuforiaState = _vuforiaState;
				_vuforiaState = value;
				EventSystem.EventDispatcher.QueueEvent<ApplicationEvent>(this, ApplicationEvent.VuforiaStateChanged, VuforiaState);
			}
		}

		private static VuforiaMode _vuforiaMode;

		/// <summary>
		/// Current mode of Vuforia 
		/// </summary>
		public VuforiaMode VuforiaMode {
			get { return _vuforiaMode; }
			protected set {
				if (_vuforiaMode == value) {
					return;
				}

				_vuforiaMode = value;
				EventSystem.EventDispatcher.QueueEvent<ApplicationEvent>(this, ApplicationEvent.VuforiaModeChanged, VuforiaMode);
			}
		}

		private static VuforiaState _lastVuforiaState;

		/// <summary>
		/// Last vuforia's state
		/// </summary>
		public VuforiaState LastVuforiaState {
			get { return _lastVuforiaState; }
		}

		/// <summary>
		/// Direction of the active camera
		/// </summary>
		public CameraDevice.CameraDirection CameraDirection
		{
			get { return Vuforia.CameraDevice.Instance.GetCameraDirection(); }
			protected set
			{
				// Setting a new direction only queues CameraDirectionChanged. The device is
				// unchanged until a handler, such as the TrackingViewModel override, acts on it.
				if (Vuforia.CameraDevice.Instance.GetCameraDirection() == value) {
					return;
				}

				EventSystem.EventDispatcher.QueueEvent<ApplicationEvent>(this, ApplicationEvent.CameraDirectionChanged, value);
			}
		}

		private static bool _paused;

		/// <summary>
		/// The application is paused or not if true
		/// </summary>
		public bool Paused {
			get { return _paused; }
			protected set {
				if (_paused == value) {
					return;
				}

				// Unlike the other flags, Paused notifies directly and only on the instance whose
				// setter ran, even though the value is shared.
				_paused = value;
				OnPropertyChanged("Paused");
			}
		}

		private static bool _isPreview;

		/// <summary>
		/// Application is in preview mode or tracking mode
		/// </summary>
		public bool IsPreview
		{
			get { return _isPreview; }
			protected set
			{
				if (_isPreview == value) {
					return;
				}

				_isPreview = value;
				EventSystem.EventDispatcher.QueueEvent<ApplicationEvent>(this, ApplicationEvent.PreviewStateChanged, IsPreview);
			}
		}

		#region MessageSystem Interfaces

		[EventSystem.EventCallback(ApplicationEvent.VuforiaStateChanged)]
		protected virtual void OnVuforiaStateChanged(VuforiaState state) {
			OnPropertyChanged("VuforiaState");
		}

		[EventSystem.EventCallback(ApplicationEvent.VuforiaModeChanged)]
		protected virtual void OnVuforiaModeChanged(VuforiaMode mode) {
			OnPropertyChanged("VuforiaMode");
		}

		[EventSystem.EventCallback(ApplicationEvent.PreviewStateChanged)]
		protected virtual void OnPreviewStateChanged(bool state) {
			OnPropertyChanged("IsPreview");
		}

		[EventSystem.EventCallback(ApplicationEvent.CameraDirectionChanged)]
		protected virtual void OnCameraDirectionChanged(CameraDevice.CameraDirection direction) {
			OnPropertyChanged("CameraDirection");
		}

		#endregion
	}
}
