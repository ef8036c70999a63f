/*
 * Plays a video onto the renderer of the ARObject on the same GameObject through a VideoHelper,
 * whose state, seek position and texture this class drives. LoadVideo resolves the key with
 * ResourceManager and downloads the file when there is no local copy. It then reuses or creates a
 * helper in the static VideoHelper.Helpers registry, which is keyed by file path, and initializes
 * and loads it. OnRenderObject polls the player on every render, binds the texture once the media
 * is ready, and passes each state change to OnStateChangedHandler. That handler toggles Vuforia
 * for fullscreen, records the state on the helper, raises StateChangedHandler and maps the state
 * to the ARObject's UnityEvents.
 */
using System;
using System.Collections.Generic;
using IxvaLin.Core;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using IxvaLin.Core.Utilities;
using UnityEngine;
using Vuforia;

namespace IxvaLin.App
{
    [RequireComponent(typeof(ARObject))]
    public class ARVideoController : MonoBehaviour, IEventListener<string>
    {
        /// <summary>
        /// Raised from OnStateChangedHandler with every reported state, after that state has been
        /// stored on the helper.
        /// </summary>
        public event Action<VideoPlayerHelper.MediaState> StateChangedHandler;

        protected ARObject arObject;
        /// <summary>
        /// Local file path of the last loaded video; it is also this controller's key into
        /// VideoHelper.Helpers when the entry is removed.
        /// </summary>
        protected string path;
        /// <summary>
        /// Fullscreen mode of the last load or play request; a looping restart on REACHED_END
        /// reuses it.
        /// </summary>
        protected bool fullScreen;
        /// <summary>
        /// Can be the same instance another controller holds when both load the same path, because
        /// helpers are shared through the registry.
        /// </summary>
        private VideoHelper _helper;
        
        protected virtual void OnEnable()
        {
            // String events reach Invoke only while the component is enabled. An ERROR state
            // disables the component, and OnDisable then unregisters it, so target found and lost
            // events stop.
            EventCenter.RegisterListener<string>(this);
        }
        
        protected virtual void OnDisable()
        {
            EventCenter.UnRegisterListener<string>(this);
        }

        /// <summary>
        /// Runs as a coroutine so that an autoPlay load finishes within Start. Without an ARObject
        /// the component removes only itself.
        /// </summary>
        protected virtual System.Collections.IEnumerator Start()
        {
            arObject = GetComponent<ARObject>();
            if (!arObject)
            {
                Destroy(this);
                yield break;
            }

            if (arObject.autoPlay)
            {
                yield return LoadVideo(arObject.key, true);
            }
        }
        
        /// <summary>
        /// Steps run in order and stop at the first failure, which reports ERROR and so disables
        /// the component. fullscreen matters only with autoPlay: a fullscreen load without autoPlay
        /// reports no state once loaded.
        /// </summary>
        System.Collections.IEnumerator LoadVideo(string key, bool autoPlay, bool fullscreen = false)
        {
            if (string.IsNullOrEmpty(key))
            {
                OnStateChangedHandler(VideoPlayerHelper.MediaState.ERROR);
                yield break;
            }

            // Drops the registry entry of the previously loaded path before the new key is
            // resolved.
            if (!string.IsNullOrEmpty(path) && VideoHelper.Helpers.ContainsKey(path))
            {
                VideoHelper.Helpers.Remove(path);
            }

            // Unloads previous media only when the helper holds some, that is, when its state is
            // neither NOT_READY nor ERROR.
            if (_helper != null && _helper.State != VideoPlayerHelper.MediaState.NOT_READY && _helper.State != VideoPlayerHelper.MediaState.ERROR)
            {
                _helper.Unload();
            }

            // Raised before any download, so listeners can show a loading state.
            arObject.onLoad.Invoke();

            var resource = SingleInstance<ResourceManager>.Instance.Find(key);
            if (resource != null)
            {
                // When there is no local copy, the file is fetched from the resource URL and
                // written to the path CreatePath returns. The request is polled once per frame
                // until it finishes, and a request or write error ends the load with ERROR.
                if (!resource.Exists())
                {
                    using (var www = new WWW(resource.GetUrl()))
                    {
                        while (!www.isDone)
                        {
                            yield return null;
                        }

                        if (!string.IsNullOrEmpty(www.error))
                        {
                            Debug.LogError(www.error);
                            OnStateChangedHandler(VideoPlayerHelper.MediaState.ERROR);
                            yield break;
                        }
                        
                        try
                        {
                            System.IO.File.WriteAllBytes(resource.CreatePath(), www.bytes);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex, this);
                            OnStateChangedHandler(VideoPlayerHelper.MediaState.ERROR);
                            yield break;
                        }
                    }
                }
                // Reached only when the file already existed or has just been written.
                path = resource.GetPath();
            }
            else
            {
                Debug.LogErrorFormat(this, "Resource not found: {0}", key);
                OnStateChangedHandler(VideoPlayerHelper.MediaState.ERROR);
                yield break;
            }

