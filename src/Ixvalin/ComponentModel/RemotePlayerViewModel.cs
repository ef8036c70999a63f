/*
 * Wraps a MediaPlayerCtrl on the same object as a remote video player view model. Start, run as a
 * coroutine, resolves _url to a cached file, downloading it first through the policy WWW when no
 * cached copy exists. It then configures and loads the native player, and only after that marks
 * the model Ready. Play, pause, stop and close requests from the base class go to the
 * MediaPlayerCtrl, and Update copies the playback position into Progress. Fullscreen playback is
 * requested through the event dispatcher, and any other player that receives that command pauses
 * itself.
 */
using UnityEngine;
using System.Collections;

using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.Networking.Policy;

using WWW = Ixvalin.Networking.Policy.WWW;

namespace Ixvalin.ComponentModel
{

    [RequireComponent(typeof(MediaPlayerCtrl))]
    public sealed class RemotePlayerViewModel : MediaPlayerViewModel, IVideoPlayer, ICommander<ApplicationCommand>
    {
        /// <summary>
        /// Source address passed to WWW; an empty value makes Start set Failed without any
        /// download.
        /// </summary>
        [SerializeField]
        public string _url;

        [SerializeField]
        public bool _autoPlay;

        [SerializeField]
        public bool _loop;

        private bool _isLoading;

        private float _loadingProgress;

        private bool _ready = false;

        private bool _failed;

        /// <summary>
        /// Exposed to the base class as SupportDoubleTap, so turning it off disables the double-tap
        /// request for fullscreen playback.
        /// </summary>
        [SerializeField]
        public bool _supportFullscreen = true;

        public bool IsLoading
        {
            get
            {
                return this._isLoading;
            }
            private set
            {
                // Raising the change notification only on a real change keeps bound views from
                // refreshing when the same value is written again.
                if (this._isLoading == value)
                {
                    return;
                }
                this._isLoading = value;
                base.OnPropertyChanged("IsLoading");
            }
        }

        public float LoadingProgress
        {
            get
            {
                return this._loadingProgress;
            }
            private set
            {
                // Mathf.Approximately drops updates that differ only by float rounding, so
                // repeated progress callbacks with the same value do not notify listeners.
                if (Mathf.Approximately(this._loadingProgress, value))
                {
                    return;
                }
                this._loadingProgress = value;
                base.OnPropertyChanged("LoadingProgress");
            }
        }

        public bool Failed
        {
            get
            {
                return this._failed;
            }
            private set
            {
                if (this._failed == value)
                {
                    return;
                }
                this._failed = value;
                base.OnPropertyChanged("Failed");
            }
        }

        /// <summary>
        /// Read from the MediaPlayerCtrl on every access, with no caching here, so it reflects
        /// whatever texture the native player currently returns.
        /// </summary>
        public Texture Texture
        {
            get
            {
                return GetComponent<MediaPlayerCtrl>().GetVideoTexture();
            }
        }

        /// <summary>
        /// Stays false until Start has loaded the file and attached the gesture; OnDoubleTapped
        /// checks it so no fullscreen command is sent for a player with nothing loaded.
        /// </summary>
        protected override bool Ready
        {
            get
            {
                return this._ready;
            }
        }

