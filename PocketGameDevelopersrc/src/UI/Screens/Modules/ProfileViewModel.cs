/*
 * Holds the profile screen's display name and profile image, reading both from PocketDevStats at
 * construction. Renaming opens the on-screen keyboard. Changing the icon pushes ProfileImagePicker
 * with intent code 68 and handles the result in TransitionReturnedWithIntentResult. Both changes
 * are applied and saved inside actions registered with IThreadingSyncSystem rather than directly.
 * TransitionedToWithIntent must run before HandleChangeIconUrlClick, since screenManager is only
 * assigned there.
 */
using CaldaTra;
using CaldaTra.Engine.Referencing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.UI;
using System;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class ProfileViewModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private ISystemProvider systemProvider;

        private IThreadingSyncSystem threadSystem;

        private ScreenManager screenManager;

        private string userDisplayName;

        public string UserDisplayName
        {   
            get { return this.userDisplayName; }
            set { this.userDisplayName = value; this.NotifyPropertyChange("UserDisplayName"); }
        }

        private string userProfileImageKey;

        public string UserProfileImageKey
        {
            get { return this.userProfileImageKey; }
            set { this.userProfileImageKey = value; this.NotifyPropertyChange("UserProfileImageKey"); }
        }

        private ObjectHandle<SpriteImage> userProfileImage;

        public ObjectHandle<SpriteImage> UserProfileImage
        {
            get { return this.userProfileImage; }
            set { this.userProfileImage = value; this.NotifyPropertyChange("UserProfileImage"); }
        }

        public ProfileViewModel(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.threadSystem = systemProvider.GetSystem<IThreadingSyncSystem> ();

            // These stat keys must match the literals used when saving in HandleRename and
            // SetDisplayIconBasedOnUserIconUrl.
            this.UserDisplayName = PocketDevStats.GetStatString("username_sadfkjahsdflk", systemProvider);

            this.UserProfileImageKey = PocketDevStats.GetStatString("profileimg_sdfkjhkdjsfhdf", systemProvider);

            // With no stored key, UserProfileImage stays null and no asset is requested.
            if (this.UserProfileImageKey != null)
            {
                this.UserProfileImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(UserProfileImageKey);
            }
        }
        
        async Task DoLoadingStuffAsync()
        {
            await this.getLocalStat("username_sadfkjahsdflk");

            await this.getLocalStat("profileimg_sdfkjhkdjsfhdf");
        }

        public async Task getLocalStat(string settingName)
        {
            this.UserDisplayName = PocketDevStats.GetStatString(settingName, this.systemProvider);
        }

        public void HandleRenameDisplayNameClick(object src, ScreenLocationClickedArgs args)
        {
            // The returned task is not awaited, so this handler returns at HandleRename's first
            // await and nothing here observes its exceptions.
            this.HandleRename(this.UserDisplayName);
        }

        async Task HandleRename(string name)
        {
            IScreenKeyboardSystem screenKeyboard = this.systemProvider.GetSystem<IScreenKeyboardSystem>();

            // The current name is passed in so the keyboard opens pre-filled with it.
            ScreenInputResult result = await screenKeyboard.ShowScreenKeyboard("What is your new name", "Profile Name", name, ScreenInputType.Name);

            // On a failed or cancelled input, neither the name nor the saved stat changes.
            if (result.WasSuccess)
            {
                // The property update and the saved stat are in one registered action, so they are
                // applied together when the threading system runs it.
                this.systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
                {
                    this.UserDisplayName = result.Result;

                    PocketDevStats.SetStat("username_sadfkjahsdflk", this.UserDisplayName, this.systemProvider);
                }));
            }
        }

        public void HandleChangeIconUrlClick(object src, ScreenLocationClickedArgs args)
        {
            // The picker gets this model as DataContext so its "ProfileTextures" binding resolves.
            ProfileImagePickerModel model = new ProfileImagePickerModel(this.systemProvider);

            ProfileImagePicker picker = new ProfileImagePicker(model, systemProvider);

            picker.DataContext = model;

            // Code 68 must match the check in TransitionReturnedWithIntentResult, or the picked
            // image is ignored.
            TransitionIntent intent = new TransitionIntent(68, null);

            screenManager.TransitionToNewScreenForControl(picker, null, null, intent);
        }

        void SetDisplayIconBasedOnUserIconUrl(string newIconUrl)
        {
            // The stat is saved under the same key the constructor reads, so the chosen image is
            // reloaded next time.
            this.UserProfileImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(newIconUrl);

            PocketDevStats.SetStat("profileimg_sdfkjhkdjsfhdf", newIconUrl, this.systemProvider);
        }

        async Task HandleNewDisplayIconPicked(string specialName)
        {
            this.threadSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() => { this.SetDisplayIconBasedOnUserIconUrl(specialName); }));
            
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // Any other intent code, or a result other than Success, is ignored. ResultValue is
            // cast to string because the picker stores a SpecialName in it.
            if (intent.IntCode == 68 && intent.IntentResult == TransitionIntentResult.Success)
            {
                this.HandleNewDisplayIconPicked((string)intent.ResultValue);
            }
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // Only the screen manager is kept; the incoming intent is not used.
            this.screenManager = screenManager;
        }
        
    }
}
