/*
 * Drives the example scene to check what poster01's recognised content offers: switching albums
 * from the thumb menu, and opening the web browser from a tapped element. Scan starts the world,
 * waits for Loaded, runs an optional step and then scans the target. Scene returns the TwoDScene
 * under the current trackable, or null while no trackable is current.
 */
using System;
using System.Collections.Generic;
using Ixvalin.ComponentModel;
using UnityEngine;
using Vuforia;
using Xunit;

/// <summary>What a recognised target's content offers in the example's scene: the album switch and the web browser.</summary>
public class RecognisedContentTests
{
    private const string Content = "poster01:poster01/TwoDScene/", Pages = "http://www.ixvalin.example/content/eyesarapp/universal/pages/";

    private static TrackedViewModel Tracked => World.Find("Canvas/Tracked").GetComponent<TrackedViewModel>();

    private static Transform Scene => Tracked.CurrentTrackable ? Tracked.CurrentTrackable.transform.Find("TwoDScene") : null;

    private static void Scan(string target, Action before = null)
    {
        World.Start();
        World.Until(() => Tracked.ApplicationState == ApplicationState.Loaded, "Loaded");
        // The optional step runs after Loaded but before the scan, so a test can first wait for
        // something the launcher does.
        before?.Invoke();
        World.Scan(target);
    }

    [Fact]
    public void Switching_to_the_second_album_and_back_rebuilds_the_content_without_an_exception()
    {
        var exceptions = new List<string>();
        // Exceptions thrown during frames are logged, not thrown into the test, so they are
        // collected here and checked only after the handler is removed.
        Application.LogCallback log = (condition, trace, type) => { if (type == LogType.Exception) exceptions.Add(condition); };
        Application.logMessageReceived += log;
        try
        {
            Scan("poster01");
            // The album list is reached through the thumb menu, which shows in Cloud mode only.
            Assert.Equal(VuforiaMode.Cloud, Tracked.VuforiaMode);
            World.Do("click Canvas/Tracked/SubHeader/ThumbMenu/Albums");
            // The list must hold two Album clones; #2 and #1 after the name select the second and
            // the first.
            World.Until(() => World.Find("Canvas/Tracked/List/Group").transform.childCount == 2, "the albums");
            World.Do("click Canvas/Tracked/List/Group/Album(Clone)#2/Button");
            // Both the second album's Video element and a Loaded target state are awaited, so the
            // switch back starts from a fully built album.
            World.Until(() => Scene && Scene.Find("Video") && Scene.Find("Video").GetComponent<VideoPlayerViewModel>()
                && Tracked.TargetState == TargetState.Loaded, "the second album's video");
            World.Do("click Canvas/Tracked/SubHeader/ThumbMenu/Albums");
            World.Until(() => World.Find("Canvas/Tracked/List/Group").transform.childCount == 2, "the albums");
            World.Do("click Canvas/Tracked/List/Group/Album(Clone)#1/Button");
            World.Until(() => Scene && Scene.Find("Image"), "the first album's image");
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
        Assert.Empty(exceptions);
    }

    [Fact]
    public void A_tapped_OpenUrl_element_opens_the_browser_and_the_back_key_on_its_first_page_closes_it()
    {
        // The launcher's chain starts the camera too: the browser pauses it once the chain has.
        Scan("poster01", () => World.Until(() => UnityEngine.Object.FindObjectsOfType<IxvaLin.App.TargetHandler>().Length > 0, "the launcher's chain"));
        WebBrowserViewModel browser = World.Find("Canvas/WebBrowser").GetComponent<WebBrowserViewModel>();
        // A page counts as shown when the browser's web view exists, is showing, has finished
        // loading and holds that page's full address.
        Func<string, bool> shown = page => World.Find("Canvas/WebBrowser").GetComponent<UniWebView>() is UniWebView view
            && view.IsShowing && !view.IsLoading && view.url == Pages + page;
        World.Do($"tap {Content}Text#2");
        // The camera must be paused while the browser is open.
        World.Until(() => shown("index.html") && !CameraDevice.Instance.IsActive(), "the first page, the camera paused");
        World.Do("link Blue poster");
        World.Until(() => shown("blue.html"), "the linked page");
        World.Do("back");
        World.Until(() => shown("index.html"), "back on the first page");
        // Going back from the first page closes the browser: its Url is cleared, the web view
        // component is gone and the camera runs again.
        World.Do("back");
        World.Until(() => browser.Url == null && !World.Find("Canvas/WebBrowser").GetComponent<UniWebView>() && CameraDevice.Instance.IsActive(),
            "the browser closed, the camera running");
        // The path is quoted this time; it must still name the same element and open the same
        // first page.
        World.Do($"tap \"{Content}Text#2\"");
        World.Until(() => shown("index.html"), "the same page again");
        // Closing with the header button instead of back also restarts the camera.
        World.Do("click Canvas/WebBrowser/Header/Close");
        World.Until(() => CameraDevice.Instance.IsActive(), "the camera running");
    }
}
