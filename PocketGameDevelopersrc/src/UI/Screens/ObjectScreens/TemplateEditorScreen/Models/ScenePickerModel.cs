/*
 * Backs a picker screen that lists a loaded game's levels and UI screens and acts on the tile the
 * user last pressed. The constructor builds both lists from the game's business layer and moves
 * the starting level to the top. Press handlers record the last pressed button, and its
 * DataContext names the target for the other handlers: set default, rename, delete, edit UI, or
 * pick. A pick writes a ScenePickerResult into the intent stored by TransitionedToWithIntent and
 * transitions back. That call must come first, and levelEditorModel must be set before the
 * metadata and theme paths run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.UIRendering;
using CaldaTra.Structures;
using CaldaTra.Engine.Systems;
using CaldaTra.Threading;
using CaldaTra.Engine.Referencing;
using Microsoft.Xna.Framework;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.TEMP_POCKET_STUFF.UIModules;
using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using static PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens.ScenePickerScreen;
using StyleVariants = CaldaTra.UI.UIControl.StyleVariants;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class ScenePickerModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private ISystemProvider systemProvider;
        public LoadedGameManagerModel LoadedGame;
        private LoadedGameBL loadedGameBusinessLayer;
        private string GameName;
        public ContextMenuPanel contextMenu;
        public ContextMenuPanel contextMenuForUI;
        /// <summary>
        /// Intent received on entry; the pick handlers write their result into it, so they need
        /// TransitionedToWithIntent to have run.
        /// </summary>
        private TransitionIntent sourceIntent;
        public UIControl measurmentForContextMenu;
        public UIControl measurmentForContextMenuForUI;
        /// <summary>
        /// Its DataContext is the selected ScenePickerSceneVM, and most level handlers cast it
        /// without a null check, so they need a prior press.
        /// </summary>
        private Button lastPuhsedGameButton;
        private Button lastPuhsedGameButtonForUI;
        #region fields

        private bool sceneSelected;
        #endregion
        #region ListFields
        /// <summary>
        /// Remembered so that addScene can put the starting level first again after a rebuild.
        /// </summary>
        private ulong startingSceneID;
        /// <summary>
        /// Level currently open in the editor, set on each transition in; deleteScene refuses to
        /// delete it.
        /// </summary>
        public ulong currentSceneID;
        private ScenePickerSceneVM startingSceneMetaData;
        #endregion
        #region Properties
        public bool SceneSelected
        {
            get { return sceneSelected; }
            set { sceneSelected = value; NotifyPropertyChange("SceneSelected"); }
        }

        private float uicontextMenuYPos;
        public float UIContextMenuYPos
        {
            get { return uicontextMenuYPos; }
            // Ignores the assigned value and derives the position from the last pressed screen
            // button, so that button must be set first. Example: ActualY 360 over a measurement
            // height of 720 gives 0.5, minus a button Height of 0.1, minus 0.3, gives 0.1.
            set { uicontextMenuYPos = ((float)(lastPuhsedGameButtonForUI.ActualY / measurmentForContextMenuForUI.ActualHeight) - lastPuhsedGameButtonForUI.Height - .3f); NotifyPropertyChange("UIContextMenuYPos"); }
        }
        #endregion

        #region Properties

        private float contextMenuXPos;
        public float ContextMenuXPos
        {
            get { return contextMenuXPos; }
            // Ignores the assigned value and derives the position from the last pressed level
            // button. Example: ActualX 200 over a width of 800 gives 0.25, minus a Width of 0.1,
            // plus 0.175, gives 0.325.
            set { contextMenuXPos = ((float)(lastPuhsedGameButton.ActualX / measurmentForContextMenu.ActualWidth) - lastPuhsedGameButton.Width + .175f); NotifyPropertyChange("ContextMenuXPos"); }
        }

        private float contextMenuYPos;
        public float ContextMenuYPos
        {
            get { return contextMenuYPos; }
            // Same derivation as the X position but vertical, with a -0.075 offset instead.
            set { contextMenuYPos = ((float)(lastPuhsedGameButton.ActualY / measurmentForContextMenu.ActualHeight) - lastPuhsedGameButton.Height + -.075f); NotifyPropertyChange("ContextMenuYPos"); }
        }

        private bool uiEditVisible;
        public bool UIEditVisible
        {
            get { return uiEditVisible; }
            set { uiEditVisible = value; NotifyPropertyChange("UIEditVisible"); }
        }

        public LevelEditorVM levelEditorModel { get; set; }
        private NotifyingList<ScenePickerSceneVM> scenes;
        public NotifyingList<ScenePickerSceneVM> Scenes
        {
            get { return scenes; }
            set { scenes = value; NotifyPropertyChange("Scenes"); }
        }

        private NotifyingList<UIScreenPickerSceneVM> uiScreens;
        public NotifyingList<UIScreenPickerSceneVM> UIScreens
        {
            get { return uiScreens; }
            set { uiScreens = value; NotifyPropertyChange("UIScreens"); }
        }
        #endregion
        private String startingscene = "1000";
        public ScenePickerModel(ISystemProvider systemProvider)
        {
        }
        private bool useDefaultType;
        public event EventHandler newSelectionEvent;

        public bool UseDefaultType
        {
            get { return useDefaultType; }
            set { useDefaultType = value; NotifyPropertyChange("UseDefaultType"); }
        }
        public ScenePickerModel(LoadedGameManagerModel loadedGame, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            LoadedGame = loadedGame;
            loadedGameBusinessLayer = loadedGame.LoadedGameBusinessLayer;
            GameName = loadedGameBusinessLayer.GameFriendlyName;

            Scenes = new NotifyingList<ScenePickerSceneVM>();
            var gameMD = LoadedGame.LoadedGameEngine.GetSystem<IGameMetadataSystem>();
            ulong sceneId = 0;
            // When the metadata holds a value, Convert.ToUInt64 throws on non-numeric text. When
            // it is absent, sceneId stays 0, so only a level with id 0 would count as the starting
            // one.
            if (gameMD.TryGetMetadataValue("StartingScene", out startingscene))
            {
                sceneId = Convert.ToUInt64(startingscene);
            }
            startingSceneID = sceneId;
            foreach (var sceneBL in loadedGameBusinessLayer.AllScenesInGame)
            {
                var vm = new ScenePickerSceneVM(sceneBL, this, systemProvider);
                Scenes.Add(vm);
                if (sceneBL.SceneId == sceneId)
                {
                    startingSceneMetaData = vm;
                }
            }

            //If there is a startingscene created, remove and add to top.
            if (startingSceneMetaData != null)
            {
                // Moving the starting level to index 0 puts it first in the list view; the other
                // levels keep their business-layer order.
                Scenes.Remove(startingSceneMetaData);
                Scenes.Insert(0, startingSceneMetaData);
            }

            UIScreens = new NotifyingList<UIScreenPickerSceneVM>();
            foreach (var UIScreenBL in loadedGameBusinessLayer.AllUIScreensInGame)
            {
                UIScreenPickerSceneVM vm = new UIScreenPickerSceneVM(UIScreenBL, this, systemProvider);
                UIScreens.Add(vm);
            }
            // Both setters raise change notifications, so bound controls start in the default-type
            // state with the screen edit menu hidden.
            UseDefaultType = true;

            UIEditVisible = false;
            
        }

        /// <summary>
        /// Writes the metadata and remembers the starting level for later rebuilds; the current
        /// list order is left to the caller. levelEditorModel must be set before this is called.
        /// </summary>
        public void setSceneAsDefault(ulong sceneID)
        {
            // The setter's reason: the metadata system is taken from the level editor's game, not
            // from LoadedGame, so a null levelEditorModel throws here.
            var gms = levelEditorModel.loadedGame.LoadedGameEngine.GetSystem<IGameMetadataSystem>();
            gms.SetMetadataValue("StartingScene", sceneID.ToString());
            startingSceneID = sceneID;
        }
        /// <summary>
        /// Rebuilds the list from the business layer so the new level shows up, with the starting
        /// level first again.
        /// </summary>
        public void addScene(string metadatatype)
        {
            var newScene = LoadedGame.AddNewScene(metadatatype);
            var sceneId = newScene.SerializedReferenceId;

            // The old view models are dropped and rebuilt, so row selection state held in them is
            // lost.
            Scenes.Clear();
            foreach (var sceneBL in loadedGameBusinessLayer.AllScenesInGame)
            {
                var vm = new ScenePickerSceneVM(sceneBL, this, systemProvider);
                Scenes.Add(vm);
                if (sceneBL.SceneId == startingSceneID)
                {
                    startingSceneMetaData = vm;
                }
            }
            // Remove returns false when the match is a stale view model from an earlier build, for
            // example when the starting level no longer exists. The insert is then skipped, so no
            // row is added twice.
            if (startingSceneMetaData != null && Scenes.Remove(startingSceneMetaData))
            {
                Scenes.Insert(0, startingSceneMetaData);
            }
        }
        public void AddScreen()
        {
            if (LoadedGame != null && LoadedGame.LoadedGameEngine != null)
            {
                var handle = LoadedGame.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.FindComponent<CGameOverlayStateManager>();
                // A theme is loaded only when none is set, so a new screen picks up the game's
                // UIThemeID theme. When the ID is missing or not numeric, no theme is loaded.
                if (handle != null && handle.Ref.ManagedScreenManager.Ref.CurrentTheme == null)
                {
                    string themeid = string.Empty;
                    ulong themeNumber;
                    if (levelEditorModel.LoadedGameEngine.GetSystem<IGameMetadataSystem>().TryGetMetadataValue("UIThemeID", out themeid) && UInt64.TryParse(themeid, out themeNumber))
                    {
                        var theme = levelEditorModel.LoadedGameEngine.GetSystem<IAssetCacheSystem>().LoadObject<UITheme>(themeNumber);
                        handle.Ref.ManagedScreenManager.Ref.CurrentTheme = theme;
                    }
                }
                var newScreen = new UIScreen(LoadedGame.LoadedGameEngine);
                // New screens start at a fixed 32 by 18 absolute size.
                newScreen.AbsoluteWidth = 32;
                newScreen.AbsoluteHeight = 18;
                //grab a handle for the new screen
                var assetPipe = LoadedGame.LoadedGameEngine.GetSystem<IAssetCacheSystem>();
                // The asset handle gives the serialized id used to build a unique default name,
                // for example "newscreen_" followed by that id.
                var screenHandle = assetPipe.RequestHandleForAsset(newScreen);
                var scenename = "newscreen_" + screenHandle.Ref.SerializedAssetId.ToString();

                var screenViewModel = new GenericUIButtonOverlayModel(LoadedGame.LoadedGameEngine);
                var newFreshScreen = new GenericUIButtonOverlayScreen(LoadedGame.LoadedGameEngine);
                newFreshScreen.DataContext = screenViewModel;
                newScreen.AddChild(newFreshScreen);
                //saving it

                var fileManager = LoadedGame.LoadedGameEngine.GetSystem<IFilePathSystem>();
                SerializedFileLocation tempSceneFileLocation = fileManager.CreateAssetFileLocation(scenename, typeof(UIScreen));
                // The screen is written to disk, and then the game is saved, before the list is
                // rebuilt from AllUIScreensInGame.
                assetPipe.SaveAssetToDisk(newScreen, fileManager.CreateAssetFileLocation(scenename, typeof(UIScreen)));
                assetPipe.SaveGame();

                // uiScreens and UIScreens are the same list, so this clears the bound collection
                // in place before refilling it.
                uiScreens.Clear();
                foreach (var UIScreenBL in loadedGameBusinessLayer.AllUIScreensInGame)
                {
                    UIScreenPickerSceneVM vm = new UIScreenPickerSceneVM(UIScreenBL, this, systemProvider);
                    UIScreens.Add(vm);
                }
            }
        }
        public void renameScene(ScenePickerSceneVM sceneVM, string newName)
        {
            // The rename is handed to the threading sync system as a queued action instead of
            // running inline, and the friendly name on the row is updated inside that action.
            systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
            {
                sceneVM.SceneMetaData.Rename(newName);
                sceneVM.SceneFriendlyName = newName;
            }));
        }
        
        public void renameScreen(UIScreenMetaDataBL screenMetaData, string newName)
        {
            // Only the metadata is renamed in the queued action; HandleRenameScreen updates the
            // row's name itself.
            systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
            {
                screenMetaData.Rename(newName);
            }));
        }

        public void setSceneSelectedModel(Button b)
        {
            lastPuhsedGameButton = b;
            // Assigning 1 only triggers the computing setters, which place the context menu at the
            // newly stored button.
            ContextMenuXPos = 1;
            ContextMenuYPos = 1;
            UIEditVisible = false;
        }
        /// <summary>
        /// Returns the previously pressed screen button to style 3, the style its tile is made
        /// with, then highlights the new one and shows the screen edit menu.
        /// </summary>
        public void RespondToPressedEventForUI(UIScreenPickerSceneVM metadatamodel, Button button)
        {
            // On the first press there is no previous button to restore.
            if (lastPuhsedGameButtonForUI != null)
            {
                lastPuhsedGameButtonForUI.BackgroundSkinColor = Color.White;
                lastPuhsedGameButtonForUI.UIStyleVariant = (int)StyleVariants.Default;
            }
            lastPuhsedGameButtonForUI = button;
            button.UIStyleVariant = (int)StyleVariants.Neon;
            lastPuhsedGameButtonForUI = button;
            UIContextMenuYPos = 1;
            UIEditVisible = true;
        }
        public void RespondToPressedEvent(ScenePickerSceneVM metadatamodel, Button button)
        {
            // The previous button is restored to the default look before the new one is stored and
            // highlighted.
            SceneSelected = true;
            if (lastPuhsedGameButton != null)
            {
                lastPuhsedGameButton.BackgroundSkinColor = Color.White;
                lastPuhsedGameButton.UIStyleVariant = (int)StyleVariants.Default;
            }
            lastPuhsedGameButton = button;
            setSceneSelectedModel(button);
            // The lower right context button is shown for any level type other than
            // "UIScreenType". It is never hidden again here.
            if(metadatamodel.SceneMetaData.SceneType != "UIScreenType")
            {
                contextMenu.lowerRightButton.IsVisible = true;
            }
            button.UIStyleVariant = (int)StyleVariants.Neon;
        }

        public void handleInputPressed(object sender, ScreenLocationPressedArgs e)
        {
            // Marking input handled makes the row press handlers in ScenePickerSceneVM and
            // UIScreenPickerSceneVM return early.
            e.InputSystem.Handled = true;
        }

        //Set the Default Scene.
        public void setDefaultScene(object sender, ScreenLocationClickedArgs e)
        {
            // The last pressed row moves to the top of the list and is persisted as StartingScene;
            // this casts lastPuhsedGameButton without a null check.
            var metaData = (ScenePickerSceneVM)lastPuhsedGameButton.DataContext;
            Scenes.Remove(metaData);
            Scenes.Insert(0, metaData);
            setSceneAsDefault(metaData.SceneMetaData.SceneId);
        }
        public void RootButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var baseui = (Button)sender;
            if (lastPuhsedGameButton != null)
            {
                var metaData = (ScenePickerSceneVM)lastPuhsedGameButton.DataContext;
                // Level result: the level id goes in the third argument and the second is 0.
                // Nothing happens if no level was pressed.
                sourceIntent.IntentResult = TransitionIntentResult.Success;
                sourceIntent.ResultValue = new ScenePickerResult(ScenePickerResultType.Scene, 0, metaData.SceneMetaData.SceneId);
                baseui.ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
            }
        }
        public void RootUIButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var baseui = (Button)sender;
            if (lastPuhsedGameButtonForUI != null)
            {
                var metaData = (UIScreenPickerSceneVM)lastPuhsedGameButtonForUI.DataContext;
                sourceIntent.IntentResult = TransitionIntentResult.Success;
                // Screen result: the id goes in the second argument and the third is 0, the
                // reverse of the level result.
                sourceIntent.ResultValue = new ScenePickerResult(ScenePickerResultType.Screen, metaData.SceneMetaData.SceneId, 0);
                baseui.ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
            }
        }

        public void EditUIForScene(object sender, ScreenLocationClickedArgs e)
        {
            var baseui = (Button)sender;
            var metaData = (ScenePickerSceneVM)lastPuhsedGameButton.DataContext;
            sourceIntent.IntentResult = TransitionIntentResult.Success;
            // Returns the selected level as ScreenWithContext. The editor flag is set after the
            // transition back has been requested.
            sourceIntent.ResultValue = new ScenePickerResult(ScenePickerResultType.ScreenWithContext, 0, metaData.SceneMetaData.SceneId);
            baseui.ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
            levelEditorModel.loadNextSceneForUIEdit = true;
           
        }

        public void deleteScene(object sender, ScreenLocationClickedArgs e)
        {
            // Checks run in order: the open level, then more than one level existing, then the
            // starting level. Each refusal shows a popup instead of deleting.
            var metaData = (ScenePickerSceneVM)lastPuhsedGameButton.DataContext;
            var bl = metaData.SceneMetaData;

                if (bl.SceneId == currentSceneID)
                {
                    var genericModel = new GenericPopupWindow("You can't delete the level if you are in it. Load a different level.", "levels", systemProvider);
                    ((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(genericModel);
                }
                else
                    if (LoadedGame.LoadedGameBusinessLayer.AllScenesInGame.Count > 1)
                {
                    var gms = LoadedGame.LoadedGameEngine.GetSystem<IGameMetadataSystem>();
                    // With no StartingScene metadata, the comparison falls back to 1000.
                    string startingscene = "1000";
                    ulong sceneID = 1000;

                    if (gms.TryGetMetadataValue("StartingScene", out startingscene))
                    {
                        sceneID = Convert.ToUInt64(startingscene);
                    }
                    if (metaData.SceneMetaData.SceneId != sceneID)
                    {
                        // The row, the business-layer entry, and the scene asset are all removed,
                        // and SceneSelected is cleared.
                        Scenes.Remove(metaData);
                        LoadedGame.LoadedGameBusinessLayer.AllScenesInGame.Remove(bl);
                        LoadedGame.LoadedGameEngine.GetSystem<IAssetCacheSystem>().DeleteAsset(bl.SceneId, typeof(Scene), true);
                        SceneSelected = false;
                    }
                    else
                    {
                        var genericModel = new GenericPopupWindow("You can't delete the default level.", "levels", systemProvider);
                        ((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(genericModel);
                    }
                }
                else
                {
                    var genericModel = new GenericPopupWindow("You have to have at least one level", "levels", systemProvider);
                    ((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(genericModel);
                }


        }

        public void startAsyncRenameProcess(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            var metaData = (ScenePickerSceneVM)lastPuhsedGameButton.DataContext;
            // The keyboard flow is started fire-and-forget, so this handler returns before the
            // user has typed anything.
            renameScene(metaData.SceneMetaData.SceneFriendlyName);
        }
        
        private void renameScene(string sceneName)
        {
            _ = HandleRenameGame(sceneName);
        }

        private async Task HandleRenameGame(String currentGameName)
        {
            var systemKeyboard = systemProvider.GetSystem<IScreenKeyboardSystem>();
            // The await returns when the on-screen keyboard closes. WasSuccess is false when the
            // input is not confirmed, and the level is then left unchanged.
            var keyboardResult = await systemKeyboard.ShowScreenKeyboard("Rename your level", "Choose a new name", currentGameName, ScreenInputType.Normal);

            if (keyboardResult.WasSuccess)
            {
                // The target is read from the last pressed button when the keyboard closes, not
                // when the rename began.
                var metadata = (ScenePickerSceneVM)lastPuhsedGameButton.DataContext;
                renameScene(metadata, keyboardResult.Result);
            }
        }
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
        {
            //when it is necessary to know what is returning from this screen.
            sourceIntent = intent;
            if (intent.IntCode ==(int)ScenePickerIntents.LevelEditorScreenEntry)
            {
                // On entry from the level editor, the open level's icon is regenerated from the
                // editor's render target, provided levelEditorModel is set.
                var transitionObject = (ScenePickerTransitionObject)intent.SourceValue;
                currentSceneID = transitionObject.sceneID;
                currentSceneID = transitionObject.sceneID;

                foreach (var sceneMetaData in Scenes)
                {
                    if (sceneMetaData.SceneMetaData.SceneId == currentSceneID && levelEditorModel != null)
                    {
                        sceneMetaData.SceneMetaData.createIcon(levelEditorModel.RenderTargetTexture);

                    }
                }
            }
            if (intent.IntCode == (int)ScenePickerIntents.ScenePickerScreenEntry)
            {
                var transitionObject = (ScenePickerTransitionObject)intent.SourceValue;
                currentSceneID = transitionObject.sceneID;
                // On entry from the picker path, the level context menu is hidden.
                measurmentForContextMenu.IsVisible = false;
            }
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if (intent != null && intent.IntentResult == TransitionIntentResult.Success)
            {
                if (intent.IntCode == (int)GameCreationIntent.GameTemplateScreenEntry)
                {
                    var intentResult = (GameTemplatePickerIntentReturnValue)intent.ResultValue;
                    // addScene is called on the model carried in the intent's SourceValue, which
                    // need not be this instance.
                    var sourceModel = (ScenePickerModel)intent.SourceValue;
                    var pickedAssetPack = intentResult.PickedAssetPack;
                    // Groupings are joined with no separator, so ["A","B"] becomes the type "AB".
                    sourceModel.addScene(String.Join("",pickedAssetPack.AssetPackageTypeGroupings));
                }
            }
        }

        public void startAsyncRenameProcessForUI(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            // Does nothing if no screen tile has been pressed yet.
            if (lastPuhsedGameButtonForUI != null)
            {
                var metaData = (UIScreenPickerSceneVM)lastPuhsedGameButtonForUI.DataContext;
                renameScreen(metaData.SceneFriendlyName);
            }
        }
        private void renameScreen(string sceneName)
        {
            _ = HandleRenameScreen(sceneName);
        }

        private async Task HandleRenameScreen(String currentGameName)
        {
            var systemKeyboard = systemProvider.GetSystem<IScreenKeyboardSystem>();
            var keyboardResult = await systemKeyboard.ShowScreenKeyboard("Rename your screen", "Choose a new name", currentGameName, ScreenInputType.Normal);

            if (keyboardResult.WasSuccess)
            {
                var metaData = (UIScreenPickerSceneVM)lastPuhsedGameButtonForUI.DataContext;
                var uiMetaData = metaData.SceneMetaData;
                renameScreen(uiMetaData, keyboardResult.Result);
                // The row name is set at once, while the metadata rename waits in the threading
                // queue.
                metaData.SceneFriendlyName = keyboardResult.Result;
            }
        }
    }
}
