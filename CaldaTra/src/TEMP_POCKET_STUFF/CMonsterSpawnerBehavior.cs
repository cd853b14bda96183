/*
 * Spawns copies of a configured prefab at this entity's position, paced by wave number and elapsed
 * wave time. Its editor-facing settings live in the entity's CPropertyBag: they are created once
 * in InitializePropertyBag and read through cached Property handles. Update lazily fetches the
 * animator, subscribes to the collider, falls back to bag setup, and, while the level is running,
 * registers this component with the CTowerDefenseGameManager. LevelStart and LevelEnd switch that
 * running flag. For each wave, startWave resets the counters and spawn is then called with the
 * wave number and the time elapsed in that wave.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CMonsterSpawnerBehavior : CScriptable, IGameStateMessageHandler
    {
        /// <summary>
        /// Key under which CurrentDirection is registered on this component in
        /// InitializeProperties, with a default of (-1, 0).
        /// </summary>
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";
        private PropertyMetadata<Microsoft.Xna.Framework.Vector2> CurrentDirectionMetadata;
        private Property<Microsoft.Xna.Framework.Vector2> CurrentDirectionProperty;

        /// <summary>
        /// Reads and writes go through CurrentDirectionProperty, so this is usable only after
        /// InitializeProperties has assigned it.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 CurrentDirection
        {
            get
            {
                return this.CurrentDirectionProperty.Value;
            }
            set
            {
                this.CurrentDirectionProperty.Value = value;
            }
        }

        /// <summary>
        /// Handle to the entity's CPropertyBag component, which holds the spawner settings instead
        /// of this component.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// These keys are used by CreateProperty, GetProperty and the friendly-name and tooltip
        /// maps alike, so each use must share the same string.
        /// </summary>
        public const string PropertyBagDefaultAnimation = "CTowerDefenseDefaultSpawnerAnimation";
        public const string PropertyBagNameCreateMonsterAnimation = "CSpawnerCreateMonsterAnimation";
        public const string PropertyNameWaitToSpawnTime = "CSpawnerWaitBetweenSpawnsTime";
        public const string PropertyNameNumberToSpawn = "CSpawnerNumberToSpawn";
        public const string PropertyNameMonsterToSpawn = "CSpawnerMonsterToSpawn";
        public const string PropertyNameStartActiveWaveNumber = "CSpawnerStartActiveWaveNumber";
        public const string PropertyNameEndActiveWaveNumber = "CSpawnerEndActiveWaveNumber";
        private Property<int> startActiveWaveNumber;
        private Property<int> endActiveWaveNumber;
        private Property<int> numberToSpawn;
        private Property<float> waitBetweenSpawnTime;
        private Property<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>> DefaultAnimationProperty;
        private Property<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>> CreateMonsterAnimationProperty;
        private Property<ObjectHandle<PrefabWrapper>> monsterToSpawn;
        private bool collisionRegistered = false;
        private bool propertyBagInitialized = false;
        /// <summary>
        /// Spawns made in the current wave. startWave resets it, and IsActive compares it with
        /// numberToSpawn.
        /// </summary>
        private int numberMonstersSpawned = 0;
        private double timeSinceLastMonster = 0;
        private float startWaitTime = 1000 * 3f;
        private ObjectHandle<CTowerDefenseGameManager> manager = null;
        /// <summary>
        /// This component's own handle, looked up each Update and passed to the manager's
        /// addSpawner.
        /// </summary>
        private ObjectHandle<CMonsterSpawnerBehavior> mySpawnerBehavior;
        bool gameRunning = false;
        /// <summary>
        /// Holds addSpawner's result, so registration is retried every running frame until it
        /// returns true.
        /// </summary>
        private bool addedMyselfAlready = false;
        /// <summary>
        /// Refreshed every Update. spawn dereferences it when a create animation is set, so Update
        /// must have run before then.
        /// </summary>
        private CSpriteAnimator animator;

        public bool waveSpawnActive
        {
            get; set;
        }
        public int myCurrentWaveNumber { get; private set; } = 1;
        private int managersCurrentWaveNumber;
        private int managersNumberofWaves;
        /// <summary>
        /// Wave time of the last spawn. After startWave it is zero, so the first spawn comes once
        /// waveTime reaches waitBetweenSpawnTime seconds.
        /// </summary>
        private TimeSpan waveTimeofLastSpawn;

        public CMonsterSpawnerBehavior(ISystemProvider systemProvider)
            : base(systemProvider)
        {
        }

        /// <summary>
        /// Creates the bag properties as soon as the component is attached, so the cached handles
        /// exist before Update or spawn use them.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        /// <summary>
        /// Besides registering CurrentDirection, this clears collisionRegistered, so the next
        /// Update subscribes to the collider again.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            CurrentDirectionMetadata = CreateProperty<Vector2>(CMonsterSpawnerBehavior.PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Microsoft.Xna.Framework.Vector2(-1, 0));
            CurrentDirectionProperty = this.GetProperty<Vector2>(CurrentDirectionMetadata, false);

            collisionRegistered = false;
        }


        /// <summary>
        /// propertyBagInitialized makes repeated calls skip property creation. The defaults are one
        /// monster per wave, one second apart, active on waves 1 through 3.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CMonsterSpawnerBehavior.PropertyBagDefaultAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CMonsterSpawnerBehavior.PropertyBagNameCreateMonsterAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(CMonsterSpawnerBehavior.PropertyNameMonsterToSpawn, "", "", true, false, false, null);

                propBag.Ref.CreateProperty<int>(CMonsterSpawnerBehavior.PropertyNameNumberToSpawn, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<float>(CMonsterSpawnerBehavior.PropertyNameWaitToSpawnTime, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<int>(CMonsterSpawnerBehavior.PropertyNameStartActiveWaveNumber, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<int>(CMonsterSpawnerBehavior.PropertyNameEndActiveWaveNumber, "", "", true, false, false, 3);

                propBag.Ref.FriendlyNameMapping[CMonsterSpawnerBehavior.PropertyBagNameCreateMonsterAnimation] = "New Monster   ";
                propBag.Ref.FriendlyNameMapping[CMonsterSpawnerBehavior.PropertyBagDefaultAnimation] = "Default            ";
                propBag.Ref.FriendlyNameMapping[CMonsterSpawnerBehavior.PropertyNameMonsterToSpawn] = "Monster         ";

                propBag.Ref.FriendlyNameMapping[CMonsterSpawnerBehavior.PropertyNameNumberToSpawn] = "Number of Monsters";
                propBag.Ref.FriendlyNameMapping[CMonsterSpawnerBehavior.PropertyNameWaitToSpawnTime] = "Time between Spawns";
                propBag.Ref.FriendlyNameMapping[CMonsterSpawnerBehavior.PropertyNameStartActiveWaveNumber] = "Wave number to start on";
                propBag.Ref.FriendlyNameMapping[CMonsterSpawnerBehavior.PropertyNameEndActiveWaveNumber] = "Wave number to end on";

                propBag.Ref.ToolTipMapping[CMonsterSpawnerBehavior.PropertyNameMonsterToSpawn] = "This is monster that will spawn from the spawner.";
                propBag.Ref.ToolTipMapping[CMonsterSpawnerBehavior.PropertyNameNumberToSpawn] = "This is the number of monsters this spawner will spawn each wave.";
                propBag.Ref.ToolTipMapping[CMonsterSpawnerBehavior.PropertyNameWaitToSpawnTime] = "This is the number of seconds between spawning that this spawner will wait.";
                propBag.Ref.ToolTipMapping[CMonsterSpawnerBehavior.PropertyNameStartActiveWaveNumber] = "This is the wave number that this spawner will begin spawning monsters on.";
                propBag.Ref.ToolTipMapping[CMonsterSpawnerBehavior.PropertyNameEndActiveWaveNumber] = "This is the wave number that this spawner will stop spawning monsters.";

                // The Property handles are cached here so later reads skip the string lookup.
                startActiveWaveNumber = (propBag.Ref.GetProperty<int>(CMonsterSpawnerBehavior.PropertyNameStartActiveWaveNumber, false));
                endActiveWaveNumber = (propBag.Ref.GetProperty<int>(CMonsterSpawnerBehavior.PropertyNameEndActiveWaveNumber, false));
                numberToSpawn = (propBag.Ref.GetProperty<int>(CMonsterSpawnerBehavior.PropertyNameNumberToSpawn, false));
                // This value is in seconds and is compared against TimeSpan.TotalSeconds in spawn.
                waitBetweenSpawnTime = (propBag.Ref.GetProperty<float>(CMonsterSpawnerBehavior.PropertyNameWaitToSpawnTime, false));

                monsterToSpawn = (propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(CMonsterSpawnerBehavior.PropertyNameMonsterToSpawn, false));
                DefaultAnimationProperty = (propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(CMonsterSpawnerBehavior.PropertyBagDefaultAnimation, false));
                CreateMonsterAnimationProperty = (propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(CMonsterSpawnerBehavior.PropertyBagNameCreateMonsterAnimation, false));

            }
            propertyBagInitialized = true;
        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            // The animator is fetched again every frame, so a replaced CSpriteAnimator component
            // is picked up.
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            CTransform entityTransform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            mySpawnerBehavior = EntityHandle.Ref.GetComponent<CMonsterSpawnerBehavior>();

            // Subscribes once, after a valid collider component is found. Until then the log line
            // below runs every frame.
            if (!collisionRegistered)
            {
                var collider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (collider != null && collider.ReferenceIsValid)
                {
                    IComponentCollider realCol = collider.BaseRef as IComponentCollider;
                    realCol.EntityCollisionEvent += this.RealCol_EntityCollisionEvent;
                    this.collisionRegistered = true;
                }
                cb.LogCritical("I BE DOOMBA MY ID IS {0}", EntityHandle.Ref.SerializedAssetId);
            }


            // Without a property bag none of the cached handles exist, so the frame ends here.
            if (propBag == null)
            {
                InitializePropertyBag();

                if (propBag == null)
                    return;
            }

            // Manager registration only happens between LevelStart and LevelEnd.
            if (gameRunning)
            {
                // The manager is searched for once. The handle stays null until the engine has
                // such a component, and the search repeats each frame until then.
                if (manager == null)
                {
                    manager = EntityHandle.Ref.Engine.FindComponent<CTowerDefenseGameManager>();
                }

                if (!addedMyselfAlready)
                {
                    if ((EntityHandle.Ref.GetComponent<CMonsterSpawnerBehavior>() != null) && manager != null)
                    {
                        addedMyselfAlready = manager.Ref.addSpawner(mySpawnerBehavior);
                    }

                }


            }

        }

        /// <summary>
        /// Both wave bounds are inclusive. For example, with start 1, end 3 and numberToSpawn 1,
        /// wave 2 with nothing spawned returns true. After one spawn it returns false, and wave 4
        /// returns false whatever the count.
        /// </summary>
        public bool IsActive(int currentManagerWave)
        {
            if (currentManagerWave < startActiveWaveNumber.Value || currentManagerWave > endActiveWaveNumber.Value)
            {
                return false;
            }

            if (numberMonstersSpawned >= numberToSpawn.Value)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Must run at each wave start. Otherwise the previous wave's count keeps IsActive false
        /// and the old last-spawn time delays the first spawn.
        /// </summary>
        public void startWave()
        {
            waveTimeofLastSpawn = new TimeSpan();
            numberMonstersSpawned = 0;
        }

        /// <summary>
        /// For example, with a 1-second wait and the last spawn at 0, a waveTime of 0.6s does
        /// nothing. A waveTime of 1.0s spawns and records 1.0, so the next spawn comes at 2.0s or
        /// later.
        /// </summary>
        public void spawn(int currentManagerWave, TimeSpan waveTime)
        {
            if (!IsActive(currentManagerWave))
            {
                return;
            }

            if ((waveTime - waveTimeofLastSpawn).TotalSeconds >= waitBetweenSpawnTime.Value)
            {
                if (CreateMonsterAnimationProperty.Value != null)
                {
                    // Plays the configured creation animation on this spawner's own animator,
                    // which was cached by Update.
                    animator.StartAnimation(CreateMonsterAnimationProperty.Value.Ref, false, false, true, false, false);
                }
                // The count rises before DoSpawnMonster, so a spawner with no prefab set still
                // uses up its quota.
                numberMonstersSpawned++;
                DoSpawnMonster();
                waveTimeofLastSpawn = waveTime;
            }

        }

        /// <summary>
        /// Receives collision events from the collider subscribed in Update. It takes no action.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
        }

        /// <summary>
        /// Instantiates the project prefab through the asset cache. It then asks the instance's own
        /// system provider for an entity handle, places the entity at the spawner's X and Y with Z
        /// set to 0, and adds it to the spawner's scene. It does nothing when no prefab is set.
        /// </summary>
        public void DoSpawnMonster()
        {
            if (monsterToSpawn != null && monsterToSpawn.Value != null)
            {

                ObjectHandle<PrefabWrapper> prefabHandle = monsterToSpawn.Value;
                PrefabWrapper instancedPrefabWrapper = base.systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(prefabHandle.Ref);
                ObjectHandle<EntityBase> instancedEntity = (ObjectHandle<EntityBase>)instancedPrefabWrapper.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(instancedPrefabWrapper.WrappedObject.BaseRef);

                instancedEntity.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y, 0);
                EntityHandle.Ref.ParentScene.Ref.AddEntity(instancedEntity);
            }
        }

        /// <summary>
        /// This is a game-state message. It enables manager registration in Update.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }

        /// <summary>
        /// This stops further registration attempts. It leaves any existing manager registration in
        /// place.
        /// </summary>
        public void LevelEnd()
        {
            gameRunning = false;
        }
    }
}
