// The screens of the account, settings, scanning, tracked-target and web-browser part, the view
// models on the target side, and the prefabs they load from Resources, as the scene file would hold them. Plain data.
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.View;
using Ixvalin.External;
using UnityEngine;
using UnityEngine.UI;
using Prefabs = UnityStub.Prefabs;

public static partial class AppScene
{
    private static InputField Input(string name, Transform parent)
    {
        return UI(name, parent, 800, 100, typeof(CanvasRenderer), typeof(Image), typeof(InputField)).GetComponent<InputField>();
    }

    /// <summary>Called after BuildShell: adds these screens to its Canvas, their buttons to its OverlayMenu.</summary>
    private static void BuildWebScreens()
    {
        Transform canvas = GameObject.Find("Canvas").transform;
        Transform overlay = GameObject.Find("Canvas/OverlayMenu").transform;

        // Side screens: Content holds Account and Settings and hides when they are swiped away at the edge.
        GameObject contentObject = Screen("Content", canvas, 0, typeof(Content));
        Content content = contentObject.GetComponent<Content>();

        GameObject accountObject = Screen("Account", contentObject.transform, 0, typeof(AccountViewModel));
        GameObject signInObject = Screen("SignIn", accountObject.transform, 0);
        CanvasGroup signInHeader = UI("Header", signInObject.transform, 1080, 150, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        InputField signInName = Input("Account", signInObject.transform);
        InputField signInPassword = Input("Password", signInObject.transform);
        GameObject thirdParty = UI("ThirdParty", signInObject.transform, 1080, 150);
        Button signInSend = ButtonUI("Send", signInObject.transform, "Sign in");
        Button toSignUp = ButtonUI("SignUp", signInObject.transform, "Sign up");
        Button toReset = ButtonUI("ResetPassword", signInObject.transform, "Forgot password");
        SignIn signIn = signInObject.AddComponent<SignIn>();
        Set(signIn, "_content", content);
        Set(signIn, "_header", signInHeader);
        Set(signIn, "_account", signInName);
        Set(signIn, "_password", signInPassword);
        Set(signIn, "_thridpartySignin", thirdParty);

        GameObject signUpObject = Screen("SignUp", accountObject.transform, 0);
        Button signUpBack = ButtonUI("Back", signUpObject.transform);
        InputField signUpName = Input("UserName", signUpObject.transform);
        InputField signUpEmail = Input("Email", signUpObject.transform);
        InputField signUpPassword = Input("Password", signUpObject.transform);
        InputField signUpRepeat = Input("ConfirmPassword", signUpObject.transform);
        Button signUpSend = ButtonUI("Send", signUpObject.transform, "Sign up");
        SignUp signUp = signUpObject.AddComponent<SignUp>();
        Set(signUp, "_back", signUpBack);
        Set(signUp, "_userName", signUpName);
        Set(signUp, "_email", signUpEmail);
        Set(signUp, "_password", signUpPassword);
        Set(signUp, "_confirmPassword", signUpRepeat);

        GameObject signUpDoneObject = Screen("SignUpComplete", accountObject.transform, 0);
        Button signUpDoneBack = ButtonUI("Back", signUpDoneObject.transform, "Sign in");
        SignUpComplete signUpDone = signUpDoneObject.AddComponent<SignUpComplete>();

        GameObject resetObject = Screen("ResetPassword", accountObject.transform, 0);
        Button resetBack = ButtonUI("Back", resetObject.transform);
        InputField resetEmail = Input("Email", resetObject.transform);
        Button resetSend = ButtonUI("Send", resetObject.transform, "Reset");
        ResetPassword reset = resetObject.AddComponent<ResetPassword>();
        Set(reset, "_back", resetBack);
        Set(reset, "_email", resetEmail);

        GameObject resetDoneObject = Screen("ResetPasswordComplete", accountObject.transform, 0);
        Button resetDoneBack = ButtonUI("Back", resetDoneObject.transform, "Sign in");
        ResetPasswordComplete resetDone = resetDoneObject.AddComponent<ResetPasswordComplete>();

        GameObject infoObject = Screen("AccountInfo", accountObject.transform, 0, typeof(AccountInfoViewModel));
        CanvasGroup infoHeader = UI("Header", infoObject.transform, 1080, 150, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        Text infoName = Text<Text>("UserName", infoObject.transform);
        Text infoEmail = Text<Text>("Email", infoObject.transform);
        Button signOut = ButtonUI("SignOut", infoObject.transform, "Sign out");
        AccountInfo info = infoObject.AddComponent<AccountInfo>();
        Set(info, "_header", infoHeader);
        Set(info, "_userName", infoName);
        Set(info, "_email", infoEmail);

        Account account = accountObject.AddComponent<Account>();
        Set(account, "_content", content);
        Set(account, "_signIn", signIn);
        Set(account, "_signUp", signUp);
        Set(account, "_signUpComplete", signUpDone);
        Set(account, "_resetPassword", reset);
        Set(account, "_resetPasswordComplete", resetDone);
        Set(account, "_accountInfo", info);

        signInSend.onClick.AddPersistentListener(signIn, "SendSignIn");
        toSignUp.onClick.AddPersistentListener(signIn, "LeftOut");
        toSignUp.onClick.AddPersistentListener(signUp, "RightIn");
        toReset.onClick.AddPersistentListener(signIn, "LeftOut");
        toReset.onClick.AddPersistentListener(reset, "RightIn");
        signUpSend.onClick.AddPersistentListener(signUp, "SendSignUp");
        signUpBack.onClick.AddPersistentListener(signUp, "RightOut");
        signUpBack.onClick.AddPersistentListener(signIn, "LeftIn");
        signUpDoneBack.onClick.AddPersistentListener(signUpDone, "RightOut");
        signUpDoneBack.onClick.AddPersistentListener(signIn, "LeftIn");
        resetSend.onClick.AddPersistentListener(reset, "SendResetPassword");
        resetBack.onClick.AddPersistentListener(reset, "RightOut");
        resetBack.onClick.AddPersistentListener(signIn, "LeftIn");
        resetDoneBack.onClick.AddPersistentListener(resetDone, "RightOut");
        resetDoneBack.onClick.AddPersistentListener(signIn, "LeftIn");
        signOut.onClick.AddPersistentListener(info, "SignOut");

        GameObject settingsObject = Screen("Settings", contentObject.transform, 0, typeof(SettingsViewModel));
        Text cacheText = Text<Text>("Cache", settingsObject.transform);
        Settings settings = settingsObject.AddComponent<Settings>();
        Set(settings, "_cacheText", cacheText);
        Set(settings, "_content", content);

        Button overlayAccount = ButtonUI("AccountButton", overlay, "Account");
        overlayAccount.onClick.AddPersistentListener(overlay.GetComponent<OverlayMenu>(), "Hide");
        overlayAccount.onClick.AddPersistentListener(content, "Hide");
        overlayAccount.onClick.AddPersistentListener(content, "Show");
        overlayAccount.onClick.AddPersistentListener(account, "Show");
        Button overlaySettings = ButtonUI("SettingsButton", overlay, "Settings");
        overlaySettings.onClick.AddPersistentListener(overlay.GetComponent<OverlayMenu>(), "Hide");
        overlaySettings.onClick.AddPersistentListener(content, "Hide");
        overlaySettings.onClick.AddPersistentListener(content, "Show");
        overlaySettings.onClick.AddPersistentListener(settings, "Show");

        // Sign-in prompt, shown when a bookmark is asked for without a signed-in user.
        GameObject popupObject = Screen("SignInPopup", canvas, 0, typeof(SignInPopupViewModel), typeof(SignInPopup));
        SignInPopup popup = popupObject.GetComponent<SignInPopup>();
        Set(popup, "_account", Input("Account", popupObject.transform));
        Set(popup, "_password", Input("Password", popupObject.transform));
        ButtonUI("Send", popupObject.transform, "Sign in").onClick.AddPersistentListener(popup, "SendSignIn");
        ButtonUI("Close", popupObject.transform).onClick.AddPersistentListener(popup, "Close");

        // Scanning: visible while tracking; stop and camera switch.
        GameObject trackingObject = Screen("Tracking", canvas, 0, typeof(TrackingViewModel), typeof(TargetTracking));
        TargetTracking tracking = trackingObject.GetComponent<TargetTracking>();
        GameObject trackingHeader = UI("Header", trackingObject.transform, 1080, 150);
        Set(tracking, "_header", (RectTransform)trackingHeader.transform);
        Set(tracking, "_content", (RectTransform)UI("Content", trackingObject.transform, 1080, 1600).transform);
        ButtonUI("Stop", trackingHeader.transform, "Back").onClick.AddPersistentListener(tracking, "StopTrack");
        ButtonUI("SwitchCamera", trackingHeader.transform, "Camera").onClick.AddPersistentListener(tracking, "SwitchCamera");

        // The recognised target: header (close, reset, bookmark, record), album menu and the list of search results.
        GameObject trackedObject = Screen("Tracked", canvas, 0, typeof(TrackedViewModel));
        GameObject trackedHeader = UI("Header", trackedObject.transform, 1080, 150);
        GameObject subHeader = UI("SubHeader", trackedObject.transform, 1080, 100);
        GameObject footer = UI("Footer", trackedObject.transform, 1080, 150);
        GameObject menu = UI("Menu", trackedObject.transform, 1080, 300);
        GameObject resetMenu = UI("ResetMenu", trackedObject.transform, 300, 100);
        GameObject list = UI("List", trackedObject.transform, 1080, 1200);
        GameObject group = UI("Group", list.transform, 1080, 1200, typeof(VerticalLayoutGroup));
        GameObject panel = UI("Panel", trackedObject.transform, 1080, 1920, typeof(CanvasRenderer), typeof(CanvasGroup), typeof(Image));
        GameObject thumbMenu = UI("ThumbMenu", subHeader.transform, 200, 100);
        Toggle bookmarkToggle = UI("Bookmark", trackedHeader.transform, 100, 100, typeof(Toggle)).GetComponent<Toggle>();
        Toggle recordToggle = UI("Record", footer.transform, 100, 100, typeof(Toggle)).GetComponent<Toggle>();
        TargetTracked trackedView = trackedObject.AddComponent<TargetTracked>();
        Set(trackedView, "_header", (RectTransform)trackedHeader.transform);
        Set(trackedView, "_subHeader", (RectTransform)subHeader.transform);
        Set(trackedView, "_footer", (RectTransform)footer.transform);
        Set(trackedView, "_menu", (RectTransform)menu.transform);
        Set(trackedView, "_resetMenu", (RectTransform)resetMenu.transform);
        Set(trackedView, "_list", (RectTransform)list.transform);
        Set(trackedView, "_group", group.GetComponent<VerticalLayoutGroup>());
        Set(trackedView, "_panel", panel.GetComponent<CanvasGroup>());
        Set(trackedView, "_thumbMenu", thumbMenu);
        Set(trackedView, "_thumb", Text<RawImage>("Thumb", thumbMenu.transform));
        Set(trackedView, "_albumTitle", Text<Text>("AlbumTitle", subHeader.transform));
        Set(trackedView, "_fill", Text<Image>("Fill", footer.transform));
        Set(trackedView, "_hint", Text<Image>("Hint", footer.transform));
        Set(trackedView, "_bookmarkToggle", bookmarkToggle);
        Set(trackedView, "_recodingToggle", recordToggle);
        bookmarkToggle.onValueChanged.AddPersistentListener(trackedView, "BookmarkTarget");
        recordToggle.onValueChanged.AddPersistentListener(trackedView, "ToggleRecordScreen");
        ButtonUI("Close", trackedHeader.transform, "Close").onClick.AddPersistentListener(trackedView, "CloseTarget");
        ButtonUI("Reset", resetMenu.transform, "Reset").onClick.AddPersistentListener(trackedView, "ResetTarget");
        ButtonUI("Capture", footer.transform, "Capture").onClick.AddPersistentListener(trackedView, "CaptureScreen");
        ButtonUI("Albums", thumbMenu.transform, "Albums").onClick.AddPersistentListener(trackedView, "OpenRecoImageList");
        ButtonUI("CloseAlbums", list.transform, "Close").onClick.AddPersistentListener(trackedView, "CloseRecoImageList");
        ButtonUI("Menu", footer.transform, "Menu").onClick.AddPersistentListener(trackedView, "OpenAlbumMenu");
        ButtonUI("CloseMenu", menu.transform, "Close").onClick.AddPersistentListener(trackedView, "CloseAlbumMenu");

        // Web browser, opened by OpenUrl.
        GameObject browserObject = Screen("WebBrowser", canvas, 0, typeof(WebBrowserViewModel));
        GameObject browserHeader = UI("Header", browserObject.transform, 1080, 150);
        GameObject browserFooter = UI("Footer", browserObject.transform, 1080, 150);
        Button backward = ButtonUI("Backward", browserFooter.transform, "<");
        Button forward = ButtonUI("Forward", browserFooter.transform, ">");
        Button refresh = ButtonUI("Reload", browserFooter.transform, "Reload");
        WebBrowser browser = browserObject.AddComponent<WebBrowser>();
        Set(browser, "_header", (RectTransform)browserHeader.transform);
        Set(browser, "_footer", (RectTransform)browserFooter.transform);
        Set(browser, "_backward", backward);
        Set(browser, "_forward", forward);
        Set(browser, "_refresh", refresh);
        backward.onClick.AddPersistentListener(browser, "Backward");
        forward.onClick.AddPersistentListener(browser, "Forward");
        refresh.onClick.AddPersistentListener(browser, "Reload");
        ButtonUI("Close", browserHeader.transform, "Close").onClick.AddPersistentListener(browser, "CloseWebBrowser");

        // The preview of a screenshot or a finished recording, over the tracked target.
        GameObject captureObject = Screen("Preview", trackedObject.transform, 0, typeof(CaptureViewModel));
        Set(captureObject.AddComponent<Capture>(), "_image", Text<RawImage>("Image", captureObject.transform));
        foreach ((string name, ExternalSender.CommandType command) in new[]
                 {
                     ("Save", ExternalSender.CommandType.SaveScreenshotOrRecording),
                     ("Discard", ExternalSender.CommandType.DiscardScreenshotOrRecording),
                     ("ShareWeChatSession", ExternalSender.CommandType.ShareToWeChatSession),
                     ("ShareWeChatTimeline", ExternalSender.CommandType.ShareToWeChatTimeline),
                     ("ShareWeibo", ExternalSender.CommandType.ShareToWeibo)
                 })
        {
            ExternalSender captureSender = ButtonUI(name, captureObject.transform, name).gameObject.AddComponent<ExternalSender>();
            captureSender.message = command;
            captureSender.GetComponent<Button>().onClick.AddPersistentListener(captureSender, "Send");
        }

        // The bookmark list in the content area, opened from the overlay menu (and fetched again then).
        GameObject bookmarksObject = Screen("Bookmarks", contentObject.transform, 0, typeof(BookmarkListViewModel));
        GameObject bookmarkItems = UI("List", bookmarksObject.transform, 1080, 1600, typeof(VerticalLayoutGroup));
        BookmarkList bookmarks = bookmarksObject.AddComponent<BookmarkList>();
        Set(bookmarks, "_list", bookmarkItems.GetComponent<VerticalLayoutGroup>());
        Set(bookmarks, "_content", content);
        ExternalSender overlayBookmarks = ButtonUI("BookmarksButton", overlay, "Bookmarks").gameObject.AddComponent<ExternalSender>();
        overlayBookmarks.message = ExternalSender.CommandType.GetBookmarks;
        overlayBookmarks.GetComponent<Button>().onClick.AddPersistentListener(overlay.GetComponent<OverlayMenu>(), "Hide");
        overlayBookmarks.GetComponent<Button>().onClick.AddPersistentListener(content, "Hide");
        overlayBookmarks.GetComponent<Button>().onClick.AddPersistentListener(content, "Show");
        overlayBookmarks.GetComponent<Button>().onClick.AddPersistentListener(bookmarks, "Show");
        overlayBookmarks.GetComponent<Button>().onClick.AddPersistentListener(overlayBookmarks, "Send");

        // Target side: comments and the full-screen player.
        new GameObject("Comments", typeof(CommentsViewModel));
        GameObject fullScreen = UI("FullScreenPlayer", canvas, 1080, 1920, typeof(FullScreenPlayerViewModel));
        FullScreenPlayer fullScreenView = fullScreen.AddComponent<FullScreenPlayer>();
        RawImage fullScreenImage = Text<RawImage>("Screen", fullScreen.transform);
        Set(fullScreenView, "_screen", fullScreenImage);
        Set(fullScreenView, "_progress", UI("Progress", fullScreenImage.transform, 1000, 50, typeof(Slider)).GetComponent<Slider>());

        RegisterWebPrefabs();
    }

    /// <summary>Recognition by the cloud: the image of a target shown to the camera is searched on the server.</summary>
    private static void BuildCloudReco()
    {
        GameObject.Find("ARCamera").AddComponent<CloudRecoViewModel>();
    }

    /// <summary>The prefabs the views load from Resources/Views.</summary>
    private static void RegisterWebPrefabs()
    {
        GameObject pie = Prefabs.New("ProgressPie");
        ((RectTransform)pie.AddComponent<RectTransform>()).sizeDelta = new Vector2(300, 300);
        pie.AddComponent<Canvas>();
        pie.AddComponent<CanvasGroup>().alpha = 0;
        pie.AddComponent<ProgressPieViewModel>();
        Text pieText = Text<Text>("Text", pie.transform);
        Set(pie.AddComponent<ProgressPie>(), "_text", pieText);
        Prefabs.Register("Views/ProgressPie", pie);

        GameObject album = Prefabs.New("Album");
        album.AddComponent<RectTransform>();
        album.AddComponent<AlbumViewModel>();
        Button albumButton = ButtonUI("Button", album.transform);
        Album albumView = album.AddComponent<Album>();
        Set(albumView, "_albumTitle", Text<Text>("AlbumTitle", album.transform));
        Set(albumView, "_imageTitle", Text<Text>("ImageTitle", album.transform));
        Set(albumView, "_userName", Text<Text>("UserName", album.transform));
        Set(albumView, "_thumb", Text<RawImage>("Thumb", album.transform));
        Set(albumView, "_toggle", UI("Selected", album.transform, 50, 50, typeof(Toggle)).GetComponent<Toggle>());
        Set(albumView, "_button", albumButton);
        albumButton.onClick.AddPersistentListener(albumView, "Switch");
        Prefabs.Register("Views/Album", album);

        GameObject bookmark = Prefabs.New("Bookmark");
        bookmark.AddComponent<RectTransform>();
        bookmark.AddComponent<BookmarkViewModel>();
        RawImage bookmarkThumb = Text<RawImage>("Thumb", bookmark.transform);
        bookmarkThumb.gameObject.AddComponent<AspectRatioFitter>();
        Bookmark bookmarkView = bookmark.AddComponent<Bookmark>();
        Set(bookmarkView, "_thumbImage", bookmarkThumb);
        Set(bookmarkView, "_title", Text<Text>("Title", bookmark.transform));
        Set(bookmarkView, "_datetime", Text<Text>("Date", bookmark.transform));
        ButtonUI("Preview", bookmark.transform, "Preview").onClick.AddPersistentListener(bookmarkView, "Preview");
        Prefabs.Register("Views/Bookmark", bookmark);

        GameObject videoPlayer = Prefabs.New("VideoPlayer");
        videoPlayer.AddComponent<RectTransform>();
        videoPlayer.AddComponent<RawImage>();
        Set(videoPlayer.AddComponent<VideoPlayer>(), "_toggle", Text<Image>("Play", videoPlayer.transform));
        Prefabs.Register("Views/VideoPlayer", videoPlayer);

        GameObject audioPlayer = Prefabs.New("AudioPlayer");
        audioPlayer.AddComponent<RectTransform>();
        AudioPlayer audioView = audioPlayer.AddComponent<AudioPlayer>();
        Set(audioView, "_toggle", Text<Image>("Play", audioPlayer.transform));
        Set(audioView, "_foreground", Text<Text>("Text", audioPlayer.transform));
        Prefabs.Register("Views/AudioPlayer", audioPlayer);
    }
}
