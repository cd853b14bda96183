/*
 * Property-change view model that keeps only the State passed to its constructor.
 */
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
namespace CaldaTra.TEMP_POCKET_STUFF
{

    public class TEMP_POPUP_VM : BasePropertyChangeNotifier
    {

        State thisState;
        
        public TEMP_POPUP_VM(State state) => thisState = state;


    }
}
