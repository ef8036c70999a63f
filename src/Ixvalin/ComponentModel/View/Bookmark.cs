/*
 * One saved bookmark entry. The title and date come from the Bookmark property, the thumbnail
 * comes from ThumbTexture, and Preview sends the bookmark as the command argument.
 */
using UnityEngine;
using UnityEngine.UI;

using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;


namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(BookmarkViewModel))]
    public sealed class Bookmark : View<BookmarkViewModel>
    {
        [SerializeField]
        private RawImage _thumbImage;

        [SerializeField]
        private Text _title;

        [SerializeField]
        private Text _datetime;

        [PropertyChangedCallback("Bookmark")]
        private void OnBookmarkChanged()
        {
            _title.text = Context.Bookmark.name;
            // Shows only the date, as a four-digit year, then month and day zero-padded to two
            // digits, all separated by hyphens.
            _datetime.text = Context.Bookmark.date.ToString("yyyy-MM-dd");
        }

        [PropertyChangedCallback("ThumbTexture")]
        private void OnThumbChanged()
        {
            var thumb = Context.ThumbTexture;

            // The texture is assigned before the null check, so a null thumbnail clears the image.
            _thumbImage.texture = thumb;
            if (!thumb)
                return;

            // Multiplying by 1.0f makes the division floating-point, so a 640 by 480 thumbnail
            // gives 1.333 rather than 1. The image object must have an AspectRatioFitter.
            _thumbImage.GetComponent<AspectRatioFitter>().aspectRatio = 1.0f * thumb.width / thumb.height;
        }

        public void Preview()
        {
            this.SendCommand(ApplicationCommand.PreviewBookmark, Context.Bookmark);
        }
    }
}
