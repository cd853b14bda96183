/*
 * Spawns a prefab one facing-vector away from the acting entity. The prefab is instantiated
 * through the asset cache and turned into an entity handle. Any CProjectile or TEMPSpawnProjectile
 * component is then given the facing direction and the player flag. An entity that lacks
 * TEMPSpawnProjectile but has CGroundBlock is instead snapped to a tile on tilemap layer 1,
 * written into that layer and added to the scene, and the method returns without calling the base
 * Action.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateActions
{
    public class Shoot : Actions
    {
        private Property<ObjectHandle<PrefabWrapper>> Projectile { get; set; }

        /// <summary>
        /// True when the shooter is the player; this value is copied onto the spawned projectile
        /// components.
        /// </summary>
        private bool Player { get; set; }

        public Shoot(Property<ObjectHandle<PrefabWrapper>> projectile, EntityBase entityHandle, ISystemProvider systemProvider, float coolDown, bool player) : base(entityHandle, systemProvider, coolDown)
        {
            Projectile = projectile;
            Player = player;
        }

        public override void Action(float deltaTime, Vector2 FacingDirection)
        {
            // When the property or its value is null, nothing is spawned and the base Action is
            // not called.
            if (Projectile != null && Projectile.Value != null)
            {
                ObjectHandle<PrefabWrapper> tempProjectile = Projectile.Value;

                PrefabWrapper prefab = SystemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(tempProjectile.Ref);

                ObjectHandle<EntityBase> entity = (ObjectHandle<EntityBase>)prefab.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(prefab.WrappedObject.BaseRef);

                // The offset is the raw facing vector, so a shooter at (10, 5) facing (1, 0)
                // spawns at (11, 5, 0). Z is always 0.
                Vector3 pos = new Vector3(EntityHandle.Transform.Ref.Position.X + FacingDirection.X, EntityHandle.Transform.Ref.Position.Y + FacingDirection.Y, 0);
                entity.Ref.GetComponent<CTransform>().Ref.Position = pos;
                Vector2 newPos = new Vector2(pos.X, pos.Y);

                ObjectHandle<CProjectile> projectile = entity.Ref.GetComponent<CProjectile>();
                if (projectile != null)
                {
                    projectile.Ref.CurrentDirection = FacingDirection;
                    projectile.Ref.originatedFromPlayer = Player;
                }

                // This check is independent of the CProjectile check, so an entity with both
                // components gets both set. Only the absence of this component leads to the
                // ground-block branch.
                ObjectHandle<TEMPSpawnProjectile> sidescrollerProjectile = entity.Ref.GetComponent<TEMPSpawnProjectile>();
                if(sidescrollerProjectile != null)
                {
                    sidescrollerProjectile.Ref.CurrentDirection = FacingDirection;
                    sidescrollerProjectile.Ref.originatedFromPlayer = Player;
                }
                else
                {
                    ObjectHandle<CGroundBlock> groundBlock = entity.Ref.GetComponent<CGroundBlock>();
                    if(groundBlock != null)
                    {
                        // The first CTileMap found in the shooter's scene is used, and its layer 1
                        // receives the tile.
                        ObjectHandle<CTileMap> currentMap = (ObjectHandle<CTileMap>)EntityHandle.ParentScene.Ref.FindComponentOfBaseType<CTileMap>();
                        ObjectHandle<CTileMapLayer> currentLayer = currentMap.Ref.GetLayer(1);
                        ObjectHandle<CTileMapTile> tileReference = entity.Ref.GetComponent<CTileMapTile>();


                        // This is how to do it with the layer itself.
                        Vector2 worldPos = currentLayer.Ref.GetWorldPositionForTileIndex(currentLayer.Ref.GetTileIndexForWorldPosition(newPos));

                        Vector3 pos3 = new Vector3(worldPos.X, worldPos.Y, 0);
                        Point tileIndex = currentLayer.Ref.GetTileIndexForWorldPosition(newPos);


                        // The tile coordinates come from the layer's own lookup of the spawn
                        // point, so the tile component matches the snapped world position.
                        tileReference.Ref.TileX = tileIndex.X;
                        tileReference.Ref.TileY = tileIndex.Y;

                        ObjectHandle<CTileMapTile> currentTile = currentLayer.Ref.GetClickedTile(newPos);

                        entity.Ref.GetComponent<CTransform>().Ref.Position = pos3;

                        currentLayer.Ref.SetTile(tileReference.Ref);

                        EntityHandle.ParentScene.Ref.AddEntity(entity);

                        return;
                    }
                }

                // On this path the entity is added to the scene and then the base Action runs. The
                // tile path above skips the base Action.
                EntityHandle.ParentScene.Ref.AddEntity(entity);
                base.Action(deltaTime, FacingDirection);
            }
        }
    }
}
