/*
 * Action that spawns a projectile prefab beside its entity and aims it along the facing direction.
 * The prefab is instantiated through the asset cache, a handle to the new entity is requested, and
 * its transform is placed at the owner position plus the facing vector. Any CProjectile or
 * TEMPSpawnProjectile component then gets the direction and the player-origin flag. If there is no
 * TEMPSpawnProjectile but there is a CGroundBlock, the entity is snapped into tile-map layer 1 as
 * a tile and the method returns early. Otherwise the entity is added to the scene and base.Action
 * runs.
 */
using System;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateActions
{
    public class ShootAction : Actions
    {
        Property<ObjectHandle<PrefabWrapper>> Projectile { get; set; }

        bool Player { get; set; }

        public ShootAction(Property<ObjectHandle<PrefabWrapper>> projectile, EntityBase entityHandle, ISystemProvider systemProvider, float coolDown, bool player)
            : base(entityHandle, systemProvider, coolDown)
        {
            Projectile = projectile;
            Player = player;

        }

        public override void Action(float deltaTime, Vector2 FacingDirection)
        {

            // With no prefab assigned, nothing happens at all, not even base.Action.
            if (Projectile != null && Projectile.Value != null)
            {

                ObjectHandle<PrefabWrapper> wrapper = Projectile.Value;
                PrefabWrapper obj = SystemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(wrapper.Ref);
                // The handle comes from the new instance's own origin system provider rather than
                // this action's SystemProvider; the cast assumes the asset is an EntityBase.
                ObjectHandle<EntityBase> ent = (ObjectHandle<EntityBase>)obj.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(obj.WrappedObject.BaseRef);

                // FacingDirection is added unscaled, so a facing of (1,0) spawns the entity one
                // world unit along X from the owner; Z is set to 0.
                Vector3 newPosition = new Vector3(EntityHandle.Transform.Ref.Position.X + FacingDirection.X, EntityHandle.Transform.Ref.Position.Y + FacingDirection.Y, 0);


                ent.Ref.GetComponent<CTransform>().Ref.Position = newPosition;

                Vector2 dir = new Vector2(newPosition.X, newPosition.Y);

                ObjectHandle<CProjectile> projectile = ent.Ref.GetComponent<CProjectile>();

                if(projectile != null)
                { 
                    projectile.Ref.CurrentDirection = FacingDirection;
                    projectile.Ref.originatedFromPlayer = Player;
                }

                // Checked separately from CProjectile, so an entity with both components has both
                // configured; only when this component is absent does the ground-block path run.
                ObjectHandle<TEMPSpawnProjectile> p = ent.Ref.GetComponent<TEMPSpawnProjectile>();

                if (p != null)
                {
                    p.Ref.CurrentDirection = FacingDirection;
                    p.Ref.originatedFromPlayer = Player;
                }
                else
                {
                    ObjectHandle<CGroundBlock> groundBlock = ent.Ref.GetComponent<CGroundBlock>();

                    if(groundBlock != null)
                    {
                        ObjectHandle<CTileMap> parent = (ObjectHandle<CTileMap>)EntityHandle.ParentScene.Ref.FindComponentOfBaseType<CTileMap>();
                        ObjectHandle<CTileMapLayer> layer = parent.Ref.GetLayer(1);
                        ObjectHandle<CTileMapTile> tile = ent.Ref.GetComponent<CTileMapTile>();
                        // Converting world position to tile index and back gives the origin of the
                        // tile that contains the spawn point, so the block snaps to the grid.
                        Vector2 origin = layer.Ref.GetWorldPositionForTileIndex(layer.Ref.GetTileIndexForWorldPosition(dir));

                        Vector3 p1 = new Vector3(origin.X, origin.Y, 0);

                        Point point = layer.Ref.GetTileIndexForWorldPosition(dir);

                        // The tile's indices must be set before SetTile below, so that the layer
                        // receives the cell position.
                        tile.Ref.TileX = point.X;
                        tile.Ref.TileY = point.Y;

                        ObjectHandle<CTileMapTile> clicked = layer.Ref.GetClickedTile(dir);

                        ent.Ref.GetComponent<CTransform>().Ref.Position = p1;

                        layer.Ref.SetTile(tile.Ref);
                        // The entity joins the scene only after it is placed as a tile and its
                        // transform is snapped.
                        EntityHandle.ParentScene.Ref.AddEntity(ent);

                        // Leaves before base.Action, so a ground-block spawn skips the base step.
                        return;
                    }


                }

                EntityHandle.ParentScene.Ref.AddEntity(ent);
                // Runs only after the spawned entity has been added to the scene.
                base.Action(deltaTime, FacingDirection);
            }

           
        }
    }
}
