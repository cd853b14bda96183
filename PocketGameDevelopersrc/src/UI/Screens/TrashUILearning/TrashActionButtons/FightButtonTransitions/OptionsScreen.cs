using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.FightButtonTransitions
{
    /// <summary>
    /// Panel holding the move list for one action; it is placed as a child of a freshly activated
    /// UIScreen.
    /// </summary>
    public class OptionsScreen : UIControl
    {
        IAssetCacheSystem AssetCashe;


        /// <summary>
        /// Returns a new instance of the OptionsScreen for an action button.
        /// </summary>
        /// <param name="buttonName">The name of the action button that opened the screen.</param>
        /// <param name="systemProvider">An object that provides access to
        /// base game systems.</param>
        /// <param name="parentVM">The Parent View Model.</param>
        public OptionsScreen(string buttonName, ISystemProvider systemProvider, TrashModel1 parentVM)
            : base(systemProvider)
        {
            AssetCashe = systemProvider.GetSystem<IAssetCacheSystem>();
            IFilePathSystem filePathSystem = systemProvider.GetSystem<IFilePathSystem>();

            // Set the Layout Width and Height for the Options Screen.
            X = 0.5f;
            Y = 0.5f;
            Height = 0.5f;
            Width = 0.3f;
            BackgroundSkinColor = Color.SlateGray;
            UIStyleVariant = 3;

            // create the model and give it the buttonname
            OptionsModel model = new OptionsModel(buttonName, systemProvider, parentVM);


            // Create a panel to display a list of option buttons.
            OptionButtonPanel optionButtons = new OptionButtonPanel(systemProvider);
            optionButtons.DataContext = model;

            
            AddChild(optionButtons);


        }

        


    }
}
