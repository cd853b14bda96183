/*
 * Drives a boss enemy entity whose tunable settings live in the entity's CPropertyBag: speed,
 * health, damage, aggro distance, scale, animations, sounds, projectile, fire cooldown and loot.
 * Each Update finds the player, measures the distance and picks a behaviour. Inside the aggro
 * radius the boss alternates every 3000 ms between a ranged phase, where it stops horizontally and
 * fires projectile prefabs on a cooldown, and a melee phase, where it walks toward the player;
 * outside the radius it hands movement to MonsterPatrolState. getHit, spike collisions and
 * startDeathAnimation lower health or set the dying flag, and Update turns that flag into the
 * death animation, loot drop, entity removal and unload. InitializePropertyBag must run, from
 * OnAdded or the first Update, before the cached property fields are read.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Properties;
using System.Xml.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Audio;
using CaldaTra.TEMP_POCKET_STUFF.MonsterPatrol;

namespace CaldaTra.TEMP_POCKET_STUFF
{    
    /// <summary>
    /// Expects CPropertyBag, CTransform, CRigidBody and CSpriteAnimator on the same entity;
    /// InitializePropertyBag, Update and getHit fetch them with GetComponent and dereference them
    /// through Ref.
    /// </summary>
    public class CBossMonster : CScriptable
    {
        // monster movement variables
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";
        PropertyMetadata<Vector2> CurrentDirectionMetadata;
        Property<Vector2> CurrentDirectionProperty;
        /// <summary>
        /// Facing of the boss, stored in a scriptable property. Melee movement, animation choice
        /// and collision flipping test its X against exactly -1 or 1, and the move animations
        /// require the whole vector to be exactly (-1,0) or (1,0).
        /// </summary>
        public Vector2 CurrentDirection
        {
            get { return CurrentDirectionProperty.Value; }
            set { CurrentDirectionProperty.Value = value; }
        }

        /// <summary>
        /// Used only while the player is outside the aggro radius, where Update calls patrolStart
        /// every frame.
        /// </summary>
        MonsterPatrolState monsterPatrol = new MonsterPatrolState();
        /// <summary>
        /// Set when health reaches zero or below, by a spike collision, or by startDeathAnimation;
        /// once true, Update keeps running the death sequence every frame and never clears it.
        /// </summary>
        public bool dying = false;
        /// <summary>
        /// Guards the one-time teardown (loot, removal, unload), so a second dying frame before
        /// removal takes effect cannot drop loot twice.
        /// </summary>
        bool dead = false;
        /// <summary>
        /// Milliseconds since dying began, compared against the current animation's MaxDuration
        /// converted to milliseconds.
        /// </summary>
        double dyingtimepassed = 0;


        /// <summary>
        /// Adds the CurrentDirection property to this scriptable's own properties, separate from
        /// the CPropertyBag entries created in InitializePropertyBag.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // The default of (-1,0) makes a newly placed boss face left.
            CurrentDirectionMetadata = CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1, 0));
            CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata);
            // Clearing the flag makes the next Update subscribe to the collider's collision event
            // again.
            collisionRegistered = false;
        }

        ObjectHandle<CPropertyBag> propBag;
        public Property<int> health { get; private set; }
        public const string PropertyBagMoveAnimation = "CDoombaMonsterMoveAnimation";
        // move right
        public const string PropertyBagNameTakeDamageAnimation = "CDoombaMonsterTakeDamageAnimation";
        public const string PropertyBagNameDeathAnimation = "CDoombaMonsterDeathAnimation";
        public const string PropertyBagNameAttackAnimation = "CDoombaMOnsterAttackAnimation";
        public const string PropertyBagNameAttackRightAnimation = "CDoombaMonsterAttackRightAnimation";
        public const string PropertyNameMonsterAggroRadius = "CDoombaMonsterAggroRadius";
        public const string PropertyNameMonsterHealth = "Monster Health";
        public const string PropertyNameVelocity = "Monster Speed";
        public const string PropertyNameMonsterDamage = "Monster Damage";
        public const string propertyNameLootProperty = "CMonsterLootObject";
        public const string propertyNameFireRate = "CDoombaFireRate";
        Property<float> fireRate;
        const string propertyNameDoombaProjectile = "CDoombaProjectil";
        Property<ObjectHandle<PrefabWrapper>> projectile;

        const string PropertyNameTakeDamageSound = "CDoombaPropertyNameTakeDamage";
        const string PropertyNameDeathSound = "CDoombaPropertyNameDeathSound";
        Property<ObjectHandle<AudioClip>> takeDamageSound;
        Property<ObjectHandle<AudioClip>> deathSound;
        const string PropertyNameJumpSound = "CDoombaPropertyNameJumpSound";
        Property<ObjectHandle<AudioClip>> jumpSound;

        public const string PropertyBagMoveLeftAnimation = "CDoombaMonsterMoveLeftAnimation";
        // move left
        Property<ObjectHandle<SpriteAnimation>> MoveLeftAnimationProperty;
        Property<float> aggroRadius;
        Property<ObjectHandle<SpriteAnimation>> MoveAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> TakeDamageAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> AttackLeftAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> AttackRightAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;
        Property<float> scaleProperty;
        public const string PropertyBagNameScaleProperty = "CDoombaScaleProperty";
        /// <summary>
        /// Becomes true once RealCol_EntityCollisionEvent is attached to the entity's collider, so
        /// the handler is subscribed at most once per initialization.
        /// </summary>
        bool collisionRegistered;
        /// <summary>
        /// Lets InitializePropertyBag create the bag entries only once, while still re-applying
        /// scale on later calls.
        /// </summary>
        bool propertyBagInitialized = false;
        Property<float> velocity;
        Property<float> damage;
        /// <summary>
        /// While true, collisions with rectangle colliders neither flip facing nor clear inAir.
        /// </summary>
        public bool meleeAttacking { get; set; }
        ObjectHandle<CRigidBody> rigidBody;
        bool deathSoundStarted = false;
        /// <summary>
        /// Game time in milliseconds, summed over every Update since the component started;
        /// nextFire is an absolute deadline on this clock.
        /// </summary>
        float timePassed = 0;
        bool takeDamage = false;
        float takeDamageTime = 0;
        /// <summary>
        /// With the starting value of 1000, no projectile can be fired until more than one second
        /// of Update time has passed.
        /// </summary>
        float nextFire = 1000;
        bool startedRangedAttacking = false;
        float attackAnimationTimePassed = 0;
        bool inAir = false;
        bool withinMeleeRange = true;
        CTransform transform;
        Vector2 direction;
        /// <summary>
        /// Starts at 1300 and changes only once a player is found, so until then the boss stays
        /// inactive unless the aggro radius exceeds 1300.
        /// </summary>
        float distance = 1300;
        Vector2 playerPosition;
        bool attackingAtRange = false;
        bool isZeroGravity = false;
        bool gravityEstablish = false;
        bool activated = false;
        /// <summary>
        /// True whenever the boss is inactive, so the first frame after activation always enters
        /// the ranged form.
        /// </summary>
        bool justActivated = true;
        ObjectHandle playerReferenceHandle;
        ComponentBase playerReferenceComponent;
        CTransform playerReferenceTransform;
        Vector2 monsterPosition;
        /// <summary>
        /// Counts Update frames spent searching for the player; the search stops after 1000 failed
        /// frames until a lost player resets it.
        /// </summary>
        int playerCheckCount;
        Property<ObjectHandle<PrefabWrapper>> lootToDrop;
        /// <summary>
        /// Milliseconds spent in the current form; each phase ends once its timer passes 3000 and
        /// is then reset to zero.
        /// </summary>
        double meleeFormTimer = 0;
        double rangedFormTimer = 0;
        bool meleeForm;
        bool rangedForm;


        public CBossMonster(ISystemProvider systemProvider)
            : base(systemProvider)
        {

        }

        /// <summary>
        /// Creates the property bag entries as soon as the component joins an entity, so editor
        /// values exist before the first Update.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();

        }

        /// <summary>
        /// The bag entries are created, named and cached only once. Every call re-reads the scale
        /// and applies it to the transform, clamping values below 0.1 up to 0.1 (for example 0.05
        /// becomes 0.1). Z scale stays 1 so only the 2D size changes. The call also records the
        /// starting monster position.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                // The entity must already carry a CPropertyBag; propBag.Ref is dereferenced right
                // away.
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation, "", "", true, false, false, null); // move right
                propBag.Ref.FriendlyNameMapping[PropertyBagMoveAnimation] = "Move Right     "; // move right
                MoveAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveLeftAnimation, "", "", true, false, false, null); // move left
                propBag.Ref.FriendlyNameMapping[PropertyBagMoveLeftAnimation] = "Move  Left      "; // move left
                MoveLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveLeftAnimation);




                // Defaults: speed 1, health 1, damage 1, aggro radius 5; these take effect only if
                // the bag has no stored value under these names.
                propBag.Ref.CreateProperty<float>(PropertyNameVelocity, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<int>(PropertyNameMonsterHealth, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<float>(PropertyNameMonsterDamage, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackRightAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<float>(PropertyNameMonsterAggroRadius, "", "", true, false, false, 5);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(propertyNameLootProperty, "", "", true, false, false, null);

                propBag.Ref.FriendlyNameMapping[PropertyBagNameTakeDamageAnimation] = "Take Damage     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAttackAnimation] = "Attack Left  ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAttackRightAnimation] = "Attack Right  ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterAggroRadius] = "Aggro Distance";
                propBag.Ref.FriendlyNameMapping[PropertyNameVelocity] = "Move Speed      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterHealth] = "Health         ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterDamage] = "Damage       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die         ";
                propBag.Ref.FriendlyNameMapping[propertyNameLootProperty] = "Loot to Drop";

                propBag.Ref.ToolTipMapping[PropertyNameMonsterAggroRadius] = "This is the number of blocks away from the player the monster has to be before it will start shooting at the player.";
                propBag.Ref.ToolTipMapping[PropertyNameVelocity] = "This is how fast the monster will move around";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterHealth] = "This is how many hit points the monster has.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterDamage] = "This is how much damage the monster will be ";
                propBag.Ref.ToolTipMapping[propertyNameLootProperty] = "When the monster dies they will drop whatever you put here.";

                // Caches typed handles so Update reads values without a lookup by name; health is
                // public so other code can read remaining hit points.
                velocity = propBag.Ref.GetProperty<float>(PropertyNameVelocity);
                health = propBag.Ref.GetProperty<int>(PropertyNameMonsterHealth);
                damage = propBag.Ref.GetProperty<float>(PropertyNameMonsterDamage);
                AttackLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackAnimation);
                AttackRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackRightAnimation);
                TakeDamageAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation);
                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation);
                aggroRadius = propBag.Ref.GetProperty<float>(PropertyNameMonsterAggroRadius);
                lootToDrop = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(propertyNameLootProperty);

                // scale
                propBag.Ref.CreateProperty<float>(PropertyBagNameScaleProperty, "", "", true, false, false, 1);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameScaleProperty] = "Scale      ";
                propBag.Ref.ToolTipMapping[PropertyBagNameScaleProperty] = "This is how big the monster is. 1 is normal scale. 2 is twice as big. 3 is three times as big...";
                propBag.Ref.PropertyCategory[PropertyBagNameScaleProperty] = "CPropBagCategory_physics";
                scaleProperty = propBag.Ref.GetProperty<float>(PropertyBagNameScaleProperty);

                // sounds
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameTakeDamageSound] = "Take Damage    ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDeathSound] = "Death        ";
                takeDamageSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound);
                deathSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound);

                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameJumpSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameJumpSound] = "Jump      ";
                jumpSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameJumpSound);

                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(propertyNameDoombaProjectile, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[propertyNameDoombaProjectile] = "Projectile    ";
                propBag.Ref.ToolTipMapping[propertyNameDoombaProjectile] = "This is what the boss monster shoots at the player.";
                projectile = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(propertyNameDoombaProjectile);
                // The fire rate is stored in seconds and converted to milliseconds when Update
                // schedules the next shot.
                propBag.Ref.CreateProperty<float>(propertyNameFireRate, "", "", true, false, false, 1);
                propBag.Ref.FriendlyNameMapping[propertyNameFireRate] = "Shoot cooldown   ";
                propBag.Ref.ToolTipMapping[propertyNameFireRate] = "This is the amount of seconds that pass between shooting";
                fireRate = propBag.Ref.GetProperty<float>(propertyNameFireRate);
            }

            //Initialize transform with proper scale value
            float finalScale = scaleProperty.Value;
            if (finalScale < .1f)
            {
                finalScale = .1f;
            }
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            transform.SetScale(new Vector3(finalScale, finalScale, 1.0f));

            monsterPosition = new Vector2(transform.Position.X, transform.Position.Y);

            propertyBagInitialized = true;
        }

        /// <summary>
        /// Returns 1 when the health property is not yet created, so callers see a positive value.
        /// Otherwise it plays the damage sound if one is set and knocks the boss back opposite its
        /// facing. It then flags the take-damage animation and returns the health left after
        /// subtracting: health 10 hit for 3 returns 7, and the negative or zero result is what
        /// triggers dying in Update.
        /// </summary>
        public int getHit(int damage, float contactNormal)
        {
            if (null != health)
            {
                // play the sound effect always if it is set
                if (takeDamageSound != null && takeDamageSound.Value != null && takeDamageSound.Value.ReferenceIsValid)
                {
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(takeDamageSound.Value.Ref, false, false);
                }
                // Upward knockback of 5 normally, and none in zero gravity, where an upward push
                // would never be pulled back down.
                float upwardsJumpForce = 5f;
                if (isZeroGravity)
                {
                    upwardsJumpForce = 0;
                }
                
                // Replaces the whole rigid body velocity: facing X of 1 gives (-1, 5, 0), so any
                // current motion is discarded.
                Vector3 jumpVelocity = new Vector3(CurrentDirection.X * -1, upwardsJumpForce, 0);
                EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = jumpVelocity;

                takeDamage = true;
                return health.Value -= damage;
                
            }

            return 1;
        }

        /// <summary>
        /// Returns 0 until the property bag has created the damage property, so contact damage
        /// before initialization does nothing.
        /// </summary>
        public float getDamage()
        {
            if (null != damage)
            {
                return damage.Value;
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// Instantiates the projectile prefab, takes the entity handle from the prefab's origin
        /// asset cache, places it beside the boss and adds it to the boss's scene. The horizontal
        /// spawn offset is direction.X multiplied by scale, so larger bosses spawn shots further
        /// out; the vertical offset is direction.Y unscaled.
        /// </summary>
        void shootProjectile(Vector2 direction)
        {
            if (projectile != null && projectile.Value != null)
            {
                ObjectHandle<PrefabWrapper> projectileHandle = projectile.Value;
                PrefabWrapper projectilePrefab = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(projectileHandle.Ref);
                ObjectHandle<EntityBase> projectileEntity = (ObjectHandle<EntityBase>)projectilePrefab.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(projectilePrefab.WrappedObject.BaseRef);
                projectileEntity.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(transform.Position.X + direction.X * scaleProperty.Value, transform.Position.Y + direction.Y, 0);

                ObjectHandle<CProjectile> proj = projectileEntity.Ref.GetComponent<CProjectile>();
                // A prefab without a CProjectile component is still spawned, but without a
                // direction or owner set.
                if (proj != null)
                {
                    proj.Ref.CurrentDirection = direction;
                    // Marks the shot as enemy fire so projectile code can tell it apart from the
                    // player's shots.
                    proj.Ref.originatedFromPlayer = false;
                }
                EntityHandle.Ref.ParentScene.Ref.AddEntity(projectileEntity);
            }
        }

        /// <summary>
        /// Runs once per frame. Order matters: collider hookup and lazy initialization first, then
        /// the player search and distance, then activation and the melee or ranged phase, then
        /// death, and finally the take-damage animation, which is skipped once dying.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // Retried every frame until a collider component implementing IComponentCollider is
            // found and valid.
            if (!collisionRegistered)
			{
                ObjectHandle engine = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (engine != null && engine.ReferenceIsValid)
                {
                    IComponentCollider collider = engine.BaseRef as IComponentCollider;
                    collider.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
            }

            // null check prop bag
            if (propBag == null || !gravityEstablish)
            {
                if (propBag == null) { InitializePropertyBag(); }
                // Zero gravity is detected once, on the first update. It is true when the scene's
                // acceleration is exactly the zero vector.
                gravityEstablish = true;
                ObjectHandle<CForceAccumulatorAcceleration> fa = (ObjectHandle<CForceAccumulatorAcceleration>)EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CForceAccumulatorAcceleration>();
                if (fa != null)
                {
                    if (fa.Ref.DesiredAcceleration == new Vector3(0, 0, 0))
                    {
                        gravityEstablish = true;
                        isZeroGravity = true;
                    }
                }
                // Without a property bag the cached properties are null, so the frame stops here
                // rather than reading them.
                if (propBag == null) { return; }
            }

            if (rigidBody == null ) { rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>(); }
            
            

            // Searches the whole engine for a component implementing IPlayerComponent, once per
            // frame, until one is found or 1000 attempts have failed.
            if (playerCheckCount < 1000 && playerReferenceHandle == null)
            {
                playerReferenceHandle = EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(IPlayerComponent));
                if (playerReferenceHandle != null)
                {
                    playerReferenceComponent = ((ComponentBase)playerReferenceHandle.BaseRef);
                    playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                }
                playerCheckCount++;
            }

            if (playerReferenceHandle != null)
            {
                // If the player's component is gone, the handle and counter are reset so the
                // search starts over next frame; the distance below is still computed from the
                // last known player position.
                if (playerReferenceHandle.BaseRef != null)
                {
                    playerPosition = new Vector2(playerReferenceTransform.Position.X, playerReferenceTransform.Position.Y);
                }
                else
                {
                    playerReferenceHandle = null;
                    playerCheckCount = 0;
                }
                monsterPosition = new Vector2(transform.Position.X, transform.Position.Y);
                Vector2 difference = new Vector2(monsterPosition.X - playerPosition.X, monsterPosition.Y - playerPosition.Y);
                // Euclidean distance in world units, e.g. a difference of (3,4) gives 5, which is
                // compared with the aggro radius.
                distance = (float)Math.Sqrt(difference.X * difference.X + difference.Y * difference.Y);
            }

            // if player is within aggro range then monster becomes active
            if (distance < aggroRadius.Value)
            {
                activated = true;
            }
            else{
                activated = false;
            }

            if (activated)
            {
                // Entering aggro always starts with the ranged form; the melee form is reached
                // only after a full ranged phase.
                if (justActivated)
				{
                    rangedForm = true;
                    justActivated = false;
                }
                // monster's moving toward player
                if (rigidBody != null && rigidBody.ReferenceIsValid)
                {
                    // Unit vector from the boss toward the player, reused for projectile direction
                    // and the vertical part of CurrentDirection.
                    direction = playerPosition - monsterPosition;
                    direction.Normalize();
                }

                if (meleeForm)
                {
                    meleeFormTimer += time.ElapsedGameTime.TotalMilliseconds;
                    double timeInMeleeForm = 3000;

                    // Keeps vertical and depth velocity so gravity and knockback still act, and
                    // sets horizontal speed to facing X times the speed setting. Facing is updated
                    // only after this, so a change of side takes effect on the next frame.
                    rigidBody.Ref.Velocity = new Vector3(0, rigidBody.Ref.Velocity.Y, rigidBody.Ref.Velocity.Z) + new Vector3(CurrentDirection.X, 0, 0) * velocity.Value;
                    // Facing snaps to whichever side the player is on; when their X positions are
                    // equal, the boss faces left.
                    if (monsterPosition.X < playerPosition.X)
                    {
                        CurrentDirection = new Vector2(1, direction.Y);
                    }
                    else
                    {
                        CurrentDirection = new Vector2(-1, direction.Y);
                    }


                    // melee attacking animation
                    attackAnimationTimePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
                    {
                        if (CurrentDirection.X == -1 && AttackLeftAnimationProperty != null && AttackLeftAnimationProperty.Value != null && AttackLeftAnimationProperty.Value.Ref != null)
                        {
                            animator.StartAnimation(AttackLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                        }
                        else if (CurrentDirection.X == 1 && AttackRightAnimationProperty != null && AttackRightAnimationProperty.Value != null && AttackRightAnimationProperty.Value.Ref != null)
                        {
                            animator.StartAnimation(AttackRightAnimationProperty.Value.Ref, false, true, false, false, false);
                        }
                    }

                    // After more than 3000 ms of melee, the timer resets and the boss switches
                    // back to the ranged form.
                    if (meleeFormTimer > timeInMeleeForm)
                    {
                        meleeFormTimer = 0;
                        rangedForm = true;
                        meleeForm = false;
                    }
                }
                else
                {
                    if (rangedForm)
                    {
                        rangedFormTimer += time.ElapsedGameTime.TotalMilliseconds;
                        double timeInRangeForm = 3000;
                        // In the ranged form the boss stands still horizontally while keeping its
                        // vertical velocity.
                        rigidBody.Ref.Velocity = new Vector3(0, rigidBody.Ref.Velocity.Y, rigidBody.Ref.Velocity.Z);
                        if (projectile != null && projectile.Value != null)
                        {
                            // spawn projectile if you havent for a certain cooldown
                            if (timePassed > nextFire)
                            {
                                // Schedules the next shot: with a 1.5 s fire rate and timePassed
                                // at 4000, nextFire becomes 5500, so the next shot comes on the
                                // first frame after 5500 ms.
                                nextFire = timePassed + fireRate.Value * 1000; // find current time since start of game plus cooldown in milliseconds
                                startedRangedAttacking = true; // start animation
                                attackAnimationTimePassed = 0;
                                if (projectile != null && projectile.Value != null && projectile.Value.Ref != null)
                                {
                                    shootProjectile(direction);
                                }

                            }
                            // The flag is cleared at the end of this block, so the block runs only
                            // on the frame in which a shot was fired.
                            if (startedRangedAttacking) // for starting the animation
                            {
                                attackAnimationTimePassed += (float)time.ElapsedGameTime.TotalMilliseconds;

                                if (CurrentDirection.X == -1 && AttackLeftAnimationProperty != null && AttackLeftAnimationProperty.Value != null && AttackLeftAnimationProperty.Value.Ref != null)
                                {
                                    animator.StartAnimation(AttackLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                                }
                                else if (CurrentDirection.X == 1 && AttackRightAnimationProperty != null && AttackRightAnimationProperty.Value != null && AttackRightAnimationProperty.Value.Ref != null)
                                {
                                    animator.StartAnimation(AttackRightAnimationProperty.Value.Ref, false, true, false, false, false);
                                }


                                // Compares time since the shot with the current animation's
                                // MaxDuration in milliseconds before switching back to a move
                                // animation.
                                if (attackAnimationTimePassed > animator.CurrentAnimation.Ref.MaxDuration * 1000)
                                {
                                    if (CurrentDirection == new Vector2(-1, 0) && MoveLeftAnimationProperty != null && MoveLeftAnimationProperty.Value != null && MoveLeftAnimationProperty.Value.Ref != null)
                                    {
                                        animator.StartAnimation(MoveLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                                    }
                                    if (CurrentDirection == new Vector2(1, 0))
                                    {
                                        animator.StartAnimation(MoveAnimationProperty.Value.Ref, false, true, false, false, false);
                                    }
                                }

                                startedRangedAttacking = false; // end animation
                            }
                            }

                        // The ranged timer runs even when no projectile is configured, so the
                        // phase still hands over to melee after 3000 ms.
                        if (rangedFormTimer > timeInRangeForm)
                        {
                            rangedFormTimer = 0;
                            meleeForm = true;
                            rangedForm = false;
                        }
                    }
                }
                


                    
            }
            else if (!activated)
            {
                // Resets both forms so the next activation starts fresh in the ranged form.
                meleeForm = false;
                rangedForm = false;
                justActivated = true;
                // Called every inactive frame with the CurrentDirection property, through which
                // the patrol code can change the boss's facing.
                monsterPatrol.patrolStart(EntityHandle.Ref, CurrentDirectionProperty, 1, 1, 1, false, false, false);
                // The left move animation plays only when a right move animation is also set,
                // because this outer check gates both cases.
                if (MoveAnimationProperty != null && MoveAnimationProperty.Value != null && MoveAnimationProperty.Value.Ref != null)
                {
                    if (CurrentDirection == new Vector2(-1, 0) && MoveLeftAnimationProperty != null && MoveLeftAnimationProperty.Value != null && MoveLeftAnimationProperty.Value.Ref != null)
                    {
                        animator.StartAnimation(MoveLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                    }
                    if (CurrentDirection == new Vector2(1, 0))
                    {
                        animator.StartAnimation(MoveAnimationProperty.Value.Ref, false, true, false, false, false);
                    }
                    
                }
            }

            // Health at or below zero starts dying here; getHit subtracts without clamping, so
            // health can go negative.
            if (health.Value <= 0)
            {
                dying = true;
            }

            if (dying)
            {
                // Writes zero into the speed property itself, so the bag value stays at zero for
                // the rest of this component's life.
                velocity.Value = 0;
                // Without a death animation, the loot, removal and unload steps below run at once.
                bool hasDeathAnimation = deathAnimationProperty != null && deathAnimationProperty.Value != null && deathAnimationProperty.Value.Ref != null;
                {
                	if (hasDeathAnimation)
                	{
                		// Started every dying frame, so the death animation takes over from any
                		// attack, move or damage animation.
                		animator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true, false, false);
                	}
                	dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
					// deathSoundStarted makes the death sound play once even though this block
					// runs every frame.
					if (deathSound != null && deathSound.Value != null && deathSound.Value.ReferenceIsValid && !deathSoundStarted)
					{
						deathSoundStarted = true;
						systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(deathSound.Value.Ref, false, false);
					}
					// With a death animation, teardown waits until dying time passes that
					// animation's duration; without one, the first dying frame tears down.
					if ((!hasDeathAnimation || dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000) && !dead)
					{
						
						if (lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
						{
							dropLoot();
						}
						dead = true;
						EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
						// After removal from the scene, this component is also force-unloaded from
						// the asset cache.
						systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
					}
                }
            }

            // The take-damage animation plays until its duration passes, then the flag and timer
            // reset; without such an animation the duration of whatever animation is current is
            // used.
            if (takeDamage && !dying)
            {
                takeDamageTime += (float)time.ElapsedGameTime.TotalMilliseconds;
                if (TakeDamageAnimationProperty != null && TakeDamageAnimationProperty.Value != null && TakeDamageAnimationProperty.Value.Ref != null)
                {
                    animator.StartAnimation(TakeDamageAnimationProperty.Value.Ref, false, false, false, false, false);
                }
                if (takeDamageTime > animator.CurrentAnimation.Ref.MaxDuration * 1000)
                {
                    takeDamage = false;
                    takeDamageTime = 0;
                }

            }


        }

        // for seeing if monster should be attacking or not
        public float getAngle(Vector2 towardsMonster, Vector2 facingDirection)
        {
            return (float)Math.Acos((Vector2.Dot(towardsMonster, facingDirection)));
        }

        /// <summary>
        /// Runs for each collision reported by the entity's collider. Against tile maps and
        /// non-trigger rectangle colliders, a side contact whose normal opposes the facing flips
        /// CurrentDirection.X, and an upward normal (Y == 1) marks the boss as grounded. A spike
        /// contact kills the boss outright.
        /// </summary>
        void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            ObjectHandle<CTileMapCompositeCollider> compositeCol = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
            if (compositeCol != null && compositeCol.ReferenceIsValid)
            {
                // Example: facing (1,0) and hitting a wall whose normal is (-1,0) matches -1 ==
                // -1, so facing becomes (-1,0).
                if (e.ContactInformation.ContactNormal.X == -CurrentDirection.X)
                {
                    CurrentDirection = new Vector2(CurrentDirection.X * -1, CurrentDirection.Y);
                }
                if (e.ContactInformation.ContactNormal.Y == 1)
                {
                    inAir = false;
                }
            }

            ObjectHandle<CShootingPlayer_V2> player = e.CollidedEntity.GetComponent<CShootingPlayer_V2>();
            if (player != null){
                if (player.ReferenceIsValid)
                {
                }
            }

            //rigid body colliders
            ObjectHandle<CRectangleCollider> rectCol = e.CollidedEntity.GetComponent<CRectangleCollider>();
            
            // Skipped while meleeAttacking is set and for trigger colliders, so trigger volumes
            // never turn the boss around.
            if (rectCol != null && rectCol.ReferenceIsValid && !meleeAttacking && !rectCol.Ref.IsTrigger)
            {
                if (e.ContactInformation.ContactNormal.X == -CurrentDirection.X && !rectCol.Ref.IsTrigger)
                {
                    CurrentDirection = new Vector2(CurrentDirection.X * -1, CurrentDirection.Y);
                }
                if (e.ContactInformation.ContactNormal.Y == 1 && !rectCol.Ref.IsTrigger)
                {
                    inAir = false;
                }
            }

            ObjectHandle<CSpike> spike = e.CollidedEntity.GetComponent<CSpike>();
            if (spike != null)
            {
                if (spike.ReferenceIsValid)
                {
                    // Zeroing health as well keeps the health check in Update consistent with the
                    // dying flag.
                    health.Value = 0;
                    dying = true; // yes the boss can die to spikes
                }
            }
        }

        /// <summary>
        /// Only sets the flag; the animation, sound, loot and removal happen over later Update
        /// frames.
        /// </summary>
        public void startDeathAnimation()
		{
			dying = true;
		}

        /// <summary>
        /// Spawns the loot prefab at the boss's current X and Y with Z 0 and adds it to the boss's
        /// scene; Update calls this only when a loot prefab reference is set.
        /// </summary>
        void dropLoot()
		{
			if (lootToDrop != null)
			{
                ObjectHandle<PrefabWrapper> lootHandle = lootToDrop.Value;
                PrefabWrapper lootPrefab = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(lootHandle.Ref);
                ObjectHandle<EntityBase> loot = (ObjectHandle<EntityBase>)lootPrefab.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(lootPrefab.WrappedObject.BaseRef);
                loot.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y, 0);
                EntityHandle.Ref.ParentScene.Ref.AddEntity(loot);
			}
		}
    }
}
