// Stand-in for TouchScript (8.x): the gesture components the app uses (TapGesture, PressGesture, FlickGesture on the
// Gesture base), TouchPoint, and the stand-in's touch input (StubTouch; input verbs `tap`, `press`, `flick`, whose paths may be quoted). A touch on
// an object reaches the enabled gestures on it and on its parents, as TouchScript's hit test does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using TouchScript.Gestures;

namespace TouchScript
{
    /// <summary>One touch on the screen (pixels).</summary>
    public partial class TouchPoint
    {
        public TouchPoint(int id, Vector2 position)
        {
            Id = id;
            Position = position;
            PreviousPosition = position;
        }

        public int Id { get; }
        public Vector2 Position { get; internal set; }
        public Vector2 PreviousPosition { get; internal set; }
    }

    /// <summary>
    /// The stand-in's touch screen. Positions are normalised (0..1, origin bottom left). A tap or a flick starts with a
    /// press at its start point.
    /// </summary>
    public static class StubTouch
    {
        private static bool s_Registered;
        private static int s_NextId;

        internal static void RegisterVerbs()
        {
            if (s_Registered) return;
            s_Registered = true;
            UnityStub.InputDevice.Register("tap", arg =>
            {
                string[] a = Split(arg, 1, "tap <object path> [taps]");
                Tap(a[0], a.Length > 1 ? int.Parse(a[1], CultureInfo.InvariantCulture) : 1);
            }, "tap <object path> [taps]: tap (or double-tap with taps=2) the object on the touch screen");
            UnityStub.InputDevice.Register("press", arg =>
            {
                string[] a = Split(arg, 1, "press <object path> [x y]");
                Press(a[0], Point(a, 1));
            }, "press <object path> [x y]: touch the object at the normalised screen point (default 0.5 0.5)");
            UnityStub.InputDevice.Register("flick", arg =>
            {
                string[] a = Split(arg, 2, "flick <object path> <left|right|up|down> [x y]");
                Flick(a[0], a[1], Point(a, 2));
            }, "flick <object path> <left|right|up|down> [x y]: swipe quickly over the object, starting at x y");
        }

        /// <summary>Taps the object: press, then TapGesture.Tapped on each tap gesture whose tap count is reached.</summary>
        public static void Tap(string path, int taps = 1)
        {
            GameObject go = Find(path);
            var touch = new TouchPoint(++s_NextId, ToScreen(new Vector2(0.5f, 0.5f)));
            foreach (Gesture g in Gestures(go)) g.Touch(touch);
            foreach (Gesture g in Gestures(go))
                if (g is TapGesture tap)
                    for (int i = 0; i < taps / Math.Max(1, tap.NumberOfTapsRequired); i++) tap.RaiseTapped(touch);
        }

        /// <summary>Presses the object at a normalised screen point: PressGesture.Pressed.</summary>
        public static void Press(string path, Vector2 normalizedPoint)
        {
            GameObject go = Find(path);
            var touch = new TouchPoint(++s_NextId, ToScreen(normalizedPoint));
            foreach (Gesture g in Gestures(go)) g.Touch(touch);
        }

        /// <summary>Flicks over the object from a normalised point, a quarter screen in the direction (left/right/up/down).</summary>
        public static void Flick(string path, string direction, Vector2 normalizedStart)
        {
            GameObject go = Find(path);
            Vector2 v;
            switch ((direction ?? "").ToLowerInvariant())
            {
                case "left": v = new Vector2(-Screen.width / 4f, 0); break;
                case "right": v = new Vector2(Screen.width / 4f, 0); break;
                case "up": v = new Vector2(0, Screen.height / 4f); break;
                case "down": v = new Vector2(0, -Screen.height / 4f); break;
                default: throw new UnityStub.InputDevice.InputException("flick direction must be left, right, up or down");
            }
            var touch = new TouchPoint(++s_NextId, ToScreen(normalizedStart));
            foreach (Gesture g in Gestures(go)) g.Touch(touch);
            touch.PreviousPosition = touch.Position;
            touch.Position += v;
            foreach (Gesture g in Gestures(go))
                if (g is FlickGesture flick) flick.TryFlick(touch, v);
        }

        private static GameObject Find(string path)
        {
            return UnityStub.InputDevice.Resolve(path);
        }

        private static List<Gesture> Gestures(GameObject go)
        {
            var list = new List<Gesture>();
            foreach (Gesture g in go.GetComponentsInParent<Gesture>())
                if (g.isActiveAndEnabled) list.Add(g);
            return list;
        }

        private static Vector2 ToScreen(Vector2 n) => new Vector2(n.x * Screen.width, n.y * Screen.height);

        private static string[] Split(string arg, int min, string usage)
        {
            var (path, tail) = UnityStub.InputDevice.SplitPath((arg ?? "").Trim());
            string[] a = new[] { path }.Concat(tail.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            if (path.Length == 0 || a.Length < min) throw new UnityStub.InputDevice.InputException("usage: " + usage);
            return a;
        }

        private static Vector2 Point(string[] a, int i) =>
            a.Length > i + 1
                ? new Vector2(float.Parse(a[i], CultureInfo.InvariantCulture), float.Parse(a[i + 1], CultureInfo.InvariantCulture))
                : new Vector2(0.5f, 0.5f);
    }
}

namespace TouchScript.Gestures
{
    public abstract partial class Gesture : MonoBehaviour
    {
        /// <summary>Where the last touch on this gesture was (pixels).</summary>
        public Vector2 ScreenPosition { get; private set; }

        public Vector2 NormalizedScreenPosition =>
            new Vector2(ScreenPosition.x / Math.Max(1, Screen.width), ScreenPosition.y / Math.Max(1, Screen.height));

        internal virtual void Touch(TouchPoint touch)
        {
            ScreenPosition = touch.Position;
        }
    }

    public partial class TapGesture : Gesture
    {
        public int NumberOfTapsRequired { get; set; } = 1;

        public event EventHandler<EventArgs> Tapped;

        internal void RaiseTapped(TouchPoint touch)
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class PressGesture : Gesture
    {
        public event EventHandler<EventArgs> Pressed;

        internal override void Touch(TouchPoint touch)
        {
            base.Touch(touch);
            Pressed?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class FlickGesture : Gesture
    {
        public enum GestureDirection { Any, Horizontal, Vertical }

        public GestureDirection Direction { get; set; } = GestureDirection.Any;
        /// <summary>Seconds within which the movement must happen (the stand-in's flicks take one frame).</summary>
        public float FlickTime { get; set; } = 0.1f;
        /// <summary>Minimum flick length in centimetres.</summary>
        public float MinDistance { get; set; } = 1f;
        /// <summary>Movement in centimetres before the gesture starts.</summary>
        public float MovementThreshold { get; set; } = 0.5f;

        public Vector2 ScreenFlickVector { get; private set; }

        public event EventHandler<EventArgs> Flicked;

        internal void TryFlick(TouchPoint touch, Vector2 vector)
        {
            if (Direction == GestureDirection.Horizontal && Mathf.Abs(vector.y) > Mathf.Abs(vector.x)) return;
            if (Direction == GestureDirection.Vertical && Mathf.Abs(vector.x) > Mathf.Abs(vector.y)) return;
            float dpi = Screen.dpi > 0 ? Screen.dpi : 160f;
            if (vector.magnitude / dpi * 2.54f < MinDistance) return;
            ScreenFlickVector = vector;
            Flicked?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace TouchScript.Gestures.TransformGestures
{
    /// <summary>Moves/rotates/scales its object with two-finger touches; the app names only its namespace.</summary>
    public partial class TransformGesture : Gesture { }
}
