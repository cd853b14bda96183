/*
 * A top-down enemy that stalks the nearest player component, winds up, charges in one of four axis
 * directions, and is stunned by what it runs into. Its editable settings are kept in the entity's
 * CPropertyBag. InitializePropertyBag creates and caches those settings when the component is
 * added, and Update retries it until a bag exists. Each frame, Update steps a chain of boolean
 * flags: idle, wind-up, charge, cooldown and stun, then dying. The collision handler and getHit
 * set flags that the next Update reads, and resetStates clears the per-charge flags so a new cycle
 * can begin. When health reaches zero the monster plays its death animation, drops its loot prefab
 * and removes its own entity.
 */
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.TEMP_POCKET_STUFF.TopDownObjects
{
    /// <summary>
    /// All behaviour state lives in private fields shared between Update, the collision callback,
    /// getHit and resetStates, so a flag set in one place only takes effect on the next Update
    /// pass.
    /// </summary>
    public class TopDownChargingMonster : CScriptable
    {

        public TopDownChargingMonster(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// Stays null until the entity has a CPropertyBag; Update uses that null check to call
        /// InitializePropertyBag again each frame.
        /// </summary>
        ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// Guards the block that creates bag entries, so that block runs only once; later calls
        /// only re-apply the scale and re-cache the transform.
        /// </summary>
        bool propertyBagInitialized = false;

        /// <summary>
        /// The entity may not have its property bag yet at this point; InitializePropertyBag then
        /// returns early and Update retries it.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        #region Animations
        /// <summary>
        /// Each constant is the bag key for one sprite animation slot, and the field beside it
        /// caches that entry; the key is used both to create and to look up the entry, so renaming
        /// a constant points at a different entry.
        /// </summary>
        public const string PropertyBagIdleRightAnimation = "CFightingMonsterIdleRightAnimation";
        Property<ObjectHandle<SpriteAnimation>> idleRightAnimProperty;

        public const string PropertyBagIdleLeftAnimation = "CFightingMonsterIdleLeftAnimation";
        Property<ObjectHandle<SpriteAnimation>> idleLeftAnimProperty;

        public const string PropertyBagChargeOnCoolDownAnimation = "CFightingMonsterChargeOnCooldownAnimation";
        Property<ObjectHandle<SpriteAnimation>> chargeOnCoolDownAnimationProperty;

        public const string PropertyBagNameTakeDamageAnimation = "CFightingMonsterTakeDamageAnimation";
        Property<ObjectHandle<SpriteAnimation>> TakeDamageAnimationProperty;

        public const string PropertyBagNameDeathAnimation = "CFightingMonsterDeathAnimation";
        Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;

        public const string PropertyBagNameWindUpLeftAnimation = "CFightingMonsterWindUpLeftAnimation";
        Property<ObjectHandle<SpriteAnimation>> windUpLeftAnimationProperty;

        public const string PropertyBagNameWindUpRightAnimation = "CFightingMonsterWindUpRightAnimation";
        Property<ObjectHandle<SpriteAnimation>> windUpRightAnimationProperty;

        public const string PropertyBagNameWindUpUpAnimation = "CFightingMonsterWindUpUpAnimation";
        Property<ObjectHandle<SpriteAnimation>> windUpUpAnimationProperty;

        public const string PropertyBagNameWindUpDownAnimation = "CFightingMonsterWindUpDownAnimation";
        Property<ObjectHandle<SpriteAnimation>> windUpDownAnimationProperty;

        public const string PropertyBagNameChargeRightAnimation = "CFightingMonsterChargeRightAnimation";
        Property<ObjectHandle<SpriteAnimation>> chargeRightAnimationProperty;

        public const string PropertyBagNameChargeLeftAnimation = "CFightingMonsterChargeLeftnimation";
        Property<ObjectHandle<SpriteAnimation>> chargeLeftAnimationProperty;

        public const string PropertyBagNameChargeUpAnimation = "CFightingMonsterChargeUpAnimation";
        Property<ObjectHandle<SpriteAnimation>> chargeUpAnimationProperty;

        public const string PropertyBagNameChargeDownAnimation = "CFightingMonsterChargeDownAnimation";
        Property<ObjectHandle<SpriteAnimation>> chargeDownAnimationProperty;

        public const string PropertyBagNameStunAnimation = "CFightingMonsterStunAnimation";
        Property<ObjectHandle<SpriteAnimation>> stunAnimationProperty;
        #endregion


        #region Properties

        /// <summary>
        /// Unlike the bag settings, this property is created on the component itself in
        /// InitializeProperties.
        /// </summary>
        public const string PropertyNameCurrentDirection = "FightingMonsterCurrentDirection";

        PropertyMetadata<Vector2> CurrentDirectionMetadata;
        Property<Vector2> CurrentDirectionProperty;
        /// <summary>
        /// Facing used for idle animation choice and for the push direction handed to players; it
        /// only changes when a charge starts, when it takes the value of chargeDirection.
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
        /// Axis-aligned unit vector picked in Update, or zero until the first pick; it drives
        /// wind-up and charge animations, charge velocity, and, negated, the knockback after a hit
        /// or stun.
        /// </summary>
        Vector2 chargeDirection;

        public const string PropertyNameMonsterAggroRadius = "CFightingMonsterAggroRadius";
        /// <summary>
        /// Measured in blocks; Update multiplies it by 100 to compare with distances in the same
        /// units as the scaled positions.
        /// </summary>
        Property<float> aggroRadius;

        public const string PropertyNameMonsterHealth = "FightingMonster Health";

        /// <summary>
        /// getHit subtracts from this, a spike sets it to 0, and Update treats any value at or
        /// below 0 as the start of dying.
        /// </summary>
        public Property<int> health { get; private set; }

        public const string PropertyNameWindUpTime = "FightingMonster Wind Up Time";
        /// <summary>
        /// In seconds; Update compares it times 1000 against a millisecond counter.
        /// </summary>
        Property<float> windUpTime;

        public const string PropertyNameMonsterDamage = "FightingMonster Damage";
        Property<float> damage;
        /// <summary>
        /// Returns 0 until InitializePropertyBag has cached the damage entry.
        /// </summary>
        public float getDamage() {
            if (damage != null)
            {
                return damage.Value;
            }
            return 0.0f;
        }

        #region Loot
        public const string propertyNameLootProperty = "CightingMonsterLootObject";
        /// <summary>
        /// Prefab that dropLoot instantiates next to the monster when the death animation has run
        /// out.
        /// </summary>
        Property<ObjectHandle<PrefabWrapper>> lootToDrop;
        #endregion

        #region Charge
        public const string PropertyNameChargeSpeed = "CFightingBoolChargeSpeedProperty";
        Property<float> chargeSpeedProperty;

        /// <summary>
        /// True from the first charge frame until the charge duration ends, a stun begins or getHit
        /// cancels it; several collision cases only stun or hurt when this is true.
        /// </summary>
        public bool charging { get; set; }

        public const string PropertyNameChargeInterval = "CFightingMonsterChargeInterval";
        /// <summary>
        /// Despite its key, this holds the charge length in seconds, read against timePassed in
        /// milliseconds.
        /// </summary>
        Property<float> chargeDurationProperty;

        #endregion

        #region Stun
        public const string propertyNameStunDuration = "CFightingMonsterStunDuration";
        Property<float> stunDuration;
        /// <summary>
        /// Overwritten on the first stunned frame because collectedStunStartTimestamp starts false,
        /// so the initial 1000 is never used for timing.
        /// </summary>
        float stunStartTimeStamp = 1000;
        #endregion

        public const string PropertyBagNameScaleProperty = "CFightingMonsterScaleProperty";
        /// <summary>
        /// Read in InitializePropertyBag and clamped to at least 0.1 before it is applied to the
        /// transform.
        /// </summary>
        Property<float> scaleProperty;

        #region Sounds

        /// <summary>
        /// Sound keys are private, unlike the animation keys, so only this class can name them.
        /// </summary>
        private const string PropertyNameTakeDamageSound = "CFightingMonsterPropertyNameTakeDamage";
        Property<ObjectHandle<AudioClip>> takeDamageSound;

        private const string PropertyNameDeathSound = "CFightingMonsterPropertyNameDeathSound";
        Property<ObjectHandle<AudioClip>> deathSound;

        private const string PropertyNameChargeSound = "CFightingMonsterPropertyNameChargeSound";
        Property<ObjectHandle<AudioClip>> chargeSound;

        private const string PropertyNameWindUpSound = "CFightingMonsterPropertyNameWindUpSound";
        Property<ObjectHandle<AudioClip>> windUpSound;
        #endregion

        #endregion

        /// <summary>
        /// Creates the facing property with a default of (-1, 0) and clears collisionRegistered so
        /// that the next Update subscribes to the collider event.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            CurrentDirectionMetadata = CreateProperty(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1, 0));

            // Caches the property so the CurrentDirection accessor can read and write it without a
            // lookup.
            CurrentDirectionProperty = GetProperty(CurrentDirectionMetadata, false);

            collisionRegistered = false;
        }

        /// <summary>
        /// The first call that finds a bag creates every setting with its default, sets its editor
        /// label and tooltip, and caches the Property objects; any later call skips that work and
        /// only refreshes the cached transform and scale.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                // When the entity has no bag, the method returns here, leaving propBag null and
                // the transform untouched.
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                if (propBag == null)
                {
                    return;
                }

                #region animations
                // Each animation slot follows the same three steps: create the entry with an empty
                // handle as default, set the label shown in the editor, then cache the typed
                // Property.
                propBag.Ref.CreateProperty(PropertyBagIdleRightAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagIdleRightAnimation] = "Idle Right     ";
                idleRightAnimProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagIdleRightAnimation, false);


                propBag.Ref.CreateProperty(PropertyBagIdleLeftAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagIdleLeftAnimation] = "Idle Left      ";
                idleLeftAnimProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagIdleLeftAnimation, false);



                propBag.Ref.CreateProperty(PropertyBagNameWindUpRightAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagNameWindUpRightAnimation] = "Winding Up-Right  ";
                windUpRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWindUpRightAnimation, false);

                propBag.Ref.CreateProperty(PropertyBagNameWindUpLeftAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagNameWindUpLeftAnimation] = "Winding Up-Left  ";
                windUpLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWindUpLeftAnimation, false);

                propBag.Ref.CreateProperty(PropertyBagNameWindUpUpAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagNameWindUpUpAnimation] = "Winding Up-Up  ";
                windUpUpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWindUpUpAnimation, false);

                propBag.Ref.CreateProperty(PropertyBagNameWindUpDownAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagNameWindUpDownAnimation] = "Winding Up-Down  ";
                windUpDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWindUpDownAnimation, false);


                propBag.Ref.CreateProperty(PropertyBagNameChargeRightAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagNameChargeRightAnimation] = "Charge-Right";
                chargeRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameChargeRightAnimation, false);

                propBag.Ref.CreateProperty(PropertyBagNameChargeLeftAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagNameChargeLeftAnimation] = "Charge-Left  ";
                chargeLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameChargeLeftAnimation, false);

                propBag.Ref.CreateProperty(PropertyBagNameChargeUpAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagNameChargeUpAnimation] = "Charge-Up  ";
                chargeUpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameChargeUpAnimation, false);

                propBag.Ref.CreateProperty(PropertyBagNameChargeDownAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagNameChargeDownAnimation] = "Charge-Down  ";
                chargeDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameChargeDownAnimation, false);


                propBag.Ref.CreateProperty(PropertyBagNameTakeDamageAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTakeDamageAnimation] = "Take Damage     ";
                TakeDamageAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, false);



                propBag.Ref.CreateProperty(PropertyBagNameStunAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagNameStunAnimation] = "Stun ";
                stunAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStunAnimation, false);


                propBag.Ref.CreateProperty(PropertyBagChargeOnCoolDownAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagChargeOnCoolDownAnimation] = "Cooldown      ";
                chargeOnCoolDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagChargeOnCoolDownAnimation, false);

                propBag.Ref.CreateProperty(PropertyBagNameDeathAnimation, "", "", true, false, false, default(ObjectHandle<SpriteAnimation>));
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die         ";
                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, false);

                #endregion

                //Sounds
                propBag.Ref.CreateProperty(PropertyNameTakeDamageSound, "", "", true, false, false, default(ObjectHandle<AudioClip>));
                propBag.Ref.CreateProperty(PropertyNameDeathSound, "", "", true, false, false, default(ObjectHandle<AudioClip>));
                propBag.Ref.FriendlyNameMapping[PropertyNameTakeDamageSound] = "Take Damage    ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDeathSound] = "Death        ";
                takeDamageSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound, false);
                deathSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound, false);


                propBag.Ref.CreateProperty(PropertyNameChargeSound, "", "", true, false, false, default(ObjectHandle<AudioClip>));
                propBag.Ref.FriendlyNameMapping[PropertyNameChargeSound] = "Charge    ";
                chargeSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameChargeSound, false);

                propBag.Ref.CreateProperty(PropertyNameWindUpSound, "", "", true, false, false, default(ObjectHandle<AudioClip>));
                propBag.Ref.FriendlyNameMapping[PropertyNameWindUpSound] = "Wind Up   ";
                windUpSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameWindUpSound, false);

                //Health
                propBag.Ref.CreateProperty(PropertyNameMonsterHealth, "", "", true, false, false, 1);
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterHealth] = "Health         ";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterHealth] = "This is how many hit points the monster has.";
                health = propBag.Ref.GetProperty<int>(PropertyNameMonsterHealth, false);

                //Damage
                propBag.Ref.CreateProperty(PropertyNameMonsterDamage, "", "", true, false, false, 1.0f);
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterDamage] = "Damage       ";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterDamage] = "This is how much damage the monster will be ";
                damage = propBag.Ref.GetProperty<float>(PropertyNameMonsterDamage, false);

                //AggroRadius
                propBag.Ref.CreateProperty(PropertyNameMonsterAggroRadius, "", "", true, false, false, 5.0f);
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterAggroRadius] = "Aggro Distance";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterAggroRadius] = "This is how many blocks away from the player the monster will be before it starts to get angry and charge at the player.";
                aggroRadius = propBag.Ref.GetProperty<float>(PropertyNameMonsterAggroRadius, false);

                //WindUpTime
                propBag.Ref.CreateProperty(PropertyNameWindUpTime, "", "", true, false, false, 1.0f);
                propBag.Ref.FriendlyNameMapping[PropertyNameWindUpTime] = "Wind Up Time      ";
                propBag.Ref.ToolTipMapping[PropertyNameWindUpTime] = "How long the monster winds up before charging.";
                windUpTime = propBag.Ref.GetProperty<float>(PropertyNameWindUpTime, false);

                //Charge Duration
                propBag.Ref.CreateProperty(PropertyNameChargeInterval, "", "", true, false, false, 1.0f);
                propBag.Ref.FriendlyNameMapping[PropertyNameChargeInterval] = "Charge Duration";
                propBag.Ref.ToolTipMapping[PropertyNameChargeInterval] = "This is how long the monster will charge for in seconds. ";
                chargeDurationProperty = propBag.Ref.GetProperty<float>(PropertyNameChargeInterval, false);

                //ChargeSpeed
                propBag.Ref.CreateProperty(PropertyNameChargeSpeed, "", "", true, false, false, 6.0f);
                propBag.Ref.FriendlyNameMapping[PropertyNameChargeSpeed] = "Charge Speed";
                propBag.Ref.ToolTipMapping[PropertyNameChargeSpeed] = "This is the speed that a charging monster will charge at.";
                chargeSpeedProperty = propBag.Ref.GetProperty<float>(PropertyNameChargeSpeed, false);

                //Stun Duration
                propBag.Ref.CreateProperty(propertyNameStunDuration, "", "", true, false, false, 1.0f);
                propBag.Ref.FriendlyNameMapping[propertyNameStunDuration] = "Stun Duration  ";
                propBag.Ref.ToolTipMapping[propertyNameStunDuration] = "This is how long a monster will stay stunned after running into a wall in seconds.";
                stunDuration = propBag.Ref.GetProperty<float>(propertyNameStunDuration, false);

                //ScaleProperty
                propBag.Ref.CreateProperty(PropertyBagNameScaleProperty, "", "", true, false, false, 1.0f);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameScaleProperty] = "Scale      ";
                // Only the scale setting is given a category; all other entries keep whatever the
                // bag assigns by default.
                propBag.Ref.PropertyCategory[PropertyBagNameScaleProperty] = "CPropBagCategory_physics";
                scaleProperty = propBag.Ref.GetProperty<float>(PropertyBagNameScaleProperty, false);

                //LootProperty
                propBag.Ref.CreateProperty(propertyNameLootProperty, "", "", true, false, false, default(ObjectHandle<PrefabWrapper>));
                propBag.Ref.FriendlyNameMapping[propertyNameLootProperty] = "Loot to Drop";
                propBag.Ref.ToolTipMapping[propertyNameLootProperty] = "When the monster dies they will drop whatever you put here.";
                lootToDrop = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(propertyNameLootProperty, false);

                //End of Property Inits
            }

            // Values below 0.1, including zero or negative values, become 0.1; for example 0.05
            // becomes 0.1 while 2.0 stays 2.0.
            float scale = scaleProperty.Value;
            if(scale < 0.1f)
            {
                scale = 0.1f;
            }

            // The cached transform is what Update reads each frame for the monster's position.
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            
            // Scales X and Y equally and keeps Z at 1.
            EntityHandle.Ref.GetComponent<CTransform>().Ref.SetScale(new Vector3(scale, scale, 1.0f));

            // Set on every pass that gets this far, so the creation block above never runs twice.
            propertyBagInitialized = true;
        }



        /// <summary>
        /// Ignores a new hit while the previous damage animation is still running and returns 1 in
        /// that case or when health is unset; otherwise it cancels any charge or wind-up, knocks
        /// the monster back, starts the damage state and returns the new health, for example 3
        /// minus 1 returns 2.
        /// </summary>
        public int getHit(int damage)
        {
            if (health != null)
            {
                if (!takeDamage)
                {
                    if (takeDamageSound != null && takeDamageSound.Value != null)
                    {
                        if (takeDamageSound.Value.ReferenceIsValid)
                        {
                            systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(takeDamageSound.Value.Ref);
                        }
                    }
                    // Knockback is the reverse of chargeDirection at speed 5; with chargeDirection
                    // (1, 0) the velocity becomes (-5, 0, 0), and the next statement damps it once
                    // to about (-4.545, 0, 0).
                    float speed = 5.0f;
                    
                    // resetStates does not clear charging, isWindingUp or startWindUpTimer, so
                    // those three are cleared here to stop the wind-up timer and charge velocity.
                    resetStates();
                    charging = false;
                    isWindingUp = false;
                    startWindUpTimer = false;
                    Vector3 velocity = new Vector3(speed * -chargeDirection.X, speed * -chargeDirection.Y, 0.0f);
                    EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = velocity;
                    rigidBody.Ref.Velocity = new Vector3(rigidBody.Ref.Velocity.X / 1.1f, rigidBody.Ref.Velocity.Y / 1.1f, rigidBody.Ref.Velocity.Z);
                    // This flag blocks further hits and makes Update play the damage animation and
                    // skip wind-up and charge animations until that animation has run its length.
                    takeDamage = true;
                    // The assignment yields the new value, which can go below zero when damage
                    // exceeds health.
                    return health.Value = health.Value - damage;
                }
            }
            return 1;
        }
        /// <summary>
        /// Fetched once in Update and then reused by getHit, the charge and stun steps and the
        /// cooldown damping.
        /// </summary>
        ObjectHandle<CRigidBody> rigidBody;

        bool takeDamage = false;
        float takeDamageTime;
        bool deathSoundStarted;
        public bool dying;
        bool dead;
        /// <summary>
        /// Milliseconds spent in the dying state, compared with the current animation's length to
        /// decide when to remove the entity.
        /// </summary>
        double dyingtimepassed;
        /// <summary>
        /// Milliseconds since the first Update; charge and stun start stamps are taken from this
        /// clock.
        /// </summary>
        float timePassed;
        bool collectedStunStartTimestamp;

        bool startWindUpTimer;
        float windUpPassedTime;
        float chargeStartTimeStamp;
        bool collectedChargeStartTimestamp;

        bool collisionRegistered;
        ObjectHandle playerReferenceHandle;
        ComponentBase playerReferenceComponent;
        CTransform playerReferenceTransform;
        /// <summary>
        /// Caps the player search at 1000 Update passes; it is reset to 0 only when an already
        /// found player reference goes invalid.
        /// </summary>
        int playerCheckCount;
        Vector2 playerPosition;

        CTransform transform;
        Vector2 monsterPosition;
        /// <summary>
        /// Distance to the player in position times 100; it stays 0 until a player is found.
        /// </summary>
        float distance;

        /// <summary>
        /// The flags below form the charge cycle: readyToWindUp leads to isWindingUp, then
        /// chargeReady, then charging, then chargeIsOnCooldown, and resetStates returns the cycle
        /// to the start.
        /// </summary>
        bool stunned;
        bool activated;
        bool hasKnockedBack;

        bool chargeIsOnCooldown;
        bool chargeReady;
        bool isWindingUp;
        bool hasChargingDirection;
        bool readyToWindUp;
        bool hasStartedWindUpAnimation;


        /// <summary>
        /// Each frame runs in a fixed order: advance the clock, subscribe to collisions, make sure
        /// the bag and rigid body exist, locate the player and measure distance, then run either
        /// the charge state machine or the death sequence, and finally time the damage animation.
        /// </summary>
        public override void Update(GameTime time)
        {

            base.Update(time);

            // Every timer in this class counts in milliseconds, so the seconds-based settings are
            // multiplied by 1000 where they are compared.
            timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;

            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            // collisionRegistered only becomes true once a collider is found, so subscription is
            // retried every frame until the entity has one.
            if (!collisionRegistered)
            {
                ObjectHandle handle = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (handle != null && handle.ReferenceIsValid)
                {
                    IComponentCollider realCol = handle.BaseRef as IComponentCollider;
                    realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
            }

            // Nothing else in Update runs while the entity has no bag, since the cached settings
            // read below would not exist.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                    return;
            }

            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }

            //Get the player's reference.
            if (playerCheckCount < 1000 && playerReferenceHandle == null)
            {
                //See if the player exists.
                playerReferenceHandle = EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(IPlayerComponent));
                if (playerReferenceHandle != null)
                {
                    playerReferenceComponent = playerReferenceHandle.BaseRef as ComponentBase;
                    playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                }
                playerCheckCount++;
            }

            // Positions are multiplied by 100 so that one block becomes 100 units, the same scale
            // as the aggro radius, the 10 block outer range and the 50 unit alignment band.
            if (playerReferenceHandle != null)
            {
                if (playerReferenceHandle.BaseRef != null)
                {
                    playerPosition = new Vector2(playerReferenceTransform.Position.X * 100, playerReferenceTransform.Position.Y * 100);
                }
                else
                {
                    // Clearing the handle and the counter restarts the search next frame; this
                    // frame still measures distance against the last known player position.
                    playerReferenceHandle = null;
                    playerCheckCount = 0;
                }

                monsterPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);
                Vector2 diff = new Vector2(monsterPosition.X - playerPosition.X, monsterPosition.Y - playerPosition.Y);
                // Plain Euclidean distance; a difference of (300, 400) gives 500, which is inside
                // the default aggro radius of 500 only if strictly less, so it does not activate.
                distance = (float)Math.Sqrt((diff.X * diff.X) + (diff.Y * diff.Y));
            }

            if (health.Value <= 0)
            {
                dying = true;
            }
            // While dying is false the charge state machine runs; once true only the death branch
            // runs, and nothing in Update sets it back to false.
            if (!dying)
            {
                #region Activated
                // Activation is only re-evaluated within 10 blocks; with aggro 5, a player at 700
                // units clears it, but a player who moves from 300 to 1200 units leaves it set.
                // Before any player is found, distance is 0, so activated becomes true whenever
                // the radius is above 0.
                if (distance < 10.0 * 100)
                {
                    if (distance < aggroRadius.Value * 100)
                    {
                        activated = true;
                    }
                    else
                    {
                        activated = false;
                    }
                }
                #endregion

                #region Determining charging direction
                // A direction is chosen only when none is held, the monster is not cooling down or
                // stunned, and the player is in range.
                if (activated && !hasChargingDirection &&
                    !chargeIsOnCooldown && !stunned)
                {
                    float xScore = Math.Abs(playerPosition.X - monsterPosition.X);
                    float yScore = Math.Abs(playerPosition.Y - monsterPosition.Y);

                    bool xScoreIsHigher = false;
                    bool yScoreIsHigher = false;

                    // Equal scores set neither flag, so no direction is chosen that frame; this is
                    // also the case while both positions are still zero.
                    if (xScore > yScore)
                    {
                        xScoreIsHigher = true;
                    }
                    else if (xScore < yScore)
                    {
                        yScoreIsHigher = true;
                    }

                    //Ok this is where the tricky math begins. 
                    if (xScoreIsHigher)
                    {
                        // The player must be within 50 units, half a block, of the monster's row;
                        // for example dx 400 and dy 30 gives a horizontal charge, while dx 400 and
                        // dy 80 gives nothing and is retried next frame.
                        if (yScore < 50.0f)
                        {
                            // xScore is strictly greater than yScore here, so the X coordinates
                            // differ and exactly one of these two branches sets the direction.
                            if (playerPosition.X < monsterPosition.X)
                            {
                                chargeDirection = new Vector2(-1.0f, 0.0f);
                            }
                            if (playerPosition.X > monsterPosition.X)
                            {
                                chargeDirection = new Vector2(1.0f, 0.0f);
                            }
                            hasChargingDirection = true;
                            readyToWindUp = true;
                        }
                    }
                    else
                    {
                       if (yScoreIsHigher)
                        {
                            // Mirror of the horizontal case with the axes swapped: the player must
                            // be within 50 units of the monster's column.
                            if (xScore < 50.0f)
                            {
                                if (playerPosition.Y < monsterPosition.Y)
                                {
                                    chargeDirection = new Vector2(0.0f, -1.0f);
                                }
                                if (playerPosition.Y > monsterPosition.Y)
                                {
                                    chargeDirection = new Vector2(0.0f, 1.0f);
                                }
                                hasChargingDirection = true;
                                readyToWindUp = true;
                            }
                        }
                    }
                }
                #endregion

                #region Start wind-up
                // Because && binds tighter than ||, this is two cases: not activated and fully
                // idle, or activated but with no wind-up pending and not stunned or cooling down.
                if (!activated && !isWindingUp && !charging && !chargeIsOnCooldown ||
                    activated && !readyToWindUp && !isWindingUp && !stunned && !chargeIsOnCooldown)
                {//Play the idle animation that matches the facing direction.
                    // Left idle wins whenever either vector has a -1 component, including the Y
                    // axis; right idle needs no -1 component and at least one +1, so the default
                    // facing (-1, 0) shows the left idle animation.
                    if(CurrentDirection.X == -1 || chargeDirection.X == -1 || CurrentDirection.Y == -1 || chargeDirection.Y == -1)
                    {
                        if (idleLeftAnimProperty != null && idleLeftAnimProperty.Value != null)
                        {
                            if (idleLeftAnimProperty.Value.Ref != null)
                            {
                                animator.StartAnimation(idleLeftAnimProperty.Value.Ref, false, true, false, false);
                            }
                        }
                    }
                    else if(CurrentDirection.X == 1 || chargeDirection.X == 1 || CurrentDirection.Y == 1 || chargeDirection.Y == 1)
                    {
                        if (idleRightAnimProperty != null && idleRightAnimProperty.Value != null)
                        {
                            if (idleRightAnimProperty.Value.Ref != null)
                            {
                                animator.StartAnimation(idleRightAnimProperty.Value.Ref, false, true, false, false);
                            }
                        }
                    }
                }

                // readyToWindUp is consumed on the frame it is seen, so the wind-up sound plays
                // once per wind-up.
                if (readyToWindUp)
                {
                    readyToWindUp = false;
                    isWindingUp = true;

                    //Wind up sound.
                    if (windUpSound != null && windUpSound.Value != null)
                    {
                        if (windUpSound.Value.ReferenceIsValid)
                        {
                            systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(windUpSound.Value.Ref);
                        }
                    }
                }

                // The timer flag is set even while the damage animation is playing; only the
                // choice of wind-up animation waits for takeDamage to clear.
                if (isWindingUp && !hasStartedWindUpAnimation)
                {
                    startWindUpTimer = true;
                    if (!takeDamage)
                    {
                        // A Y of -1 selects the animation stored under the down key and a Y of +1
                        // the one stored under the up key, and the same mapping is used for the
                        // charge animations.
                        if (chargeDirection.X == -1)
                        {
                            if (windUpLeftAnimationProperty != null && windUpLeftAnimationProperty.Value != null)
                            {


                                animator.StartAnimation(windUpLeftAnimationProperty.Value.Ref, false, true, false, false);
                                // hasStartedWindUpAnimation is only set when an animation is
                                // configured, so without one this block repeats each frame, just
                                // setting the timer flag again.
                                hasStartedWindUpAnimation = true;

                            }
                        }
                        else if (chargeDirection.Y == -1)
                        {
                            if (windUpDownAnimationProperty != null && windUpDownAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(windUpDownAnimationProperty.Value.Ref, false, true, false, false);
                                hasStartedWindUpAnimation = true;
                            }
                        }
                        else if (chargeDirection.X == 1)
                        {
                            if (windUpRightAnimationProperty != null && windUpRightAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(windUpRightAnimationProperty.Value.Ref, false, true, false, false);
                                hasStartedWindUpAnimation = true;
                            }
                        }
                        else if (chargeDirection.Y == 1)
                        {
                            if (windUpUpAnimationProperty != null && windUpUpAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(windUpUpAnimationProperty.Value.Ref, false, true, false, false);
                                hasStartedWindUpAnimation = true;
                            }
                        }
                    }
                }
                if (startWindUpTimer)
                {
                    // Accumulates frame time only while the wind-up timer is running.
                    windUpPassedTime += (float)time.ElapsedGameTime.TotalMilliseconds;
                }

                //The second we have waited our amount of wind up time, we are ready to charge. 
                if (windUpPassedTime > windUpTime.Value * 1000)
                {
                    chargeReady = true;
                    isWindingUp = false;
                    windUpPassedTime = 0;
                    startWindUpTimer = false;
                }
                #endregion


                #region Start Charge
                // chargeReady is consumed here, and facing takes the charge direction at this
                // point, so CurrentDirection lags chargeDirection during wind-up.
                if (!chargeIsOnCooldown && chargeReady)
                {
                    chargeReady = false;
                    CurrentDirection = chargeDirection;
                    charging = true;
                }

                if (charging)
                {
                    // The first charging frame records the start time and plays the charge sound;
                    // the flag stops both from repeating on later frames.
                    if (!collectedChargeStartTimestamp)
                    {
                        chargeStartTimeStamp = timePassed;
                        collectedChargeStartTimestamp = true;

                        if (chargeSound != null && chargeSound.Value != null)
                        {
                            if (chargeSound.Value.ReferenceIsValid)
                            {
                                systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(chargeSound.Value.Ref);
                            }
                        }
                    }

                    // If a charge starts at 5000 ms with a duration of 1 second, it ends on the
                    // first frame after 6000 ms; the rest of this block still runs on that frame,
                    // so velocity is set once more before the cooldown takes over.
                    if (timePassed > chargeStartTimeStamp + (chargeDurationProperty.Value * 1000))
                    {
                        charging = false;
                        chargeReady = false;
                        chargeIsOnCooldown = true;
                        collectedChargeStartTimestamp = false;

                    }

                    // Charge animations are skipped while the damage animation is playing, but the
                    // charge velocity below is still applied.
                    if (!takeDamage)
                    {
                        if (chargeDirection.X < 0)
                        {
                            if (chargeLeftAnimationProperty != null && chargeLeftAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(chargeLeftAnimationProperty.Value.Ref, false, true, false, false);
                            }
                        }

                        else if (chargeDirection.Y < 0)
                        {
                            if (chargeDownAnimationProperty != null && chargeDownAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(chargeDownAnimationProperty.Value.Ref, false, true, false, false);
                            }
                        }

                        else if (chargeDirection.X > 0)
                        {
                            if (chargeRightAnimationProperty != null && chargeRightAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(chargeRightAnimationProperty.Value.Ref, false, true, false, false);
                            }
                        }

                        else if (chargeDirection.Y > 0)
                        {
                            if (chargeUpAnimationProperty != null && chargeUpAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(chargeUpAnimationProperty.Value.Ref, false, true, false, false);
                            }
                        }
                    }
                    // Velocity is rewritten every frame, so outside forces cannot slow a charge;
                    // the Z component is kept.
                    float speedX = chargeDirection.X * chargeSpeedProperty.Value;
                    float speedY = chargeDirection.Y * chargeSpeedProperty.Value;

                    rigidBody.Ref.Velocity = new Vector3(speedX, speedY, rigidBody.Ref.Velocity.Z);
                }

                // Cooldown divides X and Y velocity by 1.1 per frame, so its length depends on
                // frame count rather than time; from 6 it takes 68 frames for both to drop to 0.01
                // or less.
                if (chargeIsOnCooldown && !stunned)
                {
                    rigidBody.Ref.Velocity = new Vector3(rigidBody.Ref.Velocity.X / 1.1f, rigidBody.Ref.Velocity.Y / 1.1f, rigidBody.Ref.Velocity.Z);
                    if (chargeOnCoolDownAnimationProperty != null && chargeOnCoolDownAnimationProperty.Value != null)
                    {
                        animator.StartAnimation(chargeOnCoolDownAnimationProperty.Value.Ref, false, true, false, false);
                    }

                    // Zeroing the velocity and resetting the cycle lets a new direction be chosen
                    // on the next frame if the player is still aligned.
                    if (Math.Abs(rigidBody.Ref.Velocity.X) <= 0.01f && Math.Abs(rigidBody.Ref.Velocity.Y) <= 0.01f)
                    {
                        rigidBody.Ref.Velocity = new Vector3(0.0f, 0.0f, rigidBody.Ref.Velocity.Z);
                        resetStates();
                    }

                }
                #endregion

                #region Stun
                // Stun forces charging off and cooldown on; the cooldown block above excludes
                // stunned, so this block alone controls velocity until the stun ends.
                if (stunned)
                {
                    charging = false;
                    chargeIsOnCooldown = true;

                    if (!collectedStunStartTimestamp)
                    {
                        stunStartTimeStamp = timePassed;
                        collectedStunStartTimestamp = true;
                    }


                    // The knockback and stun animation start once per stun; hasKnockedBack is
                    // cleared by resetStates.
                    if (!hasKnockedBack)
                    {
                        if (stunAnimationProperty != null && stunAnimationProperty.Value != null)
                        {
                            animator.StartAnimation(stunAnimationProperty.Value.Ref, false, true, false, false);
                        }

                        // Uses the same speed of 5 and the same reversal of chargeDirection as
                        // getHit; with chargeDirection (0, 1) the monster is pushed to (0, -5, 0).
                        float speed = 5.0f;

                        Vector3 velocity = new Vector3(speed * -chargeDirection.X, speed * -chargeDirection.Y, 0.0f);
                        EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = velocity;
                        hasKnockedBack = true;
                    }
                    // The velocity set just above is damped on the same frame, then again on each
                    // later frame.
                    rigidBody.Ref.Velocity = new Vector3(rigidBody.Ref.Velocity.X / 1.1f, rigidBody.Ref.Velocity.Y / 1.1f, rigidBody.Ref.Velocity.Z);
                    // A stun that starts at 8000 ms with the default 1 second ends on the first
                    // frame after 9000 ms, and resetStates clears both stunned and the cooldown
                    // flag.
                    if (timePassed > stunStartTimeStamp + (stunDuration.Value * 1000))
                    {
                        rigidBody.Ref.Velocity = new Vector3(0.0f, 0.0f, rigidBody.Ref.Velocity.Z);
                        resetStates();

                    }
                }
                #endregion
            }

            else if (dying)
            {
                // The death animation is only started when the slot holds a handle whose reference
                // exists.
                if(deathAnimationProperty != null)
                {
                    if(deathAnimationProperty.Value != null)
                    {
                        if(deathAnimationProperty.Value.Ref != null)
                        {
                            // The animator is told to start the death animation every frame.
                            animator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true, false);
                        }
                    }
                }
                // Counted in milliseconds to match MaxDuration times 1000 below.
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

                if(deathSound != null && deathSound.Value != null)
                {
                    // deathSoundStarted makes the death sound play at most once, even though this
                    // branch runs every frame.
                    if(deathSound.Value.ReferenceIsValid && !deathSoundStarted)
                    {
                        deathSoundStarted = true;
                        systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(deathSound.Value.Ref);
                    }
                }

                // This reads the animator's current animation. Without a death animation,
                // removal depends on the length of whatever animation is playing.
                // The dead flag stops loot and removal from repeating.
                if (dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000 && !dead)
                {
                    // Loot is only dropped when the loot slot holds a prefab whose reference
                    // exists.
                    if (lootToDrop != null)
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
                    // Loot is dropped before the entity is removed, so dropLoot can still read
                    // this entity's position and parent scene.
                    EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                    systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                }
            }

            // This runs after the state machine, so the damage animation started here is the last
            // animation requested in the frame; it does not run while dying, so takeDamage stays
            // set once dying begins.
            if (takeDamage && !dying)
            {
                // Milliseconds since the hit, compared below with the length of the animation the
                // animator is playing.
                takeDamageTime += (float)time.ElapsedGameTime.TotalMilliseconds;
                if (TakeDamageAnimationProperty != null && TakeDamageAnimationProperty.Value != null)
                {
                    if(TakeDamageAnimationProperty.Value.Ref != null)
                    {
                        animator.StartAnimation(TakeDamageAnimationProperty.Value.Ref, false, false, true, false);

                    }
                }

                // With a damage animation whose MaxDuration is 0.5, the damage state ends on the
                // first frame after 500 ms, the monster stops, and getHit accepts hits again;
                // without a damage animation, the length of whatever is playing decides this.
                if (takeDamageTime > animator.CurrentAnimation.Ref.MaxDuration * 1000)
                {
                    rigidBody.Ref.Velocity = new Vector3(0.0f, 0.0f, rigidBody.Ref.Velocity.Z);
                    takeDamage = false;
                    takeDamageTime = 0;
                }
            }
        }

        #region CollisionStuff
        /// <summary>
        /// Tests the other entity for each listed component type in turn, so one contact can match
        /// several cases. The four player types take damage and a push along CurrentDirection only
        /// during a charge. Spikes kill the monster outright, while ground, wall and puzzle blocks
        /// stun it even when idle. Tile maps and other monsters stun it only during a charge.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            ObjectHandle<CPuzzlePlayer> player = e.CollidedEntity.GetComponent<CPuzzlePlayer>();
            if (player != null && player.ReferenceIsValid)
            {
                if (charging)
                {
                    stunned = true;
                    // Damage is truncated to int, and the push direction comes from
                    // CurrentDirection, which was set to the charge direction when the charge
                    // began.
                    player.Ref.getHit((int)damage.Value, 5.0f, new Vector3(CurrentDirection.X, CurrentDirection.Y,0.0f));
                }
            }

            ObjectHandle<CRPGPlayer> rpgPlayer = e.CollidedEntity.GetComponent<CRPGPlayer>();
            if (rpgPlayer != null && rpgPlayer.ReferenceIsValid)
            {
                // Same handling as the first player type: the monster is stunned and the player is
                // hurt only while charging.
                if (charging)
                {
                    stunned = true;
                    rpgPlayer.Ref.getHit((int)damage.Value, 5.0f, new Vector3(CurrentDirection.X, CurrentDirection.Y, 0.0f));
                }
            }

            ObjectHandle<CRPGPlayer_SpriteBased> spriteBasedRPGPlayer = e.CollidedEntity.GetComponent<CRPGPlayer_SpriteBased>();
            if (spriteBasedRPGPlayer != null && spriteBasedRPGPlayer.ReferenceIsValid)
            {
                if (charging)
                {
                    stunned = true;
                    spriteBasedRPGPlayer.Ref.getHit((int)damage.Value, 5.0f, new Vector3(CurrentDirection.X, CurrentDirection.Y, 0.0f));
                }
            }

            //now for Maze player.
            ObjectHandle<CMazePlayer> mazePlayer = e.CollidedEntity.GetComponent<CMazePlayer>();
            if(mazePlayer != null && mazePlayer.ReferenceIsValid)
            {
                if (charging)
                {
                    stunned = true;
                    // For this player type the stun is still set when the player is already taking
                    // damage; only the damage call is skipped.
                    if (!mazePlayer.Ref.takingDamage)
                    {
                        
                        mazePlayer.Ref.getHit((int)damage.Value, 5.0f, new Vector3(CurrentDirection.X, CurrentDirection.Y, 0.0f));
                    }
                }

            }

            ObjectHandle<CSpike> spike = e.CollidedEntity.GetComponent<CSpike>();
            if (spike != null && spike.ReferenceIsValid)
            {
                // Sets both health and dying, so the next Update goes straight to the death branch
                // whatever state the monster was in.
                health.Value = 0;
                dying = true;
            }

            ObjectHandle<CGroundBlock> blocky = e.CollidedEntity.GetComponent<CGroundBlock>();
            if (blocky != null && blocky.ReferenceIsValid)
            {
                // These block types stun without checking charging, so touching one while idle
                // also starts a stun, with knockback against the last chargeDirection.
                stunned = true;
                
            }

            ObjectHandle<CWallBlock> blocky2 = e.CollidedEntity.GetComponent<CWallBlock>();
            if(blocky2 != null && blocky2.ReferenceIsValid)
            {
                stunned = true;
            }

            ObjectHandle<CPuzzleBlockBehavior> blocky3 = e.CollidedEntity.GetComponent<CPuzzleBlockBehavior>();
            if(blocky3 != null && blocky3.ReferenceIsValid)
            {
                stunned = true;
            }

            ObjectHandle<CTileMapCompositeCollider> tileMapCol = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
            if (tileMapCol != null && tileMapCol.ReferenceIsValid)
            {
                // Unlike the blocks above, contact with a tile map only stuns during a charge.
                if (charging)
                    stunned = true;
            }

            ObjectHandle<TopDownChargingMonster> fMonst = e.CollidedEntity.GetComponent<TopDownChargingMonster>();
            // The monster cases check the handle and its Ref for null instead of ReferenceIsValid;
            // another monster of this same type also counts.
            if (fMonst != null)
            {
                if (fMonst.Ref != null)
                {
                    if (charging)
                        stunned = true;
                }
            }

            ObjectHandle<TopDownFlyingMonster> fyMonst = e.CollidedEntity.GetComponent<TopDownFlyingMonster>();
            if (fyMonst != null)
            {
                if (fyMonst.Ref != null)
                {
                    if (charging)
                        stunned = true;
                }
            }

            ObjectHandle<TopDownRPGMonster> rpgMonst = e.CollidedEntity.GetComponent<TopDownRPGMonster>();
            if (rpgMonst != null)
            {
                if (rpgMonst.Ref != null)
                {
                    if (charging)
                        stunned = true;
                }
            }

            ObjectHandle<CTopDownMonster> tdMonst = e.CollidedEntity.GetComponent<CTopDownMonster>();
            if (tdMonst != null)
            {
                if (tdMonst.Ref != null)
                {
                    if (charging)
                        stunned = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Clears every flag of one charge cycle so the next activated frame can pick a new
        /// direction; charging, isWindingUp, startWindUpTimer, takeDamage, activated,
        /// chargeDirection and CurrentDirection are left as they are, so the idle animation still
        /// follows the last direction.
        /// </summary>
        private void resetStates()
        {
            stunned = false;
            chargeReady = false;
            collectedChargeStartTimestamp = false;
            hasChargingDirection = false;
            windUpPassedTime = 0;
            hasKnockedBack = false;
            chargeIsOnCooldown = false;
            readyToWindUp = false;
            collectedStunStartTimestamp = false;
            hasStartedWindUpAnimation = false;
        }

        /// <summary>
        /// Starts the death sequence on the next Update without changing health.
        /// </summary>
        public void startDeathAnimation()
        {
            dying = true;
        }

        /// <summary>
        /// Instantiates the loot prefab through the asset cache, gets an entity handle for the
        /// wrapped object, places it at the monster's X and Y, and adds it to the monster's scene.
        /// </summary>
        private void dropLoot()
        {
            if (lootToDrop != null)
            {
                ObjectHandle<PrefabWrapper> lootHandle = lootToDrop.Value;
                // lootHandle is read from the setting, and Update only calls this method after
                // checking that its Ref exists.
                PrefabWrapper instPrefab = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(lootHandle.Ref);
                ObjectHandle<EntityBase> inst = (ObjectHandle<EntityBase>)instPrefab.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(instPrefab.WrappedObject.BaseRef);
                // Only X and Y are copied from the monster; Z is set to 0.
                inst.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y, 0.0f);
                EntityHandle.Ref.ParentScene.Ref.AddEntity(inst);
            }
        }
    }
}
