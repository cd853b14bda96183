/*
 * Builds the app's default content at start-up and saves it through the asset cache: a UI theme,
 * three overlay screens, a game-over screen, seven game-template scenes and one starter pack per
 * object template. BuildObjects runs every builder in a fixed order: overlays and theme first,
 * then the template scenes, then the object templates. Each saving builder fetches the asset cache
 * and file-path systems from the same ISystemProvider, assembles entities or UI controls, saves
 * the result to a file it names and registers a special name so other code can load it by name.
 * The scene templates share one skeleton and differ mainly in gravity, camera body, theme, UI
 * wiring and package identifiers. Template data is fetched from
 * HorribleTemplateStaticClassOfDespair, either by iterating ObjectTemplates or by literal template
 * names.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.UI;
using CaldaTra.UI.UIRendering;
using CaldaTra.UI.Widgets;
using System;
using System.Collections.Generic;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.AssetManagement;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Cameras;
using CaldaTra.TEMP_POCKET_STUFF.UIModules;
using Microsoft.Xna.Framework.Input;


namespace PocketGameDeveloper.src.GameObjects
{
    /// <summary>
    /// this class builds objects
    /// this is an example. this doesn't necessarily have to use the tiled template at all.
    /// </summary>
    public class TemplateGameTypeBuilder
    {
        /// <summary>
        /// Each name does double duty in its builder. It is the file name given to
        /// CreateAssetFileLocation&lt;UIScreen&gt; and also the special name registered for the
        /// saved screen. runnerOverlayName belongs to BuildDefaultRunnerUI, towerOverlayName to
        /// BuildDefaultTowerUI and allOverlayName to BuildTheFirstUIScreen. Renaming one changes
        /// both the file written and the lookup key at once.
        /// </summary>
        public const string runnerOverlayName = "default_runneroverlay";
        public const string towerOverlayName = "default_toweroverlay";
        public const string allOverlayName = "default_buttonoverlay";

        /// <summary>
        /// Runs every builder once, in a fixed order. The three overlay builders come first, and
        /// BuildTheFirstUIScreen also saves and registers default_game_uiTheme and
        /// default_gameover. The seven scene templates follow, and the object-template starter
        /// packs come last. None of the scene builders loads the overlays or that theme by name.
        /// Each builder fetches its own systems from systemProvider and writes its own files.
        /// </summary>
        public void BuildObjects(ISystemProvider systemProvider)
        {            
            BuildTheFirstUIScreen(systemProvider);
            BuildDefaultTowerUI(systemProvider);
            BuildDefaultRunnerUI(systemProvider);
            



            ConstructRunnerGame(systemProvider);
            ConstructShooterPlatformerGame(systemProvider);
            ConstructTopDownMazeGame(systemProvider);
            ConstructTowerDefenseGame(systemProvider);
            ConstructTopDownRPG(systemProvider);
            ConstructStateGame(systemProvider);
            ConstructUIScene(systemProvider);
            ConstructObjectTemplates(systemProvider);
        }

        /// <summary>
        /// Builds the starter pack of each object template: a prefab of a tile object named as the
        /// template, which the New Object screen files under the template's filter key and offers
        /// to games of its type groupings. The object carries what the object editor reads: a
        /// property bag (filled by the Running Player's own component), a hitbox and a first
        /// animation, which travels in the pack beside the prefab. The animation is the animator's
        /// default and the value of every animation property of the bag, and a sprite render draws
        /// its frame, a plain grey placeholder as the app's placeholder textures are, so placed
        /// objects are drawn.
        /// </summary>
        public void ConstructObjectTemplates(ISystemProvider systemProvider)
        {
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            var filePaths = systemProvider.GetSystem<IFilePathSystem>();

            // One starter pack is built per entry of ObjectTemplates, so an empty collection
            // builds and saves nothing. Every iteration creates fresh entity, animation, prefab
            // and package objects. Entries share only the cache and file-path systems fetched
            // above. Two entries with the same PackFriendlyName would get the same file locations
            // and the same special name.
            foreach (HorribleTemplateData data in HorribleTemplateStaticClassOfDespair.ObjectTemplates)
            {
                // The entity takes the template's TemplateName and the components every template
                // object carries. These are a transform, a tile-map tile built from three zeros
                // and two nulls, a rigid body, a collider and a property bag. The sprite animator
                // is also kept in a local so its default animation can be set after the animation
                // tool has run.
                EntityBase objectEntity = new EntityBase(data.TemplateName, systemProvider);
                objectEntity.AddComponent(new CTransform(systemProvider));
                objectEntity.AddComponent(new CTileMapTile(0, 0, 0, null, null, systemProvider));
                CSpriteAnimator animator = new CSpriteAnimator(systemProvider);
                objectEntity.AddComponent(animator);
                objectEntity.AddComponent(new CRigidBody(systemProvider));
                // The two corners run from (-0.5, 0.5) to (0.5, -0.5), giving a box 1 unit wide
                // and 1 unit tall centred on the entity's origin. That is the same 1 by 1 size as
                // the Vector2(1, 1) passed to every CTileMapLayer in the scene templates.
                objectEntity.AddComponent(new CRectangleCollider(new Vector2(-.5f, .5f), new Vector2(.5f, -.5f), systemProvider));
                // The bag is added to every template before the running-player branch. The
                // property loop further down runs after that branch, so it walks whatever
                // properties the bag holds once CRunningPlayer, when present, has been attached.
                objectEntity.AddComponent(new CPropertyBag(systemProvider));
                // String == in C# compares ordinally and case-sensitively. Only the entry whose
                // TemplateName equals ObjectTemplateName_RunningPlayer exactly gets mass 1 and a
                // CRunningPlayer. Every other template keeps the rigid body as its parameterless
                // constructor left it.
                if (data.TemplateName == HorribleTemplateStaticClassOfDespair.ObjectTemplateName_RunningPlayer)
                {
                    // The runner falls under the scene's gravity and lands, so a tap jumps it again.
                    objectEntity.GetComponent<CRigidBody>().Ref.Mass = 1;
                    objectEntity.AddComponent(new CRunningPlayer(systemProvider));
                }
                // The prefab wraps the entity's cache handle rather than the entity itself. The
                // same prefab's handle becomes the main item of the asset package and is written
                // to its own _Prefab file at the end of the iteration, while the package goes to a
                // second file.
                PrefabWrapper prefab = new PrefabWrapper(assetCache.RequestHandleForAsset(objectEntity), systemProvider);

                // The tool is fetched with the entity as its asset state, so the Idle animation
                // and its frame are created for this entity. AddNewFrameToAnimation takes the
                // animation's SerializedAssetId and returns a frame whose FrameImage already has a
                // SourceRectangle. That rectangle sets how many pixels the fill below must supply.
                SpriteAnimationTool animationTool = systemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(objectEntity);
                CaldaTra.Engine.Animation.SpriteAnimation idleAnimation = animationTool.CreateAnimation("Idle");
                CaldaTra.Engine.Animation.SpriteAnimationFrame idleFrame = animationTool.AddNewFrameToAnimation(idleAnimation.SerializedAssetId);
                Rectangle frameArea = idleFrame.FrameImage.Ref.SourceRectangle;
                // The array holds one entry per pixel of the frame area, all Color(200, 200, 200).
                // A 16 by 16 source rectangle, for example, gives 16 * 16 = 256 entries, and a
                // rectangle of zero width or height gives an empty array.
                Color[] placeholder = Enumerable.Repeat(new Color(200, 200, 200), frameArea.Width * frameArea.Height).ToArray();
                // A second tool, a SpriteAtlasTool, is fetched the same way with the entity as its
                // asset state. The array goes in with frameArea.Width as its row length and a
                // rectangle from (0, 0) of the frame's own width and height. Its width * height
                // entries therefore fill one rectangle of that size; in the 16 by 16 case the 256
                // entries are read as 16 rows of 16.
                systemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAtlasTool>(objectEntity).CopyToImage(idleFrame.FrameImage.Ref, placeholder, frameArea.Width, new Rectangle(0, 0, frameArea.Width, frameArea.Height), false);
                // The frame is a placeholder the user has not drawn, so the object overview offers
                // a new sprite or a saved one ("+") for it.
                animationTool.SetAnimationsForEntityAreModified(false);
                // The animation tool is disposed once its work is done, after the modified flag
                // has been cleared. idleAnimation and idleFrame, which it returned earlier, stay
                // in use for the animator, the property bag, the sprite render and the package.
                animationTool.DisposeTool();
                // The animator's default, each matching bag property and the package's supporting
                // item each make their own RequestHandleForAsset call on the same idleAnimation.
                animator.DefaultAnimation = assetCache.RequestHandleForAsset(idleAnimation);
                foreach (CaldaTra.Engine.Properties.Property property in objectEntity.GetComponent<CPropertyBag>().Ref.AllProperties)
                {
                    // Type.Equals is an exact comparison, so only properties whose ValueType is
                    // ObjectHandle<SpriteAnimation> take the Idle handle. Properties of any other
                    // type keep their values. If the bag holds no such property, the loop changes
                    // nothing.
                    if (property.ValueType.Equals(typeof(ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>)))
                    {
                        property.BaseValue = assetCache.RequestHandleForAsset(idleAnimation);
                    }
                }
                // The sprite render draws the same FrameImage the grey pixels were written into,
                // using alpha blending and a depth read. It is added last, once that image has its
                // pixels and the animation tool has been disposed.
                objectEntity.AddComponent(new CSpriteRender(idleFrame.FrameImage.Ref, DrawCommandBase.BlendState.AlphaBlend, DrawCommandBase.DepthBuffer.DepthRead, systemProvider));

                // The package's main item is the prefab's handle. The Idle animation and the atlas
                // that holds the frame image ride along as supporting items, so the pack carries
                // the animation and the pixels drawn above next to the prefab.
                AssetPackageItem assetPackage = new AssetPackageItem(assetCache.RequestHandleForAsset(prefab), systemProvider);
                assetPackage.SupportingItems.Add(assetCache.RequestHandleForAsset(idleAnimation));
                assetPackage.SupportingItems.Add(assetCache.RequestHandleForAsset(idleFrame.FrameImage.Ref.SourceAtlas));
                // AssetPackName takes TemplateName, the same string as the entity's name, while
                // the file names and the registered special name below use PackFriendlyName. The
                // icon is loaded as a SpriteImage by the special name IconFriendlyName.
                // AssetPackFilterKey is set only here, not by any of the scene templates later in
                // this class.
                assetPackage.Identifiers["AssetPackName"] = data.TemplateName;
                assetPackage.Identifiers["AssetTypeColor"] = data.TypeColor;
                assetPackage.Identifiers["AssetPackIcon"] = assetCache.LoadAssetBySpecialName<SpriteImage>(data.IconFriendlyName);
                assetPackage.Identifiers["AssetPackDesc"] = data.TemplateDescription;
                assetPackage.Identifiers["AssetPackFilterKey"] = data.AssetPackFilter;
                // StarterAssetPack sets these packs apart from the scene templates, which all use
                // PackageType.Template. The type groupings are copied one by one, and an empty
                // TypeGroupings leaves AssetPackageTypeGroupings as the constructor made it.
                assetPackage.AssetPackageType = AssetPackageItem.PackageType.StarterAssetPack;
                foreach (var i in data.TypeGroupings)
                {
                    assetPackage.AssetPackageTypeGroupings.Add(i);
                }
                // Each entry writes two files, told apart by the asset type given to
                // CreateAssetFileLocation and by the suffix. With a PackFriendlyName of Foo, the
                // prefab goes to Foo_Prefab as a PrefabWrapper and the package goes to Foo as an
                // AssetPackageItem.
                assetCache.SaveAssetToDisk(assetCache.RequestHandleForAsset(prefab), filePaths.CreateAssetFileLocation<PrefabWrapper>(data.PackFriendlyName + "_Prefab"));
                assetCache.SaveAssetToDisk(assetCache.RequestHandleForAsset(assetPackage), filePaths.CreateAssetFileLocation<AssetPackageItem>(data.PackFriendlyName));
                // Only the package is registered under PackFriendlyName. The prefab gets no
                // special name of its own and is reached through the package's main item.
                assetCache.RegisterSpecialNameForAsset(data.PackFriendlyName, assetCache.RequestHandleForAsset(assetPackage));
            }
        }


        /// <summary>
        /// Builds and saves the default theme, then two screens: the default button overlay under
        /// allOverlayName and a game-over screen under default_gameover. Both screens go through
        /// the same sequence: build, save, request a handle, register the special name, then set a
        /// scene name through a UIScreenTool that is disposed right after.
        /// </summary>
        private void BuildTheFirstUIScreen(ISystemProvider systemProvider)
        {
            var filePaths = systemProvider.GetSystem<IFilePathSystem>();
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // Build the theme
            UITheme theme = ConstructMinimalUITheme(systemProvider);
            // Only this copy of the minimal theme goes through AssignIdsRecursively with the cache
            // before it is saved. The runner and UI-scene templates call ConstructMinimalUITheme
            // again and hand the new theme straight to a CUIManager.
            PocketGameDeveloper.src.UI.Themes.ThemeAssetIsolationHelper.AssignIdsRecursively(theme, assetCache);
            // This save passes the theme object itself, while the scene templates pass handles.
            // The handle used for registration is requested afterwards from the same cache.
            systemProvider.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(theme, filePaths.CreateAssetFileLocation<UITheme>($"default_game_uiTheme"));

            // Register with its special name
            ObjectHandle themeHandle = assetCache.RequestHandleForAsset(theme);
            assetCache.RegisterSpecialNameForAsset("default_game_uiTheme", themeHandle);

            // The reference ID is logged twice: in decimal, and in upper-case hexadecimal through
            // the X format specifier. An ID of 255, for example, prints as 255 (0xFF).
            systemProvider.GetSystem<ILogSystem>().LogInfo($"[TemplateGameTypeBuilder] Registered 'default_game_uiTheme' with Asset ID: {themeHandle.SerializedReferenceId} (0x{themeHandle.SerializedReferenceId:X})");



            // 32 by 18 is the same width and height that every scene template passes to its
            // CUIManager as wid and hei.
            int width = 32;
            int height = 18;

            // Create a UI screen and give it controls for testing
            UIScreen mainScreen = new UIScreen(systemProvider);
            mainScreen.AbsoluteWidth = width;
            mainScreen.AbsoluteHeight = height;
            


            //==============
            GenericUIButtonOverlayModel model = new GenericUIButtonOverlayModel(systemProvider);
            GenericUIButtonOverlayScreen testMenuBG = new GenericUIButtonOverlayScreen(model, systemProvider);

            // The overlay screen receives the model in its constructor and is also given it as
            // DataContext. The DataBindings added to the children below name source keys such as
            // TopDownButtonOverlayModel_ShowNPCPanel rather than objects, and their parent's
            // DataContext is this model.
            testMenuBG.DataContext = model;
            mainScreen.AddChild(testMenuBG);




            /////====
            InputRoutingButton exampleButtonB = new InputRoutingButton("PGDB", systemProvider);
            // Sizes and positions are values between 0 and 1. Button B spans X 0.7 to 0.8 and
            // button A spans 0.86 to 0.96, leaving a gap of 0.06, and both run from Y 0.8 to 0.95.
            // The routing names PGDB and PGDA, the sizes, the positions and the colours are
            // repeated exactly for the B and A buttons of the tower overlay.
            exampleButtonB.UIStyleVariant = 3;
            exampleButtonB.Width = 0.1f;
            exampleButtonB.X = 0.7f;
            exampleButtonB.Height = 0.15f;
            exampleButtonB.Y = 0.8f;
            exampleButtonB.BackgroundSkinColor = new Color(20, 160, 46);
            testMenuBG.AddChild(exampleButtonB);

            // The joystick gets only its two axis names. No size or position is set, so it is laid
            // out by its own defaults.
            InputJoystickWidget exampleStick = new InputJoystickWidget("Joystick X", "Joystick Y", systemProvider);
            testMenuBG.AddChild(exampleStick);

            InputRoutingButton exampleButtonA = new InputRoutingButton("PGDA", systemProvider);
            exampleButtonA.UIStyleVariant = 3;
            exampleButtonA.Width = 0.1f;
            exampleButtonA.X = 0.86f;
            exampleButtonA.Height = 0.15f;
            exampleButtonA.Y = 0.8f;
            exampleButtonA.BackgroundSkinColor = new Color(20, 52, 100);
            testMenuBG.AddChild(exampleButtonA);

            /// ========
            UIControl centerRightThing = new UIControl(systemProvider);
            centerRightThing.UIStyleVariant = 3;
            centerRightThing.Width = 0.8f;
            centerRightThing.Height = 0.4f;
            centerRightThing.Y = 0.01f;
            centerRightThing.X = 0.1f;
            centerRightThing.BackgroundSkinColor = new Color(87, 81, 82);
            testMenuBG.AddChild(centerRightThing);

            // The three NPC controls are siblings under testMenuBG rather than children of the
            // background. Each therefore carries its own OneWay binding of UIIsVisible to the same
            // TopDownButtonOverlayModel_ShowNPCPanel key. A control whose binding were removed
            // would no longer follow that key like the other two.
            DataBinding visibleBinding = new DataBinding("UIIsVisible", "TopDownButtonOverlayModel_ShowNPCPanel", systemProvider);
            visibleBinding.BindMode = BindingMode.OneWay;
            centerRightThing.AddBinding(visibleBinding);

            TextBlock block = new TextBlock(systemProvider);
            block.X = 0.4f;
            block.Y = 0.1f;
            block.Width = 0.45f;
            block.Height = 0.2f;
            // The horizontal justification is set from 0 and word wrap is on, so NPC text longer
            // than the block's 0.45 width breaks onto further lines.
            block.TextHorizontalJustification = 0;
            block.AllowWordWrap = true;
            testMenuBG.AddChild(block);


            DataBinding visibleBinding2 = new DataBinding("UIIsVisible", "TopDownButtonOverlayModel_ShowNPCPanel", systemProvider);
            visibleBinding2.BindMode = BindingMode.OneWay;
            block.AddBinding(visibleBinding2);

            // A second OneWay binding on the same block fills its text from
            // TopDownButtonOverlayModel_NPCText. No converter is set, unlike the numeric readouts
            // further down.
            DataBinding visibleBinding3 = new DataBinding("UITextBlockText", "TopDownButtonOverlayModel_NPCText", systemProvider);
            visibleBinding3.BindMode = BindingMode.OneWay;
            block.AddBinding(visibleBinding3);

            // =======================
            // Animated Image
            SpriteAnimationAnimatedImagePanel animpanel = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            animpanel.Width = 0.25f;
            animpanel.Height = 0.35f;
            animpanel.Y = 0.025f;
            animpanel.X = 0.125f;
            testMenuBG.AddChild(animpanel);

            DataBinding animpanelVisible = new DataBinding("UIIsVisible", "TopDownButtonOverlayModel_ShowNPCPanel", systemProvider);
            animpanelVisible.BindMode = BindingMode.OneWay;
            animpanel.AddBinding(animpanelVisible);

            // The animation shown is bound to GenericUIProperty_NPCAnimToPlay, a key with a
            // different prefix from the TopDownButtonOverlayModel_ keys used for the rest of the
            // panel. Both keys are literal strings, so each side of a binding must keep the exact
            // spelling.
            DataBinding animShown = new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "GenericUIProperty_NPCAnimToPlay", systemProvider);
            animShown.BindMode = BindingMode.OneWay;
            animpanel.AddBinding(animShown);
            // =============


            TextBlock handleLivesNumber = new TextBlock(systemProvider);
            handleLivesNumber.Width = 0.05f;
            handleLivesNumber.Height = 0.1f;
            handleLivesNumber.X = 0.9255f;
            handleLivesNumber.Y = 0.01f;
            handleLivesNumber.Text = "Life: ";
            testMenuBG.AddChild(handleLivesNumber);

            TextBlock handleLivesNumber2 = new TextBlock(systemProvider);
            handleLivesNumber2.Width = 0.1f;
            handleLivesNumber2.Height = 0.1f;
            handleLivesNumber2.X = 0.97f;
            handleLivesNumber2.Y = 0.01f;

            DataBinding lifeBinding = new DataBinding("UITextBlockText", "TopDownButtonOverlayModel_TopDownHealthBarNumber", systemProvider);
            lifeBinding.BindMode = BindingMode.OneWay;
            // TargetStringToFloatConverter sits between the text property and
            // TopDownButtonOverlayModel_TopDownHealthBarNumber. The binding is attached before the
            // block is added to testMenuBG, the reverse of the order used for the label.
            lifeBinding.DataConverter = new TargetStringToFloatConverter();
            handleLivesNumber2.AddBinding(lifeBinding);

            testMenuBG.AddChild(handleLivesNumber2);
            

            // Save the asset to disk
            assetCache.SaveAssetToDisk(mainScreen, filePaths.CreateAssetFileLocation<UIScreen>(allOverlayName));
            
            // Register the asset with the cache
            ObjectHandle specialscreen = assetCache.RequestHandleForAsset(mainScreen);
            assetCache.RegisterSpecialNameForAsset(allOverlayName, specialscreen);

            // The UIScreenTool is fetched with the saved screen as its asset state only to set the
            // scene name, Default Game Buttons, and is disposed straight away. The game-over
            // screen below repeats the same three steps.
            UIScreenTool tool = systemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<UIScreenTool>(mainScreen);
            tool.SetSceneName("Default Game Buttons");
            tool.DisposeTool();


            ///====
            // Create a UI screen and give it controls for testing
            UIScreen gameOverScreen = new UIScreen(systemProvider);
            gameOverScreen.AbsoluteWidth = width;
            gameOverScreen.AbsoluteHeight = height;



            //==============
            GenericUIButtonOverlayModel gameOverModel = new GenericUIButtonOverlayModel(systemProvider);
            GenericUIButtonOverlayScreen gameOverBG = new GenericUIButtonOverlayScreen(gameOverModel, systemProvider);

            gameOverBG.DataContext = gameOverModel;
            gameOverScreen.AddChild(gameOverBG);


            // The panel covers 0.1 to 0.9 on both axes, and the text inside it covers 0.2 to 0.8.
            // That leaves a margin of 0.1 between the text and the panel edge on every side.
            UIControl overlayControl2 = new UIControl(systemProvider);
            overlayControl2.X = 0.1f;
            overlayControl2.Y = 0.1f;
            overlayControl2.Width = 0.8f;
            overlayControl2.Height = 0.8f;
            overlayControl2.UIStyleVariant = 3;
            overlayControl2.BackgroundSkinColor = new Color(87, 81, 82);
            gameOverBG.AddChild(overlayControl2);

            TextBlock infoText2 = new TextBlock(systemProvider);
            infoText2.X = 0.2f;
            infoText2.Y = 0.2f;
            infoText2.Width = 0.6f;
            infoText2.Height = 0.6f;
            infoText2.TextHorizontalJustification = 0;
            // The vertical justification is set by casting the integer 2 to VerticalAlignment,
            // while the horizontal one is set from 0. Word wrap lets the long instruction text run
            // over several lines.
            infoText2.TextVerticalJustfication = (VerticalAlignment)2;
            infoText2.AllowWordWrap = true;
            infoText2.Text = "This is the game over screen! You can edit this screen by opening the level picker. It's the button on the top of the level editor with the little red flags on it.";
            gameOverBG.AddChild(infoText2);

            // Save the asset to disk
            assetCache.SaveAssetToDisk(gameOverScreen, filePaths.CreateAssetFileLocation<UIScreen>("default_gameover"));

            // Register the asset with the cache
            ObjectHandle gameOverSpecialScreen = assetCache.RequestHandleForAsset(gameOverScreen);
            // The screen is saved to the file default_gameover and registered under the same
            // string, as allOverlayName is above, but here the name is written as a literal rather
            // than through a constant.
            assetCache.RegisterSpecialNameForAsset("default_gameover", gameOverSpecialScreen);

            UIScreenTool gameOverTool = systemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<UIScreenTool>(gameOverScreen);
            gameOverTool.SetSceneName("Default Game Over");
            gameOverTool.DisposeTool();
        }

        /// <summary>
        /// Builds the runner overlay: only the 32 by 18 screen with the model-backed overlay base,
        /// with no buttons or readouts. It is saved under runnerOverlayName, registered under the
        /// same name and given the scene name Default Runner Buttons.
        /// </summary>
        private void BuildDefaultRunnerUI(ISystemProvider systemProvider)
        {
            var filePaths = systemProvider.GetSystem<IFilePathSystem>();
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();


            int width = 32;
            int height = 18;

            // Create a UI screen and give it controls for testing
            UIScreen mainScreen = new UIScreen(systemProvider);
            mainScreen.AbsoluteWidth = width;
            mainScreen.AbsoluteHeight = height;



            //==============
            GenericUIButtonOverlayModel model = new GenericUIButtonOverlayModel(systemProvider);
            GenericUIButtonOverlayScreen testMenuBG = new GenericUIButtonOverlayScreen(model, systemProvider);

            testMenuBG.DataContext = model;
            mainScreen.AddChild(testMenuBG);



            // Save the asset to disk
            assetCache.SaveAssetToDisk(mainScreen, filePaths.CreateAssetFileLocation<UIScreen>(runnerOverlayName));

            // Register the asset with the cache
            ObjectHandle specialscreen = assetCache.RequestHandleForAsset(mainScreen);
            assetCache.RegisterSpecialNameForAsset(runnerOverlayName, specialscreen);

            UIScreenTool tool = systemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<UIScreenTool>(mainScreen);
            tool.SetSceneName("Default Runner Buttons");
            tool.DisposeTool();
        }

        

        /// <summary>
        /// Builds the tower-defense overlay on the same base as the other screens. It has a
        /// four-way pad on the left, B and A on the right, an animated preview of the current tower
        /// and a column of label-and-number readouts at the top right. Each readout pairs a fixed
        /// TextBlock label with a second TextBlock whose text is bound OneWay to a
        /// TowerDefenseOverlayModel key through a numeric converter.
        /// </summary>
        private void BuildDefaultTowerUI(ISystemProvider systemProvider)
        {
            var filePaths = systemProvider.GetSystem<IFilePathSystem>();
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();


            int width = 32;
            int height = 18;

            // Create a UI screen and give it controls for testing
            UIScreen mainScreen = new UIScreen(systemProvider);
            mainScreen.AbsoluteWidth = width;
            mainScreen.AbsoluteHeight = height;



            //==============
            GenericUIButtonOverlayModel model = new GenericUIButtonOverlayModel(systemProvider);
            GenericUIButtonOverlayScreen testMenuBG = new GenericUIButtonOverlayScreen(model, systemProvider);

            testMenuBG.DataContext = model;
            mainScreen.AddChild(testMenuBG);


            // Pocket Dev Up
            InputRoutingButton towerButtonUp = new InputRoutingButton("PGDUp", systemProvider);
            // The four direction buttons form a cross, all 0.1 wide and 0.15 tall. Up is at X 0.2,
            // Y 0.64 to 0.79, and Down is at X 0.2, Y 0.84 to 0.99. Left spans X 0.09 to 0.19 and
            // Right spans 0.31 to 0.41, both on Y 0.74 to 0.89, each 0.01 clear of the centre
            // column at 0.2 to 0.3. The routing names are PGDUp, PGDDown, PGDLeft and PGDRight.
            towerButtonUp.UIStyleVariant = 3;
            towerButtonUp.Width = 0.1f;
            towerButtonUp.Height = 0.15f;
            towerButtonUp.X = 0.2f;
            towerButtonUp.Y = 0.64f;
            towerButtonUp.BackgroundSkinColor = new Color(109, 117, 141);
            testMenuBG.AddChild(towerButtonUp);

            // Pocket Dev Down
            InputRoutingButton towerButtonDown = new InputRoutingButton("PGDDown", systemProvider);
            towerButtonDown.UIStyleVariant = 3;
            towerButtonDown.Width = 0.1f;
            towerButtonDown.X = 0.2f;
            towerButtonDown.Height = 0.15f;
            towerButtonDown.Y = 0.84f;
            towerButtonDown.BackgroundSkinColor = new Color(109, 117, 141);
            testMenuBG.AddChild(towerButtonDown);

            // Pocket Dev Left
            InputRoutingButton towerButtonLeft = new InputRoutingButton("PGDLeft", systemProvider);
            towerButtonLeft.UIStyleVariant = 3;
            towerButtonLeft.Width = 0.1f;
            towerButtonLeft.X = 0.09f;
            towerButtonLeft.Height = 0.15f;
            towerButtonLeft.Y = 0.74f;
            towerButtonLeft.BackgroundSkinColor = new Color(109, 117, 141);
            testMenuBG.AddChild(towerButtonLeft);

            // Pocket Dev Right
            InputRoutingButton towerButtonRight = new InputRoutingButton("PGDRight", systemProvider);
            towerButtonRight.UIStyleVariant = 3;
            towerButtonRight.Width = 0.1f;
            towerButtonRight.X = 0.31f;
            towerButtonRight.Height = 0.15f;
            towerButtonRight.Y = 0.74f;
            towerButtonRight.BackgroundSkinColor = new Color(109, 117, 141);
            testMenuBG.AddChild(towerButtonRight);

            // Pocket Dev B/Select
            InputRoutingButton towerButtonB = new InputRoutingButton("PGDB", systemProvider);
            // B and A repeat the routing names, sizes, positions and colours of the default button
            // overlay, so both overlays put these two buttons in the same place.
            towerButtonB.UIStyleVariant = 3;
            towerButtonB.Width = 0.1f;
            towerButtonB.X = 0.7f;
            towerButtonB.Height = 0.15f;
            towerButtonB.Y = 0.8f;
            towerButtonB.BackgroundSkinColor = new Color(20, 160, 46);
            testMenuBG.AddChild(towerButtonB);

            // Pocket Dev A/Cancel
            InputRoutingButton towerButtonA = new InputRoutingButton("PGDA", systemProvider);
            towerButtonA.UIStyleVariant = 3;
            towerButtonA.Width = 0.1f;
            towerButtonA.X = 0.86f;
            towerButtonA.Height = 0.15f;
            towerButtonA.Y = 0.8f;
            towerButtonA.BackgroundSkinColor = new Color(20, 52, 100);
            testMenuBG.AddChild(towerButtonA);

            // Current tower preview
            SpriteAnimationAnimatedImagePanel towerPanel = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            // The preview binding to TowerDefenseOverlayModel_currentTower is added inline and
            // keeps the DataBinding's default BindMode, whereas every readout below sets OneWay
            // explicitly. The panel spans X 0.8 to 1.0 and Y 0.5 to 0.75.
            towerPanel.AddBinding(new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "TowerDefenseOverlayModel_currentTower", systemProvider));
            towerPanel.Width = 0.2f;
            towerPanel.Height = 0.25f;
            towerPanel.Y = 0.5f;
            towerPanel.X = 0.8f;
            testMenuBG.AddChild(towerPanel);

            //=======
            TextBlock handleMoneyNumber = new TextBlock(systemProvider);
            // The readout labels sit at X 0.82 in rows at Y 0.01, 0.05, 0.1, 0.15 and 0.2, for
            // money, wave, cost, range and fire rate. The life pair shares the money row, with its
            // label at X 0.9255.
            handleMoneyNumber.Width = 0.04f;
            handleMoneyNumber.Height = 0.1f;
            handleMoneyNumber.X = 0.82f;
            handleMoneyNumber.Y = 0.01f;
            handleMoneyNumber.Text = "Money: ";
            testMenuBG.AddChild(handleMoneyNumber);

            TextBlock handleMoneyNumber2 = new TextBlock(systemProvider);
            handleMoneyNumber2.Width = 0.1f;
            handleMoneyNumber2.Height = 0.1f;
            handleMoneyNumber2.X = 0.89f;
            handleMoneyNumber2.Y = 0.01f;

            DataBinding moneyBinding = new DataBinding("UITextBlockText", "TowerDefenseOverlayModel_PlayerMoneyNumber", systemProvider);
            moneyBinding.BindMode = BindingMode.OneWay;
            // Money, life, range and fire rate go through TargetStringToFloatConverter, while wave
            // and cost use TargetStringToIntConverter.
            moneyBinding.DataConverter = new TargetStringToFloatConverter();
            handleMoneyNumber2.AddBinding(moneyBinding);

            testMenuBG.AddChild(handleMoneyNumber2);

            TextBlock handleLivesNumber = new TextBlock(systemProvider);
            handleLivesNumber.Width = 0.05f;
            handleLivesNumber.Height = 0.1f;
            handleLivesNumber.X = 0.9255f;
            handleLivesNumber.Y = 0.01f;
            handleLivesNumber.Text = "Life: ";
            testMenuBG.AddChild(handleLivesNumber);

            TextBlock handleLivesNumber2 = new TextBlock(systemProvider);
            handleLivesNumber2.Width = 0.1f;
            handleLivesNumber2.Height = 0.1f;
            handleLivesNumber2.X = 0.97f;
            handleLivesNumber2.Y = 0.01f;

            DataBinding lifeBinding = new DataBinding("UITextBlockText", "TowerDefenseOverlayModel_LifeNumber", systemProvider);
            lifeBinding.BindMode = BindingMode.OneWay;
            lifeBinding.DataConverter = new TargetStringToFloatConverter();
            handleLivesNumber2.AddBinding(lifeBinding);

            testMenuBG.AddChild(handleLivesNumber2);
            //==========================
            // Get wave
            TextBlock handleWaveNumber = new TextBlock(systemProvider);
            handleWaveNumber.Width = 0.05f;
            handleWaveNumber.Height = 0.1f;
            handleWaveNumber.X = 0.82f;
            handleWaveNumber.Y = 0.05f;
            handleWaveNumber.Text = "Wave: ";
            testMenuBG.AddChild(handleWaveNumber);

            TextBlock handleWaveNumber2 = new TextBlock(systemProvider);
            handleWaveNumber2.Width = 0.1f;
            handleWaveNumber2.Height = 0.1f;
            handleWaveNumber2.X = 0.9f;
            handleWaveNumber2.Y = 0.05f;
            // The wave value starts at X 0.9, as do cost and range. Money's value starts at 0.89
            // and fire rate's at 0.95.
            DataBinding waveBinding = new DataBinding("UITextBlockText", "TowerDefenseOverlayModel_waveNumber", systemProvider);
            waveBinding.BindMode = BindingMode.OneWay;
            waveBinding.DataConverter = new TargetStringToIntConverter();
            handleWaveNumber2.AddBinding(waveBinding);

            testMenuBG.AddChild(handleWaveNumber2);

            //=========
            // Get Cost
            TextBlock handleCostText = new TextBlock(systemProvider);
            handleCostText.Width = 0.05f;
            handleCostText.Height = 0.1f;
            handleCostText.X = 0.82f;
            handleCostText.Y = 0.1f;
            handleCostText.Text = "Cost: ";
            testMenuBG.AddChild(handleCostText);


            TextBlock handleCostNumber = new TextBlock(systemProvider);
            handleCostNumber.Width = 0.1f;
            handleCostNumber.Height = 0.1f;
            handleCostNumber.Height = 0.1f;
            handleCostNumber.X = 0.9f;
            handleCostNumber.Y = 0.1f;
            testMenuBG.AddChild(handleCostNumber);

            // Source keys are used exactly as written. The cost, range and fire-rate keys run
            // TowerDefenseOverlayModel straight into the property name, while the money, life,
            // wave and preview keys put an underscore between them. These last three blocks are
            // also added to testMenuBG before their bindings are attached.
            DataBinding costBinding = new DataBinding("UITextBlockText", "TowerDefenseOverlayModelTowerCost", systemProvider);
            costBinding.BindMode = BindingMode.OneWay;
            costBinding.DataConverter = new TargetStringToIntConverter();
            handleCostNumber.AddBinding(costBinding);

            //=======
            // Draw Number Of Range Used
            TextBlock handleRangeText = new TextBlock(systemProvider);
            handleRangeText.Width = 0.05f;
            handleRangeText.Height = 0.1f;
            handleRangeText.X = 0.82f;
            handleRangeText.Y = 0.15f;
            handleRangeText.Text = "Range: ";
            testMenuBG.AddChild(handleRangeText);


            TextBlock handleRangeNumber = new TextBlock(systemProvider);
            handleRangeNumber.Width = 0.1f;
            handleRangeNumber.Height = 0.1f;
            handleRangeNumber.X = 0.9f;
            handleRangeNumber.Y = 0.15f;
            testMenuBG.AddChild(handleRangeNumber);

            DataBinding rangeBinding = new DataBinding("UITextBlockText", "TowerDefenseOverlayModelTowerRange", systemProvider);
            rangeBinding.BindMode = BindingMode.OneWay;
            rangeBinding.DataConverter = new TargetStringToFloatConverter();
            handleRangeNumber.AddBinding(rangeBinding);

            //=========
            // Draw Number Of Attack Speed Used
            TextBlock handleFireRateText = new TextBlock(systemProvider);
            handleFireRateText.Width = 0.05f;
            handleFireRateText.Height = 0.1f;
            handleFireRateText.X = 0.82f;
            handleFireRateText.Y = 0.2f;
            handleFireRateText.Text = "Fire Rate: ";
            testMenuBG.AddChild(handleFireRateText);


            TextBlock handleFireRateNumber = new TextBlock(systemProvider);
            handleFireRateNumber.Width = 0.1f;
            handleFireRateNumber.Height = 0.1f;
            handleFireRateNumber.X = 0.95f;
            handleFireRateNumber.Y = 0.2f;
            testMenuBG.AddChild(handleFireRateNumber);

            DataBinding fireRateBinding = new DataBinding("UITextBlockText", "TowerDefenseOverlayModelTowerAttackSpeed", systemProvider);
            fireRateBinding.BindMode = BindingMode.OneWay;
            fireRateBinding.DataConverter = new TargetStringToFloatConverter();
            handleFireRateNumber.AddBinding(fireRateBinding);

            // Save the asset to disk
            assetCache.SaveAssetToDisk(mainScreen, filePaths.CreateAssetFileLocation<UIScreen>(towerOverlayName));

            // Register the asset with the cache
            ObjectHandle specialscreen = assetCache.RequestHandleForAsset(mainScreen);
            // The screen is saved under towerOverlayName and registered under the same name, then
            // given the scene name Default Tower Buttons through a UIScreenTool that is disposed
            // at once, as in the other overlay builders.
            assetCache.RegisterSpecialNameForAsset(towerOverlayName, specialscreen);

            UIScreenTool tool = systemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<UIScreenTool>(mainScreen);
            tool.SetSceneName("Default Tower Buttons");
            tool.DisposeTool();
        }

        /// <summary>
        /// Returns a new theme that is not saved here. Each call constructs new UIControlStyle and
        /// skin-layout objects, so BuildTheFirstUIScreen, ConstructRunnerGame and ConstructUIScene
        /// each get a theme of their own.
        /// </summary>
        private UITheme ConstructMinimalUITheme(ISystemProvider systemProvider)
        {
            // get the asset cache and asset factory
            IAssetCacheSystem cache = systemProvider.GetSystem<IAssetCacheSystem>();
            IAssetFactorySystem factory = systemProvider.GetSystem<IAssetFactorySystem>();

            UITheme theme = new UITheme(systemProvider);


            UIControlStyle buttonstyle = new UIControlStyle(systemProvider);
            // An empty style is registered for variant 0 under both keys 1 and 11. Every style in
            // this method is registered under those two keys with the same second argument, 0
            // through 4, so for a given number the two keys get the same style. The screens in
            // this class set UIStyleVariant to 3, the number testStyle3 is registered under.
            theme.AddStyle(1, 0, cache.RequestHandleForAsset(buttonstyle));
            theme.AddStyle(11, 0, cache.RequestHandleForAsset(buttonstyle));

            // The font container is built from a single dictionary entry that maps 64 to the
            // Fonts\Arial64 content path. The text-block style registered under key 10, variant 0,
            // is the only style here that sets a font.
            ObjectHandle<TextureFontContainer> fontContainerHandle = factory.AssetFactory<TextureFontFactory>().ConstructTextureFontContainerFromSpriteFonts(new Dictionary<int, string>()
            {
                { 64, @"Fonts\Arial64"},
            });
            //now add another control style for the textblock
            UIControlStyle starttextstyle = new UIControlStyle(systemProvider);
            starttextstyle.SetValue("UITextBlockFont", fontContainerHandle);
            theme.AddStyle(10, 0, cache.RequestHandleForAsset(starttextstyle));



            //CREATE THE BACKGROUND TEXTURE USED FOR OTHER CONTROLS
            float padding = 2f / 192f;

            // Point filtering takes the nearest texel without blending its neighbours, and clamp
            // addressing repeats the edge texel instead of wrapping. All four skin layouts below
            // sample this one texture.
            TextureSamplerKey pointsampler = new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp);
            ObjectHandle<STexture> pixeltestbackground = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTextureFromContent("resources/pocketdev_default_style", pointsampler);

            // All four layouts come from ConstructNineSpliceLayoutFromTexture on the same texture
            // and differ only in three Point arguments. This one passes (8, 8), (32, 32) and a
            // seventh argument of (0, 0). The others pass (16, 16) and (16, 16) with (48, 0), (0,
            // 48) and (48, 48). Each layout gets a cache handle before it is placed in a style.
            ObjectHandle<SkinLayoutElement> layoutHandle = cache.RequestHandleForAsset(SkinLayoutElement.ConstructNineSpliceLayoutFromTexture(
                theme, pixeltestbackground,
                new Point(8, 8), new Point(32, 32),
                new Vector2(1f, 1f), new Vector2(1f, 1f),
                new Point(0, 0), new Point(0, 0),
                cache));



            //DEFAULT STYLE
            UIControlStyle testStyle1 = new UIControlStyle(systemProvider);
            // testStyle1 to testStyle4 differ only in their background skin handle. The padding
            // value and padding type are the same for all four.
            testStyle1.SetValue("UIBackgroundSkin", layoutHandle);
            testStyle1.SetValue("UIPadding", new Vector4(padding * 2));
            testStyle1.SetValue("UIPaddingType", PaddingMarginType.Relative);

            // testStyle1 is registered as number 1 under keys 1 and 11. testStyle2, 3 and 4 follow
            // as 2, 3 and 4, built from the (48, 0), (0, 48) and (48, 48) layouts.
            theme.AddStyle(1, 1, cache.RequestHandleForAsset(testStyle1));
            theme.AddStyle(11, 1, cache.RequestHandleForAsset(testStyle1));



            //OTHER STYLE
            ObjectHandle<SkinLayoutElement> layoutHandle2 = cache.RequestHandleForAsset(SkinLayoutElement.ConstructNineSpliceLayoutFromTexture(
                theme, pixeltestbackground,
                new Point(16, 16), new Point(16, 16),
                new Vector2(1f, 1f), new Vector2(1f, 1f),
                new Point(48, 0), new Point(0, 0),
                cache));

            UIControlStyle testStyle2 = new UIControlStyle(systemProvider);
            testStyle2.SetValue("UIBackgroundSkin", layoutHandle2);
            testStyle2.SetValue("UIPadding", new Vector4(padding * 2));
            testStyle2.SetValue("UIPaddingType", PaddingMarginType.Relative);

            theme.AddStyle(1, 2, cache.RequestHandleForAsset(testStyle2));
            theme.AddStyle(11, 2, cache.RequestHandleForAsset(testStyle2));


            //OTHER STYLE
            ObjectHandle<SkinLayoutElement> layoutHandle3 = cache.RequestHandleForAsset(SkinLayoutElement.ConstructNineSpliceLayoutFromTexture(
                theme, pixeltestbackground,
                new Point(16, 16), new Point(16, 16),
                new Vector2(1f, 1f), new Vector2(1f, 1f),
                new Point(0, 48), new Point(0, 0),
                cache));

            UIControlStyle testStyle3 = new UIControlStyle(systemProvider);
            testStyle3.SetValue("UIBackgroundSkin", layoutHandle3);
            testStyle3.SetValue("UIPadding", new Vector4(padding * 2));
            testStyle3.SetValue("UIPaddingType", PaddingMarginType.Relative);

            theme.AddStyle(1, 3, cache.RequestHandleForAsset(testStyle3));
            theme.AddStyle(11, 3, cache.RequestHandleForAsset(testStyle3));

            //OTHER STYLE
            ObjectHandle<SkinLayoutElement> layoutHandle4 = cache.RequestHandleForAsset(SkinLayoutElement.ConstructNineSpliceLayoutFromTexture(
                theme, pixeltestbackground,
                new Point(16, 16), new Point(16, 16),
                new Vector2(1f, 1f), new Vector2(1f, 1f),
                new Point(48, 48), new Point(0, 0),
                cache));

            UIControlStyle testStyle4 = new UIControlStyle(systemProvider);
            testStyle4.SetValue("UIBackgroundSkin", layoutHandle4);
            testStyle4.SetValue("UIPadding", new Vector4(padding * 2));
            testStyle4.SetValue("UIPaddingType", PaddingMarginType.Relative);

            theme.AddStyle(1, 4, cache.RequestHandleForAsset(testStyle4));
            theme.AddStyle(11, 4, cache.RequestHandleForAsset(testStyle4));
            // The styles are referenced through cache handles, but the theme itself is not saved.
            // BuildTheFirstUIScreen saves its copy, while the runner and UI-scene templates only
            // request a handle when creating their CUIManager.
            return theme;

        }

        /// <summary>
        /// Builds the Endless Runner template scene. It uses the skeleton shared with the other
        /// scene templates: a tile map with three 40 by 40 layers, a collidable middle layer,
        /// gravity, a camera entity and a UI entity. Only the runner adds a rigid body to its
        /// camera, and it also gives its UI manager a theme of its own.
        /// </summary>
        public void ConstructRunnerGame(ISystemProvider systemProvider)
        {
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            var filePaths = systemProvider.GetSystem<IFilePathSystem>();

            //first, create a new scene
            ObjectHandle<Scene> newScene = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("TiledScene_0");

            #region map loading
            //create a tilemap
            EntityBase TMapEntity = new EntityBase("The Map", systemProvider);
            // The map entity owns the CTileMap, and each layer lives on its own entity with its
            // own transform. The map refers to the layer components through SetLayer below, while
            // the scene receives all four entities separately through AddEntity.
            TMapEntity.AddComponent(new CTransform(systemProvider));
            TMapEntity.AddComponent(new CTileMap(systemProvider));

            // create a layer
            EntityBase BackMapLayerEntity = new EntityBase("Back Layer", systemProvider);
            BackMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer backgroundMapLayer = new CTileMapLayer("Back Layer", 40, 40, new Vector2(1, 1), systemProvider);
            BackMapLayerEntity.AddComponent(backgroundMapLayer);

            EntityBase MiddleMapLayerEntity = new EntityBase("Middle Layer", systemProvider);
            MiddleMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer middleMapLayer = new CTileMapLayer("Middle Layer", 40, 40, new Vector2(1, 1), systemProvider);
            MiddleMapLayerEntity.AddComponent(middleMapLayer);

            //attach a composite collider to it
            CTileMapCompositeCollider collidermap = new CTileMapCompositeCollider(middleMapLayer, systemProvider);
            collidermap.CollidableLayers.Add("Ground");
            collidermap.IsStatic = true;
            MiddleMapLayerEntity.AddComponent(collidermap);

            CRigidBody rgb = new CRigidBody(systemProvider);
            MiddleMapLayerEntity.AddComponent(rgb);


            EntityBase FrontMapLayerEntity = new EntityBase("Front Layer", systemProvider);
            FrontMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer frontMapLayer = new CTileMapLayer("Front Layer", 40, 40, new Vector2(1, 1), systemProvider);
            FrontMapLayerEntity.AddComponent(frontMapLayer);

            // Layers are bound by the integer values of the TileZLayer enum members, so each layer
            // component goes into the map slot for its depth.
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.BACK_LAYER, backgroundMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.MIDDLE_LAYER, middleMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.FRONT_LAYER, frontMapLayer);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(TMapEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(BackMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(MiddleMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(FrontMapLayerEntity));
            #endregion
            //make the gravity
            EntityBase GEntity = new EntityBase("Gravity", systemProvider);
            // Gravity is a separate entity with a constant acceleration of 9.8 down the Y axis.
            // The runner, platformer, state and UI-scene templates include it, while the
            // tower-defense, maze and RPG templates have none.
            GEntity.AddComponent(new CForceAccumulatorAcceleration(new Vector3(0, -9.8f, 0), false, ForceCategories.Acceleration, systemProvider));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(GEntity));


            #region camera
            EntityBase CEntity = new EntityBase("PlayerFollowingCamera", systemProvider);
            // The camera entity starts at (0, 0, 11) and uses Camera2D(20, 9). In the runner only,
            // it also gets a CRigidBody built from two zero arguments, which is added before the
            // camera components.
            CEntity.AddComponent(new CTransform(new Vector3(0, 0, 11), systemProvider));
            Camera2D cc = new Camera2D(20, 9, systemProvider);
            CRigidBody crb = new CRigidBody(0, 0, systemProvider);

            CEntity.AddComponent(crb);
            CEntity.AddComponent(cc);
            CEntity.AddComponent(new C2DFollowingCamera(systemProvider));

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(CEntity));
            #endregion

            #region temporary UI stuff
            UITheme theme = ConstructMinimalUITheme(systemProvider);

            EntityBase UIEntity = new EntityBase(systemProvider);
            int wid = 32;
            int hei = 18;
            float depth = 0.5f;

            // With wid 32, hei 18 and depth 0.5, the UI entity sits at (-16, 9, 9) * 0.5 = (-8,
            // 4.5, 4.5) and is scaled by 0.5 on every axis, so its 32 by 18 size scales to 16 by
            // 9. Every scene template uses the same three numbers.
            UIEntity.AddComponent(new CTransform(new Vector3(-(wid / 2f), (hei / 2f), 9) * depth, Quaternion.Identity, Vector3.One * depth, systemProvider));
            // The runner's CUIManager gets a handle to a fresh ConstructMinimalUITheme result. The
            // platformer, tower-defense, maze, RPG and state templates pass null here instead.
            CUIManager umanager = new CUIManager(wid, hei, assetCache.RequestHandleForAsset(theme), systemProvider);
            UIEntity.AddComponent(umanager);

            var screenManager = umanager.ScreenManager;

            // The overlay state manager receives the screen manager and null for its screen, and
            // no screen is activated, unlike in ConstructUIScene. A GenericGameLifeCycle built on
            // the UI manager is added next.
            var stateoverlaymanager = new CGameOverlayStateManager(screenManager.Ref, null, systemProvider);
            UIEntity.AddComponent(stateoverlaymanager);

            GenericGameLifeCycle cLifeCycle = new GenericGameLifeCycle(umanager, systemProvider);
            UIEntity.AddComponent(cLifeCycle);

            C2DFollowingCamera demoCamera = new C2DFollowingCamera(systemProvider);
            // This follower sits on the UI entity with KeepXYDif on and is set to follow the
            // camera entity's transform. The camera entity carries a C2DFollowingCamera of its
            // own, with no target set here.
            demoCamera.KeepXYDif = true;
            UIEntity.AddComponent(demoCamera);

            demoCamera.SetToFollow(CEntity.Transform.Ref);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(UIEntity));
            #endregion

            // The template data is looked up by the literal name Endless Runner and used without a
            // null check, so the name has to match an entry for the lines below to run.
            HorribleTemplateData data = HorribleTemplateStaticClassOfDespair.GetGameTemplateForName("Endless Runner");


            ObjectHandle<SpriteImage> iconhandle = null;
            iconhandle = assetCache.LoadAssetBySpecialName<SpriteImage>(data.IconFriendlyName);
            AssetPackageItem assetPackage = new AssetPackageItem(assetCache.RequestHandleForAsset(newScene.Ref), systemProvider);
            // Unlike the platformer, tower-defense, maze, RPG and state templates, the runner's
            // pack takes TemplateName as its AssetPackName and sets an AssetPackIcon. The others
            // use PackFriendlyName and leave the icon out. The scene's handle is the package's
            // main item.
            assetPackage.Identifiers["AssetPackName"] = data.TemplateName;
            assetPackage.Identifiers["AssetTypeColor"] = data.TypeColor;
            assetPackage.Identifiers["AssetPackIcon"] = iconhandle;
            assetPackage.Identifiers["AssetPackDesc"] = data.TemplateDescription;
            assetPackage.AssetPackageType = AssetPackageItem.PackageType.Template;
            foreach (var i in data.TypeGroupings)
            {
                assetPackage.AssetPackageTypeGroupings.Add(i);
            }
            // The scene and its package go to two files with fixed names,
            // GameSceneTemplate_EndlessRunner and GameTemplate_EndlessRunner. Only the package is
            // registered, under data.PackFriendlyName, so loading this template by name gives the
            // package, and the scene is reached through it.
            assetCache.SaveAssetToDisk(assetCache.RequestHandleForAsset(newScene.Ref), filePaths.CreateAssetFileLocation<Scene>($"GameSceneTemplate_EndlessRunner"));
            systemProvider.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(assetCache.RequestHandleForAsset(assetPackage), filePaths.CreateAssetFileLocation<AssetPackageItem>($"GameTemplate_EndlessRunner"));
            
            assetCache.RegisterSpecialNameForAsset(data.PackFriendlyName, assetCache.RequestHandleForAsset(assetPackage));
        }

        /// <summary>
        /// Builds the UI Screen template, the one scene template whose UI entity starts with an
        /// active screen. The screen manager activates a new screen, the model-backed overlay is
        /// added to it, and that screen is handed to the overlay state manager. This template has
        /// no GenericGameLifeCycle, its camera has no rigid body, and its pack carries no
        /// AssetPackIcon.
        /// </summary>
        public void ConstructUIScene(ISystemProvider systemProvider)
        {
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            var filePaths = systemProvider.GetSystem<IFilePathSystem>();

            //first, create a new scene
            ObjectHandle<Scene> newScene = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("TiledScene_0");

            #region map loading
            //create a tilemap
            EntityBase TMapEntity = new EntityBase("The Map", systemProvider);
            TMapEntity.AddComponent(new CTransform(systemProvider));
            TMapEntity.AddComponent(new CTileMap(systemProvider));

            // create a layer
            EntityBase BackMapLayerEntity = new EntityBase("Back Layer", systemProvider);
            BackMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer backgroundMapLayer = new CTileMapLayer("Back Layer", 40, 40, new Vector2(1, 1), systemProvider);
            BackMapLayerEntity.AddComponent(backgroundMapLayer);

            EntityBase MiddleMapLayerEntity = new EntityBase("Middle Layer", systemProvider);
            MiddleMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer middleMapLayer = new CTileMapLayer("Middle Layer", 40, 40, new Vector2(1, 1), systemProvider);
            MiddleMapLayerEntity.AddComponent(middleMapLayer);

            //attach a composite collider to it
            CTileMapCompositeCollider collidermap = new CTileMapCompositeCollider(middleMapLayer, systemProvider);
            collidermap.CollidableLayers.Add("Ground");
            collidermap.IsStatic = true;
            MiddleMapLayerEntity.AddComponent(collidermap);

            CRigidBody rgb = new CRigidBody(systemProvider);
            MiddleMapLayerEntity.AddComponent(rgb);


            EntityBase FrontMapLayerEntity = new EntityBase("Front Layer", systemProvider);
            FrontMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer frontMapLayer = new CTileMapLayer("Front Layer", 40, 40, new Vector2(1, 1), systemProvider);
            FrontMapLayerEntity.AddComponent(frontMapLayer);

            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.BACK_LAYER, backgroundMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.MIDDLE_LAYER, middleMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.FRONT_LAYER, frontMapLayer);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(TMapEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(BackMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(MiddleMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(FrontMapLayerEntity));
            #endregion
            //make the gravity
            EntityBase GEntity = new EntityBase("Gravity", systemProvider);
            GEntity.AddComponent(new CForceAccumulatorAcceleration(new Vector3(0, -9.8f, 0), false, ForceCategories.Acceleration, systemProvider));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(GEntity));


            #region camera
            EntityBase CEntity = new EntityBase("PlayerFollowingCamera", systemProvider);
            CEntity.AddComponent(new CTransform(new Vector3(0, 0, 11), systemProvider));
            Camera2D cc = new Camera2D(20, 9, systemProvider);
            CEntity.AddComponent(cc);
            CEntity.AddComponent(new C2DFollowingCamera(systemProvider));

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(CEntity));
            #endregion

            #region temporary UI stuff
            UITheme theme = ConstructMinimalUITheme(systemProvider);

            //now test build a basic ui screen
            EntityBase UIEntity = new EntityBase(systemProvider);
            int wid = 32;
            int hei = 18;
            float depth = 0.5f;

            UIEntity.AddComponent(new CTransform(new Vector3(-(wid / 2f), (hei / 2f), 9) * depth, Quaternion.Identity, Vector3.One * depth, systemProvider));
            CUIManager umanager = new CUIManager(wid, hei, assetCache.RequestHandleForAsset(theme), systemProvider);
            UIEntity.AddComponent(umanager);

            var screenManager = umanager.ScreenManager;

            //activate a screen
            ObjectHandle<UIScreen> screenHandle = screenManager.Ref.ActivateNewScreen();

            GenericUIButtonOverlayModel model = new GenericUIButtonOverlayModel(systemProvider);
            GenericUIButtonOverlayScreen testMenuBG = new GenericUIButtonOverlayScreen(model, systemProvider);
            screenHandle.Ref.AddChild(testMenuBG);
            testMenuBG.DataContext = model;

            var stateoverlaymanager = new CGameOverlayStateManager(screenManager.Ref, screenHandle.Ref, systemProvider);
            UIEntity.AddComponent(stateoverlaymanager);

            C2DFollowingCamera demoCamera = new C2DFollowingCamera(systemProvider);
            demoCamera.KeepXYDif = true;
            UIEntity.AddComponent(demoCamera);

            demoCamera.SetToFollow(CEntity.Transform.Ref);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(UIEntity));
            #endregion

            HorribleTemplateData data = HorribleTemplateStaticClassOfDespair.GetGameTemplateForName("UI Screen");


            ObjectHandle<SpriteImage> iconhandle = null;
            iconhandle = assetCache.LoadAssetBySpecialName<SpriteImage>(data.IconFriendlyName);
            AssetPackageItem assetPackage = new AssetPackageItem(assetCache.RequestHandleForAsset(newScene.Ref), systemProvider);
            // Like the platformer, tower-defense, maze, RPG and state packs, this one uses
            // PackFriendlyName as AssetPackName, the same string it is registered under below.
            assetPackage.Identifiers["AssetPackName"] = data.PackFriendlyName;
            assetPackage.Identifiers["AssetTypeColor"] = data.TypeColor;
            assetPackage.Identifiers["AssetPackDesc"] = data.TemplateDescription;
            assetPackage.AssetPackageType = AssetPackageItem.PackageType.Template;
            foreach (var i in data.TypeGroupings)
            {
                assetPackage.AssetPackageTypeGroupings.Add(i);
            }
            // The scene and package go to GameSceneTemplate_UI and GameTemplate_UI.
            assetCache.SaveAssetToDisk(assetCache.RequestHandleForAsset(newScene.Ref), filePaths.CreateAssetFileLocation<Scene>($"GameSceneTemplate_UI"));
            systemProvider.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(assetCache.RequestHandleForAsset(assetPackage), filePaths.CreateAssetFileLocation<AssetPackageItem>($"GameTemplate_UI"));
            
            assetCache.RegisterSpecialNameForAsset(data.PackFriendlyName, assetCache.RequestHandleForAsset(assetPackage));
        }













        /// <summary>
        /// BUILD A SIMPLE INTERACTIVE SHOOTER PLATFORMER
        /// </summary>
        /// <param name="systemProvider"></param>
        public void ConstructShooterPlatformerGame(ISystemProvider systemProvider)
        {
            // Builds the Platformer template: the shared scene skeleton with gravity, a camera
            // without a rigid body, and a UI entity whose CUIManager gets null for its theme.
            // Apart from the lookup name and file names, its UI entity, package identifiers and
            // save-and-register steps match the tower-defense, maze, RPG and state templates line
            // for line.
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            var filePaths = systemProvider.GetSystem<IFilePathSystem>();

            //first, create a new scene
            ObjectHandle<Scene> newScene = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("TiledScene_0");

            #region map loading
            //create a tilemap
            EntityBase TMapEntity = new EntityBase("The Map", systemProvider);
            TMapEntity.AddComponent(new CTransform(systemProvider));
            TMapEntity.AddComponent(new CTileMap(systemProvider));

            // create a layer
            EntityBase BackMapLayerEntity = new EntityBase("Back Layer", systemProvider);
            BackMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer backgroundMapLayer = new CTileMapLayer("Back Layer", 40, 40, new Vector2(1, 1), systemProvider);
            BackMapLayerEntity.AddComponent(backgroundMapLayer);

            EntityBase MiddleMapLayerEntity = new EntityBase("Middle Layer", systemProvider);
            MiddleMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer middleMapLayer = new CTileMapLayer("Middle Layer", 40, 40, new Vector2(1, 1), systemProvider);
            MiddleMapLayerEntity.AddComponent(middleMapLayer);

            //attach a composite collider to it
            CTileMapCompositeCollider collidermap = new CTileMapCompositeCollider(middleMapLayer, systemProvider);
            collidermap.CollidableLayers.Add("Ground");
            collidermap.IsStatic = true;
            MiddleMapLayerEntity.AddComponent(collidermap);

            CRigidBody rgb = new CRigidBody(systemProvider);
            MiddleMapLayerEntity.AddComponent(rgb);


            EntityBase FrontMapLayerEntity = new EntityBase("Front Layer", systemProvider);
            FrontMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer frontMapLayer = new CTileMapLayer("Front Layer", 40, 40, new Vector2(1, 1), systemProvider);
            FrontMapLayerEntity.AddComponent(frontMapLayer);

            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.BACK_LAYER, backgroundMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.MIDDLE_LAYER, middleMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.FRONT_LAYER, frontMapLayer);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(TMapEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(BackMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(MiddleMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(FrontMapLayerEntity));
            #endregion
            //make the gravity
            EntityBase GEntity = new EntityBase("Gravity", systemProvider);
            GEntity.AddComponent(new CForceAccumulatorAcceleration(new Vector3(0, -9.8f, 0), false, ForceCategories.Acceleration, systemProvider));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(GEntity));


            #region camera
            EntityBase CEntity = new EntityBase("PlayerFollowingCamera", systemProvider);
            CEntity.AddComponent(new CTransform(new Vector3(0, 0, 11), systemProvider));
            Camera2D cc = new Camera2D(20, 9, systemProvider);

            CEntity.AddComponent(cc);
            CEntity.AddComponent(new C2DFollowingCamera(systemProvider));

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(CEntity));
            #endregion

            #region temporary UI stuff
            int wid = 32;
            int hei = 18;
            float depth = 0.5f;

            EntityBase UIEntity = new EntityBase(systemProvider);
            UIEntity.AddComponent(new CTransform(new Vector3(-(wid / 2f), (hei / 2f), 9) * depth, Quaternion.Identity, Vector3.One * depth, systemProvider));
            // null leaves this manager without the theme handle that the runner and UI-scene
            // templates pass.
            CUIManager umanager = new CUIManager(wid, hei, null, systemProvider);
            UIEntity.AddComponent(umanager);

            var screenManager = umanager.ScreenManager;

            var stateoverlaymanager = new CGameOverlayStateManager(screenManager.Ref, null, systemProvider);
            UIEntity.AddComponent(stateoverlaymanager);

            GenericGameLifeCycle cLifeCycle = new GenericGameLifeCycle(umanager, systemProvider);
            UIEntity.AddComponent(cLifeCycle);

            C2DFollowingCamera demoCamera = new C2DFollowingCamera(systemProvider);
            demoCamera.KeepXYDif = true;
            UIEntity.AddComponent(demoCamera);

            demoCamera.SetToFollow(CEntity.Transform.Ref);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(UIEntity));
            #endregion

            // The lookup name is Platformer, while the files below are named ShooterPlatformer;
            // the lookup name and the file names are separate strings.
            HorribleTemplateData data = HorribleTemplateStaticClassOfDespair.GetGameTemplateForName("Platformer");


            ObjectHandle<SpriteImage> iconhandle = null;
            iconhandle = assetCache.LoadAssetBySpecialName<SpriteImage>(data.IconFriendlyName);
            AssetPackageItem assetPackage = new AssetPackageItem(assetCache.RequestHandleForAsset(newScene.Ref), systemProvider);
            assetPackage.Identifiers["AssetPackName"] = data.PackFriendlyName;
            assetPackage.Identifiers["AssetTypeColor"] = data.TypeColor;
            assetPackage.Identifiers["AssetPackDesc"] = data.TemplateDescription;
            assetPackage.AssetPackageType = AssetPackageItem.PackageType.Template;
            foreach (var i in data.TypeGroupings)
            {
                assetPackage.AssetPackageTypeGroupings.Add(i);
            }
            assetCache.SaveAssetToDisk(assetCache.RequestHandleForAsset(newScene.Ref), filePaths.CreateAssetFileLocation<Scene>($"GameSceneTemplate_ShooterPlatformer"));
            systemProvider.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(assetCache.RequestHandleForAsset(assetPackage), filePaths.CreateAssetFileLocation<AssetPackageItem>($"GameTemplate_ShooterPlatformer"));
            assetCache.RegisterSpecialNameForAsset(data.PackFriendlyName, assetCache.RequestHandleForAsset(assetPackage));
        }

        public void ConstructTowerDefenseGame(ISystemProvider systemProvider)
        {
            // Builds the Tower Defense template on the shared skeleton but without a gravity
            // entity. Its camera, UI entity and packaging match the platformer.
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            var filePaths = systemProvider.GetSystem<IFilePathSystem>();

            //first, create a new scene
            ObjectHandle<Scene> newScene = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("TiledScene_0");

            #region map loading
            //create a tilemap
            EntityBase TMapEntity = new EntityBase("The Map", systemProvider);
            TMapEntity.AddComponent(new CTransform(systemProvider));
            TMapEntity.AddComponent(new CTileMap(systemProvider));

            // create a layer
            EntityBase BackMapLayerEntity = new EntityBase("Back Layer", systemProvider);
            BackMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer backgroundMapLayer = new CTileMapLayer("Back Layer", 40, 40, new Vector2(1, 1), systemProvider);
            BackMapLayerEntity.AddComponent(backgroundMapLayer);

            EntityBase MiddleMapLayerEntity = new EntityBase("Middle Layer", systemProvider);
            MiddleMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer middleMapLayer = new CTileMapLayer("Middle Layer", 40, 40, new Vector2(1, 1), systemProvider);
            MiddleMapLayerEntity.AddComponent(middleMapLayer);

            //attach a composite collider to it
            CTileMapCompositeCollider collidermap = new CTileMapCompositeCollider(middleMapLayer, systemProvider);
            collidermap.CollidableLayers.Add("Ground");
            collidermap.IsStatic = true;
            MiddleMapLayerEntity.AddComponent(collidermap);

            CRigidBody rgb = new CRigidBody(systemProvider);
            MiddleMapLayerEntity.AddComponent(rgb);


            EntityBase FrontMapLayerEntity = new EntityBase("Front Layer", systemProvider);
            FrontMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer frontMapLayer = new CTileMapLayer("Front Layer", 40, 40, new Vector2(1, 1), systemProvider);
            FrontMapLayerEntity.AddComponent(frontMapLayer);

            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.BACK_LAYER, backgroundMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.MIDDLE_LAYER, middleMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.FRONT_LAYER, frontMapLayer);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(TMapEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(BackMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(MiddleMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(FrontMapLayerEntity));
            #endregion

            #region camera
            EntityBase CEntity = new EntityBase("PlayerFollowingCamera", systemProvider);
            CEntity.AddComponent(new CTransform(new Vector3(0, 0, 11), systemProvider));
            Camera2D cc = new Camera2D(20, 9, systemProvider);

            CEntity.AddComponent(cc);
            CEntity.AddComponent(new C2DFollowingCamera(systemProvider));

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(CEntity));
            #endregion

            #region temporary UI stuff
            int wid = 32;
            int hei = 18;
            float depth = 0.5f;

            EntityBase UIEntity = new EntityBase(systemProvider);
            UIEntity.AddComponent(new CTransform(new Vector3(-(wid / 2f), (hei / 2f), 9) * depth, Quaternion.Identity, Vector3.One * depth, systemProvider));
            CUIManager umanager = new CUIManager(wid, hei, null, systemProvider);
            UIEntity.AddComponent(umanager);

            var screenManager = umanager.ScreenManager;

            var stateoverlaymanager = new CGameOverlayStateManager(screenManager.Ref, null, systemProvider);
            UIEntity.AddComponent(stateoverlaymanager);

            GenericGameLifeCycle cLifeCycle = new GenericGameLifeCycle(umanager, systemProvider);
            UIEntity.AddComponent(cLifeCycle);

            C2DFollowingCamera demoCamera = new C2DFollowingCamera(systemProvider);
            demoCamera.KeepXYDif = true;
            UIEntity.AddComponent(demoCamera);

            demoCamera.SetToFollow(CEntity.Transform.Ref);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(UIEntity));
            #endregion

            // Looked up as Tower Defense. The template data is used without a null check, so the
            // name must match an entry.
            HorribleTemplateData data = HorribleTemplateStaticClassOfDespair.GetGameTemplateForName("Tower Defense");


            ObjectHandle<SpriteImage> iconhandle = null;
            iconhandle = assetCache.LoadAssetBySpecialName<SpriteImage>(data.IconFriendlyName);
            AssetPackageItem assetPackage = new AssetPackageItem(assetCache.RequestHandleForAsset(newScene.Ref), systemProvider);
            assetPackage.Identifiers["AssetPackName"] = data.PackFriendlyName;
            assetPackage.Identifiers["AssetTypeColor"] = data.TypeColor;
            assetPackage.Identifiers["AssetPackDesc"] = data.TemplateDescription;
            assetPackage.AssetPackageType = AssetPackageItem.PackageType.Template;
            foreach (var i in data.TypeGroupings)
            {
                assetPackage.AssetPackageTypeGroupings.Add(i);
            }
            assetCache.SaveAssetToDisk(assetCache.RequestHandleForAsset(newScene.Ref), filePaths.CreateAssetFileLocation<Scene>($"GameSceneTemplate_TowerDefense"));
            systemProvider.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(assetCache.RequestHandleForAsset(assetPackage), filePaths.CreateAssetFileLocation<AssetPackageItem>($"GameTemplate_TowerDefense"));
            assetCache.RegisterSpecialNameForAsset(data.PackFriendlyName, assetCache.RequestHandleForAsset(assetPackage));
        }
        public void ConstructTopDownMazeGame(ISystemProvider systemProvider)
        {
            // Builds the template looked up as Top Down Game and saved as
            // GameSceneTemplate_TopDownMaze and GameTemplate_TopDownMaze. Like tower defense it
            // has no gravity entity; otherwise it repeats the platformer's camera, UI entity and
            // packaging.
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            var filePaths = systemProvider.GetSystem<IFilePathSystem>();

            //first, create a new scene
            ObjectHandle<Scene> newScene = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("TiledScene_0");

            #region map loading
            //create a tilemap
            EntityBase TMapEntity = new EntityBase("The Map", systemProvider);
            TMapEntity.AddComponent(new CTransform(systemProvider));
            TMapEntity.AddComponent(new CTileMap(systemProvider));

            // create a layer
            EntityBase BackMapLayerEntity = new EntityBase("Back Layer", systemProvider);
            BackMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer backgroundMapLayer = new CTileMapLayer("Back Layer", 40, 40, new Vector2(1, 1), systemProvider);
            BackMapLayerEntity.AddComponent(backgroundMapLayer);

            EntityBase MiddleMapLayerEntity = new EntityBase("Middle Layer", systemProvider);
            MiddleMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer middleMapLayer = new CTileMapLayer("Middle Layer", 40, 40, new Vector2(1, 1), systemProvider);
            MiddleMapLayerEntity.AddComponent(middleMapLayer);

            //attach a composite collider to it
            CTileMapCompositeCollider collidermap = new CTileMapCompositeCollider(middleMapLayer, systemProvider);
            collidermap.CollidableLayers.Add("Ground");
            collidermap.IsStatic = true;
            MiddleMapLayerEntity.AddComponent(collidermap);

            CRigidBody rgb = new CRigidBody(systemProvider);
            MiddleMapLayerEntity.AddComponent(rgb);


            EntityBase FrontMapLayerEntity = new EntityBase("Front Layer", systemProvider);
            FrontMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer frontMapLayer = new CTileMapLayer("Front Layer", 40, 40, new Vector2(1, 1), systemProvider);
            FrontMapLayerEntity.AddComponent(frontMapLayer);

            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.BACK_LAYER, backgroundMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.MIDDLE_LAYER, middleMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.FRONT_LAYER, frontMapLayer);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(TMapEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(BackMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(MiddleMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(FrontMapLayerEntity));
            #endregion

            #region camera
            EntityBase CEntity = new EntityBase("PlayerFollowingCamera", systemProvider);
            CEntity.AddComponent(new CTransform(new Vector3(0, 0, 11), systemProvider));
            Camera2D cc = new Camera2D(20, 9, systemProvider);

            CEntity.AddComponent(cc);
            CEntity.AddComponent(new C2DFollowingCamera(systemProvider));

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(CEntity));
            #endregion

            #region temporary UI stuff
            int wid = 32;
            int hei = 18;
            float depth = 0.5f;

            EntityBase UIEntity = new EntityBase(systemProvider);
            UIEntity.AddComponent(new CTransform(new Vector3(-(wid / 2f), (hei / 2f), 9) * depth, Quaternion.Identity, Vector3.One * depth, systemProvider));
            CUIManager umanager = new CUIManager(wid, hei, null, systemProvider);
            UIEntity.AddComponent(umanager);

            var screenManager = umanager.ScreenManager;

            var stateoverlaymanager = new CGameOverlayStateManager(screenManager.Ref, null, systemProvider);
            UIEntity.AddComponent(stateoverlaymanager);

            GenericGameLifeCycle cLifeCycle = new GenericGameLifeCycle(umanager, systemProvider);
            UIEntity.AddComponent(cLifeCycle);

            C2DFollowingCamera demoCamera = new C2DFollowingCamera(systemProvider);
            demoCamera.KeepXYDif = true;
            UIEntity.AddComponent(demoCamera);

            demoCamera.SetToFollow(CEntity.Transform.Ref);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(UIEntity));
            #endregion

            HorribleTemplateData data = HorribleTemplateStaticClassOfDespair.GetGameTemplateForName("Top Down Game");


            ObjectHandle<SpriteImage> iconhandle = null;
            iconhandle = assetCache.LoadAssetBySpecialName<SpriteImage>(data.IconFriendlyName);
            AssetPackageItem assetPackage = new AssetPackageItem(assetCache.RequestHandleForAsset(newScene.Ref), systemProvider);
            assetPackage.Identifiers["AssetPackName"] = data.PackFriendlyName;
            assetPackage.Identifiers["AssetTypeColor"] = data.TypeColor;
            assetPackage.Identifiers["AssetPackDesc"] = data.TemplateDescription;
            assetPackage.AssetPackageType = AssetPackageItem.PackageType.Template;
            foreach (var i in data.TypeGroupings)
            {
                assetPackage.AssetPackageTypeGroupings.Add(i);
            }
            assetCache.SaveAssetToDisk(assetCache.RequestHandleForAsset(newScene.Ref), filePaths.CreateAssetFileLocation<Scene>($"GameSceneTemplate_TopDownMaze"));
            systemProvider.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(assetCache.RequestHandleForAsset(assetPackage), filePaths.CreateAssetFileLocation<AssetPackageItem>($"GameTemplate_TopDownMaze"));
            assetCache.RegisterSpecialNameForAsset(data.PackFriendlyName, assetCache.RequestHandleForAsset(assetPackage));
        }

        public void ConstructTopDownRPG(ISystemProvider systemProvider)
        {
            // Builds the template looked up as Top Down Game 2 and saved under the RPG file names.
            // It uses the same gravity-free skeleton as the maze template, and the two differ only
            // in lookup name and file names.
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            var filePaths = systemProvider.GetSystem<IFilePathSystem>();

            //first, create a new scene
            ObjectHandle<Scene> newScene = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("TiledScene_0");

            #region map loading
            //create a tilemap
            EntityBase TMapEntity = new EntityBase("The Map", systemProvider);
            TMapEntity.AddComponent(new CTransform(systemProvider));
            TMapEntity.AddComponent(new CTileMap(systemProvider));

            // create a layer
            EntityBase BackMapLayerEntity = new EntityBase("Back Layer", systemProvider);
            BackMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer backgroundMapLayer = new CTileMapLayer("Back Layer", 40, 40, new Vector2(1, 1), systemProvider);
            BackMapLayerEntity.AddComponent(backgroundMapLayer);

            EntityBase MiddleMapLayerEntity = new EntityBase("Middle Layer", systemProvider);
            MiddleMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer middleMapLayer = new CTileMapLayer("Middle Layer", 40, 40, new Vector2(1, 1), systemProvider);
            MiddleMapLayerEntity.AddComponent(middleMapLayer);

            //attach a composite collider to it
            CTileMapCompositeCollider collidermap = new CTileMapCompositeCollider(middleMapLayer, systemProvider);
            collidermap.CollidableLayers.Add("Ground");
            collidermap.IsStatic = true;
            MiddleMapLayerEntity.AddComponent(collidermap);

            CRigidBody rgb = new CRigidBody(systemProvider);
            MiddleMapLayerEntity.AddComponent(rgb);


            EntityBase FrontMapLayerEntity = new EntityBase("Front Layer", systemProvider);
            FrontMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer frontMapLayer = new CTileMapLayer("Front Layer", 40, 40, new Vector2(1, 1), systemProvider);
            FrontMapLayerEntity.AddComponent(frontMapLayer);

            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.BACK_LAYER, backgroundMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.MIDDLE_LAYER, middleMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.FRONT_LAYER, frontMapLayer);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(TMapEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(BackMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(MiddleMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(FrontMapLayerEntity));
            #endregion

            #region camera
            EntityBase CEntity = new EntityBase("PlayerFollowingCamera", systemProvider);
            CEntity.AddComponent(new CTransform(new Vector3(0, 0, 11), systemProvider));
            Camera2D cc = new Camera2D(20, 9, systemProvider);

            CEntity.AddComponent(cc);
            CEntity.AddComponent(new C2DFollowingCamera(systemProvider));

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(CEntity));
            #endregion

            #region temporary UI stuff
            int wid = 32;
            int hei = 18;
            float depth = 0.5f;

            EntityBase UIEntity = new EntityBase(systemProvider);
            UIEntity.AddComponent(new CTransform(new Vector3(-(wid / 2f), (hei / 2f), 9) * depth, Quaternion.Identity, Vector3.One * depth, systemProvider));
            CUIManager umanager = new CUIManager(wid, hei, null, systemProvider);
            UIEntity.AddComponent(umanager);

            var screenManager = umanager.ScreenManager;

            var stateoverlaymanager = new CGameOverlayStateManager(screenManager.Ref, null, systemProvider);
            UIEntity.AddComponent(stateoverlaymanager);

            GenericGameLifeCycle cLifeCycle = new GenericGameLifeCycle(umanager, systemProvider);
            UIEntity.AddComponent(cLifeCycle);

            C2DFollowingCamera demoCamera = new C2DFollowingCamera(systemProvider);
            demoCamera.KeepXYDif = true;
            UIEntity.AddComponent(demoCamera);

            demoCamera.SetToFollow(CEntity.Transform.Ref);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(UIEntity));
            #endregion

            HorribleTemplateData data = HorribleTemplateStaticClassOfDespair.GetGameTemplateForName("Top Down Game 2");


            ObjectHandle<SpriteImage> iconhandle = null;
            iconhandle = assetCache.LoadAssetBySpecialName<SpriteImage>(data.IconFriendlyName);
            AssetPackageItem assetPackage = new AssetPackageItem(assetCache.RequestHandleForAsset(newScene.Ref), systemProvider);
            assetPackage.Identifiers["AssetPackName"] = data.PackFriendlyName;
            assetPackage.Identifiers["AssetTypeColor"] = data.TypeColor;
            assetPackage.Identifiers["AssetPackDesc"] = data.TemplateDescription;
            assetPackage.AssetPackageType = AssetPackageItem.PackageType.Template;
            foreach (var i in data.TypeGroupings)
            {
                assetPackage.AssetPackageTypeGroupings.Add(i);
            }
            assetCache.SaveAssetToDisk(assetCache.RequestHandleForAsset(newScene.Ref), filePaths.CreateAssetFileLocation<Scene>($"GameSceneTemplate_RPG"));
            systemProvider.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(assetCache.RequestHandleForAsset(assetPackage), filePaths.CreateAssetFileLocation<AssetPackageItem>($"GameTemplate_RPG"));
            assetCache.RegisterSpecialNameForAsset(data.PackFriendlyName, assetCache.RequestHandleForAsset(assetPackage));
        }


        public void ConstructStateGame(ISystemProvider systemProvider)
        {
            // Builds the template looked up as ALPHA TESTING GAME and saved under the State file
            // names. Its scene matches the platformer's, gravity included, and only the lookup
            // name and file names differ.
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            var filePaths = systemProvider.GetSystem<IFilePathSystem>();

            //first, create a new scene
            ObjectHandle<Scene> newScene = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("TiledScene_0");

            #region map loading
            //create a tilemap
            EntityBase TMapEntity = new EntityBase("The Map", systemProvider);
            TMapEntity.AddComponent(new CTransform(systemProvider));
            TMapEntity.AddComponent(new CTileMap(systemProvider));

            // create a layer
            EntityBase BackMapLayerEntity = new EntityBase("Back Layer", systemProvider);
            BackMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer backgroundMapLayer = new CTileMapLayer("Back Layer", 40, 40, new Vector2(1, 1), systemProvider);
            BackMapLayerEntity.AddComponent(backgroundMapLayer);

            EntityBase MiddleMapLayerEntity = new EntityBase("Middle Layer", systemProvider);
            MiddleMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer middleMapLayer = new CTileMapLayer("Middle Layer", 40, 40, new Vector2(1, 1), systemProvider);
            MiddleMapLayerEntity.AddComponent(middleMapLayer);

            //attach a composite collider to it
            CTileMapCompositeCollider collidermap = new CTileMapCompositeCollider(middleMapLayer, systemProvider);
            collidermap.CollidableLayers.Add("Ground");
            collidermap.IsStatic = true;
            MiddleMapLayerEntity.AddComponent(collidermap);

            CRigidBody rgb = new CRigidBody(systemProvider);
            MiddleMapLayerEntity.AddComponent(rgb);


            EntityBase FrontMapLayerEntity = new EntityBase("Front Layer", systemProvider);
            FrontMapLayerEntity.AddComponent(new CTransform(systemProvider));
            CTileMapLayer frontMapLayer = new CTileMapLayer("Front Layer", 40, 40, new Vector2(1, 1), systemProvider);
            FrontMapLayerEntity.AddComponent(frontMapLayer);

            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.BACK_LAYER, backgroundMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.MIDDLE_LAYER, middleMapLayer);
            TMapEntity.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.FRONT_LAYER, frontMapLayer);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(TMapEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(BackMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(MiddleMapLayerEntity));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(FrontMapLayerEntity));
            #endregion
            //make the gravity
            EntityBase GEntity = new EntityBase("Gravity", systemProvider);
            // The same downward acceleration of 9.8 as the runner and platformer, the only physics
            // difference between this template and the maze and RPG ones.
            GEntity.AddComponent(new CForceAccumulatorAcceleration(new Vector3(0, -9.8f, 0), false, ForceCategories.Acceleration, systemProvider));
            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(GEntity));


            #region camera
            EntityBase CEntity = new EntityBase("PlayerFollowingCamera", systemProvider);
            CEntity.AddComponent(new CTransform(new Vector3(0, 0, 11), systemProvider));
            Camera2D cc = new Camera2D(20, 9, systemProvider);

            CEntity.AddComponent(cc);
            CEntity.AddComponent(new C2DFollowingCamera(systemProvider));

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(CEntity));
            #endregion

            #region temporary UI stuff
            int wid = 32;
            int hei = 18;
            float depth = 0.5f;

            EntityBase UIEntity = new EntityBase(systemProvider);
            UIEntity.AddComponent(new CTransform(new Vector3(-(wid / 2f), (hei / 2f), 9) * depth, Quaternion.Identity, Vector3.One * depth, systemProvider));
            CUIManager umanager = new CUIManager(wid, hei, null, systemProvider);
            UIEntity.AddComponent(umanager);

            var screenManager = umanager.ScreenManager;

            var stateoverlaymanager = new CGameOverlayStateManager(screenManager.Ref, null, systemProvider);
            UIEntity.AddComponent(stateoverlaymanager);

            GenericGameLifeCycle cLifeCycle = new GenericGameLifeCycle(umanager, systemProvider);
            UIEntity.AddComponent(cLifeCycle);

            C2DFollowingCamera demoCamera = new C2DFollowingCamera(systemProvider);
            demoCamera.KeepXYDif = true;
            UIEntity.AddComponent(demoCamera);

            demoCamera.SetToFollow(CEntity.Transform.Ref);

            newScene.Ref.AddEntity(assetCache.RequestHandleForAsset(UIEntity));
            #endregion

            HorribleTemplateData data = HorribleTemplateStaticClassOfDespair.GetGameTemplateForName("ALPHA TESTING GAME");


            ObjectHandle<SpriteImage> iconhandle = null;
            iconhandle = assetCache.LoadAssetBySpecialName<SpriteImage>(data.IconFriendlyName);
            AssetPackageItem assetPackage = new AssetPackageItem(assetCache.RequestHandleForAsset(newScene.Ref), systemProvider);
            assetPackage.Identifiers["AssetPackName"] = data.PackFriendlyName;
            assetPackage.Identifiers["AssetTypeColor"] = data.TypeColor;
            assetPackage.Identifiers["AssetPackDesc"] = data.TemplateDescription;
            assetPackage.AssetPackageType = AssetPackageItem.PackageType.Template;
            foreach (var i in data.TypeGroupings)
            {
                assetPackage.AssetPackageTypeGroupings.Add(i);
            }
            assetCache.SaveAssetToDisk(assetCache.RequestHandleForAsset(newScene.Ref), filePaths.CreateAssetFileLocation<Scene>($"GameSceneTemplate_State"));
            systemProvider.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(assetCache.RequestHandleForAsset(assetPackage), filePaths.CreateAssetFileLocation<AssetPackageItem>($"GameTemplate_State"));
            // Registered under PackFriendlyName like every template. In BuildObjects this runs
            // after the other scene templates except ConstructUIScene, which comes next.
            assetCache.RegisterSpecialNameForAsset(data.PackFriendlyName, assetCache.RequestHandleForAsset(assetPackage));
        }
    }
}
