/*
 * These are end-to-end tests of AR content: each one records the app's events, waits until the
 * chain reaches tracking, and then drives the scene with text commands through World.Do. Targets
 * are shown and hidden, and the tests count the cloned models. Other tests break one resource on a
 * private copy of the stub server's data, turn favourites on and off, decline a pending update,
 * and send broadcasts. Assertions read the shared events list, so the order of steps within a test
 * decides what each count includes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxvaLin.App;
using IxvaLin.Core;
using IxvaLin.Core.Config;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using StubServer;
using UnityEngine;
using UnityStub;
using Vuforia;
using Xunit;

/// <summary>AR content of the IxvaLin family: targets' models, a failed download, favourites off, declining an update, broadcasts.</summary>
public class ArContentTests
{
    /// <summary>
    /// The events list is filled by World.Recording for the whole test and is never cleared between
    /// the start and the restart, so counts after a restart include the first start.
    /// </summary>
    private readonly List<Event> events = new List<Event>();

    /// <summary>
    /// Counts recorded events whose name matches exactly, for example 2 for "TargetTracker/Started"
    /// after one restart.
    /// </summary>
    private int Count(string name) => events.Count(e => e.Name == name);

    /// <summary>
    /// Recording starts the scene; only once tracking has begun does the test body run, so no test
    /// sees the loading part of the chain unless it restarts it.
    /// </summary>
    private void Run(System.Action test, System.Action beforeScene = null) => World.Recording(events, () =>
    {
        World.UntilTracking(events);
        test();
    }, beforeScene: beforeScene);

    /// <summary>
    /// First throws when no manager has that trackable id, which ends a test early instead of
    /// returning null.
    /// </summary>
    private static ARObjectManager Manager(int id) => Object.FindObjectsOfType<ARObjectManager>().First(m => m.TrackableID == id);

    /// <summary>
    /// Instantiated copies carry the "(Clone)" suffix, so this counts live instances of a model
    /// anywhere in the scene, not only under one target.
    /// </summary>
    private static int Models(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name + "(Clone)");

    private static void Show(int id, string model)
    {
        // The wait needs all three conditions: the manager idle, holding content, and the model
        // cloned under the child named after the target id.
        World.Do("show " + id);
        // IsEmpty is true when content is held, despite its name.
        World.Until(() => !Manager(id).IsBusy && Manager(id).HasContent && Manager(id).transform.Find(id + "/" + model + "(Clone)") != null, "content of target " + id);
    }

    [Fact]
    public void Losing_one_target_keeps_the_other_targets_content() => Run(() =>
    {
        // With AutoDispose on, hiding a target is expected to unload its asset, which the counts
        // below check.
        World.Do("toggle ARCanvas/Preferences/AutoDispose on");
        Show(1, "Page1Model");
        Show(2, "Page2Model");
        World.Do("hide 2");
        World.Do("wait 3");
        // Exactly one unload after hiding target 2 for three seconds shows that only the lost
        // target's asset went and target 1's model stayed.
        Assert.Equal(1, Count("TargetTracker/Asset Unloaded"));
        Assert.Equal(1, Models("Page1Model"));
        Assert.Equal(0, Models("Page2Model"));
    });

    [Fact]
    public void A_found_target_has_one_model_and_none_is_left_after_closing() => Run(() =>
    {
        List<string> log = new List<string>();
        Application.logMessageReceived += (text, stack, type) => log.Add(text);
        Show(1, "Page1Model");
        Assert.Equal(1, Models("Page1Model"));
        World.Do("show 3");
        World.Do("wait 1");
        // The log handler is added before the target is shown, so any message from loading target
        // 3 is caught; target 3 must settle without these messages and without staying busy.
        Assert.DoesNotContain(log, l => l.Contains("no model") || l.Contains(".data not found"));
        Assert.False(Manager(3).IsBusy);
        World.Do("click ARCanvas/Commands/CloseTarget");
        World.Do("wait 1");
        Assert.Equal(0, Models("Page1Model"));
        World.Do("hide 1");
        World.Do("wait 1");
        Show(1, "Page1Model");
        Assert.Equal(1, Models("Page1Model"));
    });

    [Fact]
    public void A_failed_resource_download_is_fetched_again_next_time_and_the_app_goes_on()
    {
        // Each run gets its own directory named by a GUID in "N" form (32 hex digits), so moving a
        // file cannot touch the shared default data or another test's copy.
        string data = Path.Combine(Path.GetTempPath(), "ixvalin-tests", System.Guid.NewGuid().ToString("N"));
        foreach (string file in Directory.GetFiles(StubServerHost.DefaultDataDirectory, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(data, Path.GetRelativePath(StubServerHost.DefaultDataDirectory, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        StubServerInstance server = StubServerHost.Start(dataDirectory: data);
        string page2 = Path.Combine(data, "content/android/models/book1/page2.arb");
        // Moving page2 aside before the app starts makes its download fail on the first run while
        // every other resource downloads.
        File.Move(page2, page2 + ".away");
        try
        {
            // The beforeScene step points Settings.Hosts at this private server before the scene
            // loads, so the chain downloads from the altered copy.
            Run(() =>
            {
                Assert.False(Player.QuitRequested);
                // The local resource list records page1 but not page2, so the failed entry counts
                // as missing and is fetched again on the next start; the app must also not have
                // asked to quit.
                string local = Path.Combine(Application.persistentDataPath, Configuration.Default.App.ResourceFileName);
                Assert.Contains("models/book1/page1.arb", File.ReadAllText(local));
                Assert.DoesNotContain("models/book1/page2.arb", File.ReadAllText(local));
                File.Move(page2 + ".away", page2);
                World.Do("click ARCanvas/Commands/Restart");
                // Two starts means the first one plus the restart, since events are kept from the
                // first run.
                World.Until(() => Count("TargetTracker/Started") == 2, "tracking after the restart");
                Assert.True(File.Exists(Path.Combine(Configuration.Default.App.DownLoadDirectory, "models/book1/page2.arb")));
            }, () => Settings.Hosts = Settings.ParseHosts(server.HostsSetting));
        }
        finally
        {
            // The server is stopped in finally, so it stops even when an assertion in Run throws.
            server.StopAsync().GetAwaiter().GetResult();
        }
    }

    [Fact]
    public void Unticking_favorite_removes_the_shown_target_from_the_collection() => Run(() =>
    {
        CollectionManager collection = SingleInstance<CollectionManager>.Instance;
        collection.Clear();
        Show(1, "Page1Model");
        World.Do("toggle ARCanvas/Commands/Favorite on");
        Assert.Equal(new[] { "book1/1" }, collection.Select(f => f.ToString()));
        World.Do("toggle ARCanvas/Commands/Favorite off");
        Assert.Equal(0, collection.Count);
        Assert.DoesNotContain("<image>", File.ReadAllText(Path.Combine(Application.persistentDataPath, Configuration.Default.App.Collection)));
    });

    [Fact]
    public void Declining_a_pending_update_goes_on_to_the_camera_with_the_old_data() => Run(() =>
    {
        World.Do("toggle ARCanvas/Preferences/AutoUpdate off");
        // Changing the stored hash in memory makes the version check find thumb_3 different from
        // the server, which produces a pending update.
        ResourceList.Instance.Find(r => r.key == "thumb_3").hash = "older version";
        // Clearing here makes the counts below cover only the restart.
        events.Clear();
        World.Do("click ARCanvas/Commands/Restart");
        World.Until(() => Count("VersionChecker/Update Found") == 1, "update found");
        // Thirty frames without VuforiaLauncher starting shows the chain holds at the update
        // prompt while AutoUpdate is off.
        Player.Run(30);
        Assert.Equal(0, Count("VuforiaLauncher/Started"));
        World.Do("click ARCanvas/Preferences/DeclineUpdate");
        World.Until(() => Count("TargetTracker/Started") == 1, "tracking after declining");
        Assert.Equal(0, Count("DataUpdater/Started"));
        // The hash is still the altered value, so nothing was downloaded or rewritten after
        // declining.
        Assert.Equal("older version", ResourceList.Instance.Find(r => r.key == "thumb_3").hash);
    });

    [Fact]
    public void Broadcasts_switch_the_camera_and_restart_the_chain() => Run(() =>
    {
        // The trailing true is the broadcast's argument; the camera must end up facing front.
        World.Do("broadcast \"UserActions/Switch Camera\" true");
        World.Until(() => Count("ActionResponds/Camera Switched") == 1, "camera switched");
        Assert.Equal(CameraDevice.CameraDirection.CAMERA_FRONT, CameraDevice.Instance.GetCameraDirection());
        World.Do("broadcast \"UserActions/Restart Application\"");
        World.Until(() => Count("TargetTracker/Started") == 2, "tracking after the restart");
        // A second AppEntry/Started shows the restart broadcast runs the chain again from its
        // entry, not from a later module.
        Assert.Equal(2, Count("AppEntry/Started"));
    });
}
