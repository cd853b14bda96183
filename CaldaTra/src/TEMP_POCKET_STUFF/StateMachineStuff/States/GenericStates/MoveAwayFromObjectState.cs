/*
 * Defines a state with two editable float evaluators, a maximum speed and an acceleration, which
 * it evaluates on entry to build a MoveToObject. The wrappers come either from
 * InitializeProperties, which creates constants of 4 and 1 and appends them after the base class's
 * properties, or from positions 1 and 2 of a supplied list, so both paths depend on the same
 * order.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using System.Collections.Generic;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.Evaluators;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    /// <summary>
    /// Builds a MoveToObject from the speed and acceleration on enter but does not keep or register
    /// it.
    /// </summary>
    public class MoveAwayFromObjectState : CompiledScriptBaseState
    {
        public const string PropertyNameMoveAwayFromObjectStateMaxSpeed = "MoveAwayFromObjectState Max Speed";
        private EditableEvaluatorWrapper maxSpeedMoveAwayFromObjectStateWrapper;

        public const string PropertyNameMoveAwayFromObjectStateAcceleration = "MoveAwayFromObjectState Acceleration";
        private EditableEvaluatorWrapper accelerationMoveAwayFromObjectStateWrapper;

        /// <summary>
        /// Both getters cast the stored evaluator to IEvaluator&lt;float&gt;, so reading one whose
        /// wrapper holds an evaluator of another type throws InvalidCastException.
        /// </summary>
        public IEvaluator<float> MoveAwayFromObjectSpeed => (IEvaluator<float>)maxSpeedMoveAwayFromObjectStateWrapper.Evaluator;
        public IEvaluator<float> MoveAwayFromObjectSAcceleration => (IEvaluator<float>)accelerationMoveAwayFromObjectStateWrapper.Evaluator;


        public MoveAwayFromObjectState()
            : base()
        {
        }

        /// <summary>
        /// Takes already built properties instead of creating defaults; the list must hold the max
        /// speed at index 1 and the acceleration at index 2, the order InitializeProperties
        /// produces.
        /// </summary>
        public MoveAwayFromObjectState(uint stateId, List<EditableEvaluatorWrapper> properties)
            : base(stateId, properties)
        {
            // Cache references to the properties for fast access.
            maxSpeedMoveAwayFromObjectStateWrapper = Properties[1];
            accelerationMoveAwayFromObjectStateWrapper = Properties[2];
        }

        protected override void InitializeProperties()
        {
            // Runs before the Adds so the base class's entries come first, ahead of the two added
            // below.
            base.InitializeProperties();
            // Both wrappers are created with the display name "Speed".
            maxSpeedMoveAwayFromObjectStateWrapper = new EditableEvaluatorWrapper("Speed", typeof(float),
                new ConstantEvaluator<float>(4.0f));
            accelerationMoveAwayFromObjectStateWrapper = new EditableEvaluatorWrapper("Speed", typeof(float),
                new ConstantEvaluator<float>(1.0f));
            Properties.Add(maxSpeedMoveAwayFromObjectStateWrapper);
            Properties.Add(accelerationMoveAwayFromObjectStateWrapper);
        }

        public override void OnEnter(RootScriptingContext context)
        {
            // Base enter runs first here, unlike the V2 states that add their behaviour before it.
            base.OnEnter(context);
            // Speed is the first constructor argument and acceleration the second; each is
            // evaluated once per entry against the current context.
            MoveToObject moveToObject = new MoveToObject(MoveAwayFromObjectSpeed.Evaluate(context),
                MoveAwayFromObjectSAcceleration.Evaluate(context));
        }
    }
}
