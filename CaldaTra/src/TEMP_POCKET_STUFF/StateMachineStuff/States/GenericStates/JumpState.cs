/*
 * Launches an entity into a jump when the state is entered, using editable Height and ForwardForce
 * values. Both values go through JumpMethods.getJumpVelocity. The forward part is signed by the
 * facing direction's X and added to the current horizontal velocity, while the vertical velocity
 * is replaced outright. base.OnEnter runs only after the velocity has been set.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.ForcedStates;
using Microsoft.Xna.Framework;
using CaldaTra.Scripting.Evaluators;
using System.Collections.Generic;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    public class JumpState : CompiledScriptBaseState
    {
        private EditableEvaluatorWrapper jumpHeightWrapper;
        public IEvaluator<float> JumpHeight
        {
            get { return (IEvaluator<float>)jumpHeightWrapper.Evaluator; }
            set { jumpHeightWrapper.Evaluator = value; }
        }

        private EditableEvaluatorWrapper jumpForwardForceWrapper;
        public IEvaluator<float> JumpForwardForce
        {
            get { return (IEvaluator<float>)jumpForwardForceWrapper.Evaluator; }
            set { jumpForwardForceWrapper.Evaluator = value; }
        }

        //Constructor and Initialization:
        public JumpState() : base() { }

        /// <summary>
        /// Reads Height from index 1 and ForwardForce from index 2, which matches the order
        /// InitializeProperties appends them after the base properties.
        /// </summary>
        public JumpState(uint stateId, List<EditableEvaluatorWrapper> properties) : base(stateId, properties)
        {
            jumpHeightWrapper = Properties[1];
            jumpForwardForceWrapper = Properties[2];
        }

        protected override void InitializeProperties()
        {
            base.InitializeProperties();

            // The defaults are constants: 2 for height and 1 for forward force.
            jumpHeightWrapper = new EditableEvaluatorWrapper(
                "Height",
                typeof(float),
                new ConstantEvaluator<float>(2));

            jumpForwardForceWrapper = new EditableEvaluatorWrapper(
                "ForwardForce",
                typeof(float),
                new ConstantEvaluator<float>(1));

            Properties.Add(jumpHeightWrapper);
            Properties.Add(jumpForwardForceWrapper);
        }

        //When entered, this will produce a jump in the respective direction the PlatformingCharacter is facing.
        public override void OnEnter(RootScriptingContext context)
        {
            EntityBase entityBase = context.Context<EntityScriptingContext>().Entity;

            CRigidBody rigidBody = entityBase.GetComponent<CRigidBody>().Ref;

            ObjectHandle<C2DTransformExtras> entityControlBase = entityBase.GetComponent<C2DTransformExtras>();

            float jumpHeight = JumpMethods.getJumpVelocity(JumpHeight.Evaluate(context));
            float jumpSpeed = JumpMethods.getJumpVelocity(JumpForwardForce.Evaluate(context));

            // A facing X of -1 flips the forward push; for example, a converted forward speed of 5
            // with facing -1 and a current X velocity of 2 gives 2 + (-5) = -3.
            jumpSpeed *= entityControlBase.Ref.FacingDirection.X;

            // Z velocity is kept, and Y is overwritten rather than added to.
            rigidBody.Velocity = new Vector3(rigidBody.Velocity.X + jumpSpeed, jumpHeight, rigidBody.Velocity.Z);

            base.OnEnter(context);
        }
    }
}
