/*
 * Advances every rigid body with nonzero inverse mass by one frame. Position moves by the current
 * velocity plus a one-frame velocity that is then cleared. Velocity then changes by the
 * accumulated force times inverse mass plus constant acceleration, and the force is reset for the
 * next frame.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.Services
{
    public class PhysicsIntegratorSystem : EntityBaseService<DoubleComponent<CTransform, CRigidBody>>
    {
        public PhysicsIntegratorSystem(Int32 PassPriority, Systems.ISystemProvider systemProvider)
            : base("PhysicsIntegratorSystem", PassPriority, systemProvider)
        {

        }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            base.Service(Engine, time);

            Single deltaMs = (Single)time.ElapsedGameTime.TotalSeconds; // integrate using seconds not ms
            List<DoubleComponent<CTransform, CRigidBody>.ComponentCollection> allCurrentCollections = RegisteredComponents.RegisteredComponents;

            {
                Int32 collectionCount = allCurrentCollections.Count;
                for (Int32 i = 0; i < collectionCount; ++i)
                {
                    DoubleComponent<CTransform, CRigidBody>.ComponentCollection curCollection = allCurrentCollections[i];
                    CTransform transform = curCollection.ComponentA;
                    CRigidBody rigidBody = curCollection.ComponentB;

                    // Zero inverse mass marks a body that never moves, so its force and one-frame
                    // velocity are left untouched.
                    if (rigidBody.InverseMass.Equals(0.0f)) { continue; } // static

                    // Position uses the velocity from before this frame's acceleration. For
                    // example, velocity (2,0,0), one-frame velocity (1,0,0) and 0.5 seconds move
                    // the body by (1.5,0,0).
                    Vector3 positionDelta = (rigidBody.Velocity + rigidBody.SingleFrameVelocity) * deltaMs;
                    rigidBody.SingleFrameVelocity = Vector3.Zero;
                    transform.Position = transform.Position + positionDelta;

                    // Force is scaled by inverse mass, and Acceleration is added regardless of
                    // mass.
                    Vector3 acceleration = rigidBody.AccumulatedForce * rigidBody.InverseMass + rigidBody.Acceleration;
                    rigidBody.Velocity = rigidBody.Velocity + acceleration * deltaMs;
                    rigidBody.AccumulatedForce = Vector3.Zero;
                }
            }
        }
    }
}
