using System;
using System.Collections;
using TouchScript.Gestures;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// Base for the audio and video players: play and pause with the IsPlaying state, progress,
	/// a tap that toggles playing and, where supported, a double tap the subclass answers. The
	/// player pauses when the application pauses, rewinds on a target reset and closes with its
	/// object.
	/// </summary>
	public abstract class MediaPlayerViewModel : ViewModel
	{
		private bool _isPlaying;
		private float _progress;
		private bool _gestureAttached;

		public event Action<float> ProgressChanged;

		public abstract bool AutoPlay { get; }

		public abstract bool Loop { get; }

		protected abstract bool SupportDoubleTap { get; }

		/// <summary>
		/// Play does nothing until the media is ready.
		/// </summary>
		protected virtual bool Ready {
			get { return true; }
		}

		public bool IsPlaying {
			get { return _isPlaying; }
			private set {
				if (_isPlaying == value) {
					return;
				}

				_isPlaying = value;
				OnPropertyChanged("IsPlaying");
			}
		}

		public float Progress {
			get { return _progress; }
			protected set {
				if (_progress == value) {
					return;
				}

				_progress = value;
				OnPropertyChanged("Progress");
				if (ProgressChanged != null) {
					ProgressChanged(value);
				}
			}
		}

		protected abstract void OnPlay();

		protected abstract void OnPause();

		protected abstract void OnStop();

		protected abstract void OnClose();

		protected virtual void OnDoubleTapped(object sender, EventArgs e)
		{
		}

		protected virtual IEnumerator Start()
		{
			AttachGesture();
			if (AutoPlay) {
				Play();
			}
			yield break;
		}

		public void Play()
		{
			if (!Ready || IsPlaying) {
				return;
			}

			OnPlay();
			IsPlaying = true;
		}

		public void Pause()
		{
			if (!IsPlaying) {
				return;
			}

			OnPause();
			IsPlaying = false;
		}

		/// <summary>
		/// A tap toggles playing; with double tap support a second gesture needs two taps.
		/// </summary>
		protected void AttachGesture()
		{
			if (_gestureAttached) {
				return;
			}

			_gestureAttached = true;
			gameObject.AddComponent<TapGesture>().Tapped += OnTapped;
			if (SupportDoubleTap) {
				var doubleTap = gameObject.AddComponent<TapGesture>();
				doubleTap.NumberOfTapsRequired = 2;
				doubleTap.Tapped += OnDoubleTapped;
			}
		}

		private void OnTapped(object sender, EventArgs e)
		{
			if (IsPlaying) {
				Pause();
			}
			else {
				Play();
			}
		}

		[EventSystem.EventCallback(ApplicationEvent.Paused)]
		protected void OnApplicationPaused()
		{
			Pause();
		}

		[EventSystem.EventCallback(ApplicationCommand.ResetTarget)]
		protected void OnResetTarget()
		{
			OnStop();
			IsPlaying = false;
			Progress = 0;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			OnClose();
		}
	}
}
