/*
 * Covers the jobs of the tracked screen end to end: capture and recording previews with save,
 * share and discard, the bookmark list, camera switching, pause, resume and quit, and a session
 * kept across a restart. Most tests go through Run, which starts the scene, waits for Loaded and
 * signs out before and after the body, because the signed-in user is static. Tests poll with
 * World.Until on UI alpha, view-model state, files on disk and the stub server's store. Server
 * reads and writes take the store's lock.
 */
using System;
using System.IO;
using System.Linq;
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.Localization;
using StubServer;
using UnityEngine;
using UnityEngine.UI;
using UnityStub;
using Vuforia;
using Xunit;

/// <summary>The tracked screen's capture, save and share, the bookmark list, the camera, pause and quit, and the kept session.</summary>
public class TrackedScreenJobsTests
{
    /// <summary>
    /// An empty commander; sending through it comes from the ICommander interface, so SignOut can
    /// issue an application command without any scene object.
    /// </summary>
    private sealed class Sender : ICommander<ApplicationCommand> { }

    private const string P = "Canvas/Tracked/Preview/", B = "Canvas/Content/Bookmarks/List/";

    private static float Alpha(string path) => World.Find(path).GetComponent<CanvasGroup>().alpha;
    private static string Text(string path) => World.Find(path).GetComponent<Text>().text;
    private static TrackedViewModel Tracked => World.Find("Canvas/Tracked").GetComponent<TrackedViewModel>();
    private static CaptureViewModel Capture => World.Find("Canvas/Tracked/Preview").GetComponent<CaptureViewModel>();
    /// <summary>
    /// Takes the store's Sync lock around the delegate so a test never reads or changes the lists
    /// while the server threads handle a request; callers that only mutate return a dummy value to
    /// fit the Func signature.
    /// </summary>
    private static T Server<T>(Func<Store, T> read) { lock (World.Server.Store.Sync) return read(World.Server.Store); }
    /// <summary>
    /// Returns an empty array while the outbox folder does not yet exist, so Until can poll for a
    /// share before the first file is written without throwing.
    /// </summary>
    private static string[] Outbox(string app) => Directory.Exists(UnityStub.Outbox.Folder) ? Directory.GetFiles(UnityStub.Outbox.Folder, app + "-*.txt") : new string[0];
    private static string[] Saved(string pattern) => Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Screenshots"), pattern);

    /// <summary>The user is static in the app: a test starts and ends signed out.</summary>
    private static void Run(Action test, Action beforeScene = null)
    {
        // Any beforeScene action runs inside World.Start after the data folder and hosts are set
        // and before the scene is built.
        World.Start(beforeScene: beforeScene);
        World.Until(() => Tracked.ApplicationState == ApplicationState.Loaded, "Loaded");
        // Signing out first clears a user left over from an earlier test, since the user outlives
        // a scene.
        SignOut();
        try { test(); }
        finally { SignOut(); }
    }

    private static void SignOut()
    {
        // After Player.Quit the canvas is gone, so the final sign-out in Run must return early
        // instead of dereferencing a missing TrackedViewModel.
        if (World.Find("Canvas/Tracked") == null || Tracked.UserData == null) return;
        new Sender().SendCommand(ApplicationCommand.UserSignOut);
        // Two player steps let the scene handle the sign-out command before the next test or
        // assertion looks at the user.
        Player.Run(2);
    }

    private static void SignIn(string name, string password)
    {
        const string A = "Canvas/Content/Account/SignIn/";
        Open("AccountButton");
        World.Do($"type {A}Account {name}");
        World.Do($"type {A}Password {password}");
        World.Do($"click {A}Send");
        // The credentials must match a user in the stub server's store; the loop only ends once
        // the view model holds user data.
        World.Until(() => Tracked.UserData != null, "signed in");
    }

    private static void Open(string button)
    {
        World.Do("click Canvas/Root/Dock/Menu");
        World.Until(() => Alpha("Canvas/OverlayMenu") == 1, "the menu");
        World.Do("click Canvas/OverlayMenu/" + button);
    }

