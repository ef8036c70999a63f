using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixvalin.ComponentModel;
using System.Threading;
using StubServer;
using UnityEngine;
using UnityStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the program the way the example does: a fresh data folder, the server stand-in on 127.0.0.1, the scene,
/// then the player loop stepped by the tests.
/// </summary>
public static class World
{
    private static readonly Lazy<StubServerInstance> server = new Lazy<StubServerInstance>(() => StubServerHost.Start());

    public static StubServerInstance Server => server.Value;

    /// <summary>Resets the engine, points the app's hosts at the server stand-in (or at a closed port) and loads the scene (default the example's).</summary>
    public static void Start(bool online = true, Action beforeScene = null, Action scene = null)
    {
        Player.Reset();
        // Each test is a new run of the app: the view models' shared (static) state starts anew, as in a new process.
        foreach (Type t in new[] { typeof(ApplicationViewModel), typeof(VuforiaViewModel), typeof(TargetViewModel) })
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        PluginState.Reset();
        PluginState.Init();
        Settings.Data = Path.Combine(Path.GetTempPath(), "ixvalin-tests", Guid.NewGuid().ToString("N"));
        Settings.Hosts = Settings.ParseHosts(online ? Server.HostsSetting : string.Join(";", Array.ConvertAll(StubServerHost.Hosts, h => h + "=127.0.0.1:9")));
        beforeScene?.Invoke();
        (scene ?? AppScene.Build)();
    }

    /// <summary>Starts the app (as <see cref="Start"/>) with the events of the IxvaLin family recorded into <paramref name="events"/>, runs the test, then stops recording.</summary>
    public static void Recording(List<IxvaLin.Core.Event.Event> events, Action test, bool online = true, Action beforeScene = null)
    {
        Action<IxvaLin.Core.Event.Event> record = events.Add;
        IxvaLin.Core.Event.EventCenter.EventHandler += record;
        try
        {
            Start(online, beforeScene);
            test();
        }
        finally
        {
            IxvaLin.Core.Event.EventCenter.EventHandler -= record;
        }
    }

    /// <summary>Steps frames until the recorded events show the launcher's chain has started TargetTracker.</summary>
    public static void UntilTracking(List<IxvaLin.Core.Event.Event> events) =>
        Until(() => events.Any(e => e.Name == "TargetTracker/Started"), "TargetTracker started");

    /// <summary>Steps frames until the condition holds; fails the test after the timeout.</summary>
    public static void Until(Func<bool> condition, string what, float seconds = 60)
    {
        Assert.True(Player.RunUntil(condition, seconds), "timed out waiting for: " + what);
    }

    /// <summary>Scan (the dock's button) and hold a cloud target to the camera until its content is loaded.</summary>
    public static void Scan(string target)
    {
        Do("click Canvas/Root/Dock/Scan");
        Do("show " + target);
        Until(() => Find("Canvas/Tracked").GetComponent<TrackedViewModel>().TargetState == TargetState.Loaded, target + " loaded");
    }

    public static GameObject Find(string path) => GameObject.Find(path);

    public static void Do(string line) => Assert.True(InputDevice.Execute(line), line);
}
