/*
 * Pushes an entity in a configurable direction without any ground handling. Each update it adds
 * direction times acceleration to the rigid body's full 3D velocity, limits the length of that
 * velocity to Speed, and writes it back. Speed, Acceleration and Direction are editable
 * evaluators, either created with defaults or restored from a saved list. Both OnEnter and
 * OnUpdate point the entity's optional 2D facing along the direction. Values are evaluated on
 * every update, so evaluators driven by the context take effect immediately.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.Evaluators;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    public class MoveInDirectionState : CompiledScriptBaseState
    {
        /// <summary>
        /// Wrappers behind the three public evaluator properties. The getters cast the stored
        /// evaluator, so storing an evaluator of another type through a wrapper makes the getter
        /// throw.
        /// </summary>
        private EditableEvaluatorWrapper moveInDirectionSpeedWrapper;
        private EditableEvaluatorWrapper moveInDirectionAccelerationWrapper;
        private EditableEvaluatorWrapper moveDirectionWrapper;

        public IEvaluator<float> MoveInDirectionSpeed
        {
            get => (IEvaluator<float>)moveInDirectionSpeedWrapper.Evaluator;
            set => moveInDirectionSpeedWrapper.Evaluator = value;
        }

        public IEvaluator<float> MoveInDirectionAcceleration
        {
            get => (IEvaluator<float>)moveInDirectionAccelerationWrapper.Evaluator;
            set => moveInDirectionAccelerationWrapper.Evaluator = value;
        }

        public IEvaluator<Vector2> MoveDirection
        {
            get => (IEvaluator<Vector2>)moveDirectionWrapper.Evaluator;
            set => moveDirectionWrapper.Evaluator = value;
        }

        public MoveInDirectionState()
            : base()
        {
        }

        /// <summary>
        /// Indexes 1 to 3 must follow the order in which InitializeProperties appends Speed,
        /// Acceleration and Direction after the base class's entries.
        /// </summary>
        public MoveInDirectionState(uint stateId, System.Collections.Generic.List<EditableEvaluatorWrapper> properties)
            : base (stateId, properties)
        {
            // Cache references to the properties for fast access.
            moveInDirectionSpeedWrapper = Properties[1];
            moveInDirectionAccelerationWrapper = Properties[2];
            moveDirectionWrapper = Properties[3];
        }

        protected override void InitializeProperties()
        {
            base.InitializeProperties();
            // Defaults are maximum speed 4, acceleration 1 per update, and direction (1, 0) along
            // positive X.
            moveInDirectionSpeedWrapper = new EditableEvaluatorWrapper("Speed", typeof(float),
                new ConstantEvaluator<float>(4.0f));
            moveInDirectionAccelerationWrapper = new EditableEvaluatorWrapper("Acceleration", typeof(float),
                new ConstantEvaluator<float>(1.0f));
            moveDirectionWrapper = new EditableEvaluatorWrapper("Direction", typeof(Vector2),
                new ConstantEvaluator<Vector2>(new Vector2(1.0f, 0.0f)));
            Properties.Add(moveInDirectionSpeedWrapper);
            Properties.Add(moveInDirectionAccelerationWrapper);
            Properties.Add(moveDirectionWrapper);
        }

        public override void OnEnter(RootScriptingContext context)
        {
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            Vector2 setDirection = MoveDirection.Evaluate(context);

            // Update our facing direction for our entity's 2D transform extras (if any).
            ObjectHandle<C2DTransformExtras> transformExtras = entity.GetComponent<C2DTransformExtras>();

            // The 2D transform extras component is optional. A null or invalid handle leaves the
            // facing unchanged.
            if (transformExtras != null && transformExtras.ReferenceIsValid)
            {
                transformExtras.Ref.FacingDirection = setDirection;
            }

            base.OnEnter(context);
        }

        public override void OnUpdate(RootScriptingContext context)
        {
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;

            CRigidBody body = entity.GetComponent<CRigidBody>().Ref;
            Vector3 velocity = body.Velocity;

            //Get the current Maximum Speed
            float currentMovementMax = MoveInDirectionSpeed.Evaluate(context);
            float currentAcceleration = MoveInDirectionAcceleration.Evaluate(context);
            Vector2 setDirection = MoveDirection.Evaluate(context);

            // The direction is not normalized here, so its length scales the push. With
            // acceleration 1, a direction of (2, 0) adds 2 to X each update, while the default (1,
            // 0) adds 1.
            velocity += new Vector3(setDirection.X, setDirection.Y, 0.0f) * currentAcceleration;

            // The limit applies to the whole vector, including the body's existing Y and Z.
            // Example with the defaults: velocity (3, 0, 0) plus (1, 0, 0) gives length 4, which
            // is not above 4, so it stays. On the next update (5, 0, 0) exceeds 4 and becomes (1,
            // 0, 0) * 4 = (4, 0, 0).
            if (velocity.Length() > currentMovementMax)
            {
                velocity.Normalize();
                velocity *= currentMovementMax;
            }

            // The capped velocity replaces the body's velocity outright, so this state fully owns
            // the body's motion while it runs.
            body.Velocity = velocity;

            // Update our facing direction for our entity's 2D transform extras (if any).
            ObjectHandle<C2DTransformExtras> transformExtras = entity.GetComponent<C2DTransformExtras>();

            // The facing is refreshed every update, so a direction evaluator that changes over
            // time also turns the entity.
            if (transformExtras != null && transformExtras.ReferenceIsValid)
            {
                transformExtras.Ref.FacingDirection = setDirection;
            }

            base.OnUpdate(context);
        }
    }
}
