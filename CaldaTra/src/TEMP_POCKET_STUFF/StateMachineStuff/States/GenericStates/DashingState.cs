/*
 * A state type whose constructor takes an entity handle but does not read it; all it does is
 * construct a Dash behavior with the argument 1 and hold it in a local variable.
 */
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.Engine.Physics;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    public class DashingState : State
    {
        public DashingState(EntityBase entityHandle)
        {
            Dash d = new Dash(1);
        }
    }
}