            if (string.IsNullOrEmpty(path))
            {
                Debug.LogWarning("Video path invalid: " + key);
                OnStateChangedHandler(VideoPlayerHelper.MediaState.ERROR);
                yield break;
            }
            
            // A helper this controller already holds is reused as is, even for a different path.
            // Otherwise the registry supplies the helper for this path, or a new one is created
            // and registered.
            if (_helper == null && !VideoHelper.Helpers.TryGetValue(path, out _helper))
            {
                _helper = new VideoHelper(path);
                Debug.Log("Adding player: " + path);
                VideoHelper.Helpers.Add(path, _helper);
            }

            // Init and texture creation happen once per helper. Initialized is set only after the
            // texture is bound, and a failed Init leaves it false, so a later load tries again.
            if (!_helper.Initialized)
            {
                if (!_helper.Init())
                {
                    Debug.Log("Could not initialize video player");
                    OnStateChangedHandler(VideoPlayerHelper.MediaState.ERROR);
                    yield break;
                }

                CreatePlaybackTexture();
                _helper.Initialized = true;
            }
            
            // The player's own autoplay is requested only for a non-fullscreen autoPlay load. For
            // autoPlay with fullscreen, as from OnPlayOtherFullScreen, the media loads without
            // autoplay and the block below calls Play(true, 0) and reports PLAYING_FULLSCREEN.
            if (!_helper.Load(path, VideoPlayerHelper.MediaType.ON_TEXTURE_FULLSCREEN, autoPlay && !fullscreen, 0))
            {
                Debug.Log("Could not load video '" + path + "' for media type ON_TEXTURE_FULLSCREEN");
                OnStateChangedHandler(VideoPlayerHelper.MediaState.ERROR);
                yield break;
            }

            // Resets position and pause, and clears Prepared so that OnRenderObject binds the
            // texture and seeks again for the new media.
            _helper.CurrentSeek = 0f;
            _helper.Paused = false;
            _helper.Prepared = false;

            if (!fullscreen)
            {
                // This state is reported straight after Load, before OnRenderObject has observed
                // the player.
                OnStateChangedHandler(autoPlay ? VideoPlayerHelper.MediaState.PLAYING : VideoPlayerHelper.MediaState.READY);
            }

            fullScreen = fullscreen;
                    
            if (autoPlay && fullscreen)
            {
                _helper.Paused = false;
                _helper.Play(true, _helper.CurrentSeek);
                OnStateChangedHandler(VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN);
            }
        }
        
