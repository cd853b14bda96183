using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using System.Collections.Generic;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    // extendable by user
    public class StateMachine
    {
        // entity owning, presumably really only used as the context, or a view into the game world
        public EntityBase Entity;
        ISystemProvider systemProvider;

        public State CurrentState;
        public State PreviousState;
        public StateGraph LoadedStateGraph;
        private RootScriptingContext thisMachineContext;

        public StateMachine(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
        }

        /// <summary>
        /// Loading builds a fresh scripting context, so nothing carries over from a previously
        /// loaded graph. The context is created before entering the initial state because OnEnter
        /// reads from it.
        /// </summary>
        public void LoadStateGraph(EntityBase entity, StateGraph toLoad)
        {
            // the state machine instance has its own context linked to it,
            // which prevents cross contamination and keeps ownership clear

            LoadedStateGraph = toLoad;
            thisMachineContext = new RootScriptingContext(systemProvider);
            thisMachineContext.AddContext(new EntityScriptingContext(systemProvider));
            // The entity has to be set before any state is entered, because GoToState and the
            // behaviours read it from this context.
            thisMachineContext.Context<EntityScriptingContext>().Entity = entity;
            thisMachineContext.AddContext(new GameScriptingContext(systemProvider));
            thisMachineContext.AddContext(new StateMachineScriptingContext(systemProvider));

            State initState = toLoad.InitialState;
            // If the graph has no states, this leaves the machine idle; Update does nothing while
            // CurrentState is null.
            if (initState != null)
            {
                GoToState(initState);
            }
            
            // This is cleared after entering so that the first state never reports a previous
            // state, even when a state from an earlier graph was exited.
            PreviousState = null;
        }

        private void GoToState(State desiredState)
        {
            // The old state exits first so that its exit behaviours run before the per-state
            // context is reset.
            if (CurrentState != null)
            {
                CurrentState.OnExit(thisMachineContext);
            }

            PreviousState = CurrentState;
            CurrentState = desiredState;

            // This reset happens before OnEnter so the new state starts with fresh per-state data.
            // The position is only recorded when the entity has a valid transform.
            thisMachineContext.Context<StateMachineScriptingContext>().ResetForNewState();
            EntityBase entity = thisMachineContext.Context<EntityScriptingContext>().Entity;
            var xform = entity.GetComponent<CTransform>();
            if(xform != null && xform.ReferenceIsValid)
            {
                thisMachineContext.Context<StateMachineScriptingContext>().StateInitialPosition = xform.Ref.Position;
            }

            CurrentState.OnEnter(thisMachineContext);
        }

        /// <summary>
        /// Does nothing until a graph with an initial state is loaded. Transitions are checked
        /// before OnUpdate, so a state that was just entered gets its first update in the same
        /// frame.
        /// </summary>
        public void Update(GameTime time)
        {
            if (LoadedStateGraph != null && CurrentState != null)
            {
                // track the passage of time between calls to update
                float elapsedTime = thisMachineContext.Context<StateMachineScriptingContext>().CurrentStateDurationInSeconds;
                // This accumulates time spent in the current state. For example, 0.5 plus a 0.016
                // second frame gives 0.516. The ResetForNewState call in GoToState is what
                // restarts it.
                thisMachineContext.Context<StateMachineScriptingContext>().CurrentStateDurationInSeconds = elapsedTime + (float)time.ElapsedGameTime.TotalSeconds;

                List<ConditionToTransitionState> stateTransitions = null;
                // A state with no outgoing transitions has no entry in this map and simply stays
                // where it is.
                if (LoadedStateGraph.TransitionsByFromState.TryGetValue(CurrentState.StateId, out stateTransitions))
                {
                    // do a check of the current conditions to see if we should change state
                    CheckConditionsForStateChange(stateTransitions);
                }

                // all the checks run BEFORE the actual update of the state, in line with
                // other update patterns in this engine
                CurrentState.OnUpdate(thisMachineContext);
            }
        }

        /// <summary>
        /// Transitions are tested in list order, which is the order they were added, so when
        /// several conditions are true the earliest one wins. At most one transition happens per
        /// update.
        /// </summary>
        private void CheckConditionsForStateChange(List<ConditionToTransitionState> StateTransitions)
        {
            for (int i = 0; i < StateTransitions.Count; i++)
            {
                bool result = StateTransitions[i].CheckCondition(thisMachineContext);
                if (result == true)
                {
                    // This indexer throws if ToState names a state that is not in the graph.
                    State transitionTo = LoadedStateGraph.StatesById[StateTransitions[i].ToState];
                    GoToState(transitionTo);
                    return; // we can only be in one state at a time, so once we find a transition we stop looking.
                }
            }
        }
    }
}
