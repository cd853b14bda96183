/*
 * Handles the level editor's navigation bar buttons. Each click handler casts the sender to a
 * Button and marks it with style variant 3. Most handlers then build a model and screen pair,
 * activate a fresh screen on the button's screen manager, add the control to it, and transition
 * there with an intent. The return code in that intent tells the caller which editor is coming
 * back. The constructor's uiEditor flag picks those return codes, so the same handlers serve both
 * level editing and UI screen editing. In UI editor mode, the back and play handlers save the UI
 * screen before handing control to the level editor model.
 */
using System;
using System.Linq;
using CaldaTra.UI.Widgets;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.UI;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Systems;
using PocketGameDeveloper.src.GameObjects;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen;
using CaldaTra.TEMP_POCKET_STUFF;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.TEMP_POCKET_STUFF.ScriptingPropertyWrappers;
using CaldaTra.Platform;
using CaldaTra.Engine;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using Action = System.Action;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.CameraEditor;
using PocketGameDeveloper.src.UI.Screens.GameCreation;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// Exposes click and press handlers for the navigation buttons, plus a play-button visibility
    /// flag that raises change notifications.
    /// </summary>
    public class EditorNavigationVM : BasePropertyChangeNotifier
    {
        ISystemProvider systemProvider;
        IAssetCacheSystem assetCache;
        LevelEditorVM model;
        UIEditorModel uiEditorModel;

        /// <summary>
        /// When true, the back and play handlers save the UI editor model first, and the return
        /// codes below use the UI-editor variants.
        /// </summary>
        bool uiEditor;
        int ColorIntentReturnCode;
        int PlayModeIntentReturnCode;

        /// <summary>
        /// Every set raises a change notification, even when the value is unchanged.
        /// </summary>
        public bool HidePlayButton{
            get => playVisitbility;
            set{
                playVisitbility = value;
                this.NotifyPropertyChange(nameof(HidePlayButton));
            }
        }
        bool playVisitbility;

        public EditorNavigationVM(LevelEditorVM model, UIEditorModel uiEditorModel, bool uiEditor, ISystemProvider systemProvider)
        {
           this.systemProvider=systemProvider;
           this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
           this.model = model;
           this.uiEditorModel = uiEditorModel;

           this.uiEditor = uiEditor;
           // With uiEditor true, the background editor returns BACKGROUND_COLOR_PICKER_EDITOR_ID
           // and play mode returns UI_PLAY_MODE_RETURN_ID; otherwise the non-editor IDs are used.
           if(uiEditor == true){
            ColorIntentReturnCode = (int)LevelEditorPageConstants.BACKGROUND_COLOR_PICKER_EDITOR_ID;
            PlayModeIntentReturnCode = (int)LevelEditorPageConstants.UI_PLAY_MODE_RETURN_ID;
           }else{
            ColorIntentReturnCode = (int)LevelEditorPageConstants.BACKGROUND_COLOR_PICKER_ID;
            PlayModeIntentReturnCode = (int)LevelEditorPageConstants.PLAY_MODE_RETURN_ID;
           }
        }

        public void MusicButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button s = (Button)sender;
            // Variant 3 is the style set after a click; Pressed sets variant 1 while the button is
            // held.
            s.UIStyleVariant = 3;

            GenericAudioClipPickerModel vm = new GenericAudioClipPickerModel("This is where all your sound effects" + System.Environment.NewLine + " live", s.ScreenManager.Ref, model.LoadedGameEngine, systemProvider);
            GenericAudioClipPickerScreen picker = new GenericAudioClipPickerScreen(vm, systemProvider);
            picker.DataContext = vm;

            // The new screen must be activated and given its child before the transition, so the
            // picker is in place when the screen shows.
            var newScreen = s.ScreenManager.Ref.ActivateNewScreen();
            newScreen.Ref.AddChild(picker);

            // The intent carries the picker's own SaveCodeReturn code rather than one of the codes
            // chosen in the constructor.
            var duoIntent = new TransitionIntent((int)GenericAudioClipPickerScreen.ReturnCodes.SaveCodeReturn, "put a name here later");

            s.ScreenManager.Ref.TransitionToWithIntent(newScreen, intentObject: duoIntent);
        }

        public void BackButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button s = (Button)sender;
            // Assumes the button's first child is a SpriteImagePanel and swaps it to the pressed
            // back-arrow sprite from the asset cache.
            SpriteImagePanel back_arrow = (SpriteImagePanel)s.Children[0];
            ObjectHandle<SpriteImage> img = assetCache.LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow_pressed");

            back_arrow.SpriteImage = img;
        }

        public void BackButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button s = (Button)sender;
            s.UIStyleVariant = 3;

            // The UI screen is prepared and saved only in UI editor mode with a model present, and
            // always before the level editor model processes the back action.
            if(uiEditorModel != null && uiEditor == true){
                uiEditorModel.PrepareToLeave();
                uiEditorModel.saveUIScreen();
            }

            model.UIResponse_BackClicked(sender, e);
        }

        public void PlayButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button s = (Button)sender;
            s.UIStyleVariant = 3;

            // Bumps a usage counter once per play click.
            PocketDevStats.IncrementStat("stat_1234178234dfs6", systemProvider);

            // Saving happens before switching to play mode, so play mode sees the latest UI
            // screen.
            if(uiEditor == true && uiEditorModel != null){
                uiEditorModel.PrepareToLeave();
                uiEditorModel.saveUIScreen();
            }

            //let the play mode know its a UI edit.
            model.HandleGoToPlayMode(PlayModeIntentReturnCode);
        }

        /// <summary>
        /// Opens level settings without an intent, so no return code comes back; the settings model
        /// is still told the screen manager it opens its popups on.
        /// </summary>
        public void GearButon_ButtonClicked1(object sender, ScreenLocationClickedArgs e)
        {
            Button s = (Button)sender;
            s.UIStyleVariant = 3;

            LevelSettingsModel levelSettingsModel = new LevelSettingsModel(model, systemProvider);
            LevelSettingsScreen levelSettingsScreen = new LevelSettingsScreen(levelSettingsModel, model, systemProvider);
            levelSettingsScreen.DataContext = levelSettingsModel;
            var newScreen = s.ScreenManager.Ref.ActivateNewScreen();
            newScreen.Ref.AddChild(levelSettingsScreen);

            // All intent arguments are null, so no return code is delivered when this screen
            // closes.
            s.ScreenManager.Ref.TransitionToWithIntent(newScreen, null, null, null);
        }

        public void BackgroundButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button s = (Button)sender;
            s.UIStyleVariant = 3;

            // A press that the input system already handled counts as a scroll, so nothing opens.
            // The style change above still applies.
            if(e.InputSystem.Handled == true){
                return; //it was a scroll event... do not react...
            }

            // Without a current scene the editors below cannot be built, so a popup explains the
            // problem and nothing else opens.
            if(model.CurrentScene == null){
                GenericPopupWindow window = new GenericPopupWindow("Something is wrong with your current file state. There" + System.Environment.NewLine + "is a backup from the last time you saved or played your" + System.Environment.NewLine + "game. Close the app and reload the game.", systemProvider);
                s.ScreenManager.Ref.TransitionToNewScreenForControl(window);
                return;
            }

            // The chosen palette index is read from a local setting. A missing or empty value
            // means palette 0, and a stored "2" selects ColorPalettes[2].
            string loadIndex = "localPaletteIndex";
            var fs = systemProvider.GetSystem<IFileSystemAccessor>();
            string index = fs.GetLocalSetting(loadIndex);

            int indexI = 0;
            if(string.IsNullOrEmpty(index) == false){
                indexI = int.Parse(index);
            }

            GenericColorPickerModel vm = new GenericColorPickerModel(PocketGameDeveloper.src.GameObjects.ColorListConstants.ColorPalettes[indexI], "Choose a background color");
            // The picker starts from the current scene's background color, and opacity is turned
            // off for it.
            GenericColorPickerScreen colorPicker = new GenericColorPickerScreen(model.CurrentScene.Ref.BackgroundColor, systemProvider);
            colorPicker.disableOpacity();
            colorPicker.DataContext = vm;

            // The camera editor gets the uiEditor flag, so it can tell level editing from UI
            // editing.
            CameraEditorModel panelVm = new CameraEditorModel(uiEditor, model, systemProvider);
            CameraEditorScreen cameraEditor = new CameraEditorScreen(systemProvider, panelVm);
            cameraEditor.DataContext = panelVm;

            // Finds the overlay state manager in the loaded engine. Its background audio property
            // is edited as the level music, cast to the audio-clip property type the music editor
            // expects.
            ObjectHandle<CGameOverlayStateManager> overlayStateManager = this.model.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.FindComponent<CGameOverlayStateManager>();
            Property prop = overlayStateManager.Ref.BackgroundAudioProperty;

            GenericAudioPropertyEditorModel levelMusicModel = new GenericAudioPropertyEditorModel((Property<AudioClipToPlayScriptProperty>)prop,
            model.LoadedGameEngine, "Level Music", "Music for level", systemProvider);

            var comp = new ComposedMusicPropEditorPanel(levelMusicModel, systemProvider);

            // Places and sizes the music panel before it joins the tabbed screen.
            comp.X = 0.51f;
            comp.Width = 0.3f;
            comp.Height = 0.15f;

            comp.DataContext = levelMusicModel;

            // The color picker, camera editor and music panel are combined into one tabbed screen
            // opened by this single button.
            LevelEditorTabbedEditorsScreen layeredScreen = new LevelEditorTabbedEditorsScreen(colorPicker, cameraEditor, comp, systemProvider);

            var newScreen = s.ScreenManager.Ref.ActivateNewScreen();
            newScreen.Ref.AddChild(layeredScreen);

            // The return code picked in the constructor tells the caller whether this came from
            // the level editor or the UI editor.
            var duoIntent = new TransitionIntent(ColorIntentReturnCode, null);

            s.ScreenManager.Ref.TransitionToWithIntent(newScreen, intentObject: duoIntent);
        }

        /// <summary>
        /// Shared press handler: it only restyles the button while it is held.
        /// </summary>
        public void Pressed(object sender, ScreenLocationPressedArgs e){
            Button btn = (Button)sender;
            btn.UIStyleVariant = 1;
        }

        public void SceneSelectButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button s = (Button)sender;
            s.UIStyleVariant = 3;

            // The same missing-scene guard as the background button, because the scene picker
            // needs the current scene's asset ID.
            if(model.CurrentScene == null){
                GenericPopupWindow window = new GenericPopupWindow("Something is wrong with your current file state. There" + System.Environment.NewLine + "is a backup from the last time you saved or played your" + System.Environment.NewLine + "game. Close the app and reload the game.", systemProvider);
                s.ScreenManager.Ref.TransitionToNewScreenForControl(window);
                return;
            }

            ScenePickerModel vm = new ScenePickerModel(model.loadedGame, systemProvider);
            // The picker holds the level editor model so it can act on it when a scene is chosen.
            vm.levelEditorModel = model;
            ScenePickerScreen starterscreen = new ScenePickerScreen(vm, systemProvider);
            starterscreen.DataContext = vm;

            var screen = s.ScreenManager.Ref.ActivateNewScreen();
            screen.Ref.AddChild(starterscreen);
            // The transition object carries the current scene's serialized asset ID and the loaded
            // game, sent under SCENE_PICKER_INPUT_ID.
            var transitionObject = new ScenePickerScreen.ScenePickerTransitionObject(model.CurrentScene.Ref.SerializedAssetId, model.loadedGame);
            var intent = new TransitionIntent((int)LevelEditorPageConstants.SCENE_PICKER_INPUT_ID, transitionObject);
            s.ScreenManager.Ref.TransitionToWithIntent(screen, intentObject: intent);
            
        }
    }
}
