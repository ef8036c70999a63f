/*
 * Plays a video for the sibling ARObject and reports the player's state back through the
 * ARObject's onPlay, onStop, onError and onLoad events. The player is created in Start.
 * LoadAndPlay fetches the resource file for a key, builds the full-screen canvas once and loads
 * the clip. The public On* methods are the controls, and almost all of them do nothing while Error
 * or Loading is set. Update polls the player only after a load has finished, and forwards the seek
 * position to the progress callback.
 */
using IxvaLin.Core;
using IxvaLin.Core.Data;
using IxvaLin.Core.Utilities;
using UnityEngine;
using IntCallback = System.Action<int>;

namespace IxvaLin.App
{
	[RequireComponent (typeof (ARObject))]
	public class ARMovieController : MonoBehaviour
	{
		protected ARObject arObject;		// 视频播放组件
		protected MediaPlayerCtrl player;	// 视频播放插件
		protected GameObject canvas;		// 视频全屏 UI
		protected bool loaded;				// 是否加载过视频资源

		protected IntCallback onProgressChanged;					// 播放进度改变回调

		/// <summary>
		/// Nothing in this class sets Error back to false, so once it is set the guarded controls
		/// stay inactive.
		/// </summary>
		private bool _error;		// 是否出错
		/// <summary>
		/// onError fires only on a false-to-true change, so setting true again invokes nothing.
		/// </summary>
		protected bool Error {
			get { return _error; }
			set {
				if (_error == value)
					return;
				_error = value;
				if (_error)
					arObject.onError.Invoke();
			}
		}

		private bool _loading;		// 是否正在加载
		/// <summary>
		/// onLoad fires only when Loading turns true; clearing it at the end of LoadAndPlay fires
		/// no event.
		/// </summary>
		protected bool Loading {
			get { return _loading; }
			set {
				if (_loading == value)
					return;
				_loading = value;
				if (_loading)
					arObject.onLoad.Invoke();
			}
		}

		private MediaPlayerCtrl.MEDIAPLAYER_STATE _state;		// 播放器状态
		/// <summary>
		/// PLAYING maps to onPlay, ERROR maps to onError, and the other listed states map to
		/// onStop. The equality check means each event fires once per change, not once per frame.
		/// </summary>
		protected MediaPlayerCtrl.MEDIAPLAYER_STATE State {
			get { return _state; }
			set {
				if (_state == value)
					return;
				_state = value;
				switch (_state) {
					case MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING: arObject.onPlay.Invoke(); break;
					case MediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY:
					case MediaPlayerCtrl.MEDIAPLAYER_STATE.READY:
					case MediaPlayerCtrl.MEDIAPLAYER_STATE.END:
					case MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED:
					case MediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED: arObject.onStop.Invoke(); break;

					case MediaPlayerCtrl.MEDIAPLAYER_STATE.ERROR: arObject.onError.Invoke(); break;
				}
			}
		}

		private System.Collections.IEnumerator Start ()
		{
			arObject = GetComponent<ARObject> ();
			// Without an ARObject every later call would dereference null, so the controller
			// removes itself.
			if (!arObject) {
				Destroy (this);
				yield break;
			}

			player = gameObject.AddComponent<MediaPlayerCtrl> ();
			player.m_bAutoPlay = arObject.autoPlay;					// 是否自动播放
			player.m_bLoop = arObject.loop;							// 是否循环播放
			player.m_bFullScreen = arObject.fullscreen;				// 是否全屏播放
			// OnEnd and OnReady both raise onStop, matching how the State setter treats END and
			// READY.
			player.OnEnd = () => arObject.onStop.Invoke ();			// 播放结束回调函数
			player.OnReady = () => arObject.onStop.Invoke ();		// 准备就绪回调函数
			player.OnVideoError = (a, b) => arObject.onError.Invoke ();	// 错误回调

			// Without autoplay or a key, loading waits until OnPlay or OnPlayOther is called.
			if (arObject.autoPlay && !string.IsNullOrEmpty (arObject.key)) {
				yield return LoadAndPlay (arObject.key);
			}
		}

		private void OnDestroy ()
		{
			// The canvas is instantiated without a parent, so it is not destroyed along with this
			// object.
			if (canvas != null)
				Destroy (canvas);
		}

		private void Update ()
		{
			// The player has nothing loaded before the first LoadAndPlay finishes.
			if (Error || Loading || !loaded)
				return;
			State = player.GetCurrentState ();

			// onProgressChanged stays null until LoadAndPlay has built the canvas.
			if (State == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING) {
				if (onProgressChanged != null)
					onProgressChanged (player.GetSeekPosition ());
			}
		}

