/*
 * View model behind the opening screen. It holds the handlers its buttons bind to by name, plus a
 * background check for new community content. The constructor starts getDataForUpdate without
 * awaiting it. That method fetches a published timestamp through a Contentful client, compares it
 * with the locally stored last-seen time, and chooses the plain or "new" community icon. Each icon
 * or state change is queued as a threaded action on IThreadingSyncSystem instead of being applied
 * directly, and it is skipped if the state is Leaving. Button handlers cast the sender to Button,
 * restore its look and transition through ScreenManager. Results from the editor and community
 * screens come back in TransitionReturnedWithIntentResult.
 */
using PocketGameDeveloper.src.UI.Screens.Components.Styles;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.Threading;
using System;
using System.Diagnostics.CodeAnalysis;
using CaldaTra.Structures;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Binding;
using PocketGameDeveloper.src.UI.Screens.Community;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using CaldaTra.Platform;
using System.IO;
using System.Net.Http;
using Contentful.Core;
using Contentful.Core.Search;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    /// <summary>
    /// Property setters call NotifyPropertyChange, so widgets bound by property name, such as the
    /// community icon panel, refresh when a value is assigned.
    /// </summary>
    public class OpeningScreenModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        ISystemProvider systemProvider;
        IAssetCacheSystem assetCache;
        IThreadingSyncSystem threadingSystem;

        public ProfileBarModel ProfileBarModel;

        /// <summary>
        /// A single HttpClient with a 30-second timeout is created per model and passed to the
        /// ContentfulClient built in getDataForUpdate.
        /// </summary>
        private HttpClient client;

        /// <summary>
        /// This is the local-setting key holding the last time the community page was viewed.
        /// getDataForUpdate parses its value with the invariant culture.
        /// </summary>
        public const string LastSeenCommunityPageTimestamp = "communitylastseen";

        bool newContentToSee;
        /// <summary>
        /// The setter notifies on every assignment, even when the value has not changed.
        /// </summary>
        public bool NewContentToSee
        {
            get { return newContentToSee; }
            set
            {
                newContentToSee = value;
                NotifyPropertyChange(nameof(NewContentToSee));
            }
        }

        ScreenManager ScreenManager;

        /// <summary>
        /// The constructor returns before the network check finishes. The result reaches the UI
        /// later through the queued threaded actions.
        /// </summary>
        public OpeningScreenModel(ScreenManager screenManager,ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            threadingSystem = systemProvider.GetSystem<IThreadingSyncSystem>();
            ProfileBarModel = new ProfileBarModel(systemProvider);
            this.ScreenManager = screenManager;

            client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(30)
            };

            getDataForUpdate();
        }

        ObjectHandle<SpriteImage> communityImage;
        /// <summary>
        /// OpeningScreen's community panel binds to this by name. It is assigned only inside
        /// actions queued on the threading system.
        /// </summary>
        public ObjectHandle<SpriteImage> CommunityImage
        {
            get { return communityImage; }
            set
            {
                communityImage = value;
                NotifyPropertyChange(nameof(CommunityImage));
            }
        }

        /// <summary>
        /// It starts as Loading, the first enum member. Only the queued actions and
        /// ThreadsafeUpdateVMState_LoadFailed assign it.
        /// </summary>
        OpeningScreenAsyncStates asyncState;

        public enum OpeningScreenAsyncStates
        {
            Loading,
            Leaving,
            LoadFailed,
        }

        /// <summary>
        /// The steps run in order: queue the plain icon, fetch the timestamp entry, read the stored
        /// last-seen time, then queue either the "new" or the plain icon. Any failure along the way
        /// ends in the LoadFailed path, which also shows the plain icon.
        /// </summary>
        public async Task getDataForUpdate()
        {
            ThreadsafeUpdateVMState_Loading();
            ContentfulClient cont;

            // The final false selects the delivery API rather than the preview API.
            cont = new ContentfulClient(client, "CONTENTFUL_DELIVERY_API_KEY", "CONTENTFUL_PREVIEW_API_KEY", "CONTENTFUL_SPACE_ID", false);

            if (cont == null)
            {
                ThreadsafeUpdateVMState_LoadFailed();
                return;
            }

            // The request is skipped if an earlier failure already set LoadFailed or the screen is
            // Leaving.
            if (asyncState == OpeningScreenAsyncStates.LoadFailed || asyncState == OpeningScreenAsyncStates.Leaving) { return; }

            // The entry is deserialized into TimeClass, so only its string time field is used.
            var entry = await cont.GetEntry<TimeClass>("7GnpzjW3JntYtkfl8fbtq7");

            if (entry == null)
            {
                ThreadsafeUpdateVMState_LoadFailed();
                return;
            }

            #region time handling
            //Date for the current community page
            DateTime currentTime = DateTime.Parse(entry.time);

            //get the last time the user loaded the community page
            IFileSystemAccessor fsa = systemProvider.GetSystem<IFileSystemAccessor>();
            // The value read here is text, parsed below with the invariant culture.
            string lasttime = fsa.GetLocalSetting(LastSeenCommunityPageTimestamp);

            // When nothing is stored yet, the page's own time is used. Both sides then normally
            // compare equal, so a first launch shows the "new" icon.
            if (String.IsNullOrEmpty(lasttime))
            {
                lasttime = entry.time;
            }

            DateTime storedTime;
            //Parse the string for the previous last viewed time, in the culture CommunityModel writes it in
            bool parseResult = DateTime.TryParse(lasttime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out storedTime);
            // An unparsable stored value is treated like a network failure, and the plain icon
            // stays.
            if (!parseResult)
            {
                ThreadsafeUpdateVMState_LoadFailed();
                return;
            }
            #endregion
            //check if the current community page is not older than the last viewed time.
            if (currentTime >= storedTime)
            {
                // For example, a page time of 10:00 with a last view at 09:00 (or at 10:00) shows
                // the "new" icon. A last view at 11:00 falls through to the plain icon.
                ThreadsafeUpdateVMState_Done(true);
                return;
            }

            ThreadsafeUpdateVMState_Done(false);
        }

        /// <summary>
        /// The icon is picked inside the queued action. If the state changed to Leaving before the
        /// action runs, the icon is left as it is.
        /// </summary>
        private void ThreadsafeUpdateVMState_Done(bool showNew)
        {
            threadingSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() => {
                if (asyncState == OpeningScreenAsyncStates.Leaving)
                {
                    return;
                }

                if (showNew)
                {
                    CommunityImage = assetCache.LoadAssetBySpecialName<SpriteImage>("communityButtonNew");
                }
                else
                {
                    CommunityImage = assetCache.LoadAssetBySpecialName<SpriteImage>("communityButton");
                }
            }));
        }

        /// <summary>
        /// asyncState is set to Loading inside the queued action, not at call time, so the check in
        /// getDataForUpdate can still see an earlier LoadFailed.
        /// </summary>
        private void ThreadsafeUpdateVMState_Loading()
        {
            threadingSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() => {
                if (asyncState == OpeningScreenAsyncStates.Leaving)
                {
                    return;
                }

                asyncState = OpeningScreenAsyncStates.Loading;
                CommunityImage = assetCache.LoadAssetBySpecialName<SpriteImage>("communityButton");
            }));
        }

        /// <summary>
        /// Unlike the other two updaters, this one sets asyncState immediately, so a later
        /// getDataForUpdate call stops at its state check at once. Only the icon change is queued.
        /// </summary>
        private void ThreadsafeUpdateVMState_LoadFailed()
        {
            asyncState = OpeningScreenAsyncStates.LoadFailed;

            threadingSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() => {
                if (asyncState == OpeningScreenAsyncStates.Leaving)
                {
                    return;
                }
                CommunityImage = assetCache.LoadAssetBySpecialName<SpriteImage>("communityButton");
            }));
        }

        /// <summary>
        /// This undoes the indented look ButtonPressed applied, then opens the community screen
        /// with the Community intent code. On return, TransitionReturnedWithIntentResult matches
        /// that code and resets the icon to plain.
        /// </summary>
        public void CommunityButton_Clicked(Object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = (int)Button.StyleVariants.grassGreen;
            button.BackgroundSkinColor = Color.White;

            CommunityModel communityModel = new CommunityModel(systemProvider);

            CommunityScreen communityScreen = new CommunityScreen(systemProvider);
            communityScreen.DataContext = communityModel;

            TransitionIntent info = new TransitionIntent((int)TransitionIntent.IntentCodes.Community, "");

            ScreenManager.TransitionToNewScreenForControl(communityScreen,intent:info);
        }

		/// <summary>
		/// All four bound buttons share this press handler. The look it sets stays until that
		/// button's click handler restores grassGreen.
		/// </summary>
		public void ButtonPressed(Object sender, ScreenLocationPressedArgs e)
		{
            Button button = (Button)sender;
            button.UIStyleVariant = (int)Button.StyleVariants.defaultStyle;
            button.BackgroundSkinColor = PocketStyles.IndentedColor;
		}

        /// <summary>
        /// The new screen is created through the sender's own ScreenManager reference, the tutorial
        /// is added as its child, and then the model's ScreenManager transitions to it. The
        /// background colour is not reset here.
        /// </summary>
        public void TutorialButtonClicked(Object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = (int)Button.StyleVariants.grassGreen;

            TutorialScreenModel model = new TutorialScreenModel(systemProvider);

            TutorialScreen screen = new TutorialScreen(model,systemProvider);
            screen.DataContext = model;

            var newScreen = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();

            ((UIControl)newScreen.Ref).AddChild(screen);
            ScreenManager.TransitionTo(newScreen);
        }

        /// <summary>
        /// This shows a popup with fixed text and the "communityButtonNew" image.
        /// </summary>
        public void NewsButtonClicked(Object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = (int)Button.StyleVariants.grassGreen;

            string text = "Load times should be better. I think the whole app works now. You can shared directly to Discord!";
            GenericPopupWindow screen = new GenericPopupWindow(text, "communityButtonNew", systemProvider);

            ScreenManager.TransitionToNewScreenForControl(screen);
        }

        /// <summary>
        /// Permission is handled in three cases. If granted, the editor opens on the Downloads
        /// folder under the hard-drive game location in ImportedGames mode. If it can be requested,
        /// the request is made and nothing else happens. Otherwise an explanatory popup is shown.
        /// </summary>
        public void LoadArcade(Object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = (int)Button.StyleVariants.grassGreen;
            button.BackgroundSkinColor = Color.White;

            IFileSystemAccessor fsa = systemProvider.GetSystem<IFileSystemAccessor>();

            FileSystemLocationType fsltype = fsa.DefaultGamesDirectoryLocation;

            if (fsa.HasDirectoryPermissions(fsltype))
            {
                var hardDrivePath = systemProvider.GetSystem<IFileSystemAccessor>().DefaultGameLocation(FileDriveType.HardDrive);

                var pathSoFar = Path.Combine(hardDrivePath, "Downloads");

                GamePickerContextTransitionObject transitionObject = new GamePickerContextTransitionObject(pathSoFar, ExistingGamePickerModel.PickerContext.ImportedGames);
                TransitionIntent trans = new TransitionIntent((int)TransitionIntent.IntentCodes.EditorScreen, transitionObject);

                GameEditorScreen.ConstructAndTransitionToGameEditorScreen(trans, ScreenManager, systemProvider);
                return;
            }

            if (fsa.CanRequestDirectoryPermissions(fsltype))
            {
                // The handler returns without waiting for the user's answer, so the user has to
                // click again after granting access.
                fsa.RequestDirectoryPermissions(fsltype);
                return;
            }

            string CantGetPermissionsText = "We have to be able to access your files so that we add the game files you need to make." + Environment.NewLine + "I think you will have to uninstall the app and then install it again to get the popup" + Environment.NewLine + "to show up again. Sorry. This was a last minute error window.";

            GenericPopupWindow window = new GenericPopupWindow(CantGetPermissionsText, systemProvider);

            ScreenManager.TransitionToNewScreenForControl(window);
        }

		/// <summary>
		/// This follows the same three permission cases as LoadArcade, but opens the hard-drive
		/// game location itself in OwnedGames mode.
		/// </summary>
		public void CreateGame(Object sender, ScreenLocationClickedArgs e)
		{
            Button button = (Button)sender;
            button.BackgroundSkinColor = Color.White;
            button.UIStyleVariant = (int)Button.StyleVariants.grassGreen;

            IFileSystemAccessor fsa = systemProvider.GetSystem<IFileSystemAccessor>();

            FileSystemLocationType fsltype = fsa.DefaultGamesDirectoryLocation;

            if (fsa.HasDirectoryPermissions(fsltype))
            {
                var hardDrivePath = systemProvider.GetSystem<IFileSystemAccessor>().DefaultGameLocation(FileDriveType.HardDrive);

                GamePickerContextTransitionObject transitionObject = new GamePickerContextTransitionObject(hardDrivePath, ExistingGamePickerModel.PickerContext.OwnedGames);
                TransitionIntent trans = new TransitionIntent((int)TransitionIntent.IntentCodes.EditorScreen, transitionObject);

                GameEditorScreen.ConstructAndTransitionToGameEditorScreen(trans, ScreenManager, systemProvider); 
                return;
            }

            if (fsa.CanRequestDirectoryPermissions(fsltype))
            {
                fsa.RequestDirectoryPermissions(fsltype);
                return;
            }

            string CantGetPermissionsText = "We have to be able to access your files so that we add the game files you need to make." + Environment.NewLine + "I think you will have to uninstall the app and then install it again to get the popup" + Environment.NewLine + "to show up again. Sorry. This was a last minute error window.";

            GenericPopupWindow window = new GenericPopupWindow(CantGetPermissionsText, systemProvider);
            ScreenManager.TransitionToNewScreenForControl(window);
		}
        /// <summary>
        /// Arrival on this screen needs no setup, so the body is empty.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
        {
        }

        /// <summary>
        /// Only the EditorScreen and Community intent codes are handled here. A null intent or any
        /// other code is ignored.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if (intent != null)
            {
                if (intent.IntCode == (int)TransitionIntent.IntentCodes.EditorScreen)
                {
                    // A non-null result other than GameCrashed does nothing. A null result shows
                    // the generic error popup.
                    if (intent.ResultValue != null)
                    {
                        if (intent.IntentResult == TransitionIntentResult.GameCrashed)
                        {
                            // If ResultValue is not a GameCrashedInfo, the `as` cast yields null
                            // and null is passed on to crashplayingvm.
                            GameCrashedInfo info = intent.ResultValue as GameCrashedInfo;

                            crashplayingvm model = new crashplayingvm(info, systemProvider);

                            GameCrashedWhilePlayingScreen screen = new GameCrashedWhilePlayingScreen(systemProvider);

                            screen.DataContext = model;

                            ScreenManager.TransitionToNewScreenForControl(screen);
                        }
                    }
                    else
                    {
                        string text = "Something went wrong and we don't know what it was. We are trying to fix this. :(";

                        GenericPopupWindow window = new GenericPopupWindow(text, systemProvider);

                        ScreenManager.TransitionToNewScreenForControl(window);
                    }
                }

                // Coming back from the community screen means the page has been seen, so the plain
                // icon replaces the "new" one.
                if (intent.IntCode == (int)TransitionIntent.IntentCodes.Community)
                {
                    ThreadsafeUpdateVMState_Done(false);
                }
            }
        }
    }

    /// <summary>
    /// This is the shape the timestamp entry is deserialized into. Its time string is read with
    /// DateTime.Parse in the current culture, not the invariant culture used for the stored value.
    /// </summary>
    public class TimeClass
    {
        public string time { get; set; }
    }
}
