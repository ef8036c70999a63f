/*
 * Drives the example scene through World to check recognised content. It covers the media elements
 * of poster03's 2D scene, the streamed Unity content on poster04 and the missing stream on
 * poster05. Scan starts the world, steps once, waits until the tracked view reports Loaded and
 * then scans a target. The tests then act with World.Do and poll with World.Until. The content's
 * Status text is how the tests read which app messages the content received.
 */
using System.Collections.Generic;
using System.IO;
using Ixvalin.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using UnityStub;
using Xunit;

/// <summary>
/// Recognised content (namespace Ixvalin) in the example's scene: its media players, the bridge between the app and
/// Unity content (External*), and moving, scaling and turning it.
/// </summary>
public class MediaAndBridgeTests
{
    /// <summary>
    /// Each path is the target, a colon, then a path under that target; Media ends with a slash so
    /// that element names can be appended.
    /// </summary>
    private const string Media = "poster03:poster03/TwoDScene/", Stream = "poster04:poster04/StreamModel(Clone)";

    private static TrackedViewModel Tracked => World.Find("Canvas/Tracked").GetComponent<TrackedViewModel>();

    private static void Scan(string target)
    {
        World.Start();
        Player.Step();
        World.Until(() => Tracked.ApplicationState == ApplicationState.Loaded, "Loaded");
        World.Scan(target);
    }

    /// <summary>
    /// The streamed content's Status text, which the tests expect to read lost, tracked, reset or
    /// paused.
    /// </summary>
    private static string Status => World.Find(Stream + "/Status").GetComponent<Text>().text;

    [Fact]
    public void A_video_element_plays_on_its_image_pauses_on_a_tap_and_goes_full_screen_and_back()
    {
        Scan("poster03");
        var video = World.Find(Media + "Video").GetComponent<VideoPlayerViewModel>();
        World.Until(() => video.IsPlaying && video.Texture, "the video plays");
        Assert.Same(video.Texture, video.GetComponent<RawImage>().texture);
        // A single tap on the playing video pauses it.
        World.Do("tap " + Media + "Video");
        Assert.False(video.IsPlaying);

        // The tap form with 2 after the path must open the full-screen player, which shares the
        // video's texture and resumes playing; the same form on that screen closes it.
        World.Do("tap " + Media + "Video 2");
        World.Until(() => World.Find("Canvas/FullScreenPlayer/Screen") != null, "the full-screen player");
        Assert.Same(video.Texture, World.Find("Canvas/FullScreenPlayer/Screen").GetComponent<RawImage>().texture);
        Assert.True(video.IsPlaying);
        World.Do("tap Canvas/FullScreenPlayer/Screen 2");
        Assert.Null(World.Find("Canvas/FullScreenPlayer/Screen"));
    }

    [Fact]
    public void An_audio_element_plays_on_a_tap_and_pauses_on_the_next()
    {
        Scan("poster03");
        var audio = World.Find(Media + "Audio").GetComponent<AudioSource>();
        Assert.False(audio.isPlaying);
        World.Do("tap " + Media + "Audio");
        Assert.True(audio.isPlaying);
        World.Do("tap " + Media + "Audio");
        Assert.False(audio.isPlaying);
        // Once the audio is paused, its Play image shows again next to its label.
        Assert.True(World.Find(Media + "Audio/Play").GetComponent<Image>().enabled);
        Assert.Equal("A tune", World.Find(Media + "Audio/Text").GetComponent<Text>().text);
    }

