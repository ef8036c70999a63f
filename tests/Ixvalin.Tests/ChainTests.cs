/*
 * These tests cover the app's start-up chain of modules, whose order and side effects are read
 * from recorded event names. Run wraps World.Recording with an optional offline mode and an
 * optional beforeScene step. Most tests first wait for tracking, clear the events, and then click
 * a button or raise an exception to check what a restart, a data update or a crash report
 * triggers. Some checks read files in the download directory and the stub server's store.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxvaLin.App;
using IxvaLin.Core.Config;
using IxvaLin.Core.Event;
using UnityEngine;
using UnityStub;
using Xunit;

/// <summary>AppLauncher's module chain (namespace IxvaLin), as the example's scene starts it.</summary>
public class ChainTests
{
    private readonly List<Event> events = new List<Event>();

    /// <summary>
    /// Names is rebuilt from events on each read, so checks after a wait see events that arrived
    /// during it.
    /// </summary>
    private List<string> Names => events.Select(e => e.Name).ToList();

    /// <summary>
    /// With online false the scene starts without the server, which the update and crash tests rely
    /// on.
    /// </summary>
    private void Run(System.Action test, bool online = true, System.Action beforeScene = null) => World.Recording(events, test, online, beforeScene);

    private void UntilTracking() => World.UntilTracking(events);

    [Fact]
    public void Chain_runs_in_order_and_downloads_the_data() => Run(() =>
    {
        UntilTracking();
        string[] order = { "AppEntry/Started", "VersionChecker/Started", "DataUpdater/Started", "DataUpdater/Finished",
            "VuforiaLauncher/Started", "DatabaseLoader/Started", "DatabaseLoader/Finished", "TargetTracker/Started" };
        // IndexOf gives the first position of each name, or -1 when it never occurred.
        List<int> at = order.Select(n => Names.IndexOf(n)).ToList();
        Assert.DoesNotContain(-1, at);
        // The positions equal their own sorted copy only if they increase, for example
        // [0,1,2,4,5,6,7,9] passes and [0,2,1,...] fails.
        Assert.Equal(at.OrderBy(i => i), at);
        Assert.True(World.Find("Cube") == null, "a cube left in the scene");
        string data = Configuration.Default.App.DownLoadDirectory;
        Assert.True(File.Exists(Path.Combine(data, "database.xml")));
        Assert.True(File.Exists(Path.Combine(data, "datasets/book1.xml")));
        // The downloaded model must match the server's source file byte for byte, not merely
        // exist.
        Assert.Equal(File.ReadAllBytes(Path.Combine(World.Server.App.Environment.ContentRootPath, "data/content/android/models/book1/page1.arb")),
            File.ReadAllBytes(Path.Combine(data, "models/book1/page1.arb")));
    });

    [Fact]
    public void Without_the_server_the_chain_skips_the_update_and_still_tracks() => Run(() =>
    {
        UntilTracking();
        // Offline, the version check still finishes, but no update starts and the chain goes
        // straight on to Vuforia.
        Assert.Contains("VersionChecker/Finished", Names);
        Assert.DoesNotContain("DataUpdater/Started", Names);
        Assert.Contains("VuforiaLauncher/Started", Names);
    }, online: false);

    [Fact]
    public void A_failed_data_update_falls_back_to_AppExit() => Run(() =>
    {
        UntilTracking();
        events.Clear();
        // Offline, a forced data update cannot download, and the chain must quit the app instead
        // of going on to Vuforia.
        World.Do("click ARCanvas/Preferences/UpdateData");
        World.Until(() => Player.QuitRequested, "the app quits");
        Assert.Contains("DataUpdater/Started", Names);
        Assert.DoesNotContain("VuforiaLauncher/Started", Names);
    }, online: false);

    [Fact]
    public void A_target_shown_is_found_with_its_model_and_lost_when_hidden() => Run(() =>
    {
        UntilTracking();
        World.Do("show 1");
        World.Until(() => Names.Contains("TargetTracker/Target Found"), "Target Found");
        // The Target Found event carries the trackable id as its int data, 1 here.
        Assert.Equal(1, events.First(e => e.Name == "TargetTracker/Target Found").GetData<int>());
        ARObjectManager manager = Object.FindObjectsOfType<ARObjectManager>().First(m => m.TrackableID == 1);
        World.Until(() => !manager.IsBusy && manager.transform.Find("1/Page1Model(Clone)") != null, "the target's model loaded");
        World.Do("hide 1");
        World.Until(() => Names.Contains("TargetTracker/Target Lost"), "Target Lost");
    });

    [Fact]
    public void Restart_buttons_restart_the_chain_without_downloading_again() => Run(() =>
    {
        UntilTracking();
        // The handler count is taken before the restart, so that the restart can be shown not to
        // add a second set of handlers.
        int trackables = Object.FindObjectsOfType<TargetHandler>().Length;
        events.Clear();
        World.Do("click ARCanvas/Commands/Restart");
        UntilTracking();
        // First throws when no AppEntry/Started was recorded, so this asserts that the restart
        // began at the entry.
        Assert.Equal("AppEntry/Started", Names.SkipWhile(n => n != "AppEntry/Started").First());
        Assert.DoesNotContain("DataUpdater/Started", Names);
        Assert.Equal(trackables, Object.FindObjectsOfType<TargetHandler>().Length);
        events.Clear();
        World.Do("click ARCanvas/Preferences/UpdateData");
        UntilTracking();
        // UpdateData restarts from the data updater: no AppEntry/Started is recorded, but a
        // completed download is.
        Assert.DoesNotContain("AppEntry/Started", Names);
        Assert.Contains("DataUpdater/Finished", Names);
    });

    [Fact]
    public void Auto_update_turned_off_on_one_start_makes_the_next_wait_for_the_user()
    {
        // The first run is offline only to store the AutoUpdate preference; Settings.Data is kept
        // and restored before the second scene so the preference carries over.
        World.Start(online: false);
        string data = Settings.Data;
        World.Do("toggle ARCanvas/Preferences/AutoUpdate off");
        World.Do("quit");
        Run(() =>
        {
            World.Until(() => Names.Contains("VersionChecker/Started"), "VersionChecker");
            // Sixty frames pass without the updater starting, which shows the chain waits for the
            // user's AllowUpdate click.
            Player.Run(60);
            Assert.DoesNotContain("DataUpdater/Started", Names);
            World.Do("click ARCanvas/Commands/AllowUpdate");
            UntilTracking();
            Assert.Contains("DataUpdater/Finished", Names);
        }, beforeScene: () => Settings.Data = data);
    }

    private static bool Reported(string text)
    {
        // The store is read under its Sync lock because the server adds reports from its own
        // thread.
        lock (World.Server.Store.Sync) return World.Server.Store.CrashReports.Any(r => r.body.StartsWith(text));
    }

    [Fact]
    public void An_exception_is_reported_to_the_server_only_when_the_user_helps_improve() => Run(() =>
    {
        UntilTracking();
        // The number of frames the first report takes to arrive is counted and reused below as the
        // wait for the private crash.
        int frames = 0;
        Debug.LogException(new System.InvalidOperationException("reported crash"));
        World.Until(() => { frames++; return Reported("InvalidOperationException: reported crash"); }, "crash report on the server");
        World.Do("toggle ARCanvas/Preferences/HelpImprove off");
        Debug.LogException(new System.InvalidOperationException("private crash"));
        // The frames a report's send takes, then a later report's send: a report of the private crash would be in by then.
        Player.Run(frames);
        World.Do("toggle ARCanvas/Preferences/HelpImprove on");
        Debug.LogException(new System.InvalidOperationException("later crash"));
        World.Until(() => Reported("InvalidOperationException: later crash"), "the later report");
        // The later report has arrived, so a report of the private crash, if sent, would have
        // arrived too.
        Assert.False(Reported("InvalidOperationException: private crash"));
    });
}
