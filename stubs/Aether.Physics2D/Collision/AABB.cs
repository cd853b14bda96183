// Stand-in for tainicom.Aether.Physics2D.Collision.AABB, written from its one caller
// (AetherPhysicsService.QueryAABB): a world box given by its lower and upper corners.
using Microsoft.Xna.Framework;

namespace tainicom.Aether.Physics2D.Collision
{
    /// <summary>
    /// An axis-aligned box in world coordinates.
    /// </summary>
    public struct AABB
    {
        internal Vector2 LowerBound;
        internal Vector2 UpperBound;

        public AABB(ref Vector2 min, ref Vector2 max)
        {
            LowerBound = Vector2.Min(min, max);
            UpperBound = Vector2.Max(min, max);
        }

        internal AABB(Vector2 min, Vector2 max)
        {
            LowerBound = min;
            UpperBound = max;
        }

        internal bool Overlaps(AABB other, float margin)
        {
            return LowerBound.X - margin <= other.UpperBound.X && other.LowerBound.X - margin <= UpperBound.X
                && LowerBound.Y - margin <= other.UpperBound.Y && other.LowerBound.Y - margin <= UpperBound.Y;
        }
    }
}
