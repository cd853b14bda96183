/*
 * Tracks, for an owning service, every combination of one T, one U and one V component on each
 * entity it is given. Register builds the triple cross product. It stores each combination in the
 * flat RegisteredComponents list that the service iterates, and in a per-entity list keyed by
 * SerializedAssetId, and calls ComponentCollectionAdded. Remove uses the per-entity list to take
 * those same instances out again and calls ComponentCollectionRemoved. Clear empties both stores
 * without calling either hook.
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
    public class TripleComponent<T,U,V> : ServiceComponentDefinition
    {
        private Type[] requiredComponents;
        public override Type[] RequiredComponents { get { return requiredComponents; } }

        /// <summary>
        /// Every combination across all registered entities, in registration order. The same
        /// instances appear in entitiesToCollections, which is how Remove finds them by reference.
        /// </summary>
        public List<ComponentCollection> RegisteredComponents { get; private set; }

        private Dictionary<ulong, List<ComponentCollection>> entitiesToCollections;

        public TripleComponent()
        {
            requiredComponents = new Type[] { typeof(T), typeof(U), typeof(V) };
            RegisteredComponents = new List<ComponentCollection>();
            entitiesToCollections = new Dictionary<ulong, List<ComponentCollection>>();
        }

        public override bool CanRemove(EntityBase Entity)
        {
            // True once Register has run for the entity, even when it produced no combinations,
            // because the map entry is created first.
            return entitiesToCollections.ContainsKey(Entity.SerializedAssetId);
        }

        public override void Register(EntityBase Entity)
        {
            //This won't work if we track multiple as a union
            List<ObjectHandle> handlesA = Entity.GetComponentsOfBaseType(typeof(T));
            List<ObjectHandle> handlesB = Entity.GetComponentsOfBaseType(typeof(U));
            List<ObjectHandle> handlesC = Entity.GetComponentsOfBaseType(typeof(V));

            List<ComponentCollection> retVal = null;

            // A repeat Register for the same entity appends another full set of combinations to
            // both stores, instead of replacing the existing ones.
            if(!entitiesToCollections.TryGetValue(Entity.SerializedAssetId, out retVal))
            {
                retVal = new List<ComponentCollection>();
                entitiesToCollections.Add(Entity.SerializedAssetId, retVal);
            }
                

            // An entity with 2 T, 1 U and 3 V components yields 2 × 1 × 3 = 6 collections, and no
            // component of any one type yields none. The casts assume each handle list holds only
            // instances of its type.
            for(int i = 0; i < handlesA.Count; i++)
            {
                for(int j = 0; j < handlesB.Count; j++)
                {
                    for(int c = 0; c < handlesC.Count; c++)
                    {
                        ComponentCollection col = new ComponentCollection((T) handlesA[i].BaseRef, (U) handlesB[j].BaseRef, (V) handlesC[c].BaseRef);
                        RegisteredComponents.Add(col);

                        // Here the hook runs before the combination is added to the entity's list.
                        // RegisteredComponents already holds it, but an override calling
                        // ComponentCollectionForEntity does not yet see it.
                        ComponentCollectionAdded(col);

                        retVal.Add(col);
                    }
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
                // List.Remove matches by reference, since ComponentCollection does not override
                // Equals. It scans the flat list, so each removal costs time in proportion to the
                // total combination count.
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
            retVal.AppendLine( String.Format("[TripleComponent<{0},{1},{2}>]", typeof(T).Name, typeof(U).Name, typeof(V).Name) );
            for(int i=0; i < RegisteredComponents.Count; i++)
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
            // Throws KeyNotFoundException for an entity that is not currently registered;
            // CanRemove tells whether this call will succeed.
            return entitiesToCollections[entity.SerializedAssetId];
        }

        public class ComponentCollection
        {
            public T ComponentA { set; get; }
            public U ComponentB { set; get; }
            public V ComponentC { set; get; }

            public ComponentCollection(T componentA, U componentB, V componentC)
            {
                this.ComponentA = componentA;
                this.ComponentB = componentB;
                this.ComponentC = componentC;
            }

            /// <summary>
            /// A component implementing ISerializableReferenceAsset prints as its SerializedAssetId
            /// directly followed by its ToString; other components print ToString alone. The three
            /// are joined as "[a:b:c]".
            /// </summary>
            public override string ToString()
            {
                ISerializableReferenceAsset serializedA = ComponentA as ISerializableReferenceAsset;
                ISerializableReferenceAsset serializedB = ComponentB as ISerializableReferenceAsset;
                ISerializableReferenceAsset serializedC = ComponentC as ISerializableReferenceAsset;
                return string.Format("[{0}:{1}:{2}]", 
                    serializedA == null ? ComponentA.ToString() : serializedA.SerializedAssetId.ToString() + serializedA.ToString(),
                    serializedB == null ? ComponentB.ToString() : serializedB.SerializedAssetId.ToString() + serializedB.ToString(),
                    serializedC == null ? ComponentC.ToString() : serializedC.SerializedAssetId.ToString() + serializedC.ToString());
            }
        }
    }
}
