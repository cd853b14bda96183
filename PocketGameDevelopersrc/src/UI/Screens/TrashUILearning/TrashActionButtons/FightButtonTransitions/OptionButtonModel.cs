using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.TrashUILearning;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.FightButtonTransitions
{
    /// <summary>
    /// View model for one move on an options screen, such as "Slice". Clicking it logs the move
    /// through TrashModel1 and returns to the battle screen.
    /// </summary>
    public class OptionButtonModel : BasePropertyChangeNotifier
    {
        protected ISystemProvider SystemProvider;

        private string optionName;

        private TrashModel1 ParentVM { get; set; }


        public string OptionName
        {
            get { return optionName; }
            set { optionName = value; NotifyPropertyChange("OptionName"); }
        }

        //name is button that created the screen 1 of 4 choices
        //each choice has a screen that holds actions
        //each action when pressed completes and sends action up to parentmodel
        public OptionButtonModel(string name, ISystemProvider systemProvider, TrashModel1 parentVM)
        {
            this.SystemProvider = systemProvider;
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            OptionName = name;
            ParentVM = parentVM;
        }

        /// <summary>
        /// Handles Pressed event for the Option buttons.
        /// </summary>
        public void OptionButton_Pressed(object sender, ScreenLocationPressedArgs e)
        {
            // Set the Option button color.
            Button option = (Button)sender;
            option.BackgroundSkinColor = Color.Aqua;
            option.UIStyleVariant = 1;
        }

        /// <summary>
        /// Handles Clicked event for the Option buttons.
        /// </summary>
        public void OptionButton_Clicked(object sender, ScreenLocationClickedArgs e)
        {

            // Set the Option button color.
            Button option = (Button)sender;
            option.BackgroundSkinColor = Color.White;
            option.UIStyleVariant = 2;

            // OptionName is the key CombatLogData uses to pick the message and damage, so option
            // names must match its case labels.
            ParentVM.AddLog(OptionName);
            ((UIControl)sender).ScreenManager.Ref.TransitionBack(null, null, true);
        }

    }


}
