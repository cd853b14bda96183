/*
 * Backs a screen that picks a prefab entity from the loaded game. The constructor builds the list:
 * a leading cancel entry, then one entry for each prefab that is the first asset of its asset
 * group, whose name differs from the owning entity's and whose asset id is not in the
 * deleted-assets folder, each paired with its default sprite animation. TransitionedToWithIntent
 * must run before any selection, because it supplies the intent and screen manager that
 * OnEntitySelectedHandler fills in and returns through.
 */
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.Structures;
using System;
using CaldaTra.Engine.Referencing;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class EntityPickerModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// Used by loadAllPrefabs to keep the entity being edited out of its own picker, so it is
        /// assigned before that call.
        /// </summary>
        EntityBase owningEntity;

        NotifyingList<IndividualEntityModel> allPrefabs;
        public NotifyingList<IndividualEntityModel> AllPrefabs { get { return allPrefabs; } set { allPrefabs = value; NotifyPropertyChange("AllPrefabs"); } }


        ObjectHandle<SpriteAnimation> animationToPlay;
        public ObjectHandle<SpriteAnimation> AnimationToPlay { get { return animationToPlay; } private set { animationToPlay = value; NotifyPropertyChange("AnimationToPlay"); } }

        string selectionTitle;
        public string SelectionTitle { get { return selectionTitle; } set { selectionTitle = value; NotifyPropertyChange("SelectionTitle"); } }

        ISystemProvider systemProvider;
        ISystemProvider loadedGame;

        /// <summary>
        /// Both stay null until TransitionedToWithIntent is called.
        /// </summary>
        TransitionIntent Sourceintent;
        ScreenManager ScreenManager;
        public EntityPickerModel(string selectionTitle, EntityBase owningEntity, ISystemProvider loadedGame, ISystemProvider systemProvider)
        {
            this.loadedGame = loadedGame;
            this.owningEntity = owningEntity;
            this.systemProvider = systemProvider;
            allPrefabs = new NotifyingList<IndividualEntityModel>();
            List<ObjectHandle<PrefabWrapper>> prefabs = loadAllPrefabs(loadedGame);


            //Allows you to load all prefabs except the deleted ones
            GamePrefabTool tool = loadedGame.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<GamePrefabTool>();
            FolderToolMetaDataModel deletedFolder = tool.getOrMakeDeletedAssetsFolder();
            tool.DisposeTool();
            // The tool is disposed before this point, but the id set taken from the folder model
            // is kept and read in the loop below.
            HashSet<ulong> assetIdsToRemove = deletedFolder.assetlist;

            // The first entry, built with the flag set, stands for choosing nothing; selecting it
            // returns a Canceled result.
            IndividualEntityModel nulltransiton = new IndividualEntityModel(true, this);
            allPrefabs.Add(nulltransiton);

            foreach (ObjectHandle<PrefabWrapper> handle in prefabs)
            {
                EntityBase entity = handle.Ref.WrappedObject.BaseRef as EntityBase;
                if (!assetIdsToRemove.Contains(entity.SerializedAssetId)) //check if the id is in the bin - if it is, we don't want to load this object
                {
                    // Each entry gets its own new instance of the default animation handle,
                    // requested from the cache of the provider the animation came from.
                    ObjectHandle<SpriteAnimation> animation = entity.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation.Ref.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<SpriteAnimation>(entity.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation);
                    // The entity's ToString text is both the display name here and the value
                    // compared with the owning entity in loadAllPrefabs.
                    String friendlyName = entity.ToString();
                    allPrefabs.Add(new IndividualEntityModel(handle, this, animation, friendlyName, loadedGame));
                }
            }


                this.selectionTitle = selectionTitle;
        }

        public void OnEntitySelectedHandler(IndividualEntityModel selectedModel)
        {
            // dummyfornull marks the cancel entry. Its result is Canceled with a null value, not
            // Success.
            if (selectedModel.dummyfornull)
            {
                Sourceintent.IntentResult = TransitionIntentResult.Canceled;
                Sourceintent.ResultValue = null;
                ScreenManager.TransitionBackReturningIntent(null, null, Sourceintent);
            }
            else
            {

                // The result value is the PrefabWrapper object itself, not its handle.
                PrefabWrapper objectToReturn = selectedModel.EntityPrefab.Ref;
                Sourceintent.IntentResult = TransitionIntentResult.Success;
                Sourceintent.ResultValue = objectToReturn;
                ScreenManager.TransitionBackReturningIntent(null, null, Sourceintent);
            }
        }

        List<ObjectHandle<PrefabWrapper>> loadAllPrefabs(ISystemProvider LoadedGameEngine)
        {
            IAssetCacheSystem cache = LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            HashSet<ulong> assetIds = cache.AllAssetIdsOfType<PrefabWrapper>();
            var prefabs = new List<ObjectHandle<PrefabWrapper>>();
            foreach (ulong uintId in assetIds)
            {
                // Only the first asset of each group is loaded: for a group listing ids 7 then 9,
                // id 7 passes the IndexOf == 0 test and id 9 is skipped.
                ulong groupId = cache.AssetGroupIdForAsset(uintId);
                List<ulong> assetlist = cache.AssetsInAssetGroup(groupId);
                if (assetlist.IndexOf(uintId) == 0)
                {
                    ObjectHandle<PrefabWrapper> prefab = cache.LoadObject<PrefabWrapper>(uintId);
                    EntityBase entity = prefab.Ref.WrappedObject.BaseRef as EntityBase;
                    // Prefabs are compared with the owning entity by their ToString text, so any
                    // prefab whose text matches is left out as well.
                    if (!String.Equals(entity.ToString(), owningEntity.ToString()))
                    {
                        prefabs.Add(prefab);
                    }
                }
            }
            return prefabs;
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
         
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // Stores the intent and screen manager that OnEntitySelectedHandler later fills in and
            // returns through.
            Sourceintent = intent;
            ScreenManager = screenManager;
        }
    }
}
