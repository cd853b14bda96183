/*
 * Turns a BaseObject into a serializable surrogate and back. Saving records the object's runtime
 * type, that type's version number, every property's metadata, the values of local serialized
 * properties and copies of its magic event lists. Loading rebuilds the type, constructs an
 * instance, re-registers each property's metadata with the property system and restores the saved
 * values. When the stored version differs from the current one, it hands the object to the context
 * for conversion. Only the type and version are protobuf members; the three collections travel as
 * separate atoms through RetrieveSerializableAtoms and ReconstructFromAtoms.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using ProtoBuf;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.ExtensionMethods;
using CaldaTra.TEMP_POCKET_STUFF;
using System;

namespace CaldaTra.Engine.Serialization
{
    [ProtoContract]
    public class SerializableBaseObject : ISerializableTransformTarget<BaseObject>, ISerializableAtom
    {
        /// <summary>
        /// Known engine types are constructed directly. Any other type goes through
        /// Activator.CreateInstance, which needs a public constructor taking the system provider
        /// and a type deriving from BaseObject, otherwise it throws.
        /// </summary>
        private static BaseObject ConstructorCache(Type t, ISystemProvider systemProvider)
        {
            if (t.Equals(typeof(BaseObject)))
            {
                return new BaseObject(systemProvider);
            }
            else if (t.Equals(typeof(EntityBase)))
            {
                return new EntityBase(systemProvider);
            }
            else if (t.Equals(typeof(CTransform)))
            {
                return new CTransform(systemProvider);
            }
            else if (t.Equals(typeof(CRigidBody)))
            {
                return new CRigidBody(systemProvider);
            }
            else if (t.Equals(typeof(CSpriteAnimator)))
            {
                return new CSpriteAnimator(systemProvider);
            }
            else if (t.Equals(typeof(CSpriteRender)))
            {
                return new CSpriteRender(systemProvider);
            }
            else if (t.Equals(typeof(CTileMapTile)))
            {
                return new CTileMapTile(systemProvider);
            }
            else if (t.Equals(typeof(CRectangleCollider)))
            {
                return new CRectangleCollider(systemProvider);
            }
            else if (t.Equals(typeof(CSpike)))
            {
                return new CSpike(systemProvider);
            }
            else if (t.Equals(typeof(CTopDownSpikes)))
            {
                return new CTopDownSpikes(systemProvider);
            }
            else if (t.Equals(typeof(PrefabWrapper)))
            {
                return new PrefabWrapper(systemProvider);
            }
            else if (t.Equals(typeof(CCollectable)))
            {
                return new CCollectable(systemProvider);
            }
            else if (t.Equals(typeof(CPropertyBag)))
            {
                return new CPropertyBag(systemProvider);
            }
            else if (t.Equals(typeof(CGroundBlock)))
            {
                return new CGroundBlock(systemProvider);
            }
            else if (t.Equals(typeof(CFinishLine)))
            {
                return new CFinishLine(systemProvider);
            }
            else if (t.Equals(typeof(CDoombaBehavior)))
            {
                return new CDoombaBehavior(systemProvider);
            }
            else
            {
                return (BaseObject)Activator.CreateInstance(t, systemProvider);
            }
        }

        public List<PropertyMetadata> MetadataList { get; set; }
        public Dictionary<long, object> Properties { get; set; }
        public Dictionary<string, List<MagicEvent>> MagicEvents { get; set; }

        [ProtoMember(1)] public SurrogateTypeFast SourceType { get; set; }
        [ProtoMember(2)] public uint SavedVersionNumberForType { get; set; }

        public SerializableBaseObject()
        {

        }

        public SerializableBaseObject(BaseObject baseObj, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(baseObj, serializationContext);
        }

        public void PopulateWithSourceTyped(BaseObject source, StraySerializationContext serializationContext)
        {
            // The type is stored as a surrogate built with the context and is turned back into a
            // Type on load.
            SourceType = new SurrogateTypeFast(source.GetType(), serializationContext);

            MetadataList = new List<PropertyMetadata>();
            Properties = new Dictionary<long, object>();

            List<Property> sourceProperties = source.AllProperties;
            for (int i = 0; i < sourceProperties.Count; i++)
            {
                Property property = sourceProperties[i];

                MetadataList.Add(property.BaseMetadata);

                // Only values set on the object itself and marked serialized are stored; inherited
                // or non-serialized properties keep just their metadata and are recreated without
                // a value on load.
                if (property.ValueSourceType == Property.ValueSource.Local && property.BaseMetadata.IsSerialized)
                {
                    Properties.Add(property.BaseMetadata.PropertyId, property.BaseValue);
                }
            }

            MagicEvents = new Dictionary<string, List<MagicEvent>>();
            foreach (string propertyName in source.MagicEvents.Keys)
            {
                List<MagicEvent> currentEvents = source.MagicEvents[propertyName];
                // New lists mean later edits to the source object's lists do not change this
                // snapshot; the events themselves are shared.
                MagicEvents[propertyName] = new List<MagicEvent>(currentEvents);
            }

            // Saved alongside the data so ReconstructSourceTyped can detect that the type's
            // version number has changed since saving.
            SavedVersionNumberForType = serializationContext.GetTypeVersionMapping(source.GetType());
        }

        public BaseObject ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            Type newType = SourceType.ReconstructSourceTyped(serializationContext);
            BaseObject newBaseObj = ConstructorCache(newType, serializationContext.SystemProvider);

            for (int i = 0; i < MetadataList.Count; i++)
            {
                PropertyMetadata metadata = MetadataList[i];
                // The saved metadata is upserted into the local property system, which returns the
                // metadata this object is actually keyed on. The saved value is still looked up
                // below by the saved PropertyId, since that is the key Properties was written
                // with.
                PropertyMetadata metadataLocal = serializationContext.SystemProvider
                    .GetSystem<IPropertySystem>()
                    .UpsertPropertyMetadata(metadata.TypeOfProperty(),
                        metadata.Name,
                        metadata.Category,
                        metadata.Description,
                        metadata.IsSerialized,
                        metadata.InheritancePropertyName,
                        metadata.IsTransient,
                        metadata.DefaultValue);

                newBaseObj.CreateProperty(metadataLocal);

                if (Properties.TryGetValue(metadata.PropertyId, out object value))
                {
                    newBaseObj.SetValue(metadataLocal, value);
                }
            }

            // The dictionary is assigned, not copied, so the rebuilt object shares it with this
            // surrogate.
            newBaseObj.MagicEvents = MagicEvents;

            uint newVersion = serializationContext.GetTypeVersionMapping(newType);
            // ConvertMismatchedType receives the saved and current version numbers, and its
            // returned object replaces the one built here.
            if (newVersion != SavedVersionNumberForType)
            {
                newBaseObj = (BaseObject)serializationContext.ConvertMismatchedType(newBaseObj, SavedVersionNumberForType, newVersion, newType);
            }

            return newBaseObj;
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((BaseObject)source, serializationContext);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }

        /// <summary>
        /// The order of these three atoms must match the order in which ReconstructFromAtoms reads
        /// them back.
        /// </summary>
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(MetadataList);
            traceResult.Add(Properties);
            traceResult.Add(MagicEvents);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 3;

            // Three values are read in the order they were added and cast back to their types; a
            // value in the wrong position or of the wrong type throws InvalidCastException.
            object[] atoms = thisNode.ValuesAtOffsets(3);
            MetadataList = (List<PropertyMetadata>)atoms[0];
            Properties = (Dictionary<long, object>)atoms[1];
            MagicEvents = (Dictionary<string, List<MagicEvent>>)atoms[2];
        }
    }
}
