// The AR part of the scene (namespace IxvaLin): AppLauncher, the Vuforia camera, the command and preference
// buttons with their persistent calls, the favourites list, the in-app browser, and the prefab that Resources.Load
// asks for. Plain data.
using IxvaLin.App;
using IxvaLin.App.Event;
using IxvaLin.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityStub;

public static partial class AppScene
{
    private static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static void CommandButton(GameObject parent, string name, Object target, string method, object argument = null)
    {
        Child(parent, name).AddComponent<Button>().onClick.AddPersistentListener(target, method, argument);
    }

    private static void BuildAr()
    {
        GameObject progress = Prefabs.New("ProgressCanvas");
        progress.AddComponent<Canvas>();
        Prefabs.Register("ProgressCanvas", progress);

        GameObject videoCanvas = Prefabs.New("VideoCanvas");
        videoCanvas.AddComponent<Canvas>();
        FullScreenVideoPlayer fullScreen = videoCanvas.AddComponent<FullScreenVideoPlayer>();
        RawImage video = Child(videoCanvas, "Video").AddComponent<RawImage>();
        video.gameObject.AddComponent<Button>().onClick.AddPersistentListener(fullScreen, "TogglePlay");
        Set(fullScreen, "_image", video);
        Set(fullScreen, "_slider", Child(videoCanvas, "Progress").AddComponent<Slider>());
        Button closeVideo = Child(videoCanvas, "Close").AddComponent<Button>();
        closeVideo.onClick.AddPersistentListener(fullScreen, "Close");
        Set(fullScreen, "_button", closeVideo);
        Prefabs.Register("VideoCanvas", videoCanvas);

        GameObject arCamera = new GameObject("ARCamera");
        arCamera.AddComponent<Vuforia.VuforiaBehaviour>();
        Child(arCamera, "Camera").AddComponent<Camera>();
        GameObject mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<ProjectionController>();

        GameObject canvas = new GameObject("ARCanvas");
        canvas.AddComponent<Canvas>();
        GameObject commands = Child(canvas, "Commands");
        UserCommandSender sender = commands.AddComponent<UserCommandSender>();
        CommandButton(commands, "Restart", sender, "RestartApp");
        CommandButton(commands, "AllowUpdate", sender, "AllowUpdate");
        CommandButton(commands, "PauseTrack", sender, "PauseTrack");
        CommandButton(commands, "ResumeTrack", sender, "ResumeTrack");
        CommandButton(commands, "PauseCamera", sender, "PauseCamera");
        CommandButton(commands, "ResumeCamera", sender, "ResumeCamera");
        CommandButton(commands, "FrontCamera", sender, "ToggleCamera", true);
        CommandButton(commands, "BackCamera", sender, "ToggleCamera", false);
        CommandButton(commands, "CloseTarget", sender, "CloseTarget");
        Child(commands, "Favorite").AddComponent<Toggle>().onValueChanged.AddPersistentListener(sender, "ToggleCollection");
        CommandButton(commands, "TakeShot", sender, "TakeScreenShot");
        CommandButton(commands, "SaveShot", sender, "SaveScreenShot");
        CommandButton(commands, "ShareFriend", sender, "ShareScreenShot", "friend");
        CommandButton(commands, "ShareTimeline", sender, "ShareScreenShot", "timeline");
        CommandButton(commands, "ShareWeibo", sender, "ShareScreenShot", "weibo");

        GameObject shot = Child(canvas, "ScreenShot");
        shot.SetActive(false);
        ScreenShotPanel shotPanel = shot.AddComponent<ScreenShotPanel>();
        Set(shotPanel, "_image", Child(shot, "Image").AddComponent<RawImage>());
        Set(shotPanel, "_hint", Child(shot, "Hint").AddComponent<Animator>());
        shot.SetActive(true);

        GameObject preferences = Child(canvas, "Preferences");
        preferences.SetActive(false);
        PreferencePanel panel = preferences.AddComponent<PreferencePanel>();
        foreach ((string field, string name, string method) in new[]
                 {
                     ("_autoUpdateData", "AutoUpdate", "ToggleAutoUpdateData"), ("_autoDispose", "AutoDispose", "ToggleAutoDisposeLost"),
                     ("_sound", "Sound", "ToggleSound"), ("_helpImprove", "HelpImprove", "ToggleHelpImprove")
                 })
        {
            GameObject toggle = Child(preferences, name);
            toggle.AddComponent<Animator>();
            Toggle t = toggle.AddComponent<Toggle>();
            t.onValueChanged.AddPersistentListener(panel, method);
            Set(panel, field, t);
        }
        CommandButton(preferences, "UpdateData", panel, "UpdateData", true);
        CommandButton(preferences, "DeclineUpdate", panel, "UpdateData", false);
        CommandButton(preferences, "CheckData", panel, "CheckDataUpdate");
        CommandButton(preferences, "DeleteCollections", panel, "DeleteCollections");
        preferences.SetActive(true);

        GameObject collection = UI("Collection", canvas.transform, 1080, 1920);
        collection.SetActive(false);
        CollectionPanel favourites = collection.AddComponent<CollectionPanel>();
        ScrollRect scroll = UI("Scroll", collection.transform, 1080, 1700, typeof(ScrollRect)).GetComponent<ScrollRect>();
        scroll.content = (RectTransform)UI("Content", scroll.transform, 1080, 1700, typeof(VerticalLayoutGroup)).transform;
        Set(favourites, "_collection", scroll);
        Text hint = Text<Text>("EmptyHint", collection.transform);
        hint.text = "No favourites yet";
        hint.gameObject.SetActive(false);
        Set(favourites, "_emptyHint", hint.gameObject);
        GameObject item = UI("Item", collection.transform, 1000, 200, typeof(CanvasRenderer), typeof(Button));
        item.SetActive(false);
        CollectionItem template = item.AddComponent<CollectionItem>();
        Set(template, "_image", Text<Image>("Thumb", item.transform));
        Set(template, "_name", Text<MultiLangText>("Name", item.transform));
        Set(template, "_desc", Text<MultiLangText>("Desc", item.transform));
        Set(template, "_date", Text<Text>("Date", item.transform));
        item.GetComponent<Button>().onClick.AddPersistentListener(template, "OnLoad");
        Set(favourites, "_collectionItem", template);
        CommandButton(collection, "Close", collection, "SetActive", false);
        CommandButton(commands, "Collection", collection, "SetActive", true);

        GameObject browser = Child(canvas, "Browser");
        GameObject page = UI("WebView", browser.transform, 1080, 1920);
        page.SetActive(false);
        WebView webView = page.AddComponent<WebView>();
        GameObject top = UI("Top", page.transform, 1080, 120);
        Set(webView, "_top", top.transform);
        Set(webView, "_bottom", UI("Bottom", page.transform, 1080, 120).transform);
        foreach ((string field, string name) in new[] { ("_backward", "Backward"), ("_forward", "Forward"), ("_refresh", "Refresh"), ("_stop", "Stop") })
        {
            Button button = ButtonUI(name, top.transform);
            button.onClick.AddPersistentListener(webView, name);
            Set(webView, field, button);
        }
        Button close = ButtonUI("Close", top.transform);
        close.onClick.AddPersistentListener(webView, "Close");
        close.onClick.AddPersistentListener(page, "SetActive", false);
        AppEventListener listener = browser.AddComponent<AppEventListener>();
        Set(listener, "event", "UserActions/Open Browser");
        Set(listener, "type", IxvaLin.App.Event.EventType.String);
        StringUnityEvent open = new StringUnityEvent();
        open.AddPersistentListener(page, "SetActive", true);
        open.AddPersistentListener(webView, "Open");
        Set(listener, "stringEvent", open);
        CommandButton(commands, "OpenSite", sender, "OpenUrl", "http://www.ixvalin.example/content/eyesarapp/.resources.arx");

        new GameObject("AppLauncher").AddComponent<AppLauncher>();
    }
}
