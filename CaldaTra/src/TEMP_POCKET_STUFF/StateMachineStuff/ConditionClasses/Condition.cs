/*
 * Abstract base for every state machine condition: one boolean check against the input system.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    public abstract class Condition
    {
        public abstract bool CheckCondition(IInputSystem Input);
    }
}
