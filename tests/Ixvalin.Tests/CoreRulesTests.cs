using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using IxvaLin.Core;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using IxvaLin.Core.Module;
using IxvaLin.Core.Utilities;
using UnityEngine;
using UnityStub;
using Xunit;
using Event = IxvaLin.Core.Event.Event;

/// <summary>The rules the app's jobs rest on: events, the module runner, the resource update rule, tasks.</summary>
public class CoreRulesTests
{
    private static readonly List<string> log = new List<string>();

    private sealed class Listener : IEventListener<string>
    {
        private readonly Action<Listener, Event<string>> _action;

        internal Listener(Action<Listener, Event<string>> action) => _action = action;

        public void Invoke(Event<string> e) => _action(this, e);
    }

    public sealed class Runner : ModuleControllerBase
    {
        public void Add<T>() where T : MonoModule<T> => Install<T>();
        public void Link<TFrom, TNext, TFallback>() where TFrom : MonoModule<TFrom> where TNext : MonoModule<TNext> where TFallback : MonoModule<TFallback> => Chain<TFrom, TNext, TFallback>();
        public void Go<T>() where T : MonoModule<T> => Launch<T>();
        public void Halt() => StopAll();
    }

    public abstract class Probe<T> : MonoModule<T> where T : Probe<T>
    {
        protected override void OnExit() => log.Add(typeof(T).Name + " exit");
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
    public sealed class Throws : Probe<Throws> { protected override IEnumerator Body() { yield return null; throw new InvalidOperationException("broken"); } }
    public sealed class Slow : Probe<Slow> { protected override IEnumerator Body() { for (int i = 0; i < 20; i++) yield return null; } }

    [Fact]
    public void EventCenter_delivers_to_listeners_that_change_during_a_dispatch_and_to_the_handler()
    {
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
        Action<Event> handler = e => { if (e.Name.StartsWith("Test/")) seen.Add(e); };
        foreach (Listener l in new[] { first, second, after })
        {
            EventCenter.RegisterListener(l);
        }
        EventCenter.EventHandler += handler;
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

        runner.Go<Quiet>();
        Player.Run(10);
        Assert.Equal(new[] { "Quiet", "Quiet exit", "Next", "Next exit" }, log);

        log.Clear();
        runner.Go<Throws>();
        Player.Run(10);
        Assert.Equal(new[] { "Throws", "Throws exit", "Fallback", "Fallback exit" }, log);

        log.Clear();
        runner.Go<Slow>();
        Player.Run(10);
        runner.Halt();
        Player.Run(30);
        Assert.Equal(new[] { "Slow", "Slow exit" }, log);
    }

    [Fact]
    public void Resource_update_rule_fetches_required_missing_or_changed_and_optional_only_when_changed()
    {
        Player.Reset();
        Settings.Data = Path.Combine(Path.GetTempPath(), "ixvalin-tests", Guid.NewGuid().ToString("N"));
        Settings.Hosts = Settings.ParseHosts(World.Server.HostsSetting);
        // (required, local record, local file, same hash) -> fetch
        (bool required, bool record, bool file, bool same, bool fetch)[] cases =
        {
            (true, false, false, false, true), (false, false, false, false, false),
            (true, true, true, true, false), (true, true, true, false, true), (true, true, false, true, true),
            (false, true, true, false, true), (false, true, true, true, false), (false, true, false, false, false)
        };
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
            Resource remote = new Resource { key = local.key, path = local.path, hash = c.same ? "old" : "new", required = c.required };
            Assert.True(c.fetch == remote.CompareLocal(), "CompareLocal, case " + i);
            UpdateResourceTask task = new UpdateResourceTask(remote);
            task.Start();
            Assert.True(c.fetch == (task.State == TaskState.Running), "UpdateResourceTask, case " + i);
            task.Stop();
        }
    }

    [Fact]
    public void A_failing_request_is_retried_then_ends_in_Error_and_stops_its_TaskManager()
    {
        World.Start();
        List<string> retries = new List<string>();
        Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("retry")) retries.Add(text); };
        TextTask missing = new TextTask("http://www.ixvalin.example/no/such/file.txt") { RetryTimes = 2 };
        List<string> ran = new List<string>();
        TaskManager manager = Task.Call(() => ran.Add("before")) + missing + Task.Call(() => ran.Add("after"));
        IEnumerator run = manager;
        World.Until(() => !run.MoveNext(), "the manager ends");
        Assert.Equal(new[] { "retry: 1", "retry: 0" }, retries);
        Assert.Equal(TaskState.Error, missing.State);
        WebException error = Assert.IsType<WebException>(missing.Exception);
        Assert.Equal(404, (int)error.Status);
        Assert.Equal(TaskState.Error, manager.State);
        Assert.Same(missing.Exception, manager.Exception);
        Assert.Equal(new[] { "before" }, ran);
    }
}
