/*
 * Tests the app's web-facing jobs and the request types under them. UI tests go through Run, which
 * starts the scene, waits for Loaded and signs out around the body. They drive account screens,
 * analytics, search, bookmarks and the in-app browser, and check results in the stub server's
 * store. The lower-level tests start a scene without Run and drive WebRequest, WebClient and the
 * caching WWW directly, pumping each as an IEnumerator one player step at a time. Three host
 * setups are covered: the stub server, a closed port and a local ASP.NET app that answers every
 * request with 500.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.Localization;
using Ixvalin.WebApi;
using Microsoft.AspNetCore.Builder;
using StubServer;
using UnityEngine;
using UnityEngine.UI;
using UnityStub;
using Xunit;
using WWW = Ixvalin.Networking.Policy.WWW;

/// <summary>The jobs of the app on the web (namespace Ixvalin) in the example's scene, and the rules they rest on.</summary>
public class WebJobsTests
{
    /// <summary>
    /// Sending through it comes from the ICommander interface, so application commands can be
    /// issued without a scene object.
    /// </summary>
    private sealed class Sender : ICommander<ApplicationCommand> { }

    private const string A = "Canvas/Content/Account/", Web = "http://www.ixvalin.example/content/eyesarapp/";
    private readonly Sender sender = new Sender();

    private static float Alpha(string path) => World.Find(path).GetComponent<CanvasGroup>().alpha;
    private static string Text(string path) => World.Find(path).GetComponent<Text>().text;
    private static TrackedViewModel Tracked => World.Find("Canvas/Tracked").GetComponent<TrackedViewModel>();
    private static Toggle Bookmark => World.Find("Canvas/Tracked/Header/Bookmark").GetComponent<Toggle>();
    /// <summary>
    /// Reads and writes under the store's lock so they never overlap the server threads' request
    /// handling.
    /// </summary>
    private static T Server<T>(Func<Store, T> read) { lock (World.Server.Store.Sync) return read(World.Server.Store); }

    /// <summary>The user is static in the app: a test starts and ends signed out.</summary>
    private void Run(Action test)
    {
        World.Start();
        // One step lets the freshly built scene start before the Loaded condition is polled.
        Player.Step();
        World.Until(() => Tracked.ApplicationState == ApplicationState.Loaded, "Loaded");
        SignOut();
        try { test(); }
        finally { SignOut(); }
    }

    private void SignOut()
    {
        // Unlike the other test class, no canvas check is needed, since no test here quits the
        // player inside Run.
        if (Tracked.UserData == null) return;
        sender.SendCommand(ApplicationCommand.UserSignOut);
        Player.Run(2);
    }

    private static void Open(string button, string screen)
    {
        World.Do("click Canvas/Root/Dock/Menu");
        World.Until(() => Alpha("Canvas/OverlayMenu") == 1, "the menu");
        World.Do("click Canvas/OverlayMenu/" + button);
        World.Until(() => Alpha(screen) == 1, screen);
    }

    private static void OpenAccount() => Open("AccountButton", A + "SignIn");

    private static void Enter(string screen, string name, string password)
    {
        World.Do($"type {screen}/Account {name}");
        World.Do($"type {screen}/Password {password}");
        World.Do($"click {screen}/Send");
    }

    [Fact]
    public void Sign_up_registers_the_user_and_shows_SignUpComplete() => Run(() =>
    {
        // The server behind World.Server is created once and shared by all tests in the process,
        // so a random eight-hex-digit suffix keeps each run's user name new and free of the
        // UserNameExists error.
        string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
        OpenAccount();
        World.Do($"click {A}SignIn/SignUp");
        World.Until(() => Alpha(A + "SignUp") == 1, "SignUp");
        foreach ((string field, string text) in new[] { ("UserName", name), ("Email", name + "@x.example"), ("Password", "pw123456"), ("ConfirmPassword", "pw123456") })
            World.Do($"type {A}SignUp/{field} {text}");
        World.Do($"click {A}SignUp/Send");
        World.Until(() => Alpha(A + "SignUpComplete") == 1, "SignUpComplete");
        User user = Server(s => s.Users.Single(u => u.name == name));
        // The store keeps the password as an MD5 hex digest, so the check compares digests, not
        // plain text.
        Assert.Equal((name + "@x.example", Store.Md5Hex("pw123456")), (user.email, user.passwordMd5));
    });

    [Fact]
    public void Sign_in_shows_the_account_a_wrong_password_a_toast_and_sign_out_forgets_it() => Run(() =>
    {
        OpenAccount();
        Enter(A + "SignIn", "demo", "wrong");
        // The toast text is matched literally here, not through the Localizer as in the capture
        // tests.
        World.Until(() => Text("Canvas/Toast/Header/Text") == "User name and password do not match", "the error toast");
        Assert.Null(Tracked.UserData);
        Enter(A + "SignIn", "demo", "demo1234");
        World.Until(() => Alpha(A + "AccountInfo") == 1 && Alpha(A + "SignIn") == 0, "AccountInfo");
        Assert.Equal(("demo", "demo@ixvalin.example"), (Text(A + "AccountInfo/UserName"), Text(A + "AccountInfo/Email")));
        // The session is stored as .userdata under persistentDataPath while signed in; sign-out
        // must remove it.
        string session = Path.Combine(Application.persistentDataPath, ".userdata");
        Assert.True(File.Exists(session));
        World.Do($"click {A}AccountInfo/SignOut");
        World.Until(() => Alpha(A + "SignIn") == 1 && Tracked.UserData == null, "SignIn again");
        // Sign-out also clears the account fields, not only the user data.
        Assert.Equal("", Text(A + "AccountInfo/UserName"));
        Assert.False(File.Exists(session));
    });

    [Fact]
    public void Analytics_events_and_the_signed_in_profile_reach_the_plugin() => Run(() =>
    {
        string log() => File.ReadAllText(com.ixvalin.libeyesar.UMeng.LogPath);
        sender.SendCommand(ApplicationCommand.AddAnalyticsEvent, "poster-opened");
        // Plain events go to the analytics log as a tab-separated event line.
        Assert.Contains("\tevent\tposter-opened", log());
        OpenAccount();
        Enter(A + "SignIn", "demo", "demo1234");
        // Polled with Until because the sign-in line is written only after the asynchronous
        // sign-in completes.
        World.Until(() => log().Contains("\tsignin\t_adhoc\t1"), "the profile signed in");
        SignOut();
        Assert.Contains("\tsignoff", log());
    });

    [Fact]
    public void Reset_password_mails_the_user() => Run(() =>
    {
        // Counts mails first so the reset mail is found with Skip(mails).Single(), even if earlier
        // tests on the shared server sent some.
        int mails = Server(s => s.Mails.Count);
        OpenAccount();
        World.Do($"click {A}SignIn/ResetPassword");
        World.Until(() => Alpha(A + "ResetPassword") == 1, "ResetPassword");
        World.Do($"type {A}ResetPassword/Email alice@ixvalin.example");
        World.Do($"click {A}ResetPassword/Send");
        World.Until(() => Alpha(A + "ResetPasswordComplete") == 1, "ResetPasswordComplete");
        Mail mail = Server(s => s.Mails.Skip(mails).Single());
        Assert.Equal("alice@ixvalin.example", mail.to);
        Assert.Contains("alice", mail.body);
    });

    [Fact]
    public void A_cloud_target_is_searched_and_its_scene_built_under_it() => Run(() =>
    {
        World.Scan("poster01");
        Transform scene = Tracked.CurrentTrackable.transform.Find("TwoDScene");
        Assert.NotNull(scene.Find("Image").GetComponent<RawImage>().texture);
        Assert.Equal("Orange poster", scene.Find("Text").GetComponent<Text>().text);
        // The scan records two searches, and their image ids must come in this order.
        Assert.Equal(new[] { 101, 102 }, Tracked.Searches.Select(s => s.image.iuid));
        World.Until(() => Alpha("Canvas/Tracked") == 1, "the Tracked screen");
        Assert.Equal("Posters", Text("Canvas/Tracked/SubHeader/AlbumTitle"));
    });

    [Fact]
    public void Bookmark_asks_to_sign_in_then_adds_and_removes_the_target() => Run(() =>
    {
        // Counts matching bookmarks in the server store, so the add and the remove are checked
        // against the server, not only the toggle's state.
        Func<int> marks = () => Server(s => s.Bookmarks.Count(b => b.uuid == 2 && b.iuid == 101));
        World.Scan("poster01");
        World.Do("toggle Canvas/Tracked/Header/Bookmark on");
        World.Until(() => Alpha("Canvas/SignInPopup") == 1, "the sign-in popup");
        // Toggling while signed out opens the popup and leaves the toggle off; the second toggle
        // after sign-in adds the bookmark.
        Assert.False(Bookmark.isOn);
        Enter("Canvas/SignInPopup", "alice", "alice1234");
        World.Until(() => Alpha("Canvas/SignInPopup") == 0 && Tracked.UserData != null, "signed in");
        World.Do("toggle Canvas/Tracked/Header/Bookmark on");
        World.Until(() => Tracked.BookmarkState, "bookmarked");
        Assert.Equal(1, marks());
        World.Do("toggle Canvas/Tracked/Header/Bookmark off");
        World.Until(() => !Tracked.BookmarkState, "not bookmarked");
        Assert.Equal(0, marks());
    });

    [Fact]
    public void OpenUrl_loads_pages_with_back_forward_and_a_failed_page_closes_the_browser() => Run(() =>
    {
        const string B = "Canvas/WebBrowser/";
        string first = Web + ".resources.arx", second = "http://api.ixvalin.example/cydaria/comments?target=poster01";
        UniWebView view = null;
        // Assigns view as a side effect; a page counts as shown only when the URL matches, loading
        // has finished and Reload is interactable again.
        Func<string, bool> shown = url => (view = World.Find("Canvas/WebBrowser").GetComponent<UniWebView>()) != null
            && view.IsShowing && view.url == url && !view.IsLoading && World.Find(B + "Footer/Reload").GetComponent<Button>().interactable;
        sender.SendCommand(ApplicationCommand.OpenUrl, first);
        World.Until(() => shown(first) && Alpha("Canvas/WebBrowser") == 1, "the first page");
        Assert.Contains("<key>", view.Content);
        sender.SendCommand(ApplicationCommand.OpenUrl, second);
        World.Until(() => shown(second), "the second page");
        Assert.Contains("Nice poster!", view.Content);
        World.Do($"click {B}Footer/Backward");
        World.Until(() => shown(first), "back");
        World.Do($"click {B}Footer/Forward");
        World.Until(() => shown(second), "forward");
        sender.SendCommand(ApplicationCommand.OpenUrl, Web + "universal/missing.html");
        // Unity's bool operator on a component is false when it is missing or destroyed, so this
        // waits until the UniWebView is gone after the failed page.
        World.Until(() => Alpha("Canvas/WebBrowser") == 0 && !World.Find("Canvas/WebBrowser").GetComponent<UniWebView>(), "the browser closes");
    });

    /// <summary>
    /// WebRequest is an IEnumerator; Until calls MoveNext once per check until it returns false,
    /// which ends the request, and the request itself is returned for its result properties.
    /// </summary>
    private static T Send<T>(T request) where T : WebRequest
    {
        IEnumerator e = request;
        World.Until(() => !e.MoveNext(), request.GetType().Name);
        return request;
    }

    [Fact]
    public void WebRequest_maps_400_and_403_errors_to_codes_and_a_dead_server_or_another_status_to_an_error_string()
    {
        World.Start();
        SignIn banned = Send(new SignIn("mallory", "mallory1234"));
        // Complete is true because the server answered; the 403 is turned into an error code and a
        // message rather than a failure.
        Assert.Equal((true, SignIn.ErrorCode.TemporarilyBanned, "This account is temporarily banned"), (banned.Complete, banned.Error, banned.ErrorString));
        Assert.Equal(SignUp.ErrorCode.UserNameExists, Send(new SignUp("demo", "d2@x.example", "secret1")).Error);
        AddBookmark add = Send(new AddBookmark("bad-token", 101, "{}"));
        Assert.Equal((true, AddBookmark.ErrorCode.Failed, "Unauthorized"), (add.Complete, add.Error, add.ErrorString));
        Assert.Equal(GetBookmarks.ErrorCode.BadRequest, Send(new GetBookmarks("bad-token")).Error);
        World.Start(online: false);
        SignIn offline = Send(new SignIn("demo", "demo1234"));
        Assert.False(offline.Complete);
        Assert.False(string.IsNullOrEmpty(offline.ErrorString));
        Assert.Null(offline.UserData);
        // A throwaway ASP.NET app on port 0, so the system picks a free port; every request gets
        // status 500, and the using block stops the app at the end.
        using (WebApplication failing = WebApplication.Create())
        {
            failing.Urls.Add("http://127.0.0.1:0");
            failing.Run(context => { context.Response.StatusCode = 500; return Task.CompletedTask; });
            failing.StartAsync().GetAwaiter().GetResult();
            // Only the api host is redirected to the failing app's actual address, read back from
            // its bound URLs.
            Settings.Hosts = Settings.ParseHosts("api.ixvalin.example=" + new Uri(failing.Urls.First()).Authority);
            // Four different request types must all report the same incomplete state and status
            // message for a 500.
            foreach (WebRequest request in new WebRequest[] { Send(new SignIn("demo", "demo1234")), Send(new SignUp("u500", "u500@x.example", "secret1")),
                Send(new SyncBookmarks("t", new BookmarkData[0])), Send(new UploadVideo("v.mp4", new byte[1], true, "t")) })
                Assert.Equal((false, "Invalid status code: 500"), (request.Complete, request.ErrorString));
        }
    }

    [Fact]
    public void Networking_WebClient_keeps_a_download_s_result_and_a_failed_one_s_error()
    {
        World.Start();
        foreach ((string url, bool found) in new[] { (Web + ".resources.arx", true), (Web + "universal/missing.html", false) })
        {
            var client = new Ixvalin.Networking.WebClient();
            client.DownloadStringAsync(new Uri(url));
            World.Until(() => !((IEnumerator)client).MoveNext(), url);
            // The tuple checks both ways: a found page yields its text and no WebException, and a
            // missing one yields no matching text and a WebException.
            Assert.Equal((found, !found), (client.GetString()?.Contains("<key>") == true, client.Exception is System.Net.WebException));
        }
    }

    [Fact]
    public void Policy_WWW_caches_a_fetched_url_and_reads_it_from_the_cache_file_next_time()
    {
        World.Start();
        string url = Web + "universal/thumbs/1.png", missing = Web + "universal/thumbs/none.png";
        byte[] served = File.ReadAllBytes(Path.Combine(World.Server.App.Environment.ContentRootPath, "data/content/universal/thumbs/1.png"));
        // Builds a WWW with or without caching and steps the player until keepWaiting turns false.
        Func<string, bool, WWW> get = (u, cache) => { var w = new WWW(u, cache); World.Until(() => !w.keepWaiting, u); return w; };
        // World.Start made a fresh data folder, so no cache entry exists before the first fetch.
        Assert.False(WWW.GetCacheUrl(url, out string cached));
        Assert.Equal(served, get(url, true).bytes);
        Assert.True(WWW.GetCacheUrl(url, out cached));
        string file = cached.Substring("file://".Length);
        Assert.Equal(served, File.ReadAllBytes(file));
        // Overwriting the cached file proves the next cached fetch reads the file instead of the
        // server.
        File.WriteAllBytes(file, Encoding.ASCII.GetBytes("from the cache"));
        Assert.Equal("from the cache", Encoding.ASCII.GetString(get(url, true).bytes));
        // With caching off the server is read again and the altered cache file is ignored.
        Assert.Equal(served, get(url, false).bytes);
        Assert.False(string.IsNullOrEmpty(get(missing, true).error));
        // A failed fetch must not leave a cache entry.
        Assert.False(WWW.GetCacheUrl(missing, out _));
    }

    [Fact]
    public void SceneFactory_builds_Unity_bundles_and_refuses_ThreeJs() => Run(() =>
    {
        World.Scan("poster02");
        Transform model = Tracked.CurrentTrackable.transform.Find("Page1Model(Clone)");
        Assert.NotNull(model.GetComponent<UnitySceneViewModel>());
        // Reuses the current album and user, so the only change from a valid result is the ThreeJs
        // category in the escaped JSON.
        ImageSearchData threeJs = new ImageSearchData
        {
            album = Tracked.CurrentSearch.album, user = Tracked.CurrentSearch.user,
            image = new PublicImageData { iuid = 999, vuid = "poster02", json = Uri.EscapeDataString("{\"category\":\"ThreeJs\"}") }
        };
        sender.SendCommand(ApplicationCommand.SwitchSearchResult, threeJs);
        World.Until(() => Tracked.TargetState == TargetState.Error, "the refused scene");
        // One more step lets the error's cleanup and toast be applied before the checks.
        Player.Step();
        // A refused scene leaves nothing under the trackable, including the Unity model built
        // before.
        Assert.Equal(0, Tracked.CurrentTrackable.transform.childCount);
        Assert.Equal(Localizer.Default["Failed to download resources"], Text("Canvas/Toast/Header/Text"));
    });
}
