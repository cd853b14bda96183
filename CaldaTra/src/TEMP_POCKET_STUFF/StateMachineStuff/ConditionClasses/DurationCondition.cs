/*
 * Condition that records a duration kind (a timer or time spent in a state), a state and a length
 * in seconds; its check ignores these values and the input, and returns false.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    public class DurationCondition : Condition
    {
        public enum DurationToCheck
        {
            Timer,
            TimeInState
        }

        DurationToCheck CheckingFor { get; set; }

        State TheState { get; set; }

        float TimeInSeconds { get; set; }

        private float Timer;

        private bool TimerStarted = false;

        /// <summary>
        /// Arguments are stored unchanged, with no range check, so zero or negative seconds are
        /// accepted.
        /// </summary>
        public DurationCondition(DurationToCheck checkingFor, State theState, float timeInSeconds)
        {
            TheState = theState;
            TimeInSeconds = timeInSeconds;
            CheckingFor = checkingFor;
        }

        public override bool CheckCondition(IInputSystem Input)
        {
            return false;
        }
    }
}
