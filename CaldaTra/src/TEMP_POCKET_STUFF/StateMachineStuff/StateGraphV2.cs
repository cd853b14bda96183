/*
 * Holds a state graph: its states, the condition-based transitions between them, and a reference
 * to an execution graph. States are kept both in a list and by id. Transitions are kept in three
 * views: a list, a lookup by id, and groups keyed by source state id. Every add and delete updates
 * all views together so they stay in step. State ids and transition ids come from separate
 * counters that start at 1 and advance by one per add, with 0 meaning unassigned. The add, delete
 * and loading paths pick an initial state whenever states exist, and the graph is turned into a
 * SurrogateStateGraphV2 for serialization.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    public class StateGraphV2 : ISerializableReferenceAsset, ISerializableTransformSource<SurrogateStateGraphV2>
    {
        public const uint UnassignedStateId = 0;
        public const uint FirstStateId = 1;


        public uint NextStateId { get; set; } = FirstStateId;
        public StateV2 InitialState { get; set; }
        public SafeLoadAssetReference<ExecutionGraph> ExecutionGraph { get; set; }

        public List<StateV2> AllStates { get; set; }
        public Dictionary<uint, StateV2> StatesById { get; set; }


        /// <summary>
        /// Transition ids use the same starting value as state ids but are counted separately, so a
        /// state and a transition can share a number.
        /// </summary>
        public uint NextTransitionId { get; set; } = FirstStateId;
        public List<ConditionToTransitionStateV2> AllTransitions { get; set; }
        public Dictionary<uint, ConditionToTransitionStateV2> TransitionsById { get; set; }
        /// <summary>
        /// Keyed by the FromState id. A key is dropped once its list becomes empty, so a missing
        /// key means the state has no outgoing transitions.
        /// </summary>
        public Dictionary<uint, List<ConditionToTransitionStateV2>> TransitionsByFromState { get; set; }




        public ulong SerializedAssetId { get; set; }
        public ISystemProvider OriginSystemProvider { get; private set; }

        public StateGraphV2(ISystemProvider systemProvider)
        {
            OriginSystemProvider = systemProvider;

            StatesById = new Dictionary<uint, StateV2>();
            AllStates = new List<StateV2>();

            AllTransitions = new List<ConditionToTransitionStateV2>();
            TransitionsById = new Dictionary<uint, ConditionToTransitionStateV2>();
            TransitionsByFromState = new Dictionary<uint, List<ConditionToTransitionStateV2>>();
        }

        public StateGraphV2(ExecutionGraph executionGraph, ISystemProvider systemProvider) : this(systemProvider)
        {
            ExecutionGraph = new SafeLoadAssetReference<ExecutionGraph>(executionGraph, systemProvider);
        }

        /// <summary>
        /// Rebuilds a graph from saved data. StatesById, AllTransitions and TransitionsById are
        /// derived here from the given states and per-state transition lists.
        /// </summary>
        public StateGraphV2(uint nextStateId, uint initialStateId, SafeLoadAssetReference<ExecutionGraph> executionGraph,
            List<StateV2> allStates, uint nextTransitionId, Dictionary<uint, List<ConditionToTransitionStateV2>> transitionsByFromState,
            ISystemProvider systemProvider)
        {
            NextStateId = nextStateId;

            OriginSystemProvider = systemProvider;

            StatesById = new Dictionary<uint, StateV2>();

            ExecutionGraph = executionGraph;

            // The list is copied, so later adds and deletes leave the caller's list unchanged.
            AllStates = new List<StateV2>(allStates);

            for (int i = 0; i < AllStates.Count; i++)
            {
                StateV2 state = AllStates[i];

                // Because this uses the indexer, a later state with a repeated id replaces the
                // earlier one in the lookup while both stay in AllStates.
                StatesById[state.StateId] = state;
            }

            NextTransitionId = nextTransitionId;

            AllTransitions = new List<ConditionToTransitionStateV2>();
            TransitionsById = new Dictionary<uint, ConditionToTransitionStateV2>();
            // Copying the dictionary copies only its entries. The lists inside are still the
            // caller's lists, so AddNewTransition and DeleteTransition edit them in place.
            TransitionsByFromState = new Dictionary<uint, List<ConditionToTransitionStateV2>>(transitionsByFromState);

            // AllTransitions is built only from these per-state lists, and null lists are skipped.
            foreach (KeyValuePair<uint, List<ConditionToTransitionStateV2>> kvp in TransitionsByFromState)
            {
                List<ConditionToTransitionStateV2> transitionsFromThisState = kvp.Value;

                if (transitionsFromThisState != null)
                {
                    for (int i = 0; i < transitionsFromThisState.Count; i++)
                    {
                        ConditionToTransitionStateV2 transition = transitionsFromThisState[i];

                        AllTransitions.Add(transition);
                        TransitionsById[transition.TransitionId] = transition;
                    }
                }
            }

            // Falls back to the first state when the saved initial id is not found. With no
            // states, InitialState stays null.
            if (!StatesById.TryGetValue(initialStateId, out StateV2 foundInitialState))
            {
                if (AllStates.Count > 0)
                {
                    foundInitialState = AllStates[0];
                }
            }

            InitialState = foundInitialState;
        }




        public void AddState(StateV2 toAdd)
        {
            // Any id the state already had is overwritten. Example: with NextStateId at 3, the
            // state gets id 3 and the counter moves to 4.
            toAdd.StateId = NextStateId;
            NextStateId++;

            AllStates.Add(toAdd);
            StatesById[toAdd.StateId] = toAdd;

            if (InitialState == null) //the initial state is null, so this just became the first state ever, make it the initial state
            {
                InitialState = toAdd;
            }
        }

        public void DeleteState(StateV2 toDelete)
        {
            // Deleting is ignored when one or no states remain, so the last state is never
            // removed.
            if (AllStates.Count > 1)
            {
                if (InitialState == toDelete)
                {
                    // Example: with states [A, B, C], A initial and A being deleted, A is
                    // AllStates[0], so B becomes the initial state.
                    InitialState = AllStates[0] != toDelete ? AllStates[0] : AllStates[1];
                }

                // Transitions are removed before the state, so none is left pointing at a missing
                // id. StateMachineV2 looks transition targets up in StatesById, and a missing id
                // there throws.
                List<ConditionToTransitionStateV2> allToDelete = GetTransitionsForDeleteState(toDelete);
                foreach (ConditionToTransitionStateV2 t in allToDelete)
                {
                    DeleteTransition(t);
                }

                AllStates.Remove(toDelete);
                StatesById.Remove(toDelete.StateId);
            }
        }

        public List<ConditionToTransitionStateV2> GetTransitionsForDeleteState(StateV2 toDelete)
        {
            // A separate list is returned so DeleteTransition can remove items from AllTransitions
            // while the caller loops over this copy. Changing a collection that is being
            // enumerated throws.
            List<ConditionToTransitionStateV2> transitionsToReturn = new List<ConditionToTransitionStateV2>();
            foreach(ConditionToTransitionStateV2 t in AllTransitions)
            {
                // Matches both outgoing and incoming transitions, including ones that lead back to
                // the same state.
                if(t.FromState == toDelete.StateId || t.ToState == toDelete.StateId)
                {
                    if (!transitionsToReturn.Contains(t))
                    {
                        transitionsToReturn.Add(t);
                    }
                }
            }
            return transitionsToReturn;
        }

        public void DeleteTransition(ConditionToTransitionStateV2 transition)
        {
            AllTransitions.Remove(transition);
            TransitionsById.Remove(transition.TransitionId);

            // Keys of emptied lists are collected and removed after the loop, because removing
            // from a dictionary while enumerating it throws.
            List<uint> toDeleteAllThoseLists = new List<uint>();

            foreach (KeyValuePair<uint, List<ConditionToTransitionStateV2>> kvp in TransitionsByFromState)
            {
                List<ConditionToTransitionStateV2> value = kvp.Value;

                if (value != null)
                {
                    List<ConditionToTransitionStateV2> toRemove = new List<ConditionToTransitionStateV2>();
                    for (int i = 0; i < value.Count; i++)
                    {
                        ConditionToTransitionStateV2 t = value[i];
                        // Matching is by TransitionId, not by reference, so every entry carrying
                        // the same id is removed.
                        if (t.TransitionId == transition.TransitionId)
                        {
                            toRemove.Add(t);
                        }

                    }

                    foreach(ConditionToTransitionStateV2 t in toRemove)
                    {
                        value.Remove(t);
                    }
                }
                // Null lists are dropped along with emptied ones.
                if (value == null || value.Count == 0)
                {
                    toDeleteAllThoseLists.Add(kvp.Key);
                }
            }

            foreach(uint i in toDeleteAllThoseLists)
            {
                TransitionsByFromState.Remove(i);
            }
        }

        /// <summary>
        /// Only ToState changes. Transitions are grouped by source state, so no lookup needs
        /// updating. The new state is not checked against StatesById.
        /// </summary>
        public void retargetTransition(ConditionToTransitionStateV2 transition, StateV2 newToState)
        {
            transition.ToState = newToState.StateId;
        }

        public ConditionToTransitionStateV2 AddNewTransition(StateV2 fromState, StateV2 toState,
            StateMachineExecGraphReferenceLocation graphLocation, uint nodeId, uint outputIndex)
        {
            return AddNewTransition(fromState.StateId, toState.StateId, graphLocation, nodeId, outputIndex);
        }

        public ConditionToTransitionStateV2 AddNewTransition(uint fromStateId, uint toStateId, StateMachineExecGraphReferenceLocation graphLocation, uint nodeId, uint outputIndex)
        {
            bool foundFromState = StatesById.ContainsKey(fromStateId);
            bool foundToState = StatesById.ContainsKey(toStateId);

            // Both ends must belong to this graph. Otherwise null is returned and the transition
            // counter stays unchanged.
            if (!foundFromState || !foundToState)
            {
                return null;
            }
            else
            {
                ConditionToTransitionStateV2 t = new ConditionToTransitionStateV2(NextTransitionId, fromStateId, toStateId, graphLocation, nodeId, outputIndex);
                NextTransitionId++;

                AllTransitions.Add(t);
                // Unlike the indexer, Add throws ArgumentException if the id is already present.
                TransitionsById.Add(t.TransitionId, t);

                List<ConditionToTransitionStateV2> existingTransitionsFromState = null;


                // A key mapped to null is treated like a missing key and given a fresh list.
                if (!TransitionsByFromState.TryGetValue(fromStateId, out existingTransitionsFromState) || existingTransitionsFromState == null)
                {
                    existingTransitionsFromState = new List<ConditionToTransitionStateV2>();
                    TransitionsByFromState[fromStateId] = existingTransitionsFromState;
                }
                existingTransitionsFromState.Add(t);

                return t;
            }
        }

        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
            
        }

        public void HandleAssetUnloaded()
        {
            
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {

        }

        public SurrogateStateGraphV2 TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SurrogateStateGraphV2(this, serializationContext);
        }

        /// <summary>
        /// Untyped interface version; it delegates to the typed one.
        /// </summary>
        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return TransformToSerializableTyped(serializationContext);
        }
    }
}
