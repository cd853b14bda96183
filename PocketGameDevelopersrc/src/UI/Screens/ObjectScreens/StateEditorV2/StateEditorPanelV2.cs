/*
 * Builds the main state editor view and registers itself on the model as WidgetAccess. Inside a
 * styled container it stacks a grid, a scroll panel holding the graph widget bound to
 * model.GraphVM, a right-to-left stack of action buttons, and a back button. A separate empty
 * PropPanelAcess control sits beside that container. Data and event bindings name members of the
 * data context, such as HasAnimations, DefaultSpriteAnimation, AddImage and the button handlers,
 * so renaming those members breaks the wiring without a compile error.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.UI.Widgets;
using CaldaTra.UI;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Components.UILineDrawing;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2
{
    public class StateEditorPanelV2 : UIControl
    {
        private StateEditorModelV2 model;
        /// <summary>
        /// An empty placeholder for the property panel, added as a direct child of this panel
        /// rather than inside actualContainer. Code holding the model can reach it through
        /// WidgetAccess.
        /// </summary>
        public UIControl PropPanelAcess { get; set; }
        public StateEditorPanelV2(StateEditorModelV2 model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            // Lets the model reach this widget, including PropPanelAcess, after construction.
            model.WidgetAccess = this;
            
            var actualContainer = new UIControl(systemProvider);
            actualContainer.UIStyleVariant = 1;

            this.AddChild(actualContainer);

            // The grid is added before the scroll panel, so the graph comes after it in the
            // container's child order.
            var linDrawing = new DrawGridForControl(18,32,new Color(51,57,65), systemProvider);
            actualContainer.AddChild(linDrawing);

            var scrollPanel = new ScrollPanel(systemProvider);
            scrollPanel.Padding = new Vector4(0.05f, 0.125f, 0, 0);
            scrollPanel.VerticalScrollEnabled = true;
            scrollPanel.HorizontalScrollEnabled = true;

            actualContainer.AddChild(scrollPanel);
            //start graph things
            var gpw = new GraphPanelWidget<StateV2, ConditionToTransitionStateV2>(systemProvider);
            gpw.DataContext = model.GraphVM;
            scrollPanel.AddChild(gpw);

            var stackForActionButtons = new StackPanel(systemProvider);
            stackForActionButtons.X = 0.4f;
            stackForActionButtons.Y = 0.01f;
            stackForActionButtons.Height = 0.15f;
            stackForActionButtons.Width = 0.25f;
            stackForActionButtons.StackSpacing = 0.02f;
            // With RightToLeft the stack lays out from the right edge, so the sprite box added
            // first and the Add Action button added next run leftward.
            stackForActionButtons.Direction = StackPanelDirection.RightToLeft;

            actualContainer.AddChild(stackForActionButtons);

            //edit sprite button

            var spriteAnimVisual = new UIControl(systemProvider);
            spriteAnimVisual.Width = 0.5f;
            spriteAnimVisual.UIStyleVariant = 1;
            spriteAnimVisual.BackgroundSkinColor = new Color(230, 230, 230);

            stackForActionButtons.AddChild(spriteAnimVisual);

            var editSpriteText = new TextBlock(systemProvider);
            editSpriteText.Text = "Edit Sprite";
            editSpriteText.TextHorizontalJustification = HorizontalAlignment.Right;
            editSpriteText.TextVerticalJustfication = VerticalAlignment.Bottom;

            spriteAnimVisual.AddChild(editSpriteText);

            var editButton = new Button(systemProvider);
            // The edit button shows only when HasAnimations is true. The add button below binds
            // the same value through BoolNegateConverter, so the two are shown in turn inside the
            // same sprite box.
            editButton.AddBinding(new DataBinding("UIIsVisible", "HasAnimations", systemProvider));
            editButton.AddEventBinding(new SimpleEventBinding("GoToSpriteEditor", "ButtonClicked", systemProvider));

            spriteAnimVisual.AddChild(editButton);

            var actualSpriteImage = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            var specificSpriteAnimBinding = new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "DefaultSpriteAnimation", systemProvider);
            // The converter is built with the model's LoadedGameEngine and converts the bound
            // DefaultSpriteAnimation handle before the panel receives it.
            specificSpriteAnimBinding.DataConverter = new HandleToNewHandleConverter(model.LoadedGameEngine);
            actualSpriteImage.AddBinding(specificSpriteAnimBinding);
            actualSpriteImage.Width = 0.5f;
            actualSpriteImage.X = 0.25f;
            actualSpriteImage.Y = -0.15f;

            editButton.AddChild(actualSpriteImage);

            //add button

            var actualAddButton = new Button(systemProvider);
            actualAddButton.AddBinding(new DataBinding("UIIsVisible", "HasAnimations", systemProvider));
            // Index 0 is the binding added on the line above, since it is the only one on this
            // button.
            actualAddButton.DataBindings[0].DataConverter = new BoolNegateConverter();
            actualAddButton.AddEventBinding(new SimpleEventBinding("AddNewSprite_ButtonClicked", "ButtonClicked", systemProvider));

            spriteAnimVisual.AddChild(actualAddButton);

            ObjectHandle<SpriteImage> addButtonImage = null;

            // The add-sprite button shows the fixed "sprTool_pencil" asset. The edit button shows
            // the bound animation instead.
            addButtonImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_pencil");

            SpriteImagePanel addButtonImagePanel = new SpriteImagePanel(addButtonImage, systemProvider);
            addButtonImagePanel.Width = 0.5f;
            addButtonImagePanel.X = 0.25f;
            addButtonImagePanel.Y = -0.15f;

            actualAddButton.AddChild(addButtonImagePanel);

            var addTransitionButton = new Button(systemProvider);
            addTransitionButton.Width = 0.5f;
            // Clicked and Pressed are routed to two separate data-context handlers,
            // AddButtonClicked and AddButtonPressed.
            addTransitionButton.AddEventBinding(new SimpleEventBinding("AddButtonClicked", "ButtonClicked", systemProvider));
            addTransitionButton.AddEventBinding(new SimpleEventBinding("AddButtonPressed", "ButtonPressed", systemProvider));
            stackForActionButtons.AddChild(addTransitionButton);

            var addTransitionText = new TextBlock(systemProvider);
            addTransitionText.Text = "Add Action";
            addTransitionText.TextHorizontalJustification = HorizontalAlignment.Right;
            addTransitionText.TextVerticalJustfication = VerticalAlignment.Bottom;

            addTransitionButton.AddChild(addTransitionText);

            var assetImage = new SpriteImagePanel(systemProvider);
            assetImage.Width = 0.5f;
            assetImage.X = 0.25f;
            assetImage.Y = -0.15f;
            // The icon comes from the data context's AddImage binding rather than a fixed asset,
            // so the data context decides what this button shows.
            assetImage.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "AddImage", systemProvider));

            addTransitionButton.AddChild(assetImage);

            //back button

            ObjectHandle<SpriteImage> backButtonImage = null;

            backButtonImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow");

            // The back-arrow panel is built here, but it is only attached to the back button at
            // the end, after that button exists.
            SpriteImagePanel imagePanelDisplayer = new SpriteImagePanel(backButtonImage, systemProvider);

            //Property Panel
            PropPanelAcess = new UIControl(systemProvider);
            this.AddChild(PropPanelAcess);

            // The back button: a 0.1 by 0.1 control near the top-left of actualContainer, added
            // last, with separate handlers for press and click.
            var page1Button = new Button(systemProvider);
            page1Button.UIStyleVariant = 3;
            page1Button.AddEventBinding(new SimpleEventBinding("BackButton_ButtonPressed", "ButtonPressed", systemProvider));
            page1Button.AddEventBinding(new SimpleEventBinding("BackButton_ButtonClicked", "ButtonClicked", systemProvider));
            page1Button.Width = 0.1f;
            page1Button.Height = 0.1f;
            page1Button.HorizontalAlignment = HorizontalAlignment.Left;
            page1Button.X = 0.01f;
            page1Button.Y = 0.01f;
            actualContainer.AddChild(page1Button);

            page1Button.AddChild(imagePanelDisplayer);
        }
    }
}
