using System.Linq;

using Microsoft.Xna.Framework;

using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.Evaluators.CollectionEvaluators;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Physics
{
    public class AetherPhysicsControllerService : EntityBaseService<DoubleComponent<CTransform, CRigidBody>,
        SingleComponent<IForceAccumulator>>
    {
        public AetherPhysicsControllerService(int PassPriority, ISystemProvider systemProvider)
            :
            base("AetherPhysicsForceAccumulatorService", PassPriority, systemProvider)
        {
        }

        /// <summary>
        /// Every accumulator is applied to every body, so each tick makes bodies × accumulators
        /// calls.
        /// </summary>
        public override void Service(EngineInstance Engine, GameTime time)
        {
            var list = RegisteredComponentsA.RegisteredComponents;
            var forceAccumulators = RegisteredComponentsB.RegisteredComponents;

            // The frame's elapsed time in seconds, which scales each applied force.
            float deltaTime = (float)time.ElapsedGameTime.TotalSeconds;

            // Accumulator list is separate from body list. This allows more
            // flexibility if someone, for some reason, wants a body to exist but not receive forces.
            for (int i = 0; i < list.Count; i++)
            {
                // Only the rigid body is used here. The transform is required for registration but
                // is not read.
                var entityCompSet = list[i];

                // Apply every force accumulator to this body.
                for (int j = 0; j < forceAccumulators.Count; j++)
                {
                    // Bodies registered without an accumulator still receive forces, because the
                    // accumulators form a separate global list.
                    forceAccumulators[j].ComponentA.ApplyForceToRigidBody(entityCompSet.ComponentB, deltaTime);
                }
            }
        }
    }
}
