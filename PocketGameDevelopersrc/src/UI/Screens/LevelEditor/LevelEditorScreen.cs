/*
 * Assembles the level editor screen around a LevelEditorVM. The pieces are a panel showing the
 * model's render target, the interaction layer over it, a navigation bar, a tool bar, a layer
 * button and a right-side toolbar with New and More buttons. Each frame, Update runs the model's
 * game update, and the model draws before this control builds its own draw commands. HandleInput
 * turns pinch gestures and the plus and minus keys into camera zoom and pan before passing input
 * on. A pinch sets the model flag that the interaction layer reads to skip the next click.
 * Returning transitions either deliver a background colour to the model or are passed to
 * HandleReturnWithIntent.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Structures;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.LevelPlacementHelpers;

using CaldaTra.Engine.Referencing;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.LevelEditorTools;
using CaldaTra.Engine.Binding;
using CaldaTra.UI;
using System.ComponentModel;
using System.Net.Http;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder;
using CaldaTra.Engine.Input;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    public class LevelEditorScreen : UIControl
    {
        private LevelEditorVM model;
        private LevelEditorInteractionScreen levelEditorInteraction;
        private ImagePanel engineDrawingPanel;

        private DateTime enteredTime;

        private ObjectHandle<SpriteImage> moreButtonTexture;
        private Button moreButton;

        /// <summary>
        /// Handed to the model in the constructor so the model can fill it.
        /// </summary>
        public StackPanel rightSideToolbar { get; private set; }

        public event EventHandler UI_NewObjectClicked;
        public event EventHandler UI_MoreObjectClicked;


        /// <summary>
        /// currentZoomLevel is the zoom last applied. initialZoomLevel is the zoom at the start of
        /// the current pinch, and each pinch scales from it.
        /// </summary>
        private float currentZoomLevel = 1;
        private float initialZoomLevel = 1;
        /// <summary>
        /// Finger distance at the start of a pinch; 0 means no pinch is in progress, so the next
        /// pinch sample records a new start.
        /// </summary>
        private float previousDelta = 0;

        /// <summary>
        /// Midpoint of the previous pinch sample, used to pan the camera step by step.
        /// </summary>
        private Vector2 originalMidpoint;

        private TransitionIntent sourceIntent;

        private IAssetCacheSystem assetCache;


        public LevelEditorScreen(ISystemProvider systemProvider) : base(systemProvider)
        {

        }




        /// <summary>
        /// The model becomes the DataContext. The event and data bindings below name handlers and
        /// properties by string.
        /// </summary>
        public LevelEditorScreen(LevelEditorVM model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            DataContext = model;

            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            var filePathSystem = systemProvider.GetSystem<IFilePathSystem>();

            var editorAreaPanel = new UIControl(systemProvider);
            // All widgets go into editorAreaPanel in this order: the render target image, the
            // interaction layer, then the navigation, toggle, tool and toolbar widgets.
            AddChild(editorAreaPanel);
            engineDrawingPanel = new ImagePanel(model.RenderTargetTexture, systemProvider);
            // The render target has the screen's pixel size, as the panel has, so it fills the
            // panel pixel for pixel and a tap lands where the level is drawn.
            engineDrawingPanel.ImageFillOptions = AspectRatioFillOptions.Stretch;
            editorAreaPanel.AddChild(engineDrawingPanel);

            // The interaction layer shares this screen's model, so the pinch flag set here is the
            // same flag it reads.
            levelEditorInteraction = new LevelEditorInteractionScreen(model, systemProvider);
            editorAreaPanel.AddChild(levelEditorInteraction);

            EditorNavigationVM editorNavigationVM = new EditorNavigationVM(model, null, false, systemProvider);
            EditorNavigationBar navigationBar = new EditorNavigationBar(systemProvider);
            navigationBar.DataContext = editorNavigationVM;
            editorAreaPanel.AddChild(navigationBar);

            ToggleDrawWidgetsVM toggleDrawWidgetsVM = new ToggleDrawWidgetsVM(model, systemProvider);
            ToggleDrawWidgetsButton toogleDrawScreen = new ToggleDrawWidgetsButton(systemProvider);
            // An X of 0.2 with right alignment matches the 0.2 width of rightSideToolbar. The
            // toggle's Y of 0.485 is the layer button's 0.385 plus its 0.1 height.
            toogleDrawScreen.X = 0.2f;
            toogleDrawScreen.HorizontalAlignment = HorizontalAlignment.Right;
            toogleDrawScreen.Y = 0.485f;
            toogleDrawScreen.Width = 0.075f;
            toogleDrawScreen.Height = 0.1f;
            toogleDrawScreen.DataContext = toggleDrawWidgetsVM;
            editorAreaPanel.AddChild(toogleDrawScreen);
           
            
            LevelEditorToolsVM toolSelectVM = new LevelEditorToolsVM(model, systemProvider);
            LevelEditorToolsScreen toolBar = new LevelEditorToolsScreen(systemProvider);
            toolBar.DataContext = toolSelectVM;
            editorAreaPanel.AddChild(toolBar);


            // Button to change the current layer
            Button layerButton = new Button(systemProvider);
            layerButton.Height = 0.1f;
            // The click is routed by name to LayerButton_ButtonClicked.
            layerButton.AddEventBinding(new SimpleEventBinding("LayerButton_ButtonClicked", "ButtonClicked", systemProvider));
            layerButton.X = 0.2f;
            layerButton.HorizontalAlignment = HorizontalAlignment.Right;
            layerButton.Y = 0.385f;
            layerButton.Width = 0.075f;
            editorAreaPanel.AddChild(layerButton);

            // Shows currently selected layer
            SpriteImagePanel layerButtonImagePanel = new SpriteImagePanel(systemProvider);
            // The image follows the CurrentLayerImage property, so it changes with the selected
            // layer.
            layerButtonImagePanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "CurrentLayerImage", systemProvider));
            layerButtonImagePanel.X = 0.1f;
            layerButtonImagePanel.Width = 0.8f;
            layerButton.AddChild(layerButtonImagePanel);

            // set up main editing menus
            rightSideToolbar = new StackPanel(systemProvider);
            rightSideToolbar.Height = 1f;
            rightSideToolbar.Y = 0f;
            rightSideToolbar.Width = 0.2f;
            rightSideToolbar.HorizontalAlignment = HorizontalAlignment.Right;
            rightSideToolbar.UIStyleVariant = 1;
            rightSideToolbar.BackgroundSkinColor = new Color(230, 230, 230);
            rightSideToolbar.IsVisible = true;

            rightSideToolbar.Direction = StackPanelDirection.Vertical;
            editorAreaPanel.AddChild(rightSideToolbar);

            StackPanel bottomFloatingPanel = new StackPanel(systemProvider);
            bottomFloatingPanel.Direction = StackPanelDirection.Horizontal;
            bottomFloatingPanel.StackSpacing = 0.05f;
            bottomFloatingPanel.Height = 0.15f;
            bottomFloatingPanel.UIStyleVariant = 1;
            bottomFloatingPanel.Padding = new Vector4(0, 0, 0, 0.2f);
            bottomFloatingPanel.BackgroundSkinColor = new Color(180,180,180);
            // The New and More buttons sit in this horizontal strip at the start of the vertical
            // toolbar, after a 0.025 wide spacer.
            rightSideToolbar.AddChild(bottomFloatingPanel);

            UIControl playtestSpacingControl = new UIControl(systemProvider);
            playtestSpacingControl.Height = 0.01f;
            rightSideToolbar.AddChild(playtestSpacingControl);

            UIControl buttomSpacingControl = new UIControl(systemProvider);
            buttomSpacingControl.Width = 0.025f;
            bottomFloatingPanel.AddChild(buttomSpacingControl);

          
            Button btnNew = new Button(systemProvider);
            btnNew.Width = 0.45f;
            // Both the pressed and clicked events are routed by name, to NewButton_ButtonPressed
            // and NewButton_ButtonClicked.
            btnNew.AddEventBinding(new SimpleEventBinding("NewButton_ButtonPressed", "ButtonPressed", systemProvider));
            btnNew.AddEventBinding(new SimpleEventBinding("NewButton_ButtonClicked", "ButtonClicked", systemProvider));
            btnNew.UIStyleVariant = 2;
            btnNew.BackgroundSkinColor = new Color(51, 57, 65);
            var newButtonTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");
            SpriteImagePanel newButtonImgPanel = new SpriteImagePanel(newButtonTexture, systemProvider);
            newButtonImgPanel.X = 0.1f;
            newButtonImgPanel.Y = 0.1f;
            newButtonImgPanel.Height = 0.8f;
            newButtonImgPanel.Width = 0.8f;
            btnNew.AddChild(newButtonImgPanel);
            bottomFloatingPanel.AddChild(btnNew);

            moreButton = new Button(systemProvider);
            // This texture handle is kept in a field, whereas the New button's texture is only a
            // local.
            moreButtonTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("lvlTool_moreButton");
            moreButton.Width = 0.45f;
            moreButton.AddEventBinding(new SimpleEventBinding("MoreButton_ButtonPressed", "ButtonPressed", systemProvider));
            moreButton.AddEventBinding(new SimpleEventBinding("MoreButton_ButtonClicked", "ButtonClicked", systemProvider));
            moreButton.UIStyleVariant = 2;
            moreButton.BackgroundSkinColor = new Color(51, 57, 65);
            SpriteImagePanel moreButtonImgPanel = new SpriteImagePanel(moreButtonTexture, systemProvider);
            moreButtonImgPanel.X = 0.1f;
            moreButtonImgPanel.Y = 0.1f;
            moreButtonImgPanel.Height = 0.8f;
            moreButtonImgPanel.Width = 0.8f;
            moreButton.AddChild(moreButtonImgPanel);
            bottomFloatingPanel.AddChild(moreButton);


            // The toolbar is set on the model before createQuickAccessBar(false) runs, so that
            // call can reach it.
            model.rightSideToolbar = rightSideToolbar;
            model.createQuickAccessBar(false);


            // The entry time is recorded, and a PageEnter analytics event is logged with the page
            // name.
            enteredTime = DateTime.UtcNow;
            IAnalyticsSystem analytics = systemProvider.GetSystem<IAnalyticsSystem>();
            analytics.LogCustom("PageEnter", new Dictionary<string, object>() { { "PageName", "LevelEditor" } });

        }
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            // The intent this screen was opened with is kept in sourceIntent.
            sourceIntent = intent;
        }
        private void SceneSelectButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            // The sender is cast to Button and turned black while pressed.
            Button b = (Button)sender;
            b.BackgroundSkinColor = Color.Black;
        }

        /// <summary>
        /// A null intent is ignored. A successful background colour picker result is unboxed as a
        /// Color and applied to the scene. A failed picker result is dropped, and any other intent
        /// code goes to the model.
        /// </summary>
        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);

            if (intent == null)
            {
                return;
            }
            if(intent.IntCode == (int)LevelEditorPageConstants.BACKGROUND_COLOR_PICKER_ID)
            {
                if(intent.IntentResult == TransitionIntentResult.Success)
                {
                    ColorPaletteColorChangedArgs eventArgs = new ColorPaletteColorChangedArgs((Color)intent.ResultValue);
                    model.SetSceneBackgroundColor(eventArgs.NewColor);
                }
            }
            else
            {
                model.HandleReturnWithIntent(intent);
            }
        }


        public override void HandleInput(IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, float deltaSeconds, RectangleFloat clippedInputRegion, ref Dictionary<int, bool> directlyOverFound)
        {
            // All queued gestures are drained on each call, before any child sees the input.
            while (Microsoft.Xna.Framework.Input.Touch.TouchPanel.IsGestureAvailable)
            {
                var gesture = Microsoft.Xna.Framework.Input.Touch.TouchPanel.ReadGesture();
                var deltas = gesture.Position - gesture.Position2;

                if (gesture.GestureType == Microsoft.Xna.Framework.Input.Touch.GestureType.Pinch)
                {
                    model.TwoFingerGuestureHappened = true;
                    // The first pinch sample records the finger distance and midpoint. The zoom is
                    // initialZoomLevel times the start distance over the current distance, clamped
                    // to 0.25–5. For example, from zoom 1 with fingers 200 apart, spreading to 400
                    // gives 0.5 and pinching to 100 gives 2.
                    if (previousDelta == 0)
                    {
                        previousDelta = deltas.Length();
                        originalMidpoint = new Vector2((gesture.Position.X + gesture.Position2.X) / 2, (gesture.Position.Y + gesture.Position2.Y) / 2);
                    }
                    float newZoom = initialZoomLevel * previousDelta / deltas.Length();
                    newZoom = (float)Math.Max(0.25, newZoom);
                    newZoom = (float)Math.Min(5, newZoom);
                    Vector2 newMidPoint = new Vector2((gesture.Position.X + gesture.Position2.X) / 2, (gesture.Position.Y + gesture.Position2.Y) / 2);
                    // The camera pans from the previous sample's midpoint to this one, and the
                    // midpoint is stored, so each sample adds only its own movement.
                    model.EditorCameraDraggedGuesture(originalMidpoint, newMidPoint);
                    originalMidpoint = newMidPoint;
                    currentZoomLevel = newZoom;
                    model.SetEditorCameraZoom(newZoom);
                    // Handled is what the interaction layer checks before acting, so it neither
                    // pans nor clicks during a pinch.
                    input.Handled = true;
                }
                else if (gesture.GestureType == Microsoft.Xna.Framework.Input.Touch.GestureType.PinchComplete)
                {
                    // The reached zoom becomes the base for the next pinch, and previousDelta is
                    // cleared so the next pinch measures a fresh start distance.
                    initialZoomLevel = currentZoomLevel;
                    previousDelta = 0;
                    input.Handled = true;
                }
            }
            // Each key press scales the zoom without any clamp: OemPlus by 0.5 and OemMinus by
            // 1.5, so 1 becomes 0.5 and then 0.75. initialZoomLevel is left unchanged, so the next
            // pinch scales from it and not from this value.
            if(input.RawKeyboard.Pressed(Microsoft.Xna.Framework.Input.Keys.OemPlus))
            {
                currentZoomLevel *= .5f;
                model.SetEditorCameraZoom(currentZoomLevel);
            }
            if (input.RawKeyboard.Pressed(Microsoft.Xna.Framework.Input.Keys.OemMinus))
            {
                currentZoomLevel *= 1.5f;
                model.SetEditorCameraZoom(currentZoomLevel);
            }

            // The base runs after gesture handling, so children see the Handled flag set by a
            // pinch.
            base.HandleInput(input, gatheredPresses, deltaSeconds, clippedInputRegion, ref directlyOverFound);

        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            // The model's game update runs after the base update of this control and its children.
            model.HandleGameUpdate(time);
        }

        protected override void HandleCalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            // The model draws before the base builds this control's draw commands, which include
            // the image panel showing the model's render target.
            model.HandleGameDraw(gameTime);

            base.HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);
        }


        #region Editor Handlers

        private void Model_PropertyChanged_CurrentScene(object sender, EventArgs e)
        {
            ILevelPlacementHelper plHelper = model.PlacementHelper;
            // The as cast yields null when the placement helper does not implement
            // ILevelLayerProvider.
            ILevelLayerProvider plHelperHasLayers = plHelper as ILevelLayerProvider;

          
        }

     
        #endregion
    }
}
