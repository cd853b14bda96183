/*
 * Behavior that mirrors ShootAction: each call instantiates the projectile prefab, places it at
 * the entity's position plus the Direction argument, and configures it. A CProjectile component
 * receives the direction and the player-origin flag. When there is no CProjectile, an entity
 * holding a CGroundBlock is snapped to a tile in tile-map layer 1 instead. Unlike ShootAction,
 * TEMPSpawnProjectile is not handled and no base method is called, so every call spawns.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.TEMP_POCKET_STUFF.MonsterPatrol;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateActions;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    public class ShootInDirectionBehavior : Behavior
    {
        Property<ObjectHandle<PrefabWrapper>> Projectile { get; set; }
        ISystemProvider SystemProvider { get; set; }

        bool Player { get; set; }

        public ShootInDirectionBehavior(Property<ObjectHandle<PrefabWrapper>> projectile, bool player)
        {
            Projectile = projectile;
            Player = player;

            // Sets the inherited Direction member to a MonsterDirection with AI.TowardsObject;
            // inside DoBehavior the Vector2 parameter of the same name hides this member.
            Direction = new MonsterDirection(MonsterDirection.AI.TowardsObject);

        }

        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            // Taken from the entity passed on each call, so the provider always matches the entity
            // currently being updated.
            SystemProvider = EntityHandle.OriginSystemProvider;

            if (Projectile != null && Projectile.Value != null)
            {
                ObjectHandle<PrefabWrapper> wrapper = Projectile.Value;
                PrefabWrapper obj = SystemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(wrapper.Ref);
                ObjectHandle<EntityBase> ent = (ObjectHandle<EntityBase>)obj.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(obj.WrappedObject.BaseRef);

                // Direction here is the method parameter: a direction of (0,-1) spawns the entity
                // one unit lower on Y than the owner.
                Vector3 newPosition = new Vector3(EntityHandle.Transform.Ref.Position.X + Direction.X, EntityHandle.Transform.Ref.Position.Y + Direction.Y, 0);

                ent.Ref.GetComponent<CTransform>().Ref.Position = newPosition;

                Vector2 dir = new Vector2(newPosition.X, newPosition.Y);

                ObjectHandle<CProjectile> projectile = ent.Ref.GetComponent<CProjectile>();

                // Only when this component is missing does the ground-block path below get a
                // chance to run.
                if (projectile != null)
                {
                    projectile.Ref.CurrentDirection = Direction;
                    projectile.Ref.originatedFromPlayer = Player;
                }
                else
                {
                    ObjectHandle<CGroundBlock> groundBlock = ent.Ref.GetComponent<CGroundBlock>();

                    if (groundBlock != null)
                    {
                        ObjectHandle<CTileMap> parent = (ObjectHandle<CTileMap>)EntityHandle.ParentScene.Ref.FindComponentOfBaseType<CTileMap>();
                        ObjectHandle<CTileMapLayer> layer = parent.Ref.GetLayer(1);
                        ObjectHandle<CTileMapTile> tile = ent.Ref.GetComponent<CTileMapTile>();
                        // World position to tile index and back gives the origin of the containing
                        // tile, so the block lands on the grid.
                        Vector2 origin = layer.Ref.GetWorldPositionForTileIndex(layer.Ref.GetTileIndexForWorldPosition(dir));

                        Vector3 p = new Vector3(origin.X, origin.Y, 0);

                        Point point = layer.Ref.GetTileIndexForWorldPosition(dir);

                        tile.Ref.TileX = point.X;
                        tile.Ref.TileY = point.Y;

                        ObjectHandle<CTileMapTile> clicked = layer.Ref.GetClickedTile(dir);

                        ent.Ref.GetComponent<CTransform>().Ref.Position = p;

                        layer.Ref.SetTile(tile.Ref);
                        // Added to the scene only after the tile indices, layer tile and snapped
                        // transform are all set, and the early return avoids adding it a second
                        // time below.
                        EntityHandle.ParentScene.Ref.AddEntity(ent);

                        return;
                    }
                }
                EntityHandle.ParentScene.Ref.AddEntity(ent);
            }

        }
    }
}
