/*
 * Shows one bookmark and downloads its thumbnail image. Assigning a different Bookmark raises a
 * change notification and, when the bookmark has a thumb URL, restarts the download coroutine. A
 * finished download sets ThumbTexture, which raises its own notification.
 */
using System.Collections;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.WebApi;
using UnityEngine;
using Policy = Ixvalin.Networking.Policy;

namespace Ixvalin.ComponentModel
{
    public sealed class BookmarkViewModel : ViewModel
    {
        private BookmarkData _bookmark;
        private Texture2D _thumbTexture;

        public BookmarkData Bookmark
        {
            get { return _bookmark; }
            set
            {
                if (ReferenceEquals(_bookmark, value))
                {
                    return;
                }

                _bookmark = value;
                OnPropertyChanged("Bookmark");

                // A null bookmark, or one without a thumb, leaves ThumbTexture as it was.
                if (value != null && !string.IsNullOrEmpty(value.thumb))
                {
                    UpdateTexture();
                }
            }
        }

        public Texture2D ThumbTexture
        {
            get { return _thumbTexture; }
            private set
            {
                if (ReferenceEquals(_thumbTexture, value))
                {
                    return;
                }

                _thumbTexture = value;
                OnPropertyChanged("ThumbTexture");
            }
        }

        private void UpdateTexture()
        {
            // Stopping every coroutine first cancels any earlier download, so a slow response for
            // a previous bookmark cannot overwrite the new thumbnail.
            StopAllCoroutines();
            StartCoroutine(this.DownloadTexture());
        }

        private IEnumerator DownloadTexture()
        {
            // The URL is read when the coroutine starts, and the WWW object is disposed when the
            // block exits.
            using (Policy.WWW www = new Policy.WWW(this.Bookmark.thumb, true))
            {
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    this.ThumbTexture = www.texture;
                }
                else
                {
                    // On failure the error is logged and ThumbTexture keeps its previous value.
                    Debug.LogError(www.error);
                }
            }
        }
    }
}