    [Fact]
    public void A_capture_is_saved_with_the_toast_shared_to_the_outbox_and_discarded() => Run(() =>
    {
        World.Scan("poster01");
        World.Do("click Canvas/Tracked/Footer/Capture");
        World.Until(() => Alpha("Canvas/Tracked/Preview") == 1, "the preview");
        // Same, not Equal: the preview must show the captured texture object itself, not a copy.
        Assert.Same(Capture.Screenshot, World.Find(P + "Image").GetComponent<RawImage>().texture);
        World.Do($"click {P}Save");
        World.Until(() => Text("Canvas/Toast/Header/Text") == Localizer.Default["Successfully saved to your device"], "the saved toast");
        // A fresh data folder per World.Start means exactly one jpg can exist here after a single
        // save.
        Assert.Single(Saved("*.jpg"));
        World.Do($"click {P}ShareWeChatSession");
        // The outbox files are named with an app prefix, so this waits for one share message; a
        // second share in the same test would break the Length == 1 check.
        World.Until(() => Outbox("wechat").Length == 1, "the shared picture");
        string message = File.ReadAllText(Outbox("wechat").Single());
        Assert.Contains("type: image", message);
        Assert.Contains("scene: 0", message);
        Assert.Single(Directory.GetFiles(UnityStub.Outbox.Folder, "wechat-*.jpg"));
        World.Do($"click {P}Discard");
        World.Until(() => Alpha("Canvas/Tracked/Preview") == 0, "the preview closes");
        // Discard must release the screenshot, not only fade the preview out.
        Assert.Null(Capture.Screenshot);
    });

    [Fact]
    public void A_recording_is_saved_and_shared_as_the_link_of_its_upload() => Run(() =>
    {
        // Counts the videos before the test so the upload made by the share can be picked out with
        // Skip(videos).Single(), even when earlier tests on the shared server uploaded some.
        int videos = Server(s => s.Videos.Count);
        World.Scan("poster01");
        World.Do("toggle Canvas/Tracked/Footer/Record on");
        World.Until(() => Tracked.IsRecording, "recording");
        // Thirty player steps give the recorder frames to capture before recording stops.
        Player.Run(30);
        World.Do("toggle Canvas/Tracked/Footer/Record off");
        World.Until(() => Alpha("Canvas/Tracked/Preview") == 1 && Capture.Recording != null, "the recording's preview");
        // The file is read before saving so the saved mp4 and the uploaded data can be compared
        // byte for byte with what was recorded.
        byte[] recording = File.ReadAllBytes(Capture.Recording);
        World.Do($"click {P}Save");
        World.Until(() => Saved("*.mp4").Length == 1, "the saved recording");
        Assert.Equal(recording, File.ReadAllBytes(Saved("*.mp4")[0]));
        World.Do($"click {P}ShareWeChatTimeline");
        World.Until(() => Outbox("wechat").Length == 1, "the shared link");
        Video video = Server(s => s.Videos.Skip(videos).Single());
        Assert.Equal(recording, video.data);
        string message = File.ReadAllText(Outbox("wechat")[0]);
        Assert.Contains("type: video", message);
        Assert.Contains("url: http://api.ixvalin.example/videos/" + video.id, message);
        Assert.Contains("scene: 1", message);
        World.Do($"click {P}Discard");
        World.Until(() => Capture.Recording == null, "discarded");
        // Discarding a shared recording also deletes the recorder's temporary file, which bears
        // the uploaded video's file name.
        Assert.False(File.Exists(Path.Combine(Application.temporaryCachePath, "everyplay", Path.GetFileName(video.name))));
    });

    [Fact]
    public void The_bookmark_list_shows_follows_additions_and_removals_and_previews_a_bookmark() => Run(() =>
    {
        // A server-side bookmark added mid-test to check that reopening the list fetches it; 901
        // keeps it apart from the stored bookmarks.
        var added = new StubServer.Bookmark { buid = 901, uuid = 1, iuid = 103, meta = "{}", date = DateTime.Now };
        // Kept so the finally block can put bookmark 1 back after the test deletes it through the
        // header toggle.
        StubServer.Bookmark first = Server(s => s.Bookmarks.Single(b => b.buid == 1));
        try
        {
            SignIn("demo", "demo1234");
            Open("BookmarksButton");
            World.Until(() => Alpha("Canvas/Content/Bookmarks") == 1 && World.Find(B + "Bookmark1/Title") != null, "the list");
            Assert.Equal(("Orange poster", "2017-05-01"), (Text(B + "Bookmark1/Title"), Text(B + "Bookmark1/Date")));
            Server(s => { s.Bookmarks.Add(added); return 0; });
            // Opening the list again makes the app fetch it again, which is how the server-side
            // addition becomes visible.
            Open("BookmarksButton");
            World.Until(() => World.Find(B + "Bookmark901/Title") != null, "the added bookmark");
            Assert.Equal("Blue poster model", Text(B + "Bookmark901/Title"));
            World.Do($"click {B}Bookmark1/Preview");
            World.Until(() => Tracked.TargetState == TargetState.Loaded && Alpha("Canvas/Content") == 0, "the preview");
            Assert.Equal("Orange poster", Tracked.CurrentTrackable.transform.Find("TwoDScene/Text").GetComponent<Text>().text);
            // Toggling the bookmark off on the previewed target removes Bookmark1, and the open
            // list must follow without a reopen while Bookmark901 stays.
            World.Do("toggle Canvas/Tracked/Header/Bookmark off");
            World.Until(() => World.Find(B + "Bookmark1") == null, "the removed bookmark goes");
            Assert.NotNull(World.Find(B + "Bookmark901"));
            World.Do("click Canvas/Tracked/Header/Close");
            World.Until(() => !Tracked.IsPreview, "the preview ends");
        }
        finally
        {
            // Restores the shared server store for later tests whichever step failed: the added
            // bookmark goes, and the first one returns only if it is missing, so it is never
            // doubled.
            Server(s => { s.Bookmarks.Remove(added); if (!s.Bookmarks.Contains(first)) s.Bookmarks.Add(first); return 0; });
        }
    });

