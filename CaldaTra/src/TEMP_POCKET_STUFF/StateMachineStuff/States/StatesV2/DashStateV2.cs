/*
 * Declares an internal type with only a parameterless constructor and no members.
 */
namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StatesV2
{
    internal class DashStateV2
    {
        public DashStateV2()
        {
        }
    }
}
