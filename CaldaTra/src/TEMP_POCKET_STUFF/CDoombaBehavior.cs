/*
 * Drives one enemy entity: it registers its inspector settings in the entity's CPropertyBag, finds
 * the player, and on each Update points itself toward the player, walks or hops, fires a prefab
 * projectile on a timer, and plays attack, hurt, move and death animations. Update is the central
 * loop. The collider's collision event flips the facing at walls and clears the in-air flag on
 * landing, while getHit, startDeathAnimation and spike contact only set flags (takeDamage, dying)
 * that the next Update acts on. CurrentDirection, inAir, attacking, takeDamage and dying are the
 * state shared between these paths. InitializePropertyBag must run before Update reads any
 * property field; OnAdded calls it, and Update calls it again while propBag is still null.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Audio;
#endregion

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /* 
        This doomba behavior walks or hops toward the player once the player comes close enough,
        shoots a projectile if one is set, and turns around when it runs into walls.
     */
    public class CDoombaBehavior : CScriptable
    {
        #region Properties

        /// <summary>
        /// Metadata for the facing property; InitializeProperties creates it with a default of (-1,
        /// 0), so the monster faces left until the first Update.
        /// </summary>
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        private Property<Vector2> CurrentDirectionProperty;
        /// <summary>
        /// X is set to +1 or -1 on each Update and flipped by wall collisions. Y copies the rigid
        /// body's vertical velocity, so comparisons with (1, 0) or (-1, 0) only match while that
        /// velocity is exactly zero.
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
        /// <summary>
        /// Key under which InitializeProperties registers the facing property.
        /// </summary>
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";


        /// <summary>
        /// Stays null until InitializePropertyBag runs; Update treats null as the signal to
        /// initialize the bag and skip that frame.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag = null;
        #region SpriteAnimation Properties
        
        /// <summary>
        /// Keys for the animation entries in the bag. Each one is created in InitializePropertyBag
        /// and read back into the matching Property field.
        /// </summary>
        public const string PropertyBagMoveAnimation = "CDoombaMonsterMoveAnimation";
        public const string PropertyBagMoveLeftAnimation = "CDoombaMonsterMoveLeftAnimation";
        public const string PropertyBagNameTakeDamageAnimation = "CDoombaMonsterTakeDamageAnimation";
        public const string PropertyBagNameDeathAnimation = "CDoombaMonsterDeathAnimation";
        public const string PropertyBagNameAttackAnimation = "CDoombaMOnsterAttackAnimation";
        public const string PropertyBagNameAttackRightAnimation = "CDoombaMonsterAttackRightAnimation";

        private Property<ObjectHandle<SpriteAnimation>> MoveLeftAnimationProperty;
        
        public const string PropertyNameMonsterAggroRadius = "CDoombaMonsterAggroRadius";
        private Property<float> aggroRadius;
        
        #endregion

        #region monster attributes

        /// <summary>
        /// Set by startDeathAnimation or by spike contact and never cleared. While it is true,
        /// Update runs only the death sequence.
        /// </summary>
        public bool dying;
        /// <summary>
        /// Makes the loot drop, scene removal and unload happen once, even though the death branch
        /// runs on every frame.
        /// </summary>
        private bool dead;
        /// <summary>
        /// Milliseconds spent in the death branch, compared against the current animation's
        /// MaxDuration times 1000.
        /// </summary>
        private double dyingtimepassed;

        public const string PropertyNameMonsterHealth = "Monster Health";
        /// <summary>
        /// Null until the bag is initialized. getHit subtracts from Value, and spike contact sets
        /// it to 0.
        /// </summary>
        public Property<int> health { get; private set; }


        public const string PropertyNameVelocity = "Monster Speed";
        /// <summary>
        /// Horizontal speed, multiplied by CurrentDirection.X to give the rigid body's X velocity.
        /// </summary>
        private Property<float> velocity;

        
        public const string PropertyNameMonsterDamage = "Monster Damage";
        /// <summary>
        /// Read by getDamage. Before the bag exists it is null and getDamage returns 0.
        /// </summary>
        private Property<float> damage;

        /// <summary>
        /// Set by getHit. While it is true, Update plays the hurt animation and does no movement.
        /// </summary>
        private bool takeDamage;
        /// <summary>
        /// Milliseconds the hurt state has lasted. It is reset to 0 when the state ends.
        /// </summary>
        private float takeDamageTime;

        public const string propertyNameLootProperty = "CMonsterLootObject";
        /// <summary>
        /// Prefab spawned by dropLoot at the monster's position when the death sequence ends.
        /// </summary>
        private Property<ObjectHandle<PrefabWrapper>> lootToDrop;

        public const string PropertyNameJumpingMonster = "CDoombaBoolJumpinngProperty";
        /// <summary>
        /// When true, the monster starts a new jump on every Update where inAir is false, which
        /// gives continuous hopping.
        /// </summary>
        private Property<bool> isJumping;
        public const string propertyNameJumpHeight = "CDoombaJumpHeight";
        /// <summary>
        /// Used directly as the upward Y velocity of a hop; the default is 6.
        /// </summary>
        private Property<float> jumpHeight;

        
        private Property<ObjectHandle<SpriteAnimation>> MoveAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> TakeDamageAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> AttackLeftAnimationProperty;

        private Property<ObjectHandle<SpriteAnimation>> AttackRightAnimationProperty;
        
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;

        /// <summary>
        /// Set when a projectile is fired. While it is true, movement is skipped in Update and
        /// rectangle-collider wall bounces are ignored.
        /// </summary>
        public bool attacking { get; set; }


        

        /// <summary>
        /// Update subscribes to the collider's EntityCollisionEvent once, when this flag is false
        /// and a valid collider exists. InitializeProperties resets it to false.
        /// </summary>
        private bool collisionRegistered = false;

        /// <summary>
        /// Keeps properties from being created twice. The scale step at the end of
        /// InitializePropertyBag still runs on every call.
        /// </summary>
        private bool propertyBagInitialized = false;

        /// <summary>
        /// The timePassed value (in ms) that must be exceeded before the next shot. Starting at
        /// 1000 means no shot fires before one second of accumulated Update time.
        /// </summary>
        private float nextFire = 1000;

        public const string propertyNameFireRate = "CDoombaFireRate";
        /// <summary>
        /// Seconds between shots. It is converted to milliseconds when nextFire is scheduled.
        /// </summary>
        private Property<float> fireRate;

        /// <summary>
        /// Fetched lazily on the first Update that gets past the bag check, then reused.
        /// </summary>
        ObjectHandle<CRigidBody> rigidBody = null;
        private const string propertyNameDoombaProjectile = "CDoombaProjectil";
        private Property<ObjectHandle<PrefabWrapper>> projectile;
        
        private const string PropertyNameTakeDamageSound = "CDoombaPropertyNameTakeDamage";
        private const string PropertyNameDeathSound = "CDoombaPropertyNameDeathSound";
        private Property<ObjectHandle<AudioClip>> takeDamageSound;
        private Property<ObjectHandle<AudioClip>> deathSound;
        /// <summary>
        /// Keeps the death clip from playing again on every frame of the death branch.
        /// </summary>
        private bool deathSoundStarted = false;

        private const string PropertyNameJumpSound = "CDoombaPropertyNameJumpSound";
        private Property<ObjectHandle<AudioClip>> jumpSound;

        /// <summary>
        /// Running total of elapsed milliseconds over all Updates. It is the clock that nextFire is
        /// measured against.
        /// </summary>
        private float timePassed;
        /// <summary>
        /// Milliseconds the current attack animation has played.
        /// </summary>
        private float attackAnimationTimePassed;
        /// <summary>
        /// Set when a hop starts and cleared by a collision whose normal Y is exactly 1. A jumping
        /// monster therefore hops again only after such a landing contact.
        /// </summary>
        private bool inAir;

        private ObjectHandle playerReferenceHandle;
        private ComponentBase playerReferenceComponent;
        private CTransform playerReferenceTransform;
        /// <summary>
        /// Counts player lookups made while no player is cached, up to 1000. It is reset to 0 when
        /// the cached player handle loses its reference, so a reloaded level is searched again.
        /// </summary>
        private int playerCheckCount;
        /// <summary>
        /// Monster and player positions are transform positions multiplied by 100. The activation
        /// threshold of 1200 is therefore 12 transform units.
        /// </summary>
        private Vector2 monsterPosition;
        private Vector2 playerPosition;

        /// <summary>
        /// True when the scene's acceleration component has a desired acceleration of exactly zero.
        /// getHit then gives knockback no upward part.
        /// </summary>
        private bool isZeroGravity;
        /// <summary>
        /// Makes the scene acceleration check run only on the first Update.
        /// </summary>
        private bool gravityEstablish;

        /// <summary>
        /// Cached by InitializePropertyBag and read in Update for the monster's position.
        /// </summary>
        private ObjectHandle<CTransform> transform;
        /// <summary>
        /// Scaled distance to the player. It is only recomputed while a player handle is cached and
        /// starts at 0, so before any player is found it counts as within range.
        /// </summary>
        private float distance;
        /// <summary>
        /// Latched: once the player has come within range, the monster keeps attacking and moving
        /// even after the player leaves.
        /// </summary>
        private bool activated;
        #endregion

        #region scaling
        public const string PropertyBagNameScaleProperty = "CDoombaScaleProperty";
        /// <summary>
        /// Uniform scale read in InitializePropertyBag and applied to the transform's X and Y.
        /// </summary>
        Property<float> scaleProperty = null;

        #endregion
        

        #endregion

        /// <summary>
        /// Only passes the system provider to the base class. The systemProvider used below for
        /// audio and asset caching comes from there.
        /// </summary>
        public CDoombaBehavior(ISystemProvider systemProvider)
            : base(systemProvider)
        {

        }

        #region Overrides
        /// <summary>
        /// Builds the property bag as soon as the component is attached to an entity.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        /// <summary>
        /// Registers the CurrentDirection property in the component's own property set, separate
        /// from the CPropertyBag entries.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Default facing (-1, 0): moving left with no vertical velocity.
            CurrentDirectionMetadata = CreateProperty(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1f, 0f));
            CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata);
            // Makes Update subscribe to the collider again.
            collisionRegistered = false;
        }
        #endregion
        
        #region PropertyBag Initializer

        /*
         * Adds all the properties to the propertybag.  It's
         * a lot of code that will sit in all the sample behavior.  Might
         * need to just move this out of the entity class to clean things up a bit.  :D
         */
        public void InitializePropertyBag()
        {
            

            // Each entry follows the same pattern: CreateProperty registers key, type and default;
            // FriendlyNameMapping and ToolTipMapping set the inspector label and tooltip;
            // GetProperty returns the Property whose Value this class reads.
            if (!propertyBagInitialized)
            {
                //grab the datapropertybag component, these are
                //all the properties available in the inspector
                propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();

                #region Sprite Animation Properties
                //add new property (type, key, category, description, isVisible(typically just true), defaultValue
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagMoveAnimation] = "Move Right     ";
                MoveAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagMoveLeftAnimation] = "Move  Left      ";
                MoveLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveLeftAnimation);
                

                // Defaults: speed 1, health 1 and damage 1. Aggro distance, also 1, is registered
                // a few lines below.
                propBag.Ref.CreateProperty<float>(PropertyNameVelocity, "", "", true, false, false, 1f);

                propBag.Ref.CreateProperty<int>(PropertyNameMonsterHealth, "", "", true, false, false, 1);

                propBag.Ref.CreateProperty<float>(PropertyNameMonsterDamage, "", "", true, false, false, 1f);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackRightAnimation, "", "", true, false, false, null);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackAnimation, "", "", true, false, false, null);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, "", "", true, false, false, null);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false, false, null);

                propBag.Ref.CreateProperty<float>(PropertyNameMonsterAggroRadius, "", "", true, false, false, 1f);

                // Holds a prefab handle, or null for no loot.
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

                // Inspector text shown for the aggro distance entry.
                propBag.Ref.ToolTipMapping[PropertyNameMonsterAggroRadius] = "This is how many blocks away from the player the monster will be " +
                                                                                "before it starts to get angry run at the player.";
                propBag.Ref.ToolTipMapping[PropertyNameVelocity] = "This is how fast the monster will move.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterHealth] = "This is how many hit points the monster has.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterDamage] = "This is how much damage the monster will be " ;
                propBag.Ref.ToolTipMapping[propertyNameLootProperty] = "When the monster dies they will drop whatever you put here.";

                //now "get" the property so we can use it later in the class.
                velocity = propBag.Ref.GetProperty<float>(PropertyNameVelocity);

                health = propBag.Ref.GetProperty<int>(PropertyNameMonsterHealth);

                damage = propBag.Ref.GetProperty<float>(PropertyNameMonsterDamage);

                AttackLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackAnimation);

                AttackRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackRightAnimation);

                TakeDamageAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation);

                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation);

                aggroRadius = propBag.Ref.GetProperty<float>(PropertyNameMonsterAggroRadius);

                lootToDrop = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(propertyNameLootProperty);
                #endregion

                #region scale

                // Scale defaults to 1 and is grouped under the physics category in the inspector.
                propBag.Ref.CreateProperty<float>(PropertyBagNameScaleProperty, "", "", true, false, false, 1f);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameScaleProperty] = "Scale      ";
                propBag.Ref.PropertyCategory[PropertyBagNameScaleProperty] ="CPropBagCategory_physics";
                
                scaleProperty = propBag.Ref.GetProperty<float>(PropertyBagNameScaleProperty);

                #endregion

                #region Sound Properties
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameTakeDamageSound] = "Take Damage    ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDeathSound] = "Death        ";

                // Clips are played through the audio manager system only when their handle
                // reference is valid.
                takeDamageSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound);
                deathSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound);
                #endregion

                #region Jumping Sound
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameJumpSound, "", "", true, false, false, null);

                propBag.Ref.FriendlyNameMapping[PropertyNameJumpSound] = "Jump      ";
                jumpSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameJumpSound);
                #endregion


                #region projectile properties
                // Null means the monster never fires. Update checks this before scheduling shots.
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(propertyNameDoombaProjectile, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[propertyNameDoombaProjectile] = "Projectile    ";
                propBag.Ref.ToolTipMapping[propertyNameDoombaProjectile] = "This is the object that this monster will shoot. It does not aim.";
                projectile = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(propertyNameDoombaProjectile);


                // Defaults to one shot per second.
                propBag.Ref.CreateProperty<float>(propertyNameFireRate, "", "", true, false, false, 1f);
                propBag.Ref.FriendlyNameMapping[propertyNameFireRate] = "Fire Rate   ";
                propBag.Ref.ToolTipMapping[propertyNameFireRate] = "This is the number of seconds between shooting.";

                fireRate = propBag.Ref.GetProperty<float>(propertyNameFireRate);

                // Defaults to an upward velocity of 6 per hop.
                propBag.Ref.CreateProperty<float>(propertyNameJumpHeight, "", "", true, false, false, 6f);
                propBag.Ref.FriendlyNameMapping[propertyNameJumpHeight] = "Jump height    ";
                propBag.Ref.ToolTipMapping[propertyNameJumpHeight] = "This is the height the monster will jump.";
                jumpHeight = propBag.Ref.GetProperty<float>(propertyNameJumpHeight);


                // Off by default, so the monster walks instead of hopping.
                propBag.Ref.CreateProperty<bool>(PropertyNameJumpingMonster, "", "", true, false, false, false);
                propBag.Ref.ToolTipMapping[PropertyNameJumpingMonster] = "If this checkbox is checked then this "+
                                                                         "monster will jump every time it hits the ground. It's more of a "+
                                                                         "hop really.  It's a hopping monster.";
                propBag.Ref.FriendlyNameMapping[PropertyNameJumpingMonster] = "Jumping";
                isJumping = propBag.Ref.GetProperty<bool>(PropertyNameJumpingMonster);
                #endregion

            }
            // This runs on every call, including calls after the bag already exists, so the
            // current scale value is reapplied each time.
            float scaleAmount = scaleProperty.Value;
            transform = this.EntityHandle.Ref.GetComponent<CTransform>();

            // Clamps tiny or negative scales: 0 or 0.05 becomes 0.1, while 2 stays 2.
            if (scaleAmount < .1f)
            {
                scaleAmount = .1f;
            }
            // Z scale stays 1, so only the 2D footprint changes.
            transform.Ref.SetScale(new Vector3(scaleAmount, scaleAmount, 1));

            propertyBagInitialized = true;
        }
        #endregion

        #region GetHit
        /*
         * Applies damage to the monster, plays the hurt sound
         * and knocks it back.
         */
        public int getHit(int damage, float contactNormal)
        {
            // Before the bag is initialized, health is null: no sound, no knockback, no hurt
            // state, and the return value is 1.
            if (health != null)
            {
                
                // The clip plays only when the property, its handle and the handle's reference all
                // exist.
                if (takeDamageSound != null)
                {
                    if (takeDamageSound.Value != null)
                    {
                        if (takeDamageSound.Value.ReferenceIsValid)
                        {
                            systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(takeDamageSound.Value.Ref, false, false);
                        }
                    }
                }
                

                // Knockback gets an upward velocity of 5 unless the scene was found to have zero
                // gravity.
                float vert = 5;
                
                if (isZeroGravity)
                {
                    vert = 0;
                }
                
                // The X part is opposite to the facing, which points toward the player. With the
                // player to the right, the facing X is 1 and the velocity becomes (-1, 5, 0). Z is
                // zeroed.
                Vector3 newVelocity = new Vector3(CurrentDirection.X * -1, vert, 0);

                
                this.EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = newVelocity;

                
                // Update plays the hurt animation and pauses movement until that animation's
                // duration has passed.
                takeDamage = true;
                // Returns the health after subtraction, which can go negative, e.g. 1 - 3 = -2.
                // This method does not set dying itself.
                return health.Value -= damage;
            }
            else
            {
                return 1;
            }

        }
        #endregion

        #region getDamage
        /*
         *
         * Called when this monster hits a player and you need to deal some damage that it wants you to have
         * 
         */
        public float getDamage()
        {
            // Returns 0 until the bag has been initialized.
            if (damage != null)
            {
                return damage.Value;
            }
            else
            {
                return 0;
            }
        }
        #endregion



        /// <summary>
        /// Spawns the projectile prefab as a new entity, places it one direction step from the
        /// monster, aims it, and adds it to the monster's scene.
        /// </summary>
        private void shootProjectile(Vector2 direction)
        {

            if (projectile != null)
            {
                if (projectile.Value != null)
                {
                    ObjectHandle<PrefabWrapper> weaponHandle = projectile.Value;
                    // Creates a fresh instance of the project prefab through the asset cache.
                    PrefabWrapper prefabWrapper = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(weaponHandle.Ref);


                    // Resolves the spawned entity's handle through the asset cache of the system
                    // provider that owns the wrapped object.
                    ObjectHandle<EntityBase> entityHandle = (ObjectHandle<EntityBase>)prefabWrapper.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(prefabWrapper.WrappedObject.BaseRef);
                    CTransform trans = entityHandle.Ref.GetComponent<CTransform>().Ref;
                    // The offset uses the full direction, vertical part included. For a monster at
                    // (3, 2) facing (-1, 0), the projectile starts at (2, 2, 0).
                    trans.Position = new Vector3(this.EntityHandle.Ref.Transform.Ref.Position.X + direction.X, this.EntityHandle.Ref.Transform.Ref.Position.Y + direction.Y, 0);
                    ObjectHandle<CProjectile> projectileHandle = entityHandle.Ref.GetComponent<CProjectile>();
                    // A prefab without a CProjectile component is still added to the scene, just
                    // without a direction.
                    if (projectileHandle != null)
                    {
                        projectileHandle.Ref.CurrentDirection = direction;
                        // Marks the projectile as coming from the monster rather than the player.
                        projectileHandle.Ref.originatedFromPlayer = false;
                    }

                    // The entity only becomes part of the scene here, after its position and
                    // direction are set.
                    EntityHandle.Ref.ParentScene.Ref.AddEntity(entityHandle);
                }
            }
        }

        #region Update
        /*
         * 
         * This Update function is all the AI code.  
         */
        public override void Update(GameTime time)
        {
            // The steps below run in order: register collision, initialize the bag and gravity,
            // cache the rigid body and player, set the facing, then handle death, attack, hurt or
            // movement.
            base.Update(time);
            // Accumulates even before activation, so the fire clock is already running when the
            // player first comes near.
            timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
            // The entity is expected to have a CSpriteAnimator; the animator is used for every
            // animation below.
            CSpriteAnimator animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;


            #region Register Collision
            if (!collisionRegistered)
            {
                // Accepts any component implementing IComponentCollider. Without one, the lookup
                // repeats on every Update.
                ObjectHandle col = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));

                if (col != null)
                {
                    if (col.ReferenceIsValid)
                    {
                        (col.BaseRef as IComponentCollider).EntityCollisionEvent += RealCol_EntityCollisionEvent;
                        collisionRegistered = true;
                    }
                }
                
            }
            #endregion
            #region properties nullcheck
            // Update starts the bag if it was never set up, and also checks the scene's
            // acceleration once, on the first Update: a zero desired acceleration marks the level
            // as zero gravity, which removes the upward part of knockback in getHit.
            if (propBag == null || !gravityEstablish)
            {
                if (propBag == null) { InitializePropertyBag(); }
                gravityEstablish = true;
                // Searches the scene for its acceleration component. If there is none, the level
                // is treated as having gravity.
                ObjectHandle<CForceAccumulatorAcceleration> accel = (ObjectHandle<CForceAccumulatorAcceleration>)EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CForceAccumulatorAcceleration>();
                if (accel != null)
                {
                    // This is an exact vector comparison, so any nonzero acceleration, however
                    // small, counts as gravity.
                    if (accel.Ref.DesiredAcceleration == new Vector3(0, 0, 0))
                    {
                        gravityEstablish = true;
                        isZeroGravity = true;
                    }
                }
                
                // Stops the frame only if the bag still could not be set up.
                if (propBag == null)
                {
                    return;
                }
            }
            #endregion

            #region get rigidBody
            if (rigidBody == null)
            {
                // Cached once the rigid body is found; the direction and movement code below reads
                // it through Ref.
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }
            #endregion

            
            #region Get Player
            //every so often we need to check for a player in case a level has to reload.  
            if (playerCheckCount < 1000)
            {

                // The lookup searches the whole engine for a component implementing
                // IPlayerComponent and caches the player's transform.
                if (playerReferenceHandle == null)
                {
                    playerReferenceHandle = EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(IPlayerComponent));
                    if (playerReferenceHandle != null)
                    {
                        playerReferenceComponent = (ComponentBase)playerReferenceHandle.BaseRef;
                        playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                    }

                    // Counts the attempt whether or not a player was found. After 1000 failed
                    // frames, the search stops until the counter is reset.
                    playerCheckCount++;
                }
                
            }
            #endregion

            if (playerReferenceHandle != null)
            {
                // A cached handle whose reference has gone is dropped, and the counter is reset so
                // the search resumes next frame. The distance is then computed from the last known
                // player position.
                if (playerReferenceHandle.BaseRef != null)
                {
                    playerPosition = new Vector2(playerReferenceTransform.Position.X * 100, playerReferenceTransform.Position.Y * 100);
                }
                else
                {
                    playerReferenceHandle = null;
                    playerCheckCount = 0;
                }
                // Both positions are scaled by 100 before the distance is taken.
                monsterPosition = new Vector2(transform.Ref.Position.X * 100, transform.Ref.Position.Y * 100);

                
            
                Vector2 vec = new Vector2(monsterPosition.X - playerPosition.X, monsterPosition.Y - playerPosition.Y);
                // Example: monster at (5, 0) and player at (2, 4) scale to (500, 0) and (200,
                // 400). That gives a difference of (300, -400) and a distance of 500, which is
                // below 1200, so the monster activates.
                distance = (float)Math.Sqrt(vec.X * vec.X + vec.Y * vec.Y);

            }
            
            #region direction
            
            // When both X positions are equal the facing is -1. With no player found, both
            // positions stay at zero, so it is -1 too. This assignment replaces any flip made by
            // the collision handler since the last Update.
            if (monsterPosition.X < playerPosition.X)
            {
                CurrentDirection = new Vector2(1, rigidBody.Ref.Velocity.Y);
            }
            else
            {
                CurrentDirection = new Vector2(-1, rigidBody.Ref.Velocity.Y);
            }
            #endregion
            #region movement AI
            
            if (dying)
            {
                
                // Horizontal and vertical velocity are zeroed each frame while dying; Z is kept.
                this.EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(
                0,
                0,
                this.EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity.Z);

                if (deathAnimationProperty != null)
                {
                    if (deathAnimationProperty.Value != null)
                    {
                        if (deathAnimationProperty.Value.Ref != null)
                        {

                            animator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true, false);
                            // Time counts only while a death animation is set; without one, the
                            // branch further down ends the death at once.
                            dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                                
                            if (deathSound != null && deathSound.Value != null)
                            {
                                    if (deathSound.Value.ReferenceIsValid)
                                    {
                                    if (deathSoundStarted == false)
                                    {
                                        deathSoundStarted = true;
                                        systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(deathSound.Value.Ref, false, false);
                                    }
                                    }
                            }
                            // Ends when the elapsed time exceeds the animator's current animation
                            // length in milliseconds. For example, a MaxDuration of 0.8 ends the
                            // death after more than 800 ms.
                            if (dyingtimepassed > (animator.CurrentAnimation.Ref.MaxDuration * 1000) && !dead)
                            {
                                if (lootToDrop!= null)
                                {
                                    if (lootToDrop.Value != null)
                                    {
                                        if (lootToDrop.Value.Ref != null)
                                        {
                                            dropLoot();
                                        }
                                    }
                                }
                                dead = true;
                                // The entity is removed from its scene before this component is
                                // force-unloaded. The return keeps any later code from touching
                                // the removed entity.
                                EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                                systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                                return;
                            }
                        }

                    }
                }

                // Without a death animation, the loot, removal and unload steps run at once.
                if (!dead && (deathAnimationProperty == null || deathAnimationProperty.Value == null || deathAnimationProperty.Value.Ref == null))
                {
                    if (lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
                    {
                        dropLoot();
                    }
                    dead = true;
                    EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                    systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                    return;
                }

                // While dying, Update never reaches movement, attacks or damage reactions, whether
                // or not a death animation is set.
                return;
            }

            #region playerdetection
            // 1200 scaled units is 12 transform units. The flag set here is never cleared.
            if(distance < 1200)
            {
                activated = true;
            }
            if (activated)
            {
                #region AttackAnimationBehavior
                /*
             * This if statement checks to see if the monster also has shooting capability.
             * 
             * if so then we need to play the attack animation too right when we shoot.
             * 
             * Otherwise the monster won't ever play the attack animation which I think is pretty important,
             * 
             * Otherwise there's no way to tell it's actually attacking.
             * 
             * */
                if (projectile != null)
                {
                    if (projectile.Value != null)
                    {
                        // Fires on the first frame where timePassed passes nextFire. With fireRate
                        // 1.5, a shot at timePassed 1016 sets nextFire to 2516.
                        if (timePassed > nextFire)
                        {
                            //shoot every fire rate seconds
                            nextFire = timePassed + (fireRate.Value * 1000);
                            attacking = true;
                            // Restarts the attack animation timer for the new shot.
                            attackAnimationTimePassed = 0;
                            if (projectile != null)
                            {
                                if (projectile.Value != null)
                                {
                                    if (projectile.Value.Ref != null)
                                    {
                                        // The shot direction is the facing, so its Y part is the
                                        // monster's current vertical velocity.
                                        shootProjectile(CurrentDirection);
                                    }
                                }
                            }
                        }


                        // While attacking, the animation is chosen by the sign of X. Facing right
                        // falls back to the left attack animation when no right one is set, so a
                        // left attack animation is needed here.
                        if (attacking)
                        {
                            //If we're attacking then we need to check find out which way we're attacking (left or right)
                            //and play the animation for that way.


                            attackAnimationTimePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
                            //dash left
                            if (CurrentDirection.X == -1)
                            {
                                animator.StartAnimation(AttackLeftAnimationProperty.Value.Ref, false, false, true, false);
                            }

                            //dash right
                            else if (CurrentDirection.X == 1)
                            {
                                if (AttackRightAnimationProperty != null && AttackRightAnimationProperty.Value != null && AttackRightAnimationProperty.Value.Ref != null)
                                {
                                    animator.StartAnimation(AttackRightAnimationProperty.Value.Ref, false, false, true, false);
                                }
                                else
                                {
                                    animator.StartAnimation(AttackLeftAnimationProperty.Value.Ref, false, false, true, false);
                                }
                            }
                            //if dash animation is over then go back into normal walking animation and stop dashing.
                            if (attackAnimationTimePassed > animator.CurrentAnimation.Ref.MaxDuration * 1000)
                            {
                                // The move animation is restored only when the vertical velocity
                                // is exactly zero. Otherwise attacking is still cleared, and the
                                // movement code picks the animation on a later frame.
                                if (CurrentDirection == new Vector2(-1, 0))
                                {

                                    if (MoveLeftAnimationProperty != null)
                                    {
                                        if (MoveLeftAnimationProperty.Value != null)
                                        {
                                            if (MoveLeftAnimationProperty.Value.Ref != null)
                                            {
                                                animator.StartAnimation(MoveLeftAnimationProperty.Value.Ref, false, true);
                                            }
                                        }
                                    }
                                }
                                if (CurrentDirection == new Vector2(1, 0))
                                {
                                    animator.StartAnimation(MoveAnimationProperty.Value.Ref, false, true);
                                }
                                // In this branch the attack timer is not zeroed here; it is zeroed
                                // when the next shot fires.
                                attacking = false;
                            }

                        }
                    }
                    else
                    {
                        // Runs when no projectile is set. In this file attacking becomes true only
                        // when a shot fires, but other code can set it through the public setter.
                        if (attacking)
                        {
                            //If we're attacking then we need to check find out which way we're attacking (left or right)
                            //and play the animation for that way.


                            attackAnimationTimePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
                            //dash left
                            if (CurrentDirection.X == -1)
                            {
                                animator.StartAnimation(AttackLeftAnimationProperty.Value.Ref, false, false, true, false);
                            }

                            //dash right
                            else if (CurrentDirection.X == 1)
                            {
                                if (AttackRightAnimationProperty != null && AttackRightAnimationProperty.Value != null && AttackRightAnimationProperty.Value.Ref != null)
                                {
                                    animator.StartAnimation(AttackRightAnimationProperty.Value.Ref, false, false, true, false);
                                }
                                else
                                {
                                    animator.StartAnimation(AttackLeftAnimationProperty.Value.Ref, false, false, true, false);
                                }
                            }
                            //if dash animation is over then go back into normal walking animation and stop dashing.
                            if (attackAnimationTimePassed > animator.CurrentAnimation.Ref.MaxDuration * 1000)
                            {
                                
                                
                                if (CurrentDirection == new Vector2(-1, 0))
                                {

                                    if (MoveLeftAnimationProperty != null)
                                    {
                                        if (MoveLeftAnimationProperty.Value != null)
                                        {
                                            if (MoveLeftAnimationProperty.Value.Ref != null)
                                            {
                                                animator.StartAnimation(MoveLeftAnimationProperty.Value.Ref, false, true);
                                            }
                                        }
                                    }
                                }
                                if (CurrentDirection == new Vector2(1, 0))
                                {
                                    animator.StartAnimation(MoveAnimationProperty.Value.Ref, false, true);
                                }
                                // The timer is zeroed here because no shot will reset it in this
                                // branch.
                                attackAnimationTimePassed = 0;
                                attacking = false;
                            }

                        }
                    }

                }
                #endregion
                /*
                 * 
                 * 
                 * this is the end of the attack animation, below it's taking damage
                 * 
                 * The movement AI is below that.
                 * 
                 */
                #region TakeDamageAnimation
                if (takeDamage == true)
                {
                    // Milliseconds since the hit, compared against the current animation's length.
                    takeDamageTime += (float)time.ElapsedGameTime.TotalMilliseconds;

                    if (TakeDamageAnimationProperty != null)
                    {
                        if (TakeDamageAnimationProperty.Value != null)
                        {
                            if (TakeDamageAnimationProperty.Value.Ref != null)
                            {
                                // Without a hurt animation, the check below measures against
                                // whatever animation is already playing.
                                animator.StartAnimation(TakeDamageAnimationProperty.Value.Ref, false, false, true, false);
                            }

                        }
                    }
                    // For example, a 0.5 second hurt animation ends the hurt state after more than
                    // 500 ms, and movement resumes on the next frame.
                    if (takeDamageTime > (animator.CurrentAnimation.Ref.MaxDuration * 1000))
                    {
                        takeDamage = false;
                        takeDamageTime = 0;
                    }
                }
                #endregion
                else
                {
                    // This else belongs to the takeDamage check, so the monster moves only when it
                    // is neither hurt nor attacking.
                    if (!attacking)
                    {
                        #region MovementAI

                        // A grounded hopper plays the jump sound and launches. With speed 2,
                        // jumpHeight 6 and facing -1, the velocity becomes (-2, 6, z).
                        if (isJumping.Value == true)
                        {
                            if (inAir == false)
                            {

                                if (jumpSound != null)
                                {
                                    if (jumpSound.Value != null)
                                    {
                                        if (jumpSound.Value.ReferenceIsValid)
                                        {
                                            systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(jumpSound.Value.Ref, false, false);
                                        }
                                    }
                                }
                                rigidBody.Ref.Velocity = new Vector3(0, jumpHeight.Value, rigidBody.Ref.Velocity.Z) + new Vector3(CurrentDirection.X, 0, 0) * velocity.Value;
                                // Stays true until a collision with normal Y exactly 1 clears it.
                                inAir = true;

                            }
                            else
                            {
                                // In the air, only the horizontal velocity is set; gravity keeps
                                // controlling Y.
                                rigidBody.Ref.Velocity = new Vector3(0, rigidBody.Ref.Velocity.Y, rigidBody.Ref.Velocity.Z) + new Vector3(CurrentDirection.X, 0, 0) * velocity.Value;
                            }
                        }
                        else
                        {
                            // Walking sets X to facing times speed and keeps Y. With facing 1 and
                            // speed 1.5, X is 1.5.
                            rigidBody.Ref.Velocity = new Vector3(0, rigidBody.Ref.Velocity.Y, rigidBody.Ref.Velocity.Z) + new Vector3(CurrentDirection.X, 0, 0) * velocity.Value;
                        }
                        //this is the code to actually run.  Right animations right direction at the end of the movement AI's decision.
                        if (MoveAnimationProperty != null)
                        {
                            if (MoveAnimationProperty.Value != null)
                            {
                                if (MoveAnimationProperty.Value.Ref != null)
                                {
                                    if (CurrentDirection == new Vector2(-1, 0))
                                    {
                                        if (MoveLeftAnimationProperty != null)
                                        {
                                            if (MoveLeftAnimationProperty.Value != null)
                                            {
                                                if (MoveLeftAnimationProperty.Value.Ref != null)
                                                {
                                                    animator.StartAnimation(MoveLeftAnimationProperty.Value.Ref, false, true);
                                                }
                                            }
                                        }
                                    }
                                    if (CurrentDirection == new Vector2(1, 0))
                                    {
                                        animator.StartAnimation(MoveAnimationProperty.Value.Ref, false, true);
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
            #endregion
            #endregion
        }
        #endregion

        #region Collsions

        /*
         * 
         * This decides how to run away from wall collisions
         * 
         */
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {


            //check to see if the monster hit a tile map, CTileMapCompositeCollider is the tile map collider.
            ObjectHandle<CTileMapCompositeCollider> tileMapCollider = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();


            // Tile map contacts flip the facing and register landings even while attacking.
            if (tileMapCollider != null)
            {
                if (tileMapCollider.ReferenceIsValid)
                {
                    //you can check collision is of the left side of an object like this.
                    if (e.ContactInformation.ContactNormal.X == -CurrentDirection.X)
                    {
                        //currentDirection.x is either 1 or -1, 
                        //so when it hits something to the left, flip to the right, etc.
                        CurrentDirection = new Vector2(CurrentDirection.X * -1, CurrentDirection.Y);
                    }
                    //when we hit a tilemap from the bottom, not in the air yet.
                    if (e.ContactInformation.ContactNormal.Y == 1)
                    {
                        // With isJumping on, the next grounded Update starts a new hop.
                        inAir = false;
                    }
                }
            }

            //the same checks for solid (non trigger) rectangle colliders
            ObjectHandle<CRectangleCollider> blockCollider = e.CollidedEntity.GetComponent<CRectangleCollider>();
            // Rectangle colliders act only when the monster is not attacking and the block is not
            // a trigger, so trigger blocks never cause a flip or a landing.
            if (blockCollider != null)
            {
                if (blockCollider.ReferenceIsValid)
                {

                    if (attacking == false)
                    {
                        if (!blockCollider.Ref.IsTrigger)
                        {
                            //same collision code I was talking about above.  Since I need this to run twice
                            //for tilemaps and cubes I have to repeat it here.
                            if (e.ContactInformation.ContactNormal.X == -CurrentDirection.X)
                            {
                                if (!blockCollider.Ref.IsTrigger)
                                {
                                    CurrentDirection = new Vector2(CurrentDirection.X * -1, CurrentDirection.Y);
                                }
                            }

                            if (e.ContactInformation.ContactNormal.Y == 1)
                            {
                                if (!blockCollider.Ref.IsTrigger)
                                {
                                    inAir = false;
                                }
                            }
                        }
                    }
                }
            }

            //we also listen for collision with spikes when we set them as a component
            ObjectHandle<CSpike> spikes = e.CollidedEntity.GetComponent<CSpike>();
            // Touching any entity with a valid CSpike component kills the monster outright; Update
            // runs the death sequence from the next frame.
            if (spikes != null)
            {
                if (spikes.ReferenceIsValid)
                {
                    health.Value = 0;
                    dying = true;

                }
            }
        }
        #endregion

        #region DeathAnimation
        /*
         * 
         * starts the dying sequence, the death animation plays in Update
         * 
         */
        public void startDeathAnimation()
        {
            // Only sets the flag, so calling it more than once has no further effect. The
            // animation, sound, loot and removal all happen in Update.
            dying = true;
        }
        #endregion

        #region Loot
        /*
         * this is the code for actually dropping the "loot" when one of the goons get killed.  
         * let's users put the object they want to spawn in as a prefab, and when that doomba is killed it spawns it
         */
        private void dropLoot()
        {
            // Both callers check the prefab handle and its reference before calling. This method
            // checks only the property itself.
            if (lootToDrop != null)
            {
                ObjectHandle<PrefabWrapper> weaponHandle = lootToDrop.Value;
                PrefabWrapper prefabWrapper = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(weaponHandle.Ref);


                ObjectHandle<EntityBase> entityHandle = (ObjectHandle<EntityBase>)prefabWrapper.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(prefabWrapper.WrappedObject.BaseRef);
                CTransform trans = entityHandle.Ref.GetComponent<CTransform>().Ref;
                // The loot appears at the monster's X and Y with Z set to 0.
                trans.Position = new Vector3(this.EntityHandle.Ref.Transform.Ref.Position.X, this.EntityHandle.Ref.Transform.Ref.Position.Y, 0);

                // Runs before the monster removes itself, so ParentScene still refers to the
                // monster's scene.
                EntityHandle.Ref.ParentScene.Ref.AddEntity(entityHandle);
            }
        }
        #endregion
    }
}
