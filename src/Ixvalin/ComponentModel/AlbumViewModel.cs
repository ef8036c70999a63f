/*
 * Holds one album search result, its selection state and a thumbnail texture downloaded from the
 * album's thumb address. Assigning a new Search stops any download still running, then starts a
 * new one, or clears the texture if there is no thumb. Only the most recent request can therefore
 * set ThumbTexture.
 */
using System.Collections;
using UnityEngine;
using WWW = Ixvalin.Networking.Policy.WWW;
using Ixvalin.WebApi;
using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
    public sealed class AlbumViewModel : ViewModel
    {
        private ImageSearchData _search;
        private Texture2D _thumbTexture;
        private bool _isSelected;

        #region Interface

        public ImageSearchData Search
        {
            get { return _search; }
            set
            {
                // Reference comparison: assigning the same object again neither notifies nor
                // downloads.
                if (_search == value) return;
                _search = value;
                OnPropertyChanged("Search");
                // Assigning null throws here, after _search has already been replaced and the
                // notification raised.
                if (!string.IsNullOrEmpty(value.album.thumb))
                    UpdateTexture();
                else
                {
                    // An album without a thumbnail shows none, and no earlier download may set one.
                    StopAllCoroutines();
                    ThumbTexture = null;
                }
            }
        }

        public Texture2D ThumbTexture
        {
            get { return _thumbTexture; }
            private set
            {
                if (_thumbTexture == value) return;
                _thumbTexture = value;
                OnPropertyChanged("ThumbTexture");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        #endregion

        private void UpdateTexture()
        {
            // StopAllCoroutines cancels every coroutine on this behaviour, including an earlier
            // DownloadTexture still waiting on its request.
            StopAllCoroutines();
            StartCoroutine(DownloadTexture());
        }

        private IEnumerator DownloadTexture()
        {
            // get texture through uri
            using (var www = new WWW(Search.album.thumb, true))
            {
                yield return www;
                // On error the previous ThumbTexture is kept and the error is only logged.
                if (string.IsNullOrEmpty(www.error))
                    ThumbTexture = www.texture;
                else
                    Debug.LogError(www.error);
            }
        }
    }
}
