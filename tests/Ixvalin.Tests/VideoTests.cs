/*
 * Checks the video on page 4's AR object through its MediaPlayerCtrl. Playback starts only when
 * the target is shown, pauses on hide, resumes from the paused position when shown again and
 * starts over after the content is closed. The test also checks that full screen reuses the same
 * video texture and opens again after each close.
 */
using System.Collections.Generic;
using System.Linq;
using IxvaLin.Core.Event;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MediaPlayerCtrl.MEDIAPLAYER_STATE;

/// <summary>Video on an AR object (ARObject.enableVideo → ARMovieController → the VideoCanvas prefab), as the scene joins them.</summary>
public class VideoTests
{
    private readonly List<Event> events = new List<Event>();

    [Fact]
    public void Page_4s_video_plays_while_its_target_is_shown_and_goes_full_screen_after_each_close() => World.Recording(events, () =>
    {
        World.UntilTracking(events);
        World.Do("click Canvas/Root/Dock/Scan");
        MediaPlayerCtrl player = null;
        // The lambda assigns player as a side effect, so the loop ends holding the found
        // component.
        World.Until(() => (player = World.Find("4/Page4Model(Clone)")?.GetComponent<MediaPlayerCtrl>()) != null, "page 4's player");
        World.Do("wait 3");
        Assert.NotEqual(PLAYING, player.GetCurrentState());
        World.Do("show 4");
        World.Until(() => player.GetCurrentState() == PLAYING, "the video plays");
        // A seek position within 0–500 shows playback began near the start, not at a kept
        // position.
        Assert.InRange(player.GetSeekPosition(), 0, 500);
        Texture texture = player.GetVideoTexture();
        // The model's material and, below, the full-screen RawImage must share one texture object,
        // so both views show the same frames.
        Assert.Same(texture, player.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);

        for (int closes = 0; closes < 2; closes++)
        {
            World.Do("wait 1");
            World.Do("touch 4/Page4Model(Clone)/FullScreen");
            GameObject canvas = World.Find("VideoCanvas(Clone)");
            Assert.True(canvas != null, $"full screen after {closes} closes");
            Assert.Same(texture, canvas.transform.Find("Video").GetComponent<RawImage>().texture);
            World.Do("click VideoCanvas(Clone)/Close");
            // Close deactivates the canvas rather than destroying it; GameObject.Find only finds
            // active objects, so the next loop pass checks that the FullScreen touch activates it
            // or builds it again.
            Assert.False(canvas.activeSelf);
        }

        World.Do("hide 4");
        World.Until(() => player.GetCurrentState() == PAUSED, "the video pauses");
        int paused = player.GetSeekPosition();
        World.Do("show 5");
        World.Until(() => events.Any(e => e.Name == "TargetTracker/Target Found" && e.GetData<int>() == 5), "target 5 found");
        World.Do("wait 1");
        // Showing another target must not resume page 4's video.
        Assert.Equal(PAUSED, player.GetCurrentState());
        World.Do("show 4");
        World.Until(() => player.GetCurrentState() == PLAYING, "the video plays on");
        // Resumes from the paused position instead of starting over.
        Assert.True(player.GetSeekPosition() >= paused);

        // Content closed while its target is shown is loaded again at the next find and plays from the start.
        World.Do("click ARCanvas/Commands/CloseTarget");
        // Unity's overloaded == makes a destroyed component compare equal to null, so this waits
        // until the content is destroyed.
        World.Until(() => player == null, "page 4's content goes");
        World.Do("hide 4");
        World.Do("wait 1");
        World.Do("show 4");
        World.Until(() => (player = World.Find("4/Page4Model(Clone)")?.GetComponent<MediaPlayerCtrl>()) != null, "page 4's player again");
        World.Until(() => player.GetCurrentState() == PLAYING, "the video plays again");
        // Content loaded again starts from the beginning, unlike the resume above.
        Assert.InRange(player.GetSeekPosition(), 0, 500);
        World.Do("hide 4");
        World.Until(() => player.GetCurrentState() == PAUSED, "the video pauses again");
    });
}
