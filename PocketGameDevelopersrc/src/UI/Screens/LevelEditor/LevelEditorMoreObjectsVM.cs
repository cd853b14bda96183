/*
 * Drives the back arrow on the level editor's more-objects screen. Pressing swaps in the pressed
 * arrow sprite. Clicking goes back to the previous screen with an intent tagged
 * OBJECT_PICKER_INPUT_ID.
 */
using CaldaTra.UI.Widgets;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.UI;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Systems;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    public class LevelEditorMoreObjectsVM : BasePropertyChangeNotifier
    {
        ISystemProvider systemProvider;

        public LevelEditorMoreObjectsVM(ISystemProvider systemProvider)
        {
            this.systemProvider=systemProvider;
        }

        public void BackArrowButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button s = (Button)sender;
            // Assumes the button's first child is the arrow image panel.
            SpriteImagePanel back_arrow = (SpriteImagePanel)s.Children[0];
            ObjectHandle<SpriteImage> img = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow_pressed");

            back_arrow.SpriteImage = img;
        }

        public void BackArrowButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Works for any UIControl sender, since only its screen manager is used.
            ScreenManager screenManager = ((UIControl)sender).ScreenManager.Ref;

            // The intent carries no data, so the receiver sees only the return code.
            var args = new TransitionIntent((int)LevelEditorPageConstants.OBJECT_PICKER_INPUT_ID, null);
            screenManager.TransitionBackReturningIntent(intent:args);
        }
    }
}
