// Part of the stand-in for tainicom.Aether.Physics2D: the contact tests behind World.Step.
// Not a type of the real library (internal).
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Collision;
using tainicom.Aether.Physics2D.Collision.Shapes;

namespace tainicom.Aether.Physics2D.Dynamics
{
    /// <summary>
    /// Box-box and edge-box tests. Boxes are the world boxes of the polygons (with their skin);
    /// an axis-aligned edge is a box of zero width or height. The normal axis is the one along
    /// which the pair was apart at the start of the sub-step; when they were apart on both, the
    /// one along which they were level (touching depth), else the one of least overlap. So a box
    /// resting on a floor gets an up/down normal, one pressed on a wall a sideways one, and one
    /// sliding over the seam of two floor boxes meets no wall. Normals point from fixture A to
    /// fixture B.
    /// </summary>
    internal static class Narrowphase
    {
        /// <summary>
        /// Overlap left after position correction, so resting pairs keep touching.
        /// </summary>
        internal const float Allowance = 0.0005f;

        /// <summary>
        /// Overlap at the start of a sub-step up to which a pair still counts as apart on that
        /// axis.
        /// </summary>
        internal const float HintTolerance = 0.002f;

        /// <summary>
        /// Gap up to which solid fixtures count as touching.
        /// </summary>
        internal const float TouchMargin = 0.005f;

        /// <summary>
        /// Tests fixture A (a polygon, or edge <paramref name="childIndex"/> of a loop) against
        /// polygon fixture B. Returns false when they are apart by more than the margin or touch
        /// only at a corner; otherwise the manifold holds the normal, the points and the overlap
        /// (negative for a small gap).
        /// </summary>
        internal static bool Evaluate(Fixture fixtureA, int childIndex, Fixture fixtureB, out Manifold manifold)
        {
            Body bodyA = fixtureA.Body;
            Body bodyB = fixtureB.Body;
            AABB boxB = fixtureB.ComputeAABB(bodyB.Position);
            AABB previousB = fixtureB.ComputeAABB(bodyB.PreviousPosition);

            if (fixtureA.Shape is ChainShape)
            {
                fixtureA.GetWorldEdge(childIndex, bodyA.Position, out Vector2 start, out Vector2 end);
                fixtureA.GetWorldEdge(childIndex, bodyA.PreviousPosition, out Vector2 previousStart, out Vector2 previousEnd);
                if (start.X == end.X || start.Y == end.Y)
                {
                    AABB edge = new AABB(Vector2.Min(start, end), Vector2.Max(start, end));
                    AABB previousEdge = new AABB(Vector2.Min(previousStart, previousEnd), Vector2.Max(previousStart, previousEnd));
                    return Boxes(edge, previousEdge, boxB, previousB, out manifold);
                }
                return SlantedEdge(start, end, previousStart, previousEnd, boxB, previousB, out manifold);
            }

            AABB boxA = fixtureA.ComputeAABB(bodyA.Position);
            AABB previousA = fixtureA.ComputeAABB(bodyA.PreviousPosition);
            return Boxes(boxA, previousA, boxB, previousB, out manifold);
        }

        /// <summary>
        /// Distance one interval must move to leave the other; negative when they are apart.
        /// </summary>
        private static float PushOut(float minA, float maxA, float minB, float maxB)
        {
            return Math.Min(maxA - minB, maxB - minA);
        }

