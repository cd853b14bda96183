/*
 * Combines two conditions so that the check passes only when both pass, and hands the same input
 * system to each of them.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    public class AndCondition : Condition
    {
        Condition ConditionA { get; set; }
        Condition ConditionB { get; set; }

        public AndCondition(Condition conditionA, Condition conditionB)
        {
            ConditionA = conditionA;
            ConditionB = conditionB;
        }

        public override bool CheckCondition(IInputSystem Input)
        {
            // `&&` short-circuits, so ConditionB is evaluated only when ConditionA is true;
            // anything ConditionB does during its check is skipped when ConditionA fails.
            if (ConditionA.CheckCondition(Input) && ConditionB.CheckCondition(Input))
            {
                return true;
                
            }
            return false;
        }
    }
}
