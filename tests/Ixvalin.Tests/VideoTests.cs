using System.Collections.Generic;
using System.Linq;
using IxvaLin.App;
using IxvaLin.Core.Event;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Video on an AR object (ARObject.enableVideo → ARMovieController → the VideoCanvas prefab), as the scene joins them.</summary>
public class VideoTests
{
    private readonly List<Event> events = new List<Event>();

    [Fact]
    public void A_shown_video_target_plays_goes_full_screen_and_back_and_pauses_when_hidden() => World.Recording(events, () =>
    {
        World.UntilTracking(events);
        World.Do("show 4");
        World.Until(() => events.Any(e => e.Name == "TargetTracker/Target Found"), "Target Found");
        MediaPlayerCtrl player = null;
        World.Until(() => (player = Object.FindObjectsOfType<MediaPlayerCtrl>().FirstOrDefault(p => p.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)) != null,
            "the video plays");
        Texture texture = player.GetVideoTexture();
        Assert.Same(texture, player.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);

        player.GetComponent<ARObject>().ToggleFullScreen();
        GameObject canvas = GameObject.Find("VideoCanvas(Clone)");
        Assert.NotNull(canvas);
        Assert.Same(texture, canvas.transform.Find("Video").GetComponent<RawImage>().texture);
        World.Do("click VideoCanvas(Clone)/Close");
        Assert.False(canvas.activeSelf);

        World.Do("hide 4");
        World.Until(() => player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, "the video pauses");
    });
}
