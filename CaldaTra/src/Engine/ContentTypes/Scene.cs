using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using System.Text;

namespace CaldaTra.Engine.ContentTypes
{
    /// <summary>
    /// A level: the entities placed in it, the prefab wrappers those placed entities came from and
    /// the colour the screen is cleared with. It is saved through SurrogateScene. Once loaded in an
    /// engine, entities added to or removed from the scene are added to or removed from that engine
    /// too.
    /// </summary>
    public class Scene : ISerializableReferenceAsset, ISerializableTransformSource<SurrogateScene>, ISerializableTransformSource
    {
        public string Name { get; set; }

        public List<ObjectHandle<EntityBase>> Entities { get; private set; }

        /// <summary>
        /// One wrapper per entity placed from a prefab; its WrappedObject refers to that entity.
        /// </summary>
        public List<ObjectHandle<PrefabWrapper>> PrefabInstances { get; private set; }

        public Color BackgroundColor { get; set; }

        public ulong SerializedAssetId { get; set; }

        private ISystemProvider systemProvider;
        public ISystemProvider OriginSystemProvider { get { return systemProvider; } }

        /// <summary>
        /// The engine this scene was loaded in, or null while it is only an asset.
        /// </summary>
        private EngineInstance engine;

        /// <summary>
        /// Handle to this scene, given to its entities as their ParentScene. Made on first use.
        /// </summary>
        private ObjectHandle<Scene> selfHandle;

        public Scene(string name, ISystemProvider systemProvider)
            : this(name, new List<ObjectHandle<EntityBase>>(), new List<ObjectHandle<PrefabWrapper>>(), systemProvider)
        {
        }

        public Scene(string name, List<ObjectHandle<EntityBase>> entities, List<ObjectHandle<PrefabWrapper>> prefabInstances, ISystemProvider systemProvider)
        {
            this.Name = name;
            this.Entities = entities;
            this.PrefabInstances = prefabInstances;
            this.systemProvider = systemProvider;
            this.BackgroundColor = Color.CornflowerBlue;
        }

        /// <summary>
        /// Ties the scene to the engine, so later AddEntity and RemoveEntity calls reach it. The
        /// engine queues the scene's current entities itself (EngineInstance.AddScene).
        /// </summary>
        public void LoadInEngine(EngineInstance engine)
        {
            this.engine = engine;

            for (int i = 0; i < Entities.Count; i++)
            {
                if (Entities[i].ReferenceIsValid && Entities[i].Ref.ParentScene == null)
                {
                    Entities[i].Ref.ParentScene = GetSelfHandle();
                }
            }
        }

        public void AddEntity(ObjectHandle<EntityBase> e)
        {
            Entities.Add(e);
            e.Ref.ParentScene = GetSelfHandle();

            if (engine != null)
            {
                engine.AddEntityFromScene(e);
            }
        }

        /// <summary>
        /// Matches by asset id, so any handle to the entity removes it.
        /// </summary>
        public void RemoveEntity(ObjectHandle<EntityBase> e)
        {
            int index = Entities.FindIndex(a => a.SerializedReferenceId == e.SerializedReferenceId);
            if (index == -1)
            {
                return;
            }

            ObjectHandle<EntityBase> sceneHandle = Entities[index];
            Entities.RemoveAt(index);

            if (engine != null)
            {
                engine.RemoveEntityFromScene(sceneHandle);
            }
        }

        /// <summary>
        /// Adds an entity made from a prefab, together with the wrapper that records its prefab.
        /// </summary>
        public void AddPrefabInstance(PrefabWrapper prefab, EntityBase instance)
        {
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            if (prefab != null)
            {
                PrefabInstances.Add(assetCache.RequestHandleForAsset(prefab));
            }
            AddEntity(assetCache.RequestHandleForAsset(instance));
        }

        /// <summary>
        /// Removes the entity and every prefab wrapper that wraps it.
        /// </summary>
        public void RemovePrefabInstance(EntityBase instance)
        {
            ulong entityId = instance.SerializedAssetId;
            PrefabInstances.RemoveAll(a => a.ReferenceIsValid && a.Ref.WrappedObject != null && a.Ref.WrappedObject.SerializedReferenceId == entityId);

            ObjectHandle<EntityBase> sceneHandle = Entities.Find(a => a.SerializedReferenceId == entityId);
            if (sceneHandle != null)
            {
                RemoveEntity(sceneHandle);
            }
        }

        /// <summary>
        /// The first component of type T (or derived from it) on the scene's entities, in entity
        /// order, or null if none has one.
        /// </summary>
        public ObjectHandle FindComponentOfBaseType<T>()
        {
            for (int i = 0; i < Entities.Count; i++)
            {
                if (!Entities[i].ReferenceIsValid)
                {
                    continue;
                }
                ObjectHandle found = Entities[i].Ref.GetComponentOfBaseType(typeof(T));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public List<ObjectHandle> FindComponentsOfBaseType<T>()
        {
            return FindComponentsOfBaseType(typeof(T));
        }

        /// <summary>
        /// Every component of the type (or derived from it) on the scene's entities.
        /// </summary>
        public List<ObjectHandle> FindComponentsOfBaseType(Type t)
        {
            List<ObjectHandle> found = new List<ObjectHandle>();
            for (int i = 0; i < Entities.Count; i++)
            {
                if (Entities[i].ReferenceIsValid)
                {
                    found.AddRange(Entities[i].Ref.GetComponentsOfBaseType(t));
                }
            }
            return found;
        }

        /// <summary>
        /// The scene name and one indented line per entity, for debugging.
        /// </summary>
        public string ToStringHierarchy()
        {
            StringBuilder hierarchy = new StringBuilder();
            hierarchy.AppendLine(string.Format("Scene {0} ({1}), {2} entities, {3} prefab instances", Name, SerializedAssetId, Entities.Count, PrefabInstances.Count));
            for (int i = 0; i < Entities.Count; i++)
            {
                string entityName = Entities[i].ReferenceIsValid ? Entities[i].Ref.Name : "<unloaded>";
                hierarchy.AppendLine(string.Format("  {0} ({1})", entityName, Entities[i].SerializedReferenceId));
            }
            return hierarchy.ToString();
        }

        private ObjectHandle<Scene> GetSelfHandle()
        {
            if (selfHandle == null)
            {
                selfHandle = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(this);
            }
            return selfHandle;
        }

        public SurrogateScene TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SurrogateScene(this, serializationContext);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return TransformToSerializableTyped(serializationContext);
        }

        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
            allToUnload.Add(this);
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            allHandlesOwned.AddRange(Entities);
            allHandlesOwned.AddRange(PrefabInstances);
            if (selfHandle != null)
            {
                allHandlesOwned.Add(selfHandle);
            }
        }

        public void HandleAssetUnloaded()
        {
            engine = null;
        }
    }
}
