/*
 * Defines a state that, on each entry, evaluates a maximum speed and an acceleration from editable
 * float evaluators and passes them to a new MoveToObject. Default constants of 4 and 1 are
 * appended after the base class's properties, and the list-taking constructor reads the same two
 * wrappers back from positions 1 and 2.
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
    public class MoveTowardsObjectState : CompiledScriptBaseState
    {
        public const string PropertyNameMoveTowardsObjectStateMaxSpeed = "MoveTowardsObjectState Max Speed";
        private EditableEvaluatorWrapper moveTowardsObjectSpeedWrapper;

        public const string PropertyNameMoveTowardsObjectStateAcceleration = "MoveTowardsObjectState Acceleration";
        private EditableEvaluatorWrapper moveTowardsObjectAccelerationWrapper;

        /// <summary>
        /// These expose only getters, and the cast assumes each wrapper still holds a float
        /// evaluator, as the typeof(float) in InitializeProperties declares; any other evaluator
        /// type throws on read.
        /// </summary>
        public IEvaluator<float> MoveTowardsObjectSpeed => (IEvaluator<float>)moveTowardsObjectSpeedWrapper.Evaluator;
        public IEvaluator<float> MoveTowardsObjectAcceleration => (IEvaluator<float>)moveTowardsObjectAccelerationWrapper.Evaluator;

        public MoveTowardsObjectState()
            : base()
        {
        }

        public MoveTowardsObjectState(uint stateId, List<EditableEvaluatorWrapper> properties)
            : base(stateId, properties)
        {
            // Cache references to the properties for fast access.
            moveTowardsObjectSpeedWrapper = Properties[1];
            // Reordering the two Add calls in InitializeProperties would swap which value each
            // getter returns for lists built in that order.
            moveTowardsObjectAccelerationWrapper = Properties[2];
        }

        protected override void InitializeProperties()
        {
            base.InitializeProperties();
            // Defaults: top speed 4 and acceleration 1.
            moveTowardsObjectSpeedWrapper = new EditableEvaluatorWrapper("Speed", typeof(float),
                new ConstantEvaluator<float>(4.0f));
            moveTowardsObjectAccelerationWrapper = new EditableEvaluatorWrapper("Acceleration", typeof(float),
                new ConstantEvaluator<float>(1.0f));
            Properties.Add(moveTowardsObjectSpeedWrapper);
            Properties.Add(moveTowardsObjectAccelerationWrapper);
        }

        public override void OnEnter(RootScriptingContext context)
        {
            // Base enter runs before the behaviour is built.
            base.OnEnter(context);
            // The speed evaluator's result is the first MoveToObject argument and the
            // acceleration's result is the second; both are read only at entry.
            MoveToObject moveToObject = new MoveToObject(MoveTowardsObjectSpeed.Evaluate(context),
                MoveTowardsObjectAcceleration.Evaluate(context));
        }
    }
}
