/*
 * Mirrors the audio player view model in the UI; each property notification updates one visual.
 * The background goes to the RawImage required on the same object, and the text overlay goes to
 * _foreground.
 */
using UnityEngine;
using UnityEngine.UI;

using Ixvalin.ComponentModel.Observable;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(AudioPlayerViewModel), typeof(RawImage))]
    public sealed class AudioPlayer : View<AudioPlayerViewModel>
    {
        [SerializeField]
        private Graphic _toggle;

        [SerializeField]
        private Text _foreground;

        [PropertyChangedCallback("IsPlaying")]
        private void OnPlayStateChanged()
        {
            // The _toggle graphic is visible only while nothing is playing.
            _toggle.enabled = !Context.IsPlaying;
        }

        [PropertyChangedCallback("Background")]
        private void OnBackgroundChanged()
        {
            // GetComponent succeeds because RequireComponent guarantees a RawImage on this object.
            GetComponent<RawImage>().texture = Context.Background;
        }

        [PropertyChangedCallback("Foreground")]
        private void OnForegroundChanged()
        {
            _foreground.text = Context.Foreground;
        }

        [PropertyChangedCallback("BackgroundColor")]
        private void OnBackgroundColorChanged()
        {
            GetComponent<RawImage>().color = Context.BackgroundColor;
        }

        [PropertyChangedCallback("ForegroundColor")]
        private void OnForegroundColorChanged()
        {
            _foreground.color = Context.ForegroundColor;
        }

        [PropertyChangedCallback("FontSize")]
        private void OnFontSizeChanged()
        {
            // Best fit is switched off first, because Text ignores fontSize while
            // resizeTextForBestFit is on.
            _foreground.resizeTextForBestFit = false;
            _foreground.fontSize = Context.FontSize;
        }
    }
}