        protected virtual void OnStateChangedHandler(VideoPlayerHelper.MediaState state)
        {
            // The check reads the helper's previous state before the assignment below overwrites
            // it. Entering PLAYING_FULLSCREEN disables Vuforia and forces landscape. Any other
            // state that arrives while the stored state is PLAYING_FULLSCREEN enables Vuforia
            // again, which depends on this order.
            if (state == VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN)
            {
                VuforiaBehaviour.Instance.enabled = false;
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
            else if (_helper != null && _helper.State == VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN)
            {
                VuforiaBehaviour.Instance.enabled = true;
            }

            // Disabling also unregisters the component from EventCenter in OnDisable.
            if (state == VideoPlayerHelper.MediaState.ERROR)
            {
                enabled = false;
            }

            if (_helper != null)
            {
                _helper.State = state;
            }
            
            if (StateChangedHandler != null)
            {
                StateChangedHandler(state);
            }
            
            // Maps the stored state to the ARObject's events; any state not listed throws.
            if (_helper != null)
            {
                switch (_helper.State)
                {
                    // On REACHED_END the position rewinds to 0. With loop set, OnResume plays
                    // again in the last fullscreen mode and re-enters this method with a playing
                    // state.
                    case VideoPlayerHelper.MediaState.REACHED_END:
                        // restart
                        _helper.CurrentSeek = 0f;
                        if (arObject.loop)
                        {
                            OnResume(fullScreen);
                        }
                        break;
                    case VideoPlayerHelper.MediaState.PAUSED:
                    case VideoPlayerHelper.MediaState.STOPPED:
                    case VideoPlayerHelper.MediaState.READY:
                        arObject.onStop.Invoke();
                        break;
                    case VideoPlayerHelper.MediaState.PLAYING:
                        // onPlay is raised at the end of the current frame rather than inside this
                        // call.
                        StartCoroutine(Delay(new WaitForEndOfFrame(), () =>
                        {
                            arObject.onPlay.Invoke();
                        }));
                        break;
                    case VideoPlayerHelper.MediaState.NOT_READY:
                        arObject.onLoad.Invoke();
                        break;
                    case VideoPlayerHelper.MediaState.ERROR:
                        arObject.onError.Invoke();
                        break;
                    case VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private System.Collections.IEnumerator Delay(YieldInstruction yieldInstruction, Action action)
        {
            yield return yieldInstruction;
            action();
        }

        protected virtual void OnRenderObject()
        {
            // Does nothing without a helper, before Init, or while paused. Until Prepared is set,
            // every render polls the player; statuses not listed, such as NOT_READY, leave
            // Prepared false, so the next render polls again.
            if (_helper == null || !_helper.Initialized || _helper.Paused) return;
            
            if (!_helper.Prepared)
            {
                switch (_helper.GetStatus())
                {
                    case VideoPlayerHelper.MediaState.REACHED_END:
                    case VideoPlayerHelper.MediaState.PAUSED:
                    case VideoPlayerHelper.MediaState.STOPPED:
                    case VideoPlayerHelper.MediaState.PLAYING:
                    case VideoPlayerHelper.MediaState.READY:
                        // Media that cannot play on the texture only has its status reported.
                        // Otherwise the texture's native handle goes to the player and playback
                        // seeks to the stored position, such as the one OnPause saved.
                        if (!_helper.IsPlayableOnTexture())
                        {
                            OnStateChangedHandler(_helper.GetStatus());
                        }
                        else
                        {
                            _helper.SetVideoTextureID(_helper.Texture.GetNativeTexturePtr().ToInt32());
                            _helper.SeekTo(_helper.CurrentSeek);
                        }
                        _helper.Prepared = true;
                        break;
                    case VideoPlayerHelper.MediaState.ERROR:
                        Debug.Log("Could not load video '" + path + "' for media type ON_TEXTURE_FULLSCREEN");
                        OnStateChangedHandler(VideoPlayerHelper.MediaState.ERROR);
                        return;
                }
            }

            // For texture-capable media the result of UpdateVideoData is taken as the current
            // state; other media are only queried for their status.
            var state = _helper.IsPlayableOnTexture() ? _helper.UpdateVideoData() : _helper.GetStatus();
            
            if (state == VideoPlayerHelper.MediaState.PLAYING || state == VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN)
            {
                GL.InvalidateState();
            }

            // Only transitions are reported, so each state's events fire once per change rather
            // than on every render.
            if (state != _helper.State)
            {
                OnStateChangedHandler(state);
            }
        }

        /// <summary>
        /// Creates a texture only when the helper has none, so a helper reused from the registry
        /// keeps its own, then points the renderer at it. The texture starts at 0×0, and its native
        /// handle is passed to the player in OnRenderObject.
        /// </summary>
        protected virtual void CreatePlaybackTexture()
        {
            if (!_helper.Texture)
            {
                _helper.Texture = new Texture2D(0, 0, TextureFormat.RGB565, false)
                {
                    filterMode = FilterMode.Bilinear,
                    wrapMode = TextureWrapMode.Clamp
                };
            }

            SetTextureRenderer();
        }

        void SetTextureRenderer()
        {
            switch (arObject.videoRenderer)
            {
                case ARObject.VideoRenderer.RawImage:
                    arObject.image.texture = _helper.Texture;
                    break;
                case ARObject.VideoRenderer.Sprite:
                    arObject.sprite.sprite = Sprite.Create(_helper.Texture,
                        new Rect(0f, 0f, _helper.Texture.width, _helper.Texture.height), new Vector2(.5f, .5f));
                    break;
                case ARObject.VideoRenderer.Mesh:
                    arObject.mesh.material.mainTexture = _helper.Texture;
                    break;
            }

            // Y is always flipped; X is also flipped when the device camera faces the front.
            SetRendererUV(CameraDevice.Instance.GetCameraDirection() == CameraDevice.CameraDirection.CAMERA_FRONT, true);
        }

        void SetRendererUV(bool flipX, bool flipY)
        {
            switch (arObject.videoRenderer)
            {
                case ARObject.VideoRenderer.RawImage:
                    // For RawImage a flipped axis gets origin 1 and size -1, so flipX and flipY
                    // both true give Rect(1, 1, -1, -1). The Sprite case uses its flip flags and
                    // the Mesh case a negative texture scale.
                    arObject.image.uvRect = new Rect(flipX ? 1 : 0, flipY ? 1 : 0, flipX ? -1 : 1, flipY ? -1 : 1);
                    break;
                case ARObject.VideoRenderer.Sprite:
                    arObject.sprite.flipX = flipX;
                    arObject.sprite.flipY = flipY;
                    break;
                case ARObject.VideoRenderer.Mesh:
                    arObject.mesh.material.mainTextureScale = new Vector2(flipX ? -1 : 1, flipY ? -1 : 1);
                    break;
            }
        }
        
        /// <summary>
        /// This method is called when the app is paused and resumed on Android platform. 
        /// </summary>
        /// <param name="pause">Pause or Resume</param>
        protected virtual void OnApplicationPause(bool pause)
        {
            OnPause();
            OnStateChangedHandler(VideoPlayerHelper.MediaState.READY);
            if (!pause)
            {
                Screen.orientation = ScreenOrientation.Portrait;
            }
        }
        
        /// <summary> 
        /// This method is called when the player is destroyed on Unity engine. 
        /// </summary>
        protected virtual void OnDestroy()
        {
            // The registry entry is removed only when Dispose succeeds, and Dispose is never
            // called twice. A helper another controller still holds is left to that one.
            if (_helper != null && !_helper.Disposed && !Array.Exists(FindObjectsOfType<ARVideoController>(), c => c != this && c._helper == _helper) && _helper.Dispose())
            {
                Debug.Log("Closing video player...");
                _helper.Initialized = false;
                _helper.Prepared = false;
                
                Debug.Log("Removing player: " + path);
                // The entry is removed under this controller's current path.
                VideoHelper.Helpers.Remove(path);
            }
        }
        
        /// <summary> 
        /// This method pauses playback if playing.
        /// </summary>
        protected void OnPause()
        {
            if (_helper != null)
            {
                // Paused makes OnRenderObject skip polling, and CurrentSeek keeps the player
                // position so that OnResume continues from it.
                _helper.Paused = true;
                _helper.Pause();
                _helper.CurrentSeek = _helper.GetCurrentPosition();
                OnStateChangedHandler(VideoPlayerHelper.MediaState.PAUSED);
            }
        }

        /// <summary> 
        /// This method resumes playback if paused.
        /// </summary>
        protected void OnResume(bool fullscreen)
        {
            fullScreen = fullscreen;
            if (_helper != null)
            {
                // A stored position at or past the media length rewinds first. With a length of 30
                // and a position of 30, playback restarts at 0; otherwise it continues from the
                // saved position.
                if (_helper.CurrentSeek >= _helper.GetLength())
                {
                    _helper.CurrentSeek = 0f;
                }

                _helper.Paused = false;
                _helper.Play(fullscreen, _helper.CurrentSeek);
                OnStateChangedHandler(fullscreen ? VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN : VideoPlayerHelper.MediaState.PLAYING);
            }
        }

        /// <summary>
        /// This method restart playing the original media from "time 0"
        /// It can be playing, paused or stopped
        /// </summary>
        protected void OnRestart(bool fullscreen)
        {
            fullScreen = fullscreen;
            if (_helper != null)
            {
                // Unlike OnResume, this ignores the saved position; it also clears Paused, so
                // polling starts again.
                _helper.CurrentSeek = 0f;
                _helper.Paused = false;
                _helper.Play(fullscreen, _helper.CurrentSeek);
                OnStateChangedHandler(fullscreen ? VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN : VideoPlayerHelper.MediaState.PLAYING);
            }
        }

        /// <summary>
        /// This method stops playback.
        /// Note: Playback will resume from time 0.
        /// </summary>
        protected void OnStop()
        {
            if (_helper != null)
            {
                // Paused is left as it is, so OnRenderObject keeps polling a stopped player.
                _helper.Stop();
                _helper.CurrentSeek = 0f;
                OnStateChangedHandler(VideoPlayerHelper.MediaState.STOPPED);
            }
        }

        /// <summary>
        /// Toggles between playing and pause.
        /// </summary>
        protected void OnToggle(bool fullscreen)
        {
            // fullScreen is stored even when there is no helper. PLAYING pauses; PAUSED, STOPPED,
            // REACHED_END and READY resume; PLAYING_FULLSCREEN, NOT_READY and ERROR are ignored.
            fullScreen = fullscreen;
            if (_helper == null) return;
            if (_helper.State == VideoPlayerHelper.MediaState.PLAYING)
            {
                OnPause();
            } 
            else if (_helper.State == VideoPlayerHelper.MediaState.PAUSED || 
                     _helper.State == VideoPlayerHelper.MediaState.STOPPED || 
                     _helper.State == VideoPlayerHelper.MediaState.REACHED_END ||
                     _helper.State == VideoPlayerHelper.MediaState.READY)
            {
                OnResume(fullscreen);
            }
        }

        /// <summary>
        /// Play other video file.
        /// </summary>
        protected void OnPlayOther(string key)
        {
            // Starts a new autoplaying load on this component; LoadVideo unloads the previous
            // media.
            StartCoroutine(LoadVideo(key, true));
        }

        protected void OnPlayOtherFullScreen(string key)
        {
            StartCoroutine(LoadVideo(key, true, true));
        }

        public void Invoke(Event<string> @event)
        {
            // A found target gets the camera-dependent mirroring, a lost target only the vertical
            // flip, and other event names are ignored.
            switch (@event.Name)
            {
                case "TargetTracker/Target Found":
                    SetRendererUV(CameraDevice.Instance.GetCameraDirection() == CameraDevice.CameraDirection.CAMERA_FRONT, true);
                    break;
                case "TargetTracker/Target Lost":
                    SetRendererUV(false, true);
                    break;
            }
        }
    }
}
