/*
 * Keeps the toggle graphic enabled only while the VideoPlayerViewModel's IsPlaying is false,
 * updating it on every IsPlaying change bound through View<T>.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixvalin.ComponentModel.Observable;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof (VideoPlayerViewModel))]
    public sealed class VideoPlayer : View<VideoPlayerViewModel>
    {
        #region Inspector

        // ReSharper disable InconsistentNaming
        [SerializeField] private Graphic _toggle;
        // ReSharper restore InconsistentNaming

        #endregion

        #region Interface

        [PropertyChangedCallback("IsPlaying")]
        private void OnPlayStateChanged()
        {
            // The Unity null check makes an unassigned toggle a silent no-op.
            if (_toggle)
                _toggle.enabled = !Context.IsPlaying;
        }

        #endregion
    }
}
