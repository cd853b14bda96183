using CaldaTra.Engine;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Physics.Partitioning;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src;
using QuadTrees;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    [Collection("Device")]
    public class PhysicsTests
    {
        private readonly App app;

        public PhysicsTests(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// A level as the platformer template builds it (a tile map whose middle layer collides on
        /// "Ground", scene gravity) with a player box above a floor, played in a new engine the way
        /// the editor plays a loaded game. Raycast ground checks cast from where their objects stand.
        /// </summary>
        [Fact]
        public void APlayerFallsLandsAndStaysGroundedOnTheTileFloor()
        {
            app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                IAssetCacheSystem cache = game.GetSystem<IAssetCacheSystem>();
                ObjectHandle<Scene> scene = game.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("Level");

                EntityBase map = new EntityBase("The Map", game);
                map.AddComponent(new CTransform(game));
                map.AddComponent(new CTileMap(game));
                EntityBase middle = new EntityBase("Middle Layer", game);
                middle.AddComponent(new CTransform(game));
                CTileMapLayer layer = new CTileMapLayer("Middle Layer", 40, 40, new Vector2(1, 1), game);
                middle.AddComponent(layer);
                CTileMapCompositeCollider floor = new CTileMapCompositeCollider(layer, game);
                floor.CollidableLayers.Add("Ground");
                floor.IsStatic = true;
                middle.AddComponent(floor);
                middle.AddComponent(new CRigidBody(game));
                map.GetComponent<CTileMap>().Ref.SetLayer((int)TileLayerInformation.TileZLayer.MIDDLE_LAYER, layer);
                EntityBase gravity = new EntityBase("Gravity", game);
                gravity.AddComponent(new CForceAccumulatorAcceleration(new Vector3(0, -9.8f, 0), false, ForceCategories.Acceleration, game));

                EntityBase player = new EntityBase("Player", game);
                player.AddComponent(new CTransform(new Vector3(0, 3, 0), game));
                player.AddComponent(new CRigidBody(1, 0, game));
                CRectangleCollider box = new CRectangleCollider(new Vector2(-.5f, .5f), new Vector2(.5f, -.5f), game);
                player.AddComponent(box);
                CGroundAware ground = new CGroundAware(game);
                player.AddComponent(ground);
                // raycast ground checks from their own centre one unit down, over the floor and past its end
                EntityBase[] lookouts = { new EntityBase("Over", game), new EntityBase("Past", game) };
                for (int i = 0; i < 2; i++)
                {
                    lookouts[i].AddComponent(new CTransform(new Vector3(2 + i * 8, 1, 0), game));
                    lookouts[i].AddComponent(new CGroundAware(game) { GroundAwareImplementer = new GroundAwareImplementerAetherRaycast { RayEnd = new Vector2(0, -1) } });
                }

                foreach (EntityBase e in new[] { map, middle, gravity, player, lookouts[0], lookouts[1] })
                {
                    scene.Ref.AddEntity(cache.RequestHandleForAsset(e));
                }
                game.AddScene("Level", scene);
                game.Process();
                for (int x = -3; x <= 3; x++)
                {
                    EntityBase tile = new EntityBase("Tile", game);
                    tile.AddComponent(new CTransform(game));
                    CTileMapTile tileMapTile = new CTileMapTile(game);
                    tileMapTile.TileX = x;
                    tileMapTile.CollisionLayers.Add("Ground");
                    tile.AddComponent(tileMapTile);
                    scene.Ref.AddEntity(cache.RequestHandleForAsset(tile));
                    layer.SetTile(tileMapTile);
                }

                List<(EntityBase Other, Vector3 Normal)> hits = new List<(EntityBase, Vector3)>();
                box.EntityCollisionEvent += (s, e) => hits.Add((e.CollidedEntity, e.ContactInformation.ContactNormal));
                LoadedGameEngineRenderStateManager runner = new LoadedGameEngineRenderStateManager(app.Engine, game, LoadedGameEngineRenderStateManager.GameMode.PlayMode);
                CTransform transform = player.GetComponent<CTransform>().Ref;
                float lowest = float.MaxValue;
                for (int frame = 1; frame <= 180; frame++)
                {
                    runner.Update(new GameTime(TimeSpan.FromSeconds(frame / 60d), TimeSpan.FromSeconds(1 / 60d)));
                    lowest = Math.Min(lowest, transform.Position.Y);
                }

                // the box (shrunk 0.01 per side) rests on the floor's top edge at y 0.5
                Assert.InRange(lowest, 0.9f, 1.0f);
                Assert.InRange(transform.Position.Y, 0.95f, 1.0f);
                Assert.Contains(hits, h => h.Other == middle);
                Assert.All(hits, h => Assert.Equal(new Vector3(0, 1, 0), h.Normal));
                Assert.True(ground.IsGrounded);
                Assert.True(lookouts[0].GetComponent<CGroundAware>().Ref.IsGrounded);
                Assert.False(lookouts[1].GetComponent<CGroundAware>().Ref.IsGrounded);
            });
        }

        private record Box(RectangleF BoundingBox) : IQuadTreeContent;

        /// <summary>
        /// The quad tree's full search, for a box across the middle of a subdivided tree, returns
        /// the small item the box overlaps, which a smaller node holds.
        /// </summary>
        [Fact]
        public void QuadTreeFullSearchFindsItemsInSmallerNodes()
        {
            var tree = new QuadTree<Box>(app.Engine);
            var overlapped = new Box(new RectangleF(-0.65f, 0.65f, 0.1f, 0.1f));
            tree.Add(overlapped);
            for (int i = 0; i < 7; i++)
            {
                tree.Add(new Box(new RectangleF(-1.4f + i * 0.1f, 1.4f, 0.05f, 0.05f)));
            }
            var found = new List<Box>();
            tree.GetAllPossibleCollisionsTheStupidWayWhoEvenAreYou(new Box(new RectangleF(-0.7f, 0.7f, 0.4f, 0.4f)), found);
            Assert.Contains(overlapped, found);
        }
    }
}
