/*
 * Records one resolved collision between two primitives: the position and velocity changes for the
 * source and target, and the source's closing velocity. The constructor reads the entity ids once,
 * through each primitive's transform entity handle. Both primitives therefore need a live entity
 * at construction, and reassigning PrimA or PrimB later leaves the ids unchanged. ToString lays
 * the record out as three lines for logs: the id pair with both closing velocities, then the
 * source deltas, then the target deltas.
 */
using Microsoft.Xna.Framework;
using System;

namespace CaldaTra.Engine.Physics
{
    public class CollisionResolution
    {
        public CollidingPrimitive PrimA { get; set; }
        public CollidingPrimitive PrimB { get; set; }

        public ulong PrimAId { get; set; }
        public ulong PrimBId { get; set; }

        public Vector3 SourcePositionDelta { get; set; }
        public Vector3 TargetPositionDelta { get; set; }

        public Vector3 SourceClosingVelocity { get; set; }
        /// <summary>
        /// A single scalar kept alongside the vector closing velocity; this class only stores and
        /// prints it.
        /// </summary>
        public float SourceRelevantClosingVelocity { get; set; }

        public Vector3 SourceDeltaVelocity { get; set; }
        public Vector3 TargetDeltaVelocity { get; set; }

        public CollisionResolution(
            CollidingPrimitive primA, 
            CollidingPrimitive primB, 
            Vector3 sourcePositionDelta, 
            Vector3 targetPositionDelta, 
            Vector3 sourceClosingVelocity, 
            float sourceRelevantClosingVelocity, 
            Vector3 sourceDeltaVelocity, 
            Vector3 targetDeltaVelocity)
        {
            PrimA = primA;
            PrimB = primB;
            PrimAId = PrimA.Transform.EntityHandle.Ref.SerializedAssetId;
            PrimBId = PrimB.Transform.EntityHandle.Ref.SerializedAssetId;
            SourcePositionDelta = sourcePositionDelta;
            TargetPositionDelta = targetPositionDelta;
            SourceClosingVelocity = sourceClosingVelocity;
            SourceRelevantClosingVelocity = sourceRelevantClosingVelocity;
            SourceDeltaVelocity = sourceDeltaVelocity;
            TargetDeltaVelocity = targetDeltaVelocity;
        }

        public override string ToString()
        {
            string first = string.Format("Resolution O:{0} -> O:{1} CV:{2} RCV:{3}", PrimAId, PrimBId, SourceClosingVelocity, SourceRelevantClosingVelocity);
            string second = string.Format("PD:{0} DV:{1}", SourcePositionDelta, SourceDeltaVelocity);
            string third = string.Format("PD:{0} DV:{1}", TargetPositionDelta, TargetDeltaVelocity);
            return first + Environment.NewLine + 
                second + Environment.NewLine + 
                third;
        }
    }
}
