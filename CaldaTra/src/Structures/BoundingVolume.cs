using Microsoft.Xna.Framework;

namespace CaldaTra.Structures
{
    /// <summary>
    /// Axis-aligned box in 3D given by its lower and upper corners; the volume DynamicTree stores
    /// per node and IC_BoundingVolume exposes. A value type, so the tree's node slots hold their
    /// own copy and can be shifted in place.
    /// </summary>
    public struct BoundingVolume
    {
        public Vector3 LowerBounds;
        public Vector3 UpperBounds;

        public BoundingVolume(Vector3 lowerBounds, Vector3 upperBounds)
        {
            LowerBounds = lowerBounds;
            UpperBounds = upperBounds;
        }

        /// <summary>
        /// True when <paramref name="other"/> lies wholly inside this volume; shared faces count as
        /// inside.
        /// </summary>
        public bool Contains(BoundingVolume other)
        {
            return LowerBounds.X <= other.LowerBounds.X && LowerBounds.Y <= other.LowerBounds.Y && LowerBounds.Z <= other.LowerBounds.Z
                && other.UpperBounds.X <= UpperBounds.X && other.UpperBounds.Y <= UpperBounds.Y && other.UpperBounds.Z <= UpperBounds.Z;
        }

        /// <summary>
        /// Makes this volume the smallest one holding both <paramref name="first"/> and
        /// <paramref name="second"/>.
        /// </summary>
        public void Combine(BoundingVolume first, BoundingVolume second)
        {
            LowerBounds = Vector3.Min(first.LowerBounds, second.LowerBounds);
            UpperBounds = Vector3.Max(first.UpperBounds, second.UpperBounds);
        }

        /// <summary>
        /// Twice the sum of the side lengths: the tree's cost measure, growing with the size of the
        /// volume. A 2 by 3 by 0 volume gives 10.
        /// </summary>
        public float Perimeter()
        {
            Vector3 size = UpperBounds - LowerBounds;
            return 2f * (size.X + size.Y + size.Z);
        }
    }
}
