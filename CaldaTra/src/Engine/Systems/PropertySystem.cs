/*
 * Keeps a registry of property metadata keyed by property name and gives each newly registered
 * name the next numeric id. Initialize stores the analytics and log systems, which the upsert path
 * uses to build metadata and report conflicts, so Initialize must run first. Upsert either
 * registers a new entry or returns the one already stored. Merge copies in another registry's
 * entries and raises the id counter.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Engine.Systems
{
    using PropertyId = Int64;

    public class PropertySystem : IPropertySystem, ISystem, IMergeableSystem<PropertySystem>, ISerializableTransformSource<SurrogatePropertySystem>, ISerializableReferenceAsset
    {
        /// <summary>
        /// Each entry's id is the NextPropertyId value at the time its name was first upserted.
        /// Merge can replace entries with instances from another registry.
        /// </summary>
        internal Dictionary<string, PropertyMetadata> AllPropertyMetadata;

        public const long FirstPropertyId = 0;

        /// <summary>
        /// For a fresh system, the first two new names get ids 0 and 1, and this then reads 2.
        /// </summary>
        public long NextPropertyId { get; internal set; }

        private IAnalyticsSystem analytics;
        private ILogSystem Log;
        private ISystemProvider systemProvider;

        public PropertySystem()
        {
            AllPropertyMetadata = new Dictionary<string, PropertyMetadata>();

            NextPropertyId = FirstPropertyId;
        }

        public void Initialize(ISystemProvider provider)
        {
            this.analytics = provider.GetSystem<IAnalyticsSystem>();
            this.Log = provider.GetSystem<ILogSystem>();

            this.systemProvider = provider;
        }

        public void PostInitialize(ISystemProvider provider) { }

        /// <summary>
        /// Only the dictionary is cleared and NextPropertyId keeps its value, so names registered
        /// afterwards get ids past all those already handed out.
        /// </summary>
        public void ResetAllPropertyMetadata()
        {
            AllPropertyMetadata.Clear();
        }

        public PropertyMetadata<T> UpsertPropertyMetadata<T>(string name, string category, string description, bool isSerialized, string inheritancePropertyName, bool isTransient, T defaultValue)
        {
            // When the untyped overload returns null, as it does on a conflict, the cast passes
            // the null through.
            return (PropertyMetadata<T>)UpsertPropertyMetadata(typeof(T), name, category, description, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }

        public PropertyMetadata UpsertPropertyMetadata(Type propertyType, string name, string category, string description, bool isSerialized, string inheritancePropertyName, bool isTransient, Object defaultValue)
        {
            PropertyMetadata metadata = null;
            if (!AllPropertyMetadata.TryGetValue(name, out metadata))
            {
                // The counter advances only when a new name is registered, so lookups of existing
                // names never use up an id.
                metadata = PropertyMetadata.CreateWorkaroundMetadata(propertyType, name, category, description, NextPropertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue, this.analytics);
                NextPropertyId++;

                AllPropertyMetadata.Add(name, metadata);
            }
            else
            {
                // The same name with a different value type counts as a conflict: it is logged,
                // null is returned, and the stored entry stays unchanged.
                if (metadata.TypeOfProperty() != propertyType)
                {
                    this.Log.LogError($"Failed to create/retrieve metadata for name {name} existing was of type {metadata.TypeOfProperty()} and type requested was type of {propertyType}");
                    return null;
                }

                // A copy is rebuilt from the stored entry's own settings and compared with
                // Matches. The caller's category, description, flags and default are not applied
                // to the stored entry on this path.
                PropertyMetadata existing = PropertyMetadata.CreateWorkaroundMetadata(propertyType, name, metadata.Category, metadata.Description, metadata.PropertyId, metadata.IsSerialized, metadata.InheritancePropertyName, metadata.IsTransient, metadata.DefaultValue, this.analytics);
                if (!metadata.Matches(existing))
                {
                    this.Log.LogError("Failed to create/retrieve metadata, existing is {0} and attempt is {1}. Returning existing", metadata, existing);
                    return null;
                }
            }

            return metadata;
        }

        /// <summary>
        /// Builds metadata with a caller-chosen id without registering it or changing
        /// NextPropertyId.
        /// </summary>
        public PropertyMetadata ConstructPropertyMetadata(Type propertyType, string name, string category, string description, PropertyId propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, Object defaultValue)
        {
            return PropertyMetadata.CreateWorkaroundMetadata(propertyType, name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue, this.analytics);
        }

        public PropertyMetadata GetMetadataByName(string propertyName)
        {
            // The indexer throws KeyNotFoundException for an unregistered name. The generic
            // overload also throws InvalidCastException if the entry is not PropertyMetadata<T>.
            return AllPropertyMetadata[propertyName];
        }

        public PropertyMetadata<T> GetMetadataByName<T>(string propertyName)
        {
            return (PropertyMetadata<T>)AllPropertyMetadata[propertyName];
        }

        public ulong SerializedAssetId { get; set; }

        //Merge two property systems together
        public void Merge(PropertySystem mergeWith) 
        {
            // Entries from mergeWith overwrite same-named ones. The same instances are stored, so
            // setting IsSerialized here also changes them inside mergeWith.
            foreach (var existingKv in mergeWith.AllPropertyMetadata.Values)
            {
                string propertyName = existingKv.Name;
                // The direction, transformation, property-bag mapping and logical-tree names in
                // these three branches are forced to serialize. Every other entry keeps its own
                // flag.
                if (propertyName.Equals("Forward") || propertyName.Equals("Right") || propertyName.Equals("Up") ||
                    propertyName.Equals("WorldTransformation") || propertyName.Equals("WorldInverseTransformation") ||
                    propertyName.Equals("LocalTransformation") || propertyName.Equals("LocalInverseTransformation"))
                {
                    existingKv.IsSerialized = true;
                }
                else if (propertyName.Equals("CPropertyBag_FriendlyNameMapping") || propertyName.Equals("CPropertyBag_PropertyCategory") || propertyName.Equals("CPropertyBag_ToolTipMapping"))
                {
                    existingKv.IsSerialized = true;
                }
                else if (propertyName.Equals("LogicalParent") || propertyName.Equals("LogicalChildren") || propertyName.Equals("DataContext"))
                {
                    existingKv.IsSerialized = true;
                }

                AllPropertyMetadata[existingKv.Name] = existingKv;
            }

            // The counter keeps the higher of the two registries' counters, so later ids do not
            // repeat ones already used in either.
            NextPropertyId = Math.Max(NextPropertyId, mergeWith.NextPropertyId);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return TransformToSerializableTyped(serializationContext);
        }

        public SurrogatePropertySystem TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SurrogatePropertySystem(this, serializationContext);
        }

        public ISystemProvider OriginSystemProvider => systemProvider;

        /// <summary>
        /// The property system references no assets and owns no handles, so these have nothing to
        /// gather or release.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
        }

        public void HandleAssetUnloaded()
        {
        }
    }
}
