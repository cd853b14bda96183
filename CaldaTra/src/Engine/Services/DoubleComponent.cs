/*
 * Tracks, for an owning service, every pairing of one T component with one U component on each
 * entity it is given. Register builds the cross product of the entity's T and U components. It
 * stores each pair in the flat RegisteredComponents list that the service iterates, and in a
 * per-entity list keyed by SerializedAssetId, then calls ComponentCollectionAdded. Remove uses the
 * per-entity list to take those same instances out again and calls ComponentCollectionRemoved.
 * Clear empties both stores without calling either hook.
 */
using System.Text;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Referencing;
using System;
using System.Collections;
using System.Collections.Generic;

namespace CaldaTra.Engine.Services
{
    public class DoubleComponent<T,U> : ServiceComponentDefinition
    {
        private Type[] requiredComponents;
        public override Type[] RequiredComponents { get { return requiredComponents; } }

        /// <summary>
        /// Every pair across all registered entities, in registration order. The same instances
        /// appear in entitiesToCollections, which is how Remove finds them by reference.
        /// </summary>
        public List<ComponentCollection> RegisteredComponents { get; private set; }

        private Dictionary<ulong, List<ComponentCollection>> entitiesToCollections;

        public DoubleComponent()
        {
            requiredComponents = new Type[] { typeof(T), typeof(U) };
            RegisteredComponents = new List<ComponentCollection>();
            entitiesToCollections = new Dictionary<ulong, List<ComponentCollection>>();
        }

        /// <summary>
        /// True once Register has run for the entity, even when it produced no pairs, because
        /// Register creates the map entry before building any.
        /// </summary>
        public override bool CanRemove(EntityBase Entity)
        {
            return entitiesToCollections.ContainsKey(Entity.SerializedAssetId);
        }

        public override void Register(EntityBase Entity)
        {
            //This won't work if we track multiple as a union
            List<ObjectHandle> handlesA = Entity.GetComponentsOfBaseType(typeof(T));
            List<ObjectHandle> handlesB = Entity.GetComponentsOfBaseType(typeof(U));

            List<ComponentCollection> retVal = null;

            // A repeat Register for the same entity reuses its existing list and appends a second
            // full set of pairs to both stores, instead of replacing the first set.
            if(!entitiesToCollections.TryGetValue(Entity.SerializedAssetId, out retVal))
            {
                retVal = new List<ComponentCollection>();
                entitiesToCollections.Add(Entity.SerializedAssetId, retVal);
            }
                

            // Every T is paired with every U, so an entity with 2 T and 3 U components yields 2 ×
            // 3 = 6 collections, and zero of either type yields none. The casts assume each handle
            // list holds only instances of its type.
            for(int i=0; i<handlesA.Count; i++)
            {
                for(int j=0; j<handlesB.Count; j++)
                {
                    ComponentCollection col = new ComponentCollection((T) handlesA[i].BaseRef, (U) handlesB[j].BaseRef);
                    RegisteredComponents.Add(col);
                    retVal.Add(col);

                    // The hook runs after the pair is in both stores, so an override can already
                    // see it through ComponentCollectionForEntity.
                    ComponentCollectionAdded(col);
                }
            }
        }

        public override void Remove(EntityBase Entity)
        {
            List<ComponentCollection> retVal = null;

            if (!entitiesToCollections.TryGetValue(Entity.SerializedAssetId, out retVal))
                return;

            for(int i=0; i<retVal.Count; i++)
            {
                RegisteredComponents.Remove(retVal[i]);
                ComponentCollectionRemoved(retVal[i]);
            }
            entitiesToCollections.Remove(Entity.SerializedAssetId);
        }

        public virtual void ComponentCollectionAdded(ComponentCollection added) { }

        public virtual void ComponentCollectionRemoved(ComponentCollection removed) { }

        public override void Clear()
        {
            RegisteredComponents.Clear();
            entitiesToCollections.Clear();   
        }

        public override string ToString()
        {
            StringBuilder retVal = new StringBuilder();
            retVal.AppendLine( String.Format("[DoubleComponent<{0},{1}>]", typeof(T).Name, typeof(U).Name) );
            for(int i=0; i<RegisteredComponents.Count; i++)
            {
                retVal.AppendLine(RegisteredComponents[i].ToString());
            }
            return retVal.ToString();
        }

        public override IList BaseComponentCollectionForEntity(EntityBase entity)
        {
            return ComponentCollectionForEntity(entity);
        }

        public List<ComponentCollection> ComponentCollectionForEntity(EntityBase entity)
        {
            // The Dictionary indexer throws KeyNotFoundException for an entity that is not
            // currently registered. CanRemove tells whether this call will succeed.
            return entitiesToCollections[entity.SerializedAssetId];
        }

        public class ComponentCollection
        {
            public T ComponentA { set; get; }
            public U ComponentB { set; get; }

            public ComponentCollection(T componentA, U componentB)
            {
                this.ComponentA = componentA;
                this.ComponentB = componentB;
            }

            /// <summary>
            /// A component implementing ISerializableReferenceAsset prints as its SerializedAssetId
            /// directly followed by its own ToString, with no separator. Other components print
            /// ToString alone, joined as "[a:b]".
            /// </summary>
            public override string ToString()
            {
                ISerializableReferenceAsset serializedA = ComponentA as ISerializableReferenceAsset;
                ISerializableReferenceAsset serializedB = ComponentB as ISerializableReferenceAsset;
                return string.Format("[{0}:{1}]", 
                    serializedA == null ? ComponentA.ToString() : serializedA.SerializedAssetId.ToString() + serializedA.ToString(),
                    serializedB == null ? ComponentB.ToString() : serializedB.SerializedAssetId.ToString() + serializedB.ToString());
            }
        }
    }
}
