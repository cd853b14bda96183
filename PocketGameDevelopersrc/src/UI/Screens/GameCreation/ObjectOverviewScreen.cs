/*
 * Builds the whole object-overview page for one game object in a single constructor pass, using an
 * ObjectOverviewModel and the loaded game. A grey full-page container holds a header bar and a
 * vertical scroll panel, while the title, the entity-type subtitle and the back button are added
 * straight to this control. Inside the scroll panel a stack holds three columns. The left column
 * holds the sprite slot and an optional physics section, the middle one holds the animation and
 * sound lists, and the right one holds the custom properties. Buttons report presses and clicks
 * through named event bindings that resolve against the data context set on each one: the page
 * model, the template model or the collision model. Every property list is a
 * TemplatePropertyListScreen that gets loadedGame and receives its list through DataContext.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    /// <summary>
    /// Overview page for one game object: sprite preview, animation and sound lists, custom
    /// properties and, when the template has a collider or decoration behaviour, the hitbox editor.
    /// Everything is built once in the constructor, so sections shown depend on the template's
    /// state at construction time.
    /// </summary>
    public class ObjectOverviewScreen : UIControl
    {
        /// <summary>
        /// Page model that supplies the template model, prefab name and loaded game engine. It is
        /// the context of the back and tooltip buttons, and it receives CollisionModel when a
        /// hitbox editor is built.
        /// </summary>
        ObjectOverviewModel model;

        bool temp_was_empty;

        /// <summary>
        /// Holds the plus image panel placed inside the add-sprite button. Only the full
        /// constructor assigns it.
        /// </summary>
        SpriteImagePanel plusImage;
        TransitionIntent sourceIntent;

        /// <summary>
        /// Passed to every TemplatePropertyListScreen this page builds.
        /// </summary>
        LoadedGameManagerModel loadedGame;

        /// <summary>
        /// Resolves the sprites used for the back, plus, question and undo icons by their special
        /// names.
        /// </summary>
        IAssetCacheSystem assetCache;

        /// <summary>
        /// Builds an empty control with no model or asset cache; none of the page content exists
        /// and the fields stay null.
        /// </summary>
        public ObjectOverviewScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            
        }

        /// <summary>
        /// Expects model.entityTemplateModel and its property lists to be non-null, since their
        /// counts are read while building.
        /// </summary>
        public ObjectOverviewScreen(ObjectOverviewModel model, LoadedGameManagerModel loadedGame, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            this.loadedGame = loadedGame;

            // Fetched before any layout is built because every icon load below goes through it.
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // Sizes and positions below look like fractions of the parent control, so 0.15 header
            // plus 0.85 scroll panel fill the page height.
            UIControl wholePageContainer = new UIControl(systemProvider);
            // Variant 1 together with a light grey skin colour draws the visible page background,
            // whereas the variant 0 spacers further down draw none.
            wholePageContainer.UIStyleVariant = 1;
            wholePageContainer.BackgroundSkinColor = new Color(180, 180, 180);
            AddChild(wholePageContainer);

            ScrollPanel scrollPanel = new ScrollPanel(systemProvider);
            scrollPanel.VerticalScrollEnabled = true;
            scrollPanel.Height = 0.85f;
            scrollPanel.Width = 1f;
            // The scroll panel starts at Y 0.15, exactly where the 0.15-high header ends. The 0.01
            // X offset insets the columns slightly from the left edge.
            scrollPanel.X = 0.01f;
            scrollPanel.Y = 0.15f;
            wholePageContainer.AddChild(scrollPanel);


            UIControl headerPanel = new UIControl(systemProvider);
            headerPanel.Height = 0.15f;
            // The small negative offset pulls the header up so no gap shows above it.
            headerPanel.Y = -0.01f;
            headerPanel.UIStyleVariant = 1;
            wholePageContainer.AddChild(headerPanel);

            TextBlock headerLabel = new TextBlock(systemProvider);
            headerLabel.X = 0.35f;
            headerLabel.Y = 0.01f;
            headerLabel.UIStyleVariant = 0;
            headerLabel.Width = 0.6f;
            headerLabel.Height = 0.15f;
            // The prefab name is concatenated once here, so a later change to PrefabName does not
            // reach this text. The subtitle below is bound instead.
            headerLabel.Text = "Object Overview - " + model.PrefabName;
            headerLabel.TextColor = Color.White;

            // Header and subtitle are added to this control rather than the container so they are
            // drawn over the header panel.
            AddChild(headerLabel);

            TextBlock subtitle = new TextBlock(systemProvider);
            subtitle.X = 0.8f;
            subtitle.Y = 0.01f;
            subtitle.UIStyleVariant = 0;
            subtitle.Width = 0.2f;
            subtitle.Height = 0.1f;
            // No DataContext is set here, so the EntityType binding resolves against whatever
            // context this control inherits.
            subtitle.AddBinding(new DataBinding("UITextBlockText", "EntityType", systemProvider));
            subtitle.TextColor = Color.White;

            AddChild(subtitle);

            // The three column stacks are each 0.32 wide, leaving room for the 0.025 spacing
            // between them inside this stack.
            StackPanel wholePageDataStack = new StackPanel(systemProvider);
            wholePageDataStack.UIStyleVariant = 0; //variant 0 is an invisible background
            // Matching the layout container lets this stack grow with its columns, so the scroll
            // panel has content to scroll.
            wholePageDataStack.HeightType = DimensionType.MatchLayoutContainer;
            wholePageDataStack.StackSpacing = 0.025f;

            scrollPanel.AddChild(wholePageDataStack);


            // Left column, holding the sprite slot first, then the physics section if one is
            // built, then the trailing spacer, each 0.025 apart.
            StackPanel topItemsStack = new StackPanel(systemProvider);
            topItemsStack.Direction = StackPanelDirection.Vertical;
            topItemsStack.HeightType = DimensionType.MatchLayoutContainer;
            topItemsStack.Width = 0.32f;
            topItemsStack.StackSpacing = 0.025f;
            wholePageDataStack.AddChild(topItemsStack);


            // Middle column for the animation and sound sections, with a tighter 0.01 spacing
            // between them.
            StackPanel engineItemsStack = new StackPanel(systemProvider);
            engineItemsStack.Direction = StackPanelDirection.Vertical;
            engineItemsStack.HeightType = DimensionType.MatchLayoutContainer;
            engineItemsStack.Width = 0.32f;
            engineItemsStack.StackSpacing = 0.01f;
            wholePageDataStack.AddChild(engineItemsStack);

            // Right column for the custom Properties section. No StackSpacing is set because it
            // holds at most one section.
            StackPanel customItemsStack = new StackPanel(systemProvider);
            customItemsStack.Direction = StackPanelDirection.Vertical;
            customItemsStack.Width = 0.32f;
            customItemsStack.HeightType = DimensionType.MatchLayoutContainer;
            wholePageDataStack.AddChild(customItemsStack);


            // Visible 0.7-high frame for the sprite slot. Both sprite buttons, the "Sprite" label
            // and the "Tap to Edit" hint are its children, so they are positioned relative to it.
            UIControl buffer3 = new UIControl(systemProvider);
            buffer3.Height = 0.7f;
            buffer3.UIStyleVariant = 1;
            topItemsStack.AddChild(buffer3);

            // This button and showSpriteItem share the same slot; the negated HasAnimations
            // binding makes exactly one of them visible.
            Button addNewSpriteItem = new Button(systemProvider);
            // A height of 0.6 at Y 0.125 makes the button span 0.125 to 0.725 of the frame. That
            // sits below the 0.1-high label and above the hint at 0.8. An X of 0.05 with a width
            // of 0.8 leaves 0.15 on the right.
            addNewSpriteItem.Width = 0.8f;
            addNewSpriteItem.Height = 0.6f;
            addNewSpriteItem.X = 0.05f;
            addNewSpriteItem.Y = 0.125f;
            addNewSpriteItem.AddBinding(new DataBinding("UIIsVisible", "HasAnimations", systemProvider));
            (addNewSpriteItem.DataBindings[0]).DataConverter = new BoolNegateConverter();
            addNewSpriteItem.UIStyleVariant = 1;
            addNewSpriteItem.BackgroundSkinColor = new Color(230, 230, 230);
            // The press is forwarded under its own name and the click as
            // AddNewSprite_ButtonClicked. Both resolve on the template model set as the context
            // just below.
            addNewSpriteItem.AddEventBinding(new SimpleEventBinding("ButtonPressed", "ButtonPressed", systemProvider));
            addNewSpriteItem.AddEventBinding(new SimpleEventBinding("AddNewSprite_ButtonClicked", "ButtonClicked", systemProvider));
            // The template model provides HasAnimations for the visibility binding and receives
            // both event bindings of this button.
            addNewSpriteItem.DataContext = model.entityTemplateModel;
            buffer3.AddChild(addNewSpriteItem);

            ObjectHandle<SpriteImage> image = null;
            // The returned handle goes straight into the image panel. The plusImage field keeps
            // the panel, not the handle.
            image = assetCache.LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");
            plusImage = new SpriteImagePanel(image, systemProvider);
            

            plusImage.Width = 0.5f;
            
            // A width of 0.5 at X 0.25 centres the plus icon: 0.25 + 0.5 + 0.25 = 1.
            plusImage.X = 0.25f;
            plusImage.Y = 0f;
            
            addNewSpriteItem.AddChild(plusImage);

            Button showSpriteItem = new Button(systemProvider);
            showSpriteItem.Width = 0.8f;
            showSpriteItem.Height = 0.6f;
            showSpriteItem.X = 0.05f;
            showSpriteItem.Y = 0.125f;
            // No converter is set here, so this button shows when HasAnimations is true, which is
            // the opposite of the add button.
            showSpriteItem.AddBinding(new DataBinding("UIIsVisible", "HasAnimations", systemProvider));
            showSpriteItem.UIStyleVariant = 1;
            showSpriteItem.BackgroundSkinColor = new Color(230, 230, 230);
            // Only a click binding is added, unlike the add button, which also forwards
            // ButtonPressed. GoToSpriteEditor is resolved on the template model.
            showSpriteItem.AddEventBinding(new SimpleEventBinding("GoToSpriteEditor", "ButtonClicked", systemProvider));
            showSpriteItem.DataContext = model.entityTemplateModel;
            buffer3.AddChild(showSpriteItem);

            // Created through the static ConstructPanel factory rather than a constructor.
            SpriteAnimationAnimatedImagePanel animatedImage = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);

            
            // Binds the panel's animation to DefaultSpriteAnimation. The panel has no DataContext
            // of its own, while its parent button uses the template model.
            DataBinding animatedImageBinding = new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "DefaultSpriteAnimation", systemProvider);
            // The converter is given the loaded game engine so the animation handle is turned into
            // one usable by this panel.
            animatedImageBinding.DataConverter = new HandleToNewHandleConverter(model.LoadedGameEngine);
            animatedImage.AddBinding(animatedImageBinding);
            animatedImage.Width = 0.8f;
            // A width of 0.8 at X 0.1 centres the preview inside the button: 0.1 + 0.8 + 0.1 = 1.
            animatedImage.X = 0.1f;

            showSpriteItem.AddChild(animatedImage);


            TextBlock spriteTexBlock = new TextBlock(systemProvider);
            spriteTexBlock.Text = "Sprite";
            // At the default position with a height of 0.1, the label ends just above the button's
            // 0.125 top.
            spriteTexBlock.Height = 0.1f;
            buffer3.AddChild(spriteTexBlock);

            TextBlock touchToEdit = new TextBlock(systemProvider);
            // Placed at Y 0.8, clear of the button's 0.725 bottom edge, and 0.2 high so it reaches
            // the frame's bottom.
            touchToEdit.Y = 0.8f;
            touchToEdit.X = 0.3f;
            touchToEdit.Height = 0.2f;
            touchToEdit.Text = "Tap to Edit";

            buffer3.AddChild(touchToEdit);

            // A small 0.05 by 0.1 button in the top-left corner. It is added to this control
            // rather than the container so it sits over the header panel like the title.
            Button backArrowButton = new Button(systemProvider);
            backArrowButton.Height = 0.1f;
            backArrowButton.Width = 0.05f;
            backArrowButton.X = 0.01f;
            backArrowButton.Y = 0.01f;
            backArrowButton.AddEventBinding(new SimpleEventBinding("BackArrowButton_ButtonPressed", "ButtonPressed", systemProvider));
            backArrowButton.AddEventBinding(new SimpleEventBinding("BackArrowButton_ButtonClicked", "ButtonClicked", systemProvider));
            // The page model receives BackArrowButton_ButtonPressed and
            // BackArrowButton_ButtonClicked.
            backArrowButton.DataContext = model;

            ObjectHandle<SpriteImage> backArrow = null;
            backArrow = assetCache.LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow");
            SpriteImagePanel backArrowImage = new SpriteImagePanel(backArrow, systemProvider);

            backArrowButton.AddChild(backArrowImage);

            AddChild(backArrowButton);


            // Each optional section is only built when its list has entries, so an empty list
            // leaves no header or blank panel.
            if (model.entityTemplateModel.AnimationsPropertyList.EditorProperties.Count > 0)
            {
                // Visible panel that stacks the "Animations" header, the list screen and a bottom
                // spacer.
                StackPanel animationsProppanel = new StackPanel(systemProvider);
                animationsProppanel.UIStyleVariant = 1;
                animationsProppanel.HeightType = DimensionType.MatchLayoutContainer;
                animationsProppanel.Direction = StackPanelDirection.Vertical;
                engineItemsStack.AddChild(animationsProppanel);

                TextBlock propHeader = new TextBlock(systemProvider);
                propHeader.Text = "Animations";
                propHeader.Height = 0.1f;
                animationsProppanel.AddChild(propHeader);

                // Each section gets its own list screen instance, built with loadedGame. The list
                // it shows comes from the DataContext assigned after it joins the panel.
                TemplatePropertyListScreen propListScreen = new TemplatePropertyListScreen(loadedGame, systemProvider);
                propListScreen.HeightType = DimensionType.MatchLayoutContainer;
                animationsProppanel.AddChild(propListScreen);

                propListScreen.DataContext = model.entityTemplateModel.AnimationsPropertyList;

                // A 0.05 invisible spacer under the list keeps the panel background extending past
                // the last row.
                UIControl buffer9 = new UIControl(systemProvider);
                buffer9.Height = 0.05f;
                buffer9.UIStyleVariant = 0;
                animationsProppanel.AddChild(buffer9);
            }

            if (model.entityTemplateModel.SoundEditablePropertyList.EditorProperties.Count > 0)
            {
                // Same structure as the animations section (header, list screen, spacer) but fed
                // the SoundEditablePropertyList.
                StackPanel soundsSpacer = new StackPanel(systemProvider);
                soundsSpacer.UIStyleVariant = 1;
                soundsSpacer.HeightType = DimensionType.MatchLayoutContainer;
                soundsSpacer.Direction = StackPanelDirection.Vertical;
                engineItemsStack.AddChild(soundsSpacer);

                TextBlock propHeader = new TextBlock(systemProvider);
                propHeader.Text = "Sounds";
                propHeader.Height = 0.1f;
                soundsSpacer.AddChild(propHeader);

                TemplatePropertyListScreen propListScreen = new TemplatePropertyListScreen(loadedGame, systemProvider);
                propListScreen.HeightType = DimensionType.MatchLayoutContainer;
                soundsSpacer.AddChild(propListScreen);

                propListScreen.DataContext = model.entityTemplateModel.SoundEditablePropertyList;

                UIControl buffer9 = new UIControl(systemProvider);
                buffer9.Height = 0.05f;
                buffer9.UIStyleVariant = 0;
                soundsSpacer.AddChild(buffer9);
            }

            // Spacer at the bottom of the engine column so its last section is not flush with the
            // scroll end.
            UIControl buffer2 = new UIControl(systemProvider);
            buffer2.Height = 0.15f;
            buffer2.UIStyleVariant = 0;
            engineItemsStack.AddChild(buffer2);

            if(model.entityTemplateModel.EditablePropertyList.EditorProperties.Count > 0)
            {
               

                // The custom properties section goes in the right column. Unlike the other lists,
                // its header carries a help button.
                StackPanel propertiesOfObjectContainer = new StackPanel(systemProvider);
                propertiesOfObjectContainer.UIStyleVariant = 1;
                propertiesOfObjectContainer.HeightType = DimensionType.MatchLayoutContainer;
                propertiesOfObjectContainer.Direction = StackPanelDirection.Vertical;
                customItemsStack.AddChild(propertiesOfObjectContainer);

                TextBlock propHeader = new TextBlock(systemProvider);
                propHeader.Text = "Properties";
                propHeader.Height = 0.1f;
                propertiesOfObjectContainer.AddChild(propHeader);

                Button tooltipButton = new Button(systemProvider);
                tooltipButton.Width = 0.1f;
                // An X of 0.4 and a width of 0.1 place the help icon in the middle of the header
                // line.
                tooltipButton.X = 0.4f;
                // Negative Y lifts the tooltip button up alongside the header text it is a child
                // of.
                tooltipButton.Y = -0.15f;
                tooltipButton.AddEventBinding(new SimpleEventBinding("PropertyToolTipButton_ButtonClicked", "ButtonClicked", systemProvider));
                propHeader.AddChild(tooltipButton);

                // PropertyToolTipButton_ButtonClicked is resolved on the page model, not on the
                // template model.
                tooltipButton.DataContext = model;

                // The "question" image is loaded separately for each help button. The hitbox
                // section loads it again for its own button.
                ObjectHandle<SpriteImage> tooltipImage1 = assetCache.LoadAssetBySpecialName<SpriteImage>("question");
                SpriteImagePanel tooltipButtonImageProp = new SpriteImagePanel(tooltipImage1, systemProvider);
                tooltipButton.AddChild(tooltipButtonImageProp);

                TemplatePropertyListScreen propListScreen = new TemplatePropertyListScreen(loadedGame, systemProvider);
                propListScreen.HeightType = DimensionType.MatchLayoutContainer;
                propertiesOfObjectContainer.AddChild(propListScreen);

                propListScreen.DataContext = model.entityTemplateModel.EditablePropertyList;


                UIControl buffer6 = new UIControl(systemProvider);
                buffer6.Height = 0.05f;
                buffer6.UIStyleVariant = 0;
                propertiesOfObjectContainer.AddChild(buffer6);
            }

            // The physics section appears for either component; the inner branches decide whether
            // the hitbox editor is included.
            if (model.entityTemplateModel.TemplateEntity.HasComponent<CRectangleCollider>() || model.entityTemplateModel.TemplateEntity.HasComponent<CaldaTra.TEMP_POCKET_STUFF.CDecorationBehavior>())
            {
                // Added to the left column after the sprite slot and before the trailing spacer,
                // with 0.03 between its parts.
                StackPanel physicsStack = new StackPanel(systemProvider);
                physicsStack.StackSpacing = 0.03f;
                physicsStack.Direction = StackPanelDirection.Vertical;
                physicsStack.HeightType = DimensionType.MatchLayoutContainer;
                physicsStack.UIStyleVariant = 1;
                topItemsStack.AddChild(physicsStack);


                // The collider check decides first, so a template with both components gets the
                // hitbox editor and not the decoration note.
                if (model.entityTemplateModel.TemplateEntity.HasComponent<CRectangleCollider>())
                { 
                    TextBlock hitboxEditorTextBlock = new TextBlock(systemProvider);
                    hitboxEditorTextBlock.Text = "Hitbox Editor";
                    hitboxEditorTextBlock.Height = 0.1f;
                    physicsStack.AddChild(hitboxEditorTextBlock);

                    Button tooltipButton = new Button(systemProvider);
                    tooltipButton.Width = 0.15f;
                    // The help button spans X 0.65 to 0.80 on the "Hitbox Editor" line, leaving
                    // room for the reset button at 0.81 to 0.96.
                    tooltipButton.X = 0.65f;
                    tooltipButton.Y = 0.01f;
                    tooltipButton.AddEventBinding(new SimpleEventBinding("CollisionTooltip_ButtonClicked", "ButtonClicked", systemProvider));
                    hitboxEditorTextBlock.AddChild(tooltipButton);

                    // CollisionTooltip_ButtonClicked is resolved on the page model.
                    tooltipButton.DataContext = model;

                    ObjectHandle<SpriteImage> tooltipImageHitbox = assetCache.LoadAssetBySpecialName<SpriteImage>("question");
                    SpriteImagePanel tooltipButtonImageHitbox = new SpriteImagePanel(tooltipImageHitbox, systemProvider);
                    tooltipButton.AddChild(tooltipButtonImageHitbox);



                    // The collision model is stored on the page model so the editor screen and the
                    // reset button below share the same instance.
                    model.CollisionModel = new CollisionPropertyEditorModel(systemProvider, model.entityTemplateModel.TemplateEntity, model.LoadedGameEngine);

                    // The editor receives the collision model through its constructor rather than
                    // through a DataContext.
                    CollisionPropertyEditorScreen editHitboxScreen = new CollisionPropertyEditorScreen(systemProvider, model.CollisionModel);
                    physicsStack.AddChild(editHitboxScreen);


                    // The physics property list comes after the hitbox editor in the stack.
                    // Variant 0 gives it no background of its own inside the physics panel.
                    TemplatePropertyListScreen propListScreen = new TemplatePropertyListScreen(loadedGame, systemProvider);
                    propListScreen.HeightType = DimensionType.MatchLayoutContainer;
                    propListScreen.UIStyleVariant = 0;
                    physicsStack.AddChild(propListScreen);

                    propListScreen.DataContext = model.entityTemplateModel.PhysicsEditablePropertyList;

                    Button resetPointsButton = new Button(systemProvider);
                    resetPointsButton.Width = 0.15f;
                    resetPointsButton.X = 0.81f;
                    resetPointsButton.Y = 0.01f;
                    // The reset button binds to the collision model, not the page model, so its
                    // click event goes to the hitbox editor's data.
                    resetPointsButton.DataContext = model.CollisionModel;
                    // Clicking raises resetColliderPoint against the collision model set on the
                    // line above.
                    resetPointsButton.AddEventBinding(new SimpleEventBinding("resetColliderPoint", "ButtonClicked", systemProvider));
                    hitboxEditorTextBlock.AddChild(resetPointsButton);

                    // The undo icon marks this as the reset action for the collider points.
                    ObjectHandle<SpriteImage> undoImage = assetCache.LoadAssetBySpecialName<SpriteImage>("sprTool_undo");
                    SpriteImagePanel undoButtonImagePanel = new SpriteImagePanel(undoImage, systemProvider);
                    resetPointsButton.AddChild(undoButtonImagePanel);
                }
                else
                {

                    // Decoration-only templates get the same physics property list but no hitbox
                    // editor, and CollisionModel is not assigned on this path.
                    TemplatePropertyListScreen propListScreen = new TemplatePropertyListScreen(loadedGame, systemProvider);
                    propListScreen.HeightType = DimensionType.MatchLayoutContainer;
                    propListScreen.UIStyleVariant = 0;
                    physicsStack.AddChild(propListScreen);

                    propListScreen.DataContext = model.entityTemplateModel.PhysicsEditablePropertyList;

                    // The else branch is only reached when the decoration behaviour is present, so
                    // this check always passes here.
                    if (model.entityTemplateModel.TemplateEntity.HasComponent<CaldaTra.TEMP_POCKET_STUFF.CDecorationBehavior>())
                    {
                        TextBlock descText = new TextBlock(systemProvider);
                        descText.Text = "This doesn't work very well for decoration objects. It will not listen to layers in the level editor. You can try it out for some stuff. It's also really hard to position it correctly. We will fix it soon.";
                        descText.Height = 0.25f;
                        // Word wrap is enabled so the long note fits within the column width
                        // across its 0.25 height.
                        descText.AllowWordWrap = true;

                        physicsStack.AddChild(descText);
                    }
                }
            }

            // Trailing spacer so the last item in the left column can scroll fully into view.
            UIControl buffer = new UIControl(systemProvider);
            buffer.Height = 0.2f;
            buffer.UIStyleVariant = 0;
            topItemsStack.AddChild(buffer);
        }
    }
}
