/*
 * Base for entity components that registers two properties through the property system: a handle
 * to the owning entity, and a ushort Tag defaulting to 0. It also offers empty lifecycle hooks for
 * subclasses. InitializeProperties must run before EntityHandle or Tag are read, since their
 * backing fields are null until then.
 */
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Entities
{
    public class ComponentBase : PrefabEligibleObject
    {
        //Place: Properties
        //Place: Component Properties Static
        private Property<ObjectHandle<EntityBase>> entityHandleProperty;

        public const string PropertyNameTag = "ComponentBase_Tag";
        private PropertyMetadata<ushort> TagMetadata;
        private Property<ushort> TagProperty;



        //Place: Component Properties Dynamic
        public ObjectHandle<EntityBase> EntityHandle
        {
            get
            {
                return entityHandleProperty.Value;
            }
        }

        public ushort Tag
        {
            get
            {
                return TagProperty.Value;
            }
            set
            {
                TagProperty.Value = value;
            }
        }

        public ComponentBase(ISystemProvider systemProvider)
            : base(systemProvider)
        {
            
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Only the property is kept for EntityHandle; its default is a null handle, so
            // EntityHandle reads null until OnAdded runs.
            this.entityHandleProperty = GetProperty(CreateProperty("EntityHandle", "ComponentBase", "", true, string.Empty, (ObjectHandle<EntityBase>)null));

            TagMetadata = CreateProperty<ushort>(PropertyNameTag, "category", "description", true, 0);
            TagProperty = GetProperty(TagMetadata);
        }

        //Place: On Added to Entity
        public virtual void OnAdded(EntityBase Entity)
        {
            // Wraps the entity in a handle from the asset cache; overrides must call this base
            // method, or EntityHandle keeps its null default.
            entityHandleProperty.Value = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(Entity);
        }

        //Place: OnEntityAdded
        public virtual void OnEntityAdded()
        {
        }

        public virtual void OnRegistered(EntityBase Entity)
        {
        }

        public virtual void OnEntityRemoved()
        {
        }

        public virtual void OnEntityAwake()
        {
        }
    }
}
