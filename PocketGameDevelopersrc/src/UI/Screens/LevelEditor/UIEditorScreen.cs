/*
 * Builds the level editor's UI-editing screen. At its centre is a preview of the level render
 * target, with a tappable control laid over it for each entry in the model's
 * InGameEditableControls. Around it sit a bottom bar with snap-spacing, component and New Object
 * controls, a properties panel, a tree view and a navigation bar. The screen acts as its own item
 * template, so ConstructForData creates every overlay control. The model's selectionChangedEvent
 * drives newSelection, which points the properties panel at the chosen component view model and
 * shows or hides its scroll area. Delete and move-to-front clicks call straight into the model,
 * other buttons reach their handlers through name-based event bindings, and
 * ConstructAndTransitionToUIEditor is the entry point that builds the model and screen and
 * switches to it.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// Implements IUITemplateSelector so the overlay holder can ask this screen to build one
    /// control per editable item.
    /// </summary>
    class UIEditorScreen : UIControl, IUITemplateSelector
    {
        /// <summary>
        /// Shared with the components panel, properties panel, tree view and navigation view model,
        /// and used as the screen's DataContext when built through
        /// ConstructAndTransitionToUIEditor.
        /// </summary>
        UIEditorModel model;
        UIControl UIButtonHolder;
        UIControl selectionImage;
        UIEditorPropertiesPanel properties;

        IAssetCacheSystem assetCache;

        public UIEditorScreen(ISystemProvider systemProvider, UIEditorModel model) : base(systemProvider)
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            this.model = model;
            // Subscribed before the properties panel is created; newSelection dereferences
            // properties, so no selection change may be raised until the constructor has assigned
            // it below.
            model.selectionChangedEvent += newSelection;
            UIStyleVariant = (int)UIStyle.Square;
            BackgroundSkinColor = new Color(230, 230, 230);

            //Some spacing up top
            UIControl topBar = new UIControl(systemProvider);
            topBar.Height = 0.125f;
            AddChild(topBar);


            //back panel with image
            var backpanel = new ImagePanel(model.levelEditorModel.RenderTargetTexture, systemProvider);
            backpanel.Width = 0.7f;
            backpanel.X = 0.01f;
            backpanel.Height = 0.7f;
            backpanel.Y = 0.1275f;
            // Stretched over the whole panel, as the holder of the tappable controls below is, so
            // each control is drawn where it is tapped and shown selected.
            backpanel.ImageFillOptions = AspectRatioFillOptions.Stretch;
            AddChild(backpanel);


            UIButtonHolder = new UIControl(systemProvider);            
            // ItemsSource follows InGameEditableControls by name, and because the next line makes
            // this screen the template, each item becomes a child built by ConstructForData.
            UIButtonHolder.AddBinding(new DataBinding("ItemsSource", "InGameEditableControls", systemProvider));
            UIButtonHolder.ItemsSourceTemplate = this;
            backpanel.AddChild(UIButtonHolder);



            //Bottom part of screen             
            UIControl bottomBar = new UIControl(systemProvider);
            // 0.825 + 0.175 reaches 1.0, so the bar runs to the bottom edge; at 0.72 wide it spans
            // the preview panel's 0.01 + 0.7.
            bottomBar.Y = 0.825f;
            bottomBar.Height = 0.175f;
            bottomBar.Width = 0.72f;
            bottomBar.UIStyleVariant = (int)UIStyle.Square;
            bottomBar.BackgroundSkinColor = new Color(200, 200, 200);
            AddChild(bottomBar);

            // The snap block sits at X 0.66 with width 0.325, just right of the New Object button,
            // which covers 0.33 to 0.655.
            addGridAdjustmentControl(bottomBar);

            UIComponentButtonPanel uicomponentsPanel = new UIComponentButtonPanel(model, systemProvider);            
            bottomBar.AddChild(uicomponentsPanel);

        

            //New button
            var newButton = new Button(systemProvider);
            newButton.Width = 0.325f;
            newButton.X = 0.33f;
            newButton.Y = 0.05f;
            // Both handlers are bound only by name through SimpleEventBinding, so renaming the
            // target members breaks the link without a compile error.
            newButton.AddEventBinding(new SimpleEventBinding("NewButton_ButtonPressed", "ButtonPressed", systemProvider));
            newButton.AddEventBinding(new SimpleEventBinding("NewButton_ButtonClicked", "ButtonClicked", systemProvider));
            newButton.UIStyleVariant = (int)UIStyle.RoundedCorners;
            bottomBar.AddChild(newButton);

            //new button image
            var NewselectionDisplayHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("sprTool_tri_up");
            var newSelectionDispaly = new SpriteImagePanel(NewselectionDisplayHandle, systemProvider);
            newSelectionDispaly.X = 0.4f;
            newSelectionDispaly.Y = -0.1f;
            newSelectionDispaly.Width = 0.2f;
            newButton.AddChild(newSelectionDispaly);

            //new button text
            var newButtonText = new TextBlock(systemProvider);
            newButtonText.Text = "New Object";
            newButtonText.Y = -0.1f;
            newButtonText.TextHorizontalJustification = HorizontalAlignment.Center;
            newButtonText.TextVerticalJustfication = VerticalAlignment.Bottom;
            newButton.AddChild(newButtonText);

            //property control
            properties = new UIEditorPropertiesPanel(model, systemProvider);
            AddChild(properties);



            // Starts on whatever the model already has selected, but the property scroll stays
            // hidden until newSelection runs for a non-null selection.
            properties.DataContext = model.SelectedControl;
            properties.propertiesScroll.IsVisible = false;



            UIComponentTreeViewPanel uiTreeview = new UIComponentTreeViewPanel(model, systemProvider);
            uiTreeview.uimodel = model;
            AddChild(uiTreeview);


            //DELETE BUTTON
            var deleteButton = new Button(systemProvider);
            deleteButton.X = 0.75f;
            deleteButton.Y = 0.01f;
            deleteButton.Width = 0.2f;
            deleteButton.Height = 0.075f;
            deleteButton.UIStyleVariant = (int)UIStyle.Square;
            deleteButton.ButtonClicked += DeleteButton_ButtonClicked;
            // The delete and move-to-front buttons are children of the properties panel itself,
            // not of its scroll area, so hiding the scroll in newSelection leaves them visible.
            properties.AddChild(deleteButton);
            var deleteIconImageHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("trash");
            var deleteDisplayImage = new SpriteImagePanel(deleteIconImageHandle,  systemProvider);
            deleteButton.AddChild(deleteDisplayImage);

            //Move to front button

            var moveToFrontButton = new Button(systemProvider);
            moveToFrontButton.X = 0.5f;
            moveToFrontButton.Y = 0.01f;
            moveToFrontButton.Width = 0.2f;
            moveToFrontButton.Height = 0.075f;
            moveToFrontButton.UIStyleVariant = (int)UIStyle.Square;
            moveToFrontButton.ButtonClicked += MoveToFrontButton_ButtonClicked;
            properties.AddChild(moveToFrontButton);
            var moveToFrontImageHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("addToList");
            var MoveToFrontDisplayImage = new SpriteImagePanel(moveToFrontImageHandle, systemProvider);
            moveToFrontButton.AddChild(MoveToFrontDisplayImage);



            //Navigation bar
            var navVM = new EditorNavigationVM(model.levelEditorModel, model, true, systemProvider);
            var navUI = new EditorNavigationBar(systemProvider);
            navUI.DataContext = navVM;

            if(model.screenIsStandalone)
            {
                //this controls whether the play button is hidden in the ui editor scene.
                navVM.HidePlayButton = true;
            }

            AddChild(navUI);


            
        }

        /// <summary>
        /// Builds the Snap Spacing block: a caption above a row holding a minus button, the bound
        /// TickAmount value, a fixed percent sign and a plus button. The buttons have no handlers
        /// in this class; their clicks reach DownButton_ButtonClicked and UpButton_ButtonClicked by
        /// name, and the number shown changes only through the TickAmount binding.
        /// </summary>
        private void addGridAdjustmentControl(UIControl topBar)
        {
            var StackPanel = new StackPanel(systemProvider);
            StackPanel.Width = 0.325f;
            StackPanel.X = 0.66f;
            StackPanel.Y = 0.05f;
            StackPanel.Direction = StackPanelDirection.Vertical;
            StackPanel.UIStyleVariant = 5;
            topBar.AddChild(StackPanel);

            var textBlock = new TextBlock(systemProvider);
            textBlock.Text = "Snap Spacing";
            textBlock.Height = 0.3f;
            textBlock.TextVerticalJustfication = VerticalAlignment.Center;
            textBlock.TextHorizontalJustification = HorizontalAlignment.Center;
            textBlock.AllowWordWrap = true;
            StackPanel.AddChild(textBlock);

            var subStackPanel = new StackPanel(systemProvider);
            // The 0.3 caption plus this 0.7 row fill the vertical stack.
            subStackPanel.Height = 0.7f;
            subStackPanel.Direction = StackPanelDirection.Horizontal;
            StackPanel.AddChild(subStackPanel);

            

            var downButton = new Button(systemProvider);
            downButton.UIStyleVariant = (int)UIStyle.Invisible;
            // Row widths add up as 0.33 + 0.2 + 0.1 + 0.33 = 0.96 of the row.
            downButton.Width = 0.33f;
            downButton.AddEventBinding(new SimpleEventBinding("DownButton_ButtonClicked", "ButtonClicked", systemProvider));
            subStackPanel.AddChild(downButton);
            ObjectHandle<SpriteImage> downSprImageHandle = null;
            downSprImageHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_minus");
            var minusImage = new SpriteImagePanel(downSprImageHandle, systemProvider);
            minusImage.Width = 0.7f;
            minusImage.Height = 0.7f;
            minusImage.X = 0.15f;
            minusImage.Y = 0.15f;
            downButton.AddChild(minusImage);

            //middle part
            var tickSpacingText = new TextBlock(systemProvider);
            tickSpacingText.Width = 0.2f;
            tickSpacingText.Y = 0.35f;
            tickSpacingText.TextHorizontalJustification = HorizontalAlignment.Right;
            tickSpacingText.AddBinding(new DataBinding("UITextBlockText", "TickAmount", systemProvider));
            subStackPanel.AddChild(tickSpacingText);

            var percentText = new TextBlock(systemProvider);
            percentText.Text = " %";
            percentText.Width = 0.1f;
            percentText.Y = 0.3f;
            subStackPanel.AddChild(percentText);



            var upButton = new Button(systemProvider);
            upButton.UIStyleVariant = (int)UIStyle.Invisible;
            upButton.Width = 0.33f;
            upButton.AddEventBinding(new SimpleEventBinding("UpButton_ButtonClicked", "ButtonClicked", systemProvider));
            ObjectHandle<SpriteImage> upSprImageHandle = null;
            upSprImageHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_plus");
            var plusImage = new SpriteImagePanel(upSprImageHandle, systemProvider);
            plusImage.Width = 0.7f;
            plusImage.Height = 0.7f;
            plusImage.X = 0.15f;
            plusImage.Y = 0.15f;
            upButton.AddChild(plusImage);

            // Added last so the horizontal stack runs minus, value, percent sign, plus.
            subStackPanel.AddChild(upButton);

        }

        private void MoveToFrontButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            model.moveToFront();
        }

        private void DeleteButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            model.deleteSelected();
        }


        /// <summary>
        /// Called for each item of the holder's ItemsSource. The returned control takes its
        /// position, size and look from string-named bindings rather than from the dataContext or
        /// parent arguments, so the property names here must match those of the item view models.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            var interactionControl = new UIEditorInteractionControl(systemProvider);
            interactionControl.AddBinding(new DataBinding("UIYPosition", "YPosition", systemProvider));
            interactionControl.AddBinding(new DataBinding("UIWidth", "WidthPosition", systemProvider));
            interactionControl.AddBinding(new DataBinding("UIHeight", "HeightPosition", systemProvider));
            interactionControl.AddBinding(new DataBinding("UIXPosition", "XPosition", systemProvider));
            // The style variant follows IsSelected, so the overlay's look reflects selection state
            // rather than the component's own style.
            interactionControl.AddBinding(new DataBinding("UIStyleVariant", "IsSelected", systemProvider));
            // Tapping the overlay raises Set_This_As_Selected, which is routed by name to
            // selectMe; this is how a tap on the preview becomes a selection.
            interactionControl.AddEventBinding(new SimpleEventBinding("selectMe", "Set_This_As_Selected", systemProvider));
            return interactionControl;
        }

        /// <summary>
        /// The sender carries the new selection. A non-null sender is cast straight to
        /// UIEditorComponentViewModel and becomes the panel's context. Null means nothing is
        /// selected: only the scroll is hidden, and the previous DataContext stays in place.
        /// </summary>
        private void newSelection(object sender, System.EventArgs e)
        {
            if (sender != null)
            {
                UIEditorComponentViewModel control = (UIEditorComponentViewModel)sender;
                properties.DataContext = control;
                properties.propertiesScroll.IsVisible = true;
            }
            else
            {
                properties.propertiesScroll.IsVisible = false;
            }
        }


        public override void Update(GameTime time)
        {
        
            base.Update(time);

        }

        /// <summary>
        /// Static entry point for the transition. intent.SourceValue must be a LevelEditorVM,
        /// because it is cast directly; the method builds the model and screen, then asks the
        /// screen manager to switch to the new screen.
        /// </summary>
        public static void ConstructAndTransitionToUIEditor(CaldaTra.UI.TransitionIntent intent, CaldaTra.UI.ScreenManager screenManager, ISystemProvider systemProvider)
        {
            LevelEditorVM levelModel = (LevelEditorVM)intent.SourceValue;

            UIEditorModel uiModel = new UIEditorModel(screenManager, levelModel, systemProvider);            
            UIEditorScreen screen = new UIEditorScreen(systemProvider, uiModel);
            // Gives the screen's name-based bindings, such as InGameEditableControls and
            // TickAmount, the new model as their context.
            screen.DataContext = uiModel;
            // Forwards a fresh intent with the same code and source value rather than reusing the
            // incoming object.
            screenManager.TransitionToNewScreenForControl(screen, null, null, new CaldaTra.UI.TransitionIntent(intent.IntCode, intent.SourceValue));
        }


    }

}
