/*
 * Checks through recorded events and scripted input that a page-5 model reacts to touch once its
 * target is tracked. A tap beside the Favorite button raises nothing, a tap on it raises a
 * collection toggle, a drag turns the model, two pinches set its scale, and a tap on Site raises
 * an Open Browser event. Each step waits on events or scene state before it asserts, and the
 * gestures are spaced by one-second waits.
 */
using System.Collections.Generic;
using System.Linq;
using IxvaLin.App;
using IxvaLin.Core.Event;
using UnityEngine;
using Xunit;

/// <summary>
/// Touch on a shown model (namespace IxvaLin): page 5's content carries RotateController, ZoomController, a Button3D
/// (Favorite) and a Button2D (Site), joined by InputController as DatabaseLoader places the model under its target.
/// </summary>
public class TouchTests
{
    private readonly List<Event> events = new List<Event>();

    /// <summary>
    /// Scans every event recorded so far, so it tells whether a name was ever raised, not whether
    /// it was the latest event.
    /// </summary>
    private bool Raised(string name) => events.Any(e => e.Name == name);

    [Fact]
    public void A_finger_turns_zooms_and_presses_the_buttons_of_a_shown_model() => World.Recording(events, () =>
    {
        World.UntilTracking(events);
        World.Do("click Canvas/Root/Dock/Scan");
        World.Do("show 5");
        World.Until(() => Raised("TargetTracker/Target Found"), "Target Found");
        ARObjectManager manager = Object.FindObjectsOfType<ARObjectManager>().First(m => m.TrackableID == 5);
        // The manager must be idle and the clone present before the model can be looked up;
        // otherwise Find can return null while loading is still under way.
        World.Until(() => !manager.IsBusy && manager.transform.Find("5/Page5Model(Clone)") != null, "page 5's model loaded");
        Transform model = manager.transform.Find("5/Page5Model(Clone)");

        World.Do("touch 0.5 0.5");
        World.Do("wait 1");
        Assert.False(Raised("UserActions/Toggle Collection Item"), "a touch beside the button presses it");
        World.Do("touch 5/Page5Model(Clone)/Favorite");
        // Takes the first toggle event, and its boolean payload must be true, so the first press
        // turns the item on.
        Assert.True(events.First(e => e.Name == "UserActions/Toggle Collection Item").GetData<bool>());

        World.Do("wait 1");
        // The next assertion reads the turn as 2·acos(|w|) of the local rotation, in degrees and
        // rounded to whole degrees; the absolute value makes q and −q, which are the same
        // rotation, give the same angle.
        World.Do("drag 5/Page5Model(Clone) 0.2 0");
        // 216 pixels over frames of 1/30 s at speed 10.
        Assert.Equal(72, 2 * System.Math.Acos(System.Math.Abs(model.localRotation.w)) * 180 / System.Math.PI, 0);

        World.Do("wait 1");
        World.Do("pinch 5/Page5Model(Clone) 1.5");
        Assert.Equal(1.5f, model.localScale.x, 3);
        World.Do("wait 1");
        World.Do("pinch 5/Page5Model(Clone) 0.99");
        // 1.356 is not 1.5 × 0.99 = 1.485, so this checks the controller's own scale mapping
        // rather than a plain product of pinch factors.
        Assert.Equal(1.356f, model.localScale.x, 3);

        World.Do("wait 1");
        World.Do("touch 5/Page5Model(Clone)/Site");
        Assert.Equal("http://www.ixvalin.example/content/eyesarapp/.resources.arx",
            events.First(e => e.Name == "UserActions/Open Browser").GetData<string>());
    });
}
