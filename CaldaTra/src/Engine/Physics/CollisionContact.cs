/*
 * Holds one detected contact between two colliding primitives and turns it into a correction for
 * both. The caller first fills in the primitives, positions, contact point, normal, penetration
 * and restitution. CalculateInternals then derives position and velocity deltas split by inverse
 * mass. Resolve applies those deltas to the transforms and rigid bodies and records a collision
 * event for each side in a shared cache. Trigger pairs get zero deltas and are only recorded. The
 * B-side event carries a flipped shallow copy so that each participant sees itself as PrimA, while
 * UniqueCollisionKey stays the same for both orderings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.Physics
{
    public class CollisionContact
    {
        /// <summary>
        /// These six vectors use explicit backing fields instead of auto-properties because
        /// FlipCollision passes the fields as out arguments, which properties cannot be.
        /// </summary>
        private Vector3 contactPointRelativeToA = new Vector3();
        private Vector3 contactPointRelativeToB = new Vector3();
        private CollidingPrimitive primA;
        private CollidingPrimitive primB;
        private bool collisionKeyDirty;
        private Vector3 positionDeltaA;
        private Vector3 positionDeltaB;
        private Vector3 velocityDeltaA;
        private Vector3 velocityDeltaB;

        /// <summary>
        /// Identifies a pair of primitive ids; UniqueCollisionKey fills it smallest id first, so
        /// both orderings compare equal.
        /// </summary>
        public struct CollisionKey
        {
            public ulong SmallerId;
            public ulong LargerId;

            public CollisionKey(ulong smallerKey, ulong largerKey)
            {
                SmallerId = smallerKey;
                LargerId = largerKey;
            }

            public override bool Equals(object obj)
            {
                if(!(obj is CollisionKey))
                {
                    return false;
                }

                CollisionKey otherKey = (CollisionKey)obj;

                return SmallerId.Equals(otherKey.SmallerId) && LargerId.Equals(otherKey.LargerId);
            }

            /// <summary>
            /// Let's just hope that the chances of us running the game long enough for id to exceed max ulong is infinitesimally small. Which it is seeing as ids don't decrease
            /// </summary>
            /// <returns></returns>
            public override int GetHashCode()
            {
                int hash = 17;
                hash = hash * 23 + SmallerId.GetHashCode();
                hash = hash * 23 + LargerId.GetHashCode();
                return hash;
            }
        }

        private CollisionKey uniqueCollisionKey;

        public Vector3 ContactPoint { get; set; }

        public Vector3 ContactPointRelativeToA
        {
            get { return contactPointRelativeToA; }
            set { contactPointRelativeToA = value; }
        }

        public Vector3 ContactPointRelativeToB
        {
            get { return contactPointRelativeToB; }
            set { contactPointRelativeToB = value; }
        }

        public Vector3 ContactNormal { get; set; }

        public float Penetration { get; set; }

        public CollidingPrimitive PrimA
        {
            get { return primA; }
            set 
            { 
                // Reads PrimId at once, so assigning null throws; the key is only marked stale
                // here and is rebuilt on its next read.
                primA = value;
                PrimAId = primA.PrimId;
                collisionKeyDirty = true;
            }
        }

        public CollidingPrimitive PrimB
        {
            get { return primB; }
            set 
            { 
                primB = value;
                PrimBId = primB.PrimId;
                collisionKeyDirty = true;
            }
        }

        public ulong PrimAId { get; private set; }

        public ulong PrimBId { get; private set; }
        
        public Vector3 PosA { get; set; }

        public Vector3 PosB { get; set; }

        public float Friction { get; set; }

        public float Restitution { get; set; }

        public float RelevantClosingVelocity { get; set; }

        public Vector3 PositionDeltaA
        {
            get { return positionDeltaA; }
            set { positionDeltaA = value; }
        }

        public Vector3 PositionDeltaB
        {
            get { return positionDeltaB; }
            set { positionDeltaB = value; }
        }

        public Vector3 VelocityDeltaA
        {
            get { return velocityDeltaA; }
            set { velocityDeltaA = value; }
        }

        public Vector3 VelocityDeltaB
        {
            get { return velocityDeltaB; }
            set { velocityDeltaB = value; }
        }

        /// <summary>
        /// If either one of the prims is a trigger, then we don't want to do very many of the physics calculations below
        /// </summary>
        public bool InvolvesTrigger
        {
            get
            {
                return PrimA.IsTrigger || PrimB.IsTrigger;
            }
        }

        /// <summary>
        /// This should be a unique key for these two collision prims. Notably, we want to ensure that the key stays the same if the prims are flipped during collision processing
        /// </summary>
        public CollisionKey UniqueCollisionKey
        {
            get
            {
                // Rebuilt lazily after either prim changes. Ids 7 and 3 give (3, 7) in either
                // order, so the flipped copy made in Resolve shares this key.
                if(collisionKeyDirty)
                {
                    uniqueCollisionKey = new CollisionKey(Math.Min(PrimAId, PrimBId), Math.Max(PrimAId, PrimBId));
                    collisionKeyDirty = false;
                }

                return uniqueCollisionKey;
            }
        }

        /// <summary>
        /// Order matters: CalculateVelocityOffsets reads RelevantClosingVelocity, which
        /// CalculateRelevantVelocity must set first. All four steps read fields the caller sets
        /// beforehand, so those must be filled in before this call.
        /// </summary>
        public void CalculateInternals()
        {
            CalculateContactPoint();
            CalculatePositionOffset();
            CalculateRelevantVelocity();
            CalculateVelocityOffsets();
        }

        private void CalculateContactPoint()
        {
            // Offsets of the contact point from each body, taken from PosA and PosB as given
            // rather than from the transforms.
            ContactPointRelativeToA = ContactPoint - PosA;
            ContactPointRelativeToB = ContactPoint - PosB;
        }

        private void CalculatePositionOffset()
        {
            //if either are triggers, no need to separate or anything
            if(PrimA.Collider.IsTrigger || PrimB.Collider.IsTrigger)
            {
                PositionDeltaA = Vector3.Zero;
                PositionDeltaB = Vector3.Zero;
                return;
            }

            // Non-trigger contacts need a rigid body on both prims and at least one nonzero
            // inverse mass, because each share divides by the sum.
            var invMassA = PrimA.RigidBody.InverseMass;
            var invMassB = PrimB.RigidBody.InverseMass;

            var totalInverseMass = invMassA + invMassB;

            var percentA = invMassA / totalInverseMass;
            var percentB = invMassB / totalInverseMass;

            // A moves along the normal and B against it, so the normal points from B toward A.
            // With inverse masses 1 and 0, A takes the whole penetration depth and B does not
            // move.
            PositionDeltaA = (ContactNormal * Penetration) * percentA;
            PositionDeltaB = -(ContactNormal * Penetration) * percentB;
        }

        private void CalculateRelevantVelocity()
        {
            //if either are triggers, no need to bounce and stuff
            if(PrimA.Collider.IsTrigger || PrimB.Collider.IsTrigger)
            {
                RelevantClosingVelocity = 0;
                return;
            }

            var relativeVel = PrimA.RigidBody.Velocity - PrimB.RigidBody.Velocity;

            // Positive while the bodies approach along the normal. A moving at (0, -2, 0) onto a
            // still B with normal (0, 1, 0) gives a dot product of -2, so the closing velocity is
            // 2.
            RelevantClosingVelocity = -Vector3.Dot(ContactNormal, relativeVel);
        }

        private void CalculateVelocityOffsets()
        {
            //if either are triggers, no need to bounce and stuff
            if(PrimA.Collider.IsTrigger || PrimB.Collider.IsTrigger)
            {
                VelocityDeltaA = Vector3.Zero;
                VelocityDeltaB = Vector3.Zero;
                return;
            }

            var invMassA = PrimA.RigidBody.InverseMass;
            var invMassB = PrimB.RigidBody.InverseMass;

            var totalInverseMass = invMassA + invMassB;

            var percentA = invMassA / totalInverseMass;
            var percentB = invMassB / totalInverseMass;

            // Uses this contact's own Restitution, not the colliders'. Adding (1 + restitution)
            // times the closing speed turns it into a separating speed of restitution times that
            // speed. In the example, with restitution 0.5 and equal inverse masses, the threshold
            // is 3. A gains 1.5 along the normal to reach (0, -0.5, 0) and B loses 1.5 to reach
            // (0, -1.5, 0), so they separate at 1.
            var relativeThreshold = RelevantClosingVelocity * (1f + Restitution);

            VelocityDeltaA = (relativeThreshold * ContactNormal) * percentA;
            VelocityDeltaB = -(relativeThreshold * ContactNormal) * percentB;
        }

        public void ModifyPrimACollision(Vector3 positionOffset, Vector3 velocityOffset)
        {
        }

        public void ModifyPrimBCollision(Vector3 positionOffset, Vector3 velocityOffset)
        {
        }

        public void Resolve(ref Dictionary<IComponentCollider, Dictionary<IComponentCollider, EntityCollisionEventArgs>> eventCache)
        {
            if(!PrimA.Collider.IsTrigger && !PrimB.Collider.IsTrigger)
            {
                // Deltas are added, not assigned; if CalculateInternals never ran, the deltas are
                // still zero and nothing moves.
                PrimA.Transform.Position += PositionDeltaA;
                PrimB.Transform.Position += PositionDeltaB;

                PrimA.RigidBody.Velocity += VelocityDeltaA;
                PrimB.RigidBody.Velocity += VelocityDeltaB;
            }

            //we create an event a and b sides. When we get A, we want to get the event with B
            Dictionary<IComponentCollider, EntityCollisionEventArgs> aEvents;
            // The cache maps each collider to the colliders it touched. The first contact recorded
            // for an ordered pair wins, and later ones for the same pair are dropped.
            if(!eventCache.TryGetValue(PrimA.ComponentCollider, out aEvents))
            {
                aEvents = new Dictionary<IComponentCollider, EntityCollisionEventArgs>();
                eventCache.Add(PrimA.ComponentCollider, aEvents);
            }

            if(!aEvents.ContainsKey(PrimB.ComponentCollider))
            {
                // A's event args name B's entity and carry this contact unchanged, with A as
                // PrimA.
                aEvents.Add(PrimB.ComponentCollider, new EntityCollisionEventArgs(PrimB.Transform.EntityHandle.Ref, this));
            }


            Dictionary<IComponentCollider, EntityCollisionEventArgs> bEvents;
            if (!eventCache.TryGetValue(PrimB.ComponentCollider, out bEvents))
            {
                bEvents = new Dictionary<IComponentCollider, EntityCollisionEventArgs>();
                eventCache.Add(PrimB.ComponentCollider, bEvents);
            }

            if (!bEvents.ContainsKey(PrimA.ComponentCollider))
            {
                // The copy is shallow: vectors are copied by value and primitives by reference, so
                // flipping it reorders only the copy's fields and leaves this contact and the
                // prims untouched.
                var flippedVersion = Clone();
                flippedVersion.FlipCollision();
                bEvents.Add(PrimA.ComponentCollider, new EntityCollisionEventArgs(PrimA.Transform.EntityHandle.Ref, flippedVersion));
            }
        }

        public CollisionContact Clone()
        {
            return (CollisionContact)MemberwiseClone();
        }

        /// <summary>  
        /// Swaps all of our prims and third primitive from the perspective of primB  
        /// to primA.  This is needed in order for us to have only one physics object have  
        /// a permanent state of contactWith=thisObj, etc  
        /// </summary> 
        public void FlipCollision()
        {
            // Penetration, ContactPoint and RelevantClosingVelocity are left alone because they
            // read the same from either side; only the normal's direction depends on which body is
            // A.
            ContactNormal = -ContactNormal;

            CollidingPrimitive tempPrim = PrimA;
            // Going through the property setters refreshes PrimAId and PrimBId and marks the key
            // stale; the rebuilt key comes out the same because it sorts the ids.
            PrimA = PrimB;
            PrimB = tempPrim;

            Flip(ContactPointRelativeToA, ContactPointRelativeToB, out contactPointRelativeToA, out contactPointRelativeToB);
            Flip(PositionDeltaA, PositionDeltaB, out positionDeltaA, out positionDeltaB);
            Flip(VelocityDeltaA, VelocityDeltaB, out velocityDeltaA, out velocityDeltaB);

            Vector3 tempPos = PosA;
            PosA = PosB;
            PosB = tempPos;
        }

        /// <summary>
        /// Generic flip function
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="aOut"></param>
        /// <param name="bOut"></param>
        private void Flip<T>(T a, T b, out T aOut, out T bOut)
        {
            // The arguments arrive by value, so writing the outputs into the same fields that
            // supplied them still swaps correctly.
            var tempA = a;

            aOut = b;
            bOut = tempA;
        }

        public string ExhaustiveToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("==Exhaustive Collision Contact==");
            sb.AppendLine("Point: " + ContactPoint.ToString());
            sb.AppendLine("Contact Normal: " + ContactNormal.ToString());
            sb.AppendLine("Penetration: " + Penetration.ToString());
            sb.AppendLine("RelevantClosingVelocity: " + RelevantClosingVelocity.ToString());
            sb.AppendLine("PosA: " + PosA.ToString());
            sb.AppendLine("PosB: " + PosB.ToString());
            sb.AppendLine("PointRelativeToA: " + ContactPointRelativeToA.ToString());
            sb.AppendLine("PointRelativeToB: " + ContactPointRelativeToB.ToString());
            sb.AppendLine("PositionDeltaA: " + PositionDeltaA.ToString());
            sb.AppendLine("PositionDeltaB: " + PositionDeltaB.ToString());
            sb.AppendLine("VelocityDeltaA: " + VelocityDeltaA.ToString());
            sb.AppendLine("VelocityDeltaB: " + VelocityDeltaB.ToString());
            return sb.ToString();
        }
    }
}
