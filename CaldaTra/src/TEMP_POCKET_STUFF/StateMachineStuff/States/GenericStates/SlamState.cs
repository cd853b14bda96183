/*
 * Drives an entity in a straight slam along an editable direction, accelerating on each update up
 * to an editable maximum speed. OnEnter and OnUpdate both point the entity's C2DTransformExtras
 * facing direction along the slam direction, and skip that step when the component handle is null
 * or its reference is invalid. OnUpdate adds direction times acceleration to the rigid body's
 * velocity and then clamps the velocity's length. In both callbacks the base logic runs after the
 * state's own work.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using Microsoft.Xna.Framework;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    public class SlamState : CompiledScriptBaseState
    {
        //Editable Properties
        private EditableEvaluatorWrapper slamSpeedWrapper;
        public IEvaluator<float> SlamSpeed
        {
            get { return (IEvaluator<float>)slamSpeedWrapper.Evaluator; }
            set { slamSpeedWrapper.Evaluator = value; }
        }
        private EditableEvaluatorWrapper slamAccelerationWrapper;
        public IEvaluator<float> SlamAcceleration
        {
            get { return (IEvaluator<float>)slamAccelerationWrapper.Evaluator; }
            set { slamAccelerationWrapper.Evaluator = value; }
        }
        private EditableEvaluatorWrapper slamDirectionWrapper;
        public IEvaluator<Vector2> SlamDirection
        {
            get { return (IEvaluator<Vector2>)slamDirectionWrapper.Evaluator; }
            set { slamDirectionWrapper.Evaluator = value; }
        }

        //Constructor and Initialization:
        public SlamState() : base() { }

        /// <summary>
        /// Reads speed, acceleration and direction from indices 1, 2 and 3, which is the order
        /// InitializeProperties appends them after the base properties.
        /// </summary>
        public SlamState(uint stateId, List<EditableEvaluatorWrapper> properties) : base(stateId, properties)
        {
            slamSpeedWrapper = Properties[1];
            slamAccelerationWrapper = Properties[2];
            slamDirectionWrapper = Properties[3];
        }

        protected override void InitializeProperties()
        {
            base.InitializeProperties();

            //Editable Properties
            slamSpeedWrapper = new EditableEvaluatorWrapper(
                "Speed",
                typeof(float),
                new ConstantEvaluator<float>(4.00f));

            slamAccelerationWrapper = new EditableEvaluatorWrapper(
                "Acceleration",
                typeof(float),
                new ConstantEvaluator<float>(1.00f));

            slamDirectionWrapper = new EditableEvaluatorWrapper(
                "Direction",
                typeof(Vector2),
                new ConstantEvaluator<Vector2>(new Vector2(1f, 0f)));

            Properties.Add(slamSpeedWrapper);
            Properties.Add(slamAccelerationWrapper);
            Properties.Add(slamDirectionWrapper);
        }

        public override void OnEnter(RootScriptingContext context)
        {
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;

            // Evaluated again in OnUpdate, so a non-constant evaluator can change the direction
            // partway through the slam.
            Vector2 direction = SlamDirection.Evaluate(context);

            ObjectHandle<C2DTransformExtras> entityControlBase = entity.GetComponent<C2DTransformExtras>();
            if (entityControlBase != null && entityControlBase.ReferenceIsValid)
            {
                entityControlBase.Ref.FacingDirection = direction;
            }

            base.OnEnter(context);
        }

        public override void OnUpdate(RootScriptingContext context)
        {
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            CRigidBody rigidBody = entity.GetComponent<CRigidBody>().Ref;

            Vector3 velocity = rigidBody.Velocity;

            float maxSpeed = SlamSpeed.Evaluate(context);
            float acceleration = SlamAcceleration.Evaluate(context);

            Vector2 direction = SlamDirection.Evaluate(context);

            // The direction is not normalized, so its length scales the push: (2, 0) with
            // acceleration 1 adds 2 per update.
            velocity += new Vector3(direction.X, direction.Y, 0) * acceleration;
            // The length includes Z, so any existing Z velocity counts toward the cap. With speed
            // 4 and acceleration 1 along (1, 0), an X velocity of 3 becomes 4 and stays; an X
            // velocity of 4 becomes 5 and is then scaled back to 4.
            if (velocity.Length() > maxSpeed)
            {
                velocity.Normalize();
                velocity *= maxSpeed;
            }

            rigidBody.Velocity = velocity;

            ObjectHandle<C2DTransformExtras> entityControlBase = entity.GetComponent<C2DTransformExtras>();
            if (entityControlBase != null && entityControlBase.ReferenceIsValid)
            {
                entityControlBase.Ref.FacingDirection = direction;
            }

            base.OnUpdate(context);
        }
    }
}
