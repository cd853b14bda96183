/*
 * Abstract base that groups input-driven conditions; it adds no members to Condition.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    abstract class InputCondition : Condition
    {
    }
}
