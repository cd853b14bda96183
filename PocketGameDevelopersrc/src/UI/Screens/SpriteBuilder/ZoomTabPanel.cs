/*
 * Builds the zoom tab: a row of two tab buttons, Animations on the left and Zoom on the right,
 * with a ZoomPanel below whose data context is the parent model's zoomVM. Only the Animations tab
 * has a click binding. The Zoom tab uses the header style and the same light background as the
 * panel below it.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;


namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    public class ZoomTabPanel : UIControl
    {
        public ZoomTabPanel(ZoomTabPanelVM model, ISystemProvider systemProvider) : base (systemProvider)
        {
            #region Creating Column One Of panel
            //Animation Panel
            TextBlock AnimationText = new TextBlock(systemProvider);
            AnimationText.Text = " Animations";
            AnimationText.TextVerticalJustfication = VerticalAlignment.Bottom;



            // Tabs are 0.4 wide and 0.125 high, at X 0.05 and X 0.5, leaving a 0.05 gap between
            // them. The handler name matches ZoomTabPanelVM's method, which asks the parent to
            // toggle the zoom panel.
            Button AnimationButton = new Button(systemProvider);
            AnimationButton.X = 0.05f;
            AnimationButton.Width = 0.4f;
            AnimationButton.Height = 0.125f;
            AnimationButton.UIStyleVariant = (int) ScreenElementVariant.Standard;
            AnimationButton.AddEventBinding(new SimpleEventBinding("AnimationTabButtom_ButtonClicked","ButtonClicked", systemProvider));
            AnimationButton.AddChild(AnimationText);
            AddChild(AnimationButton);

            //Zoom Panel
            TextBlock ZoomText = new TextBlock(systemProvider);
            ZoomText.Text = " Zoom       ";
            ZoomText.TextVerticalJustfication = VerticalAlignment.Bottom;

            Button ZoomButton = new Button(systemProvider);
            ZoomButton.Height = 0.125f;
            ZoomButton.Width = 0.4f;
            ZoomButton.UIStyleVariant = (int)ScreenElementVariant.Header;
            ZoomButton.BackgroundSkinColor = new Color(245, 245, 245);
            ZoomButton.X = 0.5f;
            ZoomButton.AddChild(ZoomText);
            AddChild(ZoomButton);
            #endregion
            
            #region Create the Zoom control panel column 2.
            // Starts at Y 0.125, directly under the tab row. Its DataContext is set to zoomVM so
            // its bindings and click handlers resolve against ZoomPanelVm.
            ZoomPanel RenderIntervalEditing = new ZoomPanel(model.ParentVM,systemProvider);
            RenderIntervalEditing.Y = 0.125f;
            RenderIntervalEditing.DataContext = model.ParentVM.zoomVM;
            RenderIntervalEditing.BackgroundSkinColor = new Color(245, 245,245);
            AddChild(RenderIntervalEditing);
            
            #endregion
            
        }
    }
}
