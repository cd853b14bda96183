/*
 * Builds a level editor debug panel of four buttons that each flip one debug flag: physics tree
 * widget drawing and physics debug info on the engine reached through the loaded game engine's
 * IEngineSystem, FPS drawing on the view model's render state manager, and frame-by-frame mode on
 * the view model itself. The constructor seeds each button's label from the flag's current value.
 * Each click handler negates its flag and then rebuilds the label from a fresh read, so the text
 * shows the state after the click. Press handlers only restyle the button.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    internal class LevelEditorDebugMenu : UIControl
    {
        /// <summary>
        /// Every flag this menu shows or changes is reached through this view model, so it must
        /// already have a loaded game engine and a render state manager when the constructor runs.
        /// </summary>
        private LevelEditorVM level_model;
        private Button toggleTestButton;

        private TextBlock toggleColliderWidgetsText;
        private TextBlock togglePhysicsTreeWidgetsText;
        private TextBlock togglePhysicsDrawDebugText;
        private TextBlock enableFrameByFrameText;
        private TextBlock drawFPSDebugText;

        /// <summary>
        /// Composite format strings whose single placeholder takes a bool, so a label reads, for
        /// example, "Draw Physics Tree: True" or "Draw FPS Debug False".
        /// </summary>
        private string drawPhysicsTreeFormat = "Draw Physics Tree: {0}";
        private string enableFrameByFrame = "Enable Frame By Frame: {0}";
        private string drawPhysicsDebugFormst = "Draw Physics Debug {0}";
        private string drawFPSDebugFormat = "Draw FPS Debug {0}";

        /// <summary>
        /// The order of the four AddChild calls on the panel sets the vertical order of the
        /// buttons: physics tree, physics debug, FPS, then frame by frame.
        /// </summary>
        public LevelEditorDebugMenu(LevelEditorVM levelModel, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.level_model = levelModel;

            // A vertical stack with manual height holds the buttons, leaving 0.02 of spacing
            // between consecutive entries.
            StackPanel ctrlPanel = new StackPanel(systemProvider);
            ctrlPanel.HeightType = DimensionType.Manual;
            ctrlPanel.Direction = StackPanelDirection.Vertical;
            ctrlPanel.StackSpacing = 0.02f;

            base.AddChild(ctrlPanel);

            //Toggle Physics Tree Widgets Button
            Button togglePhysicsTreeWidgets = new Button(systemProvider);
            togglePhysicsTreeWidgets.Width = 0.40f;
            togglePhysicsTreeWidgets.Height = 0.10f;
            togglePhysicsTreeWidgets.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiary;
            // Pressed and Clicked go to separate handlers: pressed only shows the highlighted
            // style, and clicked applies the active style and performs the toggle.
            togglePhysicsTreeWidgets.ButtonPressed += ToggleDrawPhysicsTreeButton_ButtonPressed;
            togglePhysicsTreeWidgets.ButtonClicked += ToggleDrawPhysicsTreeButton_ButtonClicked;

            // The label is a child of the button and is kept in a field so the click handler can
            // rewrite its text after toggling.
            togglePhysicsTreeWidgetsText = new TextBlock(systemProvider);
            togglePhysicsTreeWidgetsText.Text = string.Format(drawPhysicsTreeFormat,
                level_model.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.DrawPhysicsTreeWidgets);
            togglePhysicsTreeWidgetsText.TextHorizontalJustification = HorizontalAlignment.Centered;
            togglePhysicsTreeWidgetsText.TextVerticalJustfication = VerticalAlignment.Middle;

            togglePhysicsTreeWidgets.AddChild(togglePhysicsTreeWidgetsText);

            ctrlPanel.AddChild(togglePhysicsTreeWidgets);

            //Toggle Physics Draw Debug Button
            Button togglePhysicsDrawDebug = new Button(systemProvider);
            togglePhysicsDrawDebug.Width = 0.40f;
            togglePhysicsDrawDebug.Height = 0.10f;
            togglePhysicsDrawDebug.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiary;
            togglePhysicsDrawDebug.ButtonPressed += ToggleDrawPhysicsDebugButton_ButtonPressed;
            togglePhysicsDrawDebug.ButtonClicked += ToggleDrawPhysicsDebugButton_ButtonClicked;

            togglePhysicsDrawDebugText = new TextBlock(systemProvider);
            togglePhysicsDrawDebugText.Text = string.Format(drawPhysicsDebugFormst,
                level_model.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.DrawPhysicsDebugInfo);
            togglePhysicsDrawDebugText.TextHorizontalJustification = HorizontalAlignment.Centered;
            togglePhysicsDrawDebugText.TextVerticalJustfication = VerticalAlignment.Middle;

            togglePhysicsDrawDebug.AddChild(togglePhysicsDrawDebugText);

            ctrlPanel.AddChild(togglePhysicsDrawDebug);

            //Toggle FPS DIsplay Button
            Button toggleFPSDebug = new Button(systemProvider);
            toggleFPSDebug.Width = 0.40f;
            toggleFPSDebug.Height = 0.10f;
            toggleFPSDebug.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiary;
            toggleFPSDebug.ButtonPressed += ToggleDrawFPSDebugButton_ButtonPressed;
            toggleFPSDebug.ButtonClicked += ToggleDrawFPSDebugButton_ButtonClicked;

            drawFPSDebugText = new TextBlock(systemProvider);
            // Unlike the two physics flags, the FPS flag belongs to the render state manager and
            // not to the engine.
            drawFPSDebugText.Text = string.Format(drawFPSDebugFormat,
                level_model.GameEngineRenderStateManager.RenderDebugFPS);
            drawFPSDebugText.TextHorizontalJustification = HorizontalAlignment.Centered;
            drawFPSDebugText.TextVerticalJustfication = VerticalAlignment.Middle;

            toggleFPSDebug.AddChild(drawFPSDebugText);

            ctrlPanel.AddChild(toggleFPSDebug);

            //Toggle Frame by Frame
            Button toggleFrameByFrame = new Button(systemProvider);
            toggleFrameByFrame.Width = 0.40f;
            toggleFrameByFrame.Height = 0.10f;
            toggleFrameByFrame.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiary;
            toggleFrameByFrame.ButtonPressed += EnableFrameByFrameButton_ButtonPressed;
            toggleFrameByFrame.ButtonClicked += EnableFrameByFrameButton_ButtonClicked;

            enableFrameByFrameText = new TextBlock(systemProvider);
            // Frame-by-frame mode is stored on the view model itself, so this label reflects the
            // view model's property directly.
            enableFrameByFrameText.Text = string.Format(enableFrameByFrame,
                level_model.EnableFrameByFrame);
            enableFrameByFrameText.TextHorizontalJustification = HorizontalAlignment.Centered;
            enableFrameByFrameText.TextVerticalJustfication = VerticalAlignment.Middle;

            toggleFrameByFrame.AddChild(enableFrameByFrameText);

            ctrlPanel.AddChild(toggleFrameByFrame);
        }

        /// <summary>
        /// Sets the active style, flips RenderDebugFPS, then formats the label from the new value.
        /// If the flag was false, it becomes true and the label reads "Draw FPS Debug True".
        /// </summary>
        private void ToggleDrawFPSDebugButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button btn = (Button)sender;
            btn.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiaryActive;

            var state = level_model.GameEngineRenderStateManager;
            state.RenderDebugFPS = !state.RenderDebugFPS;

            // The label is formatted after the flip, so it shows the new state and not the state
            // before the click.
            drawFPSDebugText.Text = string.Format(drawFPSDebugFormat, level_model.GameEngineRenderStateManager.RenderDebugFPS);
        }

        /// <summary>
        /// Press feedback only: applies the highlighted style and leaves every flag untouched.
        /// </summary>
        private void ToggleDrawFPSDebugButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button btn = (Button)sender;
            btn.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiaryHighlighted;
        }

        /// <summary>
        /// Toggles DrawPhysicsDebugInfo on the engine resolved through
        /// GetSystem&lt;IEngineSystem&gt;, then refreshes the label so it matches.
        /// </summary>
        private void ToggleDrawPhysicsDebugButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button btn = (Button)sender;
            btn.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiaryActive;

            // The engine is resolved once for the read and the write, so the negation reads and
            // writes the same object.
            var engine = level_model.LoadedGameEngine.GetSystem<IEngineSystem>().Engine;
            engine.DrawPhysicsDebugInfo = !engine.DrawPhysicsDebugInfo;

            // The engine is looked up again here, and the label shows whatever value that lookup
            // returns after the flip.
            togglePhysicsDrawDebugText.Text = string.Format(drawPhysicsDebugFormst,
                level_model.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.DrawPhysicsDebugInfo);
        }

        /// <summary>
        /// Press feedback only: applies the highlighted style without changing the physics debug
        /// flag.
        /// </summary>
        private void ToggleDrawPhysicsDebugButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button btn = (Button)sender;
            btn.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiaryHighlighted;
        }

        /// <summary>
        /// Flips EnableFrameByFrame on the view model and rewrites the label, for example from
        /// "Enable Frame By Frame: False" to "Enable Frame By Frame: True".
        /// </summary>
        private void EnableFrameByFrameButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button btn = (Button)sender;
            btn.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiaryActive;

            level_model.EnableFrameByFrame = !level_model.EnableFrameByFrame;

            enableFrameByFrameText.Text = string.Format(enableFrameByFrame, level_model.EnableFrameByFrame);
        }

        /// <summary>
        /// Press feedback only: applies the highlighted style without changing frame-by-frame mode.
        /// </summary>
        private void EnableFrameByFrameButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button btn = (Button)sender;
            btn.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiaryHighlighted;
        }

        /// <summary>
        /// Toggles DrawPhysicsTreeWidgets on the engine in the same way as the physics debug
        /// handler: resolve the engine, negate the flag, then reformat the label from a fresh read.
        /// </summary>
        private void ToggleDrawPhysicsTreeButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button btn = (Button)sender;
            btn.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiaryActive;

            var engine = level_model.LoadedGameEngine.GetSystem<IEngineSystem>().Engine;
            engine.DrawPhysicsTreeWidgets = !engine.DrawPhysicsTreeWidgets;

            togglePhysicsTreeWidgetsText.Text = string.Format(drawPhysicsTreeFormat,
                level_model.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.DrawPhysicsTreeWidgets);
        }

        /// <summary>
        /// Press feedback only: applies the highlighted style and leaves the physics tree flag
        /// unchanged.
        /// </summary>
        private void ToggleDrawPhysicsTreeButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button btn = (Button)sender;
            btn.UIStyleVariant = (int)UIControlStyleVariants.ButtonTertiaryHighlighted;
        }

    }
}
