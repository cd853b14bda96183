/*
 * An animated V2 state that reads speed, acceleration and direction from execution graph node
 * outputs once, when the state is entered. It then registers a GroundMovement behavior built from
 * those values in the Update group. Unlike the evaluator-based states, these values stay fixed for
 * the whole activation and are not read again on each update.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StatesV2
{
    public class MoveInDirectionStateV2 : CompiledAnimatedScriptBaseStateV2
    {
        /// <summary>
        /// Slots that expose Move Speed, Acceleration and Direction as editable node outputs.
        /// InitializeProperties creates them, and the saved-list constructor takes them from
        /// indexes 1 to 3, which must follow that Add order.
        /// </summary>
        private EditableExecNodeOutputWrapper moveInDirectionOnGroundSpeedWrapper;
        private EditableExecNodeOutputWrapper moveInDirectionOnGroundAccelerationWrapper;
        private EditableExecNodeOutputWrapper moveDirectionWrapper;

        public MoveInDirectionStateV2(ISystemProvider systemProvider)
            : base(systemProvider)
        {
        }

        public MoveInDirectionStateV2(ExecutionGraph execGraph, ISystemProvider systemProvider)
            : base(execGraph, systemProvider)
        {
        }

        public MoveInDirectionStateV2(
            uint stateId,
            SafeLoadAssetReference<ExecutionGraph> ExecutionGraph,
            System.Collections.Generic.List<EditableExecNodeOutputWrapper> properties,
            ISystemProvider systemProvider)
            : base(stateId, ExecutionGraph, properties, systemProvider)
        {
            // Cache references to the properties for fast access.
            moveInDirectionOnGroundSpeedWrapper = Properties[1];
            moveInDirectionOnGroundAccelerationWrapper = Properties[2];
            moveDirectionWrapper = Properties[3];
        }

        protected override void InitializeProperties()
        {
            base.InitializeProperties();
            moveInDirectionOnGroundSpeedWrapper = new EditableExecNodeOutputWrapper("Move Speed", typeof(float));
            Properties.Add(moveInDirectionOnGroundSpeedWrapper);
            moveInDirectionOnGroundAccelerationWrapper = new EditableExecNodeOutputWrapper("Acceleration", typeof(float));
            Properties.Add(moveInDirectionOnGroundAccelerationWrapper);
            moveDirectionWrapper = new EditableExecNodeOutputWrapper("Direction", typeof(Microsoft.Xna.Framework.Vector2));
            Properties.Add(moveDirectionWrapper);
        }

        public override void OnEnter(StateGraphV2 stateGraph, RootScriptingContext context)
        {
            // The three outputs are resolved against the given state graph and this state, and
            // their values are copied into locals.
            moveInDirectionOnGroundSpeedWrapper.TryGetNodeOutput(stateGraph, this, context, out float speed);
            moveInDirectionOnGroundAccelerationWrapper.TryGetNodeOutput(stateGraph, this, context, out float accel);
            moveDirectionWrapper.TryGetNodeOutput(stateGraph, this, context, out Microsoft.Xna.Framework.Vector2 dir);

            // A new GroundMovement is built on every entry. Because it holds the values read
            // above, changing the graph outputs later does not affect an activation already in
            // progress.
            GroundMovement move = new GroundMovement(speed, accel, dir);
            AddBehavior(Behavior.Group.Update, move, context);
            base.OnEnter(stateGraph, context);
        }
    }
}
