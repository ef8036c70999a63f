// Stand-in for the Unity engine: fingers on the touch screen (input verbs `touch`, `drag`, `pinch`). Each step of a
// gesture is one frame of Input: the touches (Began, Moved, Ended) and the mouse that Unity simulates from the first
// finger. A point is "x y" (0..1, origin bottom left) or an object path: where the main camera's picture, filling the
// screen, shows the object.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace UnityStub
{
    internal static class Fingers
    {
        private const int Steps = 10;

        internal static void RegisterVerbs()
        {
            InputDevice.Register("touch", args => Touch(Point(args, 0, "touch <x y | object path>").At),
                "touch <x y | path>       press and release a finger at the screen point (0..1) or on the object");
            InputDevice.Register("drag", args =>
            {
                var (at, rest) = Point(args, 2, "drag <x y | object path> <dx dy>");
                Drag(at, new Vector2(Number(rest[0]) * Screen.width, Number(rest[1]) * Screen.height));
            }, "drag <x y | path> <dx dy> drag a finger from the point by dx dy (fractions of the screen)");
            InputDevice.Register("pinch", args =>
            {
                var (at, rest) = Point(args, 1, "pinch <x y | object path> <factor>");
                Pinch(at, Number(rest[0]));
            }, "pinch <x y | path> <factor> two fingers about the point, spread (factor > 1) or pinched (< 1)");
        }

        /// <summary>A finger down at the point for one frame, then lifted.</summary>
        public static void Touch(Vector2 at)
        {
            Frame(TouchPhase.Began, at);
            Frame(TouchPhase.Ended, at);
        }

        /// <summary>A finger down at the point, moved by the offset over ten frames, then lifted.</summary>
        public static void Drag(Vector2 from, Vector2 by)
        {
            Frame(TouchPhase.Began, from);
            for (int i = 1; i <= Steps; i++) Frame(TouchPhase.Moved, from + by * i / Steps);
            Frame(TouchPhase.Ended, from + by);
        }

        /// <summary>Two fingers a fifth of the screen width apart about the point, their distance scaled by the factor over ten frames.</summary>
        public static void Pinch(Vector2 at, float factor)
        {
            var half = new Vector2(Screen.width / 10f, 0);
            Frame(TouchPhase.Began, at - half, at + half);
            Vector2 spread = half;
            for (int i = 1; i <= Steps; i++)
            {
                spread = half * (1 + (factor - 1) * i / Steps);
                Frame(TouchPhase.Moved, at - spread, at + spread);
            }
            Frame(TouchPhase.Ended, at - spread, at + spread);
        }

        /// <summary>One frame with the fingers (ids 0, 1, …) in the phase; the mouse follows the first finger.</summary>
        private static void Frame(TouchPhase phase, params Vector2[] fingers)
        {
            for (int i = 0; i < fingers.Length; i++) InputDevice.Touch(i, fingers[i], phase);
            InputDevice.Mouse(fingers[0], phase != TouchPhase.Ended);
            Player.Step();
        }

        /// <summary>The screen point (pixels) of "x y" or of an object path (quoted if it has spaces), and the words after it.</summary>
        private static (Vector2 At, string[] Words) Point(string args, int more, string usage)
        {
            string[] w = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length >= 2 + more && float.TryParse(w[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                return (new Vector2(x * Screen.width, y * Screen.height), w.Skip(2).ToArray());
            var (path, tail) = InputDevice.SplitPath(args.Trim());
            w = tail.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (path.Length == 0 || w.Length < more) throw new InputDevice.InputException("usage: " + usage);
            Transform t = InputDevice.Resolve(path).transform;
            Camera cam = Camera.main;
            if (cam == null) throw new InputDevice.InputException("no main camera");
            Vector3 v = cam.WorldToViewportPoint(t.position);
            if (v.z <= 0 || v.x < 0 || v.y < 0 || v.x > 1 || v.y > 1) throw new InputDevice.InputException($"'{path}' is not on the screen");
            return (new Vector2(v.x * Screen.width, v.y * Screen.height), w);
        }

        private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
