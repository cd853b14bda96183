/*
 * Holds one titled group of AssetPackVM entries for the new-object selection screen and passes a
 * chosen entry up to the NewObjectSelectModel that created it, which keeps the actual selection.
 */
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.ObjectCreationFlowScreens;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens
{
    public class ObjectCreationGroupVM : BasePropertyChangeNotifier
    {
        public NotifyingList<AssetPackVM> AvailableEntityTemplates { get { return availableEntityTemplates; } set { availableEntityTemplates = value; NotifyPropertyChange("AvailableEntityTemplates"); } }
        private NotifyingList<AssetPackVM> availableEntityTemplates;

        public string PanelTitle { get { return panelTitle; } set { panelTitle = value; NotifyPropertyChange("PanelTitle"); } }
        private string panelTitle;

        NewObjectSelectModel ParentVM;

        public ObjectCreationGroupVM(string title, NewObjectSelectModel parentVM)
        {
            ParentVM = parentVM;
            // Starts with an empty list, so the owner fills it after construction, and each Add is
            // then reported through the notifying list.
            AvailableEntityTemplates = new NotifyingList<AssetPackVM>();
            PanelTitle = title;
        }

        public void setCurrentSelected(AssetPackVM currentVM)
        {
            // Only forwards the entry, so choosing items in different groups all updates the one
            // selection the parent holds.
            ParentVM.setCurrentSelected(currentVM);
        }
    }
}
