/*
 * Drives the player entity of a top-down maze level, covering movement, attacks, health, death,
 * checkpoint respawn, NPC dialogue and pickups. When the component is added, it registers
 * editor-tunable values in the entity's property bag and caches them. Update does nothing until
 * LevelStart sets gameRunning. From then on it lazily wires up the collider, the UI model and the
 * camera, and it returns early each frame until the property bag and UI model exist. It then turns
 * arrow keys or joystick input into a scalar speed along one of four facing directions, and runs
 * the melee and projectile cooldowns and the matching animations. Col_EntityCollisionEvent checks
 * each collided entity for many component types, and each match changes the shared state: health,
 * the attacking and takingDamage flags, held items, collected counts and the current checkpoint or
 * NPC.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Linq;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// A scriptable player component. Its per-frame logic lives in Update, and its reactions to
    /// touching other entities live in Col_EntityCollisionEvent. The two share the flag fields
    /// below and the cached property-bag values.
    /// </summary>
    public class CMazePlayer : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {



        /// <summary>
        /// Set only by LevelStart and LevelEnd. While it is false, Update does nothing beyond the
        /// base call, so no input, death or UI setup happens.
        /// </summary>
        public bool gameRunning { get; private set; }
        
        /// <summary>
        /// Both CreateProperty and GetProperty look values up by these strings, so each key must be
        /// the same constant at both call sites.
        /// </summary>
        public const string PropertyBagNameMoveSpeed = "Player Move Speed";
        public const string PropertyBagNameMoveUpAnimation = "Player Move Up Animation";
        public const string PropertyBagNameMoveDownAnimation = "Player Move Down Animation";
        public const string PropertyBagNameMoveLeftAnimation = "Player Move Left Animation";
        public const string PropertyBagNameMoveRightAnimation = "Player Move Right Animation";

        public const string PropertyBagNameIdleAnimation = "Player Idle Animation";
        public const string PropertyBagNameIdleUpAnimation = "Player IdleLeft Animation";
        public const string PropertyBagNameIdleLeftAnimation = "Player IdleRight Animation";
        public const string PropertyBagNameIdleRightAnimation = "Player IdleUp Animation";

        //Health property
        public const string PropertyBagNamePlayerHealth = "Player Health";

        //Attack damage property
        public const string PropertyBageNamePlayerAttackDamage = "CMazPlayerAttackDamage";

        /// <summary>
        /// Keys for the four directional attack animations. The plain one is shown as "Attack
        /// Right" and is chosen when facing (1, 0).
        /// </summary>
        public const string PropertyBagNamePlayerMeleeAttackAnimation = "CMazePlayerMeleeAttackAnimation";
        public const string PropertyBagNamePlayerMeleeAttackLeftAnimation = "CMazePlayerMeleeAttackLeftAnimation";
        public const string PropertyBagNamePlayerMeleeAttackTopAnimation = "CMazePlayerMeleeAttackTopAnimation";
        public const string PropertyBagNamePlayerMeleeAttackDownAnimation = "CMazePlayerMeleeAttackDownAnimation";
        /// <summary>
        /// The value is in seconds, per its tooltip. Update multiplies it by 1000 so it can be
        /// compared with timePassed, which is in milliseconds.
        /// </summary>
        public const string PropertyBagNamePlayerMeleeAttackSpeed = "CMazePlayerAttackSpeed";

        /// <summary>
        /// The prefab that shootProjectile instantiates. A CProjectileSwapper pickup can replace
        /// its value at runtime.
        /// </summary>
        public const string PorpertyBagNameProjectileObject = "CMazePlayerProjectTileObjectProperty";

        public const string PropertyBagNameDeathAnimation = "CMazePlayer DeathAnimation";

        public const string PropertyBagNameGravityProperty = "CShootingPlayerMassProperty";

        public const string PropertyBagNameAccelProperty = "CShootingPlayerAccelProperty";

        public const string PropertyBagNameDeccelProperty = "CShootingPlayerDeccelProperty";



        /*
         *  INVENTORY COMPONENTS
         */

        private int inventory_keys = 0;
        /// <summary>
        /// Searched for every frame until it is found. Once found, it is told once to follow this
        /// entity's transform.
        /// </summary>
        private ObjectHandle<C2DFollowingCamera> followingCamera;


        /// <summary>
        /// Stays null until InitializePropertyBag runs. Update calls that method again while this
        /// is null and returns early if the bag still is not there.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;
        private Property<float> moveSpeedProperty;

        private float direction = 1f;

        /// <summary>
        /// Set when health drops below 1. While it is set, movement input, the keyboard attack
        /// paths, the attack block and idle animations are skipped. Only a checkpoint respawn
        /// clears it.
        /// </summary>
        public bool dying = false;
        /// <summary>
        /// Milliseconds spent dying. The death sequence ends once this passes the current
        /// animation's MaxDuration converted to milliseconds.
        /// </summary>
        private double dyingtimepassed = 0;

        /// <summary>
        /// A time on the timePassed clock before which no new attack can start. Melee and ranged
        /// attacks share it. Example: with timePassed at 1000 and an attack speed of 0.5, it
        /// becomes 1500, so the next attack is allowed after 1500 ms.
        /// </summary>
        private float nextFire = 0.0f;
        private Property<float> attackSpeedProperty;


        /// <summary>
        /// Milliseconds accumulated only while gameRunning is true, so attack cooldowns do not
        /// advance between levels.
        /// </summary>
        private float timePassed = 0.0f;
        private Property<ObjectHandle<PrefabWrapper>> projectileObject;

        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> idleLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> idleRightAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> idleUpAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveUpAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveDownAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveRightAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> meleeAttackAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> meleeAttackLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> meleeAttackTopAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> meleeAttackDownAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;
        /// <summary>
        /// Public melee damage. The collision handler casts it to int when hitting monsters,
        /// getDamage returns it, and CDamagePowerup pickups raise it.
        /// </summary>
        public Property<float> meleeAttackDamage;

        private const string PropertyNameMeleeSoundProperty = "CMazePlayerMeleeSound";
        /// <summary>
        /// Played when an attack animation finishes in Update, and also by attack(). Sound plays
        /// only when the handle is set and its reference is valid.
        /// </summary>
        private Property<ObjectHandle<AudioClip>> meleeSound;

        /// <summary>
        /// Rates in speed units per second. Each held direction adds accel times the elapsed
        /// seconds to currentVelocity, and after release decel times the elapsed seconds is taken
        /// off.
        /// </summary>
        private Property<float> accelProperty;
        private Property<float> decelProperty;

        /// <summary>
        /// Read once in the constructor from the engine's screen size.
        /// </summary>
        private float screenWidth;
        private float screenHeight;

        /// <summary>
        /// Public hurt flag, set by getHit and by charging-monster contact and cleared 350 ms later
        /// in Update. While it is set, Update does not overwrite the rigid body's velocity, so
        /// knockback carries on. getHit and enemy projectiles also skip damage during that time.
        /// </summary>
        public bool takingDamage = false;
        private double knockbackTimePassed = 0;
        private Vector3 collisionDirectionForKnockback;

        /// <summary>
        /// Player health as a float. Any value below 1 triggers death in Update, and the UI is sent
        /// the value truncated to int.
        /// </summary>
        public Property<float> playerHealth;
        /// <summary>
        /// Only ever one of the four axis unit vectors, and positive Y is "up". It sets the
        /// direction of movement velocity, which attack animation plays, where projectiles and
        /// melee entities spawn and the knock direction given to monsters.
        /// </summary>
        private Vector2 facingDirection = new Vector2(1, 0);

        /// <summary>
        /// Added to the "Missile Damage" property of every projectile shootProjectile spawns.
        /// </summary>
        private float bulletDamageBoost = 0.0f;

        /// <summary>
        /// The last entity with a CNPCBehavior the player collided with. The NPC panel in Update
        /// reads its portrait and text.
        /// </summary>
        private EntityBase CurrentNPC;
        /// <summary>
        /// The last entity with a CQuestNPC that was touched. Quest-object pickups compare
        /// questItemCount against its required count.
        /// </summary>
        private EntityBase CurrentQuestNPC;

        /// <summary>
        /// Becomes true once Update finds a collider and subscribes Col_EntityCollisionEvent, so
        /// the handler is attached only once.
        /// </summary>
        private bool collisionConfigured = false;

        private Vector3 playerPosition;
        private Vector3 touchPosition;
        /// <summary>
        /// Scalar speed along facingDirection. It is capped at the move speed while accelerating
        /// and clamped at 0 while decelerating, and it is zeroed on death and when an attack
        /// animation ends.
        /// </summary>
        private float currentVelocity;
        /// <summary>
        /// Guards the create-and-cache part of InitializePropertyBag, so calling it again only
        /// refreshes the component lookups and the default animation.
        /// </summary>
        private bool propertyBagInitialized = false;
        /// <summary>
        /// Cached in InitializePropertyBag and used directly in Update, so that method must have
        /// run before the first running frame.
        /// </summary>
        private CRigidBody rigidBody;
        private CSpriteAnimator animator;
        public bool touchingNPC = false;

        /// <summary>
        /// Public flag that is true from the start of a melee attack, or the firing of a
        /// projectile, until the attack animation's duration has passed. While it is true, touching
        /// a monster damages that monster.
        /// </summary>
        public bool attacking = false;

        /// <summary>
        /// Set for projectile attacks so the attack block in Update does not apply the melee lunge
        /// velocity.
        /// </summary>
        private bool rangedAttack;

        /// <summary>
        /// Marks that an attack animation has been started. In the single-animation fallback it
        /// keeps that animation from being restarted every frame.
        /// </summary>
        private bool attackAnimating = false;
        /// <summary>
        /// Milliseconds since the current attack began, compared with the running animation's
        /// MaxDuration times 1000.
        /// </summary>
        private float attackAnimationTimePassed = 0.0f;

        /// <summary>
        /// True while a direction is held. It keeps the idle animations from replacing the movement
        /// animation and is cleared by the release check.
        /// </summary>
        private bool movementAnimating = false;

        private ObjectHandle<CTransform> transform;

        /// <summary>
        /// Created lazily through GenericPlayerFunctions.SetUIModel. Update returns early each
        /// frame until it exists, so NPC, death and input handling all wait for it.
        /// </summary>
        public GenericUIButtonOverlayModel UIModel { get; private set; }

        /// <summary>
        /// The most recently touched checkpoint. While it is null, dying or touching spikes ends
        /// the game instead of respawning.
        /// </summary>
        private CCheckPoint CurrentCheckPoint;
        /// <summary>
        /// The health that a checkpoint respawn restores. It is captured when the property bag or
        /// UI model is first set up in Update.
        /// </summary>
        private float playerStartingHealth;

        /// <summary>
        /// The tile map layer of this entity's CTileMapTile, fetched once.
        /// </summary>
        private ObjectHandle<CTileMapLayer> layerReference;

        private ObjectHandle<CMeleeAttack> currentMelee;

        /// <summary>
        /// Counts of held keys and quest objects keyed by the SerializedAssetId of each pickup's
        /// parent prefab, so every instance of the same prefab adds to one entry. It is passed to
        /// doors in OpenWithKey.
        /// </summary>
        public Dictionary<ulong, int> ObjectsHeld = new Dictionary<ulong, int>();
        /// <summary>
        /// One cached handle per distinct collectable prefab id. It is handed to GameOver together
        /// with collectablesCollected.
        /// </summary>
        private Dictionary<ulong, ObjectHandle<CCollectable>> allCollectables;
        /// <summary>
        /// How many collectables of each prefab id were picked up. Example: three coins from one
        /// prefab give that id a count of 3.
        /// </summary>
        private Dictionary<ulong, int> collectablesCollected;


        /// <summary>
        /// When true, Update lowers currentVelocity by the deceleration each frame until it reaches
        /// 0.
        /// </summary>
        private bool movementInputReleased = false;
        /// <summary>
        /// Milliseconds spent in the takingDamage state. Once it passes 350, the state ends and the
        /// counter resets.
        /// </summary>
        private float takingDamageCounter = 0.0f;
        /// <summary>
        /// Ensures the NPC panel is filled and shown only once per contact. It is reset when the
        /// player walks more than 100 units away.
        /// </summary>
        private bool setUpNPCinteration = false;
        /// <summary>
        /// Blocks directional input and the normal velocity write while a melee attack plays, so
        /// the lunge velocity stays in effect.
        /// </summary>
        private bool meleeAttacking = false;

        /// <summary>
        /// Running total of quest objects picked up, never reset here. It is compared with the
        /// current quest NPC's "Number of Quest Objects".
        /// </summary>
        public int questItemCount = 0;
            
        /// <summary>
        /// Creates the two collectable tables and reads the screen size. The property bag and other
        /// components are set up later, in OnAdded.
        /// </summary>
        public CMazePlayer(ISystemProvider systemProvider) : base(systemProvider)
        {
            allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
            collectablesCollected = new Dictionary<ulong, int>();

            screenWidth = systemProvider.GetSystem<IEngineSystem>().Engine.ScreenWidth;
            screenHeight = systemProvider.GetSystem<IEngineSystem>().Engine.ScreenHeight;
        }


        /// <summary>
        /// Runs the property setup as soon as the component is attached, so the editable properties
        /// exist before the level starts.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        /// <summary>
        /// On its first call, it creates every player property with its default value, display
        /// name, tooltip and category, then caches the Property objects. Every call then fetches
        /// the rigid body, animator and transform and starts the idle animation as the default, if
        /// one is set.
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                // Defaults: a move speed of 1 and a health of 1. One hit of 1 damage therefore
                // drops health to 0, which is below 1 and means death.
                propBag.Ref.CreateProperty(PropertyBagNameMoveSpeed, "", "",
                    true, false, false, 1.0f);

                propBag.Ref.CreateProperty(PropertyBagNameIdleAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);

                propBag.Ref.CreateProperty(PropertyBagNameIdleUpAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);

                propBag.Ref.CreateProperty(PropertyBagNameIdleRightAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.CreateProperty(PropertyBagNameIdleLeftAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);

                propBag.Ref.CreateProperty(PropertyBagNameMoveDownAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);

                propBag.Ref.CreateProperty(PropertyBagNameMoveUpAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.CreateProperty(PropertyBagNameMoveRightAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.CreateProperty(PropertyBagNameMoveLeftAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);

                propBag.Ref.CreateProperty(PropertyBagNamePlayerHealth, "", "",
                    true, false, false, 1.0f);

                propBag.Ref.CreateProperty(PropertyBagNamePlayerMeleeAttackDownAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.CreateProperty(PropertyBagNamePlayerMeleeAttackTopAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.CreateProperty(PropertyBagNamePlayerMeleeAttackAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.CreateProperty(PropertyBagNamePlayerMeleeAttackLeftAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.CreateProperty(PropertyBagNamePlayerMeleeAttackSpeed, "", "",
                    true, false, false, 1.0f);
                propBag.Ref.CreateProperty(PropertyBageNamePlayerAttackDamage, "", "",
                    true, false, false, 1.0f);


                propBag.Ref.CreateProperty(PorpertyBagNameProjectileObject, "", "",
                    true, false, false, (ObjectHandle<PrefabWrapper>)null);

                // With the default acceleration of 5 and move speed of 1, held input reaches full
                // speed in 0.2 s. The default deceleration of 10 brings it back to rest in 0.1 s.
                propBag.Ref.CreateProperty(PropertyBagNameAccelProperty, "", "",
                    true, false, false, 5f);
                propBag.Ref.CreateProperty(PropertyBagNameDeccelProperty, "", "",
                    true, false, false, 10f);
                propBag.Ref.CreateProperty(PropertyBagNameDeathAnimation, "", "",
                    true, false, false, (ObjectHandle<SpriteAnimation>)null);


                // Display names for the properties. The padding spaces are part of the stored
                // strings.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveSpeed] = "Move Speed     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveUpAnimation] = "Move Up          ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveDownAnimation] = "Move Down      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveLeftAnimation] = "Move Left       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveRightAnimation] = "Move Right   ";


                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleAnimation] = "Idle Down     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleLeftAnimation] = "Idle Left    ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleRightAnimation] = "Idle Right    ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleUpAnimation] = "Idle Up       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerHealth] = "Health      ";
                propBag.Ref.FriendlyNameMapping[PropertyBageNamePlayerAttackDamage] = "Attack Damage  ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerMeleeAttackSpeed] = "Attack Speed  ";
                // The tooltip gives the unit, seconds, that Update's times-1000 conversion relies
                // on.
                propBag.Ref.ToolTipMapping[PropertyBagNamePlayerMeleeAttackSpeed] = "This is the amount of time between attacks in seconds.";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerMeleeAttackAnimation] = "Attack Right";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerMeleeAttackLeftAnimation] = "Attack Left";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerMeleeAttackTopAnimation] = "Attack Up";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerMeleeAttackDownAnimation] = "Attack Down";

                propBag.Ref.FriendlyNameMapping[PorpertyBagNameProjectileObject] = "Projectile       ";
                propBag.Ref.ToolTipMapping[PorpertyBagNameProjectileObject] = "This is the thing that the player will shoot. Put a projectile here to make the player shoot something that can do damage.";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die         ";

                propBag.Ref.FriendlyNameMapping[PropertyBagNameAccelProperty] = "Acceleration";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeccelProperty] = "Deceleration";
                propBag.Ref.ToolTipMapping[PropertyBagNameAccelProperty] = "This changes how fast your player goes from 0 to your move speed. A higher number will make the player get to that speed faster. If it is 0 your player never start moving.";
                propBag.Ref.ToolTipMapping[PropertyBagNameDeccelProperty] = "This changes how fast your player goes from move speed to 0. If you have a small number here then your player will feel like they are walking on ice.";
                // Files acceleration and deceleration under the physics category in the property
                // bag.
                propBag.Ref.PropertyCategory[PropertyBagNameAccelProperty] = "CPropBagCategory_physics";
                propBag.Ref.PropertyCategory[PropertyBagNameDeccelProperty] = "CPropBagCategory_physics";

                // The Property objects are cached so that Update and the collision handler read
                // and write them without looking up names each frame.
                moveSpeedProperty = propBag.Ref.GetProperty<float>(PropertyBagNameMoveSpeed, false);

                attackSpeedProperty = propBag.Ref.GetProperty<float>(PropertyBagNamePlayerMeleeAttackSpeed, false);
                meleeAttackDamage = propBag.Ref.GetProperty<float>(PropertyBageNamePlayerAttackDamage, false);

                moveUpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveUpAnimation, false);
                moveDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveDownAnimation, false);
                moveLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveLeftAnimation, false);
                moveRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveRightAnimation, false);

                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, false);
                idleLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation, false);
                idleRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleRightAnimation, false);
                idleUpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleUpAnimation, false);

                meleeAttackAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerMeleeAttackAnimation, false);
                meleeAttackLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerMeleeAttackLeftAnimation, false);
                meleeAttackTopAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerMeleeAttackTopAnimation, false);
                meleeAttackDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerMeleeAttackDownAnimation, false);

                projectileObject = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PorpertyBagNameProjectileObject, false);

                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, false);

                playerHealth = propBag.Ref.GetProperty<float>(PropertyBagNamePlayerHealth, false);
                accelProperty = propBag.Ref.GetProperty<float>(PropertyBagNameAccelProperty, false);
                decelProperty = propBag.Ref.GetProperty<float>(PropertyBagNameDeccelProperty, false);

                // The melee sound property is created and cached inside the same one-time guard as
                // the others.
                propBag.Ref.CreateProperty(PropertyNameMeleeSoundProperty, "", "",
                   true, false, false, (ObjectHandle<AudioClip>)null);
                propBag.Ref.FriendlyNameMapping[PropertyNameMeleeSoundProperty] = "Melee Attack  ";
                meleeSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameMeleeSoundProperty, false);
            }

            //Make this last to make sure that this all happend
            propertyBagInitialized = true;
            // These lookups run on every call, even when the property bag was already initialized.
            rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>().Ref;
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            transform = EntityHandle.Ref.GetComponent<CTransform>();

            // Starts the idle animation as the default only if an animator exists and the idle
            // property holds a valid reference. The handle is requested through the asset cache.
            if (animator != null)
            {
                if (idleAnimationProperty.Value != null &&
                    idleAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
                    animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
                }
            }
        }


        /// <summary>
        /// Order matters in this method: lazy setup (collider, property bag, UI, layer, camera),
        /// then the NPC panel, then death, then movement input, then attacks, idle animation,
        /// velocity and the damage timer. The early returns in the setup steps skip everything
        /// after them.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            if (gameRunning)
            {
                // Elapsed time in milliseconds, matching the times-1000 conversions used for
                // cooldowns and animation lengths.
                timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;

                // Subscribes to the first collider found on the entity. Until that happens, the
                // handler never runs, so pickups and damage from contact have no effect.
                if (!collisionConfigured)
                {
                    IComponentCollider collider = (EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider);
                    if (collider != null)
                    {
                        collider.EntityCollisionEvent += Col_EntityCollisionEvent;
                        collisionConfigured = true;
                    }
                    // Logs the entity's asset id on every frame this block runs, including the
                    // frame on which the collider is found.
                    cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);
                }

                if (propBag == null)
                {
                    InitializePropertyBag();

                    if (propBag == null)
                    {
                        return;
                    }

                    // Captures the starting health, which checkpoint respawns restore to.
                    playerStartingHealth = playerHealth.Value;
                }

                // UI setup retries each frame. When it succeeds, it sets starting health and
                // pushes the current health to the UI.
                if (UIModel == null)
                {
                    UIModel = GenericPlayerFunctions.SetUIModel(EntityHandle.Ref.Engine, systemProvider);
                    //GenericPlayerFunctions class is used for any functions that are dependent on the UIModel, so that all gameobjects
                    //only need the ref to the one pref. 

                    if (UIModel == null)
                    {
                        return;
                    }

                    playerStartingHealth = playerHealth.Value;
                    UIModel.setPlayerHealth((int)playerHealth.Value);
                }

                // On the first frame of contact with an NPC, it fills the panel with the portrait
                // icon, source rectangle, text and portrait animation, then shows it.
                if (CurrentNPC != null && touchingNPC == true)
                {
                    var npcRef = CurrentNPC.GetComponent<CNPCBehavior>();

                    if (!setUpNPCinteration)
                    {
                        UIModel.setNPCInfo(getCurrentNPCIcon(), getCurrentNPCIconSourceRect(), getCurrentNPCText());

                        // The portrait animation comes from the NPC's own property bag under
                        // "CNPCPlayerPortraitAnimation". An unset value skips the animation, but
                        // the panel is still shown.
                        var animProp = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;

                        if (animProp != null)
                        {
                            ObjectHandle<SpriteAnimation> anims = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(animProp.Ref);
                            UIModel.setNPCAniamtion(anims);
                        }


                        UIModel.showNPCPanel();

                        setUpNPCinteration = true;
                    }

                    // Distance between the NPC's reported position and getPosition, which is the
                    // world position times 100. Example: a difference of (60, 80) gives 100, and
                    // the panel stays; (60, 81) gives about 100.7, which closes it.
                    Vector2 NPCPos = npcRef.Ref.getPostition();
                    Vector2 selfPos = getPosition();
                    Vector2 diff = new Vector2(NPCPos.X - selfPos.X, NPCPos.Y - selfPos.Y);
                    float dist = (float)Math.Sqrt(diff.X * diff.X + diff.Y * diff.Y);

                    // Leaving range hides the panel and clears both sides' touching flags, so the
                    // next contact sets the panel up again.
                    if (dist > 100)
                    {
                        touchingNPC = false;
                        setUpNPCinteration = false;
                        UIModel.hideNPCPanel();
                        npcRef.Ref.touchingPlayer = false;
                    }
                }
                // Fetched once from the entity's CTileMapTile.
                if (layerReference == null)
                {
                    layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
                }

                // The camera search repeats each frame until it succeeds.
                if (followingCamera == null)
                {
                    followingCamera = EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();
                    if (followingCamera != null)
                    {
                        followingCamera.Ref.SetToFollow(EntityHandle.Ref.Transform.Ref);
                    }
                }

                if (CurrentNPC != null && touchingNPC)
                {
                    var NPCRef = CurrentNPC.GetComponent<CNPCBehavior>();

                    Vector2 NPCPos = NPCRef.Ref.getPostition();
                    Vector2 selfPos = getPosition();
                    Vector2 diff = new Vector2(NPCPos.X - selfPos.X, NPCPos.Y - selfPos.Y);
                    float dist = (float)Math.Sqrt(diff.X * diff.X + diff.Y * diff.Y);

                    if (dist > 100)
                    {
                        touchingNPC = false;
                        NPCRef.Ref.touchingPlayer = false;
                    }
                }


                // Any health below 1 counts as dead, so 0.5 triggers death even though getHealth
                // would report it as 1.
                if (playerHealth.Value < 1f)
                {
                    dying = true;
                    // Only the scalar speed is zeroed. The velocity written later in Update is
                    // then facingDirection times 0.
                    currentVelocity = 0f;

                    // Starts the death animation, or the idle animation if no death animation is
                    // set, on each dying frame.
                    if (deathAnimationProperty != null)
                    {
                        if (deathAnimationProperty.Value != null)
                        {
                            animator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true, false, false);
                        }
                        else
                        {
                            animator.StartAnimation(idleAnimationProperty.Value.Ref, false, false, true, false, false);
                        }

                        // The dying time is compared with the running animation's length. Example:
                        // a MaxDuration of 1.2 s ends the sequence after more than 1200 ms.
                        dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

                        // With a checkpoint, it calls Respawn and then checks canRespawn. If that
                        // allows it, the player moves to the checkpoint with starting health and
                        // the timer is reset. Otherwise the game-over path runs.
                        if (dyingtimepassed > (animator.CurrentAnimation.Ref.MaxDuration * 1000f) && CurrentCheckPoint != null)
                        {
                            CurrentCheckPoint.Respawn();

                            if (CurrentCheckPoint.canRespawn)
                            {
                                dying = false;
                                transform.Ref.Position = CurrentCheckPoint.getPosition();
                                // Restores the health stored in playerStartingHealth rather than
                                // the current property value. That value is captured when the UI
                                // model is first set up in Update.
                                playerHealth.Value = playerStartingHealth;

                                if (UIModel != null)
                                {
                                    UIModel.setPlayerHealth((int)playerHealth.Value);
                                }

                                dyingtimepassed = 0.0;
                            }
                            else
                            {
                                // GameOver receives an empty message and the collectable tables.
                                // Nothing happens if the scene has no GenericGameLifeCycle.
                                var maybeGameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                                if (maybeGameLifeCycle != null)
                                {
                                    maybeGameLifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                                }
                            }
                        }
                        else if (dyingtimepassed > (animator.CurrentAnimation.Ref.MaxDuration * 1000f))
                        {
                            // With no checkpoint touched, death ends the game once the animation
                            // time has passed.
                            var maybeGameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (maybeGameLifeCycle != null)
                            {
                                maybeGameLifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                            }
                        }
                    }
                }
                {
                    // The four direction checks run in the order left, right, up, down and are
                    // independent. If two are held, the last one checked sets the facing, and the
                    // speed is increased once for each held direction.
                    IInputSystem input = systemProvider.GetSystem<IInputSystem>();

                    // Left is the Left key or a negative "Joystick X" axis. It is ignored during a
                    // melee attack or while dying.
                    if (input.RawKeyboard.Check(Keys.Left) || input.Mapping.GetAxisMap("Joystick X").GetAxisValue() < 0)
                    {
                        if (!meleeAttacking && !dying)
                        {
                            movementInputReleased = false;

                            // Example: with accel 5 at 60 frames per second, the speed grows by
                            // about 0.083 per frame until the move speed cap is reached.
                            currentVelocity += accelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds;

                            if (currentVelocity >= moveSpeedProperty.Value)
                            {
                                currentVelocity = moveSpeedProperty.Value;
                            }
                            // Each direction starts its own movement animation. The same call
                            // repeats every frame the key is held.
                            animator.StartAnimation(moveLeftAnimationProperty.Value.Ref, false, true, false, false, false);

                            movementAnimating = true;

                            facingDirection = new Vector2(-1, 0);
                        }
                    }
                    if (input.RawKeyboard.Check(Keys.Right) || input.Mapping.GetAxisMap("Joystick X").GetAxisValue() > 0)
                    {

                        if (!meleeAttacking && !dying)
                        {
                            movementInputReleased = false;

                            currentVelocity += accelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds;

                            if (currentVelocity >= moveSpeedProperty.Value)
                            {
                                currentVelocity = moveSpeedProperty.Value;
                            }
                            animator.StartAnimation(moveRightAnimationProperty.Value.Ref, false, true, false, false, false);

                            movementAnimating = true;

                            facingDirection = new Vector2(1, 0);
                        }
                    }
                    // Up maps to a positive "Joystick Y" and to a facing of (0, 1). Down below
                    // uses the negative axis and (0, -1).
                    if (input.RawKeyboard.Check(Keys.Up) || input.Mapping.GetAxisMap("Joystick Y").GetAxisValue() > 0)

                    {
                        if (!meleeAttacking && !dying)
                        {
                            movementInputReleased = false;

                            currentVelocity += accelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds;

                            if (currentVelocity >= moveSpeedProperty.Value)
                            {
                                currentVelocity = moveSpeedProperty.Value;
                            }
                            animator.StartAnimation(moveUpAnimationProperty.Value.Ref, false, true, false, false, false);

                            movementAnimating = true;

                            facingDirection = new Vector2(0, 1);
                        }
                    }
                    if (input.RawKeyboard.Check(Keys.Down) || input.Mapping.GetAxisMap("Joystick Y").GetAxisValue() < 0)

                    {
                        if (!meleeAttacking && !dying)
                        {
                            movementInputReleased = false;

                            currentVelocity += accelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds;

                            if (currentVelocity >= moveSpeedProperty.Value)
                            {
                                currentVelocity = moveSpeedProperty.Value;
                            }
                            animator.StartAnimation(moveDownAnimationProperty.Value.Ref, false, true, false, false, false);

                            movementAnimating = true;

                            facingDirection = new Vector2(0, -1);
                        }
                    }

                    // Movement counts as released when any arrow key was released this frame, or
                    // when both joystick axes read exactly 0. A dying player is not affected.
                    if (input.RawKeyboard.Released(Keys.Left) ||
                        input.RawKeyboard.Released(Keys.Right) ||
                        input.RawKeyboard.Released(Keys.Up) ||
                        input.RawKeyboard.Released(Keys.Down)
                        || (input.Mapping.GetAxisMap("Joystick Y").GetAxisValue() == 0 &&
                        input.Mapping.GetAxisMap("Joystick X").GetAxisValue() == 0))
                    {
                        if (!dying)
                        {
                            movementInputReleased = true;
                            movementAnimating = false;
                        }
                    }


                    // Deceleration runs only after release. Example: a speed of 1 with decel 10 at
                    // 60 frames per second drops by about 0.167 per frame and is clamped to 0 on
                    // the sixth frame.
                    if (movementInputReleased)
                    {
                        if (currentVelocity > 0f)
                        {
                            currentVelocity -= decelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds;
                        }
                        if (currentVelocity < 0f)
                        {
                            currentVelocity = 0f;
                        }
                    }



                    // Melee starts on a "PGDA" press, or while Right Ctrl is held and the player
                    // is not dying, once the cooldown has passed. It only sets flags. Damage comes
                    // from collisions while attacking is true.
                    if ((input.Mapping.GetButton("PGDA").Pressed() && timePassed > nextFire) ||
                        (input.RawKeyboard.Check(Keys.RightControl) && timePassed > nextFire && !dying))
                    {
                        // Example: at a timePassed of 2000 with an attack speed of 1, the next
                        // attack is allowed after 3000.
                        nextFire = timePassed + (attackSpeedProperty.Value * 1000f);
                        attackAnimationTimePassed = 0f;

                        attacking = true;
                        meleeAttacking = true;
                        rangedAttack = false;
                    }
                    // Ranged attacks use "PGDB" or Space and share the melee cooldown. The
                    // cooldown is spent even when no projectile prefab is set.
                    if ((input.Mapping.GetButton("PGDB").Pressed() && timePassed > nextFire) ||
                        (input.RawKeyboard.Check(Keys.Space) && timePassed > nextFire && !dying))

                    {
                        nextFire = timePassed + (attackSpeedProperty.Value * 1000f);
                        attackAnimationTimePassed = 0f;

                        // Fires only when a projectile prefab is assigned. shootProjectile then
                        // sets the attacking flags.
                        if (projectileObject != null && projectileObject.Value != null && projectileObject.Value.Ref != null)
                        {
                            shootProjectile(facingDirection);
                        }
                    }

                    // Covers both attack kinds. A melee lunge moves the player along
                    // facingDirection at full move speed, ignoring currentVelocity.
                    if (attacking && !dying)
                    {
                        if (!rangedAttack)
                        {
                            rigidBody.Velocity = new Vector3(facingDirection.X, facingDirection.Y, 0) * moveSpeedProperty.Value;
                        }
                        attackAnimationTimePassed += (float)time.ElapsedGameTime.TotalMilliseconds;

                        // If a left attack animation is assigned, it picks the directional attack
                        // animation by facing. Otherwise it plays the right-facing one once.
                        // Ranged attacks use the same animations.
                        if (meleeAttackLeftAnimationProperty != null)
                        {
                            if (meleeAttackLeftAnimationProperty.Value != null &&
                                meleeAttackLeftAnimationProperty.Value.Ref != null)
                            {
                                attackAnimating = true;
                                if (facingDirection == new Vector2(1f, 0f))
                                {
                                    animator.StartAnimation(meleeAttackAnimationProperty.Value.Ref, false, false, true, false, false);
                                }
                                if (facingDirection == new Vector2(-1, 0))
                                {
                                    animator.StartAnimation(meleeAttackLeftAnimationProperty.Value.Ref, false, false, true, false, false);
                                }
                                if (facingDirection == new Vector2(0, -1f))
                                {
                                    animator.StartAnimation(meleeAttackDownAnimationProperty.Value.Ref, false, false, true, false, false);
                                }
                                if (facingDirection == new Vector2(0, 1f))
                                {
                                    animator.StartAnimation(meleeAttackTopAnimationProperty.Value.Ref, false, false, true, false, false);
                                }
                            }
                        }
                        else
                        {
                            if (!attackAnimating)
                            {
                                animator.StartAnimation(meleeAttackAnimationProperty.Value.Ref, false, false, false, false, false);
                                attackAnimating = true;
                            }
                        }

                        // The attack ends when the running animation's length has passed. Example:
                        // a MaxDuration of 0.4 s ends it after more than 400 ms, clearing the
                        // flags, zeroing speed and playing the melee sound.
                        if (attackAnimationTimePassed > animator.CurrentAnimation.Ref.MaxDuration * 1000f)
                        {

                            attackAnimating = false;
                            attacking = false;
                            meleeAttacking = false;
                            currentVelocity = 0;

                            if (meleeSound != null && meleeSound.Value != null && meleeSound.Value.ReferenceIsValid)
                            {
                                systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(meleeSound.Value.Ref, false, false);
                            }
                        }
                    }
                    else if (!movementAnimating && !attacking && !dying)
                    {
                        // When idle, it plays the idle animation for the current facing. Down uses
                        // the general idle animation, and a missing idle animation falls back to
                        // that direction's movement animation.
                        if (facingDirection == new Vector2(1, 0) && idleRightAnimationProperty != null)
                        {
                            if (idleRightAnimationProperty.Value != null && !dying)
                            {
                                if (idleRightAnimationProperty.Value.Ref != null)
                                {
                                    animator.StartAnimation(idleRightAnimationProperty.Value.Ref, false, true, false, false, false);
                                }
                            }
                            else
                            {
                                animator.StartAnimation(moveRightAnimationProperty.Value.Ref, false, false, true, false, false);
                            }
                        }

                        if (facingDirection == new Vector2(-1, 0) && idleLeftAnimationProperty != null && !dying)
                        {
                            if (idleLeftAnimationProperty.Value != null)
                            {
                                if (idleLeftAnimationProperty.Value.Ref != null)
                                {
                                    animator.StartAnimation(idleLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                                }
                            }
                            else
                            {
                                animator.StartAnimation(moveLeftAnimationProperty.Value.Ref, false, false, true, false, false);
                            }
                        }

                        if (facingDirection == new Vector2(0, -1) && idleAnimationProperty != null && !dying)
                        {
                            if (idleAnimationProperty.Value != null)
                            {
                                if (idleAnimationProperty.Value.Ref != null)
                                {
                                    animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
                                }
                            }
                            else
                            {
                                animator.StartAnimation(moveDownAnimationProperty.Value.Ref, false, false, true, false, false);
                            }
                        }


                        if (facingDirection == new Vector2(0, 1) && idleUpAnimationProperty != null && !dying)
                        {
                            if (idleUpAnimationProperty.Value != null)
                            {
                                if (idleUpAnimationProperty.Value.Ref != null)
                                {
                                    animator.StartAnimation(idleUpAnimationProperty.Value.Ref, false, true, false, false, false);
                                }
                            }
                            else
                            {
                                animator.StartAnimation(moveUpAnimationProperty.Value.Ref, false, false, true, false, false);
                            }
                        }

                    }

                    // The normal velocity write. Skipping it while hurt keeps getHit's knockback
                    // velocity, and skipping it during melee keeps the lunge velocity.
                    if (!takingDamage && !meleeAttacking)
                    {
                        rigidBody.Velocity = new Vector3(facingDirection.X, facingDirection.Y, 0) * currentVelocity;
                    }

                    // The hurt state lasts just over 350 ms of game time, and then normal movement
                    // velocity resumes.
                    if (takingDamage)
                    {
                        takingDamageCounter += (float)time.ElapsedGameTime.TotalMilliseconds;

                        if (takingDamageCounter > 350)
                        {
                            takingDamage = false;
                            takingDamageCounter = 0.0f;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Applies damage and knockback unless the player is already hurt, so repeated hits within
        /// the 350 ms window are ignored.
        /// </summary>
        public void getHit(int damage, float knockAmount, Vector3 direction)
        {
            if (!takingDamage)
            {
                playerHealth.Value -= damage;
                if (UIModel != null)
                {
                    UIModel.setPlayerHealth((int)playerHealth.Value);
                }

                takingDamage = true;

                // Only the X and Y of the direction are used. Example: direction (0.6, 0.8, 0.3)
                // with knockAmount 5 gives a velocity of (3, 4, 0).
                Vector3 Knockback = new Vector3(direction.X, direction.Y, 0);
                EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = Knockback * knockAmount;
            }
        }



        /// <summary>
        /// Instantiates the projectile prefab through the asset cache, positions it beside the
        /// player, sets its heading and damage, and adds it to the scene.
        /// </summary>
        private void shootProjectile(Vector2 direction)
        {
            if (projectileObject != null && projectileObject.Value != null)
            {
                var myPrefab = projectileObject.Value;
                var returnedPrefab = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(myPrefab.Ref);
                // Gets an entity handle for the new instance from the asset cache of the wrapped
                // object's own system provider.
                var missle = returnedPrefab.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(returnedPrefab.WrappedObject.BaseRef) as ObjectHandle<EntityBase>;

                // The spawn offset uses the facingDirection field, while the heading uses the
                // parameter, and the only call passes facingDirection. Example: a player at (2, 3)
                // facing left spawns it at (1.15, 3); facing up spawns it at (2.15, 4).
                missle.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X + (facingDirection.X + 0.15f), EntityHandle.Ref.Transform.Ref.Position.Y + facingDirection.Y, 0);

                var propRef = missle.Ref.GetComponent<CProjectile>();

                if (propRef != null)
                {
                    propRef.Ref.CurrentDirection = direction;
                    // Marks the projectile as the player's own, so the player's collision handler
                    // does not take damage from it.
                    propRef.Ref.originatedFromPlayer = true;
                    missle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<float>("Missile Damage", false).Value += bulletDamageBoost;
                }

                // Sets the ranged-attack flags so Update plays the attack animation without a
                // lunge and clears them when it ends.
                attacking = true;
                rangedAttack = true;
                EntityHandle.Ref.ParentScene.Ref.AddEntity(missle);

            }
        }

        /// <summary>
        /// Returns the world position times 100, matching the 100-unit NPC range in Update.
        /// Example: (1.5, -2) becomes (150, -200). Before the transform is cached, it returns (100,
        /// 100).
        /// </summary>
        public Vector2 getPosition()
        {
            if (transform != null)
            {
                return new Vector2(transform.Ref.Position.X * 100, transform.Ref.Position.Y * 100);

            }

            return new Vector2(100, 100);
        }

        /// <summary>
        /// Returns the melee damage property's value. attack() uses it for its melee entity.
        /// </summary>
        public float getDamage()
        {
            return (float)meleeAttackDamage.Value;
        }
        /// <summary>
        /// Rounds health up, so 0.2 reports as 1. Returns 1 before the health property is cached.
        /// </summary>
        public float getHealth()
        {
            if (playerHealth != null)
            {
                return (float)Math.Ceiling(playerHealth.Value);
            }

            return 1f;
        }

        /// <summary>
        /// Uses the texture of the first frame of the NPC's portrait animation, which therefore
        /// needs at least one frame. Returns null with no NPC or no portrait.
        /// </summary>
        public ObjectHandle<STexture> getCurrentNPCIcon()
        {
            if (CurrentNPC != null)
            {
                var animProp = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;
                if (animProp != null)
                {
                    return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<STexture>(animProp.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceAtlas.Texture.Ref);
                }

            }

            return null;
        }

        /// <summary>
        /// The source rectangle of that same first portrait frame. It is an empty rectangle when
        /// there is no NPC or portrait.
        /// </summary>
        public Rectangle getCurrentNPCIconSourceRect()
        {
            if (CurrentNPC != null)
            {
                var animProp = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;
                if (animProp != null)
                {
                    return animProp.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceRectangle;
                }

            }

            return new Rectangle(0, 0, 0, 0);

        }

        /// <summary>
        /// Returns the NPC's text property and stores it in NPCText. If the NPC behavior or its
        /// text property is missing, a fixed fallback message is returned.
        /// </summary>
        public string getCurrentNPCText()
        {
            if (CurrentNPC != null)
            {
                var npcRef = CurrentNPC.GetComponent<CNPCBehavior>();

                if (npcRef != null && npcRef.Ref != null && npcRef.Ref.NPCTextProperty != null)
                {
                    NPCText = npcRef.Ref.NPCTextProperty.Value;
                    return NPCText;

                }
            }
            return "Something is broken if you could tell devcontact in the discord server that this happened that would be so nice.";
        }


        /// <summary>
        /// Holds the last NPC text that getCurrentNPCText returned.
        /// </summary>
        private string NPCText = "No text";



        /// <summary>
        /// Starts the per-frame logic by setting gameRunning.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }

        /// <summary>
        /// Stops the per-frame logic. Accumulated timers and state are left as they are.
        /// </summary>
        public void LevelEnd()
        {
            gameRunning = false;
        }

        //
        // Summary:
        //     A method that handles the main attack of the player
        //
        // Parameters:
        //   None
        private ObjectHandle<CMeleeAttack> attack()
        {
            // Builds a temporary melee entity one unit in front of the player and returns its
            // CMeleeAttack component.
            var specSystem = systemProvider.GetSystem<IFilePathSystem>();
            var assetSystem = systemProvider.GetSystem<IAssetCacheSystem>();

            EntityBase attackEntity = new EntityBase("Melee", systemProvider);
            attackEntity.AddComponent(new CTransform(systemProvider));
            attackEntity.Transform.Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X + facingDirection.X, EntityHandle.Ref.Transform.Ref.Position.Y + facingDirection.Y, 0);
            CPropertyBag propertyBag = new CPropertyBag(systemProvider);
            attackEntity.AddComponent(propertyBag);
            CRigidBody rigidBody = new CRigidBody(0, 0, systemProvider);
            attackEntity.AddComponent(rigidBody);
            // A 1 by 1 trigger box centred on the entity, from (-0.5, 0.5) to (0.5, -0.5).
            CRectangleCollider collider = new CRectangleCollider(new Vector2(-.5f, .5f), new Vector2(.5f, -.5f), systemProvider);
            attackEntity.AddComponent(collider);
            collider.IsTrigger = true;
            attacking = true;
            attackEntity.AddComponent(new CMeleeAttack(systemProvider));
            attackEntity.GetComponent<CMeleeAttack>().Ref.CurrentDirection = facingDirection;
            attackEntity.GetComponent<CMeleeAttack>().Ref.Damage = getDamage();
            // Gives the melee attack the player's own CMazePlayer handle, along with the facing
            // and current damage.
            attackEntity.GetComponent<CMeleeAttack>().Ref.setPlayer(EntityHandle.Ref.GetComponent<CMazePlayer>());
            // The entity is registered through the asset cache to get a handle, and that handle is
            // added to the scene.
            EntityHandle.Ref.ParentScene.Ref.AddEntity(assetSystem.RequestHandleForAsset(attackEntity));

            if (meleeSound != null && meleeSound.Value != null && meleeSound.Value.ReferenceIsValid)
            {
                systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(meleeSound.Value.Ref, false, false);
            }

            return attackEntity.GetComponent<CMeleeAttack>();
        }

        /// <summary>
        /// Each component check below is independent and runs in order, so an entity with several
        /// matching components triggers every matching branch in one call.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            try
            {
                if (EntityHandle != null && EntityHandle.Ref != null)
                {
                    // CTopDownMonster contact flags the monster as attacking. A player attack
                    // hurts it with the facing as knock direction, and during its damage frame the
                    // player takes its damage and knockback along the contact normal.
                    ObjectHandle<CTopDownMonster> Maybem = e.CollidedEntity.GetComponent<CTopDownMonster>();
                    if (Maybem != null && Maybem.ReferenceIsValid)
                    {
                        Maybem.Ref.attacking = true;
                        if (attacking)
                        {
                            Maybem.Ref.getHit((int)meleeAttackDamage.Value, new Vector3(facingDirection.X, facingDirection.Y, 0));
                        }

                        if (Maybem.Ref.attackDamageFrame)
                        {
                            float damageffs = Maybem.Ref.getDamage();
                            getHit((int)damageffs, Maybem.Ref.getKnockback(), e.ContactInformation.ContactNormal);
                        }

                    }

                    // For a TopDownRPGMonster that is not dying, its damage is subtracted
                    // directly, without knockback or the takingDamage check. A player attack hurts
                    // it back.
                    ObjectHandle<TopDownRPGMonster> Maybem2 = e.CollidedEntity.GetComponent<TopDownRPGMonster>();
                    if (Maybem2 != null && Maybem2.ReferenceIsValid && !Maybem2.Ref.dying)
                    {
                        if (Maybem2.Ref.actuallydamageplayer)
                        {
                            float damageffs = Maybem2.Ref.getDamage();
                            playerHealth.Value -= damageffs;
                            if (UIModel != null)
                            {
                                UIModel.setPlayerHealth((int)playerHealth.Value);
                            }
                        }

                        if (attacking)
                        {
                            Maybem2.Ref.getHit((int)meleeAttackDamage.Value);
                        }

                    }
                    // A charging TopDownChargingMonster deals damage and sets takingDamage. The
                    // player can hurt it only when it is not charging.
                    ObjectHandle<TopDownObjects.TopDownChargingMonster> Maybem3 = e.CollidedEntity.GetComponent<TopDownObjects.TopDownChargingMonster>();
                    if (Maybem3 != null && Maybem3.ReferenceIsValid && !Maybem3.Ref.dying)
                    {
                        if (Maybem3.Ref.charging)
                        {
                            float damageffs = Maybem3.Ref.getDamage();
                            playerHealth.Value -= damageffs;
                            takingDamage = true;

                            if (UIModel != null)
                            {
                                UIModel.setPlayerHealth((int)playerHealth.Value);
                            }

                        }

                        if (attacking && !Maybem3.Ref.charging)
                        {
                            Maybem3.Ref.getHit((int)meleeAttackDamage.Value);
                        }

                    }
                    // A TopDownFlyingMonster can be hit only while the player attacks and it is
                    // neither dying nor diving. It never damages the player here.
                    ObjectHandle<TopDownObjects.TopDownFlyingMonster> Maybem4 = e.CollidedEntity.GetComponent<TopDownObjects.TopDownFlyingMonster>();


                    if (Maybem4 != null && Maybem4.Ref != null && !Maybem4.Ref.dying && attacking && !Maybem4.Ref.diving)
                    {
                        Maybem4.Ref.getHit((int)meleeAttackDamage.Value);
                    }
                    // Collectables are counted by their parent prefab's asset id, so every
                    // instance of one prefab shares a counter. The dying check stops a collectable
                    // from being counted again while its death animation plays.
                    ObjectHandle<CCollectable> Maybe2 = e.CollidedEntity.GetComponent<CCollectable>();
                    if (Maybe2 != null && Maybe2.ReferenceIsValid)
                    {
                        Scene nextScene = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;

                        CCollectable CollectableRef = Maybe2.Ref.ParentTwinPrefabInstance.BaseRef as CCollectable;

                        if(!Maybe2.Ref.dying)
                        {
                            ulong currentCollectable = CollectableRef.SerializedAssetId;

                            if (collectablesCollected.ContainsKey(currentCollectable))
                            {
                                collectablesCollected[currentCollectable]++;
                            } else
                            {
                                collectablesCollected[currentCollectable] = 1;
                            }

                            // Only the first collectable of each prefab id stores a handle, so the
                            // table holds one entry per kind.
                            if (!allCollectables.ContainsKey(currentCollectable))
                            {
                                allCollectables[currentCollectable] = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CCollectable>(CollectableRef);
                            }


                            Maybe2.Ref.startDeathAnimation();

                            if (UIModel != null)
                            {
                                // Adds the collectable's value to the UI money total, which money
                                // doors spend.
                                UIModel.addMoney(Maybe2.Ref.getValue());
                            }
                        }

                    }
                    // NPC contact sets the touching flags and current NPC. Update then shows the
                    // panel and hides it once the player is out of range.
                    ObjectHandle<CNPCBehavior> Maybe = e.CollidedEntity.GetComponent<CNPCBehavior>();
                    if (Maybe != null && Maybe.ReferenceIsValid)
                    {
                        touchingNPC = true;
                        CurrentNPC = e.CollidedEntity;
                        Maybe.Ref.touchingPlayer = true;
                    }
                    // A door with a collectable value above 0 is a money door. Example: a value of
                    // 10 with 12 money opens it and leaves 2, while 8 money leaves it shut.
                    ObjectHandle<CDoorBehavior> maybeDoor = e.CollidedEntity.GetComponent<CDoorBehavior>();
                    if (maybeDoor != null && maybeDoor.ReferenceIsValid && maybeDoor.Ref.getCollectableValue() > 0)
                    {
                        if (!maybeDoor.Ref.open && UIModel != null && UIModel.getMoney() >= maybeDoor.Ref.getCollectableValue())
                        {
                            UIModel.useMoney(maybeDoor.Ref.getCollectableValue());
                            maybeDoor.Ref.openDoor();
                        }
                    }
                    else if (maybeDoor != null && maybeDoor.ReferenceIsValid && !maybeDoor.Ref.open)
                    {
                        // Other closed doors open with a matching held key through OpenWithKey, or
                        // else by spending one generic key from the UI count.
                        if (maybeDoor.Ref.CheckForKey())
                        {
                            maybeDoor.Ref.OpenWithKey(ObjectsHeld);
                        }
                        else if (UIModel != null && UIModel.getKeysNumber() > 0)
                        {
                            if (UIModel != null)
                            {
                                UIModel.useKey();
                            }
                            maybeDoor.Ref.openDoor();
                        }

                    }


                    // A key pickup adds to inventory_keys, to the ObjectsHeld count for its prefab
                    // id and to the UI key count, then starts its death animation.
                    var maybeKey = e.CollidedEntity.GetComponent<CKeyBehavior>();
                    if (maybeKey != null && maybeKey.ReferenceIsValid && !maybeKey.Ref.dying)
                    {
                        inventory_keys++;

                        CKeyBehavior keyRef = maybeKey.Ref.ParentTwinPrefabInstance.BaseRef as CKeyBehavior;
                        ulong currentKey = keyRef.SerializedAssetId;
                        if(!ObjectsHeld.ContainsKey(currentKey))
                        {
                            ObjectsHeld.Add(currentKey, 0);
                        }

                        ObjectsHeld[currentKey] += 1;
                        if (UIModel != null)
                        {
                            UIModel.addKeyUI();
                        }

                        maybeKey.Ref.startDeathAnimation();
                    }

                    // Raises current health only. playerStartingHealth, which respawn restores, is
                    // unchanged.
                    var maybeHealthUpgrade = e.CollidedEntity.GetComponent<CMaxHealthUpgrade>();
                    if (maybeHealthUpgrade != null && maybeHealthUpgrade.ReferenceIsValid && !maybeHealthUpgrade.Ref.dying)
                    {
                        playerHealth.Value += maybeHealthUpgrade.Ref.getHealthValueUpgrade();
                        if (UIModel != null)
                        {
                            UIModel.setPlayerHealth((int)playerHealth.Value);
                        }
                        maybeHealthUpgrade.Ref.startDeathAnimation();
                    }

                    // Replaces the projectile prefab when the swapper offers one. The attack
                    // interval is always replaced, and it also sets the melee cooldown.
                    var maybeProjectileSwapper = e.CollidedEntity.GetComponent<CProjectileSwapper>();
                    if (maybeProjectileSwapper != null && maybeProjectileSwapper.ReferenceIsValid && !maybeProjectileSwapper.Ref.dying)
                    {
                        if (maybeProjectileSwapper.Ref.getNewProjectile() != null)
                        {
                            projectileObject.Value = maybeProjectileSwapper.Ref.getNewProjectile();
                        }

                        attackSpeedProperty.Value = maybeProjectileSwapper.Ref.getNewAttackInterval();

                        maybeProjectileSwapper.Ref.startDeathAnimation();
                    }

                    // Enemy projectiles subtract their damage unless the player is already hurt.
                    // This branch does not set takingDamage.
                    var maybeMissle = e.CollidedEntity.GetComponent<CProjectile>();
                    if (maybeMissle != null && maybeMissle.ReferenceIsValid && !maybeMissle.Ref.originatedFromPlayer && !takingDamage)
                    {
                        float damageffs = maybeMissle.Ref.getDamage();
                        playerHealth.Value -= damageffs;
                        if (UIModel != null)
                        {
                            UIModel.setPlayerHealth((int)playerHealth.Value);
                        }
                    }

                    // Tells a puzzle block that the player is touching it.
                    var maybeTile = e.CollidedEntity.GetComponent<CPuzzleBlockBehavior>();
                    if (maybeTile != null && maybeTile.ReferenceIsValid)
                    {
                        maybeTile.Ref.touchingPlayer = true;
                    }

                    // Raises the move speed cap, which also speeds up the melee lunge.
                    var maybeSpDamBoost = e.CollidedEntity.GetComponent<CSpeedUpgrade>();
                    if (maybeSpDamBoost != null && maybeSpDamBoost.ReferenceIsValid && !maybeSpDamBoost.Ref.dying)
                    {

                        moveSpeedProperty.Value += maybeSpDamBoost.Ref.getSpeedUpgradeValue();

                        maybeSpDamBoost.Ref.startDeathAnimation();
                    }

                    // Raises melee damage only. Projectile damage comes from each projectile's own
                    // property plus bulletDamageBoost.
                    var maybePwrDamBoost = e.CollidedEntity.GetComponent<CDamagePowerup>();
                    if (maybePwrDamBoost != null && maybePwrDamBoost.ReferenceIsValid && !maybePwrDamBoost.Ref.dying)
                    {

                        meleeAttackDamage.Value += maybePwrDamBoost.Ref.getDamageUpgradeValue();

                        maybePwrDamBoost.Ref.startDeathAnimation();
                    }


                    // Spikes end the game at once with the message "Spiked" when no checkpoint is
                    // set. With a checkpoint, health is set to 0, so Update's death path respawns
                    // the player there.
                    var maybeSpike = e.CollidedEntity.GetComponent<CSpike>();
                    if (maybeSpike != null && maybeSpike.ReferenceIsValid)
                    {
                        var maybeGameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                        if (maybeGameLifeCycle == null)
                        {
                            cb.LogCritical("Can't find {0} so can't end game due to spiked", nameof(GenericGameLifeCycle));
                        }
                        else if (CurrentCheckPoint == null)
                        {
                            maybeGameLifeCycle.Ref.GameOver("Spiked", allCollectables, collectablesCollected);
                        }else if(CurrentCheckPoint != null)
                        {
                            playerHealth.Value = 0.0f;
                        }
                    }

                    // This pickup starts its death animation at the player's X and Y, then removes
                    // the player entity from the scene and force-unloads this component. The
                    // checks after it in this call still run.
                    var maybePlayerCollectable = e.CollidedEntity.GetComponent<CRemovePlayerCollectable>();
                    if (maybePlayerCollectable != null && maybePlayerCollectable.ReferenceIsValid && !maybePlayerCollectable.Ref.dying)
                    {
                        maybePlayerCollectable.Ref.startDeathAnimation(new Vector2(transform.Ref.Position.X, transform.Ref.Position.Y));
                        
                        EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                        systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                    }

                    var maybeFinish = e.CollidedEntity.GetComponent<CFinishLine>();
                    if (maybeFinish != null && maybeFinish.ReferenceIsValid && maybeFinish.Ref.sceneToLoadProperty != null)
                    {
                        ulong sceneToLoad = maybeFinish.Ref.sceneToLoadProperty.Value;
                        // A scene id of 0 ends the game with the finish line's end text, or "You
                        // win!" when that text is empty or unset.
                        if(sceneToLoad == 0)
                        {
                            string toTell = "You win!";
                            if (maybeFinish.Ref.endGameTextProperty != null)
                            {
                                if (maybeFinish.Ref.endGameTextProperty.Value != null && maybeFinish.Ref.endGameTextProperty.Value != "")
                                {
                                    toTell = maybeFinish.Ref.endGameTextProperty.Value;
                                }
                            }

                            var maybeGameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (maybeGameLifeCycle == null)
                            {
                                cb.LogCritical("Can't find {0} so can't end game due to finish line", nameof(GenericGameLifeCycle));
                            } else
                            {
                                maybeGameLifeCycle.Ref.GameOver(toTell, allCollectables, collectablesCollected);
                            }
                        }
                    }

                    // The last checkpoint touched becomes the respawn point and is marked
                    // activated.
                    var checker = e.CollidedEntity.GetComponent<CCheckPoint>();
                    if (checker != null && checker.ReferenceIsValid)
                    {

                        CurrentCheckPoint = checker.Ref;
                        checker.Ref.activated = true;

                    }

                    // A quest object that is not dying adds to questItemCount and to the
                    // ObjectsHeld count for its prefab id, and the UI shows that id's count.
                    var maybeQuestKey = e.CollidedEntity.GetComponent<QuestObject>();
                    if (maybeQuestKey != null && maybeQuestKey.ReferenceIsValid)
                    {

                        if (!maybeQuestKey.Ref.dying)
                        {
                            questItemCount++;
                            QuestObject collectedRef = maybeQuestKey.Ref.ParentTwinPrefabInstance.BaseRef as QuestObject;

                            ulong currentKey = collectedRef.SerializedAssetId;
                            {
                                if (!ObjectsHeld.ContainsKey(currentKey))
                                {
                                    ObjectsHeld.Add(currentKey, 0);
                                }

                                ObjectsHeld[currentKey] += 1;
                                if (UIModel != null)
                                {
                                    UIModel.setQuestObjectsNumber(ObjectsHeld[currentKey]);
                                }
                            }
                            

                            maybeQuestKey.Ref.startDeathAnimation();
                        }

                        // The quest completion check runs on any quest object contact, even a
                        // dying one. Example: an NPC needing 3, with the player holding 2, marks
                        // the quest finished when the third is collected.
                        if (CurrentQuestNPC != null)
                        {
                            var npcNumberQuestObject = CurrentQuestNPC.GetComponent<CPropertyBag>().Ref.GetProperty<int>("Number of Quest Objects", false).Value;

                            if (questItemCount >= npcNumberQuestObject)
                            {
                                if(CurrentQuestNPC.GetComponent<CQuestNPC>().Ref != null)
                                {
                                    CurrentQuestNPC.GetComponent<CQuestNPC>().Ref.questFinished = true;
                                }
                            }
                        }
                    }


                    // This is set after the quest check above, so only quest NPCs touched in
                    // earlier contacts are checked. Items gathered before meeting the NPC still
                    // count.
                    var maybeQuestNPC = e.CollidedEntity.GetComponent<CQuestNPC>();
                    if (maybeQuestNPC != null && maybeQuestNPC.ReferenceIsValid)
                    {
                        CurrentQuestNPC = e.CollidedEntity;
                    }


                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
