/*
 * Static extension helpers that build coroutine enumerators to animate UI elements: a
 * RectTransform's world position between edge-aligned spots, a Graphic's color, or a CanvasGroup's
 * alpha. Edge tweens compute both endpoints with EdgeToPosition and hand them to TweenPosition.
 * Color and alpha tweens pass a lerp callback to Tweener.Run, which drives it with an eased value
 * over duration after delay. Each overload without a delay forwards to its sibling with a delay of
 * 0. Each "To" variant takes the current value as its start, and reads it when the method is
 * called, not when the enumerator first advances.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.Tween.UI {
    [Obsolete]
    public static class UITweener {
        /// <param name="dock">Stack unit</param>
        /// <param name="from">Local</param>
        /// <param name="to">Local</param>
        [Obsolete]
        public static IEnumerator TweenEdge(this RectTransform rectTransform, RectTransform dock, EdgeAlignment from, EdgeAlignment to, float inset, float duration, EasingCurve.EaseType easeType, float delay) {
            // Both endpoints are computed now, from the transforms as they stand at call time, so
            // a later layout change does not move the path.
            return rectTransform.TweenPosition(
                rectTransform.EdgeToPosition(dock, from, inset),
                rectTransform.EdgeToPosition(dock, to, inset),
                duration, easeType, delay
                );
        }

        /// <param name="dock">Stack unit</param>
        /// <param name="from">Local</param>
        /// <param name="to">Local</param>
        [Obsolete]
        public static IEnumerator TweenEdge(this RectTransform rectTransform, RectTransform dock, EdgeAlignment from, EdgeAlignment to, float inset, float duration, EasingCurve.EaseType easeType) {
            return rectTransform.TweenEdge(dock, from, to, inset, duration, easeType, 0);
        }

        /// <param name="from">World</param>
        /// <param name="to">World</param>
        [Obsolete]
        public static IEnumerator TweenEdge(this RectTransform rectTransform, EdgeAlignment from, EdgeAlignment to, float inset, float duration, EasingCurve.EaseType easeType, float delay) {
            // Without a dock, EdgeToPosition measures against the target's parent RectTransform,
            // so the target must sit under a parent that has one.
            return rectTransform.TweenPosition(
                rectTransform.EdgeToPosition(from, inset),
                rectTransform.EdgeToPosition(to, inset),
                duration, easeType, delay);
        }
        /// <param name="from">World</param>
        /// <param name="to">World</param>
        [Obsolete]
        public static IEnumerator TweenEdge(this RectTransform rectTransform, EdgeAlignment from, EdgeAlignment to, float inset, float duration, EasingCurve.EaseType easeType) {
            return rectTransform.TweenEdge(from, to, inset, duration, easeType, 0);
        }

        [Obsolete]
        public static IEnumerator TweenEdgeTo(this RectTransform rectTransform, RectTransform dock, EdgeAlignment to, float inset, float duration, EasingCurve.EaseType easeType, float delay) {
            // Starts from the current world position instead of a computed edge, so a call made
            // partway through another move continues from wherever the element is.
            return rectTransform.TweenPosition(
                rectTransform.position,
                rectTransform.EdgeToPosition(dock, to, inset),
                duration, easeType, delay
                );
        }

        [Obsolete]
        public static IEnumerator TweenEdgeTo(this RectTransform rectTransform, RectTransform dock, EdgeAlignment to, float inset, float duration, EasingCurve.EaseType easeType) {
            return rectTransform.TweenEdgeTo(dock, to, inset, duration, easeType, 0);
        }

        [Obsolete]
        public static IEnumerator TweenEdgeTo(this RectTransform rectTransform, EdgeAlignment to, float inset, float duration, EasingCurve.EaseType easeType, float delay) {
            return rectTransform.TweenPosition(
                rectTransform.position,
                rectTransform.EdgeToPosition(to, inset),
                duration, easeType, delay);
        }

        [Obsolete]
        public static IEnumerator TweenEdgeTo(this RectTransform rectTransform, EdgeAlignment to, float inset, float duration, EasingCurve.EaseType easeType) {
            return rectTransform.TweenEdgeTo(to, inset, duration, easeType, 0);
        }

        [Obsolete]
        public static IEnumerator TweenColor(this Graphic graphic, Color from, Color to, float duration, EasingCurve.EaseType easeType, float delay) {
            // Because this method contains yield, it is an iterator. Nothing, including the
            // Tweener.Run call, happens until the first MoveNext. The returned enumerator then
            // yields Run's enumerator as its single element for the caller to step through.
            yield return Tweener.Run(value => {
                // LerpUnclamped lets eased values outside 0 to 1 extrapolate past from and to. For
                // example, a value of 1.2 from black to white gives 1.2 in each of r, g and b,
                // while alpha stays 1.
                graphic.color = Color.LerpUnclamped(from, to, value);
            }, duration, easeType, delay);
        }

        [Obsolete]
        public static IEnumerator TweenColor(this Graphic graphic, Color from, Color to, float duration, EasingCurve.EaseType easeType) {
            return graphic.TweenColor(from, to, duration, easeType, 0);
        }

        [Obsolete]
        public static IEnumerator TweenColorTo(this Graphic graphic, Color to, float duration, EasingCurve.EaseType easeType, float delay) {
            // graphic.color is read here at call time, so a color set between this call and the
            // first step is replaced by this start value.
            return graphic.TweenColor(graphic.color, to, duration, easeType, delay);
        }

        [Obsolete]
        public static IEnumerator TweenColorTo(this Graphic graphic, Color to, float duration, EasingCurve.EaseType easeType) {
            return graphic.TweenColorTo(to, duration, easeType, 0);
        }

        [Obsolete]
        public static IEnumerator TweenAlpha(this CanvasGroup group, float from, float to, float duration, EasingCurve.EaseType easeType, float delay) {
            // Unlike TweenColor, this returns Run's enumerator directly, so Tweener.Run is called
            // as soon as TweenAlpha is. The start alpha in TweenAlphaTo is likewise captured at
            // call time.
            return Tweener.Run(
                value => { group.alpha = Mathf.LerpUnclamped(from, to, value); },
                duration, easeType, delay);
        }

        [Obsolete]
        public static IEnumerator TweenAlpha(this CanvasGroup group, float from, float to, float duration, EasingCurve.EaseType easeType) {
            return group.TweenAlpha(from, to, duration, easeType, 0);
        }

        [Obsolete]
        public static IEnumerator TweenAlphaTo(this CanvasGroup group, float to, float duration, EasingCurve.EaseType easeType, float delay) {
            return group.TweenAlpha(
                group.alpha,
                to,
                duration, easeType, delay);
        }

        [Obsolete]
        public static IEnumerator TweenAlphaTo(this CanvasGroup group, float to, float duration, EasingCurve.EaseType easeType) {
            return group.TweenAlphaTo(to, duration, easeType, 0);
        }

        [Obsolete]
        internal static Vector3 EdgeToPosition(
            this RectTransform target,
            EdgeAlignment edgeAlignment,
            float inset) {
            // target.transform.parent must exist and carry a RectTransform for the overload below
            // to measure against.
            return target.EdgeToPosition(
                target.transform.parent.GetComponent<RectTransform>(),
                edgeAlignment, inset);
        }

        [Obsolete]
        internal static Vector3 EdgeToPosition(
            this RectTransform target,
            RectTransform dock,
            EdgeAlignment edgeAlignment,
            float inset = 0) {
            // Builds the dock's world-space bounds one axis at a time. The x values come from the
            // left and right edges transformed at local y 0, and the y values from the bottom and
            // top edges transformed at local x 0.
            Rect dockRect = Rect.MinMaxRect(
                dock.transform.TransformPoint(dock.rect.xMin, 0, 0).x,
                dock.transform.TransformPoint(0, dock.rect.yMin, 0).y,
                dock.transform.TransformPoint(dock.rect.xMax, 0, 0).x,
                dock.transform.TransformPoint(0, dock.rect.yMax, 0).y);
            // World-space half size of the target. The edge cases shift transform.position, which
            // is the pivot, by this amount, so an edge lines up exactly when the pivot is at the
            // center.
            Vector3 half = target.transform.TransformVector(target.rect.width / 2, target.rect.height / 2, 0);
            Vector3 position = target.transform.position;
            // Example: dock yMin 0 and yMax 100, target half.y 20, inset 5. TopOnTop gives a
            // center of 100 - 20 + 5 = 85, so the top is at 105. BottomOnBottom gives 0 + 20 + 5 =
            // 25, so the bottom is at 5. In every case that uses dockRect, a positive inset adds
            // along +x or +y.
            switch (edgeAlignment) {
                // To self
                case EdgeAlignment.CenterOnCenter:
                    break;
                case EdgeAlignment.CenterOnTop:
                    position.y = dockRect.yMax + inset;
                    break;
                case EdgeAlignment.CenterOnBottom:
                    position.y = dockRect.yMin + inset;
                    break;
                case EdgeAlignment.CenterOnLeft:
                    position.x = dockRect.xMin + inset;
                    break;
                case EdgeAlignment.CenterOnRight:
                    position.x = dockRect.xMax + inset;
                    break;
                // To edge
                case EdgeAlignment.TopOnCenter:
                    // The OnCenter cases move relative to the target's own current position, not
                    // the dock's. Here the top lands where the center was, and a positive inset
                    // moves the target further down.
                    position.y -= half.y + inset;
                    break;
                case EdgeAlignment.TopOnTop:
                    position.y = dockRect.yMax - half.y + inset;
                    break;
                case EdgeAlignment.TopOnBottom:
                    position.y = dockRect.yMin - half.y + inset;
                    break;
                case EdgeAlignment.BottomOnCenter:
                    // Mirror of TopOnCenter: the bottom lands on the old center, and the inset
                    // raises the target further.
                    position.y += half.y + inset;
                    break;
                case EdgeAlignment.BottomOnTop:
                    position.y = dockRect.yMax + half.y + inset;
                    break;
                case EdgeAlignment.BottomOnBottom:
                    position.y = dockRect.yMin + half.y + inset;
                    break;
                case EdgeAlignment.LeftOnCenter:
                    // The left edge lands on the old center x, and the inset pushes the target
                    // further right.
                    position.x += half.x + inset;
                    break;
                case EdgeAlignment.LeftOnLeft:
                    position.x = dockRect.xMin + half.x + inset;
                    break;
                case EdgeAlignment.LeftOnRight:
                    // Puts the target outside the dock's right side. For example, xMax 200, half.x
                    // 30 and inset 0 give a center of 230.
                    position.x = dockRect.xMax + half.x + inset;
                    break;
                case EdgeAlignment.RightOnCenter:
                    // The right edge lands on the old center x, and a positive inset pushes the
                    // target further left.
                    position.x -= half.x + inset;
                    break;
                case EdgeAlignment.RightOnLeft:
                    position.x = dockRect.xMin - half.x + inset;
                    break;
                case EdgeAlignment.RightOnRight:
                    position.x = dockRect.xMax - half.x + inset;
                    break;
                default:
                    // Reached for any value that is not one of the listed EdgeAlignment members.
                    throw new ArgumentOutOfRangeException();
            }
            return position;
        }
    }
}
