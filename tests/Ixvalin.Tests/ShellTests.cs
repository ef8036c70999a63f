/*
 * Drives the example scene's app shell through World: the splash and home screen, the overlay menu
 * and its screens, the slide show, toasts, popups and the Scan button. Screens are shown and
 * hidden by CanvasGroup alpha, so most checks poll for an alpha of 0 or 1. Home waits until
 * loading is done, the splash has gone, Vuforia is idle and the dock and wallpaper are shown.
 * Commands and events are sent from a Sender. Timed checks compare Time.time with lengths from
 * settings.txt, allowing a few frames of slack.
 */
using System;
using System.IO;
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.Localization;
using UnityEngine;
using UnityEngine.UI;
using UnityStub;
using Vuforia;
using Xunit;
using WWW = Ixvalin.Networking.Policy.WWW;

/// <summary>The app shell (namespace Ixvalin.ComponentModel) in the example's scene, beside AppLauncher's chain.</summary>
public class ShellTests
{
    /// <summary>
    /// Has no members; it only implements the command and event interfaces, so that SendCommand and
    /// QueueEvent can be called on it.
    /// </summary>
    private sealed class Sender : ICommander<ApplicationCommand>, IEventSource<ApplicationEvent> { }

    private readonly Sender sender = new Sender();

    private static RootViewModel Root => World.Find("Canvas/Root").GetComponent<RootViewModel>();
    private static float Alpha(string path) => World.Find("Canvas/" + path).GetComponent<CanvasGroup>().alpha;
    private static string Text(string path) => World.Find("Canvas/" + path).GetComponent<Text>().text;
    private static bool Wallpaper => World.Find("Canvas/Root/Wallpaper").GetComponent<Image>().enabled;
    private static GameObject Child(string path, string name) => World.Find("Canvas/" + path).transform.Find(name).gameObject;

    private static bool HomeShown() => Root.ApplicationState == ApplicationState.Loaded && Alpha("Root/Splash") == 0
        && Root.VuforiaState == VuforiaState.Idle && Alpha("Root/Dock") == 1 && Wallpaper;

    private static void Home()
    {
        World.Start();
        World.Until(HomeShown, "the home screen");
    }

    [Fact]
    public void The_splash_shows_until_Loaded_then_the_home_screen()
    {
        World.Start();
        // Right after Start, the state is still Loading.
        Assert.Equal(ApplicationState.Loading, Root.ApplicationState);
        World.Until(() => Root.ApplicationState == ApplicationState.Loaded, "Loaded");
        Assert.True(CameraDevice.Instance.IsActive());
        float loaded = Time.time;
        World.Until(() => Alpha("Root/Splash") < 1, "the splash fades");
        // it waits 1 s, then fades out over 0.5 s (settings.txt)
        Assert.InRange(Time.time - loaded, 0.99f, 1f + 3 * Player.FrameTime);
        World.Until(HomeShown, "the home screen");
        Assert.InRange(Time.time - loaded, 1.49f, 1.5f + 3 * Player.FrameTime);
        // The camera background comes in after the home screen.
        World.Until(() => Alpha("Background") == 1, "the camera background");
    }

    [Fact]
    public void Options_and_About_open_and_go_back()
    {
        Home();
        World.Do("click Canvas/Root/Dock/Menu");
        World.Until(() => Alpha("OverlayMenu") == 1, "the menu");
        World.Do("click Canvas/OverlayMenu/OptionsButton");
        World.Until(() => Alpha("Options") == 1 && Alpha("OverlayMenu") == 0, "Options");
        World.Do("click Canvas/Options/AboutButton");
        World.Until(() => Alpha("About") == 1 && Alpha("Options") == 0, "About");
        Assert.True(ConfigurationManager.TryGetValue("interface.about", out string about));
        Assert.Contains("<s/>", about);
        // The About text shown is the configured one, with each <s/> turned into a no-break space
        // and each <n/> into a newline.
        Assert.Equal(about.Replace("<s/>", "\u00A0").Replace("<n/>", "\n"), Text("About/Text"));
        World.Do("click Canvas/About/Back");
        World.Until(() => Alpha("About") == 0 && Alpha("Options") == 1, "back to Options");
        World.Do("click Canvas/Options/Back");
        World.Until(() => Alpha("Options") == 0, "back home");
    }

