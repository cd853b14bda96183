/*
 * Moves an entity along the ground in a configurable direction while the state is active. Three
 * editable evaluators (Speed, Acceleration and Direction) are either created with defaults or
 * restored from a saved list. OnEnter turns the entity's 2D facing toward the direction. Every
 * OnUpdate evaluates all three again, passes them to Movement.MoveGround, and then refreshes the
 * facing. Because the values are evaluated each update, evaluators that depend on the context can
 * change the motion from frame to frame.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.Evaluators;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    public class MoveInDirectionOnGroundOnGroundState : CompiledScriptBaseState
    {
        /// <summary>
        /// Wrappers behind the three public evaluator properties. Each getter casts the stored
        /// evaluator to the expected type, so a wrapper holding an evaluator of a different type
        /// makes the cast throw.
        /// </summary>
        private EditableEvaluatorWrapper moveInDirectionOnGroundSpeedWrapper;
        private EditableEvaluatorWrapper moveInDirectionOnGroundAccelerationWrapper;
        private EditableEvaluatorWrapper moveDirectionWrapper;

        public IEvaluator<float> MoveInDirectionOnGroundSpeed
        {
            get => (IEvaluator<float>)moveInDirectionOnGroundSpeedWrapper.Evaluator;
            set => moveInDirectionOnGroundSpeedWrapper.Evaluator = value;
        }

        public IEvaluator<float> MoveInDirectionOnGroundAcceleration
        {
            get => (IEvaluator<float>)moveInDirectionOnGroundAccelerationWrapper.Evaluator;
            set => moveInDirectionOnGroundAccelerationWrapper.Evaluator = value;
        }

        public IEvaluator<Vector2> MoveDirectionOnGround
        {
            get => (IEvaluator<Vector2>)moveDirectionWrapper.Evaluator;
            set => moveDirectionWrapper.Evaluator = value;
        }

        public MoveInDirectionOnGroundOnGroundState()
            : base()
        {
        }

        /// <summary>
        /// Indexes 1 to 3 must match the order in which InitializeProperties appends Speed,
        /// Acceleration and Direction after the base entries; a saved list in another order would
        /// bind the wrong values.
        /// </summary>
        public MoveInDirectionOnGroundOnGroundState(uint stateId, System.Collections.Generic.List<EditableEvaluatorWrapper> properties)
            : base (stateId, properties)
        {
            // Cache references to the properties for fast access.
            moveInDirectionOnGroundSpeedWrapper = Properties[1];
            moveInDirectionOnGroundAccelerationWrapper = Properties[2];
            moveDirectionWrapper = Properties[3];
        }

        protected override void InitializeProperties()
        {
            base.InitializeProperties();
            // Defaults are speed 4, acceleration 1 and direction (1, 0), which points along
            // positive X.
            moveInDirectionOnGroundSpeedWrapper = new EditableEvaluatorWrapper("Speed", typeof(float),
                new ConstantEvaluator<float>(4.0f));
            moveInDirectionOnGroundAccelerationWrapper = new EditableEvaluatorWrapper("Acceleration", typeof(float),
                new ConstantEvaluator<float>(1.0f));
            moveDirectionWrapper = new EditableEvaluatorWrapper("Direction", typeof(Vector2),
                new ConstantEvaluator<Vector2>(new Vector2(1.0f, 0.0f)));
            Properties.Add(moveInDirectionOnGroundSpeedWrapper);
            Properties.Add(moveInDirectionOnGroundAccelerationWrapper);
            Properties.Add(moveDirectionWrapper);
        }

        public override void OnEnter(RootScriptingContext context)
        {
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            Vector2 setDirection = MoveDirectionOnGround.Evaluate(context);

            // Update our facing direction for our entity's 2D transform extras (if any).
            ObjectHandle<C2DTransformExtras> transformExtras = entity.GetComponent<C2DTransformExtras>();

            // The component is optional. If the handle is null, or its reference is no longer
            // valid, the facing update is skipped and nothing throws here.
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
            float currentMovementMax = MoveInDirectionOnGroundSpeed.Evaluate(context);
            float currentAcceleration = MoveInDirectionOnGroundAcceleration.Evaluate(context);
            Vector2 setDirection = MoveDirectionOnGround.Evaluate(context);

            // The evaluated maximum speed, acceleration and direction go to Movement.MoveGround,
            // with 1 and null as its last two arguments. This method never writes the body's
            // velocity, so any change to the motion is left to that call.
            Movement.MoveGround(entity, currentMovementMax, currentAcceleration, setDirection, 1f, null);

            // Update our facing direction for our entity's 2D transform extras (if any).
            ObjectHandle<C2DTransformExtras> transformExtras = entity.GetComponent<C2DTransformExtras>();

            // The facing is set again after moving on each update, so a direction evaluator that
            // changes mid-state also turns the entity, not only the value captured at entry.
            if (transformExtras != null && transformExtras.ReferenceIsValid)
            {
                transformExtras.Ref.FacingDirection = setDirection;
            }

            base.OnUpdate(context);
        }
    }
}
