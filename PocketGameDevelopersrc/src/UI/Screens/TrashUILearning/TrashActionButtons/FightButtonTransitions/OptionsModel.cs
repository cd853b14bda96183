using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.FightButtonTransitions
{
    /// <summary>
    /// Represents the view model for an options screen.
    /// </summary>
    public class OptionsModel : BasePropertyChangeNotifier
    {
        private ISystemProvider SystemProvider;
        /// <summary>
        /// Gets the ScreenManager for the options screen.
        /// </summary>
        public ScreenManager ScreenManager
        {
            get;
            private set;
        }

        private NotifyingList<OptionButtonModel> allActions; 
        public NotifyingList<OptionButtonModel> AllActions
        {
            get { return allActions; }
            set { allActions = value; NotifyPropertyChange("AllActions"); }
        }


        // get options for a buttonName screen
        public OptionsModel(string buttonName, ISystemProvider systemProvider, TrashModel1 parentVM)
        {
            // The list is built once here; later changes to the option tables do not reach a
            // screen that is already open.
            AllActions = OptionPanelData.GetData(buttonName, systemProvider, parentVM);
            
        }
    }


}
