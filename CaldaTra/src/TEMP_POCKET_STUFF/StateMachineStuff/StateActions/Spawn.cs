/*
 * Action that instantiates a prefab through the asset cache and places it in front of its entity:
 * SpawnRange units along the horizontal facing, at the owner's height. It then runs base.Action,
 * which happens even when no prefab is assigned.
 */
using System;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateActions
{
    public class Spawn : Actions
    {
        Property<ObjectHandle<PrefabWrapper>> Entity { get; set; }

        float SpawnRange { get; set; }

        ShootAction shoot;

        public Spawn(Property<ObjectHandle<PrefabWrapper>> entity, float spawnRange, EntityBase entityHandle, ISystemProvider systemProvider, float coolDown)
            : base(entityHandle, systemProvider, coolDown)
        {
            Entity = entity;
            SpawnRange = spawnRange;

        }

        public override void Action(float deltaTime, Vector2 FacingDirection)
        {

            if (Entity != null && Entity.Value != null)
            {
                ObjectHandle<PrefabWrapper> wrapper = Entity.Value;
                PrefabWrapper prefab = SystemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(wrapper.Ref);
                // The handle is requested from the instance's own origin system provider; the cast
                // assumes the asset is an EntityBase.
                ObjectHandle<EntityBase> theEntity = (ObjectHandle<EntityBase>)prefab.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(prefab.WrappedObject.BaseRef);

                // Only FacingDirection.X is scaled by SpawnRange. Facing (1,0) with a range of 3
                // from x=10 places the entity at x=13. The Y facing is ignored and Z is set to 0.
                theEntity.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(EntityHandle.Transform.Ref.Position.X + SpawnRange * FacingDirection.X, EntityHandle.Transform.Ref.Position.Y, 0);

                EntityHandle.ParentScene.Ref.AddEntity(theEntity);

            }

            base.Action(deltaTime, FacingDirection);
        }
    }
}
