/*
 * Input condition that asks the input mapping whether one of two mapped buttons was pressed or
 * released. A and AReleased query the button named "PGDA", while B and BReleased query "PGDB",
 * calling Pressed() or Released() on it. A null input system, or an enum value outside the four
 * members, makes the check return false.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses.InputConditions
{
    class ButtonCondition : InputCondition
    {
        public enum Buttons
        {
            A,
            B,
            AReleased,
            BReleased
        }

        /// <summary>
        /// Fixed in the constructor, so each instance tests exactly one button state.
        /// </summary>
        Buttons ConditionToCheck { get; set; }

        public ButtonCondition(Buttons conditionToCheck)
        {
            ConditionToCheck = conditionToCheck;

        }

        public override bool CheckCondition(IInputSystem Input)
        {
            if (Input != null)
            {

                switch (ConditionToCheck)
                {
                    case Buttons.A:
                        {
                            // The meaning of Pressed() and Released() belongs to the input
                            // mapping; this class forwards their result unchanged.
                            if (Input.Mapping.GetButton("PGDA").Pressed())
                            {
                                return true;
                            }

                            return false;
                        }

                    case Buttons.AReleased:
                        {
                            if (Input.Mapping.GetButton("PGDA").Released())
                            {
                                return true;
                            }

                            return false;
                        }
                    case Buttons.B:
                        {
                            if (Input.Mapping.GetButton("PGDB").Pressed())
                            {
                                return true;
                            }

                            return false;
                        }

                    case Buttons.BReleased:
                        {
                            if (Input.Mapping.GetButton("PGDB").Released())
                            {
                                return true;
                            }

                            return false;
                        }
                }
            }

            return false;
        }
    }
}
