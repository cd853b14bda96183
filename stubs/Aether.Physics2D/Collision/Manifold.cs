// Stand-in for tainicom.Aether.Physics2D.Collision.Manifold, PointState and the static
// Collision.GetPointStates, written from their one caller (WidgetDrawAetherPhysicsService.PreSolve).
// This manifold keeps world-space data: the normal points from fixture A to fixture B.
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Common;

namespace tainicom.Aether.Physics2D.Collision
{
    /// <summary>
    /// The touching points of one contact.
    /// </summary>
    public struct Manifold
    {
        /// <summary>
        /// Number of valid entries in the point arrays: 0, 1 or 2.
        /// </summary>
        public int PointCount;

        internal Vector2 Normal;
        internal FixedArray2<Vector2> Points;
        internal FixedArray2<int> Ids;
        internal float Penetration;
    }

    /// <summary>
    /// State of a manifold point between two steps.
    /// </summary>
    public enum PointState
    {
        Null,
        Add,
        Persist,
        Remove,
    }

    /// <summary>
    /// Manifold helpers.
    /// </summary>
    public static class Collision
    {
        /// <summary>
        /// Compares two manifolds of one contact: <paramref name="state1"/> tells for each old point
        /// whether it persists or was removed, <paramref name="state2"/> for each new point whether
        /// it persists or was added. Points are matched by their feature id.
        /// </summary>
        public static void GetPointStates(out FixedArray2<PointState> state1, out FixedArray2<PointState> state2, ref Manifold manifold1, ref Manifold manifold2)
        {
            state1 = new FixedArray2<PointState>();
            state2 = new FixedArray2<PointState>();

            for (int i = 0; i < manifold1.PointCount; i++)
            {
                state1[i] = PointState.Remove;
                for (int j = 0; j < manifold2.PointCount; j++)
                {
                    if (manifold1.Ids[i] == manifold2.Ids[j])
                    {
                        state1[i] = PointState.Persist;
                        break;
                    }
                }
            }

            for (int i = 0; i < manifold2.PointCount; i++)
            {
                state2[i] = PointState.Add;
                for (int j = 0; j < manifold1.PointCount; j++)
                {
                    if (manifold2.Ids[i] == manifold1.Ids[j])
                    {
                        state2[i] = PointState.Persist;
                        break;
                    }
                }
            }
        }
    }
}
