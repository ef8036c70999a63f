/*
 * Mirrors a player view model onto optional graphics: a play marker while not playing, a loading
 * graphic with a sprite animation and percentage text while loading, and a failure graphic. Every
 * field is checked before use, so any of them may be left unassigned in the scene.
 */
using Ixvalin.ComponentModel.Observable;
using FlexiFramework.Tween.Components;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(RemotePlayerViewModel))]
    public sealed class RemotePlayer : View<RemotePlayerViewModel>
    {
        [SerializeField] public Graphic _failed = null;
        [SerializeField] public Graphic _loading = null;
        /// <summary>
        /// Sprite animation started with Tween and halted with Stop as loading starts and ends.
        /// </summary>
        [SerializeField] public TweenSprites _loadingFx = null;
        [SerializeField] public Graphic _play = null;
        [SerializeField] public Text _progressText = null;

        [PropertyChangedCallback("IsPlaying")]
        private void OnPlayStateChanged()
        {
            if (_play)
            {
                // The play marker shows whenever IsPlaying is false.
                _play.enabled = !Context.IsPlaying;
            }
        }

        [PropertyChangedCallback("IsLoading")]
        private void OnLoadingStateChanged()
        {
            if (Context.IsLoading)
            {
                if (_loading)
                {
                    _loading.enabled = true;
                }
                if (_loadingFx)
                {
                    // Starts the sprite animation; the else branch stops it when loading ends.
                    _loadingFx.Tween();
                }
                if (_progressText)
                {
                    _progressText.enabled = true;
                }
            }
            else
            {
                if (_loading)
                {
                    _loading.enabled = false;
                }
                if (_loadingFx)
                {
                    _loadingFx.Stop();
                }
                if (_progressText)
                {
                    _progressText.enabled = false;
                }
            }
        }

        [PropertyChangedCallback("LoadingProgress")]
        private void OnLoadingProgressChanged()
        {
            if (_progressText)
            {
                // Trim removes '%' from both ends; for example, "75%" becomes "75".
                _progressText.text = Context.LoadingProgress.ToString("P0").Trim('%');
            }
        }

        [PropertyChangedCallback("Failed")]
        private void OnFailedChanged()
        {
            // Clearing Failed changes nothing here; this view only ever turns the failed graphic
            // on.
            if (!Context.Failed)
            {
                return;
            }

            // A failure shows only the failed graphic and stops the loading animation.
            if (_failed)
            {
                _failed.enabled = true;
            }
            if (_play)
            {
                _play.enabled = false;
            }
            if (_loading)
            {
                _loading.enabled = false;
            }
            if (_loadingFx)
            {
                _loadingFx.Stop();
            }
            if (_progressText)
            {
                _progressText.enabled = false;
            }
        }
    }
}
