/*
 * Builds a tab strip of two buttons above a list of the current animations. Its view model turns a
 * click on the Zoom button into a toggle of the zoom panel on the parent model. The panel reads
 * the animation collection through the view model's ParentVM, so that parent must be set before
 * the panel is constructed.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;


namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    public class AnimationTabPanel : UIControl
    {
        public AnimationTabPanel(AniamtionTabPanelVM model, ISystemProvider systemProvider) : base(systemProvider)
        {
            var animationsButtonText = new TextBlock(systemProvider);
            animationsButtonText.Text = " Animations";
            animationsButtonText.TextVerticalJustfication = VerticalAlignment.Center;

            var animationsButton = new Button(systemProvider);
            // Each button is .4 of the width, starting at .05 and .5, which leaves a .05 gap
            // between them. Their .125 height matches the Y offset of the list below.
            animationsButton.X = .05f;
            animationsButton.Width = .4f;
            animationsButton.Height = .125f;
            // The Animations button shares style variant 1 and the 245 grey with the list panel.
            // The Zoom button uses variant 3 instead.
            animationsButton.UIStyleVariant = 1;
            animationsButton.BackgroundSkinColor = new Color(245, 245, 245);
            animationsButton.AddChild(animationsButtonText);
            AddChild(animationsButton);

            var zoomButtonText = new TextBlock(systemProvider);
            zoomButtonText.Text = " Zoom       ";
            zoomButtonText.TextVerticalJustfication = VerticalAlignment.Center;

            var zoomButton = new Button(systemProvider);
            zoomButton.Height = .125f;
            zoomButton.Width = .4f;
            zoomButton.UIStyleVariant = 3;
            zoomButton.X = .5f;
            zoomButton.AddChild(zoomButtonText);
            // The handler is named only as a string, so renaming AnimationTabButtom_ButtonClicked
            // on the view model means changing this text too.
            zoomButton.AddEventBinding(new SimpleEventBinding("AnimationTabButtom_ButtonClicked", "ButtonClicked", systemProvider));
            AddChild(zoomButton);

            AnimationsPanel widgetStack = new AnimationsPanel(model.ParentVM.CurrentAnimationsCollection, systemProvider);
            widgetStack.X = 0;
            widgetStack.Y = .125f;
            widgetStack.UIStyleVariant = 1;
            widgetStack.BackgroundSkinColor = new Color(245, 245, 245);
            // The same collection is passed to the constructor and is also set as the data
            // context.
            widgetStack.DataContext = model.ParentVM.CurrentAnimationsCollection;
            AddChild(widgetStack);
        }
    }
    public class AniamtionTabPanelVM : BasePropertyChangeNotifier
    {
        public ClickableImagePanelModel ParentVM { get; private set; }
        public AniamtionTabPanelVM(ClickableImagePanelModel parentVM)
        {
            ParentVM = parentVM;
        }
        public void AnimationTabButtom_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            ParentVM.toggleZoomPanel();
        }
    }
}
