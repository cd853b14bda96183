/*
 * Enumerates easing curve kinds: linear, plus in, out and in-out forms of the quadratic, cubic,
 * quartic, quintic, sine, circular, exponential, elastic, back and bounce curves, followed by two
 * aliases.
 */
using Microsoft.VisualBasic;

namespace CaldaTra.Engine.Properties.Animation
{
    public enum EasingFunctionTypes
    {
        Linear,
        QuadraticEaseIn,
        QuadraticEaseOut,
        QuadraticEaseInOut,
        CubicEaseIn,
        CubicEaseOut,
        CubicEaseInOut,
        QuarticEaseIn,
        QuarticEaseOut,
        QuarticEaseInOut,
        QuinticEaseIn,
        QuinticEaseOut,
        QuinticEaseInOut,
        SineEaseIn,
        SineEaseOut,
        SineEaseInOut,
        CircularEaseIn,
        CircularEaseOut,
        CircularEaseInOut,
        ExponentialEaseIn,
        ExponentialEaseOut,
        ExponentialEaseInOut,
        ElasticEaseIn,
        ElasticEaseOut,
        ElasticEaseInOut,
        BackEaseIn,
        BackEaseOut,
        BackEaseInOut,
        BounceEaseIn,
        BounceEaseOut,
        BounceEaseInOut,

        // The other version's names.
        Cubic_Out = CubicEaseOut,
        /// <summary>
        /// An alias shares the underlying value of the member it names, so the two compare equal,
        /// and Enum.ToString on that value may return either name.
        /// </summary>
        SingleOsciallatingSine = SineEaseInOut,
    }
}