        private static bool Boxes(AABB a, AABB previousA, AABB b, AABB previousB, out Manifold manifold)
        {
            manifold = new Manifold();

            float pushX = PushOut(a.LowerBound.X, a.UpperBound.X, b.LowerBound.X, b.UpperBound.X);
            float pushY = PushOut(a.LowerBound.Y, a.UpperBound.Y, b.LowerBound.Y, b.UpperBound.Y);
            if (pushX <= -TouchMargin || pushY <= -TouchMargin)
            {
                return false;
            }

            float previousPushX = PushOut(previousA.LowerBound.X, previousA.UpperBound.X, previousB.LowerBound.X, previousB.UpperBound.X);
            float previousPushY = PushOut(previousA.LowerBound.Y, previousA.UpperBound.Y, previousB.LowerBound.Y, previousB.UpperBound.Y);

            bool alongY;
            if (previousPushY <= HintTolerance && previousPushX > HintTolerance)
            {
                alongY = true;
            }
            else if (previousPushX <= HintTolerance && previousPushY > HintTolerance)
            {
                alongY = false;
            }
            else if (previousPushY > -HintTolerance && previousPushX <= -HintTolerance)
            {
                // Level with the other box's face and sliding into it sideways, as across the seam
                // of two floor boxes: the face carries on, so no wall is met there.
                alongY = true;
            }
            else if (previousPushX > -HintTolerance && previousPushY <= -HintTolerance)
            {
                alongY = false;
            }
            else
            {
                alongY = pushY <= pushX;
            }

            float penetration = alongY ? pushY : pushX;
            float tangentOverlap = alongY ? pushX : pushY;
            if (tangentOverlap <= 0f)
            {
                // Only corners meet, or the faces do not face each other.
                return false;
            }

            // Side from the centres at the start of the sub-step, so a pair that moved deep into
            // each other is still pushed back the way it came.
            Vector2 previousCenterA = (previousA.LowerBound + previousA.UpperBound) * 0.5f;
            Vector2 previousCenterB = (previousB.LowerBound + previousB.UpperBound) * 0.5f;
            Vector2 centerA = (a.LowerBound + a.UpperBound) * 0.5f;
            Vector2 centerB = (b.LowerBound + b.UpperBound) * 0.5f;
            float difference = alongY ? previousCenterB.Y - previousCenterA.Y : previousCenterB.X - previousCenterA.X;
            if (difference == 0f)
            {
                difference = alongY ? centerB.Y - centerA.Y : centerB.X - centerA.X;
            }
            float sign = difference < 0f ? -1f : 1f;

            float low;
            float high;
            float face;
            if (alongY)
            {
                manifold.Normal = new Vector2(0f, sign);
                low = Math.Max(a.LowerBound.X, b.LowerBound.X);
                high = Math.Min(a.UpperBound.X, b.UpperBound.X);
                face = sign > 0f ? (a.UpperBound.Y + b.LowerBound.Y) * 0.5f : (a.LowerBound.Y + b.UpperBound.Y) * 0.5f;
            }
            else
            {
                manifold.Normal = new Vector2(sign, 0f);
                low = Math.Max(a.LowerBound.Y, b.LowerBound.Y);
                high = Math.Min(a.UpperBound.Y, b.UpperBound.Y);
                face = sign > 0f ? (a.UpperBound.X + b.LowerBound.X) * 0.5f : (a.LowerBound.X + b.UpperBound.X) * 0.5f;
            }
            if (high < low)
            {
                float middle = (low + high) * 0.5f;
                low = middle;
                high = middle;
            }

            int feature = (alongY ? 0 : 4) + (sign > 0f ? 0 : 2);
            Manifold result = manifold;
            result.Penetration = penetration;
            result.Points[0] = alongY ? new Vector2(low, face) : new Vector2(face, low);
            result.Ids[0] = feature;
            result.PointCount = 1;
            if (high > low)
            {
                result.Points[1] = alongY ? new Vector2(high, face) : new Vector2(face, high);
                result.Ids[1] = feature + 1;
                result.PointCount = 2;
            }
            manifold = result;
            return true;
        }

        /// <summary>
        /// A sloped edge against a box: separating axes X, Y and the edge normal; one contact
        /// point, the point of the edge nearest the box centre.
        /// </summary>
        private static bool SlantedEdge(Vector2 start, Vector2 end, Vector2 previousStart, Vector2 previousEnd, AABB box, AABB previousBox, out Manifold manifold)
        {
            manifold = new Manifold();

            Vector2 direction = end - start;
            Vector2 normal = Vector2.Normalize(new Vector2(-direction.Y, direction.X));
            Vector2 center = (box.LowerBound + box.UpperBound) * 0.5f;
            Vector2 previousCenter = (previousBox.LowerBound + previousBox.UpperBound) * 0.5f;
            Vector2 half = (box.UpperBound - box.LowerBound) * 0.5f;
            float reach = half.X * Math.Abs(normal.X) + half.Y * Math.Abs(normal.Y);

            float distance = Vector2.Dot(center - start, normal);
            float previousDistance = Vector2.Dot(previousCenter - previousStart, normal);
            float side = previousDistance != 0f ? Math.Sign(previousDistance) : (distance < 0f ? -1f : 1f);
            float pushNormal = reach - side * distance;

            Vector2 edgeMin = Vector2.Min(start, end);
            Vector2 edgeMax = Vector2.Max(start, end);
            float pushX = PushOut(edgeMin.X, edgeMax.X, box.LowerBound.X, box.UpperBound.X);
            float pushY = PushOut(edgeMin.Y, edgeMax.Y, box.LowerBound.Y, box.UpperBound.Y);
            if (pushNormal <= -TouchMargin || pushX <= -TouchMargin || pushY <= -TouchMargin)
            {
                return false;
            }

            Vector2 edgeCenter = (start + end) * 0.5f;
            Manifold result = manifold;
            if (pushNormal <= pushX && pushNormal <= pushY)
            {
                result.Normal = normal * side;
                result.Penetration = pushNormal;
                result.Ids[0] = 8;
            }
            else if (pushY <= pushX)
            {
                result.Normal = new Vector2(0f, center.Y < edgeCenter.Y ? -1f : 1f);
                result.Penetration = pushY;
                result.Ids[0] = 9;
            }
            else
            {
                result.Normal = new Vector2(center.X < edgeCenter.X ? -1f : 1f, 0f);
                result.Penetration = pushX;
                result.Ids[0] = 10;
            }

            float along = Vector2.Dot(center - start, direction) / direction.LengthSquared();
            result.Points[0] = start + direction * Math.Clamp(along, 0f, 1f);
            result.PointCount = 1;
            manifold = result;
            return true;
        }
    }
}
