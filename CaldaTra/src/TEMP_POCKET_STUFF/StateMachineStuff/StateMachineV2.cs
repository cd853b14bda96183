/*
 * Runs a loaded StateGraphV2 for one entity. LoadStateGraph builds a fresh root scripting context
 * holding entity, game and state machine contexts, then enters the graph's initial state. Update
 * is called each frame after that: it advances the state timer, follows the first transition whose
 * condition holds, and updates whichever state is current. GoToState performs every switch: it
 * exits the old state, resets the state machine context, records the entity's position and enters
 * the new state. Update does nothing until a graph with an initial state has been loaded.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    public class StateMachineV2
    {
        public EntityBase Entity;



        private ISystemProvider systemProvider;

        public StateV2 CurrentState;
        public StateV2 PreviousState;

        public StateGraphV2 LoadedStateGraph;

        /// <summary>
        /// Created anew on each LoadStateGraph call and shared by every state and transition check
        /// of that graph.
        /// </summary>
        private RootScriptingContext thisMachineContext;


        public StateMachineV2(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
        }

        public void LoadStateGraph(EntityBase entity, StateGraphV2 toLoad)
        {
            LoadedStateGraph = toLoad;

            thisMachineContext = new RootScriptingContext(this.systemProvider);
            thisMachineContext.AddContext(new EntityScriptingContext(systemProvider));
            thisMachineContext.Context<EntityScriptingContext>().Entity = entity;

            thisMachineContext.AddContext(new GameScriptingContext(systemProvider));
            thisMachineContext.AddContext(new StateMachineScriptingContext(systemProvider));

            StateV2 initialState = toLoad.InitialState;

            if (initialState != null)
            {
                GoToState(initialState);
            }

            // Cleared after entering the initial state, so a fresh load reports no previous state.
            PreviousState = null;
        }

        private void GoToState(StateV2 desiredState)
        {
            //have the current state exit itself, there is nothing left to do here
            if (CurrentState != null)
            {
                // Runs before the context reset below, so the old state still sees its own context
                // values while exiting.
                CurrentState.OnExit(LoadedStateGraph, thisMachineContext);
            }

            //move everything
            PreviousState = CurrentState;
            CurrentState = desiredState;

            //prepare the new context for the new state
            thisMachineContext.Context<StateMachineScriptingContext>().ResetForNewState();
            EntityBase thisEntity = thisMachineContext.Context<EntityScriptingContext>().Entity;

            ObjectHandle<CTransform> transformHandle = thisEntity.GetComponent<CTransform>();
            // StateInitialPosition is not set here when the entity has no valid transform.
            if (transformHandle != null && transformHandle.ReferenceIsValid)
            {
                thisMachineContext.Context<StateMachineScriptingContext>().StateInitialPosition = transformHandle.Ref.Position;
            }


            // The new state is entered last, after its context has been reset and its start
            // position recorded.
            CurrentState.OnEnter(LoadedStateGraph, thisMachineContext);
        }

        public void Update(GameTime time)
        {
            if (LoadedStateGraph != null && CurrentState != null)
            {
                float currentDuration = thisMachineContext.Context<StateMachineScriptingContext>().CurrentStateDurationInSeconds;
                // Example: 0.5 s so far plus a 16 ms frame gives 0.516 s.
                thisMachineContext.Context<StateMachineScriptingContext>().CurrentStateDurationInSeconds = currentDuration + (float) time.ElapsedGameTime.TotalSeconds;
                //check for state transition conditions
                List<ConditionToTransitionStateV2> StateTransitions = null;
                // No entry for the current state means it has no outgoing transitions, so no
                // conditions are checked.
                if (LoadedStateGraph.TransitionsByFromState.TryGetValue(CurrentState.StateId, out StateTransitions))
                {
                    CheckConditionsForStateChange(StateTransitions);
                }

                //then update the state if that didn't happen
                CurrentState.OnUpdate(LoadedStateGraph, thisMachineContext);
            }
        }

        private void CheckConditionsForStateChange(List<ConditionToTransitionStateV2> StateTransitions)
        {
            for (int i = 0; i < StateTransitions.Count; i++)
            {
                // Transitions are tested in list order and the first that passes wins, so earlier
                // transitions take priority.
                bool conditionMet = StateTransitions[i].CheckCondition(LoadedStateGraph, CurrentState, thisMachineContext);

                if (conditionMet)
                {
                    // The StatesById indexer throws KeyNotFoundException if ToState is not a state
                    // in this graph.
                    StateV2 desiredState = LoadedStateGraph.StatesById[StateTransitions[i].ToState];
                    GoToState(desiredState);
                    // Returning allows at most one switch per update. The OnUpdate call back in
                    // Update then runs on the newly entered state in the same frame.
                    return;
                }
            }
        }
    }
}
