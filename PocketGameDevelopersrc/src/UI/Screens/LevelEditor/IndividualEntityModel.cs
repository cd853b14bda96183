/*
 * Holds one entry of an entity picker: a prefab handle, the animation to preview and a title. Each
 * raises a change notification when set, so bound views refresh. Clicking the entry hands it back
 * to the owning EntityPickerModel, and CreateEntityInstance turns the stored prefab into a live
 * entity. A second constructor makes a placeholder entry titled "NONE" that carries no prefab,
 * animation or game.
 */
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    public class IndividualEntityModel : BasePropertyChangeNotifier
    {
        public ISystemProvider LoadedGame { get; private set; }

        ObjectHandle<PrefabWrapper> entityPrefab;
        public ObjectHandle<PrefabWrapper> EntityPrefab
        {
            get { return entityPrefab; }
            set
            {
                entityPrefab = value;
                NotifyPropertyChange(nameof(EntityPrefab));
            }
        }

        ObjectHandle<SpriteAnimation> animationToPlay;
        public ObjectHandle<SpriteAnimation> AnimationToPlay
        {
            get { return animationToPlay; }
            // Private setter, so only the constructor assigns the animation.
            private set
            {
                animationToPlay = value;
                NotifyPropertyChange(nameof(AnimationToPlay));

            }
        }

        string selectionTitle;
        public string SelectionTitle
        {
            get { return selectionTitle; }
            set
            {
                selectionTitle = value;
                NotifyPropertyChange(nameof(SelectionTitle));
            }
        }

        public bool dummyfornull;

        EntityPickerModel ParentVM;
        /// <summary>
        /// Assigning through the properties rather than the fields makes each value raise its
        /// change notification during construction.
        /// </summary>
        public IndividualEntityModel(ObjectHandle<PrefabWrapper> entityPrefab, EntityPickerModel parentVM, ObjectHandle<SpriteAnimation> animationToPlay, string selectionTitle, ISystemProvider loadedGame)
        {
            this.LoadedGame = loadedGame;
            ParentVM = parentVM;

            IAssetCacheSystem assets = loadedGame.GetSystem<IAssetCacheSystem>();

            EntityPrefab = entityPrefab;

            AnimationToPlay = animationToPlay;

            SelectionTitle = selectionTitle;
        }

        /// <summary>
        /// Forwards the click to the parent picker with this entry as the argument; the sender and
        /// click arguments are not used.
        /// </summary>
        public void Select(object Sender, ScreenLocationClickedArgs e)
        {
            ParentVM.OnEntitySelectedHandler(this);
        }

        /// <summary>
        /// Placeholder entry: LoadedGame, EntityPrefab and AnimationToPlay stay null, so
        /// CreateEntityInstance needs an entry built with the other constructor.
        /// </summary>
        public IndividualEntityModel(bool dummyfornull, EntityPickerModel parentVM)
        {
            this.ParentVM = parentVM;
            this.dummyfornull = dummyfornull;
            SelectionTitle = "NONE";
        }


        //Non-MVVM
        public ObjectHandle<EntityBase> CreateEntityInstance(out PrefabWrapper instancePrefab)
        {

            // Instantiates a fresh copy of the project prefab through the loaded game's asset
            // cache; EntityPrefab and LoadedGame must both be set.
            var prefabInstance = LoadedGame.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(EntityPrefab.Ref);

            // The handle comes from the asset cache of the system provider that the new instance's
            // base object originates from, not from LoadedGame, and is cast to an entity handle.
            // The prefab instance goes out through instancePrefab, so callers get both.
            var handleToEntity = (ObjectHandle<EntityBase>)prefabInstance.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(
                            prefabInstance.WrappedObject.BaseRef
                            );

            instancePrefab = prefabInstance;
            return handleToEntity;
        }
    }
}
