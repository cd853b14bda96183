/*
 * Spawns copies of a prefab from an entity once a player comes near, one per interval, up to a set
 * count. The prefab, count, interval, direction and two animations live in the entity's
 * CPropertyBag; InitializePropertyBag creates and caches them, and Update keeps retrying it until
 * the bag exists. LevelStart and LevelEnd switch Update's spawning work on and off. While running,
 * Update finds a player, measures the distance to it and drives a timer that calls DoSpawnMonster,
 * which places each new entity one direction-offset from the spawner and adds it to the spawner's
 * scene.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CNonWaveMonsterSpawner : CScriptable, IGameStateMessageHandler
    {
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";
        public const string PropertyBagDefaultAnimation = "CTowerDefenseDefaultSpawnerAnimation";
        public const string PropertyBagNameCreateMonsterAnimation = "CSpawnerCreateMonsterAnimation";
        public const string PropertyNameWaitToSpawnTime = "CSpawnerWaitBetweenSpawnsTime";
        public const string PropertyNameNumberToSpawn = "CSpawnerNumberToSpawn";
        public const string PropertyNameMonsterToSpawn = "CSpawnerMonsterToSpawn";
        public const string PropertyNameSpawnerDirection = "CSpawnerDirection";

        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        private Property<Vector2> CurrentDirectionProperty;

        private ObjectHandle<CPropertyBag> propBag;
        private Property<Vector2> spawnerDirection;
        private Property<int> numberToSpawn;
        private Property<float> waitBetweenSpawnTime;
        private float startWaitTime = 3000;
        private Property<ObjectHandle<SpriteAnimation>> DefaultAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> CreateMonsterAnimationProperty;
        private Property<ObjectHandle<PrefabWrapper>> monsterToSpawn;
        private bool collisionRegistered;
        public Vector2 CurrentDirection { get { return CurrentDirectionProperty.Value; } set { CurrentDirectionProperty.Value = value; } }

        private bool propertyBagInitialized;
        /// <summary>
        /// Counts spawns across the whole lifetime; nothing shown resets it, so once it reaches the
        /// configured number the spawner stays idle.
        /// </summary>
        private int numberMonstersSpawned = 0;
        /// <summary>
        /// Milliseconds gathered since the last spawn, advanced only while activated and below the
        /// spawn count.
        /// </summary>
        private double timeSinceLastMonster = 0;
        private ObjectHandle playerReferenceHandle = null;
        private ComponentBase playerReferenceComponent = null;
        private CTransform playerReferenceTransform = null;
        private ObjectHandle<PlatformingPlayer> player2;
        private ObjectHandle<CRunningPlayer> player3;
        private ObjectHandle<CFlyingPlayer> player4;
        private ObjectHandle<CMazePlayer> player5;
        private ObjectHandle<CRPGPlayer> player6;
        private ObjectHandle<CMonsterSpawnerBehavior> mySpawnerBehavior;

        bool gameRunning = false;
        private CSpriteAnimator animator;
        private CTransform transform;
        int playerCheckCount = 0;
        bool activated = false;
        /// <summary>
        /// Starts at zero, so the spawner counts as in range until a player has been found and
        /// measured.
        /// </summary>
        float distance = 0;
        Vector2 playerPosition = new Vector2();

        /// <summary>
        /// False until the first spawn, which lets that spawn happen at once without waiting out
        /// the interval.
        /// </summary>
        bool firstSpawn = false;

        public CNonWaveMonsterSpawner(ISystemProvider systemProvider) : base(systemProvider)
        {

        }

        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            // Runs on attach so the bag properties and cached components are ready before the
            // first Update.
            InitializePropertyBag();
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            CurrentDirectionMetadata = CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1, 0));
            CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata, false);
            // Cleared here so that the next Update attaches to the entity's collider again.
            collisionRegistered = false;
        }

        public void InitializePropertyBag()
        {
            // The guard stops the bag properties from being created twice, but the component
            // lookups after it run on every call.
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                if (propBag == null)
                {
                    // Returning early leaves propertyBagInitialized false, so Update's retry goes
                    // through the full setup once a bag appears.
                    return;
                }
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagDefaultAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCreateMonsterAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyNameMonsterToSpawn, "", "", true, false, false, null);
                // Defaults: one spawn, a one-second interval, and (see below) a downward spawn
                // direction of (0, 1).
                propBag.Ref.CreateProperty<int>(PropertyNameNumberToSpawn, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<float>(PropertyNameWaitToSpawnTime, "", "", true, false, false, 1);

                propBag.Ref.FriendlyNameMapping[PropertyBagNameCreateMonsterAnimation] = "New Monster   ";
                propBag.Ref.FriendlyNameMapping[PropertyBagDefaultAnimation] = "Default            ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterToSpawn] = "Monster         ";
                propBag.Ref.FriendlyNameMapping[PropertyNameNumberToSpawn] = "Number of Monsters";
                propBag.Ref.FriendlyNameMapping[PropertyNameWaitToSpawnTime] = "Time between Spawns";

                propBag.Ref.ToolTipMapping[PropertyNameMonsterToSpawn] = "This it the monster or object that will come out of the spawner. You could also put a projectile here and your spawner will shoot things. Probably don't put players in here...it gets crowded and weird.";
                propBag.Ref.ToolTipMapping[PropertyNameNumberToSpawn] = "This is the number of things that will come out of the spawner.";
                propBag.Ref.ToolTipMapping[PropertyNameWaitToSpawnTime] = "This is the amount of time in seconds between spawning. A cooldown if you will.";

                propBag.Ref.CreateProperty<Vector2>(PropertyNameSpawnerDirection, "", "", true, false, false, new Vector2(0, 1));
                propBag.Ref.FriendlyNameMapping[PropertyNameSpawnerDirection] = "Spawn Direction ";
                spawnerDirection = propBag.Ref.GetProperty<Vector2>(PropertyNameSpawnerDirection, false);
                numberToSpawn = propBag.Ref.GetProperty<int>(PropertyNameNumberToSpawn, false);
                waitBetweenSpawnTime = propBag.Ref.GetProperty<float>(PropertyNameWaitToSpawnTime, false);
                monsterToSpawn = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyNameMonsterToSpawn, false);
                DefaultAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagDefaultAnimation, false);
                CreateMonsterAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCreateMonsterAnimation, false);
            }
            // These components are looked up again on each call, so the cached references follow
            // whatever the entity holds when setup last ran.
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            mySpawnerBehavior = EntityHandle.Ref.GetComponent<CMonsterSpawnerBehavior>();


            propertyBagInitialized = true;
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            // Keeps looking for a collider each frame until one is found; the handler is attached
            // only once, after which the flag blocks any repeat.
            if (!collisionRegistered)
            {
                ObjectHandle test = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (test != null && test.ReferenceIsValid)
                {

                    IComponentCollider col = (test.BaseRef as IComponentCollider);
                    col.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
                cb.LogCritical("I BE DOOMBA MY ID IS {0}", EntityHandle.Ref.SerializedAssetId);

            }
            // The bag may be added after this component, so setup is retried here and the frame is
            // skipped while it is still missing.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }
            }
            if (gameRunning)
            {
                // Searches the engine for the first component implementing IPlayerComponent;
                // playerCheckCount records how many frames searched.
                if (playerReferenceHandle == null)
                {
                    playerReferenceHandle = EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(IPlayerComponent));
                    if (playerReferenceHandle != null)
                    {
                        playerReferenceComponent = (ComponentBase)playerReferenceHandle.BaseRef;
                        playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                    }
                    playerCheckCount++;
                }
                if (playerReferenceHandle != null)
                {
                    // A dead reference clears the handle so the search runs again next frame;
                    // distance then keeps its last measured value.
                    if (playerReferenceHandle.BaseRef != null)
                    {
                        // Both positions are scaled by 100 before measuring. Example: spawner at
                        // (3, 4) and player at (0, 0) give a diff of (300, 400) and a distance of
                        // 500.
                        playerPosition = new Vector2(playerReferenceTransform.Position.X * 100f, playerReferenceTransform.Position.Y * 100f);
                        Vector2 myPosition = new Vector2(transform.Position.X * 100f, transform.Position.Y * 100f);
                        Vector2 diff = new Vector2(myPosition.X - playerPosition.X, myPosition.Y - playerPosition.Y);
                        distance = (float)Math.Sqrt(diff.X * diff.X + diff.Y * diff.Y);
                    }
                    else
                    {
                        playerReferenceHandle = null;
                    }

                }

                // With the ×100 scale, 1000 means 10 transform units. The 500 from the example
                // above activates the spawner.
                if (distance < 1000)
                {
                    activated = true;
                }
                else
                {
                    activated = false;
                }

                if (activated)
                {
                    if (numberMonstersSpawned < numberToSpawn.Value)
                    {
                        timeSinceLastMonster = timeSinceLastMonster + time.ElapsedGameTime.TotalMilliseconds;
                        // The interval is written back with a floor of 0.1 s, so a zero or
                        // negative setting still spaces spawns at least 100 ms apart.
                        if (waitBetweenSpawnTime.Value < .1f)
                        {
                            waitBetweenSpawnTime.Value = .1f;
                        }
                        // The interval is in seconds, while the timer is in milliseconds. Example:
                        // with 1.5 s and 16 ms frames, the spawn fires on the 94th frame, when the
                        // total reaches 1504 ms, which is above 1500.
                        if (timeSinceLastMonster > (waitBetweenSpawnTime.Value * 1000) || !firstSpawn)
                        {
                            if (CreateMonsterAnimationProperty.Value != null)
                            {
                                // The spawn animation starts only when one is set; the spawn
                                // itself happens either way.
                                animator.StartAnimation(CreateMonsterAnimationProperty.Value.Ref, false, false, true, false, false);
                            }

                            // The count goes up and the timer resets before DoSpawnMonster runs,
                            // so the timer measures from this frame even if no prefab is set.
                            numberMonstersSpawned++;
                            timeSinceLastMonster = 0;
                            DoSpawnMonster();
                            firstSpawn = true;
                        }
                        // MaxDuration is multiplied by 1000 to match the millisecond timer. Once
                        // that much time has passed since the last spawn, the default animation
                        // replaces the spawn animation. This check sits inside the count test, so
                        // it stops running after the final spawn.
                        if (animator.CurrentAnimation != null && DefaultAnimationProperty.Value != null && timeSinceLastMonster > (animator.CurrentAnimation.Ref.MaxDuration * 1000))
                        {
                            animator.StartAnimation(DefaultAnimationProperty.Value.Ref, false, false, false, false, false);
                        }
                    }
                }
            }
        }

        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
        }

        /// <summary>
        /// Public and ungated, so a direct call spawns one entity even when the count, timer and
        /// range checks would not allow it.
        /// </summary>
        public void DoSpawnMonster()
        {
            if (monsterToSpawn != null && monsterToSpawn.Value != null)
            {
                ObjectHandle<PrefabWrapper> templatRef = monsterToSpawn.Value;

                PrefabWrapper newEntity = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(templatRef.Ref);

                // The handle comes from the asset cache of the system provider the new entity came
                // from, not from this spawner's provider.
                ObjectHandle entityBase = newEntity.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(newEntity.WrappedObject.BaseRef);

                ObjectHandle<CProjectile> proj = ((ObjectHandle<EntityBase>)entityBase).Ref.GetComponent<CProjectile>();
                if (proj != null)
                {
                    // Only entities with a CProjectile get the spawner's direction, which is how a
                    // projectile prefab becomes a shot.
                    proj.Ref.CurrentDirection = spawnerDirection.Value;
                }

                ((ObjectHandle<EntityBase>)entityBase).Ref.GetComponent<CTransform>().Ref.Position = new Microsoft.Xna.Framework.Vector3(EntityHandle.Ref.Transform.Ref.Position.X + spawnerDirection.Value.X, EntityHandle.Ref.Transform.Ref.Position.Y + spawnerDirection.Value.Y, 0);
                // The spawn position is the spawner's position plus the direction, in transform
                // units, with z set to 0. Example: spawner at (2, 5) with direction (0, 1) gives
                // (2, 6, 0).
                EntityHandle.Ref.ParentScene.Ref.AddEntity((ObjectHandle<EntityBase>)entityBase);
            }
        }

        public void LevelStart()
        {
            // Only this flag changes; the spawn count, timer and found player keep their values
            // between levels.
            gameRunning = true;
        }

        public void LevelEnd()
        {
            gameRunning = false;
            
        }
    }
}