    [Fact]
    public void Side_screens_from_the_menu_show_alone_and_Settings_shows_the_cache_again_after_a_swipe()
    {
        // Opens a screen from the overlay menu and waits until it is fully shown.
        void open(string button, string screen)
        {
            World.Do("click Canvas/Root/Dock/Menu");
            World.Until(() => Alpha("OverlayMenu") == 1, "the menu");
            World.Do("click Canvas/OverlayMenu/" + button);
            World.Until(() => Alpha("Content/" + screen) == 1, screen);
        }
        Home();
        open("SettingsButton", "Settings");
        // A flick to the right on the gesture area hides the whole Content group.
        World.Do("flick Canvas/Content/Settings/GestureArea right 0.05 0.5");
        World.Until(() => Alpha("Content") == 0, "swiped away");
        // A file is put into the cache while Settings is hidden; reopening Settings must read the
        // cache again, shown as 3.00 KB.
        Directory.CreateDirectory(WWW.CachePath);
        File.WriteAllBytes(Path.Combine(WWW.CachePath, "a.png"), new byte[4000]);
        open("SettingsButton", "Settings");
        Assert.Equal("3.00 KB", Text("Content/Settings/Cache"));
        open("AccountButton", "Account");
        // Opening Account hides Settings, so side screens show one at a time.
        World.Until(() => Alpha("Content/Settings") == 0, "Settings hidden");
    }

    [Fact]
    public void The_slide_show_advances_every_configured_length()
    {
        Home();
        Toggle[] dots = World.Find("Canvas/Root/SlideShow/Dots").GetComponentsInChildren<Toggle>();
        int shown = Array.FindIndex(dots, t => t.isOn);
        // The first advance may come at any point within the limit, so timing starts only once it
        // has happened.
        World.Until(() => !dots[shown].isOn, "an advance", 10);
        float first = Time.time;
        // Slides wrap around: with dot 2 lit, the next one is dot 0.
        int next = (shown + 1) % 3;
        Assert.True(dots[next].isOn);
        Transform slide = World.Find("Canvas/Root/SlideShow/Slide" + next).transform;
        // A slide is in view at x 540, the middle of the 1080-wide show.
        World.Until(() => Mathf.Abs(slide.localPosition.x - 540) < 0.01f, "the next slide in view");
        World.Until(() => !dots[next].isOn, "a second advance", 10);
        // The second advance must come 4 s after the first, at most two frames late.
        Assert.InRange(Time.time - first, 4f, 4f + 2 * Player.FrameTime);
        Assert.True(dots[(next + 1) % 3].isOn);
    }

    [Fact]
    public void Slides_by_hand_one_before_the_last_has_ended_settle_each_image_and_put_the_advance_off_by_its_length()
    {
        Home();
        // No control of the scene slides by hand: the slide show's own methods are called, as a button's would be.
        var show = World.Find("Canvas/Root/SlideShow").GetComponent<Ixvalin.ComponentModel.View.SlideShow>();
        Toggle[] dots = World.Find("Canvas/Root/SlideShow/Dots").GetComponentsInChildren<Toggle>();
        float X(int i) => World.Find("Canvas/Root/SlideShow/Slide" + i).transform.localPosition.x;
        // The second SlideRight comes five steps after the first, before that slide has finished.
        show.SlideRight();
        Player.Run(5);
        show.SlideRight();
        float slid = Time.time;
        Player.Run(20);
        int shown = Array.FindIndex(dots, t => t.isOn);
        // The lit dot's image in view (the show is 1080 wide), the images side by side one width apart.
        float[] xs = { X(0), X(1), X(2) };
        Array.Sort(xs);
        Assert.Equal(540f, X(shown), 2);
        Assert.Equal(1080f, xs[1] - xs[0], 2);
        Assert.Equal(1080f, xs[2] - xs[1], 2);
        World.Until(() => !dots[shown].isOn, "the next advance", 10);
        // The automatic advance is put off until a full 4 s after the last slide made by hand.
        Assert.InRange(Time.time - slid, 4f, 4f + 2 * Player.FrameTime);
    }

