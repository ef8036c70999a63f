using System.Collections;
using Ixvalin.ComponentModel.EventSystem;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// Base for the recognisers. The first one awake becomes the primary instance. Closing the
	/// target, switching the camera and a target asking to be disposed are handled here; the
	/// subclasses say how to close and how to restart after a camera switch.
	/// </summary>
	public abstract class RecognitionViewModel : TargetViewModel
	{
		public static RecognitionViewModel instance;

		/// <summary>
		/// Stop recognising once a target is found, so a later result does not replace it.
		/// </summary>
		public bool persistent = true;

		private bool _initialized;

		public bool Initialized {
			get { return _initialized; }
			protected set {
				if (_initialized == value) {
					return;
				}

				_initialized = value;
				OnPropertyChanged("Initialized");
			}
		}

		protected override void Awake()
		{
			if (!instance) {
				instance = this;
			}
			base.Awake();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (ReferenceEquals(instance, this)) {
				instance = null;
			}
		}

		protected abstract IEnumerator OnClose();

		protected abstract IEnumerator OnSwitchCamera();

		[EventCallback(ApplicationCommand.CloseTarget)]
		protected IEnumerator OnCloseTarget()
		{
			return OnClose();
		}

		/// <summary>
		/// Runs once the new direction is delivered, after the camera has been asked to switch.
		/// </summary>
		protected override void OnCameraDirectionChanged(Vuforia.CameraDevice.CameraDirection direction)
		{
			base.OnCameraDirectionChanged(direction);
			StartCoroutine(OnSwitchCamera());
		}

		/// <summary>
		/// A target that is not persistent asks to be disposed when it is lost: it goes, and
		/// recognition starts over.
		/// </summary>
		[EventCallback(ApplicationEvent.TargetDisposing)]
		protected IEnumerator OnTargetDisposing()
		{
			return OnClose();
		}
	}
}
