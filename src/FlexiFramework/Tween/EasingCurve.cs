/*
 * Maps a time fraction to an eased progress fraction and uses it to interpolate between two
 * values. Evaluate clamps t to 0..1, then either computes an ease-in formula directly or builds an
 * ease-out or ease-in-out from an ease-in through Out and InOut, which call back into Evaluate.
 * Elastic and bounce go the other way: their ease-in is made from the ease-out. Each ease starts
 * at 0 and ends at 1, up to float rounding, though Back and Elastic pass outside 0..1 in between.
 */
using System;

namespace FlexiFramework.Tween
{
    /// <summary>
    /// Easing functions (Penner's equations): each maps the time fraction t (0 to 1) to the
    /// fraction of the way from the start value to the end value.
    /// </summary>
    public static class EasingCurve
    {
        /// <summary>
        /// Linear is the default value (0), so an ease field left unset runs linearly.
        /// </summary>
        public enum EaseType
        {
            Linear,
            EaseInQuad, EaseOutQuad, EaseInOutQuad,
            EaseInCubic, EaseOutCubic, EaseInOutCubic,
            EaseInQuart, EaseOutQuart, EaseInOutQuart,
            EaseInQuint, EaseOutQuint, EaseInOutQuint,
            EaseInSine, EaseOutSine, EaseInOutSine,
            EaseInExpo, EaseOutExpo, EaseInOutExpo,
            EaseInCirc, EaseOutCirc, EaseInOutCirc,
            EaseInBack, EaseOutBack, EaseInOutBack,
            EaseInElastic, EaseOutElastic, EaseInOutElastic,
            EaseInBounce, EaseOutBounce, EaseInOutBounce,
            /// <summary>Left to the caller's own curve; evaluates as Linear here.</summary>
            Custom
        }

        /// <summary>
        /// Example: from 10 to 20 with EaseInQuad at t = 0.5 gives 10 + 10 * 0.25 = 12.5. Because t
        /// is clamped, t = 2 gives 20.
        /// </summary>
        public static float GetValue(EaseType type, float from, float to, float t)
        {
            return from + (to - from) * Evaluate(type, t);
        }

        public static float Evaluate(EaseType type, float t)
        {
            // The clamp keeps formulas such as Circ's square root of 1 - t * t defined, since t =
            // 1.2 would take the root of a negative number. Out and InOut pass 1 - t and 2 - 2t
            // back in, so every case sees t in 0..1.
            t = t < 0 ? 0 : t > 1 ? 1 : t;
            switch (type)
            {
                case EaseType.EaseInQuad: return t * t;
                case EaseType.EaseOutQuad: return 1 - (1 - t) * (1 - t);
                case EaseType.EaseInOutQuad: return InOut(EaseType.EaseInQuad, t);
                case EaseType.EaseInCubic: return t * t * t;
                case EaseType.EaseOutCubic: return Out(EaseType.EaseInCubic, t);
                case EaseType.EaseInOutCubic: return InOut(EaseType.EaseInCubic, t);
                case EaseType.EaseInQuart: return t * t * t * t;
                case EaseType.EaseOutQuart: return Out(EaseType.EaseInQuart, t);
                case EaseType.EaseInOutQuart: return InOut(EaseType.EaseInQuart, t);
                case EaseType.EaseInQuint: return t * t * t * t * t;
                case EaseType.EaseOutQuint: return Out(EaseType.EaseInQuint, t);
                case EaseType.EaseInOutQuint: return InOut(EaseType.EaseInQuint, t);
                case EaseType.EaseInSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case EaseType.EaseOutSine: return Out(EaseType.EaseInSine, t);
                case EaseType.EaseInOutSine: return InOut(EaseType.EaseInSine, t);
                // Without the t == 0 case the start would be 2^-10, not exactly 0.
                case EaseType.EaseInExpo: return t == 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                case EaseType.EaseOutExpo: return Out(EaseType.EaseInExpo, t);
                case EaseType.EaseInOutExpo: return InOut(EaseType.EaseInExpo, t);
                case EaseType.EaseInCirc: return 1 - (float)Math.Sqrt(1 - t * t);
                case EaseType.EaseOutCirc: return Out(EaseType.EaseInCirc, t);
                case EaseType.EaseInOutCirc: return InOut(EaseType.EaseInCirc, t);
                // Back overshoots: at t = 0.5 this gives 0.25 * (1.35079 - 1.70158), about -0.088,
                // which dips below 0 before it rises to exactly 1 at t = 1.
                case EaseType.EaseInBack: return t * t * (2.70158f * t - 1.70158f);
                case EaseType.EaseOutBack: return Out(EaseType.EaseInBack, t);
                case EaseType.EaseInOutBack: return InOut(EaseType.EaseInBack, t);
                // Elastic and bounce are defined by their ease-out, and the ease-in is its mirror.
                case EaseType.EaseInElastic: return Out(EaseType.EaseOutElastic, t);
                case EaseType.EaseOutElastic:
                    // The ends are returned as they are because the decaying sine does not land
                    // exactly on 1 at t = 1. In between, the value swings around 1 with an
                    // amplitude that shrinks as 2^(-10t).
                    return t == 0 || t == 1 ? t : (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * 2 * Math.PI / 0.3) + 1);
                case EaseType.EaseInOutElastic: return InOut(EaseType.EaseInElastic, t);
                case EaseType.EaseInBounce: return Out(EaseType.EaseOutBounce, t);
                case EaseType.EaseOutBounce:
                    // 7.5625 is 2.75 squared, so the first arc reaches exactly 1 at t = 1/2.75.
                    // Each later arc is shifted to its midpoint by the t -= step, which runs
                    // before the square. Those arcs peak at .75, .9375 and .984375 and meet 1 at
                    // their boundaries; for example, t = 1 gives 7.5625 * (0.125/2.75)² + .984375
                    // = 1.
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + .75f;
                    if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + .9375f;
                    return 7.5625f * (t -= 2.625f / 2.75f) * t + .984375f;
                case EaseType.EaseInOutBounce: return InOut(EaseType.EaseInBounce, t);
                // Linear, Custom and any value outside the enum all return the clamped t.
                default: return t;
            }
        }

        /// <summary>
        /// The mirror of an ease-in: fast start, slow end.
        /// </summary>
        private static float Out(EaseType easeIn, float t)
        {
            // Example: EaseOutCubic at t = 0.5 is 1 - 0.5³ = 0.875.
            return 1 - Evaluate(easeIn, 1 - t);
        }

        /// <summary>
        /// The ease-in over the first half and its mirror over the second.
        /// </summary>
        private static float InOut(EaseType easeIn, float t)
        {
            // Example with EaseInOutQuad: t = 0.25 gives 0.5² / 2 = 0.125, and t = 0.75 gives 1 -
            // 0.125 = 0.875. Both halves give 0.5 at t = 0.5, so the curve is continuous there.
            return t < .5f ? Evaluate(easeIn, 2 * t) / 2 : 1 - Evaluate(easeIn, 2 - 2 * t) / 2;
        }
    }
}
