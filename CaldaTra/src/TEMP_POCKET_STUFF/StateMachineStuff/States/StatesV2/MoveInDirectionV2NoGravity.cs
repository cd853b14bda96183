/*
 * An animated V2 state that, on entry, resolves speed, acceleration and direction from execution
 * graph node outputs and adds a MoveInDirectionNoGravity behavior built from them to the Update
 * group. Apart from the behavior type, the setup matches the ground-movement V2 state. The three
 * values are captured once per activation and are not read again afterwards.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StatesV2
{
    public class MoveInDirectionV2NoGravity : CompiledAnimatedScriptBaseStateV2
    {
        /// <summary>
        /// Node output slots for Move Speed, Acceleration and Direction. They are created in
        /// InitializeProperties or bound from a saved list, where indexes 1 to 3 must match the
        /// order in which they are added after the base entries.
        /// </summary>
        private EditableExecNodeOutputWrapper moveInDirectionOnGroundSpeedWrapper;
        private EditableExecNodeOutputWrapper moveInDirectionOnGroundAccelerationWrapper;
        private EditableExecNodeOutputWrapper moveDirectionWrapper;

        public MoveInDirectionV2NoGravity(ISystemProvider systemProvider)
            : base(systemProvider)
        {
        }

        public MoveInDirectionV2NoGravity(ExecutionGraph execGraph, ISystemProvider systemProvider)
            : base(execGraph, systemProvider)
        {
        }

        /// <summary>
        /// Rebuilds the state from saved data. The property list must already hold the base entries
        /// followed by the three slots, or the indexed reads below pick up the wrong wrappers.
        /// </summary>
        public MoveInDirectionV2NoGravity(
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
            // Each slot is evaluated in the context of this state and the given graph; the results
            // become constructor arguments for the behavior.
            moveInDirectionOnGroundSpeedWrapper.TryGetNodeOutput(stateGraph, this, context, out float speed);
            moveInDirectionOnGroundAccelerationWrapper.TryGetNodeOutput(stateGraph, this, context, out float accel);
            moveDirectionWrapper.TryGetNodeOutput(stateGraph, this, context, out Microsoft.Xna.Framework.Vector2 dir);

            // A new behavior instance is created on every entry, so re-entering the state captures
            // the current graph outputs instead of reusing earlier values.
            MoveInDirectionNoGravity move = new MoveInDirectionNoGravity(speed, accel, dir);
            AddBehavior(Behavior.Group.Update, move, context);
            base.OnEnter(stateGraph, context);
        }
    }
}
