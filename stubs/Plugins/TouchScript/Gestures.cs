// Stand-in for TouchScript (8.x): the gesture components the app uses (TapGesture, PressGesture, FlickGesture,
// TransformGesture on the Gesture base, which sends its messages such as OnTap when UseSendMessage is set), TouchPoint,
// and the stand-in's touch input (StubTouch; input verbs `tap`, `press`, `flick` (paths may be quoted), and `tdrag`, `tpinch`, `twist` for
// two fingers). A touch on a reachable object reaches the enabled gestures on it and on its parents, as TouchScript's
// hit test does.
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
            UnityStub.InputDevice.Register("tdrag", arg =>
            {
                string[] a = Split(arg, 3, "tdrag <object path> <dx> <dy>");
                Vector2 d = ToScreen(Point(a, 1));
                TwoFingers(a[0], 1, 0, d);
            }, "tdrag <object path> <dx> <dy>: move the object with two fingers by dx dy (screen fractions)");
            UnityStub.InputDevice.Register("tpinch", arg =>
            {
                string[] a = Split(arg, 2, "tpinch <object path> <factor>");
                TwoFingers(a[0], float.Parse(a[1], CultureInfo.InvariantCulture), 0, Vector2.zero);
            }, "tpinch <object path> <factor>: spread (factor > 1) or pinch (factor < 1) two fingers on the object");
            UnityStub.InputDevice.Register("twist", arg =>
            {
                string[] a = Split(arg, 2, "twist <object path> <degrees>");
                TwoFingers(a[0], 1, float.Parse(a[1], CultureInfo.InvariantCulture), Vector2.zero);
            }, "twist <object path> <degrees>: turn two fingers on the object (counterclockwise for degrees > 0)");
        }

        /// <summary>
        /// Two fingers a tenth of the screen either side of its centre move apart by the factor, turn by the degrees
        /// and shift by the screen vector: the transform gestures on the object and its parents follow them.
        /// </summary>
        public static void TwoFingers(string path, float factor, float degrees, Vector2 shift)
        {
            GameObject go = Find(path);
            Vector2 c = ToScreen(new Vector2(0.5f, 0.5f)), r = new Vector2(Screen.width / 10f, 0);
            double rad = degrees * Mathf.Deg2Rad;
            Vector2 turned = new Vector2((float)Math.Cos(rad), (float)Math.Sin(rad)) * (r.x * factor);
            var first = new TouchPoint(++s_NextId, c - r);
            var second = new TouchPoint(++s_NextId, c + r);
            List<Gesture> gestures = Gestures(go);
            if (!gestures.Exists(g => g is TouchScript.Gestures.TransformGestures.TransformGesture))
                throw new UnityStub.InputDevice.InputException($"nothing to move on '{path}'");
            foreach (Gesture g in gestures) g.Touch(first);
            foreach (Gesture g in gestures)
                if (g is TouchScript.Gestures.TransformGestures.TransformGesture t)
                {
                    t.Move(first.Position, second.Position, c + shift - turned, c + shift + turned);
                    Transform m = t.transform;
                    Console.Out.WriteLine($"{m.name}: position {V(m.localPosition)}, rotation {V(m.localRotation.eulerAngles)}, scale {V(m.localScale)}");
                }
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
            return UnityStub.InputDevice.Reach(path);
        }

        private static List<Gesture> Gestures(GameObject go)
        {
            var list = new List<Gesture>();
            foreach (Gesture g in go.GetComponentsInParent<Gesture>())
                if (g.isActiveAndEnabled) list.Add(g);
            return list;
        }

        private static string V(Vector3 v) => FormattableString.Invariant($"({v.x:0.###} {v.y:0.###} {v.z:0.###})");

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

        [SerializeField] private bool useSendMessage;
        [SerializeField] private GameObject sendMessageTarget;

        /// <summary>Whether the gesture also sends its messages (OnTap, OnTransform…) to SendMessageTarget (default: its object).</summary>
        public bool UseSendMessage { get => useSendMessage; set => useSendMessage = value; }
        public GameObject SendMessageTarget { get => sendMessageTarget; set => sendMessageTarget = value; }

        internal virtual void Touch(TouchPoint touch)
        {
            ScreenPosition = touch.Position;
        }

        internal void Message(string name)
        {
            if (useSendMessage) (sendMessageTarget ? sendMessageTarget : gameObject).SendMessage(name, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    public partial class TapGesture : Gesture
    {
        public int NumberOfTapsRequired { get; set; } = 1;

        public event EventHandler<EventArgs> Tapped;

        internal void RaiseTapped(TouchPoint touch)
        {
            Tapped?.Invoke(this, EventArgs.Empty);
            Message("OnTap");
        }
    }

    public partial class PressGesture : Gesture
    {
        public event EventHandler<EventArgs> Pressed;

        internal override void Touch(TouchPoint touch)
        {
            base.Touch(touch);
            Pressed?.Invoke(this, EventArgs.Empty);
            Message("OnPress");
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
            Message("OnFlick");
        }
    }
}

namespace TouchScript.Gestures.TransformGestures
{
    /// <summary>
    /// Moves, turns and scales with two fingers: each move gives the deltas its Type allows (position projected on the
    /// plane through the object, or the near plane, facing the main camera, rotation about the camera's forward axis, scale as the ratio
    /// of the fingers' distances) between TransformStarted and TransformCompleted; ApplyTransform puts them on a transform.
    /// </summary>
    public partial class TransformGesture : Gesture, ITransformGesture
    {
        [Flags]
        public enum TransformType { Translation = 0x1, Rotation = 0x2, Scaling = 0x4 }

        public TransformType Type { get; set; } = TransformType.Translation | TransformType.Rotation | TransformType.Scaling;
        public Vector3 DeltaPosition { get; private set; }
        public float DeltaRotation { get; private set; }
        public float DeltaScale { get; private set; } = 1f;
        public Vector3 RotationAxis { get; private set; } = Vector3.forward;

        public event EventHandler<EventArgs> TransformStarted;
        public event EventHandler<EventArgs> Transformed;
        public event EventHandler<EventArgs> TransformCompleted;

        /// <summary>Two fingers move from (a0, b0) to (a1, b1), screen pixels.</summary>
        internal void Move(Vector2 a0, Vector2 b0, Vector2 a1, Vector2 b1)
        {
            TransformStarted?.Invoke(this, EventArgs.Empty);
            Message("OnTransformStart");
            Camera cam = Camera.main;
            Vector2 from = b0 - a0, to = b1 - a1;
            DeltaScale = (Type & TransformType.Scaling) != 0 && from.magnitude > 0 ? to.magnitude / from.magnitude : 1f;
            DeltaRotation = (Type & TransformType.Rotation) != 0
                ? (float)Math.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * Mathf.Rad2Deg : 0f;
            RotationAxis = cam ? cam.transform.forward : Vector3.forward;
            DeltaPosition = (Type & TransformType.Translation) != 0 ? World(cam, (a1 + b1) / 2) - World(cam, (a0 + b0) / 2) : Vector3.zero;
            Transformed?.Invoke(this, EventArgs.Empty);
            Message("OnTransform");
            DeltaPosition = Vector3.zero;
            DeltaRotation = 0f;
            DeltaScale = 1f;
            TransformCompleted?.Invoke(this, EventArgs.Empty);
            Message("OnTransformComplete");
        }

        private Vector3 World(Camera cam, Vector2 screen)
        {
            if (!cam) return new Vector3(screen.x, screen.y, 0);
            // Seen things lie beyond the near plane (the stand-in's targets sit at the camera).
            float depth = Mathf.Max(Vector3.Dot(transform.position - cam.transform.position, cam.transform.forward), cam.nearClipPlane);
            return cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, depth));
        }

        public void ApplyTransform(Transform target)
        {
            if (!Mathf.Approximately(DeltaScale, 1f)) target.localScale *= DeltaScale;
            if (!Mathf.Approximately(DeltaRotation, 0f)) target.rotation = Quaternion.AngleAxis(DeltaRotation, RotationAxis) * target.rotation;
            if (DeltaPosition != Vector3.zero) target.position += DeltaPosition;
        }
    }
}
