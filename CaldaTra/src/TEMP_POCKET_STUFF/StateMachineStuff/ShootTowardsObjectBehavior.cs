/*
 * Spawns a copy of a prefab next to an entity each time the behavior runs. DoBehavior creates the
 * copy through the entity's asset cache and places it at the entity's position plus the given
 * direction. It then sets the copy up according to its components. A CProjectile receives the
 * direction and the player flag. An entity with CGroundBlock is snapped to the tile grid of the
 * scene's tile map and written into layer 1 of that map. Whenever a prefab is set, the new entity
 * is added to the acting entity's scene.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    public class ShootTowardsObjectBehavior : Behavior
    {
        private ObjectHandle<PrefabWrapper> Projectile { get; set; }
        private ISystemProvider SystemProvider { get; set; }

        /// <summary>
        /// Copied into the spawned projectile's originatedFromPlayer flag.
        /// </summary>
        private bool Player { get; set; }

        public ShootTowardsObjectBehavior(ObjectHandle<PrefabWrapper> projectile, bool player)
        {
            Projectile = projectile;
            Player = player;
            // Sets the inherited Direction property. Inside DoBehavior the Direction parameter
            // hides this property, so the spawn uses the direction passed in, not this value.
            Direction = new MonsterDirection(MonsterDirection.AI.TowardsObject);
        }

        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            // Taken from the acting entity on every call, so the stored provider is always that of
            // the entity that ran the behavior most recently.
            SystemProvider = EntityHandle.OriginSystemProvider;

            // Nothing is spawned when no prefab handle was given or its reference is not loaded.
            if (Projectile != null && Projectile.Ref != null)
            {
                var projectile = Projectile;

                var prefabWrapperClone = SystemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(projectile.Ref);
                // The clone becomes an entity handle through the asset cache of the clone's own
                // system provider. The cast assumes the returned handle is an
                // ObjectHandle<EntityBase>.
                var projectile2 = (ObjectHandle<EntityBase>)prefabWrapperClone.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(prefabWrapperClone.WrappedObject.BaseRef);

                // The spawn point is one direction vector away from the entity, so a longer
                // direction spawns further out: an entity at (10, 5) with direction (2, 0) spawns
                // the copy at (12, 5, 0).
                Vector3 toAdd = new Vector3(EntityHandle.Transform.Ref.Position.X + Direction.X, EntityHandle.Transform.Ref.Position.Y + Direction.Y, 0f);
                projectile2.Ref.GetComponent<CTransform>().Ref.Position = toAdd;
                Vector2 toAdd2 = new Vector2(toAdd.X, toAdd.Y);

                var cProjectile = projectile2.Ref.GetComponent<CProjectile>();
                if (cProjectile != null)
                {
                    cProjectile.Ref.CurrentDirection = Direction;
                    cProjectile.Ref.originatedFromPlayer = Player;

                }
                else
                {
                    var groundBlock = projectile2.Ref.GetComponent<CGroundBlock>();

                    if (groundBlock != null)
                    {
                        var tileMap = (ObjectHandle<CTileMap>)EntityHandle.ParentScene.Ref.FindComponentOfBaseType<CTileMap>();
                        var layer = tileMap.Ref.GetLayer(1);

                        var cTileMapTile = projectile2.Ref.GetComponent<CTileMapTile>();

                        // Converting the spawn point to a tile index and back snaps it to that
                        // tile's world position.
                        var gridEntityPos = layer.Ref.GetWorldPositionForTileIndex(layer.Ref.GetTileIndexForWorldPosition(toAdd2));
                        var gridEntityPosFinal = new Vector3(gridEntityPos.X, gridEntityPos.Y, 0f);

                        var gridIndex = layer.Ref.GetTileIndexForWorldPosition(toAdd2);
                        cTileMapTile.Ref.TileX = gridIndex.X;
                        cTileMapTile.Ref.TileY = gridIndex.Y;

                        var tile = layer.Ref.GetClickedTile(toAdd2);

                        projectile2.Ref.GetComponent<CTransform>().Ref.Position = gridEntityPosFinal;


                        // The tile component's TileX and TileY are filled in above, before it is
                        // passed to SetTile.
                        layer.Ref.SetTile(cTileMapTile.Ref);
                    }
                }
                EntityHandle.ParentScene.Ref.AddEntity(projectile2);
            }
        }


    }
}
