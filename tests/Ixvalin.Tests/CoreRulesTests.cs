/*
 * Checks the core library's rules without the example scene. It covers event dispatch in
 * EventCenter, the module runner's success, failure and stop paths, the resource update rule, a
 * failing task inside a TaskManager, and two UI parts. The static log is shared by the Probe
 * modules and the runner test, which clears it before each launch. Tests that drive frames start
 * from Player.Reset or World.Start. Private fields of UI parts are filled by reflection through
 * Set, so a renamed field makes Set throw before any assertion runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using IxvaLin.Core;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using IxvaLin.Core.Module;
using IxvaLin.Core.UI;
using IxvaLin.Core.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityStub;
using Xunit;
using Event = IxvaLin.Core.Event.Event;

/// <summary>The rules the app's jobs rest on: events, the module runner, the resource update rule, tasks, the core UI parts.</summary>
public class CoreRulesTests
{
    /// <summary>
    /// Probe modules append to this on start and exit, in call order; the runner test compares
    /// whole sequences, so it must be emptied before each launch.
    /// </summary>
    private static readonly List<string> log = new List<string>();

    /// <summary>
    /// Passes itself along with each event to the given action, so a test can unregister the very
    /// listener that is running.
    /// </summary>
    private sealed class Listener : IEventListener<string>
    {
        private readonly Action<Listener, Event<string>> _action;

        internal Listener(Action<Listener, Event<string>> action) => _action = action;

        public void Invoke(Event<string> e) => _action(this, e);
    }

    /// <summary>
    /// Exposes the controller's protected Install, Chain, Launch and StopAll under public names, so
    /// the test can build and drive a chain.
    /// </summary>
    public sealed class Runner : ModuleControllerBase
    {
        public void Add<T>() where T : MonoModule<T> => Install<T>();
        /// <summary>
        /// As the runner test shows, TNext follows TFrom when it ends normally and TFallback
        /// follows when it throws.
        /// </summary>
        public void Link<TFrom, TNext, TFallback>() where TFrom : MonoModule<TFrom> where TNext : MonoModule<TNext> where TFallback : MonoModule<TFallback> => Chain<TFrom, TNext, TFallback>();
        public void Go<T>() where T : MonoModule<T> => Launch<T>();
        public void Halt() => StopAll();
    }

    public abstract class Probe<T> : MonoModule<T> where T : Probe<T>
    {
        protected override void OnExit() => log.Add(typeof(T).Name + " exit");
        /// <summary>
        /// OnExecute is not itself an iterator, so the name is logged when the runner calls it,
        /// before Body's first frame runs.
        /// </summary>
        protected override IEnumerator OnExecute()
        {
            log.Add(typeof(T).Name);
            return Body();
        }
        protected virtual IEnumerator Body() { yield return null; }
    }

    public sealed class Quiet : Probe<Quiet> { }
    public sealed class Next : Probe<Next> { }
    public sealed class Fallback : Probe<Fallback> { }
    /// <summary>
    /// Yields once and then throws, so the failure comes from inside a running module rather than
    /// from its start.
    /// </summary>
    public sealed class Throws : Probe<Throws> { protected override IEnumerator Body() { yield return null; throw new InvalidOperationException("broken"); } }
    /// <summary>
    /// Twenty yields outlast the ten steps run before Halt, so the module is still running when the
    /// chain is stopped.
    /// </summary>
    public sealed class Slow : Probe<Slow> { protected override IEnumerator Body() { for (int i = 0; i < 20; i++) yield return null; } }

    [Fact]
    public void EventCenter_delivers_to_listeners_that_change_during_a_dispatch_and_to_the_handler()
    {
        // first removes itself and second, adds late, then throws while Test/A is being
        // dispatched. The expected list shows that second is skipped at once, late hears only
        // later events, and the exception does not keep after from being called.
        List<string> got = new List<string>();
        Listener late = new Listener((l, e) => got.Add("late " + e.Name));
        Listener second = new Listener((l, e) => got.Add("second " + e.Name));
        Listener first = new Listener((l, e) =>
        {
            got.Add("first " + e.Name);
            EventCenter.UnRegisterListener(l);
            EventCenter.UnRegisterListener(second);
            EventCenter.RegisterListener(late);
            throw new InvalidOperationException("stays with this listener");
        });
        Listener after = new Listener((l, e) => got.Add("after " + e.Name));
        List<Event> seen = new List<Event>();
        // Only names starting with Test/ are kept, so events raised by other code do not change
        // the counts.
        Action<Event> handler = e => { if (e.Name.StartsWith("Test/")) seen.Add(e); };
        foreach (Listener l in new[] { first, second, after })
        {
            EventCenter.RegisterListener(l);
        }
        EventCenter.EventHandler += handler;
        // EventCenter is static, so listeners and the handler are removed in finally; otherwise
        // they would carry over into other tests.
        try
        {
            EventCenter.RaiseEvent(this, "Test/A");
            EventCenter.RaiseEvent(this, "Test/B", 3);
            EventCenter.RaiseEvent(this, "Test/C", "text");
        }
        finally
        {
            EventCenter.EventHandler -= handler;
            foreach (Listener l in new[] { first, second, after, late })
            {
                EventCenter.UnRegisterListener(l);
            }
        }
        Assert.Equal(new[] { "first Test/A", "after Test/A", "after Test/B", "late Test/B", "after Test/C", "late Test/C" }, got);
        Assert.Equal(new[] { "Test/A", "Test/B", "Test/C" }, seen.Select(e => e.Name));
        // Test/A carries no data, so GetData gives the type's default: 0 for int and null for
        // string. Test/B was raised with the int 3 and reads back as 3f.
        Assert.Equal(0, seen[0].GetData<int>());
        Assert.Null(seen[0].GetData<string>());
        Assert.Equal(3f, seen[1].GetData<float>());
        Assert.Equal("text", seen[2].GetData<string>());
    }

    [Fact]
    public void Module_runner_follows_success_and_failure_and_StopAll_ends_the_chain()
    {
        Player.Reset();
        log.Clear();
        Runner runner = new GameObject("Runner").AddComponent<Runner>();
        runner.Add<Quiet>();
        runner.Add<Throws>();
        runner.Add<Slow>();
        runner.Add<Next>();
        runner.Add<Fallback>();
        runner.Link<Quiet, Next, Fallback>();
        runner.Link<Throws, Next, Fallback>();
        runner.Link<Slow, Next, Fallback>();

        // Quiet yields once and ends normally, so its exit is followed by Next; ten steps are
        // enough for both to finish.
        runner.Go<Quiet>();
        Player.Run(10);
        Assert.Equal(new[] { "Quiet", "Quiet exit", "Next", "Next exit" }, log);

        log.Clear();
        runner.Go<Throws>();
        Player.Run(10);
        // Throws still runs its OnExit, and the chain then takes the fallback path.
        Assert.Equal(new[] { "Throws", "Throws exit", "Fallback", "Fallback exit" }, log);

        log.Clear();
        runner.Go<Slow>();
        Player.Run(10);
        // Halt comes while Slow is still yielding: Slow's exit is logged, and neither Next nor
        // Fallback starts in the thirty steps that follow.
        runner.Halt();
        Player.Run(30);
        Assert.Equal(new[] { "Slow", "Slow exit" }, log);
    }

    [Fact]
    public void Resource_update_rule_fetches_required_missing_or_changed_and_optional_only_when_changed()
    {
        Player.Reset();
        // A fresh temporary data folder is used for each run, so no record or file from an earlier
        // run changes a case.
        Settings.Data = Path.Combine(Path.GetTempPath(), "ixvalin-tests", Guid.NewGuid().ToString("N"));
        Settings.Hosts = Settings.ParseHosts(World.Server.HostsSetting);
        // (required, local record, local file, same hash) -> fetch
        (bool required, bool record, bool file, bool same, bool fetch)[] cases =
        {
            (true, false, false, false, true), (false, false, false, false, false),
            (true, true, true, true, false), (true, true, true, false, true), (true, true, false, true, true),
            (false, true, true, false, true), (false, true, true, true, false), (false, true, false, false, false)
        };
        // Each case gets its own key and path, so one case's record and file do not touch another.
        // By the table, a required resource is fetched unless both a record and a file exist with
        // the same hash. An optional resource is fetched only with a record, a file and a changed
        // hash: case 5 is fetched, but case 7, which has no file, is not.
        for (int i = 0; i < cases.Length; i++)
        {
            var c = cases[i];
            Resource local = new Resource { key = "r" + i, path = "rule/" + i + ".txt", hash = "old", required = c.required };
            if (c.record)
            {
                ResourceList.Instance.Add(local);
            }
            if (c.file)
            {
                File.WriteAllText(local.CreatePath(), "old");
            }
            // The remote resource differs from the local one only in its hash, which the same flag
            // controls.
            Resource remote = new Resource { key = local.key, path = local.path, hash = c.same ? "old" : "new", required = c.required };
            Assert.True(c.fetch == remote.CompareLocal(), "CompareLocal, case " + i);
            UpdateResourceTask task = new UpdateResourceTask(remote);
            task.Start();
            // Start must leave the task Running exactly when CompareLocal asks for a fetch; Stop
            // ends it before the next case.
            Assert.True(c.fetch == (task.State == TaskState.Running), "UpdateResourceTask, case " + i);
            task.Stop();
        }
    }

    [Fact]
    public void A_failing_request_is_retried_then_ends_in_Error_and_stops_its_TaskManager()
    {
        World.Start();
        List<string> retries = new List<string>();
        // Collects only the log lines that begin with retry; with RetryTimes 2 these count down
        // from 1 to 0.
        Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("retry")) retries.Add(text); };
        TextTask missing = new TextTask("http://www.ixvalin.example/no/such/file.txt") { RetryTimes = 2 };
        List<string> ran = new List<string>();
        // The + operator chains the three tasks in order into one manager; once missing fails the
        // manager stops, so the last call never adds after.
        TaskManager manager = Task.Call(() => ran.Add("before")) + missing + Task.Call(() => ran.Add("after"));
        IEnumerator run = manager;
        // The manager is driven by hand as an enumerator until MoveNext returns false.
        World.Until(() => !run.MoveNext(), "the manager ends");
        Assert.Equal(new[] { "retry: 1", "retry: 0" }, retries);
        Assert.Equal(TaskState.Error, missing.State);
        WebException error = Assert.IsType<WebException>(missing.Exception);
        Assert.Equal(WebExceptionStatus.ProtocolError, error.Status);
        Assert.Equal("404 Not Found", error.Message);
        Assert.Equal(TaskState.Error, manager.State);
        // The manager reports the failing task's own exception object.
        Assert.Same(missing.Exception, manager.Exception);
        Assert.Equal(new[] { "before" }, ran);
    }

    public sealed class Waiter : MonoBehaviour
    {
        /// <summary>
        /// Set only after the awaited popup coroutine has ended, because Wait yields that coroutine
        /// first.
        /// </summary>
        public bool Done;
        public IEnumerator Wait(Coroutine popup) { yield return popup; Done = true; }
    }

    /// <summary>
    /// Writes a private instance field by name; if no such field exists, GetField returns null and
    /// the call throws.
    /// </summary>
    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

    [Fact]
    public void Core_UI_parts_let_go_of_destroyed_objects_and_the_popup_can_be_awaited_again()
    {
        Player.Reset();
        // A destroyed console writes no more messages; a destroyed skin leaves the list of skins.
        GameObject consoleObject = new GameObject("Console", typeof(Text));
        Component console = consoleObject.AddComponent(typeof(Popup).Assembly.GetType("IxvaLin.Core.UI.Console"));
        Text text = consoleObject.GetComponent<Text>();
        Set(console, "_text", text);
        GameObject skinObject = new GameObject("Skin", typeof(UnityEngine.UI.Image), typeof(UISkin));
        UISkin skin = skinObject.GetComponent<UISkin>();
        // After one step, the new skin must be in the static skins list read below.
        Player.Step();
        List<UISkin> skins = (List<UISkin>)typeof(UISkin).GetField("skins", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.Contains(skins, s => ReferenceEquals(s, skin));
        Debug.Log("while shown");
        UnityEngine.Object.Destroy(consoleObject);
        UnityEngine.Object.Destroy(skinObject);
        // The destroys take effect with this step, so the next log line must not reach the text
        // and the skin must be gone from the list.
        Player.Step();
        Debug.Log("after destroy");
        Assert.Contains("while shown", text.text);
        Assert.DoesNotContain("after destroy", text.text);
        Assert.DoesNotContain(skins, s => ReferenceEquals(s, skin));

        // The popup is awaited until an option is pressed, and again after that press has hidden it.
        Popup popup = new GameObject("CorePopup").AddComponent<Popup>();
        GameObject option = new GameObject("Option", typeof(Button));
        new GameObject("Label", typeof(MultiLangText)).transform.SetParent(option.transform, false);
        // The popup's private parts are set by hand: the dialog, the mask, the content text, the
        // group that holds options, and the option button that is cloned into that group.
        Set(popup, "_popup", new GameObject("Dialog"));
        Set(popup, "_mask", new GameObject("Mask"));
        Set(popup, "_content", new GameObject("Content").AddComponent<MultiLangText>());
        Transform group = new GameObject("Group").transform;
        Set(popup, "_group", group);
        Set(popup, "_button", option);
        Waiter waiter = new GameObject("Waiter").AddComponent<Waiter>();
        // Two rounds check that after a click has hidden the popup, a second ShowAwait can again
        // be waited on until its option is clicked.
        for (int round = 0; round < 2; round++)
        {
            waiter.Done = false;
            waiter.StartCoroutine(waiter.Wait(popup.ShowAwait("Question " + round, new Popup.Option("OK"))));
            Player.Run(3);
            Assert.False(waiter.Done, "round " + round);
            // The clicked button is the clone made under Group for the OK option.
            World.Do("click Group/Option(Clone)");
            Player.Run(3);
            Assert.True(waiter.Done, "round " + round);
            Assert.False(popup.gameObject.activeSelf);
        }
    }
}
