/*
 * Shows a scrollable grid of buttons, one for each sprite animation found on the loaded game's
 * prefabs, and each button shows its animation's first frame. The screen stores the intent it was
 * opened with. Clicking a button packs that frame's texture and source rectangle into an
 * ImageRect, marks the intent successful with the ImageRect as its result, and transitions back.
 * The full constructor builds the grid through populateAllEntities, which first unhooks and
 * removes any existing buttons.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    public class UIEditor_picker : UIControl
    {
        //members
        UIControl rootScreen;
        Button backButton;
        StackPanel quickBar;
        FlowPanel allObjectsBar;
        LevelEditorModel model;
        IAssetCacheSystem assetCache;
        ISystemProvider loadedGame;

        /// <summary>
        /// New buttons are created with variant 3.
        /// </summary>
        int buttonUnselectedVariant = 3;
        int buttonSelectedVariant = 6;

        /// <summary>
        /// The click handler fills in this stored intent, so the screen must be transitioned to
        /// before any button is clicked.
        /// </summary>
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            sourceIntent = intent;

        }
        TransitionIntent sourceIntent;

        /// <summary>
        /// Builds an empty control with no layout, asset cache or buttons.
        /// </summary>
        public UIEditor_picker(ISystemProvider systemProvider) : base(systemProvider)
        {
        
        }

        public UIEditor_picker(LevelEditorModel model, ISystemProvider systemProvider, ISystemProvider loadedGame) : base(systemProvider)
        {
            this.model = model;
            this.loadedGame = loadedGame;

            // The asset cache comes from the loaded game, not from the editor's own
            // systemProvider, so the listed prefabs are the game's.
            assetCache = loadedGame.GetSystem<IAssetCacheSystem>();


            this.UIStyleVariant = 1; //Color ingnoring texture
            this.BackgroundSkinColor = new Color(230, 230, 230);

            // The scroll panel goes into rootScreen, while the label and exit button are added to
            // this control directly.
            rootScreen = new UIControl(systemProvider);
            AddChild(rootScreen);

            var label = new TextBlock(systemProvider);
            label.Text = "Choose a new button image";
            label.Width = 0.7f;
            label.Height = 0.05f;
            label.HorizontalAlignment = HorizontalAlignment.Centered;
            label.TextHorizontalJustification = HorizontalAlignment.Centered;

            AddChild(label);

            var pickableObjectsScroll = new ScrollPanel(systemProvider);
            pickableObjectsScroll.Width = 0.8f;
            pickableObjectsScroll.X = 0.15f;

            pickableObjectsScroll.VerticalScrollEnabled = true;
            pickableObjectsScroll.Y = 0.15f;

            rootScreen.AddChild(pickableObjectsScroll);


            var exitButton = new ExitButton(systemProvider);
            AddChild(exitButton);

            this.allObjectsBar = new FlowPanel(systemProvider);
            allObjectsBar.Direction = StackPanelDirection.Horizontal;
            allObjectsBar.HorizontalFlowSpacing = 0.0099f;
            allObjectsBar.VerticalFlowSpacing = 0.0099f;
            // Height and both spacings are relative, and the same 0.0099 spacing is used between
            // columns and between rows.
            allObjectsBar.HeightType = DimensionType.Relative;
            allObjectsBar.HorizontalFlowSpacingType = PaddingMarginType.Relative;
            allObjectsBar.VerticalFlowSpacingType = PaddingMarginType.Relative;

            pickableObjectsScroll.AddChild(allObjectsBar);

            populateAllEntities();


        }

        private void Model_PropertyChanged_AvailableEntities(object sender, EventArgs e)
        {
            populateAllEntities();        
        }

      
        private void populateAllEntities()
        {

            // Unhooks each old button's click handler before clearing, so removed buttons keep no
            // reference to this screen. Every child is cast to Button, and only
            // createAllEntityButton adds children here.
            foreach(UIControl child in allObjectsBar.Children)
            {
                ((Button)child).ButtonClicked -= AllEntityButton_ButtonClicked;
            }
            allObjectsBar.Children.Clear();
            

            List<ObjectHandle<SpriteAnimation>> animations = new List<ObjectHandle<SpriteAnimation>>();

            var assetIds = assetCache.AllAssetIdsOfType<PrefabWrapper>();

            var animationEditor = loadedGame.GetSystem<IEditorToolsSystem>();

            foreach (var assetId in assetIds)
            {
                var dependentAssetGroupId = assetCache.AssetGroupIdForAsset(assetId);
                var dependentFileNames = assetCache.AssetsInAssetGroup(dependentAssetGroupId);

               
                // Only a prefab that is the first asset of its asset group is used. For a group
                // listing prefab A and then prefab B, A is loaded and B is skipped.
                if (dependentFileNames.IndexOf(assetId) == 0)
                {
                    var assetHandle = assetCache.LoadObject<PrefabWrapper>(assetId);

                    var prefab = assetHandle.Ref;
                    // The prefab's wrapped base object is treated as an entity, and the sprite
                    // animation tool for that entity supplies all of its animations.
                    var serializableTest = prefab.WrappedObject.BaseRef as EntityBase;

                    var assetId2 = serializableTest.SerializedAssetId;

                    var anims = animationEditor.GetToolWithAssetState<SpriteAnimationTool>(serializableTest).AllAnimationsForThisEntity();

                    animations.AddRange(anims);
                }
            }

            string templateType = string.Empty;
            systemProvider.GetSystem<IGameMetadataSystem>().TryGetMetadataValue("GameTemplateType", out templateType);


            // One button per collected animation, in the order collected.
            foreach (ObjectHandle<SpriteAnimation> anim in animations)
            {
                allObjectsBar.AddChild(createAllEntityButton(anim.Ref));
            }


        }

        private Button createAllEntityButton(SpriteAnimation spriteAnim)
        {
            int numCols = 4;
            float colSpacing = 0.01f;

            float totalSpacingWidth = (numCols - 1) * colSpacing;
            float elementWidth = (1.0f - totalSpacingWidth) / numCols;


            var button = new Button(systemProvider);
            // Width 0.2, and a height of 0.2 of the container's width, keep each button square
            // whatever the container's height.
            button.Width = 0.2f;
            button.Height = 0.2f;
            button.HeightType = DimensionType.RelativeToContainersWidth;
            button.UIStyleVariant = buttonUnselectedVariant;
            button.ButtonClicked += AllEntityButton_ButtonClicked;

            // Uses the first frame's atlas texture and source rectangle, so the animation must
            // have at least one frame.
            ObjectHandle<STexture> sprTexture = spriteAnim.AnimationFrames.ToList()[0].Ref.FrameImage.Ref.SourceAtlas.Texture;
            Rectangle sprSourceRect = spriteAnim.AnimationFrames.ToList()[0].Ref.FrameImage.Ref.SourceRectangle;

            ImagePanel entityImage = new ImagePanel(sprTexture, sprSourceRect, systemProvider);
            entityImage.Width = 0.85f;
            entityImage.Height = 0.85f;
            // An offset of 0.08 plus a size of 0.85 makes the image end at 0.93 of the button on
            // each axis.
            entityImage.X = 0.08f;
            entityImage.Y = 0.08f;

            button.AddChild(entityImage);

            return button;
        }

        private void AllEntityButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            //take the button , get the image and source rect
            Button sourceButton = (Button)sender;


            // The image is the button's first child, since createAllEntityButton adds nothing else
            // to it.
            ImagePanel im = ((ImagePanel)sourceButton.Children[0]);

            ObjectHandle<STexture> texture = im.Image;
            Rectangle textureRect = im.ImageSource;


            //return the item back up the stack
            ImageRect result = new ImageRect(texture, textureRect);


            // The result goes into the intent received in TransitionedToWithIntent, and the
            // transition back returns that intent to the screen that opened this picker.
            sourceIntent.IntentResult = TransitionIntentResult.Success;
            sourceIntent.ResultValue = result;

            ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

    }

    /// <summary>
    /// Pairs a texture handle with a source rectangle inside it; this is the value the picker
    /// returns as the intent result.
    /// </summary>
    public struct ImageRect
    {
        public ObjectHandle<STexture> Texture;
        public Rectangle Rect;

        public ImageRect(ObjectHandle<STexture> texture, Rectangle rect)
        {
            this.Texture = texture;
            this.Rect = rect;
        }
    }
}
