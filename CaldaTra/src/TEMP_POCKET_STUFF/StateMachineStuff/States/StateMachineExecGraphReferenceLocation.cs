using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States
{
    /// <summary>
    /// Whether the graph reference points at the current state's graph or at the state machine's
    /// own graph.
    /// </summary>
    public enum StateMachineExecGraphReferenceLocation
    {
        CurrentState,
        StateGraph,

        // The other version's names for a node tree kept in the from-state's own graph.
        CurrentStates = CurrentState,
        THIS_NODE = CurrentState,
        FromResultValueFloat = CurrentState,
    }
}
