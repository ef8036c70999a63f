/*
 * Holds the state for a recognized target: the list of image search matches, the selected match
 * and its downloaded thumbnail, the bookmark flag, and screen recording through Everyplay.
 * Selecting a match starts a thumbnail download that replaces the previous texture. Recording is
 * set up when the application reaches Loaded. The toggle command only asks Everyplay to start or
 * stop; Everyplay's RecordingStarted and RecordingStopped callbacks then drive IsRecording, a
 * progress coroutine and the RecordingComplete event. When the target reaches Destroyed or Error,
 * the texture is destroyed and all search and bookmark state is cleared.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Ixvalin.Networking.Policy;
using Ixvalin.WebApi;
using UnityEngine;
using Ixvalin.ComponentModel.Configuration;
using Object = UnityEngine.Object;
using WWW = Ixvalin.Networking.Policy.WWW;

namespace Ixvalin.ComponentModel
{
	public sealed class TrackedViewModel : TargetViewModel
	{
		private bool _bookmarkState;
		private ImageSearchData _currentSearch;
		private Coroutine _downloadCoroutine;

		[Configurable( "recording.fps" )]
		private int _fps;
		private bool _isRecording;
		private bool _isRecordingSupported;

		[Configurable("recording.motionfactor")]
		private int _motionFactor;
		private Coroutine _recordingCoroutine;

		[Configurable("recording.maxlength")]
		private float _recordingLength;

		private float _recordingProgress;
		private ImageSearchData[] _searches;

		private Texture2D _thumbTexture;

		public ImageSearchData[] Searches
		{
			get { return _searches; }
			private set
			{
				if (_searches == value) {
					return;
				}
				
				_searches = value;
				OnPropertyChanged("Searches");
			}
		}

		public ImageSearchData CurrentSearch
		{
			get { return _currentSearch; }
			// Changing the selection cancels any thumbnail download still running and starts a new
			// one for a non-null value; setting null only cancels.
			private set
			{
				if (_currentSearch == value) {
					return;
				}
				
				_currentSearch = value;
				OnPropertyChanged("CurrentSearch");

				if (_downloadCoroutine != null) {
					StopCoroutine(_downloadCoroutine);
				}
				if (value != null) {
					_downloadCoroutine = StartCoroutine(DownloadAlbumThumb(value));
				}
			}
		}

		public Texture2D ThumbTexture
		{
			get { return _thumbTexture; }
			private set
			{
				if (_thumbTexture == value) {
					return;
				}
				
				_thumbTexture = value;
				OnPropertyChanged("ThumbTexture");
			}
		}

		public bool BookmarkState
		{
			get { return _bookmarkState; }
			private set
			{
				if (_bookmarkState == value) {
					return;
				}
				
				_bookmarkState = value;
				OnPropertyChanged("BookmarkState");
			}
		}

		public bool IsRecordingSupported
		{
			get { return _isRecordingSupported; }
			private set
			{
				_isRecordingSupported = value;
				OnPropertyChanged("IsRecordingSupported");
			}
		}

		public bool IsRecording
		{
			get { return _isRecording; }
			private set
			{
				_isRecording = value;
				OnPropertyChanged("IsRecording");
			}
		}

		public float RecordingProgress
		{
			get { return _recordingProgress; }
			set
			{
				// Values within float.Epsilon count as unchanged. Any real change both notifies
				// bindings and queues RecordingProgressChanged, so this fires about once per frame
				// while recording.
				if (Mathf.Abs(_recordingProgress - value) < float.Epsilon) {
					return;
				}
				
				_recordingProgress = value;
				OnPropertyChanged("RecordingProgress");
				EventSystem.EventDispatcher.QueueEvent<ApplicationEvent>(this, ApplicationEvent.RecordingProgressChanged, value);
			}
		}

		[EventSystem.EventCallback(ApplicationEvent.SearchResultSelected)]
		[EventSystem.EventCallback(ApplicationCommand.SwitchSearchResult)]
		void OnAlbumSelected(EventSystem.EventArgs args)
		{
			// Data is cast without a check and must be an ImageSearchData. The Resumed event
			// queued afterwards is what TrackingViewModel uses to restart a paused camera.
			CurrentSearch = (ImageSearchData)args.Data;

			EventSystem.EventDispatcher.QueueEvent<ApplicationEvent>(this, ApplicationEvent.Resumed);
		}

		[EventSystem.EventCallback(ApplicationEvent.CheckBookmarkStateComplete)]
		void OnCheckBookmarkStateComplete(BookmarkData bookmark)
		{
			BookmarkState = bookmark != null;
		}

		[EventSystem.EventCallback(ApplicationCommand.ToggleRecording)]
		void OnToggleRecording()
		{
			// Unsupported devices ignore the command. On supported ones, IsRecording changes only
			// later, through the Everyplay callbacks.
			if (!Everyplay.IsSupported()) {
				return;
			}
			
			if (IsRecording) {
				Everyplay.StopRecording();
			}
			else {
				Everyplay.StartRecording();
			}
		}

		[EventSystem.EventCallback(ApplicationEvent.RequestMatchesComplete)]
		void OnMatchesFound(ImageSearchData[] searches)
		{
			Searches = searches;
		}

		private void OnRecordingStopped()
		{
			Debug.Log("RecordingStopped");

			// Stopped by user or recording time limit
			if (_recordingCoroutine != null) {
				StopCoroutine(_recordingCoroutine);
			}
			_recordingCoroutine = null;
			RecordingProgress = 0;
			IsRecording = false;

			// The newest .mp4 under the temporary cache path, searched recursively and ordered by
			// creation time, is taken as the recording just made; if none is found,
			// RecordingComplete is not raised.
			var dir = new DirectoryInfo(Application.temporaryCachePath);
			var files = dir.GetFiles("*.mp4", SearchOption.AllDirectories);
			var file = files.OrderByDescending(f => f.CreationTime).FirstOrDefault();

			if (file == null) {
				return;
			}
			
			Debug.Log(file.FullName);

			EventSystem.EventDispatcher.QueueEvent<ApplicationEvent>(this, ApplicationEvent.RecordingComplete, file.FullName);
		}

		private void OnRecordingStarted()
		{
			Debug.Log("RecordingStarted");

			IsRecording = true;
			// Any progress coroutine left from an earlier recording is stopped, so only one ticks
			// at a time.
			if (_recordingCoroutine != null) {
				StopCoroutine(_recordingCoroutine);
			}
			
			_recordingCoroutine = StartCoroutine(TickRecording());

			EventSystem.EventDispatcher.QueueEvent<ApplicationEvent>(this, ApplicationEvent.RecordingBegin);
		}

		private IEnumerator TickRecording()
		{
			// Counts down from the configured maximum length, and progress is 1 - remaining /
			// length. With a 10 s limit and 2.5 s elapsed, progress is 1 - 7.5 / 10 = 0.25. A
			// length of 0 or less skips the loop, sets progress to 1 and stops the recording at
			// once.
			var time = _recordingLength;

			while (time > 0) {
				RecordingProgress = 1 - time / _recordingLength;
				yield return null;
				time -= Time.deltaTime;
			}
			
			RecordingProgress = 1;
			_recordingCoroutine = null;
			// Stopping here raises RecordingStopped, whose handler resets progress and
			// IsRecording.
			Everyplay.StopRecording();
		}

		private void OnReadyForRecording(bool enabled) {
			Debug.Log("ReadyForRecording");
		}

		private IEnumerator DownloadAlbumThumb(ImageSearchData search)
		{
			// With no thumbnail URL, the previous texture stays in place.
			if (string.IsNullOrEmpty(search.album.thumb)) {
				yield break;
			}

			using (var www = new WWW(search.album.thumb, false)) {
				yield return www;
				// On a failed download the error is logged and the earlier ThumbTexture is kept.
				if (string.IsNullOrEmpty(www.error)) {
					// The previous selection's downloaded texture is destroyed before it is replaced.
					if (ThumbTexture) {
						Destroy(ThumbTexture);
					}
					ThumbTexture = www.texture;
				}
				else {
					Debug.LogError(www.error);
				}
			}
			_downloadCoroutine = null;
		}

		protected override void OnTargetStateChanged(TargetState state)
		{
			base.OnTargetStateChanged(state);
			
			switch (state) {
				case TargetState.Destroyed:
				case TargetState.Error:
					if (ThumbTexture) {
						Destroy(ThumbTexture);
					}
					ThumbTexture = null;
					BookmarkState = false;
					Searches = null;
					// Setting CurrentSearch to null also stops a running thumbnail download.
					CurrentSearch = null;
					break;
			}
		}

		protected override void OnApplicationStateChanged(ApplicationState state)
		{
			base.OnApplicationStateChanged(state);

			switch (state) {
				case ApplicationState.Loaded:
					if (!Everyplay.IsSupported()) {
						Debug.LogWarning("Screen recording is not supported on this device");
						IsRecordingSupported = false;
					}
					else {
						// Everyplay receives the configured motion factor and frame rate before
						// the callbacks are attached and Initialize is called.
						Everyplay.SetLowMemoryDevice(true);
						Everyplay.SetMotionFactor(_motionFactor);
						Everyplay.SetTargetFPS(_fps);
						Everyplay.ReadyForRecording += OnReadyForRecording;
						Everyplay.RecordingStarted += OnRecordingStarted;
						Everyplay.RecordingStopped += OnRecordingStopped;

						Everyplay.Initialize();

						IsRecordingSupported = true;
					}
				break;
			}
		}
	}
}
