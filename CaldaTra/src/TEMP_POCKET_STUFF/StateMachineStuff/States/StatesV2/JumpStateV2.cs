/*
 * Jump state with three float properties after the default animation: height, movement booster and
 * fall speed, in slots 1 to 3. On entry it evaluates all three values and registers a Jump
 * behavior in the Enter group, plus Falling and JumpStop behaviors in the Update group. It then
 * calls base, which plays the animation and runs Jump once; the two Update behaviors run on each
 * update after that.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ExecutionGraphs.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using System.Collections.Generic;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StatesV2
{
    public class JumpStateV2 : CompiledAnimatedScriptBaseStateV2
    {
        private EditableExecNodeOutputWrapper jumpHeightWrapper;
        private EditableExecNodeOutputWrapper jumpMovementBoosterWrapper;
        private EditableExecNodeOutputWrapper jumpFallSpeedWrapper;

        public JumpStateV2(ISystemProvider systemProvider) : base(systemProvider) { }

        public JumpStateV2(ExecutionGraph execGraph, ISystemProvider systemProvider) : base(execGraph, systemProvider) { }

        public JumpStateV2(uint stateId, SafeLoadAssetReference<ExecutionGraph> ExecutionGraph, List<EditableExecNodeOutputWrapper> properties, ISystemProvider systemProvider) : base(stateId, ExecutionGraph, properties, systemProvider) 
        {
            // A loaded list must keep the slot order that InitializeProperties creates, because
            // these indices are fixed.
            jumpHeightWrapper = Properties[1];
            jumpMovementBoosterWrapper = Properties[2];
            jumpFallSpeedWrapper = Properties[3];
        }

        #region Serialization
        protected override void InitializeProperties()
        {
            base.InitializeProperties();

            // These are added after base has placed Default Animation at index 0, so they land at
            // indices 1, 2 and 3.
            jumpHeightWrapper = new EditableExecNodeOutputWrapper("Jump Height", typeof(float));
            jumpMovementBoosterWrapper = new EditableExecNodeOutputWrapper("Jump Movement Booster", typeof(float));
            jumpFallSpeedWrapper = new EditableExecNodeOutputWrapper("Jump Fall Speed", typeof(float));

            Properties.Add(jumpHeightWrapper);
            Properties.Add(jumpMovementBoosterWrapper);
            Properties.Add(jumpFallSpeedWrapper);
        }
        #endregion

        public override void OnEnter(StateGraphV2 stateGraph, RootScriptingContext context)
        {
            float currentJumpHeight;
            // Values are read once per entry, so a change in the bound node during the jump takes
            // effect only on the next entry.
            jumpHeightWrapper.TryGetNodeOutput<float>(stateGraph, this, context, out currentJumpHeight);

            float currentJumpMovementBooster;
            jumpMovementBoosterWrapper.TryGetNodeOutput<float>(stateGraph, this, context, out currentJumpMovementBooster);

            float currentJumpFallSpeed;
            jumpFallSpeedWrapper.TryGetNodeOutput<float>(stateGraph, this, context, out currentJumpFallSpeed);

            Jump jumpEnterBehavior = new Jump(currentJumpHeight);
            AddBehavior(Behavior.Group.Enter, jumpEnterBehavior, context);


            // Falling is added before JumpStop, so Falling runs first on each update.
            Falling jumpUpdateBehavior = new Falling(currentJumpMovementBooster, currentJumpFallSpeed);
            AddBehavior(Behavior.Group.Update, jumpUpdateBehavior, context);

            JumpStop jumpStopBehavior = new JumpStop();
            AddBehavior(Behavior.Group.Update, jumpStopBehavior, context);

            // Base is called last so that the behaviors above already exist when the Enter group
            // runs.
            base.OnEnter(stateGraph, context);
        }
    }
}
