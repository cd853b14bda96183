/*
 * Input condition that tests the sign of a named axis from the input mapping, or that both
 * joystick axes are at rest. A null input system makes every check return false, so the condition
 * stays false when no input is supplied.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses.InputConditions
{
    class AxisCondition : InputCondition
    {
        public enum AxisConditions
        {
            GreaterThanZero,
            LessThanZero,
            NoAxisInput
        }

        AxisConditions ConditionToCheck { get; set; }
        /// <summary>
        /// Axis name handed to Input.Mapping.GetAxisMap; only the two sign checks read it.
        /// </summary>
        string AxisToCheck { get; set; }

        public AxisCondition(AxisConditions conditionToCheck, string XorYAxis)
        {
            ConditionToCheck = conditionToCheck;
            AxisToCheck = XorYAxis;
        }

        public override bool CheckCondition(IInputSystem Input)
        {
            if (Input != null)
            {

                switch (ConditionToCheck)
                {
                    case AxisConditions.GreaterThanZero:
                        {
                            // Strictly positive: an axis value of exactly 0 fails both
                            // GreaterThanZero and LessThanZero.
                            if (Input.Mapping.GetAxisMap(AxisToCheck).GetAxisValue() > 0)
                            {
                                return true;
                            }
                            return false;
                        }

                    case AxisConditions.LessThanZero:
                        {
                            if (Input.Mapping.GetAxisMap(AxisToCheck).GetAxisValue() < 0)
                            {
                                return true;
                            }
                            return false;
                        }

                    case AxisConditions.NoAxisInput:
                        {
                            // Ignores AxisToCheck and reads the fixed "Joystick X" and "Joystick
                            // Y" maps; float equality is exact, so any nonzero value, however
                            // small, counts as input.
                            if (Input.Mapping.GetAxisMap("Joystick X").GetAxisValue() == 0 && Input.Mapping.GetAxisMap("Joystick Y").GetAxisValue() == 0)
                            {
                                return true;
                            }
                            return false;
                        }
                }
            }

            // Reached when Input is null or ConditionToCheck is none of the three enum values.
            return false;
        }
    }
}
