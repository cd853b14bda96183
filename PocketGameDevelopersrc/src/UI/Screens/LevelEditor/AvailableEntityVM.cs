using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// One object of the loaded game that the level editor can paint with: it holds the project
    /// prefab, shows the first frame of its default animation in the quick bar and, when tapped,
    /// becomes the selected object of its quick bar.
    /// </summary>
    public class AvailableEntityVM : BasePropertyChangeNotifier
    {
        QuickAccessEntityVM parentVM;
        ISystemProvider loadedGameEngine;

        public ObjectHandle<PrefabWrapper> EntityPrefab { get; private set; }

        /// <summary>
        /// The entity the prefab wraps; placement, the editors and the quick bar read it.
        /// </summary>
        public ObjectHandle<EntityBase> Entity { get; private set; }

        public string Name { get { return Entity.Ref.Name; } }

        /// <summary>
        /// The starter-pack group the object was made from, as kept by its editor tool.
        /// </summary>
        public string EntityType
        {
            get
            {
                EntityPrefabTool entityTool = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<EntityPrefabTool>(Entity.BaseRef.SerializedAssetId);
                string entityType = entityTool.GetEntityType();
                entityTool.DisposeTool();
                return entityType;
            }
        }

        ObjectHandle<SpriteImage> defaultFrame;
        public ObjectHandle<SpriteImage> DefaultFrame { get { return defaultFrame; } private set { defaultFrame = value; NotifyPropertyChange(nameof(DefaultFrame)); } }

        bool selected;
        public bool Selected { get { return selected; } set { selected = value; NotifyPropertyChange(nameof(Selected)); } }

        public AvailableEntityVM(ObjectHandle<PrefabWrapper> entityPrefab, QuickAccessEntityVM parentVM, ISystemProvider loadedGameEngine)
        {
            this.parentVM = parentVM;
            this.loadedGameEngine = loadedGameEngine;
            EntityPrefab = entityPrefab;
            Entity = loadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<EntityBase>((EntityBase)entityPrefab.Ref.WrappedObject.BaseRef);
            UpdateFrameAndAnimation();
        }

        /// <summary>
        /// Re-reads the preview after the object's sprites were edited: the first frame of the
        /// default animation, or none for an object without an animator or frames.
        /// </summary>
        public void UpdateFrameAndAnimation()
        {
            ObjectHandle<SpriteImage> frame = null;
            if (Entity.Ref.HasComponent<CSpriteAnimator>())
            {
                ObjectHandle<SpriteAnimation> animation = Entity.Ref.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation;
                if (animation != null && animation.ReferenceIsValid && animation.Ref.AnimationFrames.Count > 0)
                {
                    frame = animation.Ref.AnimationFrames[0].Ref.FrameImage;
                }
            }
            DefaultFrame = frame;
        }

        /// <summary>
        /// Tapping the object in the quick bar selects it for painting.
        /// </summary>
        public void HandleClick(object sender, ScreenLocationClickedArgs e)
        {
            parentVM.SelectEntity(this, (UIControl)sender);
        }

        //Non-MVVM
        public ObjectHandle<EntityBase> CreateEntityInstance(out PrefabWrapper instancePrefab)
        {
            // A fresh instance of the project prefab, so the placed entity can change without
            // changing the prefab asset.
            PrefabWrapper prefabInstance = loadedGameEngine.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(EntityPrefab.Ref);
            ObjectHandle<EntityBase> handleToEntity = (ObjectHandle<EntityBase>)prefabInstance.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(
                            prefabInstance.WrappedObject.BaseRef
                            );
            instancePrefab = prefabInstance;
            return handleToEntity;
        }
    }
}
