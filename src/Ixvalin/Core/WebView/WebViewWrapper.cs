/*
 * Wraps one UniWebView component, created on this object at first use, behind open, navigation and
 * padding calls, and turns its load events into the three public events carrying the current
 * forward and back availability.
 */
using System;
using UnityEngine;

namespace IxvaLin.Core.WebView
{
    /// <summary>
    /// The in-app browser, on a UniWebView of its own object: opens pages within the given paddings and reports
    /// loading (can go forward, can go back), loaded (the same) and errors.
    /// </summary>
    public class WebViewWrapper : MonoMessenger<WebViewWrapper>
    {
        public event Action<bool, bool> LoadingHandler;
        public event Action<bool, bool> Loadedhandler;
        public event Action<int, string> Errorhandler;

        private UniWebView _webView;

        /// <summary>
        /// Every public call goes through this getter, so the load events are subscribed only once,
        /// when the component is created.
        /// </summary>
        private UniWebView WebView
        {
            get
            {
                if (_webView == null)
                {
                    _webView = gameObject.AddComponentIfMissing<UniWebView>();
                    _webView.OnLoadBegin += OnLoadBegin;
                    _webView.OnLoadComplete += OnLoadComplete;
                }

                return _webView;
            }
        }

        public void SetPaddings(int left, int right, int top, int bottom)
        {
            // UniWebViewEdgeInsets takes top, left, bottom, right, so the parameters are reordered
            // here.
            WebView.insets = new UniWebViewEdgeInsets(top, left, bottom, right);
        }

        public void Open(string url)
        {
            WebView.Load(url);
            WebView.Show();
        }

        public void Refresh()
        {
            WebView.Reload();
        }

        public void Stop()
        {
            WebView.Stop();
        }

        public void Close()
        {
            // Close stops loading and hides the view but keeps the component, so a later Open
            // reuses it.
            WebView.Stop();
            WebView.Hide();
        }

        public void Forward()
        {
            WebView.GoForward();
        }

        public void Backward()
        {
            WebView.GoBack();
        }

        /// <summary>
        /// Messages received through the messenger base are only logged.
        /// </summary>
        protected override void OnReceive(string msg)
        {
            Debug.Log("WebView: " + msg);
        }

        private void OnLoadBegin(UniWebView webView, string url)
        {
            if (LoadingHandler != null)
            {
                // The arguments are (can go forward, can go back), read at the moment loading
                // begins.
                LoadingHandler(webView.CanGoForward(), webView.CanGoBack());
            }
        }

        private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
        {
            // A failed load raises only Errorhandler, never Loadedhandler.
            if (success)
            {
                if (Loadedhandler != null)
                {
                    Loadedhandler(webView.CanGoForward(), webView.CanGoBack());
                }
            }
            else if (Errorhandler != null)
            {
                // The web view gives no error code.
                Errorhandler(-1, errorMessage);
            }
        }
    }
}
