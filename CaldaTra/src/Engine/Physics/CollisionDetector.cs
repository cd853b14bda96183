using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.Engine.Physics
{
    /// <summary>
    /// Narrow-phase contact generation for pairs that share a bounding box overlap. The axis and
    /// vertex arrays below are allocated once and overwritten on every call, so one instance must
    /// not run two checks at the same time.
    /// </summary>
    public class CollisionDetector
    {
        private CLineCollider tempCollider;
        private CollidingPrimitive tempPrim;

        /// <summary>
        /// For SAT collision detection, line vs rectangle and rectangle vs rectangle
        /// </summary>
        private SATAxisDefinition[] directionalAxes3; // vertsA2 vs vertsB4 
        /// <summary>
        /// Reused by every rectangle-vs-rectangle call; slots 0-1 hold A's right and up axes, slots
        /// 2-3 hold B's.
        /// </summary>
        private SATAxisDefinition[] directionalAxes4; // vertsA4 vs vertsB4 

        /// <summary>
        /// For SAT collision detection, rectangle vs rectangle, line vs rectangle, line vs line
        /// </summary>
        private Vector3[] axes4;
        private Vector3[] axes2;
        private Vector3[] axes3;
        /// <summary>
        /// Two-point buffers for line endpoints and four-point buffers for rectangle corners. Their
        /// contents are only meaningful during the call that filled them.
        /// </summary>
        private Vector3[] vertsA2;
        private Vector3[] vertsA4;
        private Vector3[] vertsB2;
        private Vector3[] vertsB4;

        private SATCollisionDetector satCollisionDetector;
                
        /// <summary>
        /// Set only by line-vs-rectangle hits. It keeps the last such hit until the next one, so
        /// read it together with HasDebugInfo.
        /// </summary>
        public DebugSATCollisionResolution DebugSATCollisionInfo { get; private set; }
        /// <summary>
        /// Reset to false at the start of each AllCollisionTypes call, so it describes only the
        /// most recent pair checked.
        /// </summary>
        public bool HasDebugInfo { get; private set; }

        /// <summary>
        /// Projection of both shapes on one axis, with the min/max interval of each side and the
        /// sign that the resolved direction must take.
        /// </summary>
        public struct DirectionalOverlap
        {
            public Vector3 Direction;
            public float Overlap;
            public bool DirectionRequired;
            public int SignedDirection;

            public float MinA;
            public float MaxA;
            public float MinB;
            public float MaxB;
            public DirectionalOverlap(Vector3 direction, float overlap, bool directionRequired, int signedDirection, float minA, float maxA, float minB, float maxB)
            {
                Direction = direction;
                Overlap = overlap;
                DirectionRequired = directionRequired;
                SignedDirection = signedDirection;
                MinA = minA;
                MaxA = maxA;
                MinB = minB;
                MaxB = maxB;
            }
        }

        /// <summary>
        /// Filled by nothing shown here; the SAT helpers return their results directly.
        /// </summary>
        private List<DirectionalOverlap> directionalOverlaps;
        private ILogSystem log;

        public CollisionDetector(ISystemProvider systemProvider)
        {
            axes2 = new Vector3[2];
            axes3 = new Vector3[3];
            axes4 = new Vector3[4];
            directionalAxes3 = new SATAxisDefinition[3];
            directionalAxes4 = new SATAxisDefinition[4];
            vertsA2 = new Vector3[2];
            vertsA4 = new Vector3[4];
            vertsB2 = new Vector3[2];
            vertsB4 = new Vector3[4];

            directionalOverlaps = new List<DirectionalOverlap>();
            satCollisionDetector = new SATCollisionDetector();
            log = systemProvider.GetSystem<ILogSystem>();
        }

        /// <summary>
        /// Checks collision types, adds result if collision occurred
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="toAdd"></param>
        public void AllCollisionTypes(CollidingPrimitive a, CollidingPrimitive b, ref List<CollisionContact> toAdd)
        {
            var aType = a.Collider.ColliderType;
            var bType = b.Collider.ColliderType;

            // Cleared before any early return, so a pair that misses never reports the debug data
            // of an earlier pair.
            HasDebugInfo = false;

            // Cheap bounding-box rejection. Pairs that miss here produce no contact of any type.
            if (a.BoundingBox.IntersectsWith(b.BoundingBox))
            {
                if (aType == ColliderType.Rectangle && bType == ColliderType.Rectangle)
                {
                    this.RectangleAndRectangle(a, b, ref toAdd);
                    return;
                }
                else if (aType == ColliderType.Line || bType == ColliderType.Line)
                {
                    bool aIsLine = aType == ColliderType.Line;
                    bool bIsLine = bType == ColliderType.Line;
                    if (aIsLine && bIsLine)
                    {
                        LineAndLine(a, b, ref toAdd);
                        return;
                    }

                    if (aIsLine)
                    {
                        LineAndRectangle(a, b, ref toAdd);
                        return;
                    }
                    else if (bIsLine)
                    {
                        // The rectangle test always treats its first argument as the line. When b
                        // is the line, the arguments are swapped, and the contact just added is
                        // then flipped so that PrimA refers to a again.
                        if (LineAndRectangle(b, a, ref toAdd))
                        {
                            // Only reached when a contact was added, so the last list entry is the
                            // one produced by this call.
                            toAdd[toAdd.Count - 1].FlipCollision();
                        }
                        return;
                    }
                    else
                    {
                        throw new NotSupportedException("WAHT");
                    }
                }
                else if (aType == ColliderType.Sphere && bType == ColliderType.Sphere)
                {
                    SphereAndSphere(a, b, ref toAdd);
                    return;
                }
            }

            // Composite colliders are rejected whether or not the boxes overlapped. Combinations
            // not handled above, such as a sphere with a rectangle, add nothing.
            if (aType == ColliderType.Composite || bType == ColliderType.Composite)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Finds the AABB penetration along the axis with the smaller overlap and adds it
        /// as a contact at the position of the first item
        /// </summary>
        /// <param name="primA"></param>
        /// <param name="primB"></param>
        /// <param name="toAdd"></param>
        public void AABBAndAABB(CollidingPrimitive primA, CollidingPrimitive primB, ref List<CollisionContact> toAdd)
        {
            var colA = primA.Collider as ColliderDataRectangle;
            var colB = primB.Collider as ColliderDataRectangle;

            var test = 0f;
            var test2 = 0f;
            var aRight = colA.Right;
            var aLeft = colA.Left;
            var aTop = colA.Top;
            var aBottom = colA.Bottom;
            var bRight = colB.Right;
            var bLeft = colB.Left;
            var bTop = colB.Top;
            var bBottom = colB.Bottom;
            var threshold = 0.001;
            // Uses strict comparisons, so rectangles whose edges only touch count as not
            // intersecting and add no contact.
            bool intersectX = aRight > bLeft && aLeft < bRight;
            bool intersectY = aBottom > bTop && aTop < bBottom;
            if (!(intersectX && intersectY))
                return;

            // Uses centre positions to decide which side A lies on, so the overlap is measured
            // from A's leading edge. For example, if aRight is 5 and bLeft is 3, the X overlap is
            // 2.
            var aIsInnerToTheLeft = primA.Position.X < primB.Position.X;
            var aIsInnerToTheTop = primA.Position.Y < primB.Position.Y;

            var aFartherMaxX = aIsInnerToTheLeft ? aRight - bLeft : bRight - aLeft;
            var aFartherMaxY = aIsInnerToTheTop ? aBottom - bTop : bBottom - aTop;

            var diff = aFartherMaxX - aFartherMaxY;
            var absDiff = Math.Abs(aFartherMaxX);
            var absDiffY = Math.Abs(aFartherMaxY);

            Vector3 dir = Vector3.Zero;
            float pen = 0f;
            // The contact is resolved along the axis with the smaller overlap. If both overlaps
            // are equal, dir stays zero and the contact has no normal.
            if (absDiff < absDiffY)
            {
                dir = Vector3.Right;
                pen = aFartherMaxX;
                if (aFartherMaxX < 0) dir *= -1;
            }
            else if (absDiffY < absDiff)
            {
                dir = Vector3.Up;
                pen = aFartherMaxY;
                if (aFartherMaxY < 0) dir *= -1;
            }

            CollisionContact m = new CollisionContact();
            m.ContactNormal = dir;
            // The contact point is A's position, not a point on the boundary between the shapes.
            m.ContactPoint = primA.Position;
            m.Penetration = Math.Abs(pen);
            m.PrimA = primA;
            m.PrimB = primB;
            m.Friction = 0;
            m.Restitution = 0;
            toAdd.Add(m);
        }

        public void SphereAndSphere(CollidingPrimitive primA, CollidingPrimitive primB, ref List<CollisionContact> toAdd)
        {
            var colA = primA.Collider as ColliderDataSphere;
            var colB = primB.Collider as ColliderDataSphere;
            var posA = primA.Position;
            var posB = primB.Position;

            var dirVec = posA - posB;
            var totalRad = (float)(colA.Radius + colB.Radius);
            var distance = dirVec.Length();

            // Coincident centres are skipped because they give no usable normal and would divide
            // by zero. Spheres that only touch are skipped as well.
            if (distance <= 0f || distance >= totalRad)
                return;

            // The normal points from B toward A. For example, centres at (3,0) and (0,0) with
            // radii 2 and 2 give normal (1,0) and penetration 4 - 3 = 1.
            var normDirVec = dirVec * (1f / distance);

            CollisionContact m = new CollisionContact();
            m.ContactNormal = normDirVec;
            // dirVec points from B to A, so stepping back half of it from A gives the midpoint
            // between the two centres.
            m.ContactPoint = posA - dirVec * 0.5f;
            m.Penetration = (float)(colA.Radius + colB.Radius) - distance;
            m.PrimA = primA;
            m.PrimB = primB;
            m.Friction = 0;
            m.Restitution = 0;
            toAdd.Add(m);
        }

        public void RectangleAndRectangle(CollidingPrimitive primA, CollidingPrimitive primB, ref List<CollisionContact> toAdd)
        {
            var a = primA.Collider as ColliderDataRectangle;
            var b = primB.Collider as ColliderDataRectangle;

            var posA = primA.Position;
            var posB = primB.Position;

            var A = primA.WorldTransform;
            var B = primB.WorldTransform;

            // local points of interest
            var aTL = a.TopLeft;
            var aBR = a.BottomRight;
            var bTL = b.TopLeft;
            var bBR = b.BottomRight;

            directionalAxes4[0] = new SATAxisDefinition(primA.Transform.Right);
            directionalAxes4[1] = new SATAxisDefinition(primA.Transform.Up);
            directionalAxes4[2] = new SATAxisDefinition(primB.Transform.Right);
            directionalAxes4[3] = new SATAxisDefinition(primB.Transform.Up);

            // Corners are built from the top-left and bottom-right points in local space and then
            // moved to world space. SAT projection only uses min and max values, so the order of
            // the corners does not matter.
            Vector3 aTRp3 = new Vector3(aTL.X, aTL.Y, 0);
            Vector3 aBRp3 = new Vector3(aBR.X, aTL.Y, 0);
            Vector3 aTLp3 = new Vector3(aTL.X, aBR.Y, 0);
            Vector3 aBLp3 = new Vector3(aBR.X, aBR.Y, 0);

            vertsA4[0] = Vector3.Transform(aTRp3, A);
            vertsA4[1] = Vector3.Transform(aBRp3, A);
            vertsA4[2] = Vector3.Transform(aTLp3, A);
            vertsA4[3] = Vector3.Transform(aBLp3, A);

            Vector3 bTLp3 = new Vector3(bTL.X, bTL.Y, 0);
            Vector3 bTRp3 = new Vector3(bBR.X, bTL.Y, 0);
            Vector3 bBLp3 = new Vector3(bTL.X, bBR.Y, 0);
            Vector3 bBRp3 = new Vector3(bBR.X, bBR.Y, 0);

            vertsB4[0] = Vector3.Transform(bTLp3, B);
            vertsB4[1] = Vector3.Transform(bTRp3, B);
            vertsB4[2] = Vector3.Transform(bBLp3, B);
            vertsB4[3] = Vector3.Transform(bBRp3, B);

            List<SATAxisOverlapCheckResult> results;
            // The rectangles collide only if their projections overlap on all four axes; a single
            // gap means no contact.
            var hitSAt = satCollisionDetector.SATCollisionCheck(directionalAxes4, vertsA4, vertsB4, posA, posB, out results);

            if (hitSAt)
            {
                var shortest = satCollisionDetector.FindShortestDisplacement(results);

                // used to flip the direction back if necessary, somewhat unsure of this solution but somewhat reliable
                var diff = posA - posB;
                diff.Normalize();
                var dot = Vector3.Dot(shortest.Axis.Axis, diff);
                if (dot < 0)
                {
                    shortest.FlipDirection();
                }

                // Midpoint between the two centres.
                Vector3 cp = posA + (posB - posA) * 0.5f;
                var m = new CollisionContact();
                m.ContactNormal = shortest.Axis.Axis;
                m.ContactPoint = cp;
                m.Penetration = shortest.ShortestDirectionalOverlap;
                m.PosA = posA;
                m.PosB = posB;
                m.PrimA = primA;
                m.PrimB = primB;
                m.Friction = 0;
                m.Restitution = 0;
                toAdd.Add(m);
            }
        }

        public void LineAndLine(CollidingPrimitive primA, CollidingPrimitive primB, ref List<CollisionContact> toAdd)
        {
            var a = primA.Collider as ColliderDataLine3D;
            var b = primB.Collider as ColliderDataLine3D;

            var posA = primA.Position;
            var posB = primB.Position;

            var A = primA.WorldTransform;
            var B = primB.WorldTransform;

            var aStart = a.CollisionLine.Start;
            var aEnd = a.CollisionLine.End;
            var bStart = b.CollisionLine.Start;
            var bEnd = b.CollisionLine.End;

            aStart = Vector3.Transform(aStart, A);
            aEnd = Vector3.Transform(aEnd, A);
            bStart = Vector3.Transform(bStart, B);
            bEnd = Vector3.Transform(bEnd, B);

            // The line direction rotated 90 degrees in the XY plane. A zero-length line normalizes
            // to NaN.
            var aNormal = aEnd - aStart;
            aNormal = new Vector3(-aNormal.Y, aNormal.X, aNormal.Z);
            aNormal.Normalize();

            var bNormal = bEnd - bStart;
            bNormal = new Vector3(-bNormal.Y, bNormal.X, bNormal.Z);
            bNormal.Normalize();

            axes2[0] = aNormal;
            axes2[1] = bNormal;

            vertsA2[0] = aStart;
            vertsA2[1] = aEnd;
            vertsB2[0] = bStart;
            vertsB2[1] = bEnd;

            float smallestOverlap;
            Vector3 displacementAxis;
            bool hitSAt = SATCollisionCheck(axes2, vertsA2, vertsB2, posA, posB, out smallestOverlap, out displacementAxis);

            if (hitSAt)
            {
                Vector3 cp = posA + (posB - posA) * 0.5f;
                var m = new CollisionContact();
                m.ContactNormal = displacementAxis;
                m.ContactPoint = cp;
                m.Penetration = smallestOverlap;
                m.PrimA = primA;
                m.PrimB = primB;
                m.Friction = 0;
                m.Restitution = 0;
                toAdd.Add(m);
            }
        }

        public bool LineAndRectangle(CollidingPrimitive primA, CollidingPrimitive primB, ref List<CollisionContact> toAdd)
        {
            var lineCollider = primA.Collider as ColliderDataLine3D;
            var rectCollider = primB.Collider as ColliderDataRectangle;
            var posA = primA.Position;
            var posB = primB.Position;

            var A = primA.WorldTransform;
            var B = primB.WorldTransform;

            var aStart = Vector3.Transform(lineCollider.CollisionLine.Start, A);
            var aEnd = Vector3.Transform(lineCollider.CollisionLine.End, A);

            var aTL = rectCollider.TopLeft;
            var aBR = rectCollider.BottomRight;

            var normalA = aEnd - aStart;
            // This rotates the other way from LineAndLine, so this normal is taken as the line's
            // front side.
            normalA = new Vector3(normalA.Y, -normalA.X, normalA.Z);
            normalA.Normalize();

            // Line direction midpoint fix
            var lineMidDir = Vector3.Transform(lineCollider.CollisionLine.MidPoint, A) + normalA;
            var lineFaceDir = lineMidDir - posA;
            lineFaceDir.Normalize();
            // line "front" must face the rectangle in question

            // perpendicular axes by dot product
            var perpendDirectionA = primB.Transform.Right;

            var perpendDirectionB = primB.Transform.Up;

            // NewMirror — This works with off centered lines and rectangles :O (the rectangle's normals
            // are flipped before the check is made so it will work with offset checks)
            if (Vector3.Dot(perpendDirectionA, lineFaceDir) < 0)
            {
                perpendDirectionA = new Vector3(-perpendDirectionA.X, -perpendDirectionA.Y, perpendDirectionA.Z);
            }
            if (Vector3.Dot(perpendDirectionB, lineFaceDir) < 0)
            {
                perpendDirectionB = new Vector3(-perpendDirectionB.X, -perpendDirectionB.Y, perpendDirectionB.Z);
            }
            // A second pass against normalA itself. It can undo the flip above when lineFaceDir
            // and normalA disagree, for example when the line is offset from its entity position.
            if (VectorContradictsRequiredDirection(perpendDirectionA, normalA))
            {
                perpendDirectionA = new Vector3(-perpendDirectionA.X, -perpendDirectionA.Y, perpendDirectionA.Z);
            }
            if (VectorContradictsRequiredDirection(perpendDirectionB, normalA))
            {
                perpendDirectionB = new Vector3(-perpendDirectionB.X, -perpendDirectionB.Y, perpendDirectionB.Z);
            }
            // Cache axes where possible
            directionalAxes3[0] = new SATAxisDefinition(normalA, true, true);
            directionalAxes3[1] = new SATAxisDefinition(perpendDirectionA);
            directionalAxes3[2] = new SATAxisDefinition(perpendDirectionB);

            // Points of interest, contains both clockwise lists of axes to check against with the SAT

            vertsA2[0] = aStart;
            vertsA2[1] = aEnd;

            Vector3 rectPointTL = Vector3.Transform(new Vector3(aTL.X, aTL.Y, 0), B);
            Vector3 rectPointTR = Vector3.Transform(new Vector3(aBR.X, aTL.Y, 0), B);
            Vector3 rectPointBL = Vector3.Transform(new Vector3(aTL.X, aBR.Y, 0), B);
            Vector3 rectPointBR = Vector3.Transform(new Vector3(aBR.X, aBR.Y, 0), B);

            vertsB4[0] = rectPointTL;
            vertsB4[1] = rectPointTR;
            vertsB4[2] = rectPointBL;
            vertsB4[3] = rectPointBR;

            // This is so sneaky!
            var secondPoint = (rectPointTR - rectPointBL) * 0.5f + rectPointBL;

            List<SATAxisOverlapCheckResult> results;
            var hitSAt = satCollisionDetector.SATCollisionCheck(directionalAxes3, vertsA2, vertsB4, lineMidDir, posB, out results);

            if (hitSAt)
            {
                var cp = lineMidDir + (secondPoint - lineMidDir) * 0.5f;

                var shortestAxis = satCollisionDetector.FindShortestDisplacement(results);

                // line vs rect debug data printing
                HasDebugInfo = true;
                var debugAxes = new DebugSATAxisCalculation[results.Count];
                for (int i = 0; i < results.Count; i++)
                {
                    var calc = new DebugSATAxisCalculation(results[i]);
                    var res = results[i];
                    // Marks the winning axis by its overlap index, so the debug view can highlight
                    // which axis produced the normal.
                    if (res.IndexOfOverlap.Equals(shortestAxis.IndexOfOverlap))
                    {
                        calc.IsChosenAxis = true;
                    }
                    debugAxes[i] = calc;
                }
                DebugSATCollisionInfo = new DebugSATCollisionResolution(true, cp, debugAxes);
                // line vs rect debug data printing end

                var m = new CollisionContact();
                m.ContactNormal = shortestAxis.Axis.Axis;
                m.ContactPoint = cp;
                m.Penetration = shortestAxis.ShortestDirectionalOverlap;
                // Line object position is reversed, its point of contact was generated in another direction
                m.PosA = lineMidDir;
                m.PosB = secondPoint;
                m.PrimA = primA;
                m.PrimB = primB;
                m.Friction = 0;
                m.Restitution = 0;
                toAdd.Add(m);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the projections of both vertex sets overlap on every axis.
        /// 
        /// If the points mins and maxes do not overlap on an axis, no collision has occurred;
        /// otherwise the smallest overlap and the axis it was found on are returned to
        /// tell how much penetration should be resolved.
        /// </summary>
        /// <param name="axes"></param>
        /// <param name="vertsA"></param>
        /// <param name="vertsB"></param>
        /// <param name="posA"></param>
        /// <param name="posB"></param>
        /// <param name="minIntervalDistance"></param>
        /// <param name="displaceAxis"></param>
        /// <returns></returns>
        private bool SATCollisionCheck(
            Vector3[] axes, // axes must be in essence clockwise
            Vector3[] vertsA,
            Vector3[] vertsB,
            Vector3 posA,
            Vector3 posB,
            out float minIntervalDistance,
            out Vector3 displaceAxis)
        {
            // Test all the axes, if any of them do not overlap, then there is no collision (fail fast)
            bool hitSAt = true;
            minIntervalDistance = float.MaxValue;
            displaceAxis = Vector3.Zero;
            for (int i = 0; i < axes.Length; i++)
            {
                Vector3 axis = axes[i];

                // test overlap on axes
                float a_min = 0, a_max = 0, b_min = 0, b_max = 0;
                ProjectOnAxis(axis, vertsA, ref a_min, ref a_max);
                ProjectOnAxis(axis, vertsB, ref b_min, ref b_max);

                float overlapAmount;
                int direction;
                if (DoesNotOverlap(a_min, a_max, b_min, b_max, out overlapAmount, out direction))
                {
                    hitSAt = false;
                    break;
                }
                overlapAmount = Math.Abs(overlapAmount);
                if (overlapAmount < minIntervalDistance)
                {
                    minIntervalDistance = overlapAmount;
                    displaceAxis = axis;

                    // 2D displace axis direction fix (inverts axis to the proper direction
                    // given positions of each object)
                    var posDisplacementVector = posA - posB;
                    // The chosen axis is made to point from B toward A. For a containing pair, the
                    // direction from DoesNotOverlap can cancel this flip.
                    if (Vector3.Dot(posDisplacementVector, displaceAxis) < 0)
                    {
                        displaceAxis = displaceAxis * (-1 * direction);
                    }
                }
            }

            return hitSAt;
        }

        /// <summary>
        /// Min and max of the point projections. An empty array leaves min at float.MaxValue and
        /// max at float.MinValue.
        /// </summary>
        private void ProjectOnAxis(Vector3 axis, Vector3[] points, ref float min, ref float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < points.Length; i++)
            {
                Vector3 point = points[i];
                float projection = Vector3.Dot(axis, point);
                if (projection < min)
                {
                    min = projection;
                }
                if (projection > max)
                {
                    max = projection;
                }
            }
        }
        
        /// <summary>
        /// if requiredDirection == 1, RB
        /// if requiredDirection == -1, LA
        /// </summary>
        /// 
        /// <param name="minA"></param>
        /// <param name="maxA"></param>
        /// <param name="minB"></param>
        /// <param name="maxB"></param>
        /// <param name="overlapAmount"></param>
        /// <returns></returns>
        private bool DoesNotOverlapWithDirection(float minA, float maxA, float minB, float maxB, int requiredSignedDirection, out float overlapAmount)
        {
            // minB and maxB are LA
            if (requiredSignedDirection == 1)
            {
                // if there is no overlap (RA is to the LEFT of LB)... -> dir 1
                //  |---A--|
                //          |--B--|
                if (minA < maxB)
                {
                    overlapAmount = maxB - minA;
                    return false;
                }
                else
                {
                    overlapAmount = 0;
                    return true;
                }
            }
            // original requiredSignedDirection == -1, side A is on the right
            else if (requiredSignedDirection == -1)
            {
                // if there is no overlap (LA is to the RIGHT of RB) -> dir -1
                //          |-----A----|
                // |----B---|
                if (maxA > minB)
                {
                    overlapAmount = maxA - minB;
                    return false;
                }
                else
                {
                    overlapAmount = 0;
                    return true;
                }
            }

            throw new InvalidOperationException("requiredSignedDirection is " + requiredSignedDirection);
        }

        /// <summary>
        /// Returns true if boxes are NOT overlapping. Also returns an out value of the amount
        /// they overlap by. With perfect, flush boxes, overlap amount returns 0 because there is
        /// no longer "A" distance in units between the two positions because they are one line
        /// at the SAT check moment.
        /// </summary>
        /// <param name="minA"></param>
        /// <param name="maxA"></param>
        /// <param name="minB"></param>
        /// <param name="maxB"></param>
        /// <param name="overlapAmount"></param>
        /// <returns></returns>
        private bool DoesNotOverlap(float minA, float maxA, float minB, float maxB, out float overlapAmount, out int direction)
        {
            // For overlapping non-containing boxes (each box stretches into unique areas of the 
            // mutual axes
            // full range of boxes:
            // |-----A-----|
            //       |------B------|
            // ||||||||||||||||||||
            // |-----|------|------|
            // A-overlap Both-overlap B-overlap
            // total range: 
            // |------------------|
            // Get the max of minA or minB and the min of maxA and maxB in order to find
            // the range of overlap of the intersecting boxes
            var minOverlap = Math.Max(minA, minB);
            var maxOverlap = Math.Min(maxA, maxB);

            // Check if boxes are outside each other
            if (maxA <= minB || minA >= maxB)
            {
                overlapAmount = 0;
                direction = 0;
                return true;
            }

            direction = 1;
            var overlap = Math.Max(minOverlap, maxOverlap) - Math.Min(minOverlap, maxOverlap);
            // for containing, there isn't a way to determine what interval a box extends from
            // determine which one has more distance to cover to be fully contained
            // flip direction if necessary
            // |------A------|
            //      |--B--|
            //      ???????
            if (minB > minA && maxB < maxA || minA > minB && maxA < maxB)
            {
                var diff = Math.Abs(minA - minB);
                var diff2 = Math.Abs(maxA - maxB);
                var nSmallerOnA = minA > minB;
                if (diff2 < diff)
                {
                    direction = -1;
                }
                overlap += Math.Min(diff, diff2);
            }

            overlapAmount = overlap;

            return false;
        }

        /// <summary>
        /// Reflects source across the plane perpendicular to mirrorLine. This assumes mirrorLine is
        /// unit length.
        /// </summary>
        private Vector3 FlatMirrorVector(Vector3 source, Vector3 mirrorLine)
        {
            return source - 2 * mirrorLine * Vector3.Dot(source, mirrorLine);
        }

        private bool VectorContradictsRequiredDirection(Vector3 toCheck, Vector3 required)
        {
            return Vector3.Dot(toCheck, required) < 0;
        }
    }
}
