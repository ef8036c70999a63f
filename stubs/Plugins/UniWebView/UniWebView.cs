// Stand-in for UniWebView 2.x (native web view component): Load fetches the page over HTTP through the Unity
// stand-in's WWW (STUB_HOSTS applies), raises OnLoadBegin / OnLoadComplete(success, error), keeps the page text and a
// back/forward history; a uniwebview:// URL is a message to the app (OnReceivedMessage). The Android back key (input
// verb `back`) goes back or asks OnWebViewShouldClose; `link` taps a link of the page. Show/Hide keep the visibility
// (no rendering).
// UniWebViewOrientation and UniWebViewTransitionEdge are the package's files in src/, compiled into this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public struct UniWebViewEdgeInsets
{
    public int top, left, bottom, right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }
}

public static class UniWebViewHelper
{
    public static int screenHeight => Screen.height;
    public static int screenWidth => Screen.width;
}

/// <summary>A message from the page: a URL "uniwebview://path?key=value&amp;…".</summary>
public partial class UniWebViewMessage
{
    public UniWebViewMessage(string rawMessage)
    {
        this.rawMessage = rawMessage;
        var uri = new Uri(rawMessage);
        scheme = uri.Scheme;
        path = Uri.UnescapeDataString((uri.Host + uri.AbsolutePath).TrimEnd('/'));
        args = new Dictionary<string, string>();
        foreach (string pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            args[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
        }
    }

    public string rawMessage { get; }
    public string scheme { get; }
    public string path { get; }
    public Dictionary<string, string> args { get; }
}

public partial class UniWebView : MonoBehaviour
{
    public delegate void LoadBeginDelegate(UniWebView webView, string loadingUrl);
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
    public delegate UniWebViewEdgeInsets InsetsForScreenOreitationDelegate(UniWebView webView, UniWebViewOrientation orientation);

    public event LoadBeginDelegate OnLoadBegin;
    public event LoadCompleteDelegate OnLoadComplete;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
    public event InsetsForScreenOreitationDelegate InsetsForScreenOreitation;

    private readonly List<string> _history = new List<string>();
    private int _index = -1;
    private WWW _request;
    private bool _beginPending;
    private ScreenOrientation _orientation;

    /// <summary>
    /// Setting insets only stores them here. No view is moved or resized, whereas in UniWebView the
    /// insets set the web view's margins from the screen edges.
    /// </summary>
    public UniWebViewEdgeInsets insets { get; set; }
    /// <summary>The page shown (or being loaded).</summary>
    public string url { get; private set; } = "";
    /// <summary>The text of the last page loaded (stand-in: what the web view would render).</summary>
    public string Content { get; private set; } = "";
    public bool IsShowing { get; private set; }
    public bool IsLoading => _request != null;
    /// <summary>
    /// The flag is only kept here and no spinner is ever shown, whereas UniWebView shows a loading
    /// indicator over the web view while a page loads when this is true.
    /// </summary>
    public bool ShowSpinnerWhenLoading { get; private set; } = true;

    public void SetShowSpinnerWhenLoading(bool show) => ShowSpinnerWhenLoading = show;

    public void Load(string aUrl)
    {
        if (aUrl != null && aUrl.StartsWith("uniwebview://", StringComparison.OrdinalIgnoreCase))
        {
            OnReceivedMessage?.Invoke(this, new UniWebViewMessage(aUrl));
            return;
        }
        _history.RemoveRange(_index + 1, _history.Count - _index - 1);
        _history.Add(aUrl);
        _index = _history.Count - 1;
        Navigate(aUrl);
    }

    public void Reload()
    {
        if (_index >= 0) Navigate(_history[_index]);
    }

    public void Stop()
    {
        _request?.Dispose();
        _request = null;
        _beginPending = false;
    }

    public bool CanGoBack() => _index > 0;

    public bool CanGoForward() => _index < _history.Count - 1;

    public void GoBack()
    {
        if (CanGoBack()) Navigate(_history[--_index]);
    }

    public void GoForward()
    {
        if (CanGoForward()) Navigate(_history[++_index]);
    }

    public void Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        IsShowing = true;
        if (finishAction != null) StartCoroutine(After(fade || direction != UniWebViewTransitionEdge.None ? duration : 0, finishAction));
    }

    public void Hide(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        IsShowing = false;
        if (finishAction != null) StartCoroutine(After(fade || direction != UniWebViewTransitionEdge.None ? duration : 0, finishAction));
    }

    private IEnumerator After(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    private void Navigate(string aUrl)
    {
        Stop();
        url = aUrl ?? "";
        // The page is fetched as plain text through WWW, so no scripts run and no images or styles
        // load, unlike the native web view, which renders the page and runs its JavaScript.
        _request = new WWW(url);
        _beginPending = true;
    }

    private void Awake()
    {
        _orientation = Screen.orientation;
    }

    private void Update()
    {
        if (_beginPending)
        {
            _beginPending = false;
            OnLoadBegin?.Invoke(this, url);
        }
        if (_request != null && _request.isDone)
        {
            WWW done = _request;
            _request = null;
            string error = done.error;
            if (error == null) Content = done.text;
            done.Dispose();
            OnLoadComplete?.Invoke(this, error == null, error);
        }
        if (Screen.orientation != _orientation)
        {
            _orientation = Screen.orientation;
            if (InsetsForScreenOreitation != null)
                insets = InsetsForScreenOreitation(this, _orientation == ScreenOrientation.Portrait || _orientation == ScreenOrientation.PortraitUpsideDown
                    ? UniWebViewOrientation.Portrait : UniWebViewOrientation.LandScape);
        }
    }

    /// <summary>The Android back key on a shown web view: back in its history, else it asks whether to close.</summary>
    internal void BackKey()
    {
        if (CanGoBack()) GoBack();
        else if (OnWebViewShouldClose == null || OnWebViewShouldClose(this)) Destroy(this);
    }

    internal static void RegisterVerbs()
    {
        UnityStub.InputDevice.Register("back", _ =>
        {
            foreach (UniWebView w in FindObjectsOfType<UniWebView>())
                if (w.IsShowing) w.BackKey();
        }, "back: the Android back key on a shown web view (back in its history, or close)");
        UnityStub.InputDevice.Register("link", text =>
        {
            foreach (UniWebView w in FindObjectsOfType<UniWebView>())
                if (w.IsShowing) w.Link(text);
        }, "link [text]: follow the link with that text on a shown web view; without text, list the page's links");
    }

    /// <summary>A tap on a link of the page (by its text) loads its target; no text prints the page's URL and links.</summary>
    internal void Link(string text)
    {
        var links = Regex.Matches(Content, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline)
            .Select(m => (Text: Regex.Replace(m.Groups[2].Value, "<[^>]*>", "").Trim(), Url: new Uri(new Uri(url), m.Groups[1].Value).ToString()));
        if (text.Length == 0)
        {
            Console.Out.Write(url + "\n" + string.Concat(links.Select(l => $"  link \"{l.Text}\" {l.Url}\n")));
            return;
        }
        string target = links.FirstOrDefault(l => string.Equals(l.Text, text, StringComparison.OrdinalIgnoreCase)).Url;
        if (target == null) throw new UnityStub.InputDevice.InputException($"no link '{text}' on {url}");
        Load(target);
    }

    private void OnDestroy() => Stop();
}
