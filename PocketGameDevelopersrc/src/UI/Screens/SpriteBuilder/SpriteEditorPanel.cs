/*
 * Builds and runs the sprite editing screen around one shared ClickableImagePanelModel. The
 * constructor assembles the action bar, brush tools, color swatch, pixel canvas with grid overlay,
 * animation and zoom side pane, frame strip and command tools, and binds their visibility and
 * style to model properties such as PreviewModeDisabled and ZoomPanelActive. The panel subscribes
 * to the model's ColorChanged, TextureChanged and setTutorialOff events, and forwards back clicks,
 * Ctrl hotkeys and picked colors to it. Color picking opens a second screen tagged with intent
 * code 82, whose result comes back through TransitionReturnedWithIntentResult. The panel is also
 * the template selector that builds the frame strip for the frame list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PocketGameDeveloper.src.GameObjects;
using PocketGameDeveloper.src.UI.Screens.Components.UILineDrawing;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using System.Collections.Generic;


namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{

    /// <summary>
    /// A panel in charge of editing a sprite
    /// </summary>
    public class SpriteEditorPanel : UIControl, IUITemplateSelector
    {
        /// <summary>
        /// Shared editor state. Only the three-argument constructor assigns it, and Update, every
        /// handler and ConstructForData read it.
        /// </summary>
        private ClickableImagePanelModel model;

        /// <summary>
        /// The pixel canvas inside the aspect ratio wrapper; Model_TextureChanged pushes the frame
        /// size onto it.
        /// </summary>
        private ClickableImagePanel clickableImagePanel;

        private TextBlock spriteTypeName;

        /// <summary>
        /// Created only when the constructor gets isNew as true; setTuturoialOff hides it.
        /// </summary>
        private ImagePanel tutImage;

        private Dictionary<ClickableImagePanelModel.BrushType, Button> brushTypeToSelectedButtons;

        public Button pencilButton { get; set; }

        public ImagePanel brushDefaultImagePanel { get; set; }

        public ImagePanel eraseDefaultImagePanel { get; set;}

        public Button eraseButton { get; set; }

        /// <summary>
        /// Hidden while the color picker screen is open and shown again when the intent with code
        /// 82 returns.
        /// </summary>
        private Button colorButton;

        public Button currentSelectedButton { get; set; }

        /// <summary>
        /// Tinted 1x1 overlay on top of the checkerboard; its ImageColor mirrors
        /// model.CurrentColor.
        /// </summary>
        private ImagePanel colorButtonImage;

        /// <summary>
        /// Raised by BackButton_ButtonClicked; the constructor subscribes the model's
        /// UI_BackButtonClicked to it.
        /// </summary>
        public event EventHandler BackClicked;

        /// <summary>
        /// Property key taken from the AspectRatioPanel wrapper and reused in Model_TextureChanged
        /// to set the canvas ratio from the frame dimensions.
        /// </summary>
        private PropertyMetadata<Vector2> aspectRatio;

        private DateTime enteredTime;

        private Button copyButton;

        private Button pasteButton;

        private IAssetCacheSystem assetCacheSystem;

        /// <summary>
        /// Builds only the base control and leaves every field unset.
        /// </summary>
        public SpriteEditorPanel(ISystemProvider systemProvider)
            : base(systemProvider)
        {

        }

        /// <summary>
        /// When isNew is true, a full-screen tutorial image is added on top of everything else.
        /// </summary>
        public SpriteEditorPanel(ClickableImagePanelModel model, ISystemProvider systemProvider, bool isNew)
            : base(systemProvider)
        {
            this.model = model;
            assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();
            IFilePathSystem pathSystem = systemProvider.GetSystem<IFilePathSystem>();

            this.UIStyleVariant = 6;

            //The top of the focus area is locked with an action bar.
            UIControl actionBarBackground = new UIControl(systemProvider)
            {
                Width = 1f,
                Height = 1f,
                X = 0f,
                Y = 0f,
                UIStyleVariant = UIStyles.Flat,
                BackgroundSkinColor = new Color(100, 100, 100)
            };
            // Bound so the bar's background shows only while PreviewModeDisabled is true; most
            // top-level sections share this binding.
            actionBarBackground.AddBinding(new DataBinding("UIIsVisible", "PreviewModeDisabled", systemProvider));
            this.AddChild(actionBarBackground);

            //The action bar
            var actionBar = new StackPanel(systemProvider)
            {
                Height = 1f / 8f,
                StackSpacing = 1f / 200f,
                Width = 0.27f
            };
            actionBar.AddBinding(new DataBinding("UIIsVisible", "PreviewModeDisabled", systemProvider));
            this.AddChild(actionBar);

            Button returnButton = new Button(systemProvider);
            // Pressing swaps in the pressed arrow sprite, and clicking resets the tint and raises
            // BackClicked.
            returnButton.ButtonPressed += BackArrowButton_ButtonPressed;
            returnButton.ButtonClicked += BackButton_ButtonClicked;
            returnButton.Width = 0.25f;
            returnButton.UIStyleVariant = UIStyles.Void;
            ObjectHandle<SpriteImage> oldSpriteHandle = null;
            oldSpriteHandle = assetCacheSystem.LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow");
            SpriteImagePanel returnButtonImage = new SpriteImagePanel(oldSpriteHandle, systemProvider);
            // Both back-button handlers cast Children[0] to SpriteImagePanel, so this image must
            // stay the button's first child.
            returnButton.AddChild(returnButtonImage);
            actionBar.AddChild(returnButton);

            Button spriteSettingsButton = new Button(systemProvider);
            spriteSettingsButton.ButtonClicked += SpriteSettingsButton_ButtonClicked;
            spriteSettingsButton.Width = 0.25f;
            spriteSettingsButton.UIStyleVariant = UIStyles.Void;
            actionBar.AddChild(spriteSettingsButton);
            ObjectHandle<SpriteImage> spriteSettingsButtonImageHandle = null;
            spriteSettingsButtonImageHandle = assetCacheSystem.LoadAssetBySpecialName<SpriteImage>("gears");
            SpriteImagePanel spriteSettingsButtonImage = new SpriteImagePanel(spriteSettingsButtonImageHandle, systemProvider);
            spriteSettingsButton.AddChild(spriteSettingsButtonImage);

            Button toggleToolsButton = new Button(systemProvider);
            toggleToolsButton.Width = 0.25f;
            // The style switches between Button and Void through the converter, depending on
            // ZoomPanelActive.
            toggleToolsButton.AddBinding(new DataBinding("UIStyleVariant","ZoomPanelActive", systemProvider));
            // DataBindings[0] is the binding added just above. Adding another binding to this
            // button first would attach the converter to the wrong one.
            toggleToolsButton.DataBindings[0].DataConverter = new BoolToIntConverter(UIStyles.Button, UIStyles.Void);
            // Clicking raises ZoomButtonClicked through an event binding rather than a direct
            // handler here.
            toggleToolsButton.AddEventBinding(new SimpleEventBinding("ZoomButtonClicked", "ButtonClicked", systemProvider));
            ObjectHandle<SpriteImage> gamepadSpriteImageHandle = null;
            gamepadSpriteImageHandle = assetCacheSystem.LoadAssetBySpecialName<SpriteImage>("gamepad");
            SpriteImagePanel gamepadImage = new SpriteImagePanel(gamepadSpriteImageHandle, systemProvider);
            toggleToolsButton.AddChild(gamepadImage);
            actionBar.AddChild(toggleToolsButton);

            //The settings pane. Grey background done here now.
            UIControl settingsBackground = new UIControl(systemProvider);
            settingsBackground.AddBinding(new DataBinding("UIIsVisible", "PreviewModeDisabled", systemProvider));
            this.AddChild(settingsBackground);

            //First we add the brush tool panel.
            BrushToolPanel brushToolPanel = new BrushToolPanel(systemProvider);
            // The brush panel is driven by model.brushTools. It also hosts the color button, so
            // that button's position is relative to this panel.
            brushToolPanel.DataContext = model.brushTools;
            brushToolPanel.Width = 0.2f;
            brushToolPanel.Height = 1f;
            brushToolPanel.X = 0.8f;
            brushToolPanel.Y = 0f;
            brushToolPanel.UIStyleVariant = 1;
            settingsBackground.AddChild(brushToolPanel);



            Button tutorialButton = new Button(systemProvider);
            // Width is measured against the control's height, so the button keeps its shape when
            // the screen's aspect ratio changes.
            tutorialButton.WidthType = DimensionType.ControlHeight;
            tutorialButton.Width = 0.135f;
            tutorialButton.Height = 0.12f;
            tutorialButton.X = 0.91f;
            tutorialButton.Y = 0.88f;
            tutorialButton.UIStyleVariant = 3;
            // A click is routed as ToggleViewTool through an event binding.
            tutorialButton.AddEventBinding(new SimpleEventBinding("ToggleViewTool", "ButtonClicked", systemProvider));
            this.AddChild(tutorialButton);

            ObjectHandle<SpriteImage> tutorialSpriteImageHandle = assetCacheSystem.LoadAssetBySpecialName<SpriteImage>("picture");
            var tutorialImagePanel = new SpriteImagePanel(tutorialSpriteImageHandle, systemProvider);
            tutorialImagePanel.Width = 0.8f;
            tutorialImagePanel.X = 0.1f;
            tutorialButton.AddChild(tutorialImagePanel);


            //Then colors.
            colorButton = new Button(systemProvider);
            colorButton.WidthType = DimensionType.ControlHeight;
            colorButton.Width = 0.135f;
            colorButton.Height = 0.12f;
            colorButton.X = 0.05f;
            colorButton.Y = 0.88f;
            colorButton.UIStyleVariant = 5;
            colorButton.BackgroundSkinColor = new Color(50, 50, 50);
            colorButton.ButtonClicked += ColorButton_ButtonClicked;
            colorButton.Padding = new Vector4(0.01f, 0.01f, 0.005f, 0.01f);

            // The color button is parented to the brush panel, so X 0.05 and Y 0.88 are fractions
            // of that panel.
            brushToolPanel.AddChild(colorButton);

            //The image with a checkboard background is first, then we overlay the current color over it.
            ObjectHandle<STexture> checkboardBackgroundhandle = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<STexture>("checkboard_bg");
            var checkboardImagePanel = new ImagePanel(checkboardBackgroundhandle, systemProvider);
            colorButton.AddChild(checkboardImagePanel);

            // A 1x1 texture gives a plain surface that ImageColor can tint into the current color.
            ObjectHandle<STexture> colorTextureHandle = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(1, 1);

            colorButtonImage = new ImagePanel(colorTextureHandle, new Rectangle(0, 0, 1, 1), systemProvider);
            colorButtonImage.ImageColor = model.CurrentColor;
            // Alpha blending lets a translucent current color show the checkerboard underneath.
            colorButtonImage.BlendState = CaldaTra.Graphics.DrawCommandBase.BlendState.AlphaBlend;
            colorButton.AddChild(colorButtonImage);


            //The center area must be a clickable image panel.
            clickableImagePanel = new ClickableImagePanel(model, systemProvider);

            //The z-index gets offset on child panels in ui, so we add this and then we add the grid to this ui control instead of the ClickableImagePanel.
            UIControl gridZIndexOffset = new UIControl(systemProvider);
            // The grid goes into this extra control instead of the canvas itself, to account for
            // the per-child z-index offset.
            clickableImagePanel.AddChild(gridZIndexOffset);

            // 16x16 is only a starting size; the next lines replace it with the first frame's
            // pixel dimensions.
            DrawGridForControl gridLinesForClickableImagePanel = new DrawGridForControl(16, 16, Color.Black, systemProvider);
            gridLinesForClickableImagePanel.AddBinding(new DataBinding("RenderGridEnabled", "PixelGridVisible", systemProvider));
            gridZIndexOffset.AddChild(gridLinesForClickableImagePanel);
            // The model keeps a reference to the grid so the settings screen can change it.
            model.gridAccess = gridLinesForClickableImagePanel;//expose this to the settings, via the model
            // One grid cell per pixel, so a 32x24 first frame gives 32 columns and 24 rows. The
            // current animation needs at least one frame here.
            gridLinesForClickableImagePanel.NumColumns = model.CurrentAnimation.AnimationFrames[0].FrameImage.SourceRectangle.Width;
            gridLinesForClickableImagePanel.NumRows = model.CurrentAnimation.AnimationFrames[0].FrameImage.SourceRectangle.Height;

            //We want the panel to have an aspect ratio equal to the frame difmensions, and we want its size to always be restricted to the below resolution.
            AspectRatioPanel imagePanel = new AspectRatioPanel(systemProvider);
            imagePanel.AddChild(clickableImagePanel);
            imagePanel.Width = 0.45f;
            imagePanel.Height = 0.8f;
            imagePanel.X = 0.2725f;
            imagePanel.Y = 0f;

            // Kept so that later texture changes can update the wrapper's ratio through SetValue.
            aspectRatio = imagePanel.AspectRatioMetadata;

            imagePanel.UIStyleVariant = 6;

            this.AddChild(imagePanel);

            this.model.ColorChanged += Model_ColorChanged;
            this.model.TextureChanged += Model_TextureChanged;

            // Back clicks reach the model through the BackClicked event rather than a direct call.
            BackClicked += this.model.UI_BackButtonClicked;

            //Then a notify list for the frames
            UIControl framePanelBG = new UIControl(systemProvider);
            // Each item in NotifyListForFramePanel is turned into a control by ConstructForData,
            // because this panel is set as the template.
            framePanelBG.AddBinding(new DataBinding("ItemsSource", "NotifyListForFramePanel", systemProvider));
            framePanelBG.ItemsSourceTemplate = this;

            framePanelBG.AddBinding(new DataBinding("UIIsVisible", "PreviewModeDisabled", systemProvider));
            this.AddChild(framePanelBG);


            // Script editor background (draw background in here because it  hides the entity visual if done out of this control
            UIControl scriptEditorBackground = new UIControl(systemProvider)
            {
                Width = 0.27f,
                Height = 0.675f,
                X = 0f,
                Y = 0.125f,
                UIStyleVariant = UIStyles.Flat,
                BackgroundSkinColor = new Color(220, 220, 220)
            };
            scriptEditorBackground.AddBinding(new DataBinding("UIIsVisible", "PreviewModeDisabled", systemProvider));
            this.AddChild(scriptEditorBackground);


            // This page is visible only while ZoomPanelActive is false, through the negating
            // converter. It shares the area with pageIsPreviewMode, which uses the opposite
            // condition.
            UIControl pageIsNotPreviewMode = new UIControl(systemProvider);
            pageIsNotPreviewMode.AddBinding(new DataBinding("UIIsVisible", "ZoomPanelActive", systemProvider));
            // Index 0 is the single binding just added to this control.
            pageIsNotPreviewMode.DataBindings[0].DataConverter = new BoolNegateConverter();
            scriptEditorBackground.AddChild(pageIsNotPreviewMode);

            // The animation list receives the animations collection both as a constructor argument
            // and as its DataContext.
            var animationHierarchy = new AnimationsPanel(model.CurrentAnimationsCollection, systemProvider);
            animationHierarchy.X = 0f;
            animationHierarchy.UIStyleVariant = UIStyles.Flat;
            animationHierarchy.BackgroundSkinColor = new Color(245, 245, 245);
            animationHierarchy.DataContext = model.CurrentAnimationsCollection;
            pageIsNotPreviewMode.AddChild(animationHierarchy);


            // No converter here, so this page shows exactly when the animation page above is
            // hidden.
            UIControl pageIsPreviewMode = new UIControl(systemProvider);
            pageIsPreviewMode.AddBinding(new DataBinding("UIIsVisible", "ZoomPanelActive", systemProvider));
            scriptEditorBackground.AddChild(pageIsPreviewMode);


            // The zoom preview gets the model itself and binds to model.zoomVM.
            var zoomPreviewPanel = new ZoomPanel(model, systemProvider);
            zoomPreviewPanel.DataContext = model.zoomVM;
            zoomPreviewPanel.BackgroundSkinColor = new Color(245, 245, 245);
            pageIsPreviewMode.AddChild(zoomPreviewPanel);

            UIControl graphicsEditorBackground = new UIControl(systemProvider);
            graphicsEditorBackground.AddBinding(new DataBinding("UIIsVisible", "PreviewModeDisabled", systemProvider));
            this.AddChild(graphicsEditorBackground);

            //Then the command tools
            var commandTools = new CommandToolStack(systemProvider);
            // Command tools bind to model.commandTools.
            commandTools.DataContext = model.commandTools;
            graphicsEditorBackground.AddChild(commandTools);

            // Log custom event
            enteredTime = DateTime.UtcNow;

            // Logs a PageEnter analytics event with the page name SpriteEditor.
            systemProvider.GetSystem<IAnalyticsSystem>().LogCustom("PageEnter",
                new Dictionary<string, object>(){
                    { "PageName", "SpriteEditor" }
                });

            if (isNew)
            {
                // The tutorial image spans the whole panel, shifted up by a tenth of its height.
                ObjectHandle<STexture> tutImageHandle = assetCacheSystem.LoadAssetBySpecialName<STexture>("tutSpriteImage");
                tutImage = new ImagePanel(tutImageHandle, systemProvider);
                tutImage.X = 0f;
                tutImage.Y = -0.1f;
                tutImage.Width = 1f;
                tutImage.Height = 1f;
                // setTuturoialOff unsubscribes itself, so the model can hide the tutorial only
                // once.
                this.model.setTutorialOff += setTuturoialOff;
                this.AddChild(tutImage);

            }

        }

        /// <summary>
        /// Runs the base update, then reads keyboard shortcuts. Only Left Ctrl counts as the
        /// modifier. Each of Z, Y, C and V is checked on its own, so several letters pressed in the
        /// same frame each send their tool action in that order.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            IInputSystem input = systemProvider.GetSystem<IInputSystem>();

            #region hotkeys
            if (input.RawKeyboard.Check(Keys.LeftControl))
            {
                if (input.RawKeyboard.Pressed(Keys.Z))
                {
                    model.ToolButtonClicked(ClickableImagePanelModel.BrushType.Undo);
                }
                if (input.RawKeyboard.Pressed(Keys.Y))
                {
                    model.ToolButtonClicked(ClickableImagePanelModel.BrushType.Redo);
                }
                if (input.RawKeyboard.Pressed(Keys.C))
                {
                    model.ToolButtonClicked(ClickableImagePanelModel.BrushType.Copy);
                }
                if (input.RawKeyboard.Pressed(Keys.V))
                {
                    model.ToolButtonClicked(ClickableImagePanelModel.BrushType.Paste);
                }
            }
            #endregion




        }

        #region button control actions

        /// <summary>
        /// Does nothing if the input was already handled. Otherwise it builds a settings model from
        /// the model's SourceEntity and the model, and shows it on a newly activated screen.
        /// </summary>
        private void SpriteSettingsButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            if (!e.InputSystem.Handled)
            {
                SpriteEditorSettingsModel spriteSettingsModel = new SpriteEditorSettingsModel(this.model.SourceEntity, this.model, this.systemProvider);
                SpriteSettingsScreen settingsScreen = new SpriteSettingsScreen(spriteSettingsModel, this.systemProvider);
                settingsScreen.DataContext = spriteSettingsModel;

                // The screen handle must exist and hold the settings screen before TransitionTo is
                // called with it.
                var secondaryScreenHandle = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
                secondaryScreenHandle.Ref.AddChild(settingsScreen);

                ((UIControl)sender).ScreenManager.Ref.TransitionTo(secondaryScreenHandle, null, null);
            }
        }

        /// <summary>
        /// Shows the pressed arrow sprite; BackButton_ButtonClicked later resets the tint to white
        /// but leaves the sprite swapped.
        /// </summary>
        private void BackArrowButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            var senderButton = (Button)sender;
            SpriteImagePanel spriteImagePanel = (SpriteImagePanel)senderButton.Children[0];
            var pressedSpriteHandle = assetCacheSystem.LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow_pressed");
            spriteImagePanel.SpriteImage = pressedSpriteHandle;
        }

        /// <summary>
        /// The tint is reset on every click. BackClicked is raised only when the input is unhandled
        /// and someone is subscribed.
        /// </summary>
        private void BackButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var senderButton = (Button)sender;
            SpriteImagePanel spriteImagePanel = (SpriteImagePanel)senderButton.Children[0];
            spriteImagePanel.ImageColor = new Color(255, 255, 255);

            if (!e.InputSystem.Handled && BackClicked != null)
            {
                BackClicked.Invoke(this, null);
            }
        }

        /// <summary>
        /// Shades the pressed button to light grey.
        /// </summary>
        private void ReturnButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            var senderButton = (Button)sender;
            senderButton.BackgroundSkinColor = new Color(200, 200, 200);
        }

        /// <summary>
        /// Skips the update when there is no current frame. A 16x32 frame sets the ratio to (16,
        /// 32), giving a canvas twice as tall as wide.
        /// </summary>
        private void Model_TextureChanged(object sender, EventArgs e)
        {
            if (model.CurrentAnimationFrame != null)
            {
                clickableImagePanel.SetValue(aspectRatio, new Vector2(model.CurrentAnimationFrameSourceRectangle.Width, model.CurrentAnimationFrameSourceRectangle.Height));
            }
        }

        /// <summary>
        /// Ignores handled input. Otherwise it hides the color button and opens the picker on a new
        /// screen.
        /// </summary>
        private void ColorButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            if (e.InputSystem.Handled)
            {
                return;
            }

            //Disable the color button until this screen quits.
            colorButton.IsVisible = false;

            //Each project has an independent palette, so let's query the local settings to see which one is is on and use the proper one.
            string indexKey = "localPaletteIndex";
            // The palette index is stored per project as a local setting. If it is missing or
            // empty, palette 0 is used.
            IFileSystemAccessor system = systemProvider.GetSystem<IFileSystemAccessor>();
            string localPaletteIndex = system.GetLocalSetting(indexKey);
            int index = 0;
            if (!String.IsNullOrEmpty(localPaletteIndex))
            {
                // int.Parse throws if the stored text is not an integer, and the value must be a
                // valid index into ColorListConstants.ColorPalettes.
                index = int.Parse(localPaletteIndex);
            }
            GenericColorPickerModel colorModel = new GenericColorPickerModel(ColorListConstants.ColorPalettes[index], "Choose a color");
            // The picker starts at the model's current color.
            GenericColorPickerScreen colorPickerScreen = new GenericColorPickerScreen(model.CurrentColor, systemProvider);
            colorPickerScreen.DataContext = colorModel;

            //Transitions want a screen handle.
            var screenHandle = base.ScreenManager.Ref.ActivateNewScreen();
            screenHandle.Ref.AddChild(colorPickerScreen);

            // Code 82 tags this request, so TransitionReturnedWithIntentResult can recognize the
            // picker's return.
            TransitionIntent intent = new TransitionIntent(82, null);
            base.ScreenManager.Ref.TransitionToWithIntent(screenHandle, null, null, intent);
        }

        /// <summary>
        /// If the user canceled out, do nothing. 
        /// 
        /// If the user accepted a color, then set the CurrentColor in the ClickableImagePanelModel to the chosen color.
        /// </summary>
        /// <param name="intent"></param>
        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // A null intent returns early, and the color button stays hidden in that case.
            base.TransitionReturnedWithIntentResult(intent);
            if (intent == null)
            {
                return;
            }
            // Returns with any other code are ignored here and leave the color button as it is.
            if (intent.IntCode == 82)
            {
                //Re-enable the color button button after this screen completes its work.
                colorButton.IsVisible = true;

                // Only a Success result with a non-null value changes anything. The value is cast
                // straight to Color, so the picker must return a boxed Color.
                if (intent.IntentResult == TransitionIntentResult.Success)
                {
                    if (intent.ResultValue != null)
                    {
                        Color color = (Color)intent.ResultValue;
                        ColorPaletteColorChangedArgs objectArgs = new ColorPaletteColorChangedArgs(color);
                        // The new color is passed to the model's palette handler as if a palette
                        // color had changed.
                        model.UIResponse_ColorPaletteColorChanged(this, objectArgs);
                    }
                }
                else
                {
                    return;
                }
            }
        }

        #endregion button control actions

        /// <summary>
        /// Logs the change, then copies model.CurrentColor onto the swatch overlay.
        /// </summary>
        private void Model_ColorChanged(object sender, EventArgs e)
        {
            systemProvider.GetSystem<CaldaTra.Engine.ILogSystem>().LogInfo("UI SHOULD RESPOND TO COLOR CHANGED");
            colorButtonImage.ImageColor = model.CurrentColor;
        }

        /// <summary>
        /// Hides the tutorial image and removes itself from the model event so it runs once.
        /// </summary>
        public void setTuturoialOff(object sender, EventArgs e)
        {
            tutImage.IsVisible = false;
            this.model.setTutorialOff -= setTuturoialOff;
        }

        #region IUITemplateSelector interface

        /// <summary>
        /// Requires the exact type SpriteEditorAnimationModel, so subclasses fall to the error
        /// branch. The frame panel is always built from model.CurrentAnimation, not from the
        /// dataContext passed in.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            if (dataContext.GetType() == typeof(SpriteEditorAnimationModel))
            {
                SpriteEditorFramePanel control = new SpriteEditorFramePanel(model.CurrentAnimation, systemProvider);
                control.DataContext = model.CurrentAnimation;
                control.Width = 0.8f;
                // Height 0.1925 from Y 0.805 puts the strip's bottom edge at 0.9975 of the parent.
                control.Height = 0.1925f;
                control.X = 0f;
                control.Y = 0.805f;
                control.UIStyleVariant = UIStyles.Flat;
                control.BackgroundSkinColor = new Color(230, 230, 230);
                return control;
            }
            else
            {
                // Any other item type is shown as the text "Unhandled Case".
                TextBlock errorCase = new TextBlock(systemProvider);
                errorCase.Text = "Unhandled Case";
                return errorCase;
            }
        }

        #endregion
    }
}
