/*
 * These tests check the component model's rules with small MonoBehaviours on a freshly reset
 * engine. The event dispatcher's callbacks are marked by attributes; the tests cover queued,
 * scheduled, triggered and sent events, listeners that join during a dispatch, static and
 * coroutine callbacks, and property bindings. Two other tests cover configuration and tweens.
 * Configurable fields are filled from a text source installed on ConfigurationManager and restored
 * afterwards. Tweens are timed against Time.time over frames the stub player steps. Listener.Log
 * is static and shared, so With clears it before each dispatcher test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FlexiFramework.Tween;
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using UnityEngine;
using UnityStub;
using Xunit;
using EventArgs = Ixvalin.ComponentModel.EventSystem.EventArgs;

/// <summary>The rules the shell rests on: the dispatcher, the configuration and the tween timings.</summary>
public class ComponentModelRulesTests
{
    /// <summary>
    /// Ping has three values so that the type-wide callback can be shown to see each of them, while
    /// Pong stays separate.
    /// </summary>
    private enum Ping { A, B, C }

    private enum Pong { A }

    /// <summary>Records what the dispatcher delivers to it.</summary>
    private sealed class Listener : MonoBehaviour, IEventSource<Ping>, ICommander<Pong>
    {
        public static readonly List<string> Log = new List<string>();
        public Listener Late;

        /// <summary>
        /// One callback for the whole Ping type takes the generic EventArgs, and logs the event
        /// name and data joined, for example "a any C1".
        /// </summary>
        [EventCallback(typeof(Ping))]
        private void OnAny(EventArgs args) => Log.Add(name + " any " + args.Event + args.Data);

        /// <summary>
        /// This callback takes the command's int data directly instead of EventArgs.
        /// </summary>
        [EventCallback(Pong.A)]
        private void OnPong(int data) => Log.Add(name + " pong " + data);

        /// <summary>
        /// On A, the first call subscribes Late and then clears it, so a later A does nothing; it
        /// then triggers one C at once and queues another for a later frame.
        /// </summary>
        [EventCallback(Ping.A)]
        private void OnA()
        {
            if (!Late) return;
            EventDispatcher.SubscribeListener(Late, BindingLevel.DynamicInvoke | BindingLevel.Coroutine);
            Late = null;
            this.TriggerEvent(Ping.C, "from A");
            this.QueueEvent(Ping.C, "queued in A");
        }

        [EventCallback(Ping.B)]
        private IEnumerator OnB()
        {
            yield return null;
            Log.Add(name + " B later");
        }
    }

    private sealed class Host : MonoBehaviour
    {
    }

    private sealed class StaticListener : MonoBehaviour
    {
        [EventCallback(Pong.A)]
        private static void OnPong(int data) => Listener.Log.Add("static pong " + data);
    }

    /// <summary>A property source and a bound target that counts its notifications.</summary>
    private sealed class Model : INotifyPropertyChanged
    {
        public event PropertyEventHandler PropertyChanged;

        public void Change() => PropertyChanged?.Invoke(this, new PropertyEventArgs("Value"));
    }

    private sealed class Bound : INotifyProperty
    {
        /// <summary>
        /// Calls counts how many times the bound callback ran, to show that unbinding stops it.
        /// </summary>
        public int Calls;

        [PropertyChangedCallback("Value")]
        private void OnValue() => Calls++;
    }

    /// <summary>Makes listeners on a fresh engine, subscribes the first, runs the test, unsubscribes them all.</summary>
    private static void With(Action<Listener[]> test)
    {
        // Resetting the player gives each test its own frame clock and scene, so times and objects
        // from earlier tests do not leak in.
        Player.Reset();
        Listener.Log.Clear();
        Listener[] ls = { new GameObject("a", typeof(Listener)).GetComponent<Listener>(), new GameObject("b", typeof(Listener)).GetComponent<Listener>() };
        // Only "a" is subscribed; "b" stays silent unless a test subscribes it.
        EventDispatcher.SubscribeListener(ls[0], BindingLevel.DynamicInvoke | BindingLevel.Coroutine);
        try
        {
            test(ls);
        }
        finally
        {
            // Both listeners are unsubscribed even when the test fails; unsubscribing "b" when it
            // never joined is part of this.
            Array.ForEach(ls, EventDispatcher.UnsubscribeListener);
        }
    }

    [Fact]
    public void Queued_events_arrive_in_order_next_frame_and_type_wide_callbacks_see_only_their_enum() => With(ls =>
    {
        ls[0].QueueEvent(Ping.C, 1);
        ls[0].QueueEvent(Ping.B, 2);
        // The scheduled C carries 4 and is due after half a second, so it is missing from the next
        // frame's log, which holds only the three queued events in queue order.
        ls[0].ScheduleEvent(Ping.C, 0.5f, 4);
        ls[0].QueueEvent(Ping.C, 3);
        Assert.Empty(Listener.Log);
        Player.Step();
        Assert.Equal(new[] { "a any C1", "a any B2", "a any C3" }, Listener.Log);
        Listener.Log.Clear();
        // A sent command is delivered at once, without a frame step, and only the Pong callback
        // hears it.
        ls[0].SendCommand(Pong.A, 5);
        Assert.Equal(new[] { "a pong 5" }, Listener.Log);
        float sent = Time.time;
        World.Until(() => Listener.Log.Contains("a any C4"), "the scheduled event");
        // The scheduled event lands between 0.45 seconds and half a second plus one frame after it
        // was sent.
        Assert.InRange(Time.time - sent, 0.45f, 0.5f + Player.FrameTime);
    });

    [Fact]
    public void Changes_and_events_sent_during_a_dispatch_wait_for_its_end_and_coroutine_callbacks_run_on_their_listener() => With(ls =>
    {
        ls[0].Late = ls[1];
        ls[0].QueueEvent(Ping.A);
        Player.Step();
        // b joined during A's dispatch: not called for A, but for the C triggered from it, which came after A;
        // the C queued from it waits for the next frame.
        Assert.Equal("a any A", Listener.Log[0]);
        // The two C deliveries are sorted because their order between listeners is not asserted.
        Assert.Equal(new[] { "a any Cfrom A", "b any Cfrom A" }, Listener.Log.Skip(1).OrderBy(s => s));
        Listener.Log.Clear();
        Player.Step();
        Assert.Equal(new[] { "a any Cqueued in A", "b any Cqueued in A" }, Listener.Log.OrderBy(s => s));
        ls[0].TriggerEvent(Ping.B);
        // Triggering B starts both coroutines, but neither has passed its yield yet.
        Assert.DoesNotContain(Listener.Log, s => s.EndsWith("later"));
        Player.Step();
        Assert.Contains("a B later", Listener.Log);
        Assert.Contains("b B later", Listener.Log);
    });

    [Fact]
    public void A_static_callback_with_a_typed_argument_is_called_and_an_unbound_target_hears_its_source_no_more() => With(ls =>
    {
        var s = new GameObject("s", typeof(StaticListener)).GetComponent<StaticListener>();
        EventDispatcher.SubscribeListener(s, BindingLevel.DynamicInvoke);
        ls[0].SendCommand(Pong.A, 6);
        EventDispatcher.UnsubscribeListener(s);
        // The static callback got the same int as the instance one; sorting removes any order
        // between them.
        Assert.Equal(new[] { "a pong 6", "static pong 6" }, Listener.Log.OrderBy(l => l));

        var model = new Model();
        var bound = new Bound();
        PropertyDispatcher.BindProperties(bound, model, BindingLevel.DynamicInvoke);
        model.Change();
        // After unbinding, the second change reaches nobody, so Calls stays at 1.
        bound.UnbindProperties();
        model.Change();
        Assert.Equal(1, bound.Calls);
    });

    private sealed class Source : IConfigurationSourceProvider
    {
        /// <summary>
        /// The source has a comment line, a blank line, spaces around the string value that are
        /// trimmed, a three-part colour, a vector with spaces, an ease name in lower case, and an
        /// int key set to "many".
        /// </summary>
        public string ConfigSource => "# a comment\n\n t.string = Hello world \nt.bool=true\nt.int=42\nt.float=0.25\n"
            + "t.color=1,0.5,0,0.75\nt.opaque=0,0,1\nt.vector=1, -2, 3.5\nt.ease=easeoutquad\nt.bad=many\nt.base=9\n";
    }

    private class ConfigBase
    {
        /// <summary>
        /// The private base-class field is only set when Config is asked to include base types, as
        /// the 7 and then 9 below show.
        /// </summary>
        [Configurable("t.base")] private int _base = 7;

        public int Base => _base;
    }

    private sealed class Configured : ConfigBase
    {
        [Configurable("t.string")] public string Text;
        [Configurable("t.bool")] public bool Flag;
        [Configurable("t.int")] public int Count;
        [Configurable("t.float")] public float Length;
        [Configurable("t.color")] public Color Tint;
        [Configurable("t.opaque")] public Color Opaque;
        [Configurable("t.vector")] public Vector3 Position;
        [Configurable("t.ease")] public EasingCurve.EaseType Ease;
        [Configurable("t.missing")] public float Missing = 0.5f;
        [Configurable("t.bad")] public int Bad = 3;
    }

    [Fact]
    public void Configuration_converts_each_field_type_and_leaves_missing_or_bad_values_at_their_initial_value()
    {
        ConfigurationManager.Source = new Source();
        try
        {
            var c = new Configured();
            ConfigurationManager.Config(c, false);
            Assert.Equal(7, c.Base);
            ConfigurationManager.Config(c, true);
            Assert.Equal(9, c.Base);
            Assert.Equal(("Hello world", true, 42, 0.25f, EasingCurve.EaseType.EaseOutQuad), (c.Text, c.Flag, c.Count, c.Length, c.Ease));
            // The three-part colour gets an alpha of 1, while the four-part one keeps its 0.75.
            Assert.Equal((new Color(1, 0.5f, 0, 0.75f), new Color(0, 0, 1, 1), new Vector3(1, -2, 3.5f)), (c.Tint, c.Opaque, c.Position));
            // A missing key and an unparsable value both leave their fields at 0.5 and 3.
            Assert.Equal((0.5f, 3), (c.Missing, c.Bad));
        }
        finally
        {
            // The resource-backed source named "settings" is put back so that other tests read the
            // normal configuration.
            ConfigurationManager.Source = new ConfigurationManager.ResourceSource("settings");
        }
    }

    [Fact]
    public void A_tween_ends_at_its_delay_plus_duration_with_its_ease_and_StopAllCoroutines_cancels_it()
    {
        Player.Reset();
        Host host = new GameObject("Host", typeof(Host)).GetComponent<Host>();
        float start = Time.time, quadEnd = -1, allEnd = -1, ran = -1;
        var quad = new List<(float t, float v)>();
        // With EaseInQuad each sampled value is the square of the elapsed fraction, for example
        // 0.25 at 0.5 seconds, and the end callback records 1 second.
        FlexiTween.Tweenable eased = FlexiTween.TweenEase(v => quad.Add((Time.time - start, v))).SetDuration(1).SetEase(EasingCurve.EaseType.EaseInQuad)
            .AddEnd(_ => quadEnd = Time.time - start);
        FlexiTween.Tweenable late = FlexiTween.TweenEase(v => { }).SetDelay(0.5f).SetDuration(1);
        (eased * late).AddEnd(_ => allEnd = Time.time - start).StartWith(host);
        // A call counter of 1 runs the callback once, after the half-second delay.
        FlexiTween.Run(_ => ran = Time.time - start).SetCallCounter(1).SetDelay(0.5f).StartWith(host);
        Player.Run(60);
        Assert.InRange(quadEnd, 0.99f, 1f + Player.FrameTime);
        Assert.InRange(allEnd, 1.49f, 1.5f + Player.FrameTime);
        Assert.InRange(ran, 0.49f, 0.5f + Player.FrameTime);
        // Each sample is checked to three places against t² capped at 1, and the last sample must
        // be exactly 1.
        Assert.All(quad, s => Assert.Equal(Math.Min(1, s.t * s.t), s.v, 3));
        Assert.Equal(1, quad.Last().v);

        quad.Clear();
        quadEnd = -1;
        FlexiTween.TweenEase(v => quad.Add((0, v))).SetDuration(1).AddEnd(_ => quadEnd = 0).StartWith(host);
        Player.Run(10);
        // Stopping the host's coroutines after ten frames freezes the sample count and keeps the
        // end callback from running, so quadEnd stays -1.
        host.StopAllCoroutines();
        int calls = quad.Count;
        Player.Run(40);
        Assert.Equal(calls, quad.Count);
        Assert.Equal(-1, quadEnd);
    }
}
