/*
 * Inverts a wrapped condition, passing the same input through to it.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    public class NotCondition : Condition
    {
        Condition ConditionCheck { get; set; }

        public NotCondition(Condition condition)
        {
            ConditionCheck = condition;   
        }

        public override bool CheckCondition(IInputSystem Input)
        {
            // The wrapped condition is not checked for null at construction, so a null one throws
            // here on the first check.
            if(ConditionCheck.CheckCondition(Input) == false)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
