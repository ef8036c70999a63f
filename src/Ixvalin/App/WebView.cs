/*
 * Drives the native web view through the WebViewWrapper messenger and keeps the toolbar buttons in
 * step with page loading. While enabled it subscribes to the wrapper's loading, loaded and error
 * callbacks. Loading shows Stop and hides Refresh, loaded does the reverse, and both set the
 * forward and back buttons from the flags passed in. Open reserves room for the top and bottom
 * bars before loading the URL; the other public methods forward straight to the wrapper.
 */
using IxvaLin.Core;
using IxvaLin.Core.WebView;
using UnityEngine;
using UnityEngine.UI;

namespace IxvaLin.App
{
    public class WebView : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _top;
        [SerializeField]
        private RectTransform _bottom;

        [SerializeField]
        private Button _forward;
        [SerializeField]
        private Button _backward;
        [SerializeField]
        private Button _refresh;
        [SerializeField]
        private Button _stop;

        private void OnEnable()
        {
            // Handlers are added here and removed in OnDisable, so a disabled view gets no
            // callbacks and re-enabling it does not subscribe twice.
            MonoMessenger<WebViewWrapper>.Instance.LoadingHandler += OnLoadinghandler;
            MonoMessenger<WebViewWrapper>.Instance.Loadedhandler += OnLoadedhandler;
            MonoMessenger<WebViewWrapper>.Instance.Errorhandler += OnErrorhandler;
        }

        private void OnErrorhandler(int errorCode, string error)
        {
            Debug.LogError(errorCode + " " + error);
        }

        /// <summary>
        /// Virtual so a subclass can change how the toolbar reacts; the flags come from the wrapper
        /// on each loading callback.
        /// </summary>
        protected virtual void OnLoadinghandler(bool canGoForward, bool canGoBackward)
        {
            _forward.interactable = canGoForward;
            _backward.interactable = canGoBackward;
            _refresh.gameObject.SetActive(false);
            _stop.gameObject.SetActive(true);
        }

        protected virtual void OnLoadedhandler(bool canGoForward, bool canGoBackward)
        {
            _forward.interactable = canGoForward;
            _backward.interactable = canGoBackward;
            _refresh.gameObject.SetActive(true);
            _stop.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            MonoMessenger<WebViewWrapper>.Instance.LoadingHandler -= OnLoadinghandler;
            MonoMessenger<WebViewWrapper>.Instance.Loadedhandler -= OnLoadedhandler;
            MonoMessenger<WebViewWrapper>.Instance.Errorhandler -= OnErrorhandler;
        }


        public void Open(string url)
        {
            RectTransform parent = (RectTransform)_top.parent;
            // Bar heights become fractions of the parent's height, then screen pixels. For
            // example, a 100-unit bar in a 1000-unit parent on a 1920-pixel screen gives floor(0.1
            // * 1920) = 192. _bottom is measured against _top's parent, so both bars are expected
            // to sit under the same parent.
            float top = _top.rect.height / parent.rect.height;
            float bottom = _bottom.rect.height / parent.rect.height;

            int screenHeight = Screen.height;

            int paddingTop = Mathf.FloorToInt(top * screenHeight);
            int paddingBottom = Mathf.FloorToInt(bottom * screenHeight);

            // Left and right padding stay 0, and the paddings are set before Open is called.
            MonoMessenger<WebViewWrapper>.Instance.SetPaddings(0, 0, paddingTop, paddingBottom);


            MonoMessenger<WebViewWrapper>.Instance.Open(url);
        }

        public void Refresh()
        {
            MonoMessenger<WebViewWrapper>.Instance.Refresh();
        }

        public void Stop()
        {
            MonoMessenger<WebViewWrapper>.Instance.Stop();
        }

        public void Close()
        {
            MonoMessenger<WebViewWrapper>.Instance.Close();
        }

        public void Forward()
        {
            MonoMessenger<WebViewWrapper>.Instance.Forward();
        }

        public void Backward()
        {
            MonoMessenger<WebViewWrapper>.Instance.Backward();
        }
    }
}
