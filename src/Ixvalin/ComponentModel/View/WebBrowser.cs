/*
 * Panel hosting a UniWebView between header and footer bars, driven by the view model's Url. A
 * non-empty Url creates or reuses the web view, wires its callbacks, loads the address and shows
 * the panel. An empty Url hides the panel, and OnHide destroys the web view, so the next Url
 * builds and wires a fresh one. The navigation buttons stay disabled while a page loads and are
 * re-enabled from the web view's history when it finishes. A close request or a failed load goes
 * through CloseWebBrowser rather than hiding the panel directly.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using FlexiFramework.Tween;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof (WebBrowserViewModel))]
    public sealed class WebBrowser : UIView<WebBrowserViewModel>
    {
        #region Inspector

        // ReSharper disable InconsistentNaming
        [SerializeField] private RectTransform _header;
        [SerializeField] private RectTransform _footer;
        [SerializeField] private Button _backward;
        [SerializeField] private Button _forward;
        [SerializeField] private Button _refresh;
        // ReSharper restore InconsistentNaming

        #endregion

        private UniWebView _webView;

        #region Callback

        private UniWebViewEdgeInsets OnInsetsForScreenOreitation(UniWebView webView, UniWebViewOrientation orientation)
        {
            // Converts canvas units to screen pixels: with a 1920-pixel screen height and a
            // 1280-unit canvas, the scale is 1.5, so a 100-unit header gives a 150-pixel top
            // inset.
            var scale = UniWebViewHelper.screenHeight/Canvas.GetComponent<RectTransform>().rect.height;
            var top = scale*_header.rect.height;
            var bottom = scale*_footer.rect.height;
            // The int casts truncate; left and right insets are always zero.
            return new UniWebViewEdgeInsets((int) top, 0, (int) bottom, 0);
        }

        /// <summary>
        /// Messages from the page are received and ignored.
        /// </summary>
        private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
        {
        }

        /// <summary>
        /// Returning false keeps the web view from closing itself; the browser closes as Close
        /// does, through the application command, which clears Url (hiding the panel runs OnHide,
        /// which destroys the web view) and resumes the app.
        /// </summary>
        private bool OnWebViewShouldClose(UniWebView webView)
        {
            CloseWebBrowser();
            return false;
        }

        private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
        {
            // A failed load logs the error and closes the browser instead of showing an error
            // page.
            if (!success)
            {
                Debug.LogError(errorMessage);
                CloseWebBrowser();
                return;
            }
            // The web view itself is shown only after a successful load, and again after each
            // later one.
            _webView.Show(false, UniWebViewTransitionEdge.None, .4f);
            // Back and forward follow the web view's history; refresh is always enabled after
            // success.
            _backward.interactable = webView.CanGoBack();
            _forward.interactable = webView.CanGoForward();
            _refresh.interactable = true;
        }

        private void OnLoadBegin(UniWebView webView, string loadingUrl)
        {
            // All three buttons stay disabled for the whole load; only a successful completion
            // enables them again.
            _backward.interactable = false;
            _forward.interactable = false;
            _refresh.interactable = false;
        }

        #endregion

        #region Overrides

        protected override void OnShow(float duration, EasingCurve.EaseType easeType)
        {
            base.OnShow(duration, easeType);
            // Added to the base fade and raycast handling; OnHide moves the panel to TopOnBottom.
            FlexiTween.TweenAlignmentTo(RectTransform, FlexiTween.VerticalAlignment.TopOnTop)
                .SetDuration(duration)
                .SetEase(easeType)
                .StartWith(this);
            _backward.interactable = false;
            _forward.interactable = false;
            _refresh.interactable = false;
        }

        protected override void OnHide(float duration, EasingCurve.EaseType easeType)
        {
            base.OnHide(duration, easeType);
            FlexiTween.TweenAlignmentTo(RectTransform, FlexiTween.VerticalAlignment.TopOnBottom)
                .SetDuration(duration)
                .SetEase(easeType)
                .StartWith(this);
            // Clearing the field makes the next non-empty Url add or fetch a web view and
            // subscribe its callbacks again.
            if (_webView)
            {
                Destroy(_webView);
                _webView = null;
            }
            _backward.interactable = false;
            _forward.interactable = false;
            _refresh.interactable = false;
        }

        [PropertyChangedCallback("Url")]
        private void OnUrlChanged()
        {
            // An empty or null Url is the hide signal; nothing is loaded.
            if (string.IsNullOrEmpty(Context.Url))
            {
                Hide();
                return;
            }
            if (!_webView)
            {
                // Reuses a UniWebView already on the GameObject, or adds one. The callbacks are
                // subscribed only here, once per web view instance.
                _webView = GetComponent<UniWebView>();
                if (!_webView) _webView = gameObject.AddComponent<UniWebView>();
                _webView.OnLoadBegin += OnLoadBegin;
                _webView.OnLoadComplete += OnLoadComplete;
                _webView.OnWebViewShouldClose += OnWebViewShouldClose;
                _webView.OnReceivedMessage += OnReceivedMessage;
                _webView.InsetsForScreenOreitation += OnInsetsForScreenOreitation;
                _webView.SetShowSpinnerWhenLoading(true);
                // Same calculation as OnInsetsForScreenOreitation, applied at creation; the
                // callback recalculates it when the orientation changes.
                var scale = UniWebViewHelper.screenHeight / Canvas.GetComponent<RectTransform>().rect.height;
                var top = scale * _header.rect.height;
                var bottom = scale * _footer.rect.height;
                _webView.insets = new UniWebViewEdgeInsets((int) top, 0, (int) bottom, 0);
            }
            // Each Url change loads the new address; Show does nothing more when the panel is
            // already visible.
            _webView.Load(Context.Url);
            Show();
        }

        #endregion

        #region Event

        public void Backward()
        {
            if (_webView)
                _webView.GoBack();
        }

        public void Forward()
        {
            if (_webView)
                _webView.GoForward();
        }

        public void Reload()
        {
            if (_webView)
                _webView.Reload();
        }

        public void CloseWebBrowser()
        {
            // The panel is not hidden here; it hides only when the Url callback sees an empty Url.
            EventDispatcher.SendCommand(this, ApplicationCommand.CloseWebBrowser);
        }

        #endregion
    }
}
