/*
 * Drives a flying enemy. Once a player comes within its aggro radius, it pauses to wind up, then
 * dives toward where the player stood when the wind-up began. If the dive hits a tile map it is
 * stunned and knocked back, then it rises briefly before idling again. Tunables and animation and
 * sound handles live in the entity's CPropertyBag; InitializePropertyBag creates them once and
 * caches them in Property fields that Update reads each frame. Update runs the phases through
 * boolean flags and millisecond timestamps taken from a running timePassed total, while the
 * collision handler only sets flags and health that Update acts on later.
 */
using System;
using System.Linq;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using System.Xml.Serialization;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Audio;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CFlyingMonster : CScriptable
    {
        /// <summary>
        /// Set when health drops to zero, a spike is touched or startDeathAnimation is called.
        /// Nothing in this class clears it, and while it is set the movement block in Update does
        /// not run.
        /// </summary>
        public bool dying = false;
        /// <summary>
        /// Guards the removal step, so the loot drop, RemoveEntity and ForceUnload run at most once
        /// even if Update keeps being called after dying finishes.
        /// </summary>
        private bool dead = false;
        /// <summary>
        /// Milliseconds accumulated while dying, compared with the current animation's MaxDuration
        /// times 1000 to decide when to remove the entity.
        /// </summary>
        private double dyingtimepassed;


        public event EventHandler flyingMonsterDeadEvent;


		public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";

        /// <summary>
        /// CurrentDirection is kept in the scriptable's property system rather than a plain field.
        /// This class only ever sets it to (1, 0) or (-1, 0), facing the player, and it picks the
        /// idle animation and the sign of the knockback.
        /// </summary>
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        private Property<Vector2> CurrentDirectionProperty;
        public Vector2 CurrentDirection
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

        public CFlyingMonster(ISystemProvider systemProvider)
            : base(systemProvider)
        {
        }

        /// <summary>
        /// Builds the property bag as soon as the component joins an entity, so the cached Property
        /// fields are normally ready before the first Update; Update retries if the bag is still
        /// missing.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            this.InitializePropertyBag();
        }

        /// <summary>
        /// Becomes true once Update has hooked the collider's EntityCollisionEvent.
        /// InitializeProperties resets it, which makes the next Update look up the collider and
        /// subscribe again.
        /// </summary>
        bool collisionRegistered = false;
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // The default (1, 0) faces right until Update first compares the monster's X with the
            // player's.
            this.CurrentDirectionMetadata = this.CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(1.0f, 0f));
            this.CurrentDirectionProperty = this.GetProperty<Vector2>(this.CurrentDirectionMetadata, false);
            collisionRegistered = false;
        }
        #region properties
        public const string PropertyBagMoveLeftAnimation = "CFlyingMonsterMoveLeftAnimation";
        public const string PropertyBagMoveRightAnimation = "CFlyingMonsterMoveRightAnimation";
        public const string PropertyBagNameTakeDamageAnimation = "CFlyingTakeDamageAnimation";
        public const string PropertyBagNameDeathAnimation = "CFlyingMonsterDeathAnimation";
        public const string PropertyBagNameStunAnimation = "CFlyingMonsterStunAnimation";
        private Property<ObjectHandle<SpriteAnimation>> stunAnimationProperty;

        //diveing anim
        public const string PropertyBagNameDiveLeftAnimation = "CFlyingMonsterMonsterDiveLeftAnimation";
        public const string PropertyBagNameDiveRightAnimation = "CFlyingMonsterMOnsterDiveRightAnimation";

        public const string PropertyBagNameWindUpLeftAnimation = "CFightingMonsterWindUpLeftAnimation";
        public const string PropertyBagNameWindUpRightAnimation = "CFightingMonsterWindUpRightAnimation";
        private Property<ObjectHandle<SpriteAnimation>> windUpLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> windUpRightAnimationProperty;
        public const string PropertyNameWindUpTime = "FightingMonster Wind Up Time";
        /// <summary>
        /// Wind-up length in seconds. Update multiplies it by 1000 to compare with its millisecond
        /// counter.
        /// </summary>
        private Property<float> windUpTime;
        private const string PropertyNameWindUpSound = "CFightingMonsterPropertyNameWindUpSound";
        private Property<ObjectHandle<AudioClip>> windUpSound;
        private const string PropertyNameDiveSound = "CFightingMonsterPropertyNameDiveSound";
        private Property<ObjectHandle<AudioClip>> diveSound;


        public const string PropertyNameMonsterAggroRadius = "CFlyingMonsterMonsterAggroRadius";
        public const string PropertyNameMonsterHealth = "CFlyingMonster Health";
        public const string PropertyNameVelocity = "CFlyingMonster Speed";
        public const string PropertyNameMonsterDamage = "CFlyingMonster Damage";
        public const string propertyNameLootProperty = "CFlyingMonsterLootObject";

        private const string PropertyNameTakeDamageSound = "CFlyingMonsterPropertyNameTakeDamageSound";
        private const string PropertyNameDeathSound = "CFlyingMonsterPropertyNameDeathSound";

        public const string PropertyNameStunDuration = "FlyingMonster Stun Duration";

        private Property<ObjectHandle<AudioClip>> takeDamageSound;
        private Property<ObjectHandle<AudioClip>> deathSound;
        /// <summary>
        /// Player position scaled by 100 on X and Y, matching monsterPosition so that distances and
        /// the aggro radius share units. It keeps its last value on a frame where the player
        /// handle's object is gone.
        /// </summary>
        private Vector2 playerPosition;
        /// <summary>
        /// Unit vector from the monster to the player, fixed when a wind-up starts and reused for
        /// the whole dive and for choosing left or right animations.
        /// </summary>
        private Vector2 diveDirection;

        public const string PropertyNameDiveDuration = "FlyingMonster Dive Duration";

        private TEMP_POCKET_STUFF.MonsterPatrol.MonsterPatrolState monsterPatrol = new TEMP_POCKET_STUFF.MonsterPatrol.MonsterPatrolState();

        CTransform transform;

        /// <summary>
        /// Stun and dive lengths in seconds, turned into milliseconds where Update compares them
        /// against timePassed.
        /// </summary>
        private Property<float> stunDuration;
        private Property<float> diveDuration;
        private ObjectHandle playerReferenceHandle;
        private ComponentBase playerReferenceComponent;
        private CTransform playerReferenceTransform;
        /// <summary>
        /// Counts lookups for a player component. Searching stops after 1000 failed attempts and
        /// restarts from zero if a found player later goes away.
        /// </summary>
        private int playerCheckCount;
        private Vector2 monsterPosition;
        private Property<float> velocity;
        private Property<float> damage;
        /// <summary>
        /// While true, the wind-up, dive, stun and idle animations are not started, so the
        /// take-damage animation is not replaced. Update clears it after that animation's duration.
        /// </summary>
        private bool takeDamage;
        private float takeDamageTime;
        private float startingFlyingHight;
        private Property<float> aggroRadius;
        private Property<ObjectHandle<PrefabWrapper>> lootToDrop;
        private Property<ObjectHandle<SpriteAnimation>> moveLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> TakeDamageAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> diveLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> diveRightAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveRightAnimationProperty;

        #endregion
        private bool propertyBagInitialized = false;
        ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// Creates every tunable in the entity's CPropertyBag with its default, editor friendly
        /// name and tooltip, then caches each Property object so Update reads values without
        /// lookups. propertyBagInitialized limits creation to one run per instance, but the
        /// transform lookup at the end runs on every call. The entity's CPropertyBag and CTransform
        /// handles are dereferenced directly.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                this.propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Defaults are speed 2, health 1 and damage 1. Animation, sound and loot slots
                // start as null and are null-checked where they are used.
                this.propBag.Ref.CreateProperty<float>(CFlyingMonster.PropertyNameVelocity, string.Empty, string.Empty, true, false, false, 2f);
                this.propBag.Ref.CreateProperty<int>(CFlyingMonster.PropertyNameMonsterHealth, string.Empty, string.Empty, true, false, false, 1);
                this.propBag.Ref.CreateProperty<float>(CFlyingMonster.PropertyNameMonsterDamage, string.Empty, string.Empty, true, false, false, 1f);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagMoveRightAnimation, string.Empty, string.Empty, true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagMoveLeftAnimation, string.Empty, string.Empty, true, false, false, null);

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameDiveRightAnimation, string.Empty, string.Empty, true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameDiveLeftAnimation, string.Empty, string.Empty, true, false, false, null);

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameTakeDamageAnimation, string.Empty, string.Empty, true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameDeathAnimation, string.Empty, string.Empty, true, false, false, null);

                // The aggro radius defaults to 5 and is multiplied by 100 before comparison, like
                // the positions. Stun and dive durations default to 1 second.
                this.propBag.Ref.CreateProperty<float>(CFlyingMonster.PropertyNameMonsterAggroRadius, string.Empty, string.Empty, true, false, false, 5f);
                this.propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(CFlyingMonster.propertyNameLootProperty, string.Empty, string.Empty, true, false, false, null);
                this.propBag.Ref.CreateProperty<float>(CFlyingMonster.PropertyNameStunDuration, string.Empty, string.Empty, true, false, false, 1f);
                this.propBag.Ref.CreateProperty<float>(CFlyingMonster.PropertyNameDiveDuration, string.Empty, string.Empty, true, false, false, 1f);


                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameStunAnimation, string.Empty, string.Empty, true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyBagNameStunAnimation] = "Stun ";
                this.stunAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameStunAnimation);

                this.propBag.Ref.CreateProperty<float>(CFlyingMonster.PropertyNameWindUpTime, string.Empty, string.Empty, true, false, false, 1.0f);


                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyNameWindUpTime] = "Wind Up Time      ";
                this.propBag.Ref.ToolTipMapping[CFlyingMonster.PropertyNameWindUpTime] = "How long the monster winds up before diving.";
                this.windUpTime = this.propBag.Ref.GetProperty<float>(CFlyingMonster.PropertyNameWindUpTime);

                this.propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameWindUpSound, string.Empty, string.Empty, true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyNameWindUpSound] = "Wind Up   ";
                this.windUpSound = this.propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameWindUpSound);

                this.propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameDiveSound, string.Empty, string.Empty, true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyNameDiveSound] = "Dive    ";
                this.diveSound = this.propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameDiveSound);


                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameWindUpRightAnimation, string.Empty, string.Empty, true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameWindUpLeftAnimation, string.Empty, string.Empty, true, false, false, null);

                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameWindUpLeftAnimation] = "Winding Up Left  ";
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameWindUpRightAnimation] = "Winding Up Right  ";
                this.windUpLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameWindUpLeftAnimation);
                this.windUpRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameWindUpRightAnimation);


                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyBagNameTakeDamageAnimation] = "Take Damage     ";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyBagMoveLeftAnimation] = "Idle Left    ";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyBagMoveRightAnimation] = "Idle Right    ";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyBagNameDiveLeftAnimation] = "Dive Left      ";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyBagNameDiveRightAnimation] = "Dive Right     ";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyNameMonsterAggroRadius] = "Aggro Distance";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyNameVelocity] = "Diving Speed      ";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyNameMonsterHealth] = "Health         "; ;
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyNameMonsterDamage] = "Damage       ";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyBagNameDeathAnimation] = "Die         ";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.propertyNameLootProperty] = "Loot to Drop";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyNameStunDuration] = "Stun Duration      ";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyNameDiveDuration] = "Dive Duration      ";
				
                this.propBag.Ref.ToolTipMapping[CFlyingMonster.PropertyNameMonsterAggroRadius] = "This is how many blocks away from the player the monster will be before it starts to get angry and dive at the player.";
                this.propBag.Ref.ToolTipMapping[CFlyingMonster.PropertyNameVelocity] = "This is how fast the monster will fly around.";
                this.propBag.Ref.ToolTipMapping[CFlyingMonster.PropertyNameMonsterHealth] = "This is how many hit points the monster has.";
                this.propBag.Ref.ToolTipMapping[CFlyingMonster.PropertyNameMonsterDamage] = "This is how much damage the monster will be ";
                this.propBag.Ref.ToolTipMapping[CFlyingMonster.propertyNameLootProperty] = "When the monster dies they will drop whatever you put here.";
                this.propBag.Ref.ToolTipMapping[CFlyingMonster.PropertyNameStunDuration] = "The amount of time monster is stunned after colliding with a block.";
                this.propBag.Ref.ToolTipMapping[CFlyingMonster.PropertyNameDiveDuration] = "The amount of time it will dive.";

                // These cached Property objects read and write live bag values, so writing
                // velocity.Value in the dying branch changes the stored speed property.
                this.velocity = this.propBag.Ref.GetProperty<float>(CFlyingMonster.PropertyNameVelocity);
                this.health = this.propBag.Ref.GetProperty<int>(CFlyingMonster.PropertyNameMonsterHealth);
                this.damage = this.propBag.Ref.GetProperty<float>(CFlyingMonster.PropertyNameMonsterDamage);

                this.moveLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagMoveLeftAnimation);
                this.diveLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameDiveLeftAnimation);
                this.moveRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagMoveRightAnimation);
                this.diveRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameDiveRightAnimation);
                this.TakeDamageAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameTakeDamageAnimation);
                this.deathAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingMonster.PropertyBagNameDeathAnimation);
                this.aggroRadius = this.propBag.Ref.GetProperty<float>(CFlyingMonster.PropertyNameMonsterAggroRadius);
                this.lootToDrop = this.propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(CFlyingMonster.propertyNameLootProperty);
                this.stunDuration = this.propBag.Ref.GetProperty<float>(CFlyingMonster.PropertyNameStunDuration);
                this.diveDuration = this.propBag.Ref.GetProperty<float>(CFlyingMonster.PropertyNameDiveDuration);


                this.propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(CFlyingMonster.PropertyNameTakeDamageSound, string.Empty, string.Empty, true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(CFlyingMonster.PropertyNameDeathSound, string.Empty, string.Empty, true, false, false, null);

                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyNameTakeDamageSound] = "Take Damage      ";
                this.propBag.Ref.FriendlyNameMapping[CFlyingMonster.PropertyNameDeathSound] = "Death         ";

                this.takeDamageSound = this.propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(CFlyingMonster.PropertyNameTakeDamageSound);
                this.deathSound = this.propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(CFlyingMonster.PropertyNameDeathSound);
            }

            // Runs outside the guard, so every call refreshes the cached transform that Update
            // uses for the monster's position.
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            startingFlyingHight = transform.Position.Y;

            this.propertyBagInitialized = true;
        }

        /// <summary>
        /// Applies one point of damage. It plays the take-damage sound if one is assigned, flags
        /// takeDamage so Update shows the hurt animation, and returns health after the decrement.
        /// With health 1 it returns 0, and the next Update sees health &lt;= 0 and starts dying.
        /// Before the health property is fetched it changes nothing and returns 1.
        /// </summary>
        public int getHit()
        {
            if (health != null)
            {

                if (takeDamageSound != null && takeDamageSound.Value != null && takeDamageSound.Value.ReferenceIsValid)
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(takeDamageSound.Value.Ref);
                takeDamage = true;
				// The assignment expression yields the new value, so callers can compare the
				// result with zero.
				return health.Value = health.Value - 1;
			}
			return 1;
        }

        /// <summary>
        /// Reports contact damage from the property bag, or 0 before the bag has been initialized.
        /// </summary>
        public float getDamage()
        {
            if (damage != null)
            {
                return damage.Value;
            }
            return 0;
        }

        /// <summary>
        /// Fetched on the first Update that reaches the rigid body step and kept afterwards.
        /// </summary>
        ObjectHandle<CRigidBody> rigidBody;
        bool deathSoundStarted = false;
        /// <summary>
        /// Set when a stun knocks the monster back and cleared only when a dive runs its full
        /// length. As a result, the collision handler does not stun the monster during the dive
        /// that follows a stun.
        /// </summary>
        bool hasJustBeenStunnedFromWall = false;
        /// <summary>
        /// diving marks an active dive; diveReady marks a finished wind-up. Both must be true, with
        /// no cooldown, for dive velocity to be applied.
        /// </summary>
        bool diving = false;
        bool diveReady = false;
        bool hasDivingDirection = false;
        bool diveHasFinished = false;
        Vector2 divePosition;
        bool isAggrod = false;
        bool collectedDiveStartTimestamp = false;
        /// <summary>
        /// Set at the end of a dive or stun to block a new wind-up. Update lifts it once horizontal
        /// velocity reads zero or justCollided is set.
        /// </summary>
        bool diveIsOnCoolDown = false;
        /// <summary>
        /// diveStartTimeStamp, stunStartTimeStamp and riseUpPassedTime all hold readings of
        /// timePassed taken when a phase starts. Each phase ends once timePassed passes that
        /// reading plus the phase length in milliseconds.
        /// </summary>
        float diveStartTimeStamp = 0;
        /// <summary>
        /// Running total of game time in milliseconds. Every phase timer except the wind-up,
        /// take-damage and dying counters is measured against it.
        /// </summary>
        float timePassed = 0;
        bool stunned = false;
        float windUpPassedTime = 0;
        float stunStartTimeStamp = 0;
        /// <summary>
        /// Set when a stun ends, so the next frame turns to face the player and lifts the cooldown
        /// even if the body is still moving sideways.
        /// </summary>
        bool justCollided;
        bool hasKnockedBack = false;
        float diveStoppedTime = 0.0f;
        bool collectedStunStartTimestamp = false;
        /// <summary>
        /// startWindUpTimer lets windUpPassedTime accumulate; isWindingUp is the phase flag that
        /// blocks starting another wind-up.
        /// </summary>
        bool startWindUpTimer;
        bool isWindingUp = false;
        /// <summary>
        /// Set when a stun ends. For 700 ms the body gets an upward velocity of 1, and the idle
        /// branch does not zero it.
        /// </summary>
        bool risingUpState;
        bool collectedRisingUpTimer;
        float riseUpPassedTime = 0.0f;

        /// <summary>
        /// Hit points from the property bag. It is null until InitializePropertyBag has run, which
        /// getHit checks for.
        /// </summary>
        public Property<int> health { get; private set; }

        /// <summary>
        /// Advances the monster one frame. The order is setup (collision hook, bag, rigid body,
        /// player lookup), the aggro test, then wind-up, dive and idle movement while not dying,
        /// then stun, rise, death and take-damage handling. Later steps can overwrite velocity set
        /// earlier in the same frame; for example, on the first stunned frame the stun step
        /// replaces the dive velocity.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            // Accumulated first, so timestamps taken later in this frame include this frame's
            // time.
            timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
            // Looked up every frame and dereferenced without a check, so the entity must carry a
            // CSpriteAnimator.
            CSpriteAnimator spriteAnimator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            // Subscribes to the collider returned by the base-type lookup. If none is found, the
            // lookup repeats each frame until one appears.
            if (!collisionRegistered)
            {
                ObjectHandle comp1 = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (comp1 != null && comp1.ReferenceIsValid)
                {
                    IComponentCollider col = comp1.BaseRef as IComponentCollider;
                    col.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
            }
            // Recovers if OnAdded could not build the bag; the rest of the frame is skipped while
            // the bag is still unavailable.
            if (this.propBag == null)
            {
                this.InitializePropertyBag();
                if (this.propBag == null)
                {
                    return;
                }
            }

            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
                // Clears the ForceCategory1 bit in the body's flag mask, so that force category no
                // longer acts on it while the other categories stay as they were.
                rigidBody.Ref.ForcesThatAffectThis &= ~ForceCategories.ForceCategory1;
            }

            //GET PLAYER POSITION
            if (playerCheckCount < 1000 && playerReferenceHandle == null)
            {
                // Searches the engine only while no handle is held and fewer than 1000 attempts
                // have been made, so an absent player does not cost a search on every frame.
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
                if (playerReferenceHandle.BaseRef != null)
                {
                    // Positions are scaled by 100 on both axes, as the monster's is below, which
                    // is why the aggro radius is multiplied by 100 too.
                    playerPosition = new Vector2(playerReferenceTransform.Position.X * 100, playerReferenceTransform.Position.Y * 100);
                }
                else
                {
                    // A handle whose object is gone is dropped and the counter reset, so the
                    // search restarts next frame. This frame still measures against the last known
                    // player position.
                    playerReferenceHandle = null;
                    playerCheckCount = 0;
                }
                monsterPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);
                Vector2 distance = new Vector2(monsterPosition.X - playerPosition.X, monsterPosition.Y - playerPosition.Y);

                float distanceBetweenPlayerAndMonster = (float)Math.Sqrt((distance.X * distance.X + distance.Y * distance.Y));
                // Example: radius 5 becomes 500. A monster at (3, 0) and a player at (0, 4) scale
                // to (300, 0) and (0, 400), which are 500 apart. That is not below 500, so the
                // monster is not aggroed.
                if (distanceBetweenPlayerAndMonster < aggroRadius.Value * 100)
                {
                    isAggrod = true;
                    // A new wind-up starts only from rest: not winding up, holding a ready dive,
                    // diving, cooling down, stunned or rising. Leaving the radius later does not
                    // cancel a wind-up already begun.
                    if (!isWindingUp && !diveReady && !diving && !diveIsOnCoolDown && !stunned && !risingUpState)
                    {
                        isWindingUp = true;
                        if (windUpSound != null && windUpSound.Value != null && windUpSound.Value.ReferenceIsValid)
                            systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(windUpSound.Value.Ref);
                    }
                }
                else
                {
                    isAggrod = false;
                }
            }

            // Movement and phase changes need a live rigid body and stop once dying begins. The
            // stun, rise, death and take-damage steps below are outside this check.
            if (rigidBody != null && rigidBody.ReferenceIsValid && !dying)
            {
                // During the wind-up the monster hovers: X and Y velocity are zeroed while Z is
                // kept.
                if (isWindingUp && !diveReady && !diving)
                {
                    startWindUpTimer = true;
                    rigidBody.Ref.Velocity = new Vector3(0, 0, rigidBody.Ref.Velocity.Z);
                    // The target is captured only on the first wind-up frame, so the dive heads to
                    // where the player was then, not to where the player is when the dive begins.
                    if (!hasDivingDirection)
                    {
                        divePosition = playerPosition;                        
                        hasDivingDirection = true;
                        diveDirection = this.divePosition - this.monsterPosition;
                        diveDirection.Normalize();
                    }
                    if (!takeDamage)
                    {
                        // When the direction's X is exactly 0, neither wind-up animation is
                        // started.
                        if (diveDirection.X < 0)
                        {
                            if (windUpLeftAnimationProperty != null && windUpLeftAnimationProperty.Value != null && windUpLeftAnimationProperty.Value.Ref != null)
                            {
                                spriteAnimator.StartAnimation(windUpLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                            }
                        }
                        else if (diveDirection.X > 0)
                        {
                            if (windUpRightAnimationProperty != null && windUpRightAnimationProperty.Value != null && windUpRightAnimationProperty.Value.Ref != null)
                            {
                                spriteAnimator.StartAnimation(windUpRightAnimationProperty.Value.Ref, false, true, false, false, false);
                            }
                        }

                    }
                }
                if (startWindUpTimer)
                {
                    windUpPassedTime += (float)time.ElapsedGameTime.TotalMilliseconds;
                }
                // Example: with windUpTime 1.0 and 16 ms frames, 63 frames give 1008 ms, which
                // exceeds 1000 and readies the dive. The counter then resets for the next wind-up.
                if (windUpPassedTime > windUpTime.Value * 1000.0f)
                {
                    diveReady = true;
                    isWindingUp = false;
                    windUpPassedTime = 0;
                    startWindUpTimer = false;
                }
                // The dive sound plays once per dive, because diving stays true until the dive
                // ends or a stun clears it.
                if (diveReady && !diving)
                {
                    diving = true;
                    if (diveSound != null && diveSound.Value != null && diveSound.Value.ReferenceIsValid)
                        systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(diveSound.Value.Ref);
                }
                // Whenever the body is not moving sideways, or just after a stun, the cooldown is
                // lifted and the monster turns toward the player. The wind-up and idle branches
                // zero X velocity, so this also runs during those phases.
                if (rigidBody.Ref.Velocity.X == 0 || justCollided)
                {
                    justCollided = false;
                    diveIsOnCoolDown = false;
                    if (monsterPosition.X < playerPosition.X)
                    {
                        CurrentDirection = new Vector2(1.0f, 0f);
                    }
                    else
                    {
                        CurrentDirection = new Vector2(-1.0f, 0f);
                    }
                }
                if (diving && diveReady && !diveIsOnCoolDown)
                {
                    // The start time is taken from timePassed on the dive's first active frame and
                    // kept until the dive ends or a stun finishes.
                    if (!collectedDiveStartTimestamp)
                    {
                        diveStartTimeStamp = timePassed;
                        collectedDiveStartTimestamp = true;
                    }
                    // Example: a start of 5000 ms with dive duration 1 keeps dive velocity applied
                    // until timePassed reaches 6000.
                    if (timePassed < diveStartTimeStamp + (diveDuration.Value * 1000))
                    {    
                        // Speed is applied once per component, so the magnitude is speed. For
                        // example, speed 2 with direction (0.6, -0.8) gives (1.2, -1.6), a
                        // length of 2.
                        rigidBody.Ref.Velocity = new Vector3(velocity.Value * diveDirection.X, (velocity.Value * diveDirection.Y), rigidBody.Ref.Velocity.Z);
                        // As with the wind-up, a direction with X exactly 0 starts no dive
                        // animation.
                        if (diveDirection.X < 0)
                        {
                            if (!takeDamage)
                            {
                                if (diveLeftAnimationProperty != null && diveLeftAnimationProperty.Value != null && diveLeftAnimationProperty.Value.Ref != null)
                                {
                                    spriteAnimator.StartAnimation(diveLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                                }
                            }

                        }
                        else if (diveDirection.X > 0)
                        {
                            if (!takeDamage)
                            {
                                if (diveRightAnimationProperty != null && diveRightAnimationProperty.Value != null && diveRightAnimationProperty.Value.Ref != null)
                                {
                                    spriteAnimator.StartAnimation(diveRightAnimationProperty.Value.Ref, false, true, false, false, false);
                                }
                            }

                        }

                    }
                    else
                    {
                        // A dive that runs its full length resets the dive flags, enters cooldown
                        // and clears the post-stun guard, so a tile can stun the next dive again.
                        diveReady = false;
                        diving = false;
                        hasDivingDirection = false;
                        collectedDiveStartTimestamp = false;
                        diveIsOnCoolDown = true;
                        diveStartTimeStamp = 0;
                        hasJustBeenStunnedFromWall = false;
                    }
                }
                // This parses as (!isWindingUp && !diving) || risingUpState. The branch runs at
                // rest and while rising, but it zeroes velocity only at rest.
                if (!isWindingUp && !diving || risingUpState)
                {
                    if (!risingUpState)
                    {
                        rigidBody.Ref.Velocity = new Vector3(0, 0, rigidBody.Ref.Velocity.Z);
                    }
                    // The exact comparisons with -1 and 1 rely on CurrentDirection only ever being
                    // assigned unit X values in this class. Like the other animation calls,
                    // these two null-check the idle animation handles.
                    if (CurrentDirection.X == -1 && !stunned && !takeDamage && !dying)
                    {
                        if (moveLeftAnimationProperty != null && moveLeftAnimationProperty.Value != null && moveLeftAnimationProperty.Value.Ref != null)
                            spriteAnimator.StartAnimation(moveLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                    }
                    else if (CurrentDirection.X == 1 && !stunned && !takeDamage && !dying && moveRightAnimationProperty != null && moveRightAnimationProperty.Value != null && moveRightAnimationProperty.Value.Ref != null)
                    {
                        spriteAnimator.StartAnimation(moveRightAnimationProperty.Value.Ref, false, true, false, false, false);
                    }
                }
            }
            // Runs whenever the collision handler has set stunned, regardless of the rigid body
            // check or of dying.
            if (stunned)
            {
                // The stun start anchors both the 250 ms knockback window and the full stun
                // duration.
                if (!collectedStunStartTimestamp)
                {
                    stunStartTimeStamp = timePassed;
                    collectedStunStartTimestamp = true;
                }
                // Until the knockback window passes, each frame cancels the dive and applies any
                // pending tile-contact flag. Each flag is cleared once it is used, so each push
                // happens once. The handler sets these flags on any tile contact, so a flag left
                // over from before the stun also counts.
                if (!hasKnockedBack)
                {
                    hasJustBeenStunnedFromWall = true;
                    diving = false;
                    diveReady = false;
                    if (collidedWithTopOfBlock)
                    {
                        float force = 2f;
                        // A top contact pushes opposite the facing direction and upward: facing
                        // right gives (-1, 2, 0). Z is set to 0 here, unlike the velocity writes
                        // outside the stun step, which keep Z.
                        Vector3 velocity = new Vector3(CurrentDirection.X * -1, force, 0);
                        rigidBody.Ref.Velocity = velocity;
                        collidedWithTopOfBlock = false;
                    }
                    if (collidedWithSideOfBlock)
                    {
                        // A side contact pushes horizontally only. If both flags are set, this
                        // push runs second and replaces the top push.
                        Vector3 velocity = new Vector3(1 * (CurrentDirection.X * -1), 0, 0);
                        rigidBody.Ref.Velocity = velocity;
                        collidedWithSideOfBlock = false;
                    }
                }
                // After 250 ms the body is stopped on every remaining stun frame, and
                // hasKnockedBack blocks further pushes for the rest of this stun.
                if (timePassed > stunStartTimeStamp + 250)
                {
                    rigidBody.Ref.Velocity = new Vector3(0, 0, rigidBody.Ref.Velocity.Z);
                    hasKnockedBack = true;
                }

                if (!takeDamage)
                {
                    if (stunAnimationProperty != null && stunAnimationProperty.Value != null && stunAnimationProperty.Value.Ref != null)
                    {
                        spriteAnimator.StartAnimation(stunAnimationProperty.Value.Ref, false, true, false, false, false);
                    }

                }
                // Forced off on every stunned frame, so the dive step cannot resume while stunned.
                diving = false;
                // Example: a stun starting at 5000 ms with duration 1 ends once timePassed exceeds
                // 6000. Ending it turns on the cooldown, sets justCollided so the next frame turns
                // toward the player and lifts the cooldown, clears the dive target, and starts the
                // rise.
                if (timePassed > stunStartTimeStamp + (stunDuration.Value * 1000))
                {
                    stunned = false;
                    collectedStunStartTimestamp = false;
                    collectedDiveStartTimestamp = false;
                    diveIsOnCoolDown = true;
                    windUpPassedTime = 0;
                    diveStoppedTime = timePassed;
                    justCollided = true;
                    hasKnockedBack = false;
                    hasDivingDirection = false;
                    risingUpState = true;
                }
            }
            // riseUpPassedTime holds the rise's start timestamp, not an elapsed time. The rise
            // lasts 700 ms of timePassed, then the rise flags are cleared.
            if (risingUpState)
            {
                if (!collectedRisingUpTimer)
                {
                    riseUpPassedTime = timePassed;
                    collectedRisingUpTimer = true;
                }
                if (timePassed < riseUpPassedTime + (700))
                {
                    rigidBody.Ref.Velocity = new Vector3(0, 1, rigidBody.Ref.Velocity.Z);
                }
                else
                {
                    risingUpState = false;
                    collectedRisingUpTimer = false;
                    riseUpPassedTime = 0;
                }
            }

            // Checked every frame, so damage from getHit leads to dying on the next Update.
            if (health.Value <= 0)
            {
                dying = true;
            }
            if (dying)
            {
                // Zeroes the speed property; the dive step, the only reader of this value here, no
                // longer runs once dying.
                velocity.Value = 0;
                if (deathAnimationProperty != null && deathAnimationProperty.Value != null && deathAnimationProperty.Value.Ref != null)
                {
                    spriteAnimator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true, false, false);
                }
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                if (deathSound != null && deathSound.Value != null)
                {
                    if (deathSound.Value.ReferenceIsValid)
                    {
                        // deathSoundStarted keeps the clip from replaying on each dying frame.
                        if (!deathSoundStarted)
                        {
                            deathSoundStarted = true;
                            systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(deathSound.Value.Ref);
                        }
                    }
                }


                // The wait is the current animation's MaxDuration times 1000. With MaxDuration
                // 0.8, the entity is removed once more than 800 ms of dying have passed. If no
                // death animation is assigned, whatever animation is current sets the wait.
                if (dyingtimepassed > spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000 && !dead)
                {
                    // Loot is spawned before removal, while the entity still has a parent scene to
                    // add it to.
                    if (lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
                    {
                        dropLoot();
                    }
                    dead = true;
                    this.EntityHandle.Ref.ParentScene.Ref.RemoveEntity(this.EntityHandle);
                    // After removal the component asks the asset cache to unload it; dead stays
                    // set, so this branch does not repeat.
                    systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                }
            }



            // Hurt handling runs only while alive. getHit on a dying monster sets takeDamage, but
            // the death animation is left in place.
            if (takeDamage && !dying)
            {
                takeDamageTime += (float)time.ElapsedGameTime.TotalMilliseconds;
                if (TakeDamageAnimationProperty != null &&  TakeDamageAnimationProperty.Value != null && TakeDamageAnimationProperty.Value.Ref != null)
                {
                    spriteAnimator.StartAnimation(TakeDamageAnimationProperty.Value.Ref, false, false, true, false, false);
                }
                // Ends when the accumulated time passes the current animation's MaxDuration times
                // 1000. With no take-damage animation assigned, the duration of whatever is
                // playing is used.
                if (takeDamageTime > spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000)
                {
                    takeDamage = false;
                    takeDamageTime = 0;
                }
            }
        }
        bool collidedWithSideOfBlock = false;
        bool collidedWithTopOfBlock = false;
        /// <summary>
        /// Only records what was hit, and Update acts on the flags on later frames. Tile map
        /// contacts note the contact side and may start a stun; spike contacts kill the monster
        /// outright.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            ObjectHandle<CTileMapCompositeCollider> comp1 = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
            if (comp1 != null && comp1.ReferenceIsValid)
            {
                // Normals are compared exactly, so a normal such as (0.7, 0.7) sets neither side
                // nor top, and only a Y of exactly 1 counts as a top contact.
                if (e.ContactInformation.ContactNormal.X == 1 || e.ContactInformation.ContactNormal.X == -1)
                {
                    collidedWithSideOfBlock = true;
                }
                if (e.ContactInformation.ContactNormal.Y == 1)
                {
                    collidedWithTopOfBlock = true;
                }
                // A tile stuns only a dive in progress, and not the dive that follows a previous
                // stun.
                if (!stunned && diving && !hasJustBeenStunnedFromWall)
                {
                    stunned = true;
                }
            }

            ObjectHandle<CSpike> comp2 = e.CollidedEntity.GetComponent<CSpike>();
            if (comp2 != null && comp2.ReferenceIsValid)
            {
                // Setting both health and dying makes the death branch run on the next Update.
                this.health.Value = 0;
                this.dying = true;
            }
        }

        /// <summary>
        /// Starts the death sequence without touching health.
        /// </summary>
        public void startDeathAnimation()
        {
            dying = true;
        }

        /// <summary>
        /// Spawns the configured loot prefab at the monster's X and Y with Z set to 0 and adds it
        /// to the monster's scene.
        /// </summary>
        private void dropLoot()
        {
            if (lootToDrop != null)
            {
                ObjectHandle<PrefabWrapper> prefab = lootToDrop.Value;
                // The prefab is instantiated through this component's asset cache. A handle for
                // the new entity is then requested from the asset cache of the system provider
                // that created the wrapped object.
                PrefabWrapper loot = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(prefab.Ref);
                ObjectHandle<EntityBase> lootToDropEntity = loot.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(loot.WrappedObject.BaseRef) as ObjectHandle<EntityBase>;
                lootToDropEntity.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(this.EntityHandle.Ref.Transform.Ref.Position.X, this.EntityHandle.Ref.Transform.Ref.Position.Y, 0f);
                this.EntityHandle.Ref.ParentScene.Ref.AddEntity(lootToDropEntity);
            }
        }


    }
}
