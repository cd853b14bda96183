using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.Engine.Entities;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.Scripting.ScriptingContexts;
using System.Numerics;
using CaldaTra.Scripting.ExecutionGraphs;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    /// <summary>
    /// Builds a Falling behaviour in the constructor without keeping it, and the entity argument is
    /// not used.
    /// </summary>
    class FallingState : CompiledScriptBaseState
    {
        public FallingState(EntityBase entityHandle)
        {
            Falling falling = new Falling(1f, 3.0f);
        }
    }
}
