/*
 * Lays out the sprite editor's zoom controls: a clickable frame showing the current frame image,
 * with a black square marking the zoomed selection, a zoom level spinner built with 1 and 4, and a
 * reset button. Apart from this fixed layout, everything comes from bindings and event bindings
 * resolved against the data context, which ZoomTabPanel sets to a ZoomPanelVm. Clicks on the frame
 * and on the reset button reach that view model's ChangePositionClick and ResetClicked.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.UI;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets;

using PocketGameDeveloper.src.UI.Screens.Components;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;

using Color = Microsoft.Xna.Framework.Color;


namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    public class ZoomPanel : UIControl,IUITemplateSelector
    {
        private ClickableImagePanelModel model;
        /// <summary>
        /// Builds no children; only the other constructor produces the zoom layout.
        /// </summary>
        public ZoomPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
           
        }

        public ZoomPanel(ClickableImagePanelModel model , ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            
            // The frame is 0.9 wide at X 0.05, so it is centred with 0.05 margins. Its height uses
            // aspect-ratio-based scalars, so Height 0.9 is not a plain fraction of this panel's
            // height.
            Button zoomFrame = new Button(systemProvider);
            zoomFrame.UIStyleVariant = (int) ScreenElementVariant.Hover;
            zoomFrame.Width = 0.9f;
            zoomFrame.HeightType = DimensionType.AspectRatioBasedScalars;
            zoomFrame.Height = 0.9f;
            zoomFrame.X = 0.05f;
            zoomFrame.Y = 0.105f;
            zoomFrame.AddEventBinding(new SimpleEventBinding("ChangePositionClick","ButtonClicked", systemProvider));
            AddChild(zoomFrame);
            
            SpriteImagePanel frameImage = new SpriteImagePanel(systemProvider);
            frameImage.AddBinding(new DataBinding("SpriteImagePanelSpriteImage","FrameImage", systemProvider));
            zoomFrame.AddChild(frameImage);
            
            // The selection marker is a child of the frame, so its bound position and size are
            // relative to the frame. Width and height both come from ZoomSelectionSize, which
            // keeps it square. With the view model defaults (0, 0, size 1), it covers the whole
            // frame.
            UIControl zoomPanel = new UIControl(systemProvider);
            zoomPanel.UIStyleVariant = (int)ScreenElementVariant.NormalBackground;
            zoomPanel.BackgroundSkinColor = Color.Black;
            zoomPanel.HeightType = DimensionType.AspectRatioBasedScalars;
            zoomPanel.AddBinding(new DataBinding("UIXPosition", "ZoomSelectionX", systemProvider));
            zoomPanel.AddBinding(new DataBinding("UIYPosition", "ZoomSelectionY", systemProvider));
            zoomPanel.AddBinding(new DataBinding("UIWidth", "ZoomSelectionSize", systemProvider));
            zoomPanel.AddBinding(new DataBinding("UIHeight", "ZoomSelectionSize", systemProvider));
            zoomFrame.AddChild(zoomPanel);
            
            TextBlock sizeText = new TextBlock(systemProvider);
            sizeText.Text = "Zoom Level";
            sizeText.Height = 0.1f;
            sizeText.Y = 0.8f;
            AddChild(sizeText);
            
            // The label and spinner share the row at Y 0.8, 0.1 high.
            IntPropertyEditorPanel zoomSelect = new IntPropertyEditorPanel(systemProvider,1,4);
            zoomSelect.Height = 0.1f;
            zoomSelect.Y = 0.8f;
            AddChild(zoomSelect);
            
            // The binding is two-way, so a value picked on the spinner is written back to
            // DesiredZoom. That is the zoom a click on the frame then passes on.
            var DesiredZoomUnitPanelBinding = new DataBinding("IntPropertyEditorPanel_SpinnerValue", "DesiredZoom", systemProvider);
            DesiredZoomUnitPanelBinding.BindMode = BindingMode.TwoWay;
            DesiredZoomUnitPanelBinding.TwoWaySyncMode = TwoWayBindingSyncMode.SourceToTarget;
            zoomSelect.AddBinding(DesiredZoomUnitPanelBinding);
            
            
            // The button is square (its width is relative to its height, both 0.1) and sits on the
            // row below the spinner, from Y 0.9 to the bottom.
            Button reset = new Button(systemProvider);
            reset.Height = 0.1f;
            reset.WidthType = DimensionType.RelativeToHeight;
            reset.Width = 0.1f;
            reset.AddEventBinding(new SimpleEventBinding("ResetClicked","ButtonClicked", systemProvider));
            reset.Y = 0.9f;
            
            AddChild(reset);

            var test =
                systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_undo");
            SpriteImagePanel resetIcon = new SpriteImagePanel(test, systemProvider);
            reset.AddChild(resetIcon);
        }



        /// <summary>
        /// Returns a new empty control for any data context.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
           return new UIControl(systemProvider);
        }

        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);
        }
    }
}
