/*
 * One search result entry. Each context property change updates its own widgets, and Switch sends
 * this result as the command argument.
 */
using UnityEngine;
using UnityEngine.UI;

using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;


namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(AlbumViewModel))]
    public sealed class Album : View<AlbumViewModel>
    {
        [SerializeField]
        private Text _albumTitle;

        [SerializeField]
        private Button _button;

        [SerializeField]
        private Text _imageTitle;

        [SerializeField]
        private RawImage _thumb;

        [SerializeField]
        private Toggle _toggle;

        [SerializeField]
        private Text _userName;

        [PropertyChangedCallback("Search")]
        private void OnAlbumChanged()
        {
            // Search and its album, image and user must all be non-null when Search changes; a
            // null among them throws here.
            _albumTitle.text = Context.Search.album.name;
            _imageTitle.text = Context.Search.image.name;
            _userName.text = Context.Search.user.name;
        }

        [PropertyChangedCallback("ThumbTexture")]
        private void OnThumbChanged()
        {
            _thumb.texture = Context.ThumbTexture;
        }

        [PropertyChangedCallback("IsSelected")]
        private void OnSelectionStateChanged()
        {
            // A selected entry shows as toggled and its button is disabled, so the current result
            // cannot be switched to again.
            _toggle.isOn = Context.IsSelected;
            _button.interactable = !Context.IsSelected;
        }

        public void Switch()
        {
            this.SendCommand(ApplicationCommand.SwitchSearchResult, Context.Search);
        }
    }
}
