/*
 * Builds the template picker view and passes user input to GameTemplatePickerModel through event
 * and data bindings. ConstructAndTransitionToGameTemplatePicker creates the model and screen, sets
 * the model as DataContext, and transitions with a new intent built from the caller's IntCode and
 * SourceValue. The layout holds a profile bar, a vertical list bound to AllGameTemplates whose
 * items this screen builds as GameTemplateButton controls, and a preview panel and confirm button
 * shown only after a selection. It also holds a default-objects checkbox whose checkmark follows
 * IncludeDefaultObjects, and an exit button. Button clicks raise this screen's events, which
 * SimpleEventBinding connects by name to the model's handlers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using System.Collections.Concurrent;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    public class GameTemplatePickerScreen : UIControl, IUITemplateSelector
    {
        #region Private Member Variables

        private ImagePanel leftWall;
        private ImagePanel rightWall;

        private UIControl rootPreviewPanel;

        private IAssetCacheSystem assetCache;
        private IFilePathSystem filePath;

        private GameTemplatePickerModel model;

        private ObjectHandle<SpriteImage> exitTexture;
        private ObjectHandle<SpriteImage> exitTexturePressed;

        #endregion

        #region Events

        public event EventHandler PickedGameTemplateConfirmed;
        public event EventHandler PickerCancelled;

        public event EventHandler DefaultObjectsToggled;

        #endregion

        #region Constructors

        public GameTemplatePickerScreen(GameTemplatePickerModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            this.filePath = systemProvider.GetSystem<IFilePathSystem>();
            this.model = model;

            CreateUI();
        }

        #endregion

        #region Private UI Methods

        private void CreateUI()
        {
            // Each binding pairs a model handler name with one of this screen's event names. Using
            // nameof keeps both sides in step when a member is renamed.
            this.AddEventBinding(new SimpleEventBinding(nameof(GameTemplatePickerModel.HandleSelectionConfirmed), nameof(PickedGameTemplateConfirmed), systemProvider));
            this.AddEventBinding(new SimpleEventBinding(nameof(GameTemplatePickerModel.HandlePickerCancelled), nameof(PickerCancelled), systemProvider));

            this.AddEventBinding(new SimpleEventBinding(nameof(GameTemplatePickerModel.HandleDefaultObjectsToggled), nameof(DefaultObjectsToggled), systemProvider));

            this.UIStyleVariant = (int)StyleVariants.Dark;
            var profileBar = new ProfileBarScreen(systemProvider)
            {
                DataContext = new ProfileBarModel(systemProvider)
            };
            this.AddChild(profileBar);

            StackPanel stackPanel = new StackPanel(systemProvider);
            stackPanel.Direction = StackPanelDirection.Vertical;
            stackPanel.StackSpacing = 0.01f;
            stackPanel.Height = 0.6f;
            stackPanel.Width = 0.25f;
            // The list spans X 0.15 to 0.4 (0.15 + 0.25), just left of the preview panel placed at
            // 0.425.
            stackPanel.X = 0.15f;
            stackPanel.Y = 0.175f;
            this.AddChild(stackPanel);

            // The list's items come from the model's AllGameTemplates. Setting ItemsSourceTemplate
            // to this screen makes the stack panel ask ConstructForData for a control for each
            // item.
            stackPanel.AddBinding(new DataBinding("ItemsSource", nameof(model.AllGameTemplates), systemProvider));
            stackPanel.ItemsSourceTemplate = this;

            rootPreviewPanel = new UIControl(systemProvider);
            rootPreviewPanel.UIStyleVariant = (int)StyleVariants.Dark;
            rootPreviewPanel.X = 0.425f;
            rootPreviewPanel.Y = 0.15f;
            rootPreviewPanel.Width = 0.4f;
            rootPreviewPanel.Height = 0.6f;
            // The preview panel appears once TemplateIsSelected turns true; the model never sets
            // it back to false, so the panel stays visible afterwards.
            DataBinding previewEnableBinding = new DataBinding(UIControl.PropertyNameIsVisible, nameof(model.TemplateIsSelected), systemProvider);
            rootPreviewPanel.AddBinding(previewEnableBinding);

            //Add stuff to the preview panel
            this.AddChild(rootPreviewPanel);

            SpriteImagePanel previewImagePanel = new SpriteImagePanel(systemProvider);
            // The image and the description block follow the selected entry's data, which the
            // model copies in its SelectedModel setter.
            previewImagePanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", nameof(model.SelectedTemplateImage), systemProvider));
            previewImagePanel.ImageFillOptions = AspectRatioFillOptions.Fill;
            rootPreviewPanel.AddChild(previewImagePanel);

            TextBlock templatePreviewDescriptionBlock = new TextBlock(systemProvider);
            templatePreviewDescriptionBlock.AddBinding(new DataBinding("UITextBlockText", nameof(model.SelectedTemplateDescription), systemProvider));
            templatePreviewDescriptionBlock.X = 0.8f;
            templatePreviewDescriptionBlock.Y = 0.15f;
            templatePreviewDescriptionBlock.Width = 0.2f;
            templatePreviewDescriptionBlock.Height = 0.6f;
            templatePreviewDescriptionBlock.AllowWordWrap = true;
            templatePreviewDescriptionBlock.TextHorizontalJustification = HorizontalAlignment.Left;
            this.AddChild(templatePreviewDescriptionBlock);

            var endButtonContainer = new UIControl(systemProvider);
            endButtonContainer.X = 0.44f;
            endButtonContainer.Y = 0.865f;
            endButtonContainer.Height = 0.13f;
            endButtonContainer.WidthType = DimensionType.RelativeToWidth;
            endButtonContainer.Width = 0.13f;
            endButtonContainer.UIStyleVariant = (int)StyleVariants.Medium;
            endButtonContainer.BackgroundSkinColor = new Color(57, 65, 75);
            this.AddChild(endButtonContainer);

            var endButton = new CaldaTra.UI.Widgets.Button(systemProvider);
            // A click raises PickedGameTemplateConfirmed, which is bound to the model's
            // HandleSelectionConfirmed. Showing this button only after a selection keeps confirm
            // from running with no SelectedModel.
            endButton.ButtonClicked += NewGameButton_ButtonClicked;
            endButton.ButtonPressed += SelectGameButton_ButtonPressed;
            DataBinding selectedGameEnableBinding = new DataBinding(UIControl.PropertyNameIsVisible, nameof(model.TemplateIsSelected), systemProvider);
            endButton.AddBinding(selectedGameEnableBinding);

            endButtonContainer.AddChild(endButton);

            var goButtonImageReference = assetCache.LoadAssetBySpecialName<SpriteImage>("goButton");
            var endButtonSpriteImage = new SpriteImagePanel(goButtonImageReference, systemProvider);
            endButton.AddChild(endButtonSpriteImage);

            var defaultObjectsContainer = new StackPanel(systemProvider);
            defaultObjectsContainer.Width = 0.15f;
            defaultObjectsContainer.Height = 0.1f;
            defaultObjectsContainer.X = 0.56f;
            defaultObjectsContainer.Y = 0.85f;
            defaultObjectsContainer.Direction = StackPanelDirection.Horizontal;
            this.AddChild(defaultObjectsContainer);

            // A plain Button serves as the checkbox. Its click only raises DefaultObjectsToggled;
            // the visible tick changes through the binding on the checkmark image below, after the
            // model flips IncludeDefaultObjects.
            var defaultObjectsCheckbox = new CaldaTra.UI.Widgets.Button(systemProvider);
            defaultObjectsCheckbox.Width = 0.25f;
            defaultObjectsCheckbox.ButtonClicked += IncludeDefaultObjectsCheckbox_ButtonClicked;
            defaultObjectsContainer.AddChild(defaultObjectsCheckbox);

            
            var defaultObjectsDragHandleImageReference = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_dragHandle");
            SpriteImagePanel dragHandleImage = new SpriteImagePanel(defaultObjectsDragHandleImageReference, systemProvider);
            dragHandleImage.IsVisible = true;
            dragHandleImage.Height = 0.6f;
            dragHandleImage.Y = 0.2f;
            dragHandleImage.WidthType = DimensionType.RelativeToWidth;
            dragHandleImage.Width = 0.6f;
            defaultObjectsCheckbox.AddChild(dragHandleImage);

            var defaultObjectsCheckmarkImageReference = assetCache.LoadAssetBySpecialName<SpriteImage>("default_checkmark");
            SpriteImagePanel defaultObjectsCheckmarkImage = new SpriteImagePanel(defaultObjectsCheckmarkImageReference, systemProvider);
            defaultObjectsCheckmarkImage.Width = 0.8f;
            defaultObjectsCheckmarkImage.Height = 0.8f;
            defaultObjectsCheckmarkImage.X = 0.1f;
            defaultObjectsCheckmarkImage.Y = 0.1f;
            // The checkmark is visible exactly while the model's IncludeDefaultObjects is true.
            defaultObjectsCheckmarkImage.AddBinding(new DataBinding(UIControl.PropertyNameIsVisible, nameof(model.IncludeDefaultObjects), systemProvider));
            defaultObjectsCheckmarkImage.ImageColor = Color.White;
            defaultObjectsCheckbox.AddChild(defaultObjectsCheckmarkImage);

            var defaultObjectsLabel = new TextBlock(systemProvider);
            defaultObjectsLabel.Text = "Default Objects";
            defaultObjectsLabel.Width = 0.65f;
            defaultObjectsLabel.X = -0.01f;
            defaultObjectsLabel.TextVerticalJustfication = VerticalAlignment.Center;
            defaultObjectsLabel.TextColor = Color.White;
            defaultObjectsLabel.AllowWordWrap = true;
            defaultObjectsContainer.AddChild(defaultObjectsLabel);

            // Both exit textures are loaded once into fields, so the press and click handlers can
            // swap between them.
            exitTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit");
            exitTexturePressed = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit_pressed");

            var exitButton = new CaldaTra.UI.Widgets.Button(systemProvider);
            exitButton.X = 0.015f;
            exitButton.HorizontalAlignment = HorizontalAlignment.Right;
            exitButton.Y = 0.01f;
            exitButton.Height = 0.15f;
            exitButton.Width = 0.075f;
            exitButton.ButtonClicked += ExitButton_ButtonClicked;
            exitButton.ButtonPressed += ExitButton_ButtonPressed;
            this.AddChild(exitButton);

            // This image must stay the exit button's first child, because both exit handlers reach
            // it through Children[0].
            var exitButtonSpriteImage = new SpriteImagePanel(exitTexture, systemProvider);
            exitButtonSpriteImage.X = 0.2f;
            exitButtonSpriteImage.Y = 0.2f;
            exitButtonSpriteImage.Width = 0.6f;
            exitButtonSpriteImage.HeightType = DimensionType.Absolute;
            exitButtonSpriteImage.Height = 0.6f;
            exitButton.AddChild(exitButtonSpriteImage);

        }

        #endregion

        #region Event Methods
        #region IUITemplateSelector

        /// <summary>
        /// Every list item gets the same control type. dataContext and parent are not used here,
        /// and the returned button's bindings name GameTemplateModel members such as TemplateName,
        /// IsSelected and HandleGameTemplateSelected.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            return new GameTemplateButton(systemProvider);
        }

        #endregion
        private void SelectGameButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            var button = sender as CaldaTra.UI.Widgets.Button;
            var screenImageReference = button.Children[0] as SpriteImagePanel;
        }

        /// <summary>
        /// Raises PickedGameTemplateConfirmed with null args; the bound model handler ignores both
        /// arguments.
        /// </summary>
        private void NewGameButton_ButtonClicked(object sender, EventArgs e)
        {
            var button = sender as CaldaTra.UI.Widgets.Button;
            var screenImageReference = button.Children[0] as SpriteImagePanel;

            if (this.PickedGameTemplateConfirmed != null)
            {
                this.PickedGameTemplateConfirmed(this, null);
            }
        }

        /// <summary>
        /// Shows the pressed exit image while the button is held down.
        /// </summary>
        private void ExitButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            var button = sender as CaldaTra.UI.Widgets.Button;
            var screenImageReference = button.Children[0] as SpriteImagePanel;
            screenImageReference.SpriteImage = this.exitTexturePressed;
        }

        /// <summary>
        /// Restores the normal exit image before raising PickerCancelled, which the model handles
        /// by marking the intent Cancel and navigating back.
        /// </summary>
        private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var button = sender as CaldaTra.UI.Widgets.Button;
            var screenImageReference = button.Children[0] as SpriteImagePanel;
            screenImageReference.SpriteImage = this.exitTexture;

            if (this.PickerCancelled != null)
            {
                this.PickerCancelled(this, null);
            }
        }


        /// <summary>
        /// Raises DefaultObjectsToggled; the model persists the new value and flips
        /// IncludeDefaultObjects.
        /// </summary>
        private void IncludeDefaultObjectsCheckbox_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            if (this.DefaultObjectsToggled != null)
            {
                this.DefaultObjectsToggled(this, null);
            }
        }

        #endregion

        #region Public Navigation Methods

        /// <summary>
        /// Entry point for other screens. The model must exist before the screen, because the
        /// screen's constructor keeps it. Setting DataContext lets the bindings created in CreateUI
        /// resolve against the model's properties and handlers.
        /// </summary>
        public static void ConstructAndTransitionToGameTemplatePicker(TransitionIntent intent, ScreenManager screenManager, ISystemProvider systemProvider)
        {
            var gameTemplatePickerModel = new GameTemplatePickerModel(screenManager, systemProvider);
            var gameTemplatePickerScreen = new GameTemplatePickerScreen(gameTemplatePickerModel, systemProvider);
            gameTemplatePickerScreen.DataContext = gameTemplatePickerModel;

            screenManager.TransitionToNewScreenForControl(gameTemplatePickerScreen, null, null, new TransitionIntent(intent.IntCode, intent.SourceValue));
        }

        #endregion

        /// <summary>
        /// List item control for one template entry: a highlighted button showing the template
        /// name, which reports clicks to its entry.
        /// </summary>
        public class GameTemplateButton : UIControl
        {
            public event EventHandler GameTemplateSelected;

            public GameTemplateButton(ISystemProvider systemProvider) : base(systemProvider)
            {
                CreateUI();
            }

            private void CreateUI()
            {
                // Connects this control's GameTemplateSelected event to the entry's
                // HandleGameTemplateSelected.
                this.AddEventBinding(new SimpleEventBinding(nameof(GameTemplatePickerModel.GameTemplateModel.HandleGameTemplateSelected), nameof(this.GameTemplateSelected), systemProvider));

                this.Height = 0.2f;

                var control = new CaldaTra.UI.Widgets.Button(systemProvider);
                control.ButtonClicked += But_ButtonClicked;
                DataBinding styleBinding = new DataBinding(nameof(control.UIStyleVariant), nameof(GameTemplatePickerModel.GameTemplateModel.IsSelected), systemProvider);
                // Maps the entry's IsSelected flag to the Dark or DarkHighlighted style variant,
                // so only the selected entry renders highlighted.
                styleBinding.DataConverter = new BoolToIntConverter((int)StyleVariants.Dark, (int)StyleVariants.DarkHighlighted);
                control.AddBinding(styleBinding);
                this.AddChild(control);

                TextBlock textField = new TextBlock(systemProvider);
                // Shows the entry's TemplateName centred on the button.
                textField.AddBinding(new DataBinding("UITextBlockText", nameof(GameTemplatePickerModel.GameTemplateModel.TemplateName), systemProvider));
                DataBinding textColorBinding = new DataBinding("UITextBlockTextColor", nameof(GameTemplatePickerModel.GameTemplateModel.IsSelected), systemProvider);
                textColorBinding.DataConverter = new BoolToColorConverter(Color.White, Color.White);
                textField.AddBinding(textColorBinding);
                textField.TextHorizontalJustification = HorizontalAlignment.Center;
                textField.TextVerticalJustfication = VerticalAlignment.Center;
                control.AddChild(textField);
            }
            /// <summary>
            /// A click travels from here to the entry's HandleGameTemplateSelected, then to the
            /// picker model's ModelToAdd_GameTemplateSelected, which updates the selection.
            /// </summary>
            private void But_ButtonClicked(object sender, ScreenLocationClickedArgs e)
            {
                if (this.GameTemplateSelected != null)
                {
                    this.GameTemplateSelected(this, null);
                }
            }
        }
    }
}
