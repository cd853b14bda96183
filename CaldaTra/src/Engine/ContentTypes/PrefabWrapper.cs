/*
 * Stores the prefab bookkeeping for one object as five engine properties: a handle to the wrapped
 * object, a handle to a parent prefab wrapper, the ids of removed components, a list of property
 * modifications and handles to all contained prefabbed objects. InitializeProperties registers
 * each property under its name constant. It keeps both the returned metadata and the matching
 * Property instance in paired fields. The public accessors read and write only through those
 * cached Property fields, so they work only after InitializeProperties has run. ToString gives a
 * short summary of the wrapper for display.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.ContentTypes;

public class PrefabWrapper : BaseObject
{
    /// <summary>
    /// Each name constant is the key passed to CreateProperty, and the two fields after it hold
    /// what that registration returned for the same key.
    /// </summary>
    public const string PropertyNameWrappedObject = "PrefabWrappedObject";
    PropertyMetadata<ObjectHandle> WrappedObjectMetadata;
    Property<ObjectHandle> WrappedObjectProperty;
    public const string PropertyNameParentPrefab = "PrefabWrapperParentPrefab";
    PropertyMetadata<ObjectHandle<PrefabWrapper>> ParentPrefabMetadata;
    Property<ObjectHandle<PrefabWrapper>> ParentPrefabProperty;
    public const string PropertyNameRemovedComponentIds = "PrefabWrapperRemovedComponentIds";
    PropertyMetadata<List<ulong>> RemovedComponentIdsMetadata;
    Property<List<ulong>> RemovedComponentIdsProperty;
    public const string PropertyNamePropertyModifications = "PrefabWrapperPropertyModifications";
    PropertyMetadata<List<PrefabPropertyModification>> PropertyModificationsMetadata;
    Property<List<PrefabPropertyModification>> PropertyModificationsProperty;

    public const string PropertyNameAllContainedPrefabbedObjects = "PrefabWrapperAllContainedPrefabbedObjects";
    PropertyMetadata<List<ObjectHandle>> AllContainedPrefabbedObjectsMetadata;
    Property<List<ObjectHandle>> AllContainedPrefabbedObjectsProperty;
    
    /// <summary>
    /// Like the other four accessors, this reads the cached Property field directly, so it works
    /// only once InitializeProperties has assigned that field.
    /// </summary>
    public ObjectHandle WrappedObject
    {
        get
        {
            return WrappedObjectProperty.Value;
        }
        set
        {
            WrappedObjectProperty.Value = value;
        }
    }
    
    public ObjectHandle<PrefabWrapper> ParentPrefab
    {
        get
        {
            return ParentPrefabProperty.Value;
        }
        set
        {
            ParentPrefabProperty.Value = value;
        }
    }
    
    public List<ulong> RemovedComponentIds
    {
        get
        {
            return RemovedComponentIdsProperty.Value;
        }
        set
        {
            RemovedComponentIdsProperty.Value = value;
        }
    }
    
    public List<PrefabPropertyModification> PropertyModifications
    {
        get
        {
            return PropertyModificationsProperty.Value;
        }
        set
        {
            PropertyModificationsProperty.Value = value;
        }
    }
    
    public List<ObjectHandle> AllContainedPrefabbedObjects
    {
        get
        {
            return AllContainedPrefabbedObjectsProperty.Value;
        }
        set
        {
            AllContainedPrefabbedObjectsProperty.Value = value;
        }
    }
    
    public PrefabWrapper(ISystemProvider systemProvider)
        : base(systemProvider) { }
    /// <summary>
    /// The assignment goes through the WrappedObject accessor, so the Property fields must already
    /// exist when this constructor body runs.
    /// </summary>
    public PrefabWrapper(ObjectHandle wrappedObject, ISystemProvider systemProvider)
        : base(systemProvider)
    {
        WrappedObject = wrappedObject;
    }

    public override void InitializeProperties()
    {
        // The base properties are registered first, then this class's five in a fixed order, each
        // GetProperty call taking the metadata created just before it.
        base.InitializeProperties();

        WrappedObjectMetadata = CreateProperty(PropertyNameWrappedObject, 
            "category", 
            "description", 
            true, 
            string.Empty, 
            default(ObjectHandle));
        WrappedObjectProperty = GetProperty(WrappedObjectMetadata);
        
        ParentPrefabMetadata = CreateProperty(PropertyNameParentPrefab, 
            "category", 
            "description", 
            true, 
            string.Empty, 
            default(ObjectHandle<PrefabWrapper>));
        ParentPrefabProperty = GetProperty(ParentPrefabMetadata);
        
        RemovedComponentIdsMetadata = CreateProperty(PropertyNameRemovedComponentIds, 
            "category", 
            "description", 
            true, 
            string.Empty, 
            default(List<ulong>));
        RemovedComponentIdsProperty = GetProperty(RemovedComponentIdsMetadata);
        
        PropertyModificationsMetadata = CreateProperty(PropertyNamePropertyModifications, 
            "category", 
            "description", 
            true, 
            string.Empty, 
            default(List<PrefabPropertyModification>));
        PropertyModificationsProperty = GetProperty(PropertyModificationsMetadata);
        
        AllContainedPrefabbedObjectsMetadata = CreateProperty(PropertyNameAllContainedPrefabbedObjects, 
            "category", 
            "description", 
            true, 
            string.Empty, 
            default(List<ObjectHandle>));
        AllContainedPrefabbedObjectsProperty = GetProperty(AllContainedPrefabbedObjectsMetadata);

        // The metadata gives each list property a null default, and these empty lists replace it.
        // ToString and callers can then read Count or add items on a new wrapper without a null
        // check.
        PropertyModifications = new List<PrefabPropertyModification>();
        RemovedComponentIds = new List<ulong>();
        AllContainedPrefabbedObjects = new List<ObjectHandle>();
    }

    /// <summary>
    /// A missing handle prints as -1. For example, a wrapper whose wrapped object has id 5, with no
    /// parent prefab, two removed components and no modifications, gives "W: 5 PP: -1 Rmvd: 2 Mods:
    /// 0".
    /// </summary>
    public override string ToString()
    {
        return string.Format("W: {0} PP: {1} Rmvd: {2} Mods: {3}", 
            WrappedObject == null ? "-1" : WrappedObject.SerializedReferenceId.ToString(), 
            ParentPrefab == null ? "-1" : ParentPrefab.SerializedReferenceId.ToString() ?? "",
            RemovedComponentIds.Count,
            PropertyModifications.Count);
    }
}
