/*
 * Builds the sprite editor's horizontal frame strip: an add-frame button on the left and a
 * horizontally scrolling stack whose items come from the data context's AnimationFrames. The panel
 * acts as its own item template, so the stack calls ConstructForData to build a bound button for
 * each frame. A context menu with one settings button sits inside the scrolled content. The menu
 * and its holder control are handed to the animation model so it can place and show them.
 * SetAnimation swaps in another model, rewires these references and makes the new model the data
 * context.
 */
using PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class SpriteEditorFramePanel : UIControl, IUITemplateSelector
    {
        IAssetCacheSystem assetCache;
        SpriteEditorAnimationModel animationModel;

        UIControl measurmentForContextMenu;
        ContextMenuPanel contextMenu;
        StackPanel mainFrameStack;

        public SpriteEditorFramePanel(SpriteEditorAnimationModel animationModel, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.animationModel = animationModel;
            // ConstructUI reads systemProvider from the base class and writes the menu references
            // into animationModel, so the model has to be stored before this call.
            ConstructUI();
        }

        private void ConstructUI()
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            Button newFrameButton = new Button(systemProvider);

            newFrameButton.WidthType = DimensionType.SquarePeg;
            newFrameButton.Width = .9f;
            newFrameButton.Height = .9f;
            newFrameButton.Y = .025f;
            newFrameButton.UIStyleVariant = 3;
            // The handlers are named by string, so renaming AddFrameAtEnd or
            // NewAnimationButton_ButtonPressed on the handling side needs the same change here.
            newFrameButton.AddEventBinding(new SimpleEventBinding("AddFrameAtEnd", "ButtonClicked", systemProvider));
            newFrameButton.AddEventBinding(new SimpleEventBinding("NewAnimationButton_ButtonPressed", "ButtonPressed", systemProvider));

            ObjectHandle<SpriteImage> newImageHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");
            SpriteImagePanel plusIconPanel = new SpriteImagePanel(newImageHandle, systemProvider);
            plusIconPanel.UIStyleVariant = 0;
            plusIconPanel.Width = .5f;
            plusIconPanel.Height = .5f;
            plusIconPanel.X = .2f;
            plusIconPanel.Y = .2f;
            newFrameButton.AddChild(plusIconPanel);

            TextBlock addFrame = new TextBlock(systemProvider);
            addFrame.TextVerticalJustfication = VerticalAlignment.Center;
            addFrame.TextHorizontalJustification = HorizontalAlignment.Right;
            addFrame.Text = "Add Frame";
            newFrameButton.AddChild(addFrame);

            AddChild(newFrameButton);

            ScrollPanel scrollableFrameList = new ScrollPanel(systemProvider);
            scrollableFrameList.HorizontalScrollEnabled = true;
            scrollableFrameList.X = .11f;
            AddChild(scrollableFrameList);

            UIControl scrollContentsControl = new UIControl(systemProvider);
            // A contents-sized width lets this holder grow with the frame stack, which gives the
            // scroll panel content wider than itself to scroll across.
            scrollContentsControl.WidthType = DimensionType.Contents;

            scrollableFrameList.AddChild(scrollContentsControl);

            mainFrameStack = new StackPanel(systemProvider);
            mainFrameStack.Direction = StackPanelDirection.Horizontal;
            mainFrameStack.AddBinding(new DataBinding("ItemsSource", "AnimationFrames", systemProvider));
            mainFrameStack.WidthType = DimensionType.Contents;
            // Setting this panel as the template routes each AnimationFrames item through
            // ConstructForData.
            mainFrameStack.ItemsSourceTemplate = this;
            mainFrameStack.StackSpacing = .01f;
            scrollContentsControl.AddChild(mainFrameStack);

            measurmentForContextMenu = new UIControl(systemProvider);

            scrollContentsControl.AddChild(measurmentForContextMenu);

            contextMenu = new ContextMenuPanel(systemProvider);

            // The model gets direct references to the holder and the menu so it can move and show
            // them. SetAnimation repeats this for a replacement model.
            animationModel.measurmentForContextMenu = measurmentForContextMenu;
            animationModel.contextMenu = contextMenu;

            contextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding("frameOptions", "ButtonClicked", systemProvider));
            contextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));
            contextMenu.Width = .25f;
            contextMenu.HeightType = DimensionType.Square;
            contextMenu.Height = .15f;
            contextMenu.upperLeftButton.X = -.1f;
            // Only the upper-left button is used, as a settings button wired to frameOptions, and
            // two of the other buttons are hidden.
            contextMenu.upperRightButton.IsVisible = false;
            contextMenu.lowerLeftButton.IsVisible = false;
            contextMenu.upperLeftButton.Width = .2f;
            contextMenu.upperLeftButton.Height = .2f;
            ObjectHandle<SpriteImage> settingsIconHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("gears");
            // The cast expects the button's second child to be a SpriteImagePanel, which then
            // receives the gears image. Any other child type makes the cast throw.
            SpriteImagePanel settingsIconPanel = (SpriteImagePanel)contextMenu.upperLeftButton.Children[1];
            settingsIconPanel.SpriteImage = settingsIconHandle;

            contextMenu.AddBinding(new DataBinding("UIXPosition", "ContextMenuXPos", systemProvider));

            measurmentForContextMenu.AddChild(contextMenu);
        }

        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            // The template is attached before contextMenu is created, so an early call can find it
            // null. After that, every frame item that gets built hides the menu.
            if(contextMenu != null)
            {
                contextMenu.IsVisible = false;
            }

            Button rootButton = new Button(systemProvider);

            UIControl topPanel = new UIControl(systemProvider);
            topPanel.UIStyleVariant = 1;
            topPanel.Width = .9f;
            topPanel.Height = .9f;
            topPanel.X = .05f;
            topPanel.Y = .05f;

            rootButton.AddChild(topPanel);

            SpriteImagePanel frameGraphic = new SpriteImagePanel(systemProvider);

            // Each frame button binds to its frame item: Texture for the image, FrameDuration for
            // the caption and IsActiveFrame for the background colour.
            frameGraphic.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "Texture", systemProvider));

            TextBlock durationText = new TextBlock(systemProvider);
            durationText.AddBinding(new DataBinding("UITextBlockText", "FrameDuration", systemProvider));
            durationText.Y = .75f;
            durationText.X = .05f;
            durationText.Width = .9f;
            durationText.Height = .2f;

            rootButton.AddChild(durationText);

            topPanel.AddChild(frameGraphic);

            DataBinding visualBinding = new DataBinding("UIBackgroundSkinColor", "IsActiveFrame", systemProvider);
            // The converter picks between these two colours based on IsActiveFrame. White is also
            // assigned directly below as the background before the binding applies.
            visualBinding.DataConverter = new BoolToColorConverter(new Microsoft.Xna.Framework.Color(67, 76, 109), Microsoft.Xna.Framework.Color.White);
            rootButton.AddBinding(visualBinding);

            rootButton.WidthType = DimensionType.SquarePeg;
            rootButton.Width = .9f;
            rootButton.Height = .9f;
            rootButton.Y = .05f;
            rootButton.UIStyleVariant = 1;
            rootButton.BackgroundSkinColor = Microsoft.Xna.Framework.Color.White;
            rootButton.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));
            rootButton.AddEventBinding(new SimpleEventBinding("RootButton_ButtonClicked", "ButtonClicked", systemProvider));


            return rootButton;
        }

        /// <summary>
        /// Replaces the edited animation. The new model takes over the existing context menu and
        /// becomes the data context, so bindings such as AnimationFrames and ContextMenuXPos follow
        /// it. Its first frame is then made active, so an animation with no frames throws at index
        /// 0.
        /// </summary>
        public void SetAnimation(SpriteEditorAnimationModel animModel)
        {
            animationModel = animModel;
            animationModel.measurmentForContextMenu = measurmentForContextMenu;
            animationModel.contextMenu = contextMenu;
            DataContext = animationModel;

            animationModel.SetActiveFrame(animationModel.AnimationFrames[0]);
        }
    }
}