        protected override IEnumerator Start()
        {
            // Reset first so the base class treats the player as not ready for the whole download.
            this._ready = false;
            if (string.IsNullOrEmpty(this._url))
            {
                Debug.LogWarning("Empty source url");
                this.Failed = true;
                yield break;
            }

            string file;
            // A cache hit skips the download and the loading state entirely and goes straight to
            // configuring the player with the cached file path.
            if (!WWW.GetCacheUrl(this._url, out file))
            {
                this.IsLoading = true;
                // The request is disposed when the using block ends, including on the early exits
                // below.
                using (WWW request = new WWW(this._url, true))
                {
                    request.ProgressChanged += delegate(float progress)
                    {
                        this.LoadingProgress = progress;
                    };
                    // Polling keepWaiting once per frame keeps the download from blocking the main
                    // thread; progress arrives through the ProgressChanged handler meanwhile.
                    while (request.keepWaiting)
                    {
                        yield return null;
                    }
                    if (!string.IsNullOrEmpty(request.error))
                    {
                        Debug.LogError(request.error);
                        this.Failed = true;
                        yield break;
                    }
                    // The downloaded data is not read from the request; the file path is looked up
                    // in the cache again, so a finished download that left no cache entry counts
                    // as a failure.
                    if (!WWW.GetCacheUrl(this._url, out file))
                    {
                        Debug.LogError("failed to retrieve " + this._url);
                        this.Failed = true;
                        yield break;
                    }
                }
                this.IsLoading = false;
            }

            MediaPlayerCtrl player = GetComponent<MediaPlayerCtrl>();
            player.m_strFileName = file;
            player.m_bAutoPlay = this._autoPlay;
            player.m_bLoop = this._loop;
            // The embedded player never runs fullscreen itself; fullscreen playback is requested
            // separately through the PlayInFullScreen command.
            player.m_bFullScreen = false;

            player.Load(file);

            // The gesture is attached before Ready becomes true, and Ready is set before autoplay,
            // so Play runs against a loaded player.
            this.AttachGesture();
            this._ready = true;
            if (this._autoPlay)
            {
                this.Play();
            }
        }

        public override bool AutoPlay
        {
            get
            {
                return this._autoPlay;
            }
        }

        public override bool Loop
        {
            get
            {
                return this._loop;
            }
        }

        protected override bool SupportDoubleTap
        {
            get
            {
                return this._supportFullscreen;
            }
        }

        protected override void OnPlay()
        {
            GetComponent<MediaPlayerCtrl>().Play();
        }

        protected override void OnPause()
        {
            GetComponent<MediaPlayerCtrl>().Pause();
        }

        protected override void OnStop()
        {
            GetComponent<MediaPlayerCtrl>().Stop();
        }

        /// <summary>
        /// Stop comes before UnLoad so playback is halted before the player's loaded media is
        /// released.
        /// </summary>
        protected override void OnClose()
        {
            GetComponent<MediaPlayerCtrl>().Stop();
            GetComponent<MediaPlayerCtrl>().UnLoad();
        }

        protected override void OnDoubleTapped(object sender, System.EventArgs e)
        {
            if (this.Ready)
            {
                EventDispatcher.SendCommand(this, ApplicationCommand.PlayInFullScreen, this);
            }
        }

        /// <summary>
        /// Progress is refreshed only while playing, so after a pause it keeps the last position.
        /// </summary>
        private void Update()
        {
            if (this.IsPlaying)
            {
                MediaPlayerCtrl player = GetComponent<MediaPlayerCtrl>();
                // Multiplying by 1f first keeps the division in floating point: a seek position of
                // 5000 with a duration of 20000 gives 0.25.
                this.Progress = 1f * player.GetSeekPosition() / player.GetDuration();
            }
        }

        [EventCallback(ApplicationCommand.PlayInFullScreen)]
        private void OnPlayInFullScreen(IVideoPlayer player)
        {
            // The sender itself also receives this command, so the reference check keeps the
            // player going fullscreen from pausing itself.
            if (!ReferenceEquals(player, this) && this.IsPlaying)
            {
                this.Pause();
            }
        }

        /// <summary>
        /// The explicit interface members forward to the base class members, so code holding an
        /// IVideoPlayer, such as the PlayInFullScreen command argument, reaches the base playback
        /// logic.
        /// </summary>
        void IVideoPlayer.Play()
        {
            this.Play();
        }

        void IVideoPlayer.Pause()
        {
            this.Pause();
        }

        bool IVideoPlayer.IsPlaying
        {
            get
            {
                return this.IsPlaying;
            }
        }

        /// <summary>
        /// Subscriptions are added to and removed from the base ProgressChanged event directly,
        /// with no wrapper of their own.
        /// </summary>
        event System.Action<float> IVideoPlayer.ProgressChanged
        {
            add
            {
                this.ProgressChanged += value;
            }
            remove
            {
                this.ProgressChanged -= value;
            }
        }
    }

}
