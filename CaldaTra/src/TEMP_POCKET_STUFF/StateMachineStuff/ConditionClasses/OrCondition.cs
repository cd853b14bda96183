/*
 * Combines two conditions so that the check passes when either one passes.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    public class OrCondition : Condition
    {
        Condition ConditionA { get; set; }
        Condition ConditionB { get; set; }

        public OrCondition(Condition conditionA, Condition conditionB)
        {
            ConditionA = conditionA;
            ConditionB = conditionB;
        }

        public override bool CheckCondition(IInputSystem Input)
        {
            // `||` short-circuits, so ConditionB is evaluated only when ConditionA is false; its
            // check is skipped whenever ConditionA passes.
            if (ConditionA.CheckCondition(Input) || ConditionB.CheckCondition(Input))
            {
                return true;

            }
            return false;
        }
    }
}
