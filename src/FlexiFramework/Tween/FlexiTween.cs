/*
 * Builds tweens and repeating callbacks as objects that do no work until their coroutine runs. A
 * Tweenable holds a begin function that Play calls after the delay; it reads the target's current
 * state and returns an update action, which then gets an eased fraction each frame. The alignment
 * helpers feed that begin through MoveTo and Align. Tweens joined with * keep their parts and
 * advance all of them together each frame. Setters change the object and return it for chaining,
 * and a Runner waits its delay, then calls its action every few frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlexiFramework.Tween
{
    /// <summary>
    /// Tweens and runners built fluently and started as coroutines of a host behaviour, so the
    /// host's StopAllCoroutines cancels them. Time is the game time (Time.deltaTime).
    /// </summary>
    public static class FlexiTween
    {
        /// <summary>
        /// Where a RectTransform's edge goes: "LeftOnRight" puts its left edge on the parent's
        /// right edge.
        /// </summary>
        public enum HorizontalAlignment
        {
            LeftOnLeft,
            RightOnLeft,
            LeftOnRight,
            RightOnRight
        }

        public enum VerticalAlignment
        {
            TopOnTop,
            TopOnBottom,
            BottomOnTop,
            BottomOnBottom
        }

        /// <summary>
        /// Calls the action with the seconds since it began, every frame tick, until the call
        /// counter is reached (without one, until stopped).
        /// </summary>
        public static Runner Run(Action<float> action)
        {
            return new Runner(action);
        }

        /// <summary>
        /// Calls the update with the eased fraction, 0 to 1 (1 to 0 when inversed).
        /// </summary>
        public static Tweenable TweenEase(Action<float> update)
        {
            // The tween argument is ignored, so the same update serves every play.
            return new Tweenable(tween => update);
        }

        public static Tweenable TweenAlphaTo(this CanvasGroup group, float to)
        {
            return new Tweenable(tween =>
            {
                // The alpha is read at begin, after the delay, so the fade starts from whatever
                // alpha the group has then. From 0.2 to 1, value 0.5 gives 0.6.
                var from = group.alpha;
                return value => group.alpha = from + (to - from) * value;
            });
        }

        public static Tweenable TweenPositionAdd(this Transform transform, Vector3 offset)
        {
            return new Tweenable(tween =>
            {
                // Space and the start position are read at begin, so SetSpace takes effect if
                // called before the tween begins, and the offset is added to where the transform
                // is at that moment.
                if (tween.Space == Space.World)
                {
                    var world = transform.position;
                    return value => transform.position = world + offset * value;
                }

                var local = transform.localPosition;
                return value => transform.localPosition = local + offset * value;
            });
        }

        public static Tweenable TweenAlignmentTo(this RectTransform transform, HorizontalAlignment alignment)
        {
            return MoveTo(transform, () => Align(transform, alignment));
        }

        public static Tweenable TweenAlignmentTo(this RectTransform transform, VerticalAlignment alignment)
        {
            return MoveTo(transform, () => Align(transform, alignment));
        }

        /// <summary>
        /// Puts the transform at the first alignment, then tweens it to the second.
        /// </summary>
        public static Tweenable TweenAlignment(this RectTransform transform, HorizontalAlignment from, HorizontalAlignment to)
        {
            return MoveTo(transform, () =>
            {
                // Jumps to the start alignment at begin, so MoveTo's following read of
                // localPosition starts from there.
                transform.localPosition = Align(transform, from);
                return Align(transform, to);
            });
        }

        private static Tweenable MoveTo(Transform transform, Func<Vector3> target)
        {
            return new Tweenable(tween =>
            {
                // target runs before localPosition is read. TweenAlignment relies on this order to
                // make its jump the starting point.
                var to = target();
                var from = transform.localPosition;
                return value => transform.localPosition = from + (to - from) * value;
            });
        }

        /// <summary>
        /// The local position that puts the named edge on the parent's edge (in the parent's
        /// space, from the transform's pivot, size and scale).
        /// </summary>
        private static Vector3 Align(RectTransform transform, HorizontalAlignment alignment)
        {
            var dock = ParentRect(transform);
            var width = transform.rect.width * transform.localScale.x;
            var pivot = transform.pivot.x;
            var position = transform.localPosition;
            switch (alignment)
            {
                // Example: parent xMin -100, rect width 100 at scale 0.5 (width 50), pivot 0.5:
                // LeftOnLeft gives -75, and RightOnLeft gives -100 - 25 = -125, just outside the
                // parent. Only x changes; y and z stay as they are.
                case HorizontalAlignment.LeftOnLeft: position.x = dock.xMin + pivot * width; break;
                case HorizontalAlignment.RightOnLeft: position.x = dock.xMin - (1 - pivot) * width; break;
                case HorizontalAlignment.LeftOnRight: position.x = dock.xMax + pivot * width; break;
                case HorizontalAlignment.RightOnRight: position.x = dock.xMax - (1 - pivot) * width; break;
            }
            return position;
        }

        private static Vector3 Align(RectTransform transform, VerticalAlignment alignment)
        {
            var dock = ParentRect(transform);
            var height = transform.rect.height * transform.localScale.y;
            var pivot = transform.pivot.y;
            var position = transform.localPosition;
            switch (alignment)
            {
                // Example: parent yMax 100, height 40, pivot 0: TopOnTop gives 100 - 40 = 60.
                case VerticalAlignment.TopOnTop: position.y = dock.yMax - (1 - pivot) * height; break;
                case VerticalAlignment.TopOnBottom: position.y = dock.yMin - (1 - pivot) * height; break;
                case VerticalAlignment.BottomOnTop: position.y = dock.yMax + pivot * height; break;
                case VerticalAlignment.BottomOnBottom: position.y = dock.yMin + pivot * height; break;
            }
            return position;
        }

        private static Rect ParentRect(RectTransform transform)
        {
            var parent = transform.parent as RectTransform;
            // Without a RectTransform parent, the screen-sized rect is centred on the origin; a
            // 1920x1080 screen gives xMin -960 and yMin -540.
            return parent ? parent.rect : new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
        }

        /// <summary>
        /// One tween, or (made with *) several run side by side until the last ends. What it
        /// moves is read when it begins, after its delay.
        /// </summary>
        public sealed class Tweenable
        {
            private readonly Func<Tweenable, Action<float>> _begin;
            /// <summary>
            /// Non-null only for a combination made with *, and Play branches on it.
            /// </summary>
            private readonly List<Tweenable> _parts;
            private float _duration;
            private float _delay;
            private EasingCurve.EaseType _ease;
            private bool _inversed;
            private Action<Tweenable> _end;

            internal Tweenable(Func<Tweenable, Action<float>> begin)
            {
                _begin = begin;
                // A combination's constructor leaves Space at its default value.
                Space = Space.Self;
            }

            /// <summary>
            /// Play reads only a combination's own delay and end actions. Duration, ease, inversion
            /// and space come from each part. (a * b) * c nests a as a combination inside a
            /// two-part list.
            /// </summary>
            private Tweenable(Tweenable a, Tweenable b)
            {
                _parts = new List<Tweenable> { a, b };
            }

            internal Space Space { get; private set; }

            public static Tweenable operator *(Tweenable a, Tweenable b)
            {
                return new Tweenable(a, b);
            }

            public Tweenable SetDuration(float duration)
            {
                _duration = duration;
                return this;
            }

            public Tweenable SetEase(EasingCurve.EaseType ease)
            {
                _ease = ease;
                return this;
            }

            public Tweenable SetDelay(float delay)
            {
                _delay = delay;
                return this;
            }

            public Tweenable SetInversed(bool inversed)
            {
                _inversed = inversed;
                return this;
            }

            /// <summary>
            /// Self moves the local position, World the world position.
            /// </summary>
            public Tweenable SetSpace(Space space)
            {
                Space = space;
                return this;
            }

            public Tweenable AddEnd(Action<Tweenable> end)
            {
                _end += end;
                return this;
            }

            public Coroutine StartWith(MonoBehaviour host)
            {
                // If the host stops this coroutine, the tween ends where it is and its end actions
                // do not run.
                return host.StartCoroutine(Play());
            }

            internal IEnumerator Play()
            {
                // The delay adds up deltaTime: a delay of 0 waits no frame, and 0.1 at 0.05
                // seconds per frame waits two frames.
                for (var waited = 0f; waited < _delay; waited += Time.deltaTime)
                    yield return null;

                if (_parts != null)
                {
                    // ConvertAll only creates the iterators; no part starts until its first
                    // MoveNext.
                    var runs = _parts.ConvertAll(part => part.Play());
                    // FindAll calls MoveNext on every run each frame, so all parts advance in
                    // step; finished parts keep returning false. Once the last part finishes, the
                    // loop exits in that same frame and the end actions run without waiting
                    // another frame.
                    while (runs.FindAll(run => run.MoveNext()).Count > 0)
                        yield return null;
                }
                else
                {
                    // begin runs on each Play, so playing a Tweenable again re-reads its start
                    // state.
                    var update = _begin(this);
                    // Example: duration 1 at 0.4 seconds per frame updates at fractions 0, 0.4 and
                    // 0.8, then 1 after the loop. A duration of 0 skips the loop, so only the
                    // final update runs.
                    for (var time = 0f; time < _duration; time += Time.deltaTime)
                    {
                        update(Evaluate(time / _duration));
                        yield return null;
                    }
                    // The final call lands exactly on the end value, which is eased 0 when
                    // inversed.
                    update(Evaluate(1));
                }

                if (_end != null)
                    _end(this);
            }

            private float Evaluate(float t)
            {
                // Inversion runs the same curve backwards: inversed EaseInQuad at t = 0.25 gives
                // 0.75² = 0.5625.
                return EasingCurve.Evaluate(_ease, _inversed ? 1 - t : t);
            }
        }

        /// <summary>
        /// Calls its action repeatedly: first after the delay, then every frame tick.
        /// </summary>
        public sealed class Runner
        {
            private readonly Action<float> _action;
            private int _frameTick = 1;
            /// <summary>
            /// A negative count means no limit, so the runner goes on until its coroutine is
            /// stopped.
            /// </summary>
            private int _calls = -1;
            private float _delay;

            internal Runner(Action<float> action)
            {
                _action = action;
            }

            public Runner SetFrameTick(int frames)
            {
                _frameTick = frames;
                return this;
            }

            /// <summary>
            /// Stops after this many calls.
            /// </summary>
            public Runner SetCallCounter(int calls)
            {
                _calls = calls;
                return this;
            }

            public Runner SetDelay(float delay)
            {
                _delay = delay;
                return this;
            }

            public Coroutine StartWith(MonoBehaviour host)
            {
                return host.StartCoroutine(Play());
            }

            private IEnumerator Play()
            {
                for (var waited = 0f; waited < _delay; waited += Time.deltaTime)
                    yield return null;

                var start = Time.time;
                // SetCallCounter(0) makes no calls at all.
                for (var calls = 0; _calls < 0 || calls < _calls; calls++)
                {
                    // The first call comes right after the delay, and each later one after
                    // _frameTick frames. With a frame tick of 3 and 2 calls, it calls, waits 3
                    // frames, then calls again.
                    for (var frame = 0; calls > 0 && frame < _frameTick; frame++)
                        yield return null;
                    // The elapsed time counts from the first call, which therefore gets 0.
                    _action(Time.time - start);
                }
            }
        }
    }
}
