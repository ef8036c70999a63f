using Ixvalin.ComponentModel.Observable;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View
{
    /// <summary>
    /// The preview of a screenshot or recording: shown while one is held, with the buttons that save, discard
    /// or share it (their senders are set in the scene).
    /// </summary>
    [RequireComponent(typeof(CaptureViewModel))]
    public sealed class Capture : UIView<CaptureViewModel>
    {
        [SerializeField] private RawImage _image = null;

        [PropertyChangedCallback("Screenshot")]
        private void OnScreenshotChanged()
        {
            _image.texture = Context.Screenshot;
            if (Context.Screenshot)
                Show();
            else
                Hide();
        }
    }
}
