/*
 * Draws one album tile: its title, a cover downloaded from the item's Cover address, a state
 * indicator and a progress readout, each updated when the matching view-model property changes.
 * The State decides which indicator sprite shows and whether the mask and progress objects are
 * active. OnClick turns that same State into a download or open command for the item.
 * RemoteAlbumList creates these tiles and sets each one's Item.
 */
using System;
using System.Collections;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using UnityEngine;
using UnityEngine.UI;
using WWW = Ixvalin.Networking.Policy.WWW;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(RemoteAlbumViewModel))]
    public sealed class RemoteAlbum : View<RemoteAlbumViewModel>
    {
        [SerializeField] private Text _title = null;
        [SerializeField] private RawImage _image = null;
        [SerializeField] private Sprite _downloadable = null;
        [SerializeField] private Sprite _updatable = null;
        [SerializeField] private Sprite _uptodate = null;
        [SerializeField] private Image _indicator = null;
        [SerializeField] private GameObject _progress = null;
        [SerializeField] private Text _progressText = null;
        [SerializeField] private GameObject _mask = null;

        [PropertyChangedCallback("State")]
        private void OnStateChanged()
        {
            // Each known state sets the indicator, progress, mask and raycast target together;
            // None leaves all of them as they were.
            switch (Context.State)
            {
                case AlbumState.None:
                    break;
                case AlbumState.Downloadable:
                    _indicator.sprite = _downloadable;
                    _indicator.enabled = true;
                    _progress.SetActive(false);
                    _mask.SetActive(true);
                    _image.raycastTarget = true;
                    break;
                case AlbumState.Updatable:
                    _indicator.sprite = _updatable;
                    _indicator.enabled = true;
                    _progress.SetActive(false);
                    _mask.SetActive(true);
                    _image.raycastTarget = true;
                    break;
                case AlbumState.Downloading:
                    _indicator.enabled = false;
                    _progress.SetActive(true);
                    _mask.SetActive(true);
                    // While downloading, the image stops taking raycasts, and the indicator is
                    // hidden in favour of the progress object.
                    _image.raycastTarget = false;
                    break;
                case AlbumState.UpToDate:
                    _indicator.sprite = _uptodate;
                    _indicator.enabled = true;
                    _progress.SetActive(false);
                    _mask.SetActive(false);
                    _image.raycastTarget = true;
                    break;
                default:
                    // Any value outside the five listed cases throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        [PropertyChangedCallback("Item")]
        private IEnumerator OnItemChanged()
        {
            // A null Item keeps the previous title and cover.
            if (Context.Item != null)
            {
                _title.text = Context.Item.Title;
                
                // The using block disposes the request only after the coroutine resumes from the
                // yield and has read its result.
                using (var www = new WWW(Context.Item.Cover, true))
                {
                    yield return www;

                    if (!string.IsNullOrEmpty(www.error))
                    {
                        Debug.LogError(www.error);
                    }
                    else
                    {
                        _image.texture = www.texture;
                        // The 1f factor makes the division floating point; for example, an 800×600
                        // cover gives 1.333. The image needs an AspectRatioFitter component.
                        _image.GetComponent<AspectRatioFitter>().aspectRatio = 1f * _image.texture.width / _image.texture.height;
                    }
                }
            }
        }

        [PropertyChangedCallback("Progress")]
        private void OnProgressChanged()
        {
            _progressText.text = Context.Progress.ToString("P0").TrimEnd('%');
        }

        public void OnClick()
        {
            // Downloading has no case, so clicks do nothing in that state; Downloadable and
            // Updatable both ask for a download.
            switch (Context.State)
            {
                case AlbumState.None:
                    break;
                case AlbumState.Downloadable:
                case AlbumState.Updatable:
                    EventDispatcher.SendCommand<ApplicationCommand>(this,
                        ApplicationCommand.DownloadCollection, Context.Item);
                    break;
                case AlbumState.UpToDate:
                    EventDispatcher.SendCommand<ApplicationCommand>(this,
                        ApplicationCommand.OpenCollection, Context.Item);
                    break;
            }
        }
    }
}
