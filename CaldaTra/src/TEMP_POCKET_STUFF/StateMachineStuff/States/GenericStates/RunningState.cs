/*
 * Declares a compiled-script running state that adds no properties or behavior of its own; both
 * constructors and OnUpdate simply defer to the base class.
 */
using CaldaTra.Scripting;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    public class RunningState : CompiledScriptBaseState
    {
        //Constructor and Initialization:
        public RunningState() : base() { }

        public RunningState(uint stateId, List<EditableEvaluatorWrapper> properties) : base(stateId, properties) {  }

        public override void OnUpdate(RootScriptingContext context)
        {
            base.OnUpdate(context);
        }
    }
}
