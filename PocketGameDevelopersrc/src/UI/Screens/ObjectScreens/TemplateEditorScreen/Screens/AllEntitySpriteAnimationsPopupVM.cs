/*
 * Supplies the data for the sprite animation picker, which is a title plus a notifying list of
 * animation models read from the loaded game's engine. One constructor gathers animations across
 * all prefabs and skips entities found in the prefab tool's deleted-assets folder. The other
 * constructor takes one given entity's animations. TransitionedToWithIntent must run first,
 * because it stores the screen manager and the incoming intent. A later click on an entry fills
 * that intent with the chosen animation and transitions back with it.
 */
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class AllEntitySpriteAnimationsPopupVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        ScreenManager ScreenManager;

        TransitionIntent SourceIntent;

        ISystemProvider systemProvider;
        /// <summary>
        /// Assets and tools are all read from this provider, while systemProvider is stored
        /// separately.
        /// </summary>
        ISystemProvider LoadedGameEngine;

        public NotifyingList<SpriteAnimationImageModel> Animations { get => animations; set { animations = value; NotifyPropertyChange("Animations"); } }
        /// <summary>
        /// The getter always adds a prefix to the stored text, so setting "Player" reads back as
        /// "Choose an animation for Player".
        /// </summary>
        public string SelectionTitle { get => "Choose an animation for " + selectionTitle; set { selectionTitle = value; NotifyPropertyChange("SelectionTitle"); } }


        NotifyingList<SpriteAnimationImageModel> animations;
        string selectionTitle;

        public AllEntitySpriteAnimationsPopupVM(string selectionTitle, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            SelectionTitle = selectionTitle;
            this.systemProvider = systemProvider;
            LoadedGameEngine = loadedGameEngine;


            IAssetCacheSystem loadedGameCache = LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            IEditorToolsSystem loadedToolSystem = LoadedGameEngine.GetSystem<IEditorToolsSystem>();

            GamePrefabTool PrefabTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<GamePrefabTool>();


            // These are the asset ids in the prefab tool's deleted-assets folder, which the tool
            // fetches or creates. Entities listed there are left out below.
            List<ulong> AllDeletedAssets = new List<ulong>();
            FolderToolMetaDataModel DeletedToolFolder = PrefabTool.getOrMakeDeletedAssetsFolder();
            AllDeletedAssets.AddRange(DeletedToolFolder.assetlist);

            Animations = new NotifyingList<SpriteAnimationImageModel>();

            List<ObjectHandle<SpriteAnimation>> AllAnimations = new List<ObjectHandle<SpriteAnimation>>();
            HashSet<ulong> PrefabAssetIDs = loadedGameCache.AllAssetIdsOfType<PrefabWrapper>();
            foreach (ulong id in PrefabAssetIDs)
            {
                ulong assetgid = loadedGameCache.AssetGroupIdForAsset(id);
                List<ulong> allassetids = loadedGameCache.AssetsInAssetGroup(assetgid);
                int indexofcurrentassetid = allassetids.IndexOf(id);
                // Only the first asset of each asset group is treated as the prefab entry. An id
                // at index 0 passes; an id later in its group is skipped, and an id missing from
                // it gets -1 and is skipped as well.
                if (indexofcurrentassetid == 0)
                {
                    PrefabWrapper wrapper = loadedGameCache.LoadObject<PrefabWrapper>(id).Ref;
                    // The as cast gives null when the wrapped object is not an EntityBase, and the
                    // next line then throws NullReferenceException.
                    EntityBase item = wrapper.WrappedObject.BaseRef as EntityBase;
                    ulong entityassetid = item.SerializedAssetId;
                    // Deleted entities are matched on the entity's SerializedAssetId, not on the
                    // prefab wrapper's id.
                    if (!AllDeletedAssets.Contains(entityassetid))
                    {
                        // Each entity's animations are appended to the same list, in the order the
                        // id set yields the prefabs.
                        AllAnimations = loadedToolSystem.GetToolWithAssetState<SpriteAnimationTool>(item).AllAnimationsForThisEntity();

                        foreach (ObjectHandle<SpriteAnimation> anim in AllAnimations)
                        {
                            Animations.Add(new SpriteAnimationImageModel(anim, LoadedGameEngine, this));

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Lists only the given entity's animations. No prefab scan and no deleted-folder filtering
        /// happen here.
        /// </summary>
        public AllEntitySpriteAnimationsPopupVM(string selectionTitle, EntityBase entity, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            SelectionTitle = selectionTitle;
            this.systemProvider = systemProvider;
            LoadedGameEngine = loadedGameEngine;

            Animations = new NotifyingList<SpriteAnimationImageModel>();

            List<ObjectHandle<SpriteAnimation>> AllAnimations = new List<ObjectHandle<SpriteAnimation>>();


            SpriteAnimationTool SpriteAnimationTool = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(entity);


            AllAnimations = SpriteAnimationTool.AllAnimationsForThisEntity();

            foreach (ObjectHandle<SpriteAnimation> anim in AllAnimations)
            {
                Animations.Add(new SpriteAnimationImageModel(anim, LoadedGameEngine, this));
            }
        }

        /// <summary>
        /// ScreenManager and SourceIntent are assigned only in TransitionedToWithIntent, so that
        /// method must have run first. The stored result is the SpriteAnimation taken from the
        /// handle through Ref, not the handle itself.
        /// </summary>
        public void RootButton_ButtonClicked(object sender, SpriteAnimationImageModel vm)
        {
            SourceIntent.IntentResult = TransitionIntentResult.Success;
            SourceIntent.ResultValue = vm.AnimationToPlay.Ref;



            ScreenManager.TransitionBackReturningIntent(null, null, SourceIntent, true);



        }




        /// <summary>
        /// Keeps the manager and the intent so that a later entry click can fill in the intent and
        /// return it.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.ScreenManager = screenManager;
            SourceIntent = intent;

        }


        /// <summary>
        /// Nothing is done when another screen returns to this one.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {

        }
    }
}
