using System.Collections.Generic;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.Engine.Entities;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.Scripting.ExecutionGraphs;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    /// <summary>
    /// State whose only work is to add a Stop behaviour on enter, bringing the character to rest.
    /// </summary>
    public class IdleState : CompiledScriptBaseState
    {
        public IdleState()
        {
        }

        public IdleState(uint stateId, System.Collections.Generic.List<EditableEvaluatorWrapper> properties)
            : base(stateId, properties)
        {
        }

        public override void OnEnter(RootScriptingContext context)
        {
            Stop stop = new Stop();
            // Stop goes in the enter group, not update, and is added before base.OnEnter so it is
            // registered when the base enter logic runs.
            AddBehavior(Behavior.Group.Enter, stop, context);
            base.OnEnter(context);
        }
    }
}
