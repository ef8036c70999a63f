/*
 * xUnit tests that drive the app through text lines given to World.Do ("click <path>", "toggle
 * <path> on|off", "show 1"), wait with World.Until on a condition plus a message for the failure,
 * and then assert on scene objects, files written and the events recorded in the shared list.
 * Every test body goes through Run, which gives the list to World.Recording and calls
 * World.UntilTracking(events) before the body. Seen and ModelLoaded are the wait conditions the
 * tests share.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxvaLin.App;
using IxvaLin.Core;
using IxvaLin.Core.Config;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using IxvaLin.Core.WebView;
using IxvaLin.Core.UI;
using UnityEngine;
using UnityStub;
using Vuforia;
using Xunit;
using Image = UnityEngine.UI.Image;

/// <summary>The app's jobs beyond the start chain (namespace IxvaLin), with the favourites list and the in-app browser, through the example's scene and input lines.</summary>
public class AppJobsTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test starts with an empty list. Seen and
    /// the events.Last lookups read it.
    /// </summary>
    private readonly List<Event> events = new List<Event>();

    private bool Seen(string name) => events.Any(e => e.Name == name);

    private void Run(System.Action test) => World.Recording(events, () =>
    {
        World.UntilTracking(events);
        test();
    });

    /// <summary>Target 1's content is loaded: its manager is idle and holds the model under the content object the loader named for the image.</summary>
    private static bool ModelLoaded()
    {
        // First throws InvalidOperationException when no manager has TrackableID 1, so calling
        // this before that manager exists throws rather than returning false.
        ARObjectManager manager = Object.FindObjectsOfType<ARObjectManager>().First(m => m.TrackableID == 1);
        // "(Clone)" is the suffix Unity gives an instantiated copy, here of Page1Model under the
        // child named "1".
        return !manager.IsBusy && manager.transform.Find("1/Page1Model(Clone)") != null;
    }

    private void ShowTarget1()
    {
        World.Do("show 1");
        World.Until(() => Seen("TargetTracker/Target Found") && ModelLoaded(), "model of target 1 loaded");
    }

    [Fact]
    public void Data_check_reports_a_missing_file_in_the_log() => Run(() =>
    {
        List<string> log = new List<string>();
        // Entries read "<LogType> <message>", e.g. LogType.Error with "resource file … not found"
        // gives "Error resource file … not found", which is the form the asserts below match.
        Application.logMessageReceived += (text, stack, type) => log.Add(type + " " + text);
        // Only page2 is removed, so the check has to report it missing while still logging page1
        // as present.
        File.Delete(Path.Combine(Configuration.Default.App.DownLoadDirectory, "models/book1/page2.arb"));
        World.Do("click ARCanvas/Preferences/CheckData");
        World.Until(() => log.Any(l => l.Contains("Module DatabseChecker finished")), "the check finishes");
        Assert.Contains("Error resource file models/book1/page2.arb not found", log);
        Assert.Contains("Log models/book1/page1.arb exists", log);
    });

    [Fact]
    public void Favorite_adds_the_shown_target_and_delete_clears_the_collection() => Run(() =>
    {
        CollectionManager collection = SingleInstance<CollectionManager>.Instance;
        // Emptied first so the counts below start from 0.
        collection.Clear();
        World.Do("toggle ARCanvas/Commands/Favorite on");
        Assert.Equal(0, collection.Count);
        // Switched off again so that the next "on" is a change while target 1 is shown.
        World.Do("toggle ARCanvas/Commands/Favorite off");
        ShowTarget1();
        World.Do("toggle ARCanvas/Commands/Favorite on");
        // A favourite prints as "<book>/<image>", here book1 and target 1.
        Assert.Equal(new[] { "book1/1" }, collection.Select(f => f.ToString()));
        string file = Path.Combine(Application.persistentDataPath, Configuration.Default.App.Collection);
        Assert.Contains("<image>1</image>", File.ReadAllText(file));
        World.Do("click ARCanvas/Preferences/DeleteCollections");
        Assert.Equal(0, collection.Count);
        // ReadAllText would throw if the file were gone, so this also requires that deleting keeps
        // the file and only drops its image entries.
        Assert.DoesNotContain("<image>", File.ReadAllText(file));
    });

    [Fact]
    public void Screenshot_is_taken_saved_and_shared_to_the_outbox() => Run(() =>
    {
        World.Do("click ARCanvas/Commands/TakeShot");
        World.Do("click ARCanvas/Commands/SaveShot");
        // GetFiles throws if the Screenshots folder does not exist; Assert.Single then needs
        // exactly one jpg.
        string[] saved = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Screenshots"), "*.jpg");
        Assert.Single(saved);
        foreach (string share in new[] { "Friend", "Timeline", "Weibo" })
        {
            World.Do("click ARCanvas/Commands/Share" + share);
        }
        // Sorted by path; the next assert needs the first two messages to carry "scene: 0" and
        // "scene: 1" in that order, and it does not check a scene line in the third.
        string[] messages = Directory.GetFiles(Outbox.Folder, "*.txt").OrderBy(f => f).ToArray();
        Assert.Equal(3, messages.Length);
        string[][] lines = messages.Select(File.ReadAllLines).ToArray();
        Assert.Equal(new[] { "scene: 0", "scene: 1" }, lines.Take(2).Select(l => l.Single(x => x.StartsWith("scene:"))));
        foreach (string[] message in lines)
        {
            string joined = string.Join("\n", message);
            Assert.Contains("Shared from IxvaLin", joined);
            Assert.Contains("Get IxvaLin now", joined);
            // Substring(7) drops the 7 characters of "image: ", so "image: a.jpg" gives "a.jpg", a
            // name resolved against Outbox.Folder.
            string image = message.Single(l => l.StartsWith("image: ")).Substring(7);
            Assert.Equal(File.ReadAllBytes(saved[0]), File.ReadAllBytes(Path.Combine(Outbox.Folder, image)));
        }
    });

    [Fact]
    public void Camera_pauses_resumes_and_switches() => Run(() =>
    {
        CameraDevice camera = CameraDevice.Instance;
        World.Do("click ARCanvas/Commands/PauseCamera");
        Assert.False(camera.IsActive());
        World.Do("click ARCanvas/Commands/ResumeCamera");
        Assert.True(camera.IsActive());
        World.Do("click ARCanvas/Commands/FrontCamera");
        // The event's bool is true after the switch to the front camera and false after the switch
        // back.
        Assert.True(events.Last(e => e.Name == "ActionResponds/Camera Switched").GetData<bool>());
        Assert.Equal(CameraDevice.CameraDirection.CAMERA_FRONT, camera.GetCameraDirection());
        Assert.True(camera.IsActive());
        World.Do("click ARCanvas/Commands/BackCamera");
        Assert.False(events.Last(e => e.Name == "ActionResponds/Camera Switched").GetData<bool>());
        Assert.Equal(CameraDevice.CameraDirection.CAMERA_BACK, camera.GetCameraDirection());
    });

    [Fact]
    public void A_target_shown_while_tracking_is_paused_is_found_only_after_resume() => Run(() =>
    {
        World.Do("click ARCanvas/Commands/PauseTrack");
        World.Do("show 1");
        // 30 frames are one simulated second at the default Player.FrameTime of 1/30.
        Player.Run(30);
        Assert.False(Seen("TargetTracker/Target Found"));
        World.Do("click ARCanvas/Commands/ResumeTrack");
        World.Until(() => Seen("TargetTracker/Target Found"), "Target Found after resume");
    });

    [Fact]
    public void Favourites_list_shows_the_saved_page_and_opens_its_content() => Run(() =>
    {
        SingleInstance<CollectionManager>.Instance.Clear();
        // Set so that the Name and Desc texts compare against the Simplified Chinese strings.
        Preference.Language = Language.ChineseSimplified;
        World.Do("show 1");
        World.Until(() => Seen("TargetTracker/Target Found") && ModelLoaded(), "model of target 1 loaded");
        World.Do("toggle ARCanvas/Commands/Favorite on");
        World.Do("click ARCanvas/Commands/CloseTarget");
        World.Until(() => Seen("TargetTracker/Asset Unloaded"), "Asset Unloaded");
        World.Do("click ARCanvas/Commands/Collection");
        Transform content = World.Find("ARCanvas/Collection/Scroll/Content").transform;
        // The tile counts as ready only when it is the only child and its Thumb Image has a
        // sprite.
        World.Until(() => content.childCount == 1 && content.GetChild(0).Find("Thumb").GetComponent<Image>().sprite != null, "tile with thumbnail");
        Transform tile = content.GetChild(0);
        Assert.Equal("第一页", tile.Find("Name").GetComponent<MultiLangText>().text);
        Assert.Equal("第一页的立体模型", tile.Find("Desc").GetComponent<MultiLangText>().text);
        Assert.Null(World.Find("ARCanvas/Collection/EmptyHint"));
        // The tile is clicked by its own object name under Content.
        World.Do("click ARCanvas/Collection/Scroll/Content/" + tile.name);
        // The opened item uses the same "book1/1" form as the favourite.
        Assert.Equal("book1/1", events.Last(e => e.Name == "UserActions/Open Collection Item").GetData<string>());
        World.Until(ModelLoaded, "content of the favourite loaded");
        World.Do("click ARCanvas/Collection/Close");
        World.Do("click ARCanvas/Preferences/DeleteCollections");
        World.Do("click ARCanvas/Commands/Collection");
        Assert.NotNull(World.Find("ARCanvas/Collection/EmptyHint"));
        // With the list emptied, the window shows EmptyHint and has no Scroll object at all.
        Assert.Null(World.Find("ARCanvas/Collection/Scroll"));
    });

    [Fact]
    public void Open_site_shows_the_page_in_the_web_view_and_close_hides_it() => Run(() =>
    {
        const string url = "http://www.ixvalin.example/content/eyesarapp/.resources.arx";
        World.Do("click ARCanvas/Commands/OpenSite");
        UniWebView view = MonoMessenger<WebViewWrapper>.Instance.GetComponent<UniWebView>();
        World.Until(() => view.Content.Length > 0, "page loaded");
        Assert.Equal(url, view.url);
        Assert.Contains("<ArrayOfResource", view.Content);
        // Once the page has loaded, the top bar has Refresh and no Stop button.
        Assert.Null(World.Find("ARCanvas/Browser/WebView/Top/Stop"));
        Assert.True(view.IsShowing);
        // The view is inset by the same positive amount at top and bottom.
        Assert.True(view.insets.top > 0 && view.insets.top == view.insets.bottom);
        Assert.NotNull(World.Find("ARCanvas/Browser/WebView/Top/Refresh"));
        World.Do("click ARCanvas/Browser/WebView/Top/Close");
        Assert.False(view.IsShowing);
        // Closing removes the WebView object as well as hiding the view.
        Assert.Null(World.Find("ARCanvas/Browser/WebView"));
    });
}
