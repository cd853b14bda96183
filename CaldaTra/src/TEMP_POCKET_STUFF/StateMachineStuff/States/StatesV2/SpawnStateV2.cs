/*
 * Spawns a prefab when the state is entered. It reads the New Entity and Position node outputs and
 * instantiates the prefab through the asset cache system. It then places the new entity at the
 * current entity's position plus the offset and adds it to the current entity's parent scene.
 * Nothing happens on later updates. A null prefab handle, or one whose reference is null, skips
 * the spawn, but base.OnEnter still runs.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StatesV2
{
    public class SpawnStateV2 : CompiledAnimatedScriptBaseStateV2
    {
        /// <summary>
        /// Node output slots for the prefab handle and a 2D offset. The saved-list constructor
        /// expects them at indexes 1 and 2, matching the order in which InitializeProperties adds
        /// them after the base entries.
        /// </summary>
        private EditableExecNodeOutputWrapper objectToSpawn;
        private EditableExecNodeOutputWrapper spawnPosition;

        public SpawnStateV2(ISystemProvider systemProvider)
            : base(systemProvider)
        {
        }

        public SpawnStateV2(ExecutionGraph execGraph, ISystemProvider systemProvider)
            : base(execGraph, systemProvider)
        {
        }

        public SpawnStateV2(
            uint stateId,
            SafeLoadAssetReference<ExecutionGraph> ExecutionGraph,
            System.Collections.Generic.List<EditableExecNodeOutputWrapper> properties,
            ISystemProvider systemProvider)
            : base(stateId, ExecutionGraph, properties, systemProvider)
        {
            // Cache references to the properties for fast access.
            objectToSpawn = Properties[1];
            spawnPosition = Properties[2];
        }

        protected override void InitializeProperties()
        {
            base.InitializeProperties();
            objectToSpawn = new EditableExecNodeOutputWrapper("New Entity", typeof(ObjectHandle<PrefabWrapper>));
            Properties.Add(objectToSpawn);
            spawnPosition = new EditableExecNodeOutputWrapper("Position", typeof(Microsoft.Xna.Framework.Vector2));
            Properties.Add(spawnPosition);
        }

        public override void OnEnter(StateGraphV2 stateGraph, RootScriptingContext context)
        {
            objectToSpawn.TryGetNodeOutput(stateGraph, this, context, out ObjectHandle<PrefabWrapper> spawn);
            spawnPosition.TryGetNodeOutput(stateGraph, this, context, out Microsoft.Xna.Framework.Vector2 position);

            EntityBase entity = context.Context<EntityScriptingContext>().Entity;

            // The asset cache is taken from the system provider the spawning entity came from, so
            // the prefab is instantiated in the same set of systems.
            ISystemProvider systemProvider = entity.OriginSystemProvider;

            if (spawn != null && spawn.Ref != null)
            {
                PrefabWrapper wrapper 
                    = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(spawn.Ref);
                // A handle for the newly created entity is requested from the asset cache of that
                // entity's own provider. It is cast to an entity handle so that its transform and
                // scene membership can be set.
                ObjectHandle<EntityBase> spawnHandle 
                    = (ObjectHandle<EntityBase>)wrapper.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(wrapper.WrappedObject.BaseRef);

                // The position is an offset from the spawning entity, not an absolute point. With
                // the entity at (10, 5) and Position (2, -1), the new entity goes to (12, 4). The
                // prefab's own Z value is kept.
                Microsoft.Xna.Framework.Vector2 newPosition = new(entity.Transform.Ref.Position.X + position.X, entity.Transform.Ref.Position.Y + position.Y);
                spawnHandle.Ref.GetComponent<CTransform>().Ref.Position = new(newPosition.X, newPosition.Y, spawnHandle.Ref.GetComponent<CTransform>().Ref.Position.Z);
                // The new entity joins the scene that owns the spawning entity, and only after its
                // position has been set.
                entity.ParentScene.Ref.AddEntity(spawnHandle);
            }

            base.OnEnter(stateGraph, context);
        }
    }
}
