/*
 * Holds a state machine's states and the conditional transitions between them, keyed by ids from
 * two counters that start at 1 so that 0 can mean unassigned. States are kept in a list and an id
 * map. Transitions are kept in a list, an id map and a map from each source state id to its
 * outgoing transitions. The add and delete methods keep these indexes in step, so edits should go
 * through them rather than the public collections. The second constructor rebuilds a graph from
 * saved data.
 */
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    // not extendable by user
    public class StateGraph : ISerializableReferenceAsset, ISerializableTransformSource<SurrogateStateGraph>
    {
        public const uint UnassignedStateId = 0;
        public const uint FirstStateId = 1;
        
        public State InitialState { get; set; }
        /// <summary>
        /// Counter for the next state id; it only grows, so the id of a deleted state is never
        /// handed out again.
        /// </summary>
        public uint NextStateId { get; set; } = FirstStateId;
        public List<State> AllStates { get; set; }
        public Dictionary<uint, State> StatesById { get; set; }

        public uint NextTransitionId { get; set; } = ConditionToTransitionState.FirstTransitionId;
        public List<ConditionToTransitionState> AllTransitions { get; set; }
        public Dictionary<uint, ConditionToTransitionState> TransitionsById { get; set; }
        public Dictionary<uint, List<ConditionToTransitionState>> TransitionsByFromState { get; set; }

        public ulong SerializedAssetId { get; set; }
        public ISystemProvider OriginSystemProvider { get; private set; }

        public StateGraph(ISystemProvider systemProvider)
        {
            OriginSystemProvider = systemProvider;
            // all states for ease of delete and traversal
            StatesById = new();
            AllStates = new();
            // all transitions for ease of delete and reference
            AllTransitions = new();
            TransitionsById = new();
            // also reverse lookups
            TransitionsByFromState = new();
        }

        // for loading it up during serialization
        public StateGraph(uint nextStateId, uint initialStateId, List<State> allStates, uint nextTransitionId,
            Dictionary<uint, List<ConditionToTransitionState>> transitionsByFromState, ISystemProvider systemProvider)
        {
            // Restoring the counter keeps new states from reusing a saved id.
            NextStateId = nextStateId;
            OriginSystemProvider = systemProvider;

            StatesById = new();
            AllStates = new(allStates);
            for (int i = 0; i < AllStates.Count; i++)
            {
                State thisState = AllStates[i];
                // If two saved states share an id, the later one wins in the map while both stay
                // in the list.
                StatesById[thisState.StateId] = thisState;
            }

            NextTransitionId = nextTransitionId;
            AllTransitions = new();
            TransitionsById = new();
            // The dictionary is copied, but its inner lists are the same objects as in the
            // argument.
            TransitionsByFromState = new(transitionsByFromState);
            // AllTransitions and TransitionsById are rebuilt only from the per-source lists, so
            // the graph knows a transition only if it is filed under some source state; null lists
            // are skipped.
            foreach (var tfs in TransitionsByFromState)
            {
                var adjState = tfs.Value;
                if (adjState != null)
                {
                    for (int i=0; i<adjState.Count; i++)
                    {
                        var adj = adjState[i];
                        AllTransitions.Add(adj);
                        TransitionsById[adj.TransitionId] = adj;
                    }
                }
            }

            // When the saved initial id is missing, the first listed state is used; with no
            // states, TryGetValue leaves foundInitial null, so InitialState stays null.
            if(!StatesById.TryGetValue(initialStateId, out State foundInitial))
            {
                // if we can't find it, set the initial state to the first available state....if we can...
                if(AllStates.Count > 0)
                {
                    foundInitial = AllStates[0];
                }
            }
            InitialState = foundInitial;
        }

        public void AddState(State toAdd)
        {
            // Any id the state already had is overwritten: with NextStateId at 3, the state gets 3
            // and the counter moves to 4.
            toAdd.StateId = NextStateId;
            NextStateId++;
            AllStates.Add(toAdd);
            StatesById[toAdd.StateId] = toAdd;

            // The first state added to an empty graph becomes the initial state.
            if(InitialState == null)
            {
                InitialState = toAdd;
            }
            
        }

        public void DeleteState(State toDelete)
        {
            // With one state or none the call does nothing, so this method never removes a graph's
            // last state.
            if(AllStates.Count > 1)
            {
                if (InitialState == toDelete)
                {
                    // Picks the first other state in list order: with [A, B, C], deleting initial
                    // A makes B initial, and deleting initial B makes A initial.
                    InitialState = AllStates[0] == toDelete ? AllStates[1] : AllStates[0];
                }

                // Collecting first avoids removing from AllTransitions while enumerating it, which
                // throws InvalidOperationException.
                var transitionsToDelete = GetTransitionsForDeleteState(toDelete);
                foreach(var trans in transitionsToDelete)
                {
                    DeleteTransition(trans);
                }
                                
                AllStates.Remove(toDelete);
                StatesById.Remove(toDelete.StateId);
            }
        }

        public List<ConditionToTransitionState> GetTransitionsForDeleteState(State toDelete)
        {
            List<ConditionToTransitionState> toRemove = new();
            foreach (var transition in AllTransitions)
            {
                // Both incoming and outgoing transitions match, including ones that loop back to
                // the same state; the Contains check keeps each transition object in the result
                // only once.
                if (transition.FromState == toDelete.StateId || transition.ToState == toDelete.StateId)
                {
                    if (!toRemove.Contains(transition))
                    {
                        toRemove.Add(transition);
                    }
                }
            }
            return toRemove;
        }

        public void DeleteTransition(ConditionToTransitionState transition)
        {
            AllTransitions.Remove(transition);
            TransitionsById.Remove(transition.TransitionId);
            // Keys are removed after the loop, because changing a Dictionary while enumerating it
            // throws.
            List<uint> toRemove = new();
            foreach (var kvp in TransitionsByFromState)
            {
                uint key = kvp.Key;
                List<ConditionToTransitionState> transitions = kvp.Value;
                // a from state can have multiple transition states that match.
                if (transitions != null)
                {
                    List<ConditionToTransitionState> inner_toRemove = new();
                    for (int i = 0; i < transitions.Count; i++)
                    {
                        var thisTransition = transitions[i];
                        // Matching is by TransitionId, so every entry with that id is removed from
                        // every source list.
                        if (thisTransition.TransitionId == transition.TransitionId)
                        {
                            inner_toRemove.Add(thisTransition);
                        }
                    }
                    foreach (var trans in inner_toRemove)
                    {
                        transitions.Remove(trans);
                    }
                }
                // remove from the other dictionary..
                if (transitions == null || transitions.Count == 0)
                {
                    toRemove.Add(kvp.Key);
                }
            }

            foreach (var toRem in toRemove)
            {
                TransitionsByFromState.Remove(toRem);
            }
        }

        public void retargetTransition(ConditionToTransitionState transition, State newToState)
        {
            // Only ToState changes; the indexes are keyed by id and by source state, so they stay
            // valid.
            transition.ToState = newToState.StateId;
        }

        public ConditionToTransitionState AddNewTransition(IEvaluator<bool> condition, State fromState, State toState)
        {
            return AddNewTransition(condition, fromState.StateId, toState.StateId);
        }

        public ConditionToTransitionState AddNewTransition(IEvaluator<bool> condition, uint fromStateId, uint toStateId)
        {
            bool fromStateExists = StatesById.ContainsKey(fromStateId);
            bool toStateExists = StatesById.ContainsKey(toStateId);
            // Returns null without using up an id when either state is not in the graph.
            if (!fromStateExists || !toStateExists)
            {
                return null;
            }

            ConditionToTransitionState newTransition = new(condition, NextTransitionId, fromStateId, toStateId);
            NextTransitionId++;

            AllTransitions.Add(newTransition);
            // Add, unlike the indexer, throws ArgumentException if this id is already in the map.
            TransitionsById.Add(newTransition.TransitionId, newTransition);

            List<ConditionToTransitionState> transitionList = null;
            // A missing key and a null list slot both get a fresh list.
            if(!TransitionsByFromState.TryGetValue(fromStateId, out transitionList) || transitionList == null)
            {
                transitionList = new List<ConditionToTransitionState>();
                TransitionsByFromState[fromStateId] = transitionList;
            }
            transitionList.Add(newTransition);

            return newTransition;
        }

        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        { }
        public void HandleAssetUnloaded()
        { }
        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        { }

        public SurrogateStateGraph TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new(this, serializationContext);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return TransformToSerializableTyped(serializationContext);
        }
    }
}
