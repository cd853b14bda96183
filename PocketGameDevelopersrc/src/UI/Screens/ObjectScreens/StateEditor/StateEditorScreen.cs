/*
 * Holds the name tables for state and transition types and builds the main screen of the state
 * editor. The two static classes map each type name to an icon asset name and to a description
 * shown to the user; IndividualTransitionVM reads AvailableStateTypes.TypesToIcons to choose a
 * target state's icon. StateEditorScreen lays out a grid background, a scrollable graph panel
 * bound to the model's GraphVM, a top-right bar with the sprite and Add Action buttons, and a back
 * button. The sprite buttons bind to the model's entityTemplateModel, while the other buttons name
 * their handlers through event binding strings.
 */
using PocketGameDeveloper.src.UI.Screens.Components.Styles;
using PocketGameDeveloper.src.UI.Screens.Components.UILineDrawing;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Binding;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor
{
    /// <summary>
    /// Type names are the dictionary keys, so the constants and the keys must stay identical; the
    /// Idle key is written as a literal rather than through the constant.
    /// </summary>
    public class AvailableStateTypes
    {
        /// <summary>
        /// Keys are Idle, Move, Move (no gravity), Jump and Create Object; indexing with any other
        /// type, slam included, throws KeyNotFoundException.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> TypesToIcons = new System.Collections.Generic.Dictionary<string, string>() { { "Idle", "priceofwar" }, { moveOnGround, "mirror_right" }, { moveDirection, "sprTool_move" }, { jump, "jump" }, { spawn, "spawner" } };

        /// <summary>
        /// Uses the same keys as TypesToIcons, so every type that has an icon also has a
        /// description.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> TypesToDescriptions = new System.Collections.Generic.Dictionary<string, string>() { { "Idle", "The object sits still and plays an animation." }, { moveOnGround, "This is the main movement for a character. It takes gravity into consideration." }, { moveDirection, "The object moves in a direction you tell it to. Ignores gravity." }, { jump, "Plays an animation and jumps." }, { spawn, "Play an animation and then create an object." } };

        public const string Idle = "Idle";
        public const string moveDirection = "Move (no gravity)";
        public const string moveOnGround = "Move";
        public const string spawn = "Create Object";
        public const string slam = "Slam";
        public const string jump = "Jump";

        /// <summary>
        /// Fallback for a state with no stored type; it equals Idle, which is a key in both tables.
        /// </summary>
        public const string DefaultOrUnknownState = "Idle";
    }

    /// <summary>
    /// Same layout as AvailableStateTypes, but for transition kinds; each of the five constants is
    /// a key in both dictionaries.
    /// </summary>
    public class AvailableTransitionTypes
    {
        public static System.Collections.Generic.Dictionary<string, string> TypesToIcons = new System.Collections.Generic.Dictionary<string, string>() { { "Duration", "clock" }, { "Speed", "speedometer" }, { "Distance", "sprTool_draw_line" }, { "Health", "healthPack" }, {"Collision", "knock" } };

        public static System.Collections.Generic.Dictionary<string, string> TypesToDescriptions = new System.Collections.Generic.Dictionary<string, string>() { { "Duration", "The amount of seconds that an object has been doing an action." }, { "Speed", "As soon as you go fast enough or slow enough" }, { "Distance", "The number of blocks you have traveled in this action." }, { "Health", "When health is below a certain number." }, { "Collision", "When the object hits something else." } };

        public const string Duration = "Duration";
        public const string Speed = "Speed";
        public const string Distance = "Distance";
        public const string Health = "Health";
        public const string Collision = "Collision";
    }

    /// <summary>
    /// Main state editor screen; the model passed in supplies the graph view model, the entity
    /// template model and the loaded engine.
    /// </summary>
    public class StateEditorScreen : UIControl
    {
        StateEditorModel model;
        public StateEditorScreen(StateEditorModel model, CaldaTra.Engine.Systems.ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;

            var bg = new UIControl(systemProvider);
            bg.UIStyleVariant = 1;

            this.AddChild(bg);

            // The grid is added to bg first, so it sits behind all other content.
            var customGrid = new DrawGridForControl(18, 32, new Color(51, 57, 65), systemProvider);
            bg.AddChild(customGrid);

            var scrollPanel = new ScrollPanel(systemProvider);
            scrollPanel.Padding = new Vector4(0.05f, 0.125f, 0f, 0f);
            scrollPanel.VerticalScrollEnabled = true;
            // Scrolling in both directions lets the graph extend beyond the visible area.
            scrollPanel.HorizontalScrollEnabled = true;
            bg.AddChild(scrollPanel);

            //graphpanel here
            var graphPanel = new GraphPanelWidget<State, ConditionToTransitionState>(systemProvider);
            // The graph panel is given GraphVM directly, rather than the screen's own context.
            graphPanel.DataContext = model.GraphVM;
            scrollPanel.AddChild(graphPanel);

            // Top-right bar running from x 0.75 to the right edge; it lays out the sprite panel
            // and the add button side by side, each taking half its width.
            var topRightPanel = new StackPanel(systemProvider);
            topRightPanel.X = 0.75f;
            topRightPanel.Y = 0.01f;
            topRightPanel.Height = 0.15f;
            topRightPanel.Width = 0.25f;
            topRightPanel.StackSpacing = 0.02f;
            topRightPanel.Direction = StackPanelDirection.Horizontal;
            bg.AddChild(topRightPanel);

            //Edit Sprite Button
            var editSpritePanel = new UIControl(systemProvider);

            editSpritePanel.Width = 0.5f;
            editSpritePanel.UIStyleVariant = 1; //inverted ui color
            editSpritePanel.BackgroundSkinColor = new Color(230, 230, 230);
            topRightPanel.AddChild(editSpritePanel);

            var textBlock = new TextBlock(systemProvider);
            textBlock.Text = "Edit Sprite";
            textBlock.TextHorizontalJustification = HorizontalAlignment.Center; 
            textBlock.TextVerticalJustfication = VerticalAlignment.Bottom;

            editSpritePanel.AddChild(textBlock);

            var editButton = new Button(systemProvider); 
            // This button and editButtonForNoImages share one panel and the same HasAnimations
            // binding, negated for the second, so only one of them shows at a time: edit when
            // animations exist, add when they don't.
            editButton.AddBinding(new DataBinding("UIIsVisible", "HasAnimations", systemProvider));
            editButton.AddEventBinding(new SimpleEventBinding("GoToSpriteEditor", "ButtonClicked", systemProvider));

            editSpritePanel.AddChild(editButton);
            // Set to entityTemplateModel, so HasAnimations and GoToSpriteEditor resolve on that
            // model.
            editButton.DataContext = model.entityTemplateModel;

            var setSpriteImagePanel = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            var binding2 = new CaldaTra.Engine.Binding.DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "DefaultSpriteAnimation", systemProvider);
            // The bound DefaultSpriteAnimation handle passes through a converter built with the
            // model's LoadedGameEngine before it reaches the panel.
            binding2.DataConverter = new HandleToNewHandleConverter(model.LoadedGameEngine);
            setSpriteImagePanel.AddBinding(binding2);
            setSpriteImagePanel.Width = 0.5f;
            setSpriteImagePanel.X = 0.25f;
            // The negative Y moves the image upward relative to its button, away from the
            // bottom-justified label.
            setSpriteImagePanel.Y = -0.15f;
            editButton.AddChild(setSpriteImagePanel);

            //Add Sprite Panel
            var editButtonForNoImages = new Button(systemProvider);
            editButtonForNoImages.AddBinding(new DataBinding("UIIsVisible", "HasAnimations", systemProvider));
            // Index 0 is the HasAnimations binding just added, the only binding on this button;
            // the negation makes the button visible when HasAnimations is false.
            editButtonForNoImages.DataBindings[0].DataConverter = new BoolNegateConverter();
            editButtonForNoImages.AddEventBinding(new SimpleEventBinding("AddNewSprite_ButtonClicked", "ButtonClicked", systemProvider));

            editSpritePanel.AddChild(editButtonForNoImages);

            CaldaTra.Engine.Referencing.ObjectHandle<SpriteImage> pencilIcon = null;
            pencilIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_pencil");
            var PencilImagePanel = new SpriteImagePanel(pencilIcon, systemProvider);
            PencilImagePanel.Width = 0.5f;
            PencilImagePanel.X = 0.25f;
            PencilImagePanel.Y = -0.15f;

            editButtonForNoImages.AddChild(PencilImagePanel);

            editButtonForNoImages.DataContext = model.entityTemplateModel;

            //Add State Panel
            var addPanel = new Button(systemProvider);
            addPanel.Width = 0.5f;
            // Clicked and pressed events each go to their own named handler.
            addPanel.AddEventBinding(new SimpleEventBinding("AddButtonClicked", "ButtonClicked", systemProvider));
            addPanel.AddEventBinding(new SimpleEventBinding("AddButtonPressed", "ButtonPressed", systemProvider));
            topRightPanel.AddChild(addPanel);

            var textBlockAdd = new TextBlock(systemProvider);
            textBlockAdd.Text = "Add Action";
            textBlockAdd.TextHorizontalJustification = HorizontalAlignment.Center;
            textBlockAdd.TextVerticalJustfication = VerticalAlignment.Bottom;
            addPanel.AddChild(textBlockAdd);

            var setAddSpriteImagePanel = new SpriteImagePanel(systemProvider); //no sprite
            setAddSpriteImagePanel.Width = 0.5f;
            setAddSpriteImagePanel.X = 0.25f;
            setAddSpriteImagePanel.Y = -0.15f;
            // This icon comes from AddImage through binding, unlike the pencil and back icons,
            // which are loaded from the asset cache.
            setAddSpriteImagePanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "AddImage", systemProvider));
            addPanel.AddChild(setAddSpriteImagePanel);

            var backIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow");
            //add an image
            var backButtonImagePanel = new SpriteImagePanel(backIcon, systemProvider);

            var backButton = new Button(systemProvider);
            backButton.UIStyleVariant = 3;
            backButton.AddEventBinding(new SimpleEventBinding("BackButton_ButtonPressed", "ButtonPressed", systemProvider));
            backButton.AddEventBinding(new SimpleEventBinding("BackButton_ButtonClicked", "ButtonClicked", systemProvider));

            backButton.Width = 0.1f;
            backButton.Height = 0.1f;

            backButton.HorizontalAlignment = HorizontalAlignment.Left;
            backButton.X = 0.01f;
            backButton.Y = 0.01f;
            bg.AddChild(backButton);

            backButton.AddChild(backButtonImagePanel);
        }

    }
}