		public void OnTogglePlay ()
		{
			// This reads the player directly rather than the cached State. NOT_READY and ERROR
			// match no case and do nothing.
			switch (player.GetCurrentState ()) {
				case MediaPlayerCtrl.MEDIAPLAYER_STATE.READY:
				case MediaPlayerCtrl.MEDIAPLAYER_STATE.END:
				case MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED:
				case MediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED: OnPlay (); break;
				case MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING: OnPause (); break;
			}
		}

		public void OnPause ()
		{
			if (Error || Loading)
				return;
			player.Pause ();
		}

		public void OnPlay ()
		{
			if (Error || Loading)
				return;
			// The first play starts the download. Later plays resume the loaded clip.
			if (!loaded)
				StartCoroutine (LoadAndPlay (arObject.key));
			else
				player.Play ();
		}

		public void OnRestart ()
		{
			if (Error || Loading)
				return;
			player.Stop ();
			player.Play ();
		}

		public void OnStop ()
		{
			if (Error || Loading)
				return;
			player.Stop ();
		}

		public void OnPlayOther (string key)
		{
			if (Error || Loading)
				return;
			StartCoroutine (LoadAndPlay (key));
		}

		public void OnToggleFullScreen ()
		{
			if (Error || Loading)
				return;
			player.m_bFullScreen = !player.m_bFullScreen;
			// Before the first load the canvas is null, so only the flag changes; it is applied at
			// the SetActive after the canvas is built.
			if (canvas)
				canvas.SetActive (player.m_bFullScreen);
		}

		public void OnSetFullScreen (bool value)
		{
			if (Error || Loading)
				return;
			player.m_bFullScreen = value;
			if (canvas)
				canvas.SetActive (player.m_bFullScreen);
		}

		private void OnLoad ()
		{
			if (Error)
				return;
			Loading = true;
		}

		private System.Collections.IEnumerator LoadAndPlay (string key)
		{
			OnLoad ();
			// If the key is unknown, Error is set while Loading remains true. The guards then
			// block every control.
			Resource resource = SingleInstance<ResourceManager>.Instance.Find (key);
			if (resource == null) {
				Error = true;
				yield break;
			}

			// The file at the resource URL is fetched into the CreatePath location. The using
			// block disposes the task on both success and failure.
			using (FileTask task = new FileTask (resource.GetUrl (), resource.CreatePath ())) {
				yield return task.Start (false);
				if (task.State == TaskState.Error) {
					Debug.LogException (task.Exception);
					Error = true;
					yield break;
				}
			}

			string path = resource.GetWWWPath ();
			FullScreenVideoPlayer fullscreenPlayer;

			// The canvas, its handlers and the render targets are set up only on the first load.
			// OnPlayOther reuses them.
			if (canvas == null) {
				ResourceRequest request = Resources.LoadAsync<GameObject>("VideoCanvas");
				yield return request;

				canvas = (GameObject)(GameObject.Instantiate(request.asset));
				fullscreenPlayer = canvas.GetComponent<FullScreenVideoPlayer>();

				fullscreenPlayer.Image.uvRect = new Rect (0, 0, 1, 1);		// 材质纹理扰动
				fullscreenPlayer.OnPauseHandler += OnPause;
				fullscreenPlayer.OnPlayHandler += OnPlay;
				fullscreenPlayer.OnTogglePlayHandler += OnTogglePlay;
	 			fullscreenPlayer.OnCloseHandler += () => OnSetFullScreen (false);
				// Progress is a fraction of the duration: a seek of 30000 with a duration of
				// 120000 gives 0.25.
				onProgressChanged = (seek) => fullscreenPlayer.Progress = (float)seek / player.GetDuration ();

				// Each renderer sends frames both to the AR surface and to the full-screen image.
				// A value not listed leaves the targets unchanged.
				switch (arObject.videoRenderer) {
					case ARObject.VideoRenderer.RawImage: player.m_TargetMaterial = new GameObject[] { arObject.image.gameObject, fullscreenPlayer.Image.gameObject }; arObject.image.uvRect = new Rect (0, 0, 1, 1); break;
					case ARObject.VideoRenderer.Sprite: player.m_TargetMaterial = new GameObject[] { arObject.sprite.gameObject, fullscreenPlayer.Image.gameObject }; break;
					case ARObject.VideoRenderer.Mesh: player.m_TargetMaterial = new GameObject[] { arObject.mesh.gameObject, fullscreenPlayer.Image.gameObject }; break;
				}
			}

			canvas.SetActive (player.m_bFullScreen);
			player.Load (path);
			player.Play ();

			// These change only after Load and Play, so Update starts polling on the next frame.
			Loading = false;
			loaded = true;
		}
    }
}
