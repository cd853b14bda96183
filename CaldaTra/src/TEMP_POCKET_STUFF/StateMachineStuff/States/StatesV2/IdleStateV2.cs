/*
 * Idle state whose constructors only pass through to the animated base. On entry it registers a
 * Stop behavior in the Enter group and then calls base, which starts the default animation and
 * runs that group. As a result, Stop runs once on each entry into the state.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using System.Collections.Generic;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StatesV2
{

    public class IdleStateV2 : CompiledAnimatedScriptBaseStateV2
    {
        public IdleStateV2(ISystemProvider systemProvider) : base(systemProvider) { }
        public IdleStateV2(ExecutionGraph execGraph, ISystemProvider systemProvider) : base(execGraph, systemProvider) { }
        public IdleStateV2(uint stateId, SafeLoadAssetReference<ExecutionGraph> ExecutionGraph, List<EditableExecNodeOutputWrapper> properties, ISystemProvider systemProvider) : base(stateId, ExecutionGraph, properties, systemProvider) { }

        public override void OnEnter(StateGraphV2 stateGraph, RootScriptingContext context)
        {
            // A new Stop is created on each entry; the earlier one was removed when OnExit cleared
            // the groups.
            Stop stopBehavior = new Stop();
            AddBehavior(Behavior.Group.Enter, stopBehavior, context);

            base.OnEnter(stateGraph, context);
        }

    }
}