    [Fact]
    public void A_streamed_video_in_Unity_content_downloads_plays_and_pauses_on_a_tap()
    {
        Scan("poster04");
        var player = World.Find(Stream + "/Screen").GetComponent<RemotePlayerViewModel>();
        World.Until(() => player.IsPlaying, "the stream plays");
        Assert.Same(player.Texture, player.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
        // The Play image is hidden while the stream plays and shows again once a tap pauses it.
        Assert.False(World.Find(Stream + "/Screen/Play").GetComponent<Image>().enabled);
        World.Do("tap " + Stream + "/Screen");
        Assert.False(player.IsPlaying);
        Assert.True(World.Find(Stream + "/Screen/Play").GetComponent<Image>().enabled);
    }

    [Fact]
    public void A_missing_stream_shows_the_failure()
    {
        Scan("poster05");
        // poster05's player is found by type rather than by path.
        var player = Object.FindObjectOfType<RemotePlayerViewModel>();
        World.Until(() => player.Failed, "the stream fails");
        Assert.True(player.transform.Find("Failed").GetComponent<Text>().enabled);
        World.Do("tap " + "poster05:poster05/MissingStreamModel(Clone)/Screen");
        Assert.False(player.IsPlaying);
    }

    [Fact]
    public void The_apps_messages_reach_Unity_content()
    {
        Scan("poster04");
        var errors = new List<string>();
        // Only exceptions are recorded, so a handler that throws on one of these messages fails
        // the test even if the status still changes.
        Application.LogCallback record = (text, stack, type) => { if (type == LogType.Exception) errors.Add(text); };
        Application.logMessageReceived += record;
        try
        {
            // Hiding the target, showing it and pressing Reset must each reach the content as a
            // new Status value.
            World.Do("hide poster04");
            World.Until(() => Status == "lost", "lost reaches the content");
            World.Do("show poster04");
            World.Until(() => Status == "tracked", "tracked reaches the content");
            World.Do("click Canvas/Tracked/ResetMenu/Reset");
            World.Until(() => Status == "reset", "reset reaches the content");
            Assert.Empty(errors);
        }
        finally
        {
            Application.logMessageReceived -= record;
        }
    }

    [Fact]
    public void Unity_content_sends_its_commands_to_the_app()
    {
        Scan("poster04");
        // Waits until the content's analytics event has been written to the analytics log file
        // before acting.
        World.Until(() => File.Exists(com.ixvalin.libeyesar.UMeng.LogPath) && File.ReadAllText(com.ixvalin.libeyesar.UMeng.LogPath).Contains("\tevent\tstream-opened"),
            "the content's analytics event");
        World.Do("tap " + Stream + "/Site");
        var browser = World.Find("Canvas/WebBrowser").GetComponent<WebBrowserViewModel>();
        Assert.Equal("http://www.ixvalin.example/content/eyesarapp/universal/pages/posters.html", browser.Url);
        // Opening the browser pauses the content, which shows up as the paused status.
        World.Until(() => Status == "paused", "the browser pauses the content");
    }

    [Fact]
    public void Unity_content_is_moved_scaled_and_turned_as_its_settings_allow()
    {
        Scan("poster04");
        Transform content = World.Find(Stream).transform;
        Vector3 position = content.localPosition;
        // A drag of 0.1 across must move the content to a larger x.
        World.Do("tdrag " + Stream + " 0.1 0");
        Assert.True(content.localPosition.x > position.x);
        World.Do("tpinch " + Stream + " 2");
        Assert.Equal(2f, content.localScale.x, 3);
        Quaternion rotation = content.rotation;
        World.Do("twist " + Stream + " 90");
        // The turn angle comes from the quaternion dot product. For a 90 degree turn the dot is
        // cos 45°, about 0.7071; its arccos is about 0.7854 rad, and twice that is about 1.5708
        // rad, or 90°. Taking the absolute value makes q and -q count as the same turn.
        Assert.Equal(90.0, 2 * System.Math.Acos(System.Math.Abs(Quaternion.Dot(rotation, content.rotation))) * 180 / System.Math.PI, 1);

        // With zoom off, a further pinch leaves the scale at 2.
        content.GetComponent<UnitySceneViewModel>().zoom = false;
        World.Do("tpinch " + Stream + " 2");
        Assert.Equal(2f, content.localScale.x, 3);

        // Reset, followed by one step, restores the starting position and a scale of 1.
        World.Do("click Canvas/Tracked/ResetMenu/Reset");
        Player.Step();
        Assert.Equal(position, content.localPosition);
        Assert.Equal(1f, content.localScale.x, 3);
    }
}
