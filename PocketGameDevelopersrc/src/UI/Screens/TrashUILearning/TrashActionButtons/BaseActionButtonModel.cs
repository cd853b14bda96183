using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.TrashUILearning;
using PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.FightButtonTransitions;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons
{
    /// <summary>
    /// View model for one top-level action. Clicking it opens an options screen listing the moves
    /// for that action.
    /// </summary>
    public class BaseActionButtonModel : BasePropertyChangeNotifier
    {
        protected ISystemProvider SystemProvider;
        private string actionName;

        private TrashModel1 ParentVM { get; set; }


        public string ActionName
        {
            get { return actionName; }
            set { actionName = value; NotifyPropertyChange("ActionName"); }
        }


        /// <summary>
        /// Returns a new instance of the BaseActionButtonModel
        /// </summary>
        /// <param name="name">Name of the button.</param>
        /// <param name="systemProvider"></param>
        /// <param name="parentVM">The Parent View Model.</param>
        public BaseActionButtonModel(string name, ISystemProvider systemProvider, TrashModel1 parentVM)
        {
            this.SystemProvider = systemProvider;
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            ActionName = name;
            ParentVM = parentVM;
        }

        /// <summary>
        /// Handles Pressed event for the Option buttons.
        /// </summary>
        public void ActionButton_Pressed(object sender, ScreenLocationPressedArgs e)
        {
            // Set the Option button color.
            Button option = (Button)sender;
            option.BackgroundSkinColor = Color.Cyan;
            option.UIStyleVariant = 1;
        }

        /// <summary>
        /// Handles Clicked event for the Option buttons.
        /// </summary>
        public void ActionButton_Clicked(object sender, ScreenLocationClickedArgs e)
        {
            // Set the Option button color.
            Button option = (Button)sender;
            option.BackgroundSkinColor = Color.White;
            option.UIStyleVariant = 2;

            // create options screen with button name
            OptionsScreen optionsScreen = new OptionsScreen(ActionName, SystemProvider, ParentVM);
            ObjectHandle<UIScreen> handle = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
            handle.Ref.AddChild(optionsScreen);


            ((UIControl)sender).ScreenManager.Ref.TransitionTo(handle, null, null);

        }

        
        public string GetCurrentAction()
        {
            return ActionName;
        }
    }
}
