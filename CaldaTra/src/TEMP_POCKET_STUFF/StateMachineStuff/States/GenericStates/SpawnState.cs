/*
 * Spawns one prefab instance each time the state is entered, places it at an editable offset from
 * the entering entity, and adds it to that entity's parent scene. base.OnEnter runs first. The
 * prefab is instantiated through the entity's own asset cache, and a handle to the instance's
 * entity is requested from the cache of the instance's origin system provider. Nothing spawns
 * while the prefab handle or its reference is null.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    public class SpawnState : CompiledScriptBaseState
    {
        private EditableEvaluatorWrapper objectToSpawn;
        public IEvaluator<ObjectHandle<PrefabWrapper>> ObjectToSpawn
        {
            get { return (IEvaluator<ObjectHandle<PrefabWrapper>>)objectToSpawn.Evaluator; }
            set { objectToSpawn.Evaluator = value; }
        }
        private EditableEvaluatorWrapper spawnPosition;
        public IEvaluator<Vector2> SpawnPosition
        {
            get { return (IEvaluator<Vector2>)spawnPosition.Evaluator; }
            set { spawnPosition.Evaluator = value; }
        }

        //Constructor and Initialization:
        public SpawnState() : base() { }

        public SpawnState(uint stateId, List<EditableEvaluatorWrapper> properties) : base(stateId, properties)
        {
            objectToSpawn = Properties[1];
            spawnPosition = Properties[2];
        }

        protected override void InitializeProperties()
        {
            base.InitializeProperties();

            // Defaults to a constant null handle, so entering the state spawns nothing until a
            // prefab is set.
            objectToSpawn = new EditableEvaluatorWrapper(
                "Object To Spawn",
                typeof(ObjectHandle<PrefabWrapper>),
                new ConstantEvaluator<ObjectHandle<PrefabWrapper>>(null));

            // The position is an offset from the entering entity and defaults to (1, 0).
            spawnPosition = new EditableEvaluatorWrapper(
                "Spawn Position",
                typeof(IEvaluator<Vector2>),
                new ConstantEvaluator<Vector2>(new Vector2(1f, 0f)));

            Properties.Add(objectToSpawn);
            Properties.Add(spawnPosition);
        }

        public override void OnEnter(RootScriptingContext context)
        {
            base.OnEnter(context);

            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            // Uses the entity's origin system provider rather than the context's system provider.
            ISystemProvider systemProvider = entity.OriginSystemProvider;

            ObjectHandle<PrefabWrapper> objToSpawn = ObjectToSpawn.Evaluate(context);
            Vector2 spawnPos = SpawnPosition.Evaluate(context);

            if (objToSpawn != null && objToSpawn.Ref != null)
            {
                PrefabWrapper thisPrefab = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(objToSpawn.Ref);
                ObjectHandle<EntityBase> instanceEntity = thisPrefab.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<EntityBase>((EntityBase)thisPrefab.WrappedObject.BaseRef);

                // An entity at (10, 3) with offset (1, 0) gives (11, 3); Z keeps the instance's
                // own value rather than taking the entity's.
                Vector2 newPos = new Vector2(
                    entity.Transform.Ref.Position.X + spawnPos.X,
                    entity.Transform.Ref.Position.Y + spawnPos.Y);
                instanceEntity.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(
                    newPos.X,
                    newPos.Y,
                    instanceEntity.Ref.GetComponent<CTransform>().Ref.Position.Z);

                entity.ParentScene.Ref.AddEntity(instanceEntity);
            }
        }
    }
}
