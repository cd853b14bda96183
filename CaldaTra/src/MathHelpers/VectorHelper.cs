using System;
using Microsoft.Xna.Framework;

namespace CaldaTra.MathHelpers
{
    public static class VectorHelper
    {

        /// <summary>
        /// Tests if a float is within the specifed range
        /// </summary>
        /// <param name="toCheck">float to test</param>
        /// <param name="range">range accepted</param>
        public static bool FloatInRange(float toCheck, float range)
        {
            if (range < 0)
            {
                throw new NotSupportedException("Range needs to be positive");
            }
            return FloatInRange(toCheck, -range, range);
        }

        /// <summary>
        /// Tests if a float is within the specifed range
        /// </summary>
        /// <param name="toCheck">float to test</param>
        /// <param name="min">minimum accepted</param>
        /// <param name="max">maximum accepted</param>
        public static bool FloatInRange(float toCheck, float min, float max)
        {
            // Both bounds are exclusive, so a value equal to min or max returns false.
            return ((toCheck > min) && (toCheck < max));
        }

        public static bool VectorEqualsInRange(Vector3 a, Vector3 b, float range)
        {
            Vector3 difference = a - b;

            // Taking the absolute value means a negative range is never thrown on here.
            float epsilon = Math.Abs(range);
            return (FloatInRange(difference.X, epsilon) && FloatInRange(difference.Y, epsilon) && FloatInRange(difference.Z, epsilon));
        }

        public static bool NormalsAreCollinear(Vector3 normA, Vector3 normB)
        {
            Vector3 crossProduct = Vector3.Cross(normA, normB);
            // The bounds are exclusive and float.Epsilon is the smallest positive float, so only a
            // cross product of exactly zero counts as collinear.
            return VectorEqualsInRange(crossProduct, Vector3.Zero, float.Epsilon);
        }

        /// <summary>
        /// Returns twice the signed area of the given triangle
        /// </summary>
        public static float Area(ref Vector2 a, ref Vector2 b, ref Vector2 c)
        {
            // The result is positive when a, b, c go counter-clockwise in a y-up frame and zero
            // when they are collinear; (0,0), (1,0), (0,1) gives 1.
            return a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y);
        }
    }
}
