/*
 * Mirrors the view model's visibility, video texture and progress onto the screen image and an
 * optional slider, and turns taps on the screen into application commands sent through
 * EventDispatcher. The gestures are added to the screen object in code, at Start.
 */
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View
{
    /// <summary>
    /// Shows the full-screen player's video texture on the screen image while the player is
    /// visible. A tap on the screen toggles playing, a double tap leaves full screen.
    /// </summary>
    [RequireComponent(typeof(FullScreenPlayerViewModel))]
    public sealed class FullScreenPlayer : View<FullScreenPlayerViewModel>
    {
        [SerializeField] private RawImage _screen;
        [SerializeField] private Slider _progress;

        private void Start()
        {
            // Two separate TapGesture components go on the same object: this one keeps the default
            // tap count, the next one requires two taps.
            _screen.gameObject.AddComponent<TapGesture>().Tapped += OnTapped;
            var doubleTap = _screen.gameObject.AddComponent<TapGesture>();
            doubleTap.NumberOfTapsRequired = 2;
            doubleTap.Tapped += OnDoubleTapped;
            // Sets the starting state here; OnVisibleChanged keeps it in step afterwards.
            _screen.gameObject.SetActive(Context.IsVisible);
        }

        [PropertyChangedCallback("IsVisible")]
        private void OnVisibleChanged()
        {
            _screen.gameObject.SetActive(Context.IsVisible);
        }

        [PropertyChangedCallback("VideoTexture")]
        private void OnVideoTextureChanged()
        {
            _screen.texture = Context.VideoTexture;
        }

        [PropertyChangedCallback("Progress")]
        private void OnProgressChanged()
        {
            // The slider is optional: with none assigned, progress updates are ignored.
            if (_progress)
            {
                _progress.value = Context.Progress;
            }
        }

        private void OnTapped(object sender, System.EventArgs e)
        {
            EventDispatcher.SendCommand(this, ApplicationCommand.ToggleFullScreenPlayer);
        }

        private void OnDoubleTapped(object sender, System.EventArgs e)
        {
            EventDispatcher.SendCommand(this, ApplicationCommand.QuitFullScreenPlayer);
        }
    }
}
