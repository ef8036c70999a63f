/*
 * Drives an AudioSource on the same GameObject through the play, pause, stop and close hooks of
 * MediaPlayerViewModel. It also keeps display properties (background texture, foreground text,
 * colors, font size) that raise property-changed notifications only when their value actually
 * changes. Load only sets the clip, the autoplay flag and the loop flag on the source and does not
 * start playback. AutoPlay and Loop read straight from the AudioSource, so they report whatever
 * Load set last.
 */
using Ixvalin.ComponentModel.EventSystem;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
    [RequireComponent(typeof(AudioSource))]
    public sealed class AudioPlayerViewModel : MediaPlayerViewModel
    {
        private string _foreground;
        private Texture2D _background;

        private Color _backgroundColor;
        private Color _foregroundColor;

        private int _fontSize;

        public Texture2D Background
        {
            get { return _background; }
            set
            {
                // Textures compare by reference, so assigning the same texture again raises no
                // notification.
                if (ReferenceEquals(_background, value))
                {
                    return;
                }

                _background = value;
                OnPropertyChanged("Background");
            }
        }

        public string Foreground
        {
            get { return _foreground; }
            set
            {
                // Strings compare by value here, so assigning equal text raises no notification.
                if (_foreground == value)
                {
                    return;
                }

                _foreground = value;
                OnPropertyChanged("Foreground");
            }
        }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                if (_backgroundColor == value)
                {
                    return;
                }

                _backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        public Color ForegroundColor
        {
            get { return _foregroundColor; }
            set
            {
                if (_foregroundColor == value)
                {
                    return;
                }

                _foregroundColor = value;
                OnPropertyChanged("ForegroundColor");
            }
        }

        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if (_fontSize == value)
                {
                    return;
                }

                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        public override bool AutoPlay
        {
            get { return GetComponent<AudioSource>().playOnAwake; }
        }

        public override bool Loop
        {
            get { return GetComponent<AudioSource>().loop; }
        }

        protected override bool SupportDoubleTap
        {
            get { return false; }
        }

        protected override void OnPlay()
        {
            GetComponent<AudioSource>().Play();
        }

        protected override void OnPause()
        {
            GetComponent<AudioSource>().Pause();
        }

        protected override void OnStop()
        {
            GetComponent<AudioSource>().Stop();
        }

        /// <summary>
        /// Closing stops playback the same way OnStop does, and the clip stays assigned.
        /// </summary>
        protected override void OnClose()
        {
            GetComponent<AudioSource>().Stop();
        }

        /// <summary>
        /// Setting playOnAwake on an object that is already awake does not start playback; AutoPlay
        /// only reports the new value.
        /// </summary>
        public void Load(AudioClip audio, bool autoplay, bool loop)
        {
            AudioSource player = GetComponent<AudioSource>();

            player.clip = audio;
            player.playOnAwake = autoplay;
            player.loop = loop;
        }

        /// <summary>
        /// When full-screen playback is requested, this player pauses if it is playing and does
        /// nothing otherwise.
        /// </summary>
        [EventCallback(ApplicationCommand.PlayInFullScreen)]
        private void OnPlayInFullScreen()
        {
            if (IsPlaying)
            {
                Pause();
            }
        }
    }
}
