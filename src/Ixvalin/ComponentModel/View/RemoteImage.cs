/*
 * One row of a collection list: shows the name, loads the picture from the Image address, and on
 * click sends a preview command with the row's ID. RemoteAlbumItem sets ID, Name and Image on the
 * view model.
 */
using System.Collections;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(RemoteImageVewModel))]
    public sealed class RemoteImage : View<RemoteImageVewModel>
    {
        [SerializeField] private Text _title = null;
        [SerializeField] private RawImage _image = null;

        [PropertyChangedCallback("Name")]
        private void OnNameChanged()
        {
            _title.text = Context.Name;
        }

        [PropertyChangedCallback("Image")]
        private IEnumerator OnImageChanged()
        {
            using (var www = new WWW(Context.Image))
            {
                yield return www;

                // On error the previous texture stays and the error is only logged.
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError(www.error);
                }
                else
                {
                    _image.texture = www.texture;
                }
            }
        }

        public void OnClick()
        {
            // The ID is the targetId read from config.info.
            EventDispatcher.SendCommand<ApplicationCommand>(this, ApplicationCommand.PreviewCollectionImage, Context.ID);
        }
    }
}
