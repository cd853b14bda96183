/*
 * Builds a screen that lets the user either start a new sprite at one of four square sizes or
 * import a saved sprite package for the template entity held by the SpriteSelectionModel. The
 * model-taking constructor builds the whole control tree, and each size button carries a
 * newSpriteButtonVM that its click handler reads back. A click optionally rebuilds the entity's
 * animations through Resize and then opens the sprite editor. An import picked in the
 * importable-sprites list goes through HandleImport, which validates the package, rebinds the
 * entity's animation references, resaves the entity and opens the same editor. Both paths set
 * ResultValue on the intent stored by TransitionedToWithIntent, so that intent must arrive before
 * any button or import is used.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

using System;
using System.Collections.Generic;

using PocketGameDeveloper.src.UI.Screens.Modules;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    /// <summary>
    /// A screen control whose children are built once, in CreateUI, when the model-taking
    /// constructor runs.
    /// </summary>
    public class SpriteSelectionScreen : UIControl
    {
        /// <summary>
        /// Supplies entityTemplateModel, which holds the entity, engine and editor navigation, and
        /// ImportableSprites; it stays null when the one-argument constructor is used.
        /// </summary>
        SpriteSelectionModel model;

        /// <summary>
        /// Cache from this screen's own system provider, used only to load the button images;
        /// Resize and HandleImport fetch the loaded game engine's cache instead.
        /// </summary>
        IAssetCacheSystem assetCache;

        UIControl rootScreen;

        /// <summary>
        /// Intent this screen was opened with: its ResultValue is set to true once a sprite is
        /// chosen or imported, and it is handed back to the previous screen when a child screen
        /// returns with a null intent.
        /// </summary>
        TransitionIntent sourceIntent;

        /// <summary>
        /// Builds no UI and leaves model null, so the handlers that read model cannot run on an
        /// instance made this way.
        /// </summary>
        public SpriteSelectionScreen(ISystemProvider systemProvider)
            :base(systemProvider)
        { }

        public SpriteSelectionScreen(SpriteSelectionModel model, ScreenManager screenManager, ISystemProvider systemProvider)
            :base(systemProvider) 
        {
            this.model = model;
            // Runs after model is assigned because CreateUI reads model.ImportableSprites and
            // subscribes to its event.
            CreateUI(screenManager);
        }

        private void CreateUI(ScreenManager screenManager)
        {
            // Must be set before createNewSpriteButtons at the call further down, since
            // addNewSpriteButton loads each button image through it.
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // Root
            rootScreen = new UIControl(systemProvider);
            rootScreen.UIStyleVariant = 1;
            rootScreen.BackgroundSkinColor = new Color(100, 100, 100);
            AddChild(rootScreen);

            // LeftPanel  //CREATE NEW SPRITE
            UIControl leftPanelUpper = new UIControl(systemProvider);
            // The two panels each take 0.495 of the width, and the right one starts at 0.50,
            // leaving a small gap between them.
            leftPanelUpper.Width = 0.495f;
            leftPanelUpper.UIStyleVariant = 1;
            rootScreen.AddChild(leftPanelUpper);

            // RightPanel  //USE SAVED SPRITE
            UIControl rightPanelUpper = new UIControl(systemProvider);
            rightPanelUpper.Width = 0.495f;
            rightPanelUpper.X = 0.50f; 
            rightPanelUpper.UIStyleVariant = 1; 
            rootScreen.AddChild(rightPanelUpper);

            //Creating new sprite column heading --->
            // left show new Sprite Sizes 
            TextBlock leftPanelTitle = new TextBlock(systemProvider);
            leftPanelTitle.Text = "Create New Sprite";
            leftPanelTitle.TextVerticalJustfication = VerticalAlignment.Top;
            leftPanelTitle.TextHorizontalJustification = HorizontalAlignment.Center;
            leftPanelUpper.AddChild(leftPanelTitle);

            createNewSpriteButtons(leftPanelUpper);

            //Exising sprite saved column heading <---
            TextBlock rightPanelTitle = new TextBlock(systemProvider);
            rightPanelTitle.Text = "Use Saved Sprite";
            rightPanelTitle.TextVerticalJustfication = VerticalAlignment.Top;
            rightPanelTitle.TextHorizontalJustification = HorizontalAlignment.Center;
            rightPanelUpper.AddChild(rightPanelTitle);

            // add sprite list onto rightPanel <---
            ScrollPanel panel = new ScrollPanel(systemProvider);
            panel.Width = 1f;
            panel.Height = 1f;
            // Starts the scroll area 0.1 down so it sits below the "Use Saved Sprite" title.
            panel.Y = 0.1f;
            panel.VerticalScrollEnabled = true;
            rightPanelUpper.AddChild(panel);

            // stack panel
            StackPanel selectPanel = new StackPanel(systemProvider);
            selectPanel.Direction = StackPanelDirection.Vertical;
            selectPanel.HeightType = DimensionType.Relative;
            panel.AddChild(selectPanel);

            ImportableSpritesScreen importSpritesPanel = new ImportableSpritesScreen(systemProvider);
            // The import list binds to the same ImportableSprites object whose event is subscribed
            // below.
            importSpritesPanel.DataContext = model.ImportableSprites;
            importSpritesPanel.HeightType = DimensionType.Relative;
            importSpritesPanel.X = 0.075f;
            // Selecting an entry in the list runs HandleImport with fromStore false.
            model.ImportableSprites.OnImportSelected += ImportableSprites_OnImported;

            selectPanel.AddChild(importSpritesPanel);
            
            ExitButton back = new ExitButton(systemProvider);
            // A negative Y places the exit button slightly above the root control's top edge.
            back.Y = -0.035f;
            back.X = 0f;
            rootScreen.AddChild(back);
        }

        /// <summary>
        /// Lays out one button per supported size in a flow panel inside the left panel; the sizes
        /// and image names passed here are the only ones the click handler can receive.
        /// </summary>
        public void createNewSpriteButtons(UIControl leftPanelUpper)
        {
            FlowPanel newSpriteFrame = new FlowPanel(systemProvider);
            newSpriteFrame.Width = 1f;       
            newSpriteFrame.HorizontalFlowSpacing = 0.015f;       
            newSpriteFrame.VerticalFlowSpacing = 0.01f;
            newSpriteFrame.X = 0.075f;      
            newSpriteFrame.Y = 0.1f;
            newSpriteFrame.Height = 0.8f;
            leftPanelUpper.AddChild(newSpriteFrame);

            // 4 Buttons: 8 by 8, 16 by 16, 32 by 32, 64 by 64

            // Buttons to open editor at the atached size
            Button button8 = addNewSpriteButton(8, "coinWire");
            // Each call returns a finished button with its label, image and handlers, so the
            // caller only has to add it to the flow panel.
            newSpriteFrame.AddChild(button8);
            Button button16 = addNewSpriteButton(16, "reddit");
            newSpriteFrame.AddChild(button16);
            Button button32 = addNewSpriteButton(32, "twitter");
            newSpriteFrame.AddChild(button32);
            Button button64 = addNewSpriteButton(64, "gem");
            newSpriteFrame.AddChild(button64);
          
        }

        /// <summary>
        /// Builds a size button: the size goes into a newSpriteButtonVM set as DataContext, the
        /// label is built from the size, and the image is loaded by special name from assetCache,
        /// so that cache must already be set.
        /// </summary>
        public Button addNewSpriteButton(int size , string imageName)
        {
            // item on the view model
            newSpriteButtonVM listItem = new newSpriteButtonVM(size);

            Button btnNew = new Button(systemProvider);
            btnNew.Width = 0.45f;
            btnNew.Height = 0.4f;

            // Pressed only greys the button; Clicked restores it to white and does the actual
            // work.
            btnNew.ButtonClicked += ButtonButton_ButtonClicked;
            btnNew.ButtonPressed += ButtonButton_ButtonPressed;
            btnNew.UIStyleVariant = 3;
            btnNew.DataContext = listItem;

            //button text
            TextBlock btnTitle = new TextBlock(systemProvider);
            // For size 32 this produces the label "32 x 32".
            btnTitle.Text =  size.ToString() + " x " + size.ToString();
            btnTitle.TextHorizontalJustification = HorizontalAlignment.Center;
            btnTitle.TextVerticalJustfication = VerticalAlignment.Middle;
            btnTitle.Width = 0.8f;
            btnTitle.X = 0.10f;
            btnNew.AddChild(btnTitle);

            //custom sprite
            ObjectHandle<SpriteImage> spriteImg = assetCache.LoadAssetBySpecialName<SpriteImage>(imageName);
            SpriteImagePanel spriteImgPanel = new SpriteImagePanel(spriteImg, systemProvider);
            // image container
            spriteImgPanel.Height = 0.8f;
            spriteImgPanel.X = 0.1f;
            spriteImgPanel.Width = 0.8f;
            btnNew.AddChild(spriteImgPanel);

            return btnNew;

        }

        /// <summary>
        /// Gives press feedback by greying the background to 200,200,200; the clicked handler later
        /// sets it back to white.
        /// </summary>
        private void ButtonButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button btnSelect = (Button)sender;
            btnSelect.BackgroundSkinColor = new Color(200, 200, 200);


        }

        /// <summary>
        /// Reads the chosen size from the button's DataContext, records success on the source
        /// intent, rebuilds animations for sizes other than 16, flags the tool so the entity is
        /// saved, and opens the sprite editor.
        /// </summary>
        private void ButtonButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button btnSelect = (Button)sender;
            newSpriteButtonVM listitem = (newSpriteButtonVM)btnSelect.DataContext;
            btnSelect.BackgroundSkinColor = Color.White;
            // Throws if no intent reached TransitionedToWithIntent before the click, since
            // sourceIntent would still be null.
            sourceIntent.ResultValue = true;
            // Size 16 leaves the entity's existing animations as they are; 8, 32 and 64 go through
            // Resize first.
            if (listitem.size != 16)
            {
                Resize(listitem.size);
            }

            EntityBase entity = model.entityTemplateModel.TemplateEntity;
            ISystemProvider gameEngine = model.entityTemplateModel.LoadedGameEngine;
            IEditorToolsSystem editorTools = gameEngine.GetSystem<IEditorToolsSystem>();
            // Fetched after Resize so the flag set below applies to the tool tied to the entity's
            // current animations.
            SpriteAnimationTool spriteTool = editorTools.GetToolWithAssetState<SpriteAnimationTool>(entity);

            // SpriteTool will now save the entity when it's 'closed'
            spriteTool.SetAnimationsForEntityAreModified(true);

            // The click sender and arguments are passed straight on to the editor navigation.
            model.entityTemplateModel.GoToSpriteEditor(sender, e);

            
        }

        private void ImportableSprites_OnImported(object sender, SpriteToImportSelectedEventArgs e)
        {
            HandleImport(false, e.PathToAssetManifest, e.ImportFailHandler);
        }

        private void ImportableSprites_OnImported_store(object sender, SpriteToImportSelectedEventArgs e)
        {
            HandleImport(true, e.PathToAssetManifest, e.ImportFailHandler);
        }

        /// <summary>
        /// Sets the tool's default frame size, creates a same-named one-frame copy of every
        /// existing animation, repoints property-bag and animator references from each old
        /// animation to its copy, then disassociates the old animations.
        /// </summary>
        private void Resize(int size)
        {
            EntityBase entity = model.entityTemplateModel.TemplateEntity;
            ISystemProvider gameEngine = model.entityTemplateModel.LoadedGameEngine;
            IAssetCacheSystem assetCache = gameEngine.GetSystem<IAssetCacheSystem>();
            IEditorToolsSystem editorTools = gameEngine.GetSystem<IEditorToolsSystem>();

            SpriteAnimationTool spriteTool = editorTools.GetToolWithAssetState<SpriteAnimationTool>(entity);

            // Ids are captured before any copy is created, so the disassociation loop at the end
            // removes only the original animations and keeps the new copies.
            List<ulong> entityAnimationIds = spriteTool.AllAnimationIdsForThisEntity();
            List<ObjectHandle<SpriteAnimation>> assetAnimations = spriteTool.AllAnimationsForThisEntity();
            spriteTool.AssetDefaultFrameAnimation = size;

            // Keyed by the old animation instance; Add throws if the same animation appears twice
            // in the tool's list.
            Dictionary<SpriteAnimation, SpriteAnimation> copiedSpriteAnimations = new Dictionary<SpriteAnimation, SpriteAnimation>();

            // create a new animation with a single frame
            foreach (ObjectHandle<SpriteAnimation> animation in assetAnimations)
            {
                string id = animation.Ref.AnimationName;
                // Each copy keeps the original's name, so properties and animator state keep
                // pointing at the same names after the swap.
                SpriteAnimation copiedAnimation = spriteTool.CreateAnimation(id);
                spriteTool.AddNewFrameToAnimation(copiedAnimation.SerializedAssetId);
                copiedSpriteAnimations.Add(animation.Ref, copiedAnimation);
            }

            // grab all properties and iterate over property references (bag or otherwise), replacing animations that referenced the old frames with the new
            ObjectHandle<SpriteAnimation>? spriteAnimationHandle;
            ObjectHandle<CPropertyBag>? bag = entity.GetComponent<CPropertyBag>();
            // A missing or invalid property bag skips the rewrite; the animator update below still
            // runs.
            if (bag != null && bag.ReferenceIsValid)
            {
                List<CaldaTra.Engine.Properties.Property> properties = bag.Ref.AllProperties;
                foreach (CaldaTra.Engine.Properties.Property property in properties)
                {
                    // Only properties whose declared value type is exactly
                    // ObjectHandle<SpriteAnimation> are examined; handles to animations not in the
                    // dictionary are left unchanged.
                    if (property.ValueType.Equals(typeof(ObjectHandle<SpriteAnimation>)))
                    {
                        spriteAnimationHandle = property.BaseValue as ObjectHandle<SpriteAnimation>;
                        if (spriteAnimationHandle != null && spriteAnimationHandle.ReferenceIsValid)
                        {
                            // if we have a reference to a frame in the previous animation, we reference the newly created copy
                            SpriteAnimation copy;
                            bool didFindCorrespondingAnimation = copiedSpriteAnimations.TryGetValue(spriteAnimationHandle.Ref, out copy);
                            if (didFindCorrespondingAnimation)
                            {
                                // A new handle for the copy is requested from the engine's asset
                                // cache rather than reusing the old handle.
                                property.BaseValue = assetCache.RequestHandleForAsset(copy);
                            }
                        }
                    }
                }
            }

            // Update the animator on the entity
            ObjectHandle<CSpriteAnimator>? compAnimator = entity.GetComponent<CSpriteAnimator>();
            if (compAnimator != null && compAnimator.ReferenceIsValid)
            {
                // The animator's default animation is swapped to its copy by the same dictionary
                // lookup as the properties.
                ObjectHandle<SpriteAnimation>? animation = compAnimator.Ref.DefaultAnimation;
                if (animation != null && animation.ReferenceIsValid)
                {
                    SpriteAnimation copy;
                    bool didFindCorrespondingAnimation = copiedSpriteAnimations.TryGetValue(animation.Ref, out copy);
                    if (didFindCorrespondingAnimation)
                    {
                        compAnimator.Ref.DefaultAnimation = assetCache.RequestHandleForAsset(copy);
                    }
                }
            }

            // disassociate the animations in the image file so they don't get overwritten
            foreach (ulong id in entityAnimationIds)
            {
                // Runs after all references are redirected, so nothing on the entity still points
                // at the animations being disassociated.
                spriteTool.DisassociateAnimationFromEntity(id);
            }
           
            // Marks the entity's animations as changed so the tool saves them.
            spriteTool.SetAnimationsForEntityAreModified(true);
            
        }

        /// <summary>
        /// Validates the package first and, on failure, shows a popup and returns without touching
        /// the entity; on success it imports, disassociates the previous animations, hands imported
        /// animations to the entity's animation properties and animator, resaves, and opens the
        /// editor.
        /// </summary>
        private void HandleImport(bool fromStore, string pathToAssetManifest, IImportValidationFailedHandler validateFailHandler)
        {
            ISystemProvider gameEngine = model.entityTemplateModel.LoadedGameEngine;
            SpriteAnimationExporterImporter.ValidateSpriteAnimationsPackageResults results = SpriteAnimationExporterImporter.ValidateSpiteAssetPackIsImportable(gameEngine, pathToAssetManifest);
            if (!results.IsValid)
            {
                HandleImportValidationFailed(pathToAssetManifest, results, validateFailHandler);
                return;
            }

            EntityBase entity = model.entityTemplateModel.TemplateEntity;
            IAssetCacheSystem assetCache = gameEngine.GetSystem<IAssetCacheSystem>();
            IEditorToolsSystem editorTools = gameEngine.GetSystem<IEditorToolsSystem>();

            SpriteAnimationTool spriteTool = editorTools.GetToolWithAssetState<SpriteAnimationTool>(entity);

            // The previous ids are read before importing so they can be disassociated from the new
            // tool instance afterwards.
            List<ulong> entityAnimationIds = spriteTool.AllAnimationIdsForThisEntity();
            List<SpriteAnimation> allSpriteAnimations = SpriteAnimationExporterImporter.ImportSprtieAnimationsIntoSpriteAnimationCollection(entity, fromStore, gameEngine, pathToAssetManifest);

            // everything above this line saved these changes out into a different file; and we need to disassociate them now before making any new changes
            // we get a new instance of the the spriteTool, because importing sprites saved them out to a file and closed the scene, destroying the spriteTool
            spriteTool = editorTools.GetToolWithAssetState<SpriteAnimationTool>(entity);

            // Uses the tool fetched after the import, not the one the ids were read from.
            foreach (ulong id in entityAnimationIds)
            {
                spriteTool.DisassociateAnimationFromEntity(id);
            }

            // Indexing element 0 here and in the handle request below requires the import to
            // return at least one animation; an empty list throws ArgumentOutOfRangeException.
            SpriteAnimation firstAnim = allSpriteAnimations[0];

            ObjectHandle<CPropertyBag>? bag = entity.GetComponent<CPropertyBag>();
            // k cycles through the imported animations so each matching property gets the next one
            // in order, wrapping around: with 2 animations and 3 properties they receive
            // animations 0, 1, 0.
            int k = 0;
            ObjectHandle<SpriteAnimation> animationHandle = assetCache.RequestHandleForAsset(allSpriteAnimations[k]);
            if (bag != null && bag.ReferenceIsValid)
            {
                List<CaldaTra.Engine.Properties.Property> properties = bag.Ref.AllProperties;
                foreach (CaldaTra.Engine.Properties.Property property in properties)
                {
                    Type propType = property.ValueType;
                    if (propType.Equals(typeof(ObjectHandle<SpriteAnimation>)))
                    {
                        property.BaseValue = animationHandle;

                        k++;
                        // Wrap to the start when the properties outnumber the imported animations.
                        if (k >= allSpriteAnimations.Count) k = 0;
                        animationHandle = assetCache.RequestHandleForAsset(allSpriteAnimations[k]);
                    }
                }
            }

            ObjectHandle<CSpriteAnimator>? compAnimator = entity.GetComponent<CSpriteAnimator>();
            // The animator's default becomes the first imported animation and is started at once.
            if (compAnimator != null && compAnimator.ReferenceIsValid && allSpriteAnimations.Count > 0)
            {
                ObjectHandle<SpriteAnimation> defaultHandle = assetCache.RequestHandleForAsset(allSpriteAnimations[0]);
                ObjectHandle<SpriteAnimation>? oldDefaultHandle = compAnimator.Ref.DefaultAnimation;
                // The old default is captured before being overwritten so it can be dropped from
                // the animator's cache afterwards.
                SpriteAnimation oldDefault = (oldDefaultHandle != null && oldDefaultHandle.ReferenceIsValid) ? oldDefaultHandle.Ref : null;
                compAnimator.Ref.DefaultAnimation = defaultHandle;
                compAnimator.Ref.StartAnimation(defaultHandle.Ref);

                // remove it from the animator cache
                if (oldDefault != null)
                {
                    compAnimator.Ref.RemoveAnimationFromCache(oldDefault);
                }
            }

            spriteTool.SetAnimationsForEntityAreModified(true);

            // resave so that the first animation is the default
            IAssetCacheSystem assetCacheSystem = gameEngine.GetSystem<IAssetCacheSystem>();
            // Resaving the entity stores the first imported animation as its default.
            assetCacheSystem.ResaveAsset(entity);

            // Clicking import so we're saved
            sourceIntent.ResultValue = true;

            IInputSystem input = systemProvider.GetSystem<IInputSystem>();
            // Builds click arguments with zero positions because GoToSpriteEditor takes the same
            // signature as a button click handler.
            model.entityTemplateModel.GoToSpriteEditor(this, new ScreenLocationClickedArgs(input, Vector2.Zero, Vector2.Zero));
        }

        /// <summary>
        /// Stores the incoming intent only when it is non-null, so a later null intent keeps the
        /// previously stored one.
        /// </summary>
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            if (intent != null)
            {
                sourceIntent = intent;
            }
        }

        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);

            // A null result from a child screen sends this screen's own source intent back to the
            // screen before it.
            if (intent == null) 
            {
                ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent);
                return;
            }

            // Only a default case exists, so any non-null returned intent causes no further
            // action.
            switch (intent.IntCode)
            {
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses a fixed fallback message unless a failure handler is supplied, in which case the
        /// handler's returned text is shown instead.
        /// </summary>
        private void HandleImportValidationFailed(string pathToAssetManifest, SpriteAnimationExporterImporter.ValidateSpriteAnimationsPackageResults results,  IImportValidationFailedHandler validateFailHandler)
        {
            string message = "Somethings bad with that asset, sorry, try picking another!";
            if (validateFailHandler != null)
            {
                message = validateFailHandler.HandleImportFailed(pathToAssetManifest, results);
            }
            GenericPopupWindow popup = new GenericPopupWindow(message, systemProvider);
            // The popup is opened through the screen manager with its own new intent.
            TransitionIntent transitionIntent = new TransitionIntent(2002, null);
            ScreenManager.Ref.TransitionToNewScreenForControl(popup, null, null, transitionIntent);
        }
    } 

    /// <summary>
    /// Per-button data holding the square size in pixels; the click handler reads it back from the
    /// button's DataContext.
    /// </summary>
    public class newSpriteButtonVM
    {
        /// <summary>
        /// Set only by the constructor, so a button's size cannot change after it is built.
        /// </summary>
        public int size { get; private set; }

        public newSpriteButtonVM(int size)
        {
            this.size = size;
        }
    }
}
