using System;

namespace CaldaTra.Engine.Properties.Animation
{
    /// <summary>
    /// The easing curves named by <c>[EasingFunctionTypes]</c>. Each maps a progress fraction p from
    /// 0 to 1 onto an eased fraction that starts at 0 and ends at 1.
    /// </summary>
    public static class EasingFunctions
    {
        private const float HalfPi = MathF.PI / 2f;

        /// <summary>
        /// Applies the curve of the given type to the progress p.
        /// </summary>
        public static float Interpolate(float p, EasingFunctionTypes function)
        {
            // p is not clamped. Outside 0 to 1, some curves leave the 0..1 range, and the circular
            // ones give NaN from the square root of a negative number.
            switch (function)
            {
                case EasingFunctionTypes.QuadraticEaseIn: return p * p;
                case EasingFunctionTypes.QuadraticEaseOut: return -(p * (p - 2f));
                // The two halves meet at p = 0.5: 2·0.25 = 0.5 and -0.5 + 2 - 1 = 0.5. The other
                // in-out curves join at 0.5 the same way.
                case EasingFunctionTypes.QuadraticEaseInOut: return p < 0.5f ? 2f * p * p : (-2f * p * p) + (4f * p) - 1f;
                case EasingFunctionTypes.CubicEaseIn: return p * p * p;
                case EasingFunctionTypes.CubicEaseOut: return Cube(p - 1f) + 1f;
                case EasingFunctionTypes.CubicEaseInOut: return p < 0.5f ? 4f * p * p * p : 0.5f * Cube((2f * p) - 2f) + 1f;
                case EasingFunctionTypes.QuarticEaseIn: return p * p * p * p;
                case EasingFunctionTypes.QuarticEaseOut: return 1f - Pow4(p - 1f);
                case EasingFunctionTypes.QuarticEaseInOut: return p < 0.5f ? 8f * p * p * p * p : 1f - 8f * Pow4(p - 1f);
                case EasingFunctionTypes.QuinticEaseIn: return p * p * p * p * p;
                case EasingFunctionTypes.QuinticEaseOut: return Pow4(p - 1f) * (p - 1f) + 1f;
                case EasingFunctionTypes.QuinticEaseInOut: return p < 0.5f ? 16f * p * p * p * p * p : 0.5f * Pow4((2f * p) - 2f) * ((2f * p) - 2f) + 1f;
                case EasingFunctionTypes.SineEaseIn: return MathF.Sin((p - 1f) * HalfPi) + 1f;
                case EasingFunctionTypes.SineEaseOut: return MathF.Sin(p * HalfPi);
                case EasingFunctionTypes.SineEaseInOut: return 0.5f * (1f - MathF.Cos(p * MathF.PI));
                case EasingFunctionTypes.CircularEaseIn: return 1f - MathF.Sqrt(1f - (p * p));
                case EasingFunctionTypes.CircularEaseOut: return MathF.Sqrt((2f - p) * p);
                case EasingFunctionTypes.CircularEaseInOut: return p < 0.5f ? 0.5f * (1f - MathF.Sqrt(1f - 4f * (p * p))) : 0.5f * (MathF.Sqrt(-((2f * p) - 3f) * ((2f * p) - 1f)) + 1f);
                // The exact-end checks are needed because the formulas miss the ends: 2^-10 ≈
                // 0.00098 at p = 0, and 1 - 2^-10 ≈ 0.99902 at p = 1.
                case EasingFunctionTypes.ExponentialEaseIn: return p == 0f ? p : MathF.Pow(2f, 10f * (p - 1f));
                case EasingFunctionTypes.ExponentialEaseOut: return p == 1f ? p : 1f - MathF.Pow(2f, -10f * p);
                case EasingFunctionTypes.ExponentialEaseInOut:
                    if (p == 0f || p == 1f)
                    {
                        return p;
                    }
                    return p < 0.5f ? 0.5f * MathF.Pow(2f, (20f * p) - 10f) : -0.5f * MathF.Pow(2f, (-20f * p) + 10f) + 1f;
                // Elastic curves swing below 0 and above 1 between the ends. At p = 1, sin(13π/2)
                // = 1 gives exactly 1.
                case EasingFunctionTypes.ElasticEaseIn: return MathF.Sin(13f * HalfPi * p) * MathF.Pow(2f, 10f * (p - 1f));
                case EasingFunctionTypes.ElasticEaseOut: return MathF.Sin(-13f * HalfPi * (p + 1f)) * MathF.Pow(2f, -10f * p) + 1f;
                case EasingFunctionTypes.ElasticEaseInOut:
                    return p < 0.5f
                        ? 0.5f * MathF.Sin(13f * HalfPi * (2f * p)) * MathF.Pow(2f, 10f * ((2f * p) - 1f))
                        : 0.5f * (MathF.Sin(-13f * HalfPi * ((2f * p - 1f) + 1f)) * MathF.Pow(2f, -10f * (2f * p - 1f)) + 2f);
                // Dips below 0 before rising: at p = 0.5 it gives 0.125 - 0.5·1 = -0.375. The out
                // and in-out forms overshoot 1 in the same way.
                case EasingFunctionTypes.BackEaseIn: return p * p * p - p * MathF.Sin(p * MathF.PI);
                case EasingFunctionTypes.BackEaseOut:
                    {
                        float f = 1f - p;
                        return 1f - (f * f * f - f * MathF.Sin(f * MathF.PI));
                    }
                case EasingFunctionTypes.BackEaseInOut:
                    if (p < 0.5f)
                    {
                        float f = 2f * p;
                        return 0.5f * (f * f * f - f * MathF.Sin(f * MathF.PI));
                    }
                    else
                    {
                        float f = 1f - (2f * p - 1f);
                        return 0.5f * (1f - (f * f * f - f * MathF.Sin(f * MathF.PI))) + 0.5f;
                    }
                case EasingFunctionTypes.BounceEaseIn: return BounceEaseIn(p);
                case EasingFunctionTypes.BounceEaseOut: return BounceEaseOut(p);
                // Each half runs a bounce curve at double speed over half the height, and both
                // give 0.5 at p = 0.5.
                case EasingFunctionTypes.BounceEaseInOut: return p < 0.5f ? 0.5f * BounceEaseIn(p * 2f) : 0.5f * BounceEaseOut(p * 2f - 1f) + 0.5f;
                // The linear type and any unnamed value pass p through unchanged.
                default: return p;
            }
        }

        /// <summary>
        /// Falls to the end value and bounces back up three times with shrinking height.
        /// </summary>
        public static float BounceEaseOut(float p)
        {
            // Four parabolas meet at 4/11, 8/11 and 9/10. The first reaches 1 at p = 4/11. Each
            // later one starts and ends at 1 and dips between; the second falls to 0.7 at p =
            // 6/11.
            if (p < 4f / 11f)
            {
                return (121f * p * p) / 16f;
            }
            else if (p < 8f / 11f)
            {
                return (363f / 40f * p * p) - (99f / 10f * p) + 17f / 5f;
            }
            else if (p < 9f / 10f)
            {
                return (4356f / 361f * p * p) - (35442f / 1805f * p) + 16061f / 1805f;
            }
            return (54f / 5f * p * p) - (513f / 25f * p) + 268f / 25f;
        }

        /// <summary>
        /// Mirrors BounceEaseOut in both time and value, so the bounces come at the start.
        /// </summary>
        private static float BounceEaseIn(float p)
        {
            return 1f - BounceEaseOut(1f - p);
        }

        private static float Cube(float f)
        {
            return f * f * f;
        }

        private static float Pow4(float f)
        {
            return f * f * f * f;
        }
    }
}
