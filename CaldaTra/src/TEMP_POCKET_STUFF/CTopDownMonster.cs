/*
 * Drives one enemy entity each frame. It reads designer values from the entity's property bag and
 * steers a rigid body either toward the player or toward random wander points. It picks a
 * directional animation from the snapped steering direction and runs timed attack, hurt and death
 * phases. InitializePropertyBag must run before Update can act: OnAdded calls it, and Update calls
 * it again while the bag handle is still null. The public members let other code start an attack
 * through attacking, lower health through the getHit overloads, and read attackDamageFrame,
 * getDamage and getKnockback. Death drops the loot, removes the entity from its scene and unloads
 * the component from the asset cache.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using System.Linq;
using CaldaTra.Engine.Physics;
using System;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Systems;
using CaldaTra.ExtensionMethods;

namespace CaldaTra.TEMP_POCKET_STUFF {
    /// <summary>
    /// Scripted enemy that wanders at random, chases the player when near or after being hit,
    /// attacks, takes damage and drops loot on death. Designer values live in the entity's property
    /// bag.
    /// </summary>
    public class CTopDownMonster : CScriptable
    {
        /// <summary>
        /// Property key for the facing vector; InitializeProperties creates it with a default of
        /// (-1, 0), so a fresh monster starts facing left.
        /// </summary>
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";

        /// <summary>
        /// Metadata returned by CreateProperty in InitializeProperties; it is used only to fetch
        /// CurrentDirectionProperty right after.
        /// </summary>
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        /// <summary>
        /// Backing store for CurrentDirection. Update steers and picks animations from the
        /// direction and facingDirection fields and never reads this property.
        /// </summary>
        private Property<Vector2> CurrentDirectionProperty;

        /// <summary>
        /// Handle to the entity's CPropertyBag. It stays null until InitializePropertyBag runs, and
        /// Update treats null as not set up yet.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// Set while chasing with a valid rigid body and cleared while wandering; it chooses
        /// between the chase and walk animation sets.
        /// </summary>
        private bool aggro;
        /// <summary>
        /// Current wander target in scaled units (world position times 100), the same space as
        /// monsterPosition.
        /// </summary>
        private Vector2 nextPosition;
        /// <summary>
        /// Set when contact damage takes health to zero or below, or by startDeathAnimation. Once
        /// set, Update runs only the death phase and skips hurt, attack damage and movement
        /// animations.
        /// </summary>
        public bool dying;
        /// <summary>
        /// Set right before the entity is removed, so loot and removal happen only once.
        /// </summary>
        private bool dead;
        /// <summary>
        /// Milliseconds spent in the death phase, compared against the current animation's length.
        /// </summary>
        private double dyingtimepassed;
        /// <summary>
        /// These strings are the keys InitializePropertyBag creates and looks up. The text shown
        /// for each key comes from FriendlyNameMapping, not from these values.
        /// </summary>
        public const string PropertyBagNameTakeDamageAnimation = "CTopDownMonsterTakeDamageAnimation";
        public const string PropertyBagNameAttackLeftAnimation = "CTopDownMOnsterAttackAnimation";
        public const string PropertyBagNameDeathAnimation = "CTopDownMOnsterDeathAnimation";
        public const string PropertyNameMonsterAggroRadius = "CTopDownMonsterAggroRadius";
        public const string PropertyNameMonsterHealth = "Monster Health";
        public const string PropertyNameVelocity = "Monster Speed";
        public const string PropertyNameMonsterDamage = "Monster Damage";
        public const string PropertyNameMonsterKnockback = "Monster Knockback";
        public const string PropertyNameMonsterLoot = "CTopDownMonsterLoot";
        /// <summary>
        /// Speed actually applied to the rigid body. It is copied from velocity on set-up and after
        /// each attack, and held at 0 while an attack plays.
        /// </summary>
        private float currentVelocity;
        /// <summary>
        /// The Idle keys hold the walking animations used while wandering. InitializePropertyBag
        /// reads them into the move* fields and labels them Walk.
        /// </summary>
        public const string PropertyBagNameIdleAnimation = "CTopDownMonster Idle Animation";
        public const string PropertyBagNameIdleUpAnimation = "CTopDownMonster IdleLeft Animation";
        public const string PropertyBagNameIdleLeftAnimation = "CTopDownMonster IdleRight Animation";
        public const string PropertyBagNameIdleRightAnimation = "CTopDownMonster IdleUp Animation";
        public const string PropertyBagNameAttackRightAnimation = "CTopDownMonsterAttackAnimation";
        public const string PropertyBagNamePlayerMeleeAttackLeftAnimation = "CTopDownMonsterAttackLeftAnimation";
        public const string PropertyBagNameAttackTopAnimation = "CTopDownMonsterAttackTopAnimation";
        public const string PropertyBagNameAttackDownAnimation = "CTopDownMonsterAttackDownAnimation";
        /// <summary>
        /// Despite its name, this key holds the left chase animation and is labelled Chase Left.
        /// </summary>
        public const string PropertyBagMoveAnimation = "CTopDownMonsterMoveAnimation";
        public const string PropertyBagNameMoveUpAnimation = "CTopDownMonster Move Up Animation";
        public const string PropertyBagNameMoveDownAnimation = "CTopDownMonster Move Down Animation";
        public const string PropertyBagNameMoveRightAnimation = "CTopDownMonster Move Right Animation";
        /// <summary>
        /// Walking animations for the four directions, used when not aggro. They are read from the
        /// Idle keys.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> moveDownAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveRightAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveUpAnimationProperty;

        /// <summary>
        /// Chase animations for the four directions, used while aggro. They are read from the Move
        /// keys.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> chaseUpAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> chaseDownAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> chaseLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> chaseRightAnimationProperty;

        /// <summary>
        /// True for about 200 ms after an attack animation finishes. Only Update opens and closes
        /// this window.
        /// </summary>
        public bool attackDamageFrame { get; private set; }
        /// <summary>
        /// Setting this to true makes Update hold the monster still and play the attack for its
        /// facing. When the animation's length has passed, Update clears it.
        /// </summary>
        public bool attacking { get; set; }
        /// <summary>
        /// Right-facing attack, read from PropertyBagNameAttackRightAnimation.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> meleeAttackAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> meleeAttackLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> meleeAttackTopAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> meleeAttackDownAnimationProperty;
        /// <summary>
        /// Sound keys are private, unlike the other keys, so only this class refers to them.
        /// </summary>
        private const string PropertyNameTakeDamageSound = "CTopDownMonsterPropertyNameTakeDamageSound";
        private const string PropertyNameDeathSound = "CTopDownMonsterPropertyNameDeathSound";
        /// <summary>
        /// Each play first checks that the clip handle is set and valid, so an unassigned sound is
        /// skipped silently.
        /// </summary>
        private Property<ObjectHandle<AudioClip>> takeDamageSound;
        private Property<ObjectHandle<AudioClip>> deathSound;
        /// <summary>
        /// Designer move speed, default 1. It reaches the rigid body only through currentVelocity.
        /// </summary>
        private Property<float> velocity;
        /// <summary>
        /// Lowered by both getHit overloads. It stays null until InitializePropertyBag runs, which
        /// is why getHit and getDamage guard against null.
        /// </summary>
        public Property<int> health;
        private Property<float> damage;
        private Property<float> knockback;
        /// <summary>
        /// Chase radius in world units, default 5. Update multiplies it by 100 before comparing it
        /// to scaled distances.
        /// </summary>
        private Property<float> aggroRadius;

        private Property<ObjectHandle<SpriteAnimation>> TakeDamageAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;

        /// <summary>
        /// Fetched lazily by Update on its first pass with a bag and then kept.
        /// </summary>
        private ObjectHandle<CRigidBody> rigidBody;
        /// <summary>
        /// Player handle. It is null while no player has been found, or after the player's object
        /// reference has gone null.
        /// </summary>
        private ObjectHandle playerReferenceHandle;
        private ComponentBase playerReferenceComponent;
        /// <summary>
        /// Player transform cached when the player is found. Update reads its position every frame
        /// while the handle stays live.
        /// </summary>
        private CTransform playerReferenceTransform;
        /// <summary>
        /// Number of player search attempts since the last reset; searching stops at 1000.
        /// </summary>
        private int playerCheckCount;
        /// <summary>
        /// Set by the contact getHit and cleared when the hurt animation has run its length. While
        /// it is set, further contact hits are ignored.
        /// </summary>
        private bool takeDamage;
        private double takeDamageTime;
        /// <summary>
        /// Last contact normal, kept only to build the knockback velocity.
        /// </summary>
        private Vector3 collisionDirectionForKnockback;
        /// <summary>
        /// Last steering vector, normalized. It persists across frames, so on a frame that only
        /// picks a new wander target, facing still follows the previous steer.
        /// </summary>
        private Vector2 direction;
        /// <summary>
        /// Scaled positions (world times 100). playerPosition keeps its last value if the player
        /// reference is lost.
        /// </summary>
        private Vector2 monsterPosition;
        private Vector2 playerPosition;
        public const string PropertyBagNameScaleProperty = "CTopDownMonsterScaleProperty";
        /// <summary>
        /// Uniform scale in the physics category, default 1. It is clamped and applied on every
        /// InitializePropertyBag call.
        /// </summary>
        private Property<float> scaleProperty;
        /// <summary>
        /// Ensures the death clip is started once even though the death phase runs every frame.
        /// </summary>
        private bool deathSoundStarted;
        /// <summary>
        /// Plain references taken from the entity's components on each InitializePropertyBag call.
        /// </summary>
        private CSpriteAnimator animator;
        private CTransform transform;
        /// <summary>
        /// Steering direction snapped to an axis. It selects the chase, walk and attack animations.
        /// </summary>
        private Vector2 facingDirection;

        /// <summary>
        /// Reads and writes go through the property made in InitializeProperties, so that must have
        /// run first.
        /// </summary>
        public Vector2 CurrentDirection
        {
            get
            {
                return CurrentDirectionProperty.Value;
            }
            set
            {
                this.CurrentDirectionProperty.Value = value;
            }
        }

        /// <summary>
        /// Loot prefab handle, default null. Update drops loot only when the handle and its
        /// reference are set.
        /// </summary>
        private Property<ObjectHandle<PrefabWrapper>> lootToDrop;
        /// <summary>
        /// The system provider is passed to the base class; this class later uses systemProvider
        /// for audio and the asset cache.
        /// </summary>
        public CTopDownMonster(CaldaTra.Engine.Systems.ISystemProvider systemProvider) : base(systemProvider) { }

        /// <summary>
        /// The property bag is set up right after the base call, so the monster's properties exist
        /// as soon as it is on an entity.
        /// </summary>
        public override void OnAdded(CaldaTra.Engine.Entities.EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        /// <summary>
        /// The direction property is created on this component through this.CreateProperty, not in
        /// the entity's CPropertyBag. Clearing collisionRegistered makes Update hook the collider
        /// again.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Stored with the literal texts "category" and "description" and a default of (-1, 0).
            this.CurrentDirectionMetadata = this.CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1f, 0f));
            this.CurrentDirectionProperty = this.GetProperty<Vector2>(this.CurrentDirectionMetadata, false);

            collisionRegistered = false;

        }

        /// <summary>
        /// Becomes true once Update has subscribed to a collider's event.
        /// </summary>
        private bool collisionRegistered = false;
        /// <summary>
        /// Set at the end of InitializePropertyBag; guards the one-time creation block.
        /// </summary>
        bool propertyBagInitialized = false;

        /// <summary>
        /// Creates the designer properties once and caches handles to them. The scale, transform,
        /// spawn point and speed are refreshed on every call.
        /// </summary>
        public void InitializePropertyBag()
        {


            // The guard stops the properties from being created twice when Update calls this
            // again.
            if (!propertyBagInitialized)
            {
                // Assumes the entity has a CPropertyBag. Update uses a non-null propBag as its
                // sign that this method has run.
                propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Default values: speed 1, health 1, damage 1, knockback 5, aggro radius 5, loot
                // null.
                propBag.Ref.CreateProperty<float>(PropertyNameVelocity, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<int>(PropertyNameMonsterHealth, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<float>(PropertyNameMonsterDamage, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<float>(PropertyNameMonsterKnockback, "", "", true, false, false, 5);
                propBag.Ref.CreateProperty<float>(PropertyNameMonsterAggroRadius, "", "", true, false, false, 5);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyNameMonsterLoot, "", "", true, false, false, null);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveDownAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveUpAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveRightAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleUpAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleRightAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackDownAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackTopAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackRightAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false, false, null);


                // FriendlyNameMapping and ToolTipMapping attach display text to each key; the
                // trailing spaces are part of the stored text.
                propBag.Ref.FriendlyNameMapping[PropertyNameVelocity] = "Move Speed      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterHealth] = "Health         ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterDamage] = "Damage       ";

                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterKnockback] = "Player Knockback ";
                //Monster Animation Names
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTakeDamageAnimation] = "Take Damage     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die             ";
                // The left chase key is the one without a direction in its constant name, matching
                // chaseLeftAnimationProperty below.
                propBag.Ref.FriendlyNameMapping[PropertyBagMoveAnimation] = "Chase Left  ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveUpAnimation] = "Chase Up          ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveDownAnimation] = "Chase Down      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveRightAnimation] = "Chase Right   ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleAnimation] = "Walk Down     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleLeftAnimation] = "Walk Left    ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleRightAnimation] = "Walk Right    ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleUpAnimation] = "Walk Up       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAttackRightAnimation] = "Attack Right";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAttackTopAnimation] = "Attack Up";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAttackDownAnimation] = "Attack Down";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAttackLeftAnimation] = "Attack Left       ";

                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterAggroRadius] = "Aggro Distance";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterLoot] = "Loot to Drop";

                //Tooltipmapping
                propBag.Ref.ToolTipMapping[PropertyNameVelocity] = "This it the speed that the monster will move.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterHealth] = "This is the monsters health.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterDamage] = "This is the amount of damage this monster will do to the player if it hits the player.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterKnockback] = "This is how far the monster will knock the player back if it hits the player";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterAggroRadius] = "The number of blocks away from the player before the monster will start to chase after the player.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterLoot] = "This is the object the monster drops when it dies.";

                // The Property objects are cached, not their values. Update reads .Value from them
                // each frame, while speed is copied into currentVelocity only here and when an
                // attack ends.
                chaseUpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveUpAnimation, false);
                chaseDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveDownAnimation, false);
                chaseLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation, false);
                chaseRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveRightAnimation, false);
                moveDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, false);
                moveLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation, false);
                moveRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleRightAnimation, false);
                moveUpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleUpAnimation, false);
                meleeAttackAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackRightAnimation, false);
                meleeAttackLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackLeftAnimation, false);
                meleeAttackTopAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackTopAnimation, false);
                meleeAttackDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackDownAnimation, false);
                velocity = propBag.Ref.GetProperty<float>(PropertyNameVelocity, false);
                health = propBag.Ref.GetProperty<int>(PropertyNameMonsterHealth, false);
                damage = propBag.Ref.GetProperty<float>(PropertyNameMonsterDamage, false);
                knockback = propBag.Ref.GetProperty<float>(PropertyNameMonsterKnockback, false);
                TakeDamageAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, false);
                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, false);
                aggroRadius = propBag.Ref.GetProperty<float>(PropertyNameMonsterAggroRadius, false);
                lootToDrop = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyNameMonsterLoot, false);

                // Scale is created after the other properties but still inside the one-time block,
                // so it is not recreated on later calls.
                propBag.Ref.CreateProperty<float>(PropertyBagNameScaleProperty, "", "", true, false, false, 1);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameScaleProperty] = "Scale      ";
                propBag.Ref.PropertyCategory[PropertyBagNameScaleProperty] = "CPropBagCategory_physics";
                scaleProperty = propBag.Ref.GetProperty<float>(PropertyBagNameScaleProperty, false);

                // Sounds default to null. Each play checks ReferenceIsValid, so an unset clip
                // plays nothing.
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameTakeDamageSound] = "Take Damage   ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDeathSound] = "Death          ";
                takeDamageSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound, false);
                deathSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound, false);

            }

            // From here on the code runs on every call, so a later call re-applies scale, re-reads
            // components and resets the wander target and speed.
            var tempScale = scaleProperty.Value;
            // Scale is clamped to at least 0.1 so a zero or negative value cannot shrink the
            // sprite away or flip it.
            if (tempScale < 0.1f)
                tempScale = 0.1f;

            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            // Only X and Y are scaled; Z stays 1.
            transform.SetScale(new Vector3(tempScale, tempScale, 1.0f));
            // Positions used for steering are world units times 100, so the first wander target is
            // the spawn point itself and a new one is picked on the first wander frame.
            nextPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);
            // Restores the designer speed. Example: speed 2 gives currentVelocity 2 until an
            // attack sets it to 0.
            currentVelocity = velocity.Value;
            propertyBagInitialized = true;
        }
        /// <summary>
        /// Set by the hurt phase in Update and never cleared in this class, so after the first
        /// contact hit the monster chases from any distance.
        /// </summary>
        private bool superAggro;
        /// <summary>
        /// Lowers health by the damage cut to an int and returns the health left. Returns 1 when
        /// the health property is not set yet, so callers do not treat it as dead.
        /// </summary>
        public int getHit(float damage)
        {
            // Unlike the contact overload, this one sets no hurt flag, applies no knockback and
            // never sets dying. Example: health 3 and damage 1.9 take 1, returning 2.
            if (health != null)
            {
                if (takeDamageSound != null && takeDamageSound.Value != null && takeDamageSound.Value.ReferenceIsValid)
                {
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(takeDamageSound.Value.Ref, false, false);
                }


                health.Value -= (int)damage;

                return health.Value; }
            else return 1;
        }
        /// <summary>
        /// Returns the designer damage, or 0 before the bag is set up.
        /// </summary>
        public float getDamage()
        {
            if (damage != null)
                return damage.Value;
            else return 0;
        }

        /// <summary>
        /// Returns the designer knockback, or 0 before the bag is set up.
        /// </summary>
        public float getKnockback()
        {
            if (knockback != null)            
                return knockback.Value;
            else
                return 0;
        }

        /// <summary>
        /// Picks a random wander target up to 250 scaled units away on each axis, around the
        /// current position.
        /// </summary>
        private Vector2 getNextWanderVector(Vector2 monsterPosition)
        {
            // Random.Next excludes its upper bound, so each axis falls in x-250 to x+249 after
            // truncating the position to int. Example: x 1000.7 gives 750 to 1249.
            Random rnd = new Random();
            int randomvecter2X = rnd.Next((int)monsterPosition.X - 250, (int)monsterPosition.X + 250); //random number for monsters x position to randomly move 
            int randomvecter2Y = rnd.Next((int)monsterPosition.Y - 250, (int)monsterPosition.Y + 250); //random number for monsters y position to randomly move 

            return new Vector2(randomvecter2X, randomvecter2Y);

        }


        /// <summary>
        /// Both timers count milliseconds: one for the running attack animation and one for the
        /// open damage window.
        /// </summary>
        private float attackAnimationTimePassed = 0;
        private float damageAttackPhaseTimePassed = 0;
        /// <summary>
        /// Order each frame: hook the collider, make sure the bag exists, fetch the rigid body,
        /// find the player, steer and animate, then run the damage window and the hurt or death
        /// phase. Steering, animations and attacks run only while a player handle exists; the
        /// damage window, hurt and death phases do not need one.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            // Hooks the collider event once. The attempt repeats each frame until a valid collider
            // is found.
            if (!collisionRegistered)
            {
                // Matches any component that implements IComponentCollider.
                var realColObjectHandle = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (realColObjectHandle != null && realColObjectHandle.ReferenceIsValid)
                {
                    var realCol = realColObjectHandle.BaseRef as IComponentCollider;
                    // Subscription happens once; collisionRegistered stops it from being added
                    // again on later frames.
                    realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
                cb.LogCritical("I BE DOOMBA MY ID IS {0}", EntityHandle.Ref.SerializedAssetId);
            }


            // Covers Update running before OnAdded has set up the property bag.
            if (propBag == null)
            {
                // This call runs the full creation block because propertyBagInitialized is still
                // false.
                InitializePropertyBag();
                if (propBag == null) return;
            }
            // Once a handle is found it is kept, and later code checks ReferenceIsValid before
            // using it.
            if (rigidBody == null)
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();

            // Looks for the player for at most 1000 frames, then stops searching until a lost
            // player reference resets the count.
            if (this.playerCheckCount < 1000 && this.playerReferenceHandle == null)
            {
                // Searches the whole engine for a component implementing IPlayerComponent.
                this.playerReferenceHandle = this.EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(IPlayerComponent));
                if (playerReferenceHandle != null)
                {
                    // The player's transform is cached from that component's entity, so later
                    // frames read its position directly.
                    playerReferenceComponent = (CaldaTra.Engine.Entities.ComponentBase)playerReferenceHandle.BaseRef;
                    playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CaldaTra.Engine.Entities.CTransform>().Ref;
                }
                // The count rises on every attempt, found or not, so a missing player costs at
                // most 1000 searches before they stop.
                playerCheckCount++;
            }
            if (this.playerReferenceHandle != null)
            {
                // A null BaseRef means the player object is gone. This frame still steers using
                // the previous playerPosition.
                if (playerReferenceHandle.BaseRef != null)
                {
                    this.playerPosition = new Vector2(playerReferenceTransform.Position.X * 100, playerReferenceTransform.Position.Y * 100);
                }
                else
                {
                    // The player is gone, so clear the reference and reset the count so the search
                    // can run again.
                    playerReferenceHandle = null;
                    playerCheckCount = 0;
                }
                // Monster position in the same scaled space as playerPosition and nextPosition.
                monsterPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);
                Vector2 dif = new Vector2(monsterPosition.X - playerPosition.X, monsterPosition.Y - playerPosition.Y);
                // Euclidean distance. Example: a difference of (300, 400) gives 500, which is not
                // under 500, so radius 5 would not chase.
                var distance = Math.Sqrt(dif.X * dif.X + dif.Y * dif.Y);
                // Aggro radius is in world units, so it is scaled by 100 to match. Example: radius
                // 5 chases when the player is under 500 scaled units away.
                if (distance < aggroRadius.Value * 100 || superAggro)
                {
                    // Without a valid rigid body nothing moves, and aggro keeps its value from the
                    // previous frame.
                    if (rigidBody != null && rigidBody.ReferenceIsValid)
                    {
                        this.direction = playerPosition - monsterPosition; // Gets direction monster should be moving relative to players location
                        direction.Normalize();// Normalizing the vector
                        aggro = true;
                        // Unit direction times speed, with Z fixed at 0. Example: direction (0.6,
                        // 0.8) at speed 2 gives velocity (1.2, 1.6, 0).
                        rigidBody.Ref.Velocity = new Vector3(this.direction.X, this.direction.Y, 0) * this.currentVelocity; //Moves the monster toward the aggro target (player)


                    }


                }
                else
                {
                    // Wandering: walk toward nextPosition and pick a new target once close enough.
                    aggro = false;
                    Vector2 difNext = new Vector2(monsterPosition.X - nextPosition.X, monsterPosition.Y - nextPosition.Y);
                    var distanceNext = Math.Sqrt(difNext.X * difNext.X + difNext.Y * difNext.Y);
                    // While more than 15 scaled units from the wander target, keep moving toward
                    // it. Closer than that, pick a new target.
                    if (distanceNext > 15)
                    {
                        this.direction = nextPosition - monsterPosition;
                        direction.Normalize();
                        // Same speed as the chase, so wandering and chasing move at one rate.
                        rigidBody.Ref.Velocity = new Vector3(this.direction.X, this.direction.Y, 0) * this.currentVelocity;
                    }
                    else
                    {
                        // Velocity is not written on this frame, so the rigid body keeps whatever
                        // velocity it already had.
                        nextPosition = getNextWanderVector(monsterPosition);
                    }
                }
                // Snaps the last steering direction to one of the four axes; the equality checks
                // below only match those four exact vectors, with (1, 0) as the fallback.
                facingDirection = this.direction.SnapToCardinalXY(new Vector2(1, 0));
                // Movement animations are skipped while dying or attacking so those animations are
                // not replaced.
                if (!dying && !attacking)
                {
                    // Aggro picks the chase set, otherwise the walk set. An unassigned animation
                    // for the current facing leaves the animator unchanged.
                    if (aggro)
                    {
                        if (facingDirection == new Vector2(-1, 0))
                            if (chaseLeftAnimationProperty != null && chaseLeftAnimationProperty.Value != null && chaseLeftAnimationProperty.Value.Ref != null)
                                animator.StartAnimation(chaseLeftAnimationProperty.Value.Ref, false, true, false, false, false);

                        if (facingDirection == new Vector2(1, 0))
                            if (chaseRightAnimationProperty != null && chaseRightAnimationProperty.Value != null && chaseRightAnimationProperty.Value.Ref != null)
                                animator.StartAnimation(chaseRightAnimationProperty.Value.Ref, false, true, false, false, false);

                        if (facingDirection == new Vector2(0, 1))
                            if (chaseUpAnimationProperty != null && chaseUpAnimationProperty.Value != null && chaseUpAnimationProperty.Value.Ref != null)
                                animator.StartAnimation(chaseUpAnimationProperty.Value.Ref, false, true, false, false, false);

                        if (facingDirection == new Vector2(0, -1))
                            if (chaseDownAnimationProperty != null && chaseDownAnimationProperty.Value != null && chaseDownAnimationProperty.Value.Ref != null)
                                animator.StartAnimation(chaseDownAnimationProperty.Value.Ref, false, true, false, false, false);





                    }
                    else
                    {
                        if (facingDirection == new Vector2(-1, 0))
                            if (moveLeftAnimationProperty != null && moveLeftAnimationProperty.Value != null && moveLeftAnimationProperty.Value.Ref != null)
                                animator.StartAnimation(moveLeftAnimationProperty.Value.Ref, false, true, false, false, false);

                        if (facingDirection == new Vector2(1, 0))
                            if (moveRightAnimationProperty != null && moveRightAnimationProperty.Value != null && moveRightAnimationProperty.Value.Ref != null)
                                animator.StartAnimation(moveRightAnimationProperty.Value.Ref, false, true, false, false, false);

                        if (facingDirection == new Vector2(0, 1))
                            if (moveUpAnimationProperty != null && moveUpAnimationProperty.Value != null && moveUpAnimationProperty.Value.Ref != null)
                                animator.StartAnimation(moveUpAnimationProperty.Value.Ref, false, true, false, false, false);

                        if (facingDirection == new Vector2(0, -1))
                            if (moveDownAnimationProperty != null && moveDownAnimationProperty.Value != null && moveDownAnimationProperty.Value.Ref != null)
                                animator.StartAnimation(moveDownAnimationProperty.Value.Ref, false, true, false, false, false);


                    }
                }

                // attacking only becomes true through its public setter; Update only clears it.
                if (attacking)
                {
                    attackAnimationTimePassed += (float)time.ElapsedGameTime.TotalMilliseconds;

                    // Speed is zero for the whole attack so the monster stays still while its
                    // attack plays.
                    currentVelocity = 0.0f;
                    // Attack animations are started every frame of the attack, for the current
                    // facing.
                    if (facingDirection == new Vector2(-1, 0))
                        if (meleeAttackLeftAnimationProperty != null && meleeAttackLeftAnimationProperty.Value != null && meleeAttackLeftAnimationProperty.Value.Ref != null)
                            animator.StartAnimation(meleeAttackLeftAnimationProperty.Value.Ref, false, false, true, false, false);

                    if (facingDirection == new Vector2(1, 0))
                        if (meleeAttackAnimationProperty != null && meleeAttackAnimationProperty.Value != null && meleeAttackAnimationProperty.Value.Ref != null)
                            animator.StartAnimation(meleeAttackAnimationProperty.Value.Ref, false, true, true, false, false);

                    if (facingDirection == new Vector2(0, 1))
                        if (meleeAttackTopAnimationProperty != null && meleeAttackTopAnimationProperty.Value != null && meleeAttackTopAnimationProperty.Value.Ref != null)
                            animator.StartAnimation(meleeAttackTopAnimationProperty.Value.Ref, false, true, true, false, false);

                    if (facingDirection == new Vector2(0, -1))
                        if (meleeAttackDownAnimationProperty != null && meleeAttackDownAnimationProperty.Value != null && meleeAttackDownAnimationProperty.Value.Ref != null)
                            animator.StartAnimation(meleeAttackDownAnimationProperty.Value.Ref, false, true, true, false, false);


                    // MaxDuration is in seconds and the timer in milliseconds. Example: a 0.6
                    // second attack ends once 600 ms have built up.
                    if (attackAnimationTimePassed >= animator.CurrentAnimation.Ref.MaxDuration * 1000)
                    {
                        // Ending the attack restores the designer speed and opens the damage
                        // window that attackDamageFrame exposes.
                        this.attacking = false;
                        attackAnimationTimePassed = 0;
                        currentVelocity = velocity.Value;
                        // attackDamageFrame is raised only at the end of an attack, not while it
                        // plays.
                        attackDamageFrame = true;
                    }
                }
            }
            // Runs whether or not a player was found, so a window opened earlier always closes.
            if (attackDamageFrame && !dying)
            {
                damageAttackPhaseTimePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
                // The damage window stays open about 200 ms after an attack ends, then closes
                // until the next attack.
                if (damageAttackPhaseTimePassed > 200)
                {
                    // Resetting to 0 lets the next attack get a full 200 ms window.
                    damageAttackPhaseTimePassed = 0;
                    attackDamageFrame = false;
                }
            }

            // Take-damage takes priority over the death branch until dying is set. The hurt
            // animation plays until its length has passed.
            if (takeDamage && !dying)
            {
                // Milliseconds spent in the hurt phase, compared below with the current
                // animation's length.
                takeDamageTime += (float)time.ElapsedGameTime.TotalMilliseconds;
                if (TakeDamageAnimationProperty != null && TakeDamageAnimationProperty.Value != null && TakeDamageAnimationProperty.Value.Ref != null)
                    animator.StartAnimation(TakeDamageAnimationProperty.Value.Ref, false, false, true, false, false);

                // Example: a 0.4 second hurt animation clears takeDamage once more than 400 ms
                // have built up.
                if (takeDamageTime > animator.CurrentAnimation.Ref.MaxDuration * 1000)
                {
                    takeDamage = false;
                    takeDamageTime = 0;
                }

                // Being hit sets superAggro for good, so the monster chases from any distance from
                // then on.
                superAggro = true;
            }
            else if (dying)
            {
                // The death animation is started every frame of the death phase, and its length
                // sets when removal happens.
                if (deathAnimationProperty != null && deathAnimationProperty.Value != null && deathAnimationProperty.Value.Ref != null)
                    animator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true, false, false);
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                // Zeroing velocity each frame stops knockback or steering from moving the dying
                // monster.
                if (rigidBody != null && rigidBody.ReferenceIsValid)
                    rigidBody.Ref.Velocity = Vector3.Zero;
                if (deathSound != null && deathSound.Value != null && deathSound.Value.ReferenceIsValid && !deathSoundStarted)
                {
                    deathSoundStarted = true;
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(deathSound.Value.Ref, false, false);

                }

                // The dead flag lets the loot drop and entity removal run only once, even if
                // Update runs again before the entity is gone.
                if (dyingtimepassed >animator.CurrentAnimation.Ref.MaxDuration*1000 && !dead)
                {
                    // Loot is dropped only when a prefab is assigned; dropLoot itself does not
                    // check the value.
                    if (lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
                        this.dropLoot();
                    dead = true;
                    // The entity leaves its scene, then the asset cache is told to unload this
                    // component.
                    this.EntityHandle.Ref.ParentScene.Ref.RemoveEntity(this.EntityHandle);
                    systemProvider.GetSystem<CaldaTra.Engine.Systems.IAssetCacheSystem>().ForceUnload(this);
                }

            }

        }

        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
        }
        /// <summary>
        /// Contact hit: pushes the monster along the contact normal, plays the hurt sound and
        /// lowers health.
        /// </summary>
        public void getHit(int damage, Vector3 contactNormal)
        {
            // Further hits are ignored until the hurt animation ends, so one contact cannot take
            // health several times.
            if (!takeDamage)
            {
                
                takeDamage = true;
                this.takeDamageTime = 0;
                // Stored so the knockback can be built from the contact normal.
                this.collisionDirectionForKnockback = contactNormal;
                // Knockback always uses a fixed factor of 5 on the contact normal; the designer
                // knockback value is not used here.
                Vector3 gettingHitVelocity = new Vector3(this.collisionDirectionForKnockback.X * 5, this.collisionDirectionForKnockback.Y * 5, 0);
                // Fetches the rigid body directly rather than using the cached field, so it works
                // before Update has cached it. Example: normal (1, 0, 0) gives velocity (5, 0, 0).
                // Update's steering writes velocity again on its next pass whenever it moves the
                // monster, so this push can be replaced on the very next frame.
                EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = gettingHitVelocity;

                if (health != null)
                {
                    if (takeDamageSound != null && takeDamageSound.Value != null && takeDamageSound.Value.ReferenceIsValid)
                    {
                        systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(takeDamageSound.Value.Ref, false, false);
                    }
                    // Integer damage is subtracted unchanged; there is no floor, so health can go
                    // negative.
                    health.Value -= damage;

                    // Health at or below zero starts the death sequence; Update then plays the
                    // death animation and sound and removes the entity.
                    if (health.Value <= 0)
                        dying = true;


                }
            }

        }
        /// <summary>
        /// Only sets dying. Health is not changed, and Update runs the death animation, sound, loot
        /// and removal.
        /// </summary>
        public void startDeathAnimation()
        {
            dying = true;
        }

        /// <summary>
        /// Creates the loot prefab and places it at the monster's X and Y with Z set to 0.
        /// </summary>
        public void dropLoot()
        {
            // Only the Property object is checked, so the caller must make sure a prefab is
            // assigned; Update does this before calling.
            if (lootToDrop != null)
            {
                var lootPrefab = lootToDrop.Value;
                // Instantiates a new copy of the assigned project prefab through the asset cache.
                var lootInstance = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(lootPrefab.Ref);
                // The entity handle is requested from the asset cache of the wrapped object's own
                // system provider.
                var lootInstanceEnt = (ObjectHandle<EntityBase>)lootInstance.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(lootInstance.WrappedObject.BaseRef);
                // Copies the monster's X and Y and sets Z to 0.
                lootInstanceEnt.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y, 0);
                // The loot joins the same scene the monster is in.
                EntityHandle.Ref.ParentScene.Ref.AddEntity(lootInstanceEnt);
            }
        }

    }
}
