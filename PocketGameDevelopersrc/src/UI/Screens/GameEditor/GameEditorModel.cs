/*
 * Drives the game editor's game-selection flow: on arrival it opens the existing-game picker, and
 * when screens return it dispatches on the returned intent's integer code. A successful pick
 * starts one of three asynchronous jobs on the level editor view model: load an existing game,
 * create one from a template, or create one through the import path. Each job runs inside a modal
 * progress popup tagged with its own code. When that popup comes back with code 1002, 1003 or 1004
 * and a Fail result, the matching handler sends the exception to analytics and replaces the modal
 * with an error screen. The screen manager and system provider given to the constructor are passed
 * on to every screen and popup it opens.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;

using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Complex;

namespace PocketGameDeveloper.src.UI.Screens.GameEditor
{
    /// <summary>
    /// Data context for GameEditorScreen. The two transition callbacks below come from
    /// ITransitionEventDataContext.
    /// </summary>
    public class GameEditorModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        ISystemProvider systemProvider;
        ScreenManager screenManager;

        LoadedGameBL loadedGame;

        /// <summary>
        /// Used only by LoadSceneAsync.
        /// </summary>
        IThreadingSyncSystem threadSync;

        /// <summary>
        /// Receives the crash log lines and recorded exceptions from the three failure handlers.
        /// </summary>
        IAnalyticsSystem analytics;

        public LevelEditorVM LevelEditorModel { get; private set; }

        public GameEditorModel(ScreenManager screenManager,
            ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.screenManager = screenManager;

            threadSync = systemProvider.GetSystem<IThreadingSyncSystem>();

            analytics = systemProvider.GetSystem<IAnalyticsSystem>();

            // Created once per model. GameEditorScreen hands this instance to its
            // LevelEditorScreen, and every job started from the picker loads into it.
            LevelEditorModel = new LevelEditorVM(this.screenManager, systemProvider);
        }

        /// <summary>
        /// Dispatches a returning intent by IntCode. A null intent or an unlisted code is ignored,
        /// and code 200 throws NotSupportedException. Code 201 goes to the picker handler. Codes
        /// 1002, 1003 and 1004 are the ones this class gives its own progress popups below, so each
        /// completion returns to the handler matching the job that was started.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if(intent == null)
            {
                return;
            }

            if(intent.IntCode == 200)
            {
                throw new NotSupportedException();
            }
            else if(intent.IntCode == 201)
            {
                HandlePickGameIntentReturn(intent);
            }
            else if(intent.IntCode == 1002)
            {
                HandleLoadExistingGameCompletion(intent);
            }
            else if(intent.IntCode == 1003)
            {
                HandleNewGameFromTemplateCompletion(intent);
            }
            else if(intent.IntCode == 1004)
            {
                HandleNewGameFromImportCompletion(intent);
            }
        }

        /// <summary>
        /// The intent's SourceValue must be a GamePickerContextTransitionObject, since any other
        /// type makes the cast throw InvalidCastException. The picker is opened straight away,
        /// before any game is loaded.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            GamePickerContextTransitionObject source = (GamePickerContextTransitionObject)intent.SourceValue;

            PickGameToLoad(source);
        }

        public void PickGameToLoad(GamePickerContextTransitionObject sourceContext)
        {
            ExistingGamePickerScreen.ConstructAndTransitionToGamePicker(sourceContext, screenManager, systemProvider);
        }

        /// <summary>
        /// Reacts only to Fail and leaves any other result alone. The source is the GameMetadataBL
        /// passed with code 1002, and its folder path is shown on the error screen.
        /// </summary>
        private void HandleLoadExistingGameCompletion(TransitionIntent returnedIntent)
        {
            if(returnedIntent.IntentResult == TransitionIntentResult.Fail)
            {
                Exception ex = returnedIntent.ResultValue as Exception;
                GameMetadataBL metadata = returnedIntent.SourceValue as GameMetadataBL;

                analytics.CrashLog("Failed to handle load existing game");
                analytics.CrashRecordException(ex);

                GameLoadFailedScreen screen = new GameLoadFailedScreen(metadata.PathToGameFolder, false, systemProvider, ex);

                // The error screen is first placed on a newly activated screen. The modal layer is
                // then closed with TransitionBack, and only after that is the new screen shown
                // with TransitionTo. All three failure handlers end with these same steps.
                var tempResult = screenManager.ActivateNewScreen();
                tempResult.Ref.AddChild(screen);

                screenManager.TransitionBack(null, null, isModal: true);

                screenManager.TransitionTo(tempResult, null, null);
            }
        }

        private void HandleNewGameFromTemplateCompletion(TransitionIntent returnedIntent)
        {
            if (returnedIntent.IntentResult == TransitionIntentResult.Fail)
            {
                Exception ex = returnedIntent.ResultValue as Exception;
                AssetPackageItem gameTemplate = returnedIntent.SourceValue as AssetPackageItem;

                analytics.CrashLog("Failed to handle new game from template");
                analytics.CrashRecordException(ex);

                // No game folder path is available on this path, so the error screen gets an empty
                // string.
                GameLoadFailedScreen screen = new GameLoadFailedScreen(string.Empty, false, systemProvider, ex);

                var tempResult = screenManager.ActivateNewScreen();
                tempResult.Ref.AddChild(screen);

                screenManager.TransitionBack(null, null, isModal: true);

                screenManager.TransitionTo(tempResult, null, null);
            }
        }

        /// <summary>
        /// Works like the template handler, but also writes the exception's type, message, stack
        /// trace and first inner exception to the crash log, one line each. The ?. operators keep
        /// those lines from throwing when ResultValue is not an Exception.
        /// </summary>
        private void HandleNewGameFromImportCompletion(TransitionIntent returnedIntent)
        {
            if(returnedIntent.IntentResult == TransitionIntentResult.Fail)
            {
                Exception ex = returnedIntent.ResultValue as Exception;
                AssetPackageItem gameTemplate = returnedIntent.SourceValue as AssetPackageItem;

                // Enhanced logging for analytics
                analytics.CrashLog("HandleNewGameFromImportCompletion: IMPORT FAILED");
                analytics.CrashLog($"HandleNewGameFromImportCompletion: Exception type = {ex?.GetType().Name}");
                analytics.CrashLog($"HandleNewGameFromImportCompletion: Exception message = {ex?.Message}");
                analytics.CrashLog($"HandleNewGameFromImportCompletion: Exception stack trace = {ex?.StackTrace}");
                
                if (ex?.InnerException != null)
                {
                    analytics.CrashLog($"HandleNewGameFromImportCompletion: Inner exception = {ex.InnerException.GetType().Name}: {ex.InnerException.Message}");
                }

                analytics.CrashLog("Failed to handle new game from import");
                analytics.CrashRecordException(ex);

                // Even for import, we should show the error screen (not just return to game picker)
                // This ensures users can see what went wrong and take appropriate action
                GameLoadFailedScreen screen = new GameLoadFailedScreen(string.Empty, false, systemProvider, ex);

                var tempResult = screenManager.ActivateNewScreen();
                tempResult.Ref.AddChild(screen);

                screenManager.TransitionBack(null, null, isModal: true);

                screenManager.TransitionTo(tempResult, null, null);
            }
        }

        /// <summary>
        /// Completed and Fail both just close the modal picker, and any other result does nothing.
        /// Only Success starts a job: ResultValue is read as ExistingGamePickerIntentResult, and
        /// its Result chooses which job runs.
        /// </summary>
        private void HandlePickGameIntentReturn(TransitionIntent returnedIntent)
        {
            if (returnedIntent.IntentResult == TransitionIntentResult.Completed)
            {
                screenManager.TransitionBack(null, null, isModal: true);
            }
            else if(returnedIntent.IntentResult == TransitionIntentResult.Fail)
            {
                screenManager.TransitionBack(null, null, isModal: true);
            }
            else if(returnedIntent.IntentResult == TransitionIntentResult.Success)
            {
                ExistingGamePickerIntentResult result = returnedIntent.ResultValue as ExistingGamePickerIntentResult;

                if(result.Result == ExistingGamePickerIntentResult.ResultType.ExistingGame)
                {
                    GameMetadataBL metadataModel = result.ExistingGamePicked;

                    LoadedGameManagerModel loadedGameManagerModel = new LoadedGameManagerModel(systemProvider);

                    // The popup runs the lambda and reports progress through its argument a. It
                    // returns with code 1002 and metadataModel as its source, which
                    // HandleLoadExistingGameCompletion reads on failure.
                    NotifyingRecursiveProgressBarPopup.ConstructAndTransitionToAsyncTaskReportingPopup(
                        1002, 
                        metadataModel, 
                        async (a) => { await LevelEditorModel.LoadGameAndDefaultScene(metadataModel.PathToGameFolder, a); return; }, 
                        screenManager, systemProvider, true); //transition modal
                }
                else if(result.Result == ExistingGamePickerIntentResult.ResultType.NewGameTemplate)
                {
                    bool useDefaultObjects = result.UseDefaultObjectsInNewGame;
                    AssetPackageItem gameTemplate = result.NewGamePickedAssetPack;

                    PocketDevStats.IncrementStat("stat_324iu1877fasfdad", systemProvider);

                    // With default objects, the template goes through the import path and returns
                    // as 1004. Without them, a free folder name is chosen first and it returns as
                    // 1003.
                    if (useDefaultObjects)
                    {
                        NotifyingRecursiveProgressBarPopup.ConstructAndTransitionToAsyncTaskReportingPopup(
                            1004,
                            gameTemplate,
                            async (a) => { await LevelEditorModel.CreateAndLoadNewGameFromImport(gameTemplate, a); },
                            screenManager, systemProvider, true); //transition modal
                    }
                    else
                    {
                        string defaultGameFolderPath = systemProvider.GetSystem<IFileSystemAccessor>().DefaultGameLocation(FileDriveType.Base);
                        string gameName = "Game";
                        // Starting from "Game", this yields a name whose folder does not yet exist
                        // in the default game location, e.g. "Game 1".
                        gameName = GetDupeSafeGameName(defaultGameFolderPath, gameName);
                        NotifyingRecursiveProgressBarPopup.ConstructAndTransitionToAsyncTaskReportingPopup(
                            1003, 
                            gameTemplate, 
                            async (a) => { await LevelEditorModel.CreateAndLoadNewGameFromGameTemplate(gameName, gameTemplate, a); },
                            screenManager, systemProvider, true); //transition modal
                    }
                }
            }
        }

        /// <summary>
        /// Tries "&lt;name&gt; &lt;n&gt;" for n = 1, 2, 3 and so on, returning the first one whose
        /// folder under pathToFolder does not exist; the bare name is never tried. Example: with
        /// "Game 1" and "Game 2" present, the checks for 1 and 2 find folders and "Game 3" is
        /// returned. Existence is checked only at call time, so a folder created afterwards with
        /// that name is not seen.
        /// </summary>
        private string GetDupeSafeGameName(string pathToFolder, string proposedGameName)
        {
            string result = proposedGameName + " " + 1.ToString();
            string folderResult = Path.Combine(pathToFolder, result);

            int iter = 2;
            IFileSystemAccessor fileSystemAccessor = systemProvider.GetSystem<IFileSystemAccessor>();
            while (fileSystemAccessor.DirectoryExists(folderResult))
            {
                result = proposedGameName + " " + iter.ToString();
                folderResult = Path.Combine(pathToFolder, result);
                ++iter;
            }

            return result;
        }

        public async Task LoadGameAsync(string gameName)
        {
        }

        private void HandleLoadGameAsyncComplete()
        {
        }

        /// <summary>
        /// Completes once HandleLoadSceneAsyncComplete has run through threadSync's synchronized
        /// action.
        /// </summary>
        public async Task LoadSceneAsync(ulong sceneId)
        {
            //await ourselves on the main thread to tell us when loading is complete
            await threadSync.AwaitSynchronizedAction(new ThreadedActionSimpleAction(HandleLoadSceneAsyncComplete));
        }

        private void HandleLoadSceneAsyncComplete()
        {

        }
    }
}
