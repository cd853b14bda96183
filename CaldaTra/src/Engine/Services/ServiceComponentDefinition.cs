/*
 * Describes which component types a service needs and keeps the matching components grouped per
 * entity. SingleComponent holds one component per collection, both in a flat list and in a map
 * keyed by the entity's SerializedAssetId. Register creates a collection for each component of
 * base type T and fires a hook, while Remove drops them from both places and fires the other hook.
 */
using CaldaTra.Engine.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace CaldaTra.Engine.Services
{
    public abstract class ServiceComponentDefinition
    {
        public abstract Type[] RequiredComponents { get; }
        /// <summary>
        /// Passes only if the entity has every required type, so an empty array accepts any entity.
        /// </summary>
        public virtual Boolean CanRegister(EntityBase Entity)
        {
            Type[] requiredComponents = RequiredComponents;

            for (Int32 i = 0; i < RequiredComponents.Length; ++i)
            {
                if (!Entity.HasComponent(requiredComponents[i])) { return false; }
            }
            return true;
        }
        public abstract Boolean CanRemove(EntityBase Entity);

        public abstract void Register(EntityBase Entity);
        public abstract void Remove(EntityBase Entity);

        public abstract IList BaseComponentCollectionForEntity(EntityBase entity);

        public abstract void Clear();
    }

    public class SingleComponent<T> : ServiceComponentDefinition
    {
        private Type[] requiredComponents;
        public override Type[] RequiredComponents { get { return requiredComponents; } }
        public List<ComponentCollection> RegisteredComponents { get; private set; }
        private Dictionary<UInt64, List<ComponentCollection>> entitiesToCollections;

        public SingleComponent()
        {
            requiredComponents = new Type[]
            {
                typeof(T)
            };
            RegisteredComponents = new List<ComponentCollection>();
            entitiesToCollections = new Dictionary<UInt64, List<ComponentCollection>>();
        }

        /// <summary>
        /// An entity counts as removable once it has an entry in the map, even an empty one,
        /// because Register adds the entry before looking at components.
        /// </summary>
        public override Boolean CanRemove(EntityBase Entity)
        {
            return entitiesToCollections.ContainsKey(Entity.SerializedAssetId);
        }

        /// <summary>
        /// Each component of base type T becomes its own collection, so an entity with two matching
        /// components yields two. Registering the same entity again appends further collections to
        /// its existing list.
        /// </summary>
        public override void Register(EntityBase Entity)
        {
            List<CaldaTra.Engine.Referencing.ObjectHandle> cTransforms = Entity.GetComponentsOfBaseType(typeof(T));
            List<ComponentCollection> allCol = null;
            if (!entitiesToCollections.TryGetValue(Entity.SerializedAssetId, out allCol))
            {
                allCol = new List<ComponentCollection>();
                entitiesToCollections.Add(Entity.SerializedAssetId, allCol);
            }

            for (Int32 i = 0; i < cTransforms.Count; ++i)
            {
                // The double cast throws InvalidCastException if the referenced object is not a T.
                ComponentCollection curCollection = new ComponentCollection((T)((object)cTransforms[i].BaseRef));
                RegisteredComponents.Add(curCollection);
                allCol.Add(curCollection);
                ComponentCollectionAdded(curCollection);
            }
        }

        public override void Remove(EntityBase Entity)
        {
            List<ComponentCollection> allCol = null;
            // An entity that was never registered is ignored.
            if (!entitiesToCollections.TryGetValue(Entity.SerializedAssetId, out allCol)) { return; }

            for (Int32 i = 0; i < allCol.Count; ++i)
            {
                RegisteredComponents.Remove(allCol[i]);
                // The hook runs after each collection has left the flat list.
                ComponentCollectionRemoved(allCol[i]);
            }

            entitiesToCollections.Remove(Entity.SerializedAssetId);
        }

        public virtual void ComponentCollectionAdded(ComponentCollection added) { }
        public virtual void ComponentCollectionRemoved(ComponentCollection removed) { }

        /// <summary>
        /// Empties both stores without calling ComponentCollectionRemoved.
        /// </summary>
        public override void Clear()
        {
            RegisteredComponents.Clear();
            entitiesToCollections.Clear();
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            // For example, T named CScriptable gives the header "[SingleComponent<CScriptable>]",
            // followed by one line per collection.
            sb.AppendLine(String.Format("[SingleComponent<{0}>]", typeof(T).Name));
            for (Int32 i = 0; i < RegisteredComponents.Count; ++i)
            {
                sb.AppendLine(RegisteredComponents[i].ToString());
            }
            return sb.ToString();
        }

        public override IList BaseComponentCollectionForEntity(EntityBase entity)
        {
            return ComponentCollectionForEntity(entity);
        }

        public List<ComponentCollection> ComponentCollectionForEntity(EntityBase entity)
        {
            // The indexer throws KeyNotFoundException for an entity that was never registered.
            return entitiesToCollections[entity.SerializedAssetId];
        }

        public class ComponentCollection
        {
            public T ComponentA { get; set; }
            public ComponentCollection(T componentA)
            {
                ComponentA = componentA;
            }

            public override String ToString()
            {
                Engine.Serialization.ISerializableReferenceAsset asAsset = ComponentA as Engine.Serialization.ISerializableReferenceAsset;
                // A serializable asset prints its id followed directly by its own text, so id 42
                // with text "X" gives "[42X]".
                return String.Format("[{0}]", asAsset == null ? ComponentA.ToString() : asAsset.SerializedAssetId.ToString() + asAsset.ToString());
            }
        }
    }
}
