/*
 * Backs the game-template picker screen. When the screen manager transitions here, it builds one
 * entry per template from the static template table, skipping two pack names, and exposes the list
 * and the current selection as notifying properties for data binding. Clicking an entry makes it
 * the single highlighted selection and copies its name, description and image into the selection
 * properties. Confirm and cancel write a result onto the intent stored at transition time and
 * navigate back. The default-objects flag is kept in the local setting useDefaultObjectsBool: the
 * constructor reads it and each toggle rewrites it.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    public class GameTemplatePickerModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        #region Private Member Variables

        /// <summary>
        /// Mirrors the persisted useDefaultObjectsBool setting; it is passed on as
        /// UseDefaultObjects when a template is confirmed.
        /// </summary>
        bool includeDefaultObjects;
        NotifyingList<GameTemplateModel> allGameTemplates;
        /// <summary>
        /// Null until the first entry is clicked; the selection handler clears its IsSelected
        /// before replacing it.
        /// </summary>
        GameTemplateModel selectedModel;

        bool templateIsSelected;
        string selectedTemplateName;
        string selectedTemplateDescription;
        ObjectHandle<SpriteImage> selectedTemplateImage;
        Rectangle selectedTemplateImageSource;

        ScreenManager screenManager;
        ISystemProvider systemProvider;
        ILogSystem log;

        /// <summary>
        /// Intent handed over by the screen manager in TransitionedToWithIntent; the confirm and
        /// cancel handlers check it for null before writing a result onto it.
        /// </summary>
        TransitionIntent sourceIntent;

        #endregion

        #region Public Notifying Properties

        public bool IncludeDefaultObjects
        {
            get { return includeDefaultObjects; }
            set { this.includeDefaultObjects = value; NotifyPropertyChange(); }
        }

        public NotifyingList<GameTemplateModel> AllGameTemplates
        {
            get { return allGameTemplates; }
            set { allGameTemplates = value; NotifyPropertyChange(); }
        }

        public GameTemplateModel SelectedModel
        {
            get { return selectedModel; }
            // Copies the entry's display data into the properties the preview panel binds to, and
            // raises a change for each. TemplateIsSelected is set to true here and nothing in this
            // class sets it back. The entry's own IsSelected flag is handled by the caller, not
            // here.
            set 
            { 
                selectedModel = value;
                this.TemplateIsSelected = true;
                this.SelectedTemplateName = selectedModel.TemplateName;
                this.SelectedTemplateDescription = selectedModel.TemplateDescription;
                this.SelectedTemplateImage = selectedModel.TemplateImage;

                NotifyPropertyChange();
            }
        }

        public bool TemplateIsSelected
        {
            get { return this.templateIsSelected; }
            set { this.templateIsSelected = value; NotifyPropertyChange(); }
        }

        public string SelectedTemplateName
        {
            get { return selectedTemplateName; }
            set { selectedTemplateName = value; NotifyPropertyChange(); }
        }

        public string SelectedTemplateDescription
        {
            get { return selectedTemplateDescription; }
            set { selectedTemplateDescription = value; NotifyPropertyChange(); }
        }

        public ObjectHandle<SpriteImage> SelectedTemplateImage
        {
            get { return selectedTemplateImage; }
            set { selectedTemplateImage = value; NotifyPropertyChange(); }
        }

        public Rectangle SelectedTemplateImageSource
        {
            get { return selectedTemplateImageSource; }
            set { selectedTemplateImageSource = value; NotifyPropertyChange(); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The description starts as a prompt, so the panel shows text before anything is picked. A
        /// missing or empty setting defaults the flag to true. Otherwise Convert.ToBoolean parses
        /// the stored text case-insensitively, so "false" gives false and "True" gives true. Any
        /// other text throws FormatException.
        /// </summary>
        public GameTemplatePickerModel(ScreenManager screenManager, ISystemProvider systemProvider)
        {
            this.screenManager = screenManager;
            this.systemProvider = systemProvider;

            this.SelectedTemplateDescription = "Choose the type of game you want to make";

            log = systemProvider.GetSystem<ILogSystem>();

            //Read defaults from the phone
            string usageKey = "useDefaultObjectsBool";
            var fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            var localSettingsString = fileSystem.GetLocalSetting(usageKey);
            if (!string.IsNullOrEmpty(localSettingsString))
            {
                this.IncludeDefaultObjects = Convert.ToBoolean(localSettingsString);
            }
            else
            {
                this.IncludeDefaultObjects = true;
            }
        }

        #endregion

        #region Public ITransitionEventDataContext Methods

        /// <summary>
        /// Runs on each transition into this screen. It stores the intent for the later confirm or
        /// cancel, then rebuilds the template list from scratch.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
        {
            this.sourceIntent = intent;
            this.PopulateGameTemplates();
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fills a fresh list before assigning it, so the bound stack panel receives the complete
        /// list through a single AllGameTemplates change.
        /// </summary>
        private void PopulateGameTemplates()
        {
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            NotifyingList<GameTemplateModel> newGameTemplates = new NotifyingList<GameTemplateModel>();
            HashSet<ulong> assetPacks = assetCache.AllAssetIdsOfType<AssetPackageItem>();

            var gameTemplates = PocketGameDeveloper.src.GameObjects.HorribleTemplateStaticClassOfDespair.GameTemplates;

            foreach (var packData in gameTemplates)
            {
                // Templates with either of these two pack names never reach the list.
                if (packData.PackFriendlyName != "GameTemplateName_UITemplate" && packData.PackFriendlyName != "GameTemplateAssetPack_RPGGame")
                {
                    GameTemplateModel modelToAdd = new GameTemplateModel(packData, systemProvider);
                    // Each entry re-raises its button's click through this event, which is how a
                    // selection reaches the model.
                    modelToAdd.GameTemplateSelected += ModelToAdd_GameTemplateSelected;
                    newGameTemplates.Add(modelToAdd);

                }
            }

            this.AllGameTemplates = newGameTemplates;
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// The sender is the entry that raised GameTemplateSelected. The previous entry is cleared
        /// first, so at most one entry is highlighted. For example, clicking A and then B leaves A
        /// false and B true.
        /// </summary>
        private void ModelToAdd_GameTemplateSelected(object sender, EventArgs e)
        {
            if (this.SelectedModel != null)
            {
                SelectedModel.IsSelected = false;
            }

            this.SelectedModel = sender as GameTemplateModel;
            this.SelectedModel.IsSelected = true;

        }

        /// <summary>
        /// Marks the intent Success and loads the asset pack named by the selected entry's
        /// AssetFriendlyName. The pack and the default-objects flag are stored as the intent's
        /// ResultValue. The screen shows the confirm button only while TemplateIsSelected is true,
        /// so SelectedModel is set by then. Navigation back happens even when no intent was stored.
        /// </summary>
        public void HandleSelectionConfirmed(object sender, EventArgs e)
        {
            if (sourceIntent != null)
            {
                sourceIntent.IntentResult = TransitionIntentResult.Success;
                AssetPackageItem chosenAssetPack = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<AssetPackageItem>(this.SelectedModel.AssetFriendlyName).Ref;
                sourceIntent.ResultValue = new GameTemplatePickerIntentReturnValue(chosenAssetPack, this.IncludeDefaultObjects);
            }

            screenManager.TransitionBackReturningIntent(null, null, this.sourceIntent, true);
        }

        /// <summary>
        /// Marks the intent Cancel if one was stored, then navigates back the same way as confirm.
        /// </summary>
        public void HandlePickerCancelled(object sender, EventArgs e)
        {
            if (sourceIntent != null)
            {
                sourceIntent.IntentResult = TransitionIntentResult.Cancel;
            }

            screenManager.TransitionBackReturningIntent(null, null, this.sourceIntent, true);
        }

        /// <summary>
        /// Writes the inverse of the current value before flipping the property, so the stored text
        /// matches the new value. For example, true writes "false" and then sets the flag to false.
        /// </summary>
        public void HandleDefaultObjectsToggled(object sender, EventArgs e)
        {
            if(this.IncludeDefaultObjects)
            {
                systemProvider.GetSystem<IFileSystemAccessor>().SetLocalSetting("useDefaultObjectsBool", "false");
            }
            else
            {
                systemProvider.GetSystem<IFileSystemAccessor>().SetLocalSetting("useDefaultObjectsBool", "true");
            }

            this.IncludeDefaultObjects = !this.IncludeDefaultObjects;
        }
        #endregion

        /// <summary>
        /// One list entry per template. Its fields are copied once in the constructor, and
        /// IsSelected drives the highlight of the matching GameTemplateButton through data binding.
        /// </summary>
        public class GameTemplateModel : BasePropertyChangeNotifier
        {
            #region Public Member Variables

            public string TemplateName { get; set; }
            public string TemplateDescription { get; set; }
            public ObjectHandle<SpriteImage> TemplateImage { get; set; }
            public Rectangle TemplateImageSource { get; set; }
            /// <summary>
            /// Holds the template's PackFriendlyName; HandleSelectionConfirmed loads the asset pack
            /// by this name.
            /// </summary>
            public string AssetFriendlyName { get; set; }

            #endregion

            #region Private Notifying Fields

            bool isSelected;

            #endregion

            #region Public Notifying Properties

            public bool IsSelected
            {
                get { return isSelected; }
                set { isSelected = value; NotifyPropertyChange(); }
            }

            #endregion

            #region Events

            public event EventHandler GameTemplateSelected;

            #endregion

            #region Constructors

            /// <summary>
            /// The name and description are copied directly. The icon is looked up in the asset
            /// cache by IconFriendlyName and kept as a handle.
            /// </summary>
            public GameTemplateModel(GameObjects.HorribleTemplateData templateData, ISystemProvider systemProvider)
            {
                this.TemplateName = templateData.TemplateName;
                this.TemplateDescription = templateData.TemplateDescription;
                this.TemplateImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(templateData.IconFriendlyName);
                this.AssetFriendlyName = templateData.PackFriendlyName;
            }
            #endregion

            #region Event Methods

            /// <summary>
            /// Bound by name from GameTemplateButton's GameTemplateSelected event. It re-raises
            /// with this entry as sender, which lets the picker model's handler cast the sender
            /// back to the entry.
            /// </summary>
            public void HandleGameTemplateSelected(object source, EventArgs args)
            {
                if (this.GameTemplateSelected != null)
                {
                    this.GameTemplateSelected(this, null);
                }
            }

            #endregion
        }

    }

    /// <summary>
    /// Result object placed on the intent's ResultValue when a template is confirmed.
    /// </summary>
    public class GameTemplatePickerIntentReturnValue
    {
        public AssetPackageItem PickedAssetPack { get; set; }
        public bool UseDefaultObjects { get; set; }

        public GameTemplatePickerIntentReturnValue(AssetPackageItem pickedAssetPack, bool useDefaultObjects)
        {
            this.PickedAssetPack = pickedAssetPack;
            this.UseDefaultObjects = useDefaultObjects;
        }
    }
}
