/*
 * View model for ZoomTabPanel whose only behaviour is passing an Animations tab click on to the
 * parent model's toggleZoomPanel.
 */
using CaldaTra.Structures;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    public class ZoomTabPanelVM : BasePropertyChangeNotifier
    {
        public ClickableImagePanelModel ParentVM { get; private set; }
        
        public ZoomTabPanelVM(ClickableImagePanelModel parentVM)
        {
            ParentVM = parentVM;
        }
        
        public void AnimationTabButtom_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            ParentVM.toggleZoomPanel();
        }
    }
}