    [Fact]
    public void SwitchCamera_turns_to_the_front_camera_and_back() => Run(() =>
    {
        World.Do("click Canvas/Root/Dock/Scan");
        World.Until(() => Alpha("Canvas/Tracking") == 1, "the Tracking screen");
        World.Do("click Canvas/Tracking/Header/SwitchCamera");
        // Both direction and IsActive are checked, since the camera is stopped and restarted
        // around a switch.
        World.Until(() => CameraDevice.Instance.GetCameraDirection() == CameraDevice.CameraDirection.CAMERA_FRONT && CameraDevice.Instance.IsActive(), "the front camera");
        World.Do("click Canvas/Tracking/Header/SwitchCamera");
        World.Until(() => CameraDevice.Instance.GetCameraDirection() == CameraDevice.CameraDirection.CAMERA_BACK && CameraDevice.Instance.IsActive(), "the back camera");
    });

    [Fact]
    public void Pause_detaches_the_background_and_tells_analytics_and_quit_destroys_the_scene() => Run(() =>
    {
        // Returns the last tab-separated field of the analytics log's last line, which is the
        // latest lifecycle entry.
        string last() => File.ReadAllLines(com.ixvalin.libeyesar.UMeng.LogPath).Last().Split('\t').Last();
        World.Until(() => Camera.main.targetTexture != null, "the background camera texture");
        // Kept to prove that resume reattaches the same texture object rather than a new one.
        Texture background = Camera.main.targetTexture;
        World.Do("pause on");
        Assert.Null(Camera.main.targetTexture);
        Assert.Equal("pause", last());
        World.Do("pause off");
        Assert.Same(background, Camera.main.targetTexture);
        Assert.Equal("resume", last());
        Player.Quit();
        Assert.Equal("kill", last());
        // Quit destroys the scene, which is why SignOut in Run's finally has to guard against a
        // missing canvas.
        Assert.Null(World.Find("Canvas"));
    });

    [Fact]
    public void A_signed_in_user_is_still_signed_in_with_their_bookmarks_after_a_restart()
    {
        // One unique folder shared by both rounds, holding the app's data and the server's state,
        // so both survive the restart.
        string data = Path.Combine(Path.GetTempPath(), "ixvalin-tests", Guid.NewGuid().ToString("N"));
        BookmarkListViewModel list() => World.Find("Bookmarks").GetComponent<BookmarkListViewModel>();
        // Round one signs in and quits; round two starts a new scene and server on the same
        // folders and must find the session and bookmarks again.
        foreach (bool restart in new[] { false, true })
        {
            // A dedicated server per round, persisting to the shared state directory, stands in
            // for the server staying up across the app's restart.
            StubServerInstance server = StubServerHost.Start(stateDirectory: Path.Combine(data, "server"));
            try
            {
                // Runs after World.Start has set a fresh data folder and the shared server's
                // hosts, so it overrides both with this test's folder and server.
                World.Start(beforeScene: () => { Settings.Data = data; Settings.Hosts = Settings.ParseHosts(server.HostsSetting); });
                World.Until(() => Tracked.ApplicationState == ApplicationState.Loaded, "Loaded");
                if (!restart)
                {
                    SignOut();
                    SignIn("demo", "demo1234");
                }
                // A refused session would sign the user out and leave the list unfetched.
                World.Until(() => list().Bookmarks != null && Tracked.UserData != null, "demo's bookmarks");
                Assert.Equal(new[] { 101 }, list().Bookmarks.Select(b => b.iuid));
                // Round one quits instead of signing out, because signing out deletes the stored
                // session the second round depends on; round two signs out to leave the user
                // cleared.
                if (restart) SignOut();
                else Player.Quit();
            }
            finally
            {
                // Stopping the server each round frees it before the next one starts on the same
                // state directory.
                server.DisposeAsync().AsTask().Wait();
            }
        }
    }
}
