/*
 * Condition that passes once the public Count field reaches CheckNum; nothing in this class
 * changes Count.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    public class SpecificValueCondition : Condition
    {
        public int Count = 0;

        int CheckNum { get; set; }

        public SpecificValueCondition(int checkNum)
        {
            CheckNum = checkNum;
        }

        public override bool CheckCondition(IInputSystem Input)
        {
            // Inclusive: with CheckNum 3, a Count of 3 passes and 2 fails; a CheckNum of 0 or less
            // passes from the start.
            if(Count >= CheckNum)
            {
                return true;
            }
            return false;
        }
    }
}
