/*
 * Drives a flying enemy that, once a player comes within its aggro radius, pauses to wind up,
 * locks onto the player's position, dives toward it for a set time and then goes back to hovering.
 * Tunable values, animations and sounds live in the entity's CPropertyBag. InitializePropertyBag
 * creates them with defaults and caches them as Property references, and Update retries that setup
 * each frame until the bag exists. Update is a frame-driven state machine built on boolean flags
 * and millisecond timestamps, all measured against an accumulated timePassed clock; it handles
 * aggro, wind-up, dive, stun knockback, rising, death and the take-damage window in that order.
 * The collision handler only sets flags such as stunned, touchingWall and dying, or hurts a
 * player, and leaves Update to act on them. getHit lowers health at most once per take-damage
 * window, and zero health starts a death sequence that can drop loot before the entity is removed.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Physics;
using System;
using CaldaTra.TEMP_POCKET_STUFF.MonsterPatrol;

namespace CaldaTra.TEMP_POCKET_STUFF.TopDownObjects
{
    /// <summary>
    /// Every piece of dive, stun and death state is a per-instance field, so each monster entity
    /// runs its own cycle independently of the others.
    /// </summary>
    public class TopDownFlyingMonster : CScriptable
    {
        /// <summary>
        /// Key of the component-level direction property created in InitializeProperties; unlike
        /// the other keys here, it is not stored in the CPropertyBag.
        /// </summary>
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";

        /// <summary>
        /// Set by zero health, spike contact or startDeathAnimation; once true, the movement block
        /// in Update stops running and the death sequence plays until the entity is removed.
        /// </summary>
        public bool dying = false;
        /// <summary>
        /// Guards the removal step so that loot is dropped and the entity removed only once, even
        /// if Update runs again.
        /// </summary>
        private bool dead = false;
        /// <summary>
        /// Milliseconds elapsed since dying became true; compared with the current animation's
        /// length to decide when to remove the entity.
        /// </summary>
        private double dyingtimepassed = 0;

        /// <summary>
        /// Metadata returned by CreateProperty; GetProperty turns it into the live property that
        /// CurrentDirection reads and writes.
        /// </summary>
        PropertyMetadata<Vector2> CurrentDirectionMetadata;
        Property<Vector2> CurrentDirectionProperty;
        /// <summary>
        /// Stays null while the entity has no CPropertyBag, which makes Update retry initialization
        /// and skip the rest of that frame.
        /// </summary>
        ObjectHandle<CPropertyBag> propBag;
        private MonsterPatrolState monsterPatrol = new MonsterPatrolState();

        public const string PropertyBagMoveLeftAnimation = "CFlyingMonsterMoveLeftAnimation";
        public const string PropertyBagMoveRightAnimation = "CFlyingMonsterMoveRightAnimation";
        public const string PropertyBagNameTakeDamageAnimation = "CFlyingTakeDamageAnimation";
        public const string PropertyBagNameDeathAnimation = "CFlyingMonsterDeathAnimation";
        public const string PropertyBagNameStunAnimation = "CFlyingMonsterStunAnimation";
        /// <summary>
        /// Like every animation property here, it may hold null, so each use checks the property,
        /// its Value and its Ref before starting the animation.
        /// </summary>
        Property<ObjectHandle<SpriteAnimation>> stunAnimationProperty;

        public const string PropertyBagNameDiveLeftAnimation = "CFlyingMonsterMonsterDiveLeftAnimation";
        public const string PropertyBagNameDiveRightAnimation = "CFlyingMonsterMOnsterDiveRightAnimation";

        public const string PropertyBagNameWindUpLeftAnimation = "CFightingMonsterWindUpLeftAnimation";
        public const string PropertyBagNameWindUpRightAnimation = "CFightingMonsterWindUpRightAnimation";

        Property<ObjectHandle<SpriteAnimation>> windUpLeftAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> windUpRightAnimationProperty;

        public event EventHandler flyingMonsterDeadEvent;

        /// <summary>
        /// Horizontal facing: Update sets it to (1,0) or (-1,0) toward the player. Idle animations
        /// play only for those exact X values, and knockback and player hits use it as a direction.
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
        /// Wind-up length in seconds; Update multiplies it by 1000 to compare it with its
        /// millisecond timer.
        /// </summary>
        public const string PropertyNameWindUpTime = "FightingMonster Wind Up Time";

        Property<float> windUpTime;

        private const string PropertyNameWindUpSound = "CFightingMonsterPropertyNameWindUpSound";
        Property<ObjectHandle<AudioClip>> windUpSound;

        private const string PropertyNameDiveSound = "CFightingMonsterPropertyNameDiveSound";
        Property<ObjectHandle<AudioClip>> diveSound;

        public const string PropertyNameMonsterAggroRadius = "CFlyingMonsterMonsterAggroRadius";
        public const string PropertyNameMonsterHealth = "CFlyingMonster Health";
        public const string PropertyNameVelocity = "CFlyingMonster Speed";
        public const string PropertyNameMonsterDamage = "CFlyingMonster Damage";
        public const string propertyNameLootProperty = "CFlyingMonsterLootObject";
        private const string PropertyNameTakeDamageSound = "CFlyingMonsterPropertyNameTakeDamageSound";
        private const string PropertyNameDeathSound = "CFlyingMonsterPropertyNameDeathSound";

        public const string PropertyNameStunDuration = "FlyingMonster Stun Duration";
        public const string PropertyNameDiveDuration = "FlyingMonster Dive Duration";

        Property<ObjectHandle<AudioClip>> takeDamageSound;
        Property<ObjectHandle<AudioClip>> deathSound;
        /// <summary>
        /// Player position scaled by 100, refreshed each frame while the player reference is valid;
        /// dive targeting and facing both read it.
        /// </summary>
        Vector2 playerPosition;
        /// <summary>
        /// Unit vector from the monster to the locked player position, fixed once per wind-up and
        /// reused for the whole dive.
        /// </summary>
        Vector2 diveDirection;
        CTransform transform;

        Property<float> stunDuration;
        Property<float> diveDuration;

        /// <summary>
        /// Result of the player search; while it is null, Update searches for an IPlayerComponent,
        /// counting attempts in playerCheckCount.
        /// </summary>
        ObjectHandle playerReferenceHandle;
        ComponentBase playerReferenceComponent;
        CTransform playerReferenceTransform;
        int playerCheckCount;

        Vector2 monsterPosition;
        Property<float> velocity;
        Property<float> damage;

        /// <summary>
        /// True from a damaging hit until the current animation has run its length; while set,
        /// getHit still plays the sound but does not lower health, and direction animations are
        /// suppressed.
        /// </summary>
        bool takeDamage = false;
        /// <summary>
        /// Milliseconds spent in the current take-damage window.
        /// </summary>
        float takeDamageTime = 0;

        float startingFlyingHight;

        /// <summary>
        /// Null until InitializePropertyBag has found the property bag, which is why getHit checks
        /// it before use.
        /// </summary>
        public Property<int> health { get; private set; }

        private Property<float> aggroRadius;
        private Property<ObjectHandle<PrefabWrapper>> lootToDrop;
        private Property<ObjectHandle<SpriteAnimation>> moveLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> TakeDamageAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> diveLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> diveRightAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveRightAnimationProperty;
        /// <summary>
        /// Update subscribes to the collider's collision event while this is false;
        /// InitializeProperties sets it back to false.
        /// </summary>
        private bool collisionRegistered = false;

        /// <summary>
        /// Set after the first complete initialization; later calls skip re-creating the properties
        /// but still refetch the transform.
        /// </summary>
        private bool propertyBagInitialized = false;
        /// <summary>
        /// Fetched lazily in Update; the movement block runs only while this is a valid reference.
        /// </summary>
        private ObjectHandle<CRigidBody> rigidBody;

        /// <summary>
        /// Keeps the death sound from replaying on every dying frame.
        /// </summary>
        private bool deathSoundStarted;

        /// <summary>
        /// Dive cycle: isWindingUp turns into diveReady after windUpTime, diveReady turns into
        /// diving for diveDuration, and the end of a dive sets diveIsOnCoolDown. The collision
        /// handler reads diving to decide whether contact stuns the monster or hurts a player.
        /// </summary>
        public bool diving = false;
        bool diveReady = false;
        bool hasDivingDirection = false;
        bool diveHasFinished = false;
        /// <summary>
        /// Player position captured on the first wind-up frame; the dive heads toward it even if
        /// the player moves.
        /// </summary>
        Vector2 divePosition;
        bool isAggrod = false;
        bool collectedDiveStartTimestamp = false;
        bool diveIsOnCoolDown = false;
        /// <summary>
        /// Dive start on the timePassed clock, captured once per dive.
        /// </summary>
        float diveStartTimeStamp = 0;

        /// <summary>
        /// Milliseconds accumulated across all Update calls; every stun, dive and rise timestamp is
        /// measured on this clock.
        /// </summary>
        float timePassed = 0;

        /// <summary>
        /// Set by the collision handler when a dive hits a block, a player or another monster.
        /// Update then applies knockback, waits for stunDuration and starts a rise.
        /// </summary>
        bool stunned = false;
        /// <summary>
        /// Set when the monster touches a block while not diving, so a later dive into that contact
        /// does not stun it; cleared when a rise starts.
        /// </summary>
        bool touchingWall = false;

        float windUpPassedTime = 0;
        float stunStartTimeStamp = 0;
        /// <summary>
        /// Forces Update to clear the cooldown and re-face the player on the frame after a stun
        /// ends.
        /// </summary>
        bool justCollided = false;
        /// <summary>
        /// Knockback velocity is applied every stunned frame until this becomes true, 250 ms into
        /// the stun.
        /// </summary>
        bool hasKnockedBack = false;
        float diveStoppedTime = 0;

        bool collectedStunStartTimestamp = false;
        bool startWindUpTimer = false;
        bool isWindingUp = false;


        /// <summary>
        /// After a stun ends, the monster moves straight up for 700 ms; no wind-up can start during
        /// this time.
        /// </summary>
        bool risingUpState = false;
        bool collectedRisingUpTimer = false;
        float riseUpPassedTime;
        bool collidedWithSideOfBlock = false;
        bool collidedWithTopOfBlock = false;

        public TopDownFlyingMonster(ISystemProvider systemProvider)
        : base(systemProvider)
        {

        }

        /// <summary>
        /// If the entity has no CPropertyBag yet at this point, propBag stays null and Update keeps
        /// calling InitializePropertyBag until one appears.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        /// <summary>
        /// Creates the direction property with a default of (1,0), so a new monster faces right
        /// until Update turns it toward the player.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            CurrentDirectionMetadata = CreateProperty<Vector2>(
                PropertyNameCurrentDirection,
                "category",
                "description",
                true,
                string.Empty,
                new Vector2(1, 0));

            // get the properties
            CurrentDirectionProperty = GetProperty(CurrentDirectionMetadata, false);
            // Clearing this makes Update subscribe to the collider event again on its next frame.
            this.collisionRegistered = false;
        }

        /// <summary>
        /// Creates every tunable property in the bag with a default value, a display label and a
        /// hint, then caches Property references for Update, getHit and the collision handler to
        /// use.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!this.propertyBagInitialized)
            {


                // With no CPropertyBag, this returns before propertyBagInitialized and transform
                // are set, so a later call can try again.
                this.propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
                if (this.propBag == null)
                {
                    return;
                }


                // Creates a property if it doesn't already exist
                this.propBag.Ref.CreateProperty(PropertyNameVelocity, "", "", true, false, false, 2f);
                // Defaults for newly created properties: velocity 2, health 1, damage 1, aggro
                // radius 5, stun and dive durations 1, wind-up time 1; animation, sound and loot
                // slots start as null.
                this.propBag.Ref.CreateProperty(PropertyNameMonsterHealth, "", "", true, false, false, 1);
                this.propBag.Ref.CreateProperty(PropertyNameMonsterDamage, "", "", true, false, false, 1f);

                this.propBag.Ref.CreateProperty(PropertyBagMoveRightAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
                this.propBag.Ref.CreateProperty(PropertyBagMoveLeftAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);


                this.propBag.Ref.CreateProperty(PropertyBagNameDiveRightAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
                this.propBag.Ref.CreateProperty(PropertyBagNameDiveLeftAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);

                this.propBag.Ref.CreateProperty(PropertyBagNameTakeDamageAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
                this.propBag.Ref.CreateProperty(PropertyBagNameDeathAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
                this.propBag.Ref.CreateProperty(PropertyNameMonsterAggroRadius, "", "", true, false, false, (float)5);
                this.propBag.Ref.CreateProperty(propertyNameLootProperty, "", "", true, false, false, (ObjectHandle<PrefabWrapper>)null);

                this.propBag.Ref.CreateProperty(PropertyNameStunDuration, "", "", true, false, false, 1f);
                this.propBag.Ref.CreateProperty(PropertyNameDiveDuration, "", "", true, false, false, 1f);


                this.propBag.Ref.CreateProperty(PropertyBagNameStunAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
                // FriendlyNameMapping gives a property key its display label, and ToolTipMapping
                // further down adds hint text for some keys.
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameStunAnimation] = "Stun ";

                this.stunAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStunAnimation, false);

                this.propBag.Ref.CreateProperty(PropertyNameWindUpTime, "", "", true, false, false, (float)1);
                propBag.Ref.FriendlyNameMapping[PropertyNameWindUpTime] = "Wind Up Time      ";
                propBag.Ref.ToolTipMapping[PropertyNameWindUpTime] = "How long the monster winds up before diving.";
                this.windUpTime = this.propBag.Ref.GetProperty<float>(PropertyNameWindUpTime, false);

                this.propBag.Ref.CreateProperty(PropertyNameWindUpSound, "", "", true, false, false, (ObjectHandle<AudioClip>)null);
                propBag.Ref.FriendlyNameMapping[PropertyNameWindUpSound] = "Wind Up   ";

                this.windUpSound = this.propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameWindUpSound, false);

                propBag.Ref.CreateProperty(PropertyNameDiveSound, "", "", true, false, false, (ObjectHandle<AudioClip>)null);
                propBag.Ref.FriendlyNameMapping[PropertyNameDiveSound] = "Dive    ";

                diveSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameDiveSound, false);

                this.propBag.Ref.CreateProperty(PropertyBagNameWindUpRightAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
                this.propBag.Ref.CreateProperty(PropertyBagNameWindUpLeftAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);

                propBag.Ref.FriendlyNameMapping[PropertyBagNameWindUpLeftAnimation] = "Winding Up Left  ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameWindUpRightAnimation] = "Winding Up Right  ";

                this.windUpLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWindUpLeftAnimation, false);
                this.windUpRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWindUpRightAnimation, false);

                propBag.Ref.FriendlyNameMapping[PropertyBagNameTakeDamageAnimation] = "Take Damage     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagMoveLeftAnimation] = "Idle Left    ";
                propBag.Ref.FriendlyNameMapping[PropertyBagMoveRightAnimation] = "Idle Right    ";

                propBag.Ref.FriendlyNameMapping[PropertyBagNameDiveLeftAnimation] = "Dive Left      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDiveRightAnimation] = "Dive Right     ";


                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterAggroRadius] = "Aggro Distance";
                propBag.Ref.FriendlyNameMapping[PropertyNameVelocity] = "Diving Speed      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterHealth] = "Health         ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterDamage] = "Damage       ";


                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die         ";
                propBag.Ref.FriendlyNameMapping[propertyNameLootProperty] = "Loot to Drop";
                propBag.Ref.FriendlyNameMapping[PropertyNameStunDuration] = "Stun Duration      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDiveDuration] = "Dive Duration      ";


                propBag.Ref.ToolTipMapping[PropertyNameMonsterAggroRadius] = "This is how many blocks away from the player the monster will be before it starts to get angry and dive at the player.";
                propBag.Ref.ToolTipMapping[PropertyNameVelocity] = "This is how fast the monster will fly around.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterHealth] = "This is how many hit points the monster has.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterDamage] = "This is how much damage the monster will be ";
                propBag.Ref.ToolTipMapping[propertyNameLootProperty] = "When the monster dies they will drop whatever you put here.";
                propBag.Ref.ToolTipMapping[PropertyNameStunDuration] = "The amount of time monster is stunned after colliding with a block.";
                propBag.Ref.ToolTipMapping[PropertyNameDiveDuration] = "The amount of time it will dive.";


                // get the properties
                velocity = this.propBag.Ref.GetProperty<float>(PropertyNameVelocity, false);
                health = this.propBag.Ref.GetProperty<int>(PropertyNameMonsterHealth, false);
                damage = this.propBag.Ref.GetProperty<float>(PropertyNameMonsterDamage, false);

                this.moveLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveLeftAnimation, false);
                this.diveLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDiveLeftAnimation, false);

                this.moveRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveRightAnimation, false);
                this.diveRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDiveRightAnimation, false);

                this.TakeDamageAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, false);
                this.deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, false);

                this.aggroRadius = propBag.Ref.GetProperty<float>(PropertyNameMonsterAggroRadius, false);
                this.lootToDrop = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(propertyNameLootProperty, false);

                this.stunDuration = propBag.Ref.GetProperty<float>(PropertyNameStunDuration, false);
                this.diveDuration = propBag.Ref.GetProperty<float>(PropertyNameDiveDuration, false);


                propBag.Ref.CreateProperty(PropertyNameTakeDamageSound, "", "", true, false, false, (ObjectHandle<AudioClip>)null);
                propBag.Ref.CreateProperty(PropertyNameDeathSound, "", "", true, false, false, (ObjectHandle<AudioClip>)null);

                propBag.Ref.FriendlyNameMapping[PropertyNameTakeDamageSound] = "Take Damage      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDeathSound] = "Death         ";

                this.takeDamageSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound, false);
                this.deathSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound, false);
            }
            // Runs on every call, even after initialization, refreshing the cached transform and
            // the recorded starting height.
            transform = this.EntityHandle.Ref.GetComponent<CTransform>().Ref;

            startingFlyingHight = transform.Position.Y;

            this.propertyBagInitialized = true;
        }

        /// <summary>
        /// Plays the take-damage sound on every call, but subtracts damage only when no take-damage
        /// window is open; Update closes the window once the current animation has run. For
        /// example, two hits of 1 inside one window on 3 health leave 2.
        /// </summary>
        public void getHit(int damage)
        {
            if (this.health != null)
            {
                if (this.takeDamageSound != null && this.takeDamageSound.Value != null && takeDamageSound.Value.ReferenceIsValid == true)
                {
                    this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(takeDamageSound.Value.Ref, false, false);
                }
                if (takeDamage == false)
                {
                    takeDamage = true;
                    this.health.Value -= damage;
                }
            }
        }

        /// <summary>
        /// Returns 0 before the property bag is initialized; otherwise returns the configured
        /// damage, which the collision handler truncates to int when it hits a player.
        /// </summary>
        public float getDamage()
        {
            if (this.damage != null)
            {
                return this.damage.Value;
            }

            return 0;
        }

        /// <summary>
        /// Each frame runs in a fixed order: clock and collider setup, property bag and rigid body
        /// lookup, player search and aggro test. Then, while alive with a valid rigid body, it
        /// handles wind-up, dive and idle, followed by stun, rise, death and take-damage handling.
        /// Later stages can overwrite the velocity and animation set by earlier ones in the same
        /// frame.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            // Elapsed milliseconds are added first, so every timestamp check this frame uses the
            // updated clock.
            timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;

            // Fetched every frame; every animation change below goes through this animator.
            CSpriteAnimator spriteAnimator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // Subscribes once the entity has a valid collider; until then, the check repeats each
            // frame.
            if (this.collisionRegistered == false)
            {
                ObjectHandle tempHandle = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));

                if (tempHandle != null)
                {
                    if (tempHandle.ReferenceIsValid == true)
                    {
                        IComponentCollider tempCollider = tempHandle.BaseRef as IComponentCollider;

                        tempCollider.EntityCollisionEvent += RealCol_EntityCollisionEvent;

                        this.collisionRegistered = true;
                    }
                }
            }

            // Without a property bag none of the cached properties exist, so the frame ends here.
            if (propBag == null)
            {
                this.InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }
            }

            if (this.rigidBody == null)
            {
                this.rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }

            // Searches the engine for a player each frame until one is found, for at most 1000
            // attempts; if the player later disappears, the count resets and the search resumes.
            if (this.playerCheckCount < 1000 && this.playerReferenceHandle == null)
            {
                this.playerReferenceHandle = this.EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(IPlayerComponent));

                if (this.playerReferenceHandle != null)
                {
                    this.playerReferenceComponent = this.playerReferenceHandle.BaseRef as ComponentBase;
                    this.playerReferenceTransform = this.playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                }

                this.playerCheckCount++;
            }

            if (this.playerReferenceHandle != null)
            {

                if (this.playerReferenceHandle.BaseRef != null)
                {
                    // Monster and player positions are both multiplied by 100, and so is the aggro
                    // radius, so the distance test below gives the same result as one in transform
                    // units.
                    this.playerPosition = new Vector2(this.playerReferenceTransform.Position.X * 100, this.playerReferenceTransform.Position.Y * 100);
                }
                else
                {
                    this.playerReferenceHandle = null;
                    this.playerCheckCount = 0;
                }

                // Recomputed even on the frame the player is lost, using the last known
                // playerPosition.
                this.monsterPosition = new Vector2(this.transform.Position.X * 100, this.transform.Position.Y * 100);

                Vector2 monsterDirection = new Vector2(monsterPosition.X - playerPosition.X, monsterPosition.Y - playerPosition.Y);

                // Euclidean distance: a monster at (3,4) and a player at (0,0) scale to (300,400),
                // a distance of 500. That is not below the default radius 5 × 100, so the monster
                // is not aggroed.
                float distance = (float)Math.Sqrt((monsterDirection.X * monsterDirection.X) + (monsterDirection.Y * monsterDirection.Y));

                if (distance < (this.aggroRadius.Value * 100))
                {
                    isAggrod = true;
                    // A new wind-up starts only when every other phase is idle; the wind-up sound
                    // plays once, at that moment.
                    if (isWindingUp == false && diveReady == false && diving == false && diveIsOnCoolDown == false && stunned == false && risingUpState == false)
                    {
                        isWindingUp = true;
                        if (windUpSound != null && windUpSound.Value != null && windUpSound.Value.ReferenceIsValid == true)
                        {
                            this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(windUpSound.Value.Ref, false, false);
                        }
                    }
                }
                else
                {
                    isAggrod = false;
                }
            }



            // Movement and animation logic runs only with a valid rigid body and while not dying.
            if (rigidBody != null && rigidBody.ReferenceIsValid == true && this.dying == false)
            {

                // While winding up, horizontal velocity is held at zero with Z kept, and the dive
                // target is locked on the first frame only.
                if (isWindingUp == true && diveReady == false && diving == false)
                {
                    startWindUpTimer = true;
                    this.rigidBody.Ref.Velocity = new Vector3(0, 0, this.rigidBody.Ref.Velocity.Z);
                    //Grab position of Player that we can dive too.
                    if (hasDivingDirection == false)
                    {
                        divePosition = playerPosition;
                        hasDivingDirection = true;
                        diveDirection = divePosition - monsterPosition;
                        // Normalized so that the dive speed below equals the velocity property
                        // whatever the distance.
                        diveDirection.Normalize();
                    }
                    if (takeDamage == false)
                    {
                        // The sign of the dive's X picks left or right wind-up art; a purely
                        // vertical dive starts neither.
                        if (diveDirection.X < 0)
                        {
                            if (windUpLeftAnimationProperty != null && windUpLeftAnimationProperty.Value != null && windUpLeftAnimationProperty.Value.Ref != null)
                                spriteAnimator.StartAnimation(windUpLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                        }
                        else if (diveDirection.X > 0)
                        {
                            if (windUpRightAnimationProperty != null && windUpRightAnimationProperty.Value != null && windUpRightAnimationProperty.Value.Ref != null)
                                spriteAnimator.StartAnimation(windUpRightAnimationProperty.Value.Ref, false, true, false, false, false);
                        }
                    }
                }
                if (startWindUpTimer == true)
                {
                    windUpPassedTime += (float)time.ElapsedGameTime.TotalMilliseconds;
                }
                // Example: with windUpTime 1, the dive becomes ready on the first frame past 1000
                // ms of wind-up, and the timer and wind-up flags reset for the next cycle.
                if (windUpPassedTime > windUpTime.Value * 1000)
                {
                    diveReady = true;
                    this.isWindingUp = false;
                    this.windUpPassedTime = 0;
                    this.startWindUpTimer = false;
                }

                // The dive sound plays once, on the frame diving turns true.
                if (diveReady == true && diving == false)
                {
                    diving = true;
                    if (diveSound != null && diveSound.Value != null && diveSound.Value.ReferenceIsValid == true)
                    {
                        this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(diveSound.Value.Ref, false, false);
                    }
                }
                // Whenever horizontal velocity is exactly zero, or right after a stun, the
                // cooldown clears and the monster turns toward the player. Because the idle branch
                // below zeroes velocity, a cooldown set at the end of a dive is usually cleared on
                // the next frame, after that frame's wind-up check has already been skipped.
                if (rigidBody.Ref.Velocity.X == 0 || justCollided == true)
                {
                    this.justCollided = false;
                    diveIsOnCoolDown = false;
                    // Equal X positions fall through to the else branch, so the monster then faces
                    // left.
                    if (monsterPosition.X < playerPosition.X)
                    {
                        this.CurrentDirection = new Vector2(1, 0);
                    }
                    else
                    {
                        this.CurrentDirection = new Vector2(-1, 0);
                    }
                }
                // The start time is taken on the first dive frame, and the remaining frames
                // measure the dive length from it.
                if (diving == true && diveReady == true && diveIsOnCoolDown == false)
                {
                    if (this.collectedDiveStartTimestamp == false)
                    {
                        diveStartTimeStamp = timePassed;
                        this.collectedDiveStartTimestamp = true;
                    }
                    // Example: with diveDuration 1 and a dive starting at timePassed 4000, the
                    // monster keeps moving until timePassed reaches 5000.
                    if (timePassed < (diveStartTimeStamp + (diveDuration.Value * 1000)))
                    {
                        // The dive speed is the velocity property times the unit direction. With
                        // velocity 2 and diveDirection (1,0), the result is (2,0); with velocity 3,
                        // it is (3,0).
                        this.rigidBody.Ref.Velocity = new Vector3((velocity.Value * diveDirection.X), (velocity.Value * diveDirection.Y), this.rigidBody.Ref.Velocity.Z);
                        if (diveDirection.X < 0 && takeDamage == false)
                        {
                            if (diveLeftAnimationProperty != null && diveLeftAnimationProperty.Value != null && diveLeftAnimationProperty.Value.Ref != null)
                                spriteAnimator.StartAnimation(diveLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                        }
                        else if (diveDirection.X > 0 && takeDamage == false)
                        {
                            if (diveRightAnimationProperty != null && diveRightAnimationProperty.Value != null && diveRightAnimationProperty.Value.Ref != null)
                                spriteAnimator.StartAnimation(diveRightAnimationProperty.Value.Ref, false, true, false, false, false);
                        }
                    }
                    else
                    {
                        // Dive over: all dive flags reset, so the next dive needs a fresh wind-up
                        // and target, and the cooldown blocks it until cleared above.
                        diveReady = false;
                        diving = false;
                        hasDivingDirection = false;
                        this.collectedDiveStartTimestamp = false;
                        diveIsOnCoolDown = true;
                        diveStartTimeStamp = 0;
                    }
                }
                // Also runs during a rise, where velocity is left to the rising code below;
                // otherwise the monster hovers in place.
                if ((isWindingUp == false && diving == false) || risingUpState == true)
                {
                    if (risingUpState == false)
                    {
                        this.rigidBody.Ref.Velocity = new Vector3(0, 0, this.rigidBody.Ref.Velocity.Z);
                    }
                    // Idle art is skipped while stunned, hurt or dying so that those animations
                    // are not replaced.
                    if (this.CurrentDirection.X == -1 && stunned == false && takeDamage == false && dying == false)
                    {
                        if (moveLeftAnimationProperty != null && moveLeftAnimationProperty.Value != null && moveLeftAnimationProperty.Value.Ref != null)
                            spriteAnimator.StartAnimation(moveLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                    }
                    else if (this.CurrentDirection.X == 1 && stunned == false && takeDamage == false && dying == false)
                    {
                        if (moveRightAnimationProperty != null && moveRightAnimationProperty.Value != null && moveRightAnimationProperty.Value.Ref != null)
                            spriteAnimator.StartAnimation(moveRightAnimationProperty.Value.Ref, false, true, false, false, false);
                    }
                }
            }
            //Stunned Code
            if (stunned == true)
            {
                // The stun start is captured once; the knockback, animation and end checks all
                // measure from it.
                if (this.collectedStunStartTimestamp == false)
                {
                    stunStartTimeStamp = timePassed;
                    this.collectedStunStartTimestamp = true;
                }
                // Until 250 ms into the stun, the monster is pushed opposite its facing. With
                // CurrentDirection (1,0), a top hit gives velocity (-1,2,0) and a side hit gives
                // (-1,0,0); both zero Z.
                if (hasKnockedBack == false)
                {
                    this.diving = false;
                    this.diveReady = false;
                    if (collidedWithTopOfBlock == true)
                    {
                        float pushupHeigth = 2;
                        Vector3 vectorCheck = new Vector3(CurrentDirection.X * -1, pushupHeigth, 0);
                        this.rigidBody.Ref.Velocity = vectorCheck;
                    }
                    if (collidedWithSideOfBlock == true)
                    {
                        Vector3 vectorCheck = new Vector3(1 * (CurrentDirection.X * -1), 0, 0);
                        this.rigidBody.Ref.Velocity = vectorCheck;
                    }
                }
                // After 250 ms, the push stops and the collision side flags clear; hasKnockedBack
                // keeps the push from restarting for the rest of this stun.
                if (timePassed > (this.stunStartTimeStamp + 250))
                {
                    this.rigidBody.Ref.Velocity = new Vector3(0, 0, this.rigidBody.Ref.Velocity.Z);
                    this.collidedWithTopOfBlock = false;
                    this.collidedWithSideOfBlock = false;
                    hasKnockedBack = true;
                }
                if (takeDamage == false)
                {
                    if (stunAnimationProperty != null && stunAnimationProperty.Value != null && stunAnimationProperty.Value.Ref != null)
                        spriteAnimator.StartAnimation(this.stunAnimationProperty.Value.Ref, false, true, false, false, false);
                }
                // Cleared on every stunned frame, so a collision during the stun is not treated as
                // a dive.
                this.diving = false;
                // Example: with stunDuration 1 and a stun starting at 5000 ms, the stun ends on
                // the first frame past 6000 ms. The monster then starts rising, is on cooldown
                // and, through justCollided, re-faces the player on the next frame.
                if (timePassed > (stunStartTimeStamp + (stunDuration.Value * 1000)))
                {
                    this.stunned = false;
                    this.collectedStunStartTimestamp = false;
                    this.collectedDiveStartTimestamp = false;
                    this.diveIsOnCoolDown = true;
                    this.windUpPassedTime = 0;
                    this.diveStoppedTime = timePassed;
                    this.justCollided = true;
                    this.hasKnockedBack = false;
                    this.hasDivingDirection = false;
                    this.risingUpState = true;
                }
            }
            //Rising up Code
            if (risingUpState == true)
            {
                // The rise start is captured once; touchingWall clears here, so a later dive into
                // a block can stun again.
                if (this.collectedRisingUpTimer == false)
                {
                    this.touchingWall = false;
                    riseUpPassedTime = timePassed;
                    this.collectedRisingUpTimer = true;
                }

                // For 700 ms the velocity is (0,1) with Z kept; after that the rise ends and
                // wind-ups can resume.
                if (timePassed < (riseUpPassedTime + 700))
                {
                    this.rigidBody.Ref.Velocity = new Vector3(0, 1, this.rigidBody.Ref.Velocity.Z);
                }
                else
                {
                    this.risingUpState = false;
                    this.collectedRisingUpTimer = false;
                    this.riseUpPassedTime = 0;
                }
            }
            // Zero or negative health from any source, including getHit and spikes, starts the
            // death sequence.
            if (this.health.Value <= 0)
            {
                dying = true;
            }
            if (dying == true)
            {
                // Writes 0 to the velocity property in the bag, so dive speed stays zero from here
                // on.
                velocity.Value = 0;
                if (deathAnimationProperty != null && deathAnimationProperty.Value != null && deathAnimationProperty.Value.Ref != null)
                    spriteAnimator.StartAnimation(this.deathAnimationProperty.Value.Ref, false, false, true, false, false);

                this.dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

                if (this.deathSound != null && this.deathSound.Value != null && this.deathSound.Value.ReferenceIsValid == true && deathSoundStarted == false)
                {
                    deathSoundStarted = true;
                    this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(this.deathSound.Value.Ref, false, false);
                }

                // Removal waits until the dying time exceeds the current animation's MaxDuration
                // times 1000. With a MaxDuration of 1.5, the entity is removed on the first dying
                // frame past 1500 ms, and dead keeps this from repeating.
                if (this.dyingtimepassed > (spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000) && this.dead == false)
                {
                    // Loot is spawned before RemoveEntity, so dropLoot reads this entity's
                    // position and parent scene while it is still in that scene.
                    if (this.lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
                    {
                        this.dropLoot();
                    }

                    this.dead = true;
                    this.EntityHandle.Ref.ParentScene.Ref.RemoveEntity(this.EntityHandle);
                    this.systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                }
            }
            // The window lasts as long as the current animation's MaxDuration, after which getHit
            // can lower health again. It is skipped while dying, so takeDamage stays set and
            // further getHit calls no longer change health.
            if (this.takeDamage == true && this.dying == false)
            {
                takeDamageTime += (float)time.ElapsedGameTime.TotalMilliseconds;
                if (TakeDamageAnimationProperty != null && TakeDamageAnimationProperty.Value != null && TakeDamageAnimationProperty.Value.Ref != null)
                    spriteAnimator.StartAnimation(TakeDamageAnimationProperty.Value.Ref, false, false, true, false, false);
                if (takeDamageTime > spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000)
                {
                    this.takeDamage = false;
                    takeDamageTime = 0;
                }
            }
        }

        /// <summary>
        /// Handles the collider's EntityCollisionEvent by checking the other entity for each
        /// component type in turn. It changes only flags, health and the player's state; Update
        /// does all the movement. A dive into any of these stuns the monster, while touching a
        /// block outside a dive only marks touchingWall.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {

            #region Block colliders

            ObjectHandle<CTileMapCompositeCollider> blockCollider = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();

            if (blockCollider != null && blockCollider.ReferenceIsValid == true)
            {
                // A block stuns only a diving monster that is not already stunned and was not
                // touching a wall before the dive.
                if (this.stunned == false && diving == true && touchingWall == false)
                {
                    
                    this.stunned = true;

                }
                if (diving == false)
                {
                    touchingWall = true;
                }
            }

            #endregion

            #region Spike colliders

            ObjectHandle<CSpike> spikeCollider = e.CollidedEntity.GetComponent<CSpike>();

            // Spikes kill instantly in any state by zeroing health and setting dying.
            if (spikeCollider != null && spikeCollider.ReferenceIsValid == true)
            {
                this.health.Value = 0;

                this.dying = true;
            }

            #endregion

            #region CPuzzlePlayer

            ObjectHandle<CPuzzlePlayer> playerComponentP = e.CollidedEntity.GetComponent<CPuzzlePlayer>();

            // Every player type is handled the same way: a dive that has not yet stunned the
            // monster hurts the player for damage truncated to int (1.9 becomes 1), passing 5 and
            // the facing as the other arguments, and stuns the monster. Because stunned is set
            // first, one event hurts at most one of these player types.
            if (playerComponentP != null && playerComponentP.ReferenceIsValid == true && this.stunned == false && diving == true)
            {
                stunned = true;
                CPuzzlePlayer playerPuzzle = playerComponentP.Ref;
                playerPuzzle.getHit((int)damage.Value, 5, new Vector3(this.CurrentDirection.X, this.CurrentDirection.Y, 0));
            }

            #endregion

            #region CRPGPlayer

            ObjectHandle<CRPGPlayer> playerComponentR = e.CollidedEntity.GetComponent<CRPGPlayer>();

            if (playerComponentR != null && playerComponentR.ReferenceIsValid == true && this.stunned == false && diving == true)
            {
                stunned = true;
                CRPGPlayer playerPuzzle = playerComponentR.Ref;
                playerPuzzle.getHit((int)damage.Value, 5, new Vector3(this.CurrentDirection.X, this.CurrentDirection.Y, 0));

            }

            #endregion

            #region CRPGPlayer_SpriteBased

            ObjectHandle<CRPGPlayer_SpriteBased> playerComponentSB = e.CollidedEntity.GetComponent<CRPGPlayer_SpriteBased>();

            if (playerComponentSB != null && playerComponentSB.ReferenceIsValid == true && this.stunned == false && diving == true)
            {
                stunned = true;
                CRPGPlayer_SpriteBased playerPuzzle = playerComponentSB.Ref;
                playerPuzzle.getHit((int)damage.Value, 5, new Vector3(this.CurrentDirection.X, this.CurrentDirection.Y, 0));

            }

            #endregion

            #region cMazePlayer

            ObjectHandle<CMazePlayer> mazePlayer = e.CollidedEntity.GetComponent<CMazePlayer>();

            if (mazePlayer != null && mazePlayer.ReferenceIsValid == true && this.stunned == false && diving == true)
            {
                stunned = true;
                CMazePlayer playerPuzzle = mazePlayer.Ref;

                
                playerPuzzle.getHit((int)damage.Value, 5, new Vector3(this.CurrentDirection.X, this.CurrentDirection.Y, 0));
            }

            #endregion


            #region TopDownChargingMonsterComponent

            ObjectHandle<TopDownChargingMonster> chargerComponent = e.CollidedEntity.GetComponent<TopDownChargingMonster>();

            // Hitting another monster during a dive stuns this one without harming the other.
            if (chargerComponent != null)
            {
                if (chargerComponent.Ref != null && this.stunned == false && diving == true)
                {

                    this.stunned = true;
                }
            }


            #endregion

            #region FlyingMonsterComponent

            ObjectHandle<TopDownFlyingMonster> flyingComponent = e.CollidedEntity.GetComponent<TopDownFlyingMonster>();

            if (flyingComponent != null)
            {
                if (flyingComponent.Ref != null && this.stunned == false && diving == true)
                {

                    this.stunned = true;
                }
            }

            #endregion

            #region RPG monster

            ObjectHandle<TopDownRPGMonster> rpgMonsterComponent = e.CollidedEntity.GetComponent<TopDownRPGMonster>();

            if (rpgMonsterComponent != null)
            {
                if (rpgMonsterComponent.Ref != null && this.stunned == false && diving == true)
                {
                    this.stunned = true;
                }
            }

            #endregion

            #region cTop down monster

            ObjectHandle<CTopDownMonster> cTopDownMonster = e.CollidedEntity.GetComponent<CTopDownMonster>();

            if (cTopDownMonster != null)
            {
                if (cTopDownMonster.Ref != null && this.stunned == false && diving == true)
                {
                    this.stunned = true;
                }
            }

            #endregion

            return;
        }

        /// <summary>
        /// Only sets dying; Update then stops movement, plays the death animation and sound, and
        /// removes the entity once the animation time has passed.
        /// </summary>
        public void startDeathAnimation()
        {
            this.dying = true;
        }

        /// <summary>
        /// Spawns the configured loot prefab at the monster's X and Y with Z 0 and adds it to the
        /// monster's scene; Update calls it only when lootToDrop holds a resolvable prefab.
        /// </summary>
        private void dropLoot()
        {
            if (this.lootToDrop != null)
            {
                ObjectHandle<PrefabWrapper> tempHandleToUse = this.lootToDrop.Value;

                // The asset cache instantiates the prefab, then the wrapped object's own origin
                // system provider supplies a handle for it, which is cast to an entity handle.
                var wrapper = this.systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(tempHandleToUse.Ref);
                ObjectHandle<EntityBase> returnedObject = (ObjectHandle<EntityBase>)wrapper.WrappedObject.BaseRef.OriginSystemProvider.
                    GetSystem<IAssetCacheSystem>()
                    .RequestHandleForAsset(wrapper.WrappedObject.BaseRef);

                // The loot takes the monster's current X and Y, with Z forced to 0.
                returnedObject.Ref.GetComponent<CTransform>().Ref.Position =
                    new Vector3(this.EntityHandle.Ref.Transform.Ref.Position.X, this.EntityHandle.Ref.Transform.Ref.Position.Y, 0);

                this.EntityHandle.Ref.ParentScene.Ref.AddEntity(returnedObject);
            }
        }
    }
}
