/*
 * Holds the view model behind the battle screen's row of action buttons. It builds one
 * BaseActionButtonModel for each action and exposes them through a notifying list, which the
 * action panel binds to by the property name "AllActions". Each item gets the same system provider
 * and parent model, so any button that is clicked can open its options screen against the shared
 * screen model.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper;
using PocketGameDeveloper.src.UI.Screens.TrashUILearning;
using PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons;
using PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.FightButtonTransitions;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons
{
    public class ActionButtonModel : BasePropertyChangeNotifier
    {
        private ISystemProvider SystemProvider;
        private NotifyingList<BaseActionButtonModel> allActions;
        private TrashModel1 ParentVM { get; set; }



        public NotifyingList<BaseActionButtonModel> AllActions
        {
            get { return allActions; }
            // The string passed to NotifyPropertyChange must match the binding path "AllActions"
            // so that bound panels see the list being replaced.
            set { allActions = value; NotifyPropertyChange("AllActions"); }
        }

        public ActionButtonModel(ISystemProvider systemProvider, TrashModel1 parentVM)
        {
            ParentVM = parentVM;

            AllActions = new NotifyingList<BaseActionButtonModel>();
            BaseActionButtonModel fightModel = new BaseActionButtonModel("Fight", systemProvider, parentVM);
            AllActions.Add(fightModel);

            BaseActionButtonModel magicModel = new BaseActionButtonModel("Magic", systemProvider, parentVM);
            AllActions.Add(magicModel);

            BaseActionButtonModel itemModel = new BaseActionButtonModel("Items", systemProvider, parentVM);
            AllActions.Add(itemModel);

            BaseActionButtonModel runModel = new BaseActionButtonModel("Run", systemProvider, parentVM);
            AllActions.Add(runModel);
        }


    }
}
