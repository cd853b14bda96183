/*
 * Hosts the game editor as a UI control whose content is a level editor screen, added when a
 * GameEditorModel becomes its data context. The static helper builds the model and the screen
 * together, binds them, and transitions to a new screen for the control.
 */
using PocketGameDeveloper.src.UI.Screens.LevelEditor;

using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.GameEditor
{
    public class GameEditorScreen : UIControl
    {
        public GameEditorScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            DataContextProperty.PropertyChanged += DataContextProperty_PropertyChanged;
        }

        /// <summary>
        /// Each change to a GameEditorModel adds another LevelEditorScreen bound to that model's
        /// LevelEditorModel. Null or any other type adds nothing.
        /// </summary>
        private void DataContextProperty_PropertyChanged(object sender, PropertyChangedEventArgs<object> e)
        {
            GameEditorModel model = e.NewValue as GameEditorModel;

            if (model != null)
            {
                AddChild(new LevelEditorScreen(model.LevelEditorModel, systemProvider));
            }
        }

        public static void ConstructAndTransitionToGameEditorScreen(TransitionIntent transition, ScreenManager screenManager, ISystemProvider systemProvider)
        {
            GameEditorModel gameEditorModel = new GameEditorModel(screenManager, systemProvider);
            GameEditorScreen gameEditorScreen = new GameEditorScreen(systemProvider);
            // The handler was subscribed in the constructor, so this assignment adds the level
            // editor child before the transition happens.
            gameEditorScreen.DataContext = gameEditorModel;

            //transition!
            screenManager.TransitionToNewScreenForControl(gameEditorScreen, null, null, transition);
        }
    }
}
