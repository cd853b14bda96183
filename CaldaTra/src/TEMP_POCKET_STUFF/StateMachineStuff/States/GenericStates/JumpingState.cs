/*
 * Declares a state with three read-only float evaluators for jump height, air control booster and
 * maximum fall speed, each paired with a property-name constant. The getters cast the wrapper's
 * evaluator, and the constructor takes an entity handle but assigns none of the wrappers.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.Scripting.Evaluators;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    public class JumpingState : State
    {
        //Editable Properties
        public const string PropertyNameJumpingStateHeight = "JumpingState Height";
        /// <summary>
        /// Declared next to PropertyNameJumpingStateHeight; nothing in this class links the two.
        /// </summary>
        private EditableEvaluatorWrapper jumpHeightWrapper;
        public IEvaluator<float> JumpHeight
        {
            get { return (IEvaluator<float>)jumpHeightWrapper.Evaluator; }
        }
        public const string PropertyNameJumpingStateAirControlBooster = "JumpingState Air Control Booster";
        private EditableEvaluatorWrapper jumpMovementBoosterWrapper;
        public IEvaluator<float> JumpMovementBooster
        {
            get { return (IEvaluator<float>)jumpMovementBoosterWrapper.Evaluator; }
        }
        public const string PropertyNameJumpingStateMaxFallSpeed = "JumpingState Max Fall Speed";
        private EditableEvaluatorWrapper jumpFallSpeedWrapper;
        public IEvaluator<float> JumpFallSpeed
        {
            get { return (IEvaluator<float>)jumpFallSpeedWrapper.Evaluator; }
        }

        public JumpingState(EntityBase entityHandle)
        {
        }
    }
}