    [Fact]
    public void A_ShowToast_command_or_an_error_shows_the_toast_until_its_length_has_passed()
    {
        Localizer language = Localizer.Default;
        // Localizer.Default is static, so the previous localizer is kept and restored in finally.
        Localizer.Default = new Localizer("ChineseSimplified");
        try
        {
            Home();
            float sent = Time.time;
            sender.SendCommand(ApplicationCommand.ShowToast, "Hello toast");
            Player.Step();
            Assert.Equal("Hello toast", Text("Toast/Header/Text"));
            Assert.True(Alpha("Toast") > 0);
            World.Until(() => Alpha("Toast") == 0, "the toast hides");
            // fade in 0.25 s, shown 2 s, fade out 0.25 s (settings.txt)
            Assert.InRange(Time.time - sent, 2.5f, 2.5f + 4 * Player.FrameTime);

            // The error is queued as an event, and its toast is checked two steps later, showing
            // ShareFailed's text from the ChineseSimplified localizer.
            sender.QueueEvent(ApplicationEvent.ApplicationErrorRaised, new ErrorContext(ApplicationError.ShareFailed));
            Player.Run(2);
            Assert.Equal("分享失败", Text("Toast/Header/Text"));
            Assert.True(Alpha("Toast") > 0);
            // A second error arriving while the toast shows replaces the text with the message
            // given with that error.
            sender.QueueEvent(ApplicationEvent.ApplicationErrorRaised, new ErrorContext(ApplicationError.SignInFailed, "Wrong password"));
            Player.Step();
            Assert.Equal("Wrong password", Text("Toast/Header/Text"));
            World.Until(() => Alpha("Toast") == 0, "the toast hides");
        }
        finally
        {
            Localizer.Default = language;
        }
    }

    [Fact]
    public void A_ShowPopup_command_shows_the_popup_whose_buttons_call_back()
    {
        Home();
        int chosen = -1;
        // Two button labels give the YesNo layout, in which No reports index 1.
        sender.SendCommand(ApplicationCommand.ShowPopup, new PopupContext("Sure?", "Yes", "No") { Callback = i => chosen = i });
        World.Until(() => Alpha("Popup") == 1, "the popup");
        Assert.Equal("Sure?", Text("Popup/YesNo/Title"));
        Assert.False(Child("Popup", "Confirm").activeSelf);
        World.Do("click Canvas/Popup/YesNo/No");
        Assert.Equal(1, chosen);
        World.Until(() => Alpha("Popup") == 0, "the popup hides");

        // One label gives the Confirm layout, whose button reports index 0.
        sender.SendCommand(ApplicationCommand.ShowPopup, new PopupContext("Saved", "OK") { Callback = i => chosen = i });
        World.Until(() => Alpha("Popup") == 1, "the confirm popup");
        Assert.Equal("OK", Text("Popup/Confirm/Button/Text"));
        Assert.False(Child("Popup", "YesNo").activeSelf);
        World.Do("click Canvas/Popup/Confirm/Button");
        Assert.Equal(0, chosen);
        World.Until(() => Alpha("Popup") == 0, "the popup hides");
    }

    [Fact]
    public void The_Scan_button_starts_tracking_and_hides_the_home_screen()
    {
        Home();
        World.Do("click Canvas/Root/Dock/Scan");
        // Scan moves Vuforia into Tracking, then the dock and wallpaper hide for the camera view.
        World.Until(() => Root.VuforiaState == VuforiaState.Tracking, "Tracking");
        World.Until(() => Alpha("Root/Dock") == 0 && !Wallpaper, "the camera view");
    }
}
