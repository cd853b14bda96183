/*
 * Controls an entity's fall while the state is active. On entry it replaces the rigid body's
 * ForceCategory0 multiplier with the configured Gravity Multiplier and stores the previous value
 * in the state machine context. Each update it limits vertical speed to Max Speed. On exit it
 * restores the stored multiplier. OnEnter must run before OnExit, because the restore reads the
 * value that OnEnter saved under the shared key.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using CaldaTra.Scripting.Evaluators;
using Microsoft.Xna.Framework.Input;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    public class FallState : CompiledScriptBaseState
    {
        /// <summary>
        /// Key under which OnEnter saves the body's previous ForceCategory0 multiplier in the
        /// StateMachineScriptingContext, and under which OnExit reads it back.
        /// </summary>
        public const string StateMachineContextOldGravityMultiplierKey = "FallingState_OldGravity";

        private ForceCategories originalForce;

        /// <summary>
        /// Wrappers behind the two public evaluator properties. They are either created with
        /// defaults in InitializeProperties or taken from a saved list in the constructor. The
        /// getters cast the stored evaluator, so a wrapper holding another evaluator type makes the
        /// cast throw.
        /// </summary>
        private EditableEvaluatorWrapper maxFallSpeedWrapper;
        private EditableEvaluatorWrapper forceMultiplierWrapper;

        public IEvaluator<float> MaxFallSpeed
        {
            get => (IEvaluator<float>)maxFallSpeedWrapper.Evaluator;
            set => maxFallSpeedWrapper.Evaluator = value;
        }

        public IEvaluator<float> ForceMultiplier
        {
            get => (IEvaluator<float>)forceMultiplierWrapper.Evaluator;
            set => forceMultiplierWrapper.Evaluator = value;
        }

        public FallState()
            : base()
        {
        }

        /// <summary>
        /// Rebuilds the state from a saved property list. Indexes 1 and 2 rely on
        /// InitializeProperties appending Max Speed and then Gravity Multiplier after the base
        /// class's entries, so reordering those Add calls would swap the two values.
        /// </summary>
        public FallState(uint stateId, System.Collections.Generic.List<EditableEvaluatorWrapper> properties)
            : base(stateId, properties)
        {
            // Cache property references.
            maxFallSpeedWrapper = Properties[1];
            forceMultiplierWrapper = Properties[2];
        }

        protected override void InitializeProperties()
        {
            base.InitializeProperties();

            maxFallSpeedWrapper = new EditableEvaluatorWrapper("Max Speed", typeof(float),
                new ConstantEvaluator<float>(4.0f));
            forceMultiplierWrapper = new EditableEvaluatorWrapper("Gravity Multiplier", typeof(float),
                new ConstantEvaluator<float>(1.0f));

            Properties.Add(maxFallSpeedWrapper);
            Properties.Add(forceMultiplierWrapper);
        }

        public override void OnEnter(RootScriptingContext context)
        {
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            // The multiplier is evaluated once, at entry; OnUpdate does not read it again, so
            // later changes in the context do not alter gravity during this activation.
            float forceMult = ForceMultiplier.Evaluate(context);

            CRigidBody body = entity.GetComponent<CRigidBody>().Ref;
            if (body != null)
            {
                // Make sure we can always return to the state we were in before we activated this force for our mover.
                if (!body.TryGetForceCategoryMultiplier(ForceCategories.ForceCategory0, out float oldForceMultiplier))
                {
                    oldForceMultiplier = 1.0f;
                }
                context.Context<StateMachineScriptingContext>().SetValue(StateMachineContextOldGravityMultiplierKey, oldForceMultiplier);

                // Apply gravity every update call
                body.SetForceCategoryMultiplier(ForceCategories.ForceCategory0, forceMult);
            }

            base.OnEnter(context);
        }

        public override void OnUpdate(RootScriptingContext context)
        {
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            CRigidBody body = entity.GetComponent<CRigidBody>().Ref;
            float maxSpeed = MaxFallSpeed.Evaluate(context);

            // Example with Max Speed 4: a Y velocity of -6 has magnitude 6, which is above 4, so Y
            // becomes -4 while X and Z are kept. Because the test uses the absolute value, any Y
            // beyond 4 in either direction is written as -4.
            if (Math.Abs(body.Velocity.Y) > maxSpeed)
            {
                body.Velocity = new Vector3(body.Velocity.X, maxSpeed * -1.0f, body.Velocity.Z);
            }

            base.OnUpdate(context);
        }

        public override void OnExit(RootScriptingContext context)
        {
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            CRigidBody body = entity.GetComponent<CRigidBody>().Ref;

            // Restore our original gravity and forces.
            body.SetForceCategoryMultiplier(ForceCategories.ForceCategory0, context.Context<StateMachineScriptingContext>().Value<float>(StateMachineContextOldGravityMultiplierKey));
        }
    }
}
