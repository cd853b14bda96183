/*
 * Runs an entity's death as a compiled-script state with an editable Loot prefab. OnEnter adds a
 * Stop behavior to the Enter group after the base entry logic. OnUpdate calls dropLoot first, then
 * removes the entity from its parent scene and forces the asset cache to unload it, so the loot
 * can still read the dying entity's position.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using Microsoft.Xna.Framework;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.ForcedStates
{
    public class DeathState : CompiledScriptBaseState
    {
        private EditableEvaluatorWrapper lootWrapper;
        public IEvaluator<ObjectHandle<PrefabWrapper>> Loot
        {
            get { return (IEvaluator<ObjectHandle<PrefabWrapper>>)lootWrapper.Evaluator; }
            set { lootWrapper.Evaluator = value; }
        }

        //Constructor and Initialization:
        public DeathState() : base() { }

        /// <summary>
        /// Expects the loot wrapper at index 1 of the list, which is where InitializeProperties
        /// appends it after the base properties; a list with fewer than two entries throws.
        /// </summary>
        public DeathState(uint stateId, List<EditableEvaluatorWrapper> properties) : base(stateId, properties)
        {
            lootWrapper = Properties[1];
        }

        protected override void InitializeProperties()
        {
            base.InitializeProperties();

            // Defaults to a constant null handle, so no loot drops until the property is edited.
            lootWrapper = new EditableEvaluatorWrapper(
                "Loot",
                typeof(ObjectHandle<PrefabWrapper>),
                new ConstantEvaluator<ObjectHandle<PrefabWrapper>>(null));

            Properties.Add(lootWrapper);
        }

        public override void OnEnter(RootScriptingContext context)
        {
            base.OnEnter(context);

            Stop stopBehavior = new Stop();

            AddBehavior(Behavior.Group.Enter, stopBehavior, context);
        }

        public override void OnUpdate(RootScriptingContext context)
        {
            base.OnUpdate(context);

            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            ISystemProvider systemProvider = context.SystemProvider;

            dropLoot(context, systemProvider, entity);
            entity.ParentScene.Ref.RemoveEntity(entity.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(entity));
            entity.OriginSystemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(entity);
        }

        private void dropLoot(RootScriptingContext context, ISystemProvider systemProvider, EntityBase entity)
        {
            // Loot is evaluated twice, once for the null check and again for the value, so an
            // evaluator whose result changes between calls can return a different handle the
            // second time.
            if (Loot != null && Loot.Evaluate(context) != null)
            {
                ObjectHandle<PrefabWrapper> loot = Loot.Evaluate(context);

                PrefabWrapper instanciatedLoot = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(loot.Ref);
                ObjectHandle<EntityBase> instanceEntity = instanciatedLoot.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<EntityBase>((EntityBase)instanciatedLoot.WrappedObject.BaseRef);
                // Places the loot one unit above the entity at Z 0; for example, an entity at (4,
                // 2) drops loot at (4, 3, 0).
                instanceEntity.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(entity.Transform.Ref.Position.X, entity.Transform.Ref.Position.Y + 1, 0);

                entity.ParentScene.Ref.AddEntity(instanceEntity);
            }
        }
    }
}
