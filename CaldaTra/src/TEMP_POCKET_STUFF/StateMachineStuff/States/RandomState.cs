using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States
{
    /// <summary>
    /// Helpers that pick the next state at random.
    /// </summary>
    public static class RandomState
    {
        // your goal should just be to return the new state
        public static State AllStates(State state, List<State> States)
        {
            // grab a random state from the list
            Random rand = new Random();
            // The upper bound is exclusive, so index runs from 0 to Count - 1. An empty list
            // leaves no valid index to read.
            int index = rand.Next(0, States.Count);

            // if the state is not the same as the states
            if(States[index] != state)
            {
                return States[index];
            }
           
            // if index is above zero then return the state at one index below
            if(index > 0)
            {
                // When the pick equals the current state, the neighbour below it is taken. With a
                // single-entry list that is the current state, this step falls through and the
                // current state is kept.
                return States[index - 1];
            }
            // in any other circumstance return the next state
            return index + 1 < States.Count ? States[index + 1] : state;
        }

        public static State SpecificStates(params State[] list)
        {
            // select a random index from the list of states passed in
            Random rand = new Random();
            // Every entry has the same chance of being picked, and duplicates in the list raise
            // their odds. An empty list makes the read below throw.
            int index = rand.Next(0, list.Length);

            return list[index];
        }
    }
}
