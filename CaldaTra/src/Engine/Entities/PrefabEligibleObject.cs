/*
 * Base object carrying two serialized prefab links: a handle to the PrefabWrapper root this object
 * belongs to and an untyped handle to its parent twin prefab instance. Both are registered in
 * InitializeProperties with null defaults, and the public accessors read and write through them
 * afterwards. PrefabPropertyModification has no members beyond its constructor.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Entities
{
    /// <summary>
    /// An object of this type can safely be made a part of a prefab root or prefab instance root
    /// </summary>
    public class PrefabEligibleObject : BaseObject
    {
        /// <summary>
        /// Property key under which the prefab root handle is stored.
        /// </summary>
        public const string PropertyNamePrefabRoot = "PrefabbablePrefabRoot";
        private PropertyMetadata<ObjectHandle<PrefabWrapper>> PrefabRootMetadata;
        private Property<ObjectHandle<PrefabWrapper>> PrefabRootProperty;
        public ObjectHandle<PrefabWrapper> PrefabRoot
        {
            get => PrefabRootProperty.Value;
            set => PrefabRootProperty.Value = value;
        }

        /// <summary>
        /// Property key for the parent twin instance handle, stored as an untyped ObjectHandle.
        /// </summary>
        public const string PropertyNameParentTwinPrefabInstance = "PrefabbableParentTwinPrefabInstance";
        private PropertyMetadata<ObjectHandle> ParentTwinPrefabInstanceMetadata;
        private Property<ObjectHandle> ParentTwinPrefabInstanceProperty;
        public ObjectHandle ParentTwinPrefabInstance
        {
            get => ParentTwinPrefabInstanceProperty.Value;
            set => ParentTwinPrefabInstanceProperty.Value = value;
        }

        public PrefabEligibleObject(ISystemProvider systemProvider) : base(systemProvider)
        { }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Both properties default to null, so a new object has no prefab root and no parent
            // twin.
            PrefabRootMetadata = CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyNamePrefabRoot, "category", "description", true, string.Empty, null);
            PrefabRootProperty = GetProperty(PrefabRootMetadata);
            ParentTwinPrefabInstanceMetadata = CreateProperty<ObjectHandle>(PropertyNameParentTwinPrefabInstance, "category", "description", true, string.Empty, null);
            ParentTwinPrefabInstanceProperty = GetProperty(ParentTwinPrefabInstanceMetadata);
        }
    }

    /// <summary>
    /// Wrapper class for properties that were modified on the root of a prefab instance
    /// </summary>
    public class PrefabPropertyModification
    {
        /// <summary>
        /// Holds no data; only the parameterless constructor is shown.
        /// </summary>
        public PrefabPropertyModification()
        {
        }
    }
}
