/*
 * Backs the sprite editor's settings panel, which exports the entity's animations, toggles onion
 * skin and pixel grid through the ClickableImagePanelModel, and locks the sprite to the signed-in
 * user. The constructor resolves the cloud, threading and asset systems, starts a cloud user
 * lookup, and captures the entity's animation list and its initial lock icon and text from a
 * SpriteAnimationTool fetched for the entity. Each click handler first sets CurrentTooltip to its
 * entry in toolTips. UserID and IsLoggedIn are written only by actions registered with the
 * threading sync system, so until one of those actions runs UserID is null and LockSpriteClicked
 * shows the login popup.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.Authentication;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Animation;
using Microsoft.Xna.Framework;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models
{
    public class SpriteEditorSettingsModel : BasePropertyChangeNotifier
    {
        #region VARIABLES / PROPERTIES
        /// <summary>
        /// Folder name that ExportSpritesClick places under the local default game location, with
        /// the game-and-entity key as the last path segment.
        /// </summary>
        public const string ExportedAssetsLocation = "ExportedAssets";

        //SystemProvider
        private ISystemProvider systemProvider;

        public EntityBase sourceEntity { get; private set; }
        /// <summary>
        /// Game engine taken from the clickable model; editor tools and game metadata come from
        /// here, while the asset cache, file and cloud systems come from systemProvider.
        /// </summary>
        ISystemProvider loadedGame;

        /// <summary>
        /// Captured once in the constructor; ExportSpritesClick exports this list rather than
        /// querying the tool again.
        /// </summary>
        private List<ObjectHandle<SpriteAnimation>> animationCollection;
        private ClickableImagePanelModel clickableImagePanelModel;


        //Cloud 
        private ICloudServiceSystem cloudService;
        private IThreadingSyncSystem threadSystem;
        private ICloudAuthentication authSystem;        
        /// <summary>
        /// ":)" marks no signed-in user (test device or failed lookup); LockSpriteClicked treats it
        /// the same as null.
        /// </summary>
        public string UserID;
        public Boolean IsLoggedIn;

        /// <summary>
        /// Loaded once in the constructor and swapped into LockState whenever the lock toggles.
        /// </summary>
        private ObjectHandle<SpriteImage> lockedIcon;
        private ObjectHandle<SpriteImage> unlockedIcon;

        #region Locking code

        private ObjectHandle<SpriteImage> lockState;
        /// <summary>
        /// Image of the LockState. If locked this is LOCKED img, if unlocked this is UNLOCKED sprite
        /// </summary>
        public ObjectHandle<SpriteImage> LockState
        {
            get
            {
                return lockState;
            }
            set
            {
                lockState = value;
                NotifyPropertyChange("LockState");
            }
        }

        private string lockString;
        /// <summary>
        /// Text of the LockState. If locked this is LOCKED, if unlocked this is UNLOCKED
        /// </summary>
        public string LockString
        {
            get
            {
                return lockString;
            }
            set
            {
                lockString = value;
                NotifyPropertyChange("LockString");
            }
        }


        #endregion

        private string currentTooltip;
        public string CurrentTooltip
        {
            get
            {
                return currentTooltip;
            }
            set
            {
                currentTooltip = value;
                NotifyPropertyChange("CurrentTooltip");
            }
        }

        /// <summary>
        /// Read by index, so order matters: 0 is export, 1 lock, 2 onion skin and 3 pixel grid,
        /// matching the handlers below.
        /// </summary>
        List<string> toolTips = new List<string>() { "When you tap the 'Save Sprite' button the sprite will be saved to your sprite library.Then when you create a new object you will be able to copy sprites from there.",
            "Locking the sprite makes it so that when you share your game, other developers are not able to save your sprites and re-use them.",
            "Onion skinning shows a semi-transparent view of the previous frame so its easier to animate. And yes I know about the bug where you can see the sprite through this screen." ,
            "The pixel grid is just how it sounds. It's a grid. You can turn it on or off. Be safe."
        };
        #endregion

        //Provide the function to call once this option is clicked
        public SpriteEditorSettingsModel(EntityBase sourceEntity, ClickableImagePanelModel clickableModel, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            loadedGame = clickableModel.LoadedGame;
            this.sourceEntity = sourceEntity;
            clickableImagePanelModel = clickableModel;

            cloudService = systemProvider.GetSystem<ICloudServiceSystem>();
            // authSystem must be set before RetrieveCloudUser runs, because the lookup calls
            // GetCurrentUser on it.
            this.authSystem = cloudService.CloudAuthentication;
            threadSystem = this.systemProvider.GetSystem<IThreadingSyncSystem>();

            
            // The returned task is not awaited, so the constructor carries on while the lookup
            // runs and the user fields fill in later.
            RetrieveCloudUser(true);

            

            //Collect all items to export so we don't lose this reference
            this.animationCollection = loadedGame.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(sourceEntity).AllAnimationsForThisEntity();


            //Lock UI
            this.lockedIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("door");
            this.unlockedIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("key");

            // A separate tool instance used only to read the lock flag; it is disposed right after
            // the icon and text are chosen.
            SpriteAnimationTool myAnimationTool = this.loadedGame.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(sourceEntity);

            if (myAnimationTool.isLockedByUser)
            {
                LockState = this.lockedIcon;
                LockString = "LOCKED";
            }
            else
            {
                LockState = this.unlockedIcon;
                LockString = "UNLOCKED";
            }
            myAnimationTool.DisposeTool();

            CurrentTooltip = toolTips[0];
        }


        #region Cloud
        /// <summary>
        /// Resolves the current cloud user; on a test device it skips the cloud call and records
        /// the not-logged-in state. Every outcome assigns the fields inside an action queued on the
        /// threading system, so they change when that system runs the action rather than on the
        /// continuation after the await.
        /// </summary>
        private async Task RetrieveCloudUser(bool loginIfFail = false)
        {
            if (this.systemProvider.GetSystem<IFileSystemAccessor>().IsTestDevice())
            {
                this.threadSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
                {
                    this.IsLoggedIn = false;
                    this.UserID = ":)";
                }));

                return;
            }

            // Asks the auth system for the last user who logged in; on success the user's Uid
            // becomes UserID.
            CloudLoginResult loginResult = await authSystem.GetCurrentUser(LoginBehavior.LoginLastUser);

            if (loginResult.WasSuccess)
            {
                this.threadSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
                {
                    this.IsLoggedIn = true;
                    this.UserID = loginResult.User.Uid;
                }));
            }
            else
            {
                this.threadSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
                {
                    this.IsLoggedIn = false;
                    this.UserID = ":)";
                }));
            }
        }


        #endregion

        #region Settings Button Action
        public void ExportButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button thisButton = (Button)sender;
            // Pressed look for the export button; the click handler restores the white background
            // and style variant 3.
            thisButton.BackgroundSkinColor = new Color(57, 65, 75);
            thisButton.UIStyleVariant = 2;
        }

        /// <summary>
        /// Refuses with a popup when the tool is flagged as imported from the store or locked by a
        /// user, checked in that order. Otherwise it swaps the button icon to a check image and
        /// writes animationCollection to the export folder.
        /// </summary>
        public void ExportSpritesClick(object src, ScreenLocationClickedArgs args)
        {
            CurrentTooltip = toolTips[0];

            Button thisButton = (Button)src;

            SpriteAnimationTool myAnimationTool = this.loadedGame.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(sourceEntity);

            //See if we are allowed to export spites from this tool
            if (myAnimationTool.isImportedFromStore)
            {
                GenericPopupWindow popUpWindow = new GenericPopupWindow("You can't export this asset because it's from the store. I know that sucks if you did a bunch of cool edits to the sprite, this is only temporary. We will figure out a better system soon.", "guide", systemProvider);
                thisButton.ScreenManager.Ref.TransitionToNewScreenForControl(popUpWindow);
                return;
            }

            if (myAnimationTool.isLockedByUser)
            {
                GenericPopupWindow popUpWindow = new GenericPopupWindow("This sprite is locked by the creator. You can't export it.", "door", systemProvider);
                thisButton.ScreenManager.Ref.TransitionToNewScreenForControl(popUpWindow);
                return;
            }

            myAnimationTool.DisposeTool();

            //Change seeting button to be a checkmark icon
            SpriteImagePanel mySetIcon = (SpriteImagePanel)thisButton.Children[0];
            thisButton.UIStyleVariant = 3;
            thisButton.BackgroundSkinColor = Color.White;

            // The icon replaced is the button's first child, cast to SpriteImagePanel above, so
            // the button must be built with that panel as its first child.
            ObjectHandle<SpriteImage> saveDiskImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("saveDiskCheck");
            mySetIcon.SpriteImage = saveDiskImage;


            IGameMetadataSystem myGameMetaData = this.loadedGame.GetSystem<IGameMetadataSystem>();
            // Key joining the game id and the entity asset id, e.g. game id G1 and asset id 42
            // give "G1_42"; it names both the export folder and the exported collection.
            string keyFinalProjects = myGameMetaData.UniqueGameId + "_" + this.sourceEntity.SerializedAssetId;

            string exportPath = systemProvider.GetSystem<IFilePathSystem>().DefaultGameLocation(FileDriveType.Local);
            // Example: with default location D the path becomes D/ExportedAssets/G1_42.
            exportPath = Path.Combine(exportPath, ExportedAssetsLocation, keyFinalProjects);
            SpriteAnimationExporterImporter.ExportSpriteAnimationCollectionDataToLocation(animationCollection, keyFinalProjects, exportPath, systemProvider);
        }

        public void ToggleOnionSkinTool(object src, ScreenLocationClickedArgs args)
        {
            CurrentTooltip = toolTips[2];
            Button thisButton = (Button)src;
            thisButton.BackgroundSkinColor = Color.White;
            thisButton.UIStyleVariant = 3;
            // The actual toggling lives in the clickable image panel model; this handler only
            // updates the tooltip and the button style.
            this.clickableImagePanelModel.toggleOnionSkin(src, args);
        }
        public void TogglePixelGrid(object src, ScreenLocationClickedArgs args)
        {
            CurrentTooltip = toolTips[3];
            Button thisButton = (Button)src;
            thisButton.BackgroundSkinColor = Color.White;
            thisButton.UIStyleVariant = 3;
            // Same pattern as onion skin: tooltip and style here, grid visibility in the panel
            // model.
            this.clickableImagePanelModel.TogglePixelGridVisiblity(src, args);
        }

        #region Lock Sprite Functions
        /// <summary>
        /// Needs a known UserID. When the tool already names an owner other than this user it
        /// refuses; otherwise it flips the lock.
        /// </summary>
        public void LockSpriteClicked(object src, ScreenLocationClickedArgs args)
        {
            CurrentTooltip = toolTips[1];
            Button thisButton = (Button)src;

            if (this.UserID == null || this.UserID == ":)")
            {
                string lockMessage = "You aren't logged in so we can't verify who you are. You have to be logged in so we can hook the sprite to your account.";

                GenericPopupWindow popUpWindow = new GenericPopupWindow(lockMessage, "guide", systemProvider);
                thisButton.ScreenManager.Ref.TransitionToNewScreenForControl(popUpWindow);
            }
            else
            {
                //Switch state
                SpriteAnimationTool myAnimationTool = this.loadedGame.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(sourceEntity);

                // A null owningUser lets any logged-in user lock or unlock.
                if (myAnimationTool.owningUser != null && this.UserID != myAnimationTool.owningUser)
                {
                    string lockMessage = "You are not the owner of this sprite so you can't unlock it.";

                    GenericPopupWindow popUpWindow = new GenericPopupWindow(lockMessage, "guide", systemProvider);
                    thisButton.ScreenManager.Ref.TransitionToNewScreenForControl(popUpWindow);
                    return;
                }

                if (myAnimationTool.isLockedByUser)
                {
                    // Unlocking leaves owningUser in place, so only the same user can lock it
                    // again.
                    myAnimationTool.isLockedByUser = false;

                    LockState = this.unlockedIcon;
                    LockString = "UNLOCKED";
                }
                else if (myAnimationTool.isLockedByUser == false)
                {
                    myAnimationTool.isLockedByUser = true;
                    // Locking records the current user as owner, which later blocks other users
                    // from unlocking.
                    myAnimationTool.owningUser = this.UserID;

                    LockState = this.lockedIcon;
                    LockString = "LOCKED";
                }


                // Disposed after the lock flag and owner are changed; the shown code does not save
                // them through any other call.
                myAnimationTool.DisposeTool();



                //Update UI
                thisButton.UIStyleVariant = 3;
                thisButton.BackgroundSkinColor = Color.White;

            }

            
        }
        #endregion

        #endregion
    }
}
