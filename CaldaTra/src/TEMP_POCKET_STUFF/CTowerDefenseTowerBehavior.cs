/*
 * Drives one tower in a tower-defense scene. It registers editable settings in the entity's
 * property bag, then on each update picks a monster in range, turns toward it, fires projectile
 * prefabs on a timer, and switches sprite animations for building, idling and shooting. OnAdded
 * prepares the property bag and the monster list, and Update does all per-frame work, but only
 * while the game manager reports the game running. Targeting and firing share the targetMonster,
 * timePassed and nextFire fields, and firing waits until the build animation has run and set
 * builtDone. Tower positions are multiplied by 100 before being compared with monster positions,
 * and the attack range is scaled the same way.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using System.Linq;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// Update, InitializePropertyBag and createTowerBase fetch the entity's CSpriteAnimator,
    /// CTransform and CPropertyBag through .Ref without a null check, so the entity is expected to
    /// carry all three.
    /// </summary>
    public class CTowerDefenseTowerBehavior : CScriptable
    {
        /// <summary>
        /// Key of the direction property that InitializeProperties creates on this component, with
        /// a default of (-1, 0).
        /// </summary>
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";

        /// <summary>
        /// Set to true by the last branch of Update in every frame where no shot animation is
        /// playing. While it is true, Update plays the build animation and advances
        /// buildingTimePassed until the current animation's length is exceeded.
        /// </summary>
        public bool startBuildAnimation = false;

        /// <summary>
        /// Keys of the settings this component adds to the entity's CPropertyBag. The matching
        /// Property fields below are looked up with the same keys.
        /// </summary>
        public const string PropertyBagNameShootAnimation = "CTowerShootAnimation";
        public const string PropertyBagNameBuildAnimation = "CTowerBuildAnimation";
        public const string PropertyBagNameDefaultAnimation = "CTowerDefaultAnimation";
        public const string PropertyBagNameCost = "CTowerCost";
        public const string PropertyBagNameFireRate = "CTowerFireRate";
        public const string PropertyBagNameAttackRange = "CTowerAttackRange";
        public const string PropertyBagNameProjectile = "CTowerProjectile";
        public const string PropertyBagNameUpgradeTower = "CTowerUpgradeTower";

        /// <summary>
        /// The tower base animation both decides whether Update spawns a base entity and becomes
        /// the animation of that base's animator.
        /// </summary>
        public const string PropertyBagNameTowerBase = "CTowerBaseAnimation";

        // For build sound
        private const string PropertyNameBuildSound = "CTowerDefenseTowerBuildSoundProperty";
        /// <summary>
        /// Played once, in the first frame of the build phase, if a clip is assigned.
        /// </summary>
        private Property<ObjectHandle<AudioClip>> buildSound = null;

        /// <summary>
        /// Cached handles into the property bag, filled by InitializePropertyBag. Until then they
        /// are null, which the getters report as -1 or null.
        /// </summary>
        private Property<int> cost = null;
        private Property<float> fireRate = null;
        private Property<float> attackRange = null;
        private Property<ObjectHandle<SpriteAnimation>> ShootAnimationProperty = null;
        private Property<ObjectHandle<SpriteAnimation>> BuildAnimationProperty = null;
        private Property<ObjectHandle<SpriteAnimation>> DefaultAnimationProperty = null;
        private Property<ObjectHandle<SpriteAnimation>> TowerBaseAnimationProperty = null;
        /// <summary>
        /// Prefab instantiated once per shot by shootProjectile.
        /// </summary>
        private Property<ObjectHandle<PrefabWrapper>> projectile = null;
        /// <summary>
        /// Only read by getUpgradeTower and never used within this class.
        /// </summary>
        private Property<ObjectHandle<PrefabWrapper>> upgradeTower = null;


        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        private Property<Vector2> CurrentDirectionProperty;

        /// <summary>
        /// Assigned once, inside the guarded block of InitializePropertyBag.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag = default;
        /// <summary>
        /// Looked up lazily, in each update until it is found.
        /// </summary>
        private ObjectHandle<CTowerDefenseGameManager> manager;

        private bool gameRunning;

        /// <summary>
        /// Current target. It is reset to null when the monster leaves range, sits exactly on the
        /// tower, or any handle on the path to its transform is null, and that reset makes the next
        /// update search again.
        /// </summary>
        private ObjectHandle<CTowerDefenseMonster> targetMonster;
        /// <summary>
        /// Value of timePassed, in milliseconds, after which the next shot may fire. Starting at 0
        /// lets the first shot go as soon as the tower is built and a target is in range.
        /// </summary>
        private float nextFire = 0;
        /// <summary>
        /// Milliseconds of game time summed over every Update call. It is the clock both for firing
        /// and for timing the shoot animation.
        /// </summary>
        private float timePassed = 0;
        /// <summary>
        /// Refreshed at the start of each Update. getClosestMonster reads it, so it is only valid
        /// once an update has run.
        /// </summary>
        private CTransform transform;

        /// <summary>
        /// Becomes true when the build animation has outlasted its length. It gates both shooting
        /// and the default animation.
        /// </summary>
        private bool builtDone = false;

        /// <summary>
        /// Replaced with a fresh FindComponents result on each target search, and reversed in place
        /// by getClosestMonster.
        /// </summary>
        private List<ObjectHandle<CTowerDefenseMonster>> availableMonsters;

        private bool collisionRegistered = false;

        /// <summary>
        /// Milliseconds accumulated only while startBuildAnimation is true. It is never reset, so
        /// once it passes the animation length, later build phases end in the same frame they
        /// start.
        /// </summary>
        private double buildingTimePassed = 0;
        private bool propertyBagInitialized = false;
        /// <summary>
        /// Stays null until createTowerBase runs, and Update only calls that while it is null, so
        /// at most one base is spawned.
        /// </summary>
        public ObjectHandle<EntityBase> towerBaseEntity;

        /// <summary>
        /// Unit vector from tower to target in the ×100 space, which is also handed to projectiles.
        /// </summary>
        private Vector2 direction;
        private Vector2 towerPosition;
        private Vector2 targetPosition;

        /// <summary>
        /// While true, the default animation is not restarted and the build flag is not re-raised.
        /// </summary>
        private bool startShootAnimation = false;
        private float shootStartTime = 0;
        private bool builtSoundPlayed = false;

        /// <summary>
        /// Reads and writes the property created in InitializeProperties, so it can only be used
        /// after that method has run.
        /// </summary>
        public Vector2 CurrentDirection
        {
            get
            {
                return CurrentDirectionProperty.Value;

            }
            set
            {
                CurrentDirectionProperty.Value = value;
            }
        }

        public CTowerDefenseTowerBehavior(ISystemProvider systemProvider)
            : base(systemProvider)
        {
        }

        /// <summary>
        /// The property bag is set up before the list is created, so the bag handles exist before
        /// any Update.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
            availableMonsters = new List<ObjectHandle<CTowerDefenseMonster>>();


        }
        /// <summary>
        /// Creates the direction property with default (-1, 0). It also clears collisionRegistered,
        /// so the next Update hooks the collider event again.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            CurrentDirectionMetadata = this.CreateProperty(CTowerDefenseTowerBehavior.PropertyNameCurrentDirection, "category", "description", true, "", new Vector2(-1, 0));
            CurrentDirectionProperty = this.GetProperty(CurrentDirectionMetadata, false);
            collisionRegistered = false;

        }

        /// <summary>
        /// Adds every tower setting to the entity's CPropertyBag, with editor labels and tooltips,
        /// then caches a Property handle for each one. The flag makes repeated calls from OnAdded
        /// and Update do nothing after the first.
        /// </summary>
        public void InitializePropertyBag()
        {

            if (!propertyBagInitialized)
            {
                // Get our Property Bag
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation,
                    "", "", true, false, false, null);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootAnimation,
                    "", "", true, false, false, null);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameBuildAnimation,
                    "", "", true, false, false, null);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTowerBase,
                    "", "", true, false, false, null);

                // Defaults: cost 1, fire rate 5.0 seconds between shots, and attack range 5.0
                // blocks.
                propBag.Ref.CreateProperty<int>(PropertyBagNameCost,
                    "", "", true, false, false, 1);

                propBag.Ref.CreateProperty<float>(PropertyBagNameFireRate,
                    "", "", true, false, false, 5.0f);

                propBag.Ref.CreateProperty<float>(PropertyBagNameAttackRange,
                    "", "", true, false, false, 5.0f);

                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameProjectile,
                    "", "", true, false, false, default(ObjectHandle<PrefabWrapper>));

                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameUpgradeTower,
                    "", "", true, false, false, default(ObjectHandle<PrefabWrapper>));

                propBag.Ref.FriendlyNameMapping[PropertyBagNameBuildAnimation] = "Build     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameShootAnimation] = "Shoot     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameCost] = "Cost      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAttackRange] = "Range      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameFireRate] = "Fire Rate  ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameProjectile] = "Projectile    ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameUpgradeTower] = "Upgrade Tower";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDefaultAnimation] = "Default    ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTowerBase] = "Tower Base   ";

                propBag.Ref.ToolTipMapping[PropertyBagNameAttackRange] = "The number of blocks away from a monster before a tower will start shooting at it.";
                propBag.Ref.ToolTipMapping[PropertyBagNameFireRate] = "The number of seconds between attacks.";
                propBag.Ref.ToolTipMapping[PropertyBagNameCost] = "How much the tower costs to build.";
                propBag.Ref.ToolTipMapping[PropertyBagNameUpgradeTower] = "This object it what will be built when you tap on this tower in the game.";
                propBag.Ref.ToolTipMapping[PropertyBagNameProjectile] = "This is what the tower will shoot.";

                // Each setting is looked up only after it has been created, so every field refers
                // to the bag's own property.
                cost = propBag.Ref.GetProperty<int>(PropertyBagNameCost, false);
                fireRate = propBag.Ref.GetProperty<float>(PropertyBagNameFireRate, false);
                attackRange = propBag.Ref.GetProperty<float>(PropertyBagNameAttackRange, false);
                ShootAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootAnimation, false);
                BuildAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameBuildAnimation, false);
                DefaultAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation, false);
                TowerBaseAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTowerBase, false);
                projectile = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameProjectile, false);
                upgradeTower = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameUpgradeTower, false);

                // The build sound is created and cached after the other settings, but inside the
                // same guarded block.
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameBuildSound,
                    "", "", true, false, false, null);

                propBag.Ref.FriendlyNameMapping[PropertyNameBuildSound] = "Build      ";
                buildSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameBuildSound, false);

            }
            // Set outside the if, so it is true after any call.
            propertyBagInitialized = true;

        }
        /// <summary>
        /// One tick of the tower. It hooks the collider once, ensures the property bag and manager,
        /// and then, only while the game runs, spawns the base, acquires or drops a target, rotates
        /// and fires, and plays the build, default or shoot animation.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            // ElapsedGameTime is converted to milliseconds here, so every timer in this class is
            // in milliseconds.
            timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
            CSpriteAnimator CAnimator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;

            // Retried in every frame until a component implementing IComponentCollider exists and
            // its handle is valid.
            if (!collisionRegistered)
            {

                ObjectHandle col = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));

                if (col != null && col.ReferenceIsValid)
                {
                    IComponentCollider realCol = col.BaseRef as IComponentCollider;


                    // The subscribed handler is empty, so registering has no effect on behavior.
                    realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }

                // Runs in every frame until a collider is registered, logging the tower's position
                // each time.
                cb.LogCritical("I BE Tower MY location IS {0}", this.EntityHandle.Ref.Transform.Ref.Position);
            }

            if (propBag == null)
            {
                InitializePropertyBag();

                if (propBag == null)
                {
                    return;
                }
            }

            if (manager == null)
            {
                manager = EntityHandle.Ref.Engine.FindComponent<CTowerDefenseGameManager>();
            }

            if (manager != null && manager.Ref.gameRunning)
            {

                // Spawns the base once, if a base animation is assigned. The tower is first raised
                // 0.01 on Z, and the base is then placed 0.05 below the tower's Transform
                // position. For example, a tower at Z 0 moves to 0.01.
                if (TowerBaseAnimationProperty != null && TowerBaseAnimationProperty.Value != null && TowerBaseAnimationProperty.Value.Ref != null && towerBaseEntity == null)
                {
                    this.transform.Position = new Vector3(this.transform.Position.X, this.transform.Position.Y, this.transform.Position.Z + 0.01f);
                    towerBaseEntity = createTowerBase();
                }

                // Searches only when there is no target, so a target that is still in range is
                // kept even if another monster comes closer.
                if (targetMonster == null)
                {
                    availableMonsters = EntityHandle.Ref.Engine.FindComponents<CTowerDefenseMonster>();
                    targetMonster = getClosestMonster();
                }
                // Targets are searched for even before the tower is built, but rotating and firing
                // wait for builtDone.
                if (targetMonster != null && builtDone)
                {
                    if (targetMonster.Ref != null)
                    {
                        if (targetMonster.Ref.EntityHandle != null)
                        {
                            if (targetMonster.Ref.EntityHandle.Ref != null)
                            {
                                if (targetMonster.Ref.EntityHandle.Ref.GetComponent<CTransform>() != null)
                                {

                                    targetPosition = targetMonster.Ref.getPosition(); //world
                                    // Range is in blocks. The ×100 matches the tower's position to
                                    // the monster's scale. For example, range 5 gives radius 500
                                    // and sqrRadius 250000. A tower at (2,3) becomes (200,300),
                                    // and a monster at (500,300) is 90000 away squared, which is
                                    // in range.
                                    float radius = (attackRange.Value * 100.0f); //local to world
                                    float sqrRadius = radius * radius;

                                    towerPosition = new Vector2(transform.Position.X * 100.0f, transform.Position.Y * 100.0f);
                                    Vector2 posVec = towerPosition - targetPosition;
                                    float magSqr = posVec.LengthSquared();

                                    // The nonzero test keeps Normalize from being applied to a
                                    // zero vector when the monster sits exactly on the tower.
                                    if (magSqr < sqrRadius && magSqr != 0.0f)
                                    {
                                        //START SHOOTING
                                        direction = targetPosition - towerPosition;
                                        direction.Normalize();
                                        // acos of the dot product with straight up (0,-1) yields 0
                                        // to π. For direction (1,0), the dot is 0, which gives
                                        // π/2.
                                        float angle = getAngle(direction, new Vector2(0, -1));
                                        // With Down = (0,-1,0), the cross product's Z equals
                                        // direction.X, so targets to the right get a negative
                                        // angle. For (1,0) this makes the angle -π/2 about
                                        // Vector3.Forward.
                                        if (Vector3.Cross(Vector3.Down, new Vector3(direction, 0)).Z > 0.0f)
                                        {
                                            angle = -angle;
                                        }
                                        // Near-zero angles leave the previous rotation in place.
                                        if (Math.Abs(angle) > 0.001f)
                                        {
                                            transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Forward, angle);
                                        }

                                        if (timePassed > nextFire)
                                        {

                                            // Only the Property object is checked here, while
                                            // shootProjectile also checks its value. nextFire
                                            // moves fireRate seconds ahead, so a rate of 5.0 means
                                            // 5000 ms pass before the next shot.
                                            if (projectile != null)
                                            {
                                                // let's put some bullets in da gun

                                                nextFire = timePassed + fireRate.Value * 1000;
                                                shootProjectile(direction);
                                                // The shot time starts the shoot animation's timer.
                                                startShootAnimation = true;
                                                shootStartTime = timePassed;
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // Out of range or exactly on the tower, so the target is
                                        // dropped and a new one is searched for in the next frame.
                                        targetMonster = null;
                                    }

                                }
                                else
                                {
                                    targetMonster = null;
                                }

                            }
                            else
                            {
                                targetMonster = null;
                            }
                        }
                        else
                        {
                            targetMonster = null;
                        }
                    }
                    else
                    {
                        targetMonster = null;
                    }
                }


                // The build animation is restarted in every frame of the build phase, and the
                // sound is played only on the first.
                if (startBuildAnimation)
                {
                    if (BuildAnimationProperty != null && BuildAnimationProperty.Value != null && BuildAnimationProperty.Value.Ref != null)
                    {
                        // wheeee this is rad(k)
                        CAnimator.StartAnimation(BuildAnimationProperty.Value.Ref, false, false, true);
                    }

                    buildingTimePassed += time.ElapsedGameTime.TotalMilliseconds;

                    if (!builtSoundPlayed)
                    {
                        if (buildSound != null && buildSound.Value != null && buildSound.Value.ReferenceIsValid)
                        {

                            this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(buildSound.Value.Ref);

                        }
                        builtSoundPlayed = true;
                    }

                        // MaxDuration is multiplied by 1000 and compared against milliseconds. It
                        // belongs to whatever animation the animator is currently playing, which
                        // is the build animation only if one was assigned.
                        if (buildingTimePassed > CAnimator.CurrentAnimation.Ref.MaxDuration * 1000)
                    {
                        builtDone = true;
                        startBuildAnimation = false;
                    }
                }

                // Once the tower is built and not shooting, the default animation is started again
                // in every frame.
                if (builtDone && !startShootAnimation && DefaultAnimationProperty != null && DefaultAnimationProperty.Value != null && DefaultAnimationProperty.Value.Ref != null)
                {
                    CAnimator.StartAnimation(DefaultAnimationProperty.Value.Ref, false, true);
                }

                // While a shot animation plays, it is restarted each frame until timePassed has
                // moved past its length since shootStartTime. The else branch re-raises the build
                // flag whenever no shot animation is playing.
                if (startShootAnimation)
                {
                    // wheeee this is shoot(y)
                    if (ShootAnimationProperty != null && ShootAnimationProperty.Value != null && ShootAnimationProperty.Value.Ref != null)
                    {
                        CAnimator.StartAnimation(ShootAnimationProperty.Value.Ref, false);
                    }

                    if (timePassed - shootStartTime > CAnimator.CurrentAnimation.Ref.MaxDuration * 1000)
                    {
                        startShootAnimation = false;
                        return;
                    }
                }
                else
                {
                    //SECRET BUILD
                    this.startBuildingAnimation();
                }
            }

        }

        /// <summary>
        /// Returns a monster within range, or the current target if none is in range (Update only
        /// calls it when the target is null). It does not compare distances. Each in-range monster
        /// overwrites the result, so after the reversal the monster that appeared first in the list
        /// wins. For example, with A, B and C where B and C are in range, the order becomes C, B, A
        /// and the result is B.
        /// </summary>
        public ObjectHandle<CTowerDefenseMonster> getClosestMonster()
        {
            ObjectHandle<CTowerDefenseMonster> target = this.targetMonster;
            // Reverses the shared list in place, so each call flips the order again.
            availableMonsters.Reverse();
            foreach (ObjectHandle<CTowerDefenseMonster> monster in availableMonsters)
            {
                Vector2 monsterPosition = monster.Ref.getPosition(); //world
                                                                     // Ok so - tower and monster have different grid sizes
                                                                     // tower works in terms of fpscale-spritescale * 1 block = 0.01
                                                                     // monster works in terms of fpscale-spritescale * 1 block = 1.0

                float radius = (attackRange.Value * 100.0f); //local to world
                float sqrRadius = radius * radius;

                towerPosition = new Vector2(transform.Position.X * 100.0f, transform.Position.Y * 100.0f);
                Vector2 posVec = towerPosition - monsterPosition;
                float magSqr = posVec.LengthSquared();

                // The comparison is strict, so a monster exactly at the radius is not chosen.
                if (magSqr < sqrRadius)
                {
                    target = monster;
                }
            }
            return target;
        }
        /// <summary>
        /// Subscribed in Update, and does nothing.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
        }

        /// <summary>
        /// Only raises the flag. Update does the actual build work in later frames.
        /// </summary>
        public void startBuildingAnimation()
        {
            //make it build
            startBuildAnimation = true;
        }

        /// <summary>
        /// Returns an unsigned angle in radians, from 0 to π. It is only correct if both vectors
        /// are unit length, since the dot product is passed to acos directly.
        /// </summary>
        public float getAngle(Vector2 towardsMonster, Vector2 facingDirection)
        {
            double radAngle = Math.Acos(Vector2.Dot(towardsMonster, facingDirection));
            return (float)radAngle;
        }
        /// <summary>
        /// Returns -1 when the property bag has not been initialized, and the stored cost
        /// otherwise.
        /// </summary>
        public int getCost()
        {
            if (cost != null)
            {
                return cost.Value;
            }
            else return -1;

        }
        /// <summary>
        /// Returns the seconds between shots, or -1 before initialization.
        /// </summary>
        public float getAttackSpeed()
        {
            if (fireRate != null)
            {
                return fireRate.Value;
            }
            else return -1;
        }
        /// <summary>
        /// Returns the range in blocks, or -1 before initialization.
        /// </summary>
        public float getRange()
        {
            if (attackRange != null)
            {
                return attackRange.Value;
            }
            else return -1;
        }
        /// <summary>
        /// Null until Update has spawned the base.
        /// </summary>
        public ObjectHandle<EntityBase> getBaseTower()
        {
            return towerBaseEntity;
        }

        /// <summary>
        /// Null when the setting is missing or no prefab is assigned.
        /// </summary>
        public ObjectHandle<PrefabWrapper> getUpgradeTower()
        {
            if (upgradeTower != null && upgradeTower.Value != null)
            {
                return upgradeTower.Value;
            }

            return null;
        }

        /// <summary>
        /// Instantiates the projectile prefab, places it at the tower, gives it the direction,
        /// marks it as originating from the player, and adds it to the tower's scene.
        /// </summary>
        private void shootProjectile(Vector2 direction)
        {

            if (projectile != null && projectile.Value != null)
            {
                ObjectHandle<PrefabWrapper> projectilePrefab = projectile.Value;
                // gotta unwrap the entity HARD way - just making sure it's fully initialized
                PrefabWrapper theProjectile = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(projectilePrefab.Ref);
                // The entity handle is requested from the asset cache of the system provider that
                // created the wrapped object, not this component's own.
                ObjectHandle<EntityBase> projectileEntity = (ObjectHandle<EntityBase>)(object)theProjectile.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(theProjectile.WrappedObject.BaseRef);

                ObjectHandle<CTransform> projectileTrans = projectileEntity.Ref.GetComponent<CTransform>();

                if (projectileTrans != null)
                {
                    // X and Y come from the tower, and Z is forced to 0.
                    projectileTrans.Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y, 0);
                }

                ObjectHandle<CProjectile> proj = projectileEntity.Ref.GetComponent<CProjectile>();
                if (proj != null)
                {
                    // Direction is the unit vector computed in the ×100 space.
                    proj.Ref.originatedFromPlayer = true;

                    proj.Ref.CurrentDirection = direction;
                }
                // dispatch the sacrifice to the gods
                EntityHandle.Ref.ParentScene.Ref.AddEntity(projectileEntity);

            }
        }
        /// <summary>
        /// Builds a separate entity with a transform, a property bag, a sprite renderer and an
        /// animator, registers it with the asset cache, and adds it to the tower's scene. The
        /// caller stores the returned handle in towerBaseEntity.
        /// </summary>
        private ObjectHandle<EntityBase> createTowerBase()
        {

            // the path to all files we have
            IFilePathSystem filePathSystem = systemProvider.GetSystem<IFilePathSystem>();
            // the directory that holds all the boops and blops we have
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // we want to spawn the ball rolling on an entity
            // this is a little task - we need to populate it with all different elements
            // so let's do that!
            EntityBase projectileEntity = new EntityBase("TowerBase", systemProvider);

            // every entity needs to have a transform for location, rotation, and scale
            projectileEntity.AddComponent<CTransform>(new CTransform(systemProvider));
            // 0.05 below the tower on Z.
            projectileEntity.Transform.Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y, EntityHandle.Ref.Transform.Ref.Position.Z - 0.05f);
            // we want a property bag on here for keeping certain "variables"
            CPropertyBag pBagComp = new CPropertyBag(systemProvider);
            projectileEntity.AddComponent<CPropertyBag>(pBagComp);
            CSpriteAnimator cAnimator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // The renderer's initial image is the first frame of the tower animator's default
            // animation, so that animation needs at least one frame.
            CPropertyBag propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref;
            // let's just use an animation frame for this animation

            CSpriteRender spriteRender = new CSpriteRender(cAnimator.DefaultAnimation.Ref.AnimationFrames[0].Ref.FrameImage.Ref, CaldaTra.Graphics.DrawCommandBase.BlendState.AlphaBlend, CaldaTra.Graphics.DrawCommandBase.DepthBuffer.DepthRead, systemProvider);

            // Update only calls this method after checking that the base animation is set, which
            // makes this lookup non-null there.
            CSpriteAnimator thingy = new CSpriteAnimator(propBag.GetProperty<ObjectHandle<SpriteAnimation>>(CTowerDefenseTowerBehavior.PropertyBagNameTowerBase,false).Value.Ref, systemProvider);

            projectileEntity.AddComponent<CSpriteRender>(spriteRender);
            projectileEntity.AddComponent<CSpriteAnimator>(thingy);

            // The returned handle is what gets added to the scene and stored by Update.
            ObjectHandle<EntityBase> theFuckingBase = assetCache.RequestHandleForAsset<EntityBase>(projectileEntity);
            // and finally - let's add this thing to the entity's current scene
            EntityHandle.Ref.ParentScene.Ref.AddEntity(theFuckingBase);
            return theFuckingBase;

        }
    }
}
