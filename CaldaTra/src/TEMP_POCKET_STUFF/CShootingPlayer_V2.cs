/*
 * Drives a side-scrolling player entity. It registers its tunable values in the entity's property
 * bag. While the level runs, each frame it reads input, turns it into horizontal speed, ground and
 * air jumps, projectile shots and an animation choice, then handles death, respawn and falling
 * below the tile layer. A collision handler attached to the entity's collider reacts to each kind
 * of object touched, such as tiles, enemies, pickups, doors, keys, checkpoints, NPCs, quest items
 * and the finish line. It shares plain fields such as grounded, jumping, takingDamage and the
 * health property with Update, so what it sets is read on the next Update pass. Update does
 * nothing until LevelStart sets gameRunning, and nothing again after LevelEnd clears it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// Implements the game-state handler through LevelStart and LevelEnd, which gate the whole
    /// Update body. The fields below hold cached property handles, per-frame input flags and the
    /// jump, damage and death state that Update and the collision handler both read and write.
    /// </summary>
    public class CShootingPlayer_V2 : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        /// <summary>
        /// Each constant is the key a value is created under in the entity's property bag. The same
        /// string is used for CreateProperty, the friendly-name, category and tooltip maps, and
        /// GetProperty, so every use of a key must match exactly or the handle fetched will not be
        /// the property created.
        /// </summary>
        public const string PropertyBagNameMoveSpeed = "CShootPlayer2Move Speed";
        public const string PropertyBagNameRunningAnimation = "CShootPlayer2 Run Animation";
        public const string PropertyBagNameRunningLeftAnimation = "CShootPlayer2 Run Left Animation";
        public const string PropertyBagNameJumpingAnimation = "CShootPlayer2 Jump Animation";
        public const string PropertyBagNameIdleAnimation = "CShootPlayer2 Idle Animation";
        public const string PropertyBagNameNumberOfAirJumps = "CShootPlayer2 Air Jumps";
        public const string PropertyBagNameMonsterKnockback = "CShootPlayer2 Boost Height";
        public const string PropertyBagNameJumpHeight = "CShootPlayer2 Jump Height";
        public const string PropertyBagNameShootAnimation = "CShootPlayer2 Shoot Animation";
        public const string PropertyBagNameShootLeftAnimation = "CShootPlayer2 ShootLeft Animation";
        public const string PropertyBagNamePlayerHealth = "CShootPlayer2 Health";
        public const string PorpertyBagNamePlayerAttackSpeed = "CShootPlayer2 Attack Speed";
        public const string PorpertyBagNameProjectileObject = "CShootingPlayerProjectTileObjectProperty";
        public const string PropertyBagNameDeathAnimation = "CShootingPlayer2 DeathAnimation";
        public const string PropertyBagNameJumpingLeftAnimation = "CShootingPlyaer Jump Left Animation";
        /// <summary>
        /// Cached handle for the left-facing jump animation. It is used when a leftward jump starts
        /// and when the player turns left while airborne.
        /// </summary>
        Property<ObjectHandle<SpriteAnimation>> jumpLeftAnimationProperty;

        public const string PropertyBagNameIdleLeftAnimation = "CShootPlayer2 IdleLeft Animation";
        Property<ObjectHandle<SpriteAnimation>> idleLeftAnimationProperty;

        public const string PropertyBagNameJumpSound = "CShootingPlayer JumpSound";

        public const string PropertyBagNameGravityProperty = "CShootingPlayerMassProperty";
        /// <summary>
        /// Gravity value from the bag, -30 by default. It is pushed once, on the first running
        /// frame, into the scene's CForceAccumulatorAcceleration as the Y of its desired
        /// acceleration, so later changes to this property do not reach that component.
        /// </summary>
        public Property<float> gravityProperty { get; private set; }
        public const string PropertyBagNameAccelProperty = "CShootingPlayerAccelProperty";
        public const string PropertyBagNameDeccelProperty = "CShootingPlayerDeccelProperty";
        /// <summary>
        /// Set only by LevelStart and LevelEnd. While false, Update returns after the base call and
        /// none of the player logic runs.
        /// </summary>
        public bool gameRunning { get; private set; }
        /// <summary>
        /// Assigned only (1, 0) or (-1, 0) in this class. It picks left or right animations, is
        /// passed as the projectile's direction and offsets the projectile spawn point by one unit.
        /// </summary>
        Vector2 facingDirection = new Vector2(1, 0);
        ObjectHandle<C2DFollowingCamera> followingCamera;
        /// <summary>
        /// Sign of horizontal motion, assigned 1 or -1 here. It is multiplied with currentVolcity,
        /// which holds only a speed magnitude, to give the rigid body's X velocity.
        /// </summary>
        public float direction = 1;
        /// <summary>
        /// Entity's property bag. It is fetched once inside the guarded block of
        /// InitializePropertyBag.
        /// </summary>
        ObjectHandle<CPropertyBag> propBag;
        Property<float> moveSpeedProperty;
        Property<ObjectHandle<SpriteAnimation>> runAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> jumpAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> shootAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> shootLeftAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> runLeftAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;
        Property<ObjectHandle<AudioClip>> jumpAudioClip;
        Property<ObjectHandle<PrefabWrapper>> projectileObject;
        Property<int> numberOfAirJumpsProperty;
        Property<float> monsterKnockback;
        Property<float> playerJumpHeight;
        public Property<float> playerHealth;
        Property<float> fireRate;
        Property<float> accelProperty;
        Property<float> decelProperty;

        //jump and attack variables
        bool AInputPressed = false;
        /// <summary>
        /// Jump button state, recomputed each frame from the PGDA button or the Space key.
        /// </summary>
        bool BInputPressed = false;
        /// <summary>
        /// Shoot button state, from the PGDB button or the Right Control key. It is also cleared
        /// when a shot is fired.
        /// </summary>
        bool LeftInputPressed = false;
        /// <summary>
        /// Left and right flags are set from input near the start of Update and cleared at its end,
        /// so they only ever describe the current frame.
        /// </summary>
        bool RightInputPressed = false;
        /// <summary>
        /// One-time setup flags. The collision subscription and the first-frame setup are retried
        /// each frame until they succeed.
        /// </summary>
        bool collisionConfigured = false;
        bool propertyBagInitialized = false;
        bool startSetupDone = false;
        /// <summary>
        /// Jumps taken since last touching ground. A ground jump raises it to 1 and each air jump
        /// adds 1, and it is reset to 0 on any frame where grounded is true. A new jump is accepted
        /// only while it is at most the air-jump property. With 1 air jump, the ground jump makes
        /// it 1 (1 &lt;= 1 allows one air jump), the air jump makes it 2, and 2 &lt;= 1 refuses
        /// further jumps.
        /// </summary>
        int numberOfJumpsSinceLastGround = 0;
        bool moving = false;
        bool attacking = false;
        bool jumping = false;
        bool jumpAnimationStarted = false;
        bool airJumpAnimationStarted = false;
        /// <summary>
        /// Time of the next allowed shot, on the same millisecond clock as timePassed.
        /// </summary>
        float nextFire = 0f;
        /// <summary>
        /// Count of quest objects picked up, across all kinds, compared against the current quest
        /// NPC's required number.
        /// </summary>
        public int questItemCount = 0;

        bool noInput = true;
        /// <summary>
        /// Becomes true only when the jump button is released while grounded, and is cleared by a
        /// ground jump. Holding the button after landing therefore cannot start another ground
        /// jump.
        /// </summary>
        bool canJumpFromGround = true;

        //Interactions
        public Dictionary<ulong, int> ObjectsHeld = new Dictionary<ulong, int>();
        private int inventory_keys = 0;
        /// <summary>
        /// Set by the collision handler when an NPC is touched. Update clears it once the NPC is
        /// more than 100 position units away.
        /// </summary>
        public bool touchingNPC = false;
        /// <summary>
        /// Entity of the last NPC touched. The NPC panel's icon, source rectangle and text are read
        /// from it.
        /// </summary>
        public EntityBase CurrentNPC;
        /// <summary>
        /// Last entity with a CQuestNPC the player touched. Quest item pickups are checked against
        /// its required count.
        /// </summary>
        EntityBase CurrentQuestNPC;
        /// <summary>
        /// Last text read from an NPC, cached by getCurrentNPCText.
        /// </summary>
        string NPCText = "No text";
        ObjectHandle<STexture> NPCIcon;
        Rectangle NPCSourceRect;

        //timers
        float timePassed;
        /// <summary>
        /// Milliseconds since the last shot. It is compared with the current animation's length to
        /// end the attack animation.
        /// </summary>
        float attackAnimationTimePassed;
        /// <summary>
        /// Health as it was on the first running frame. Respawns restore this value, so health
        /// gained from upgrades is not kept after a respawn.
        /// </summary>
        float playerStartingHealth;

        //Momentum and Player Physics
        public float currentVolcity;

        //Powerups
        float bulletDamageBoost = 0f;

        //Tilemap
        ObjectHandle<CTileMapLayer> layerReference;

        /// <summary>
        /// Number of Collecables in all levels
        /// </summary>
        Dictionary<ulong, ObjectHandle<CCollectable>> allCollectables;

        /// <summary>
        /// From all the levels, how many collectables have been grabbed
        /// </summary>
        Dictionary<ulong, int> collectablesCollected;

        //Movement Physics and Animations
        ObjectHandle<CTransform> transform;
        public const string PropertyBagNameScaleProperty = "CDoombaScaleProperty";
        /// <summary>
        /// Uniform scale from the bag, applied to X and Y of the transform with a floor of 0.1.
        /// </summary>
        private Property<float> scaleProperty;
        /// <summary>
        /// Animator and rigid body are fetched again on every InitializePropertyBag call, not only
        /// the first.
        /// </summary>
        CSpriteAnimator animator;
        public CRigidBody rigidBody;

        /// <summary>
        /// While true, Update does not overwrite the rigid body's velocity, and most damage sources
        /// skip dealing damage. It is cleared 300 ms after being set by the counter below, or by
        /// the bounce timer.
        /// </summary>
        public bool takingDamage = false;
        /// <summary>
        /// Milliseconds spent in the current damage window.
        /// </summary>
        float takingDamageCounter;

        /// <summary>
        /// UI model, obtained lazily. Update returns early on every frame until it exists, so the
        /// player does not move or react before then.
        /// </summary>
        private GenericUIButtonOverlayModel UIModel;

        /// <summary>
        /// Makes the NPC panel be filled and shown once per contact rather than every frame. It is
        /// cleared when the player walks away.
        /// </summary>
        bool setUpNPCinteration = false;

        /// <summary>
        /// Start and current positions of an air jump and a ground jump, in getPosition units
        /// (world position times 100). The distance between them limits how high a jump keeps
        /// pushing.
        /// </summary>
        Vector2 airJumpPosition;
        Vector2 airJumpingPosition;
        Vector2 jumpPosition;
        Vector2 jumpingPosition;
        /// <summary>
        /// True while an air jump is pushing upward. airJumpReady becomes true when the jump button
        /// is released in the air and air jumps are configured, and is consumed when the air jump
        /// starts.
        /// </summary>
        bool airJumping;
        bool airJumpReady;

        /// <summary>
        /// Set true only by the collision handler on an upward contact normal from the tile map or
        /// a puzzle block. It is set false when a jump pushes the player up.
        /// </summary>
        public bool grounded = false;
        /// <summary>
        /// Set when health drops below 1. It blocks movement, jumps, shooting and most animation
        /// changes until a respawn clears it.
        /// </summary>
        public bool dying = false;

        /// <summary>
        /// Milliseconds since dying began, compared with the current animation length. It is reset
        /// only on a respawn.
        /// </summary>
        double dyingtimepassed = 0;

        /// <summary>
        /// Last checkpoint touched. Death and falling out of the level respawn here if it allows.
        /// </summary>
        CCheckPoint CurrentCheckPoint;

        /// <summary>
        /// While true, a 300 ms timer runs in Update, after which X velocity is zeroed and
        /// takingDamage is cleared.
        /// </summary>
        public bool justBounced;
        float bounceTimeCounter;

        /// <summary>
        /// Both collectable dictionaries are created here and live as long as this component, so
        /// they accumulate over everything collected and are passed whole to GameOver.
        /// </summary>
        public CShootingPlayer_V2(ISystemProvider systemProvider) : base(systemProvider)
        {
           
            allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
            collectablesCollected = new Dictionary<ulong, int>();
        }

        //Trigger Entity Created Begin
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();

        }

        /// <summary>
        /// Creates the bag entries and caches their handles only once, guarded by
        /// propertyBagInitialized. The component lookups, the scale and the idle animation below
        /// the guard run on every call. Update calls this again on its first running frame, so
        /// those later steps happen twice.
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Defaults: move speed 2, air jumps 0, knockback 5, jump height 3, health 1,
                // attack cooldown 1 second, gravity -30, acceleration 6, deceleration 10, scale 1.
                // With acceleration 6 and speed 2 the player reaches top speed in about 0.33
                // seconds, and with deceleration 10 stops from it in 0.2 seconds.
                propBag.Ref.CreateProperty<float>(PropertyBagNameMoveSpeed, "", "", true, false, false, 2.0f);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, "", "", true, false);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation, "", "", true, false);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningAnimation, "", "", true, false);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningLeftAnimation, "", "", true, false);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingAnimation, "", "", true, false);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingLeftAnimation, "", "", true, false);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootAnimation, "", "", true, false);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootLeftAnimation, "", "", true, false);
                propBag.Ref.CreateProperty<int>(PropertyBagNameNumberOfAirJumps, "", "", true, false, false, 0);
                propBag.Ref.CreateProperty<float>(PropertyBagNameMonsterKnockback, "", "", true, false, false, 5.0f);
                propBag.Ref.CreateProperty<float>(PropertyBagNameJumpHeight, "", "", true, false, false, 3.0f);
                propBag.Ref.CreateProperty<float>(PropertyBagNamePlayerHealth, "", "", true, false, false, 1.0f);
                propBag.Ref.CreateProperty<float>(PorpertyBagNamePlayerAttackSpeed, "", "", true, false, false, 1.0f);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PorpertyBagNameProjectileObject, "", "", true, false);
                propBag.Ref.CreateProperty<float>(PropertyBagNameGravityProperty, "", "", true, false, false, -30.0f);
                propBag.Ref.CreateProperty<float>(PropertyBagNameAccelProperty, "", "", true, false, false, 6.0f);
                propBag.Ref.CreateProperty<float>(PropertyBagNameDeccelProperty, "", "", true, false, false, 10.0f);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyBagNameJumpSound, "", "", true, false);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false);


                // The friendly-name, category and tooltip maps are keyed by the same constants as
                // the properties. Their strings, trailing spaces included, are plain text attached
                // to those keys.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingLeftAnimation] = "Jump Left";
                jumpLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingLeftAnimation, false);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleLeftAnimation] = "Idle Left";
                idleLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation, false);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningAnimation] = "Run Right      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningLeftAnimation] = "Run Left      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingAnimation] = "Jump Animation ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleAnimation] = "Idle Animation ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameShootAnimation] = "Shoot Right   ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameShootLeftAnimation] = "Shoot Left   ";

                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveSpeed] = "Move Speed       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameNumberOfAirJumps] = "Number Air Jumps ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMonsterKnockback] = "Damage Knockback ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpHeight] = "Jump Height      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerHealth] = "Health           ";
                propBag.Ref.FriendlyNameMapping[PorpertyBagNamePlayerAttackSpeed] = "Attack Cooldown  ";
                propBag.Ref.FriendlyNameMapping[PorpertyBagNameProjectileObject] = "Projectile       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameGravityProperty] = "Game Gravity ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAccelProperty] = "Acceleration";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeccelProperty] = "Deceleration";

                // Gravity, acceleration and deceleration, and below them scale, share one category
                // string.
                propBag.Ref.PropertyCategory[PropertyBagNameGravityProperty] = "CPropBagCategory_physics";
                propBag.Ref.PropertyCategory[PropertyBagNameAccelProperty] = "CPropBagCategory_physics";
                propBag.Ref.PropertyCategory[PropertyBagNameDeccelProperty] = "CPropBagCategory_physics";

                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpSound] = "Jump Sound";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die         ";

                propBag.Ref.ToolTipMapping[PropertyBagNameMoveSpeed] = "This is the top speed of the player.";
                propBag.Ref.ToolTipMapping[PropertyBagNameNumberOfAirJumps] = "This is the number of times the player can jump in the air.";
                propBag.Ref.ToolTipMapping[PropertyBagNameMonsterKnockback] = "This is how far the player will launch away from a damage source when the player takes damage.";
                propBag.Ref.ToolTipMapping[PropertyBagNameJumpHeight] = "This is how high the player can jump. 3 or 4 is a pretty good number for it.";
                propBag.Ref.ToolTipMapping[PropertyBagNamePlayerHealth] = "This is how much health the player has.";
                propBag.Ref.ToolTipMapping[PorpertyBagNamePlayerAttackSpeed] = "This is the amount of seconds the player has to wait between attacks.";
                propBag.Ref.ToolTipMapping[PorpertyBagNameProjectileObject] = "This is the object that the player will shoot.";
                propBag.Ref.ToolTipMapping[PropertyBagNameGravityProperty] = "The amount of force that gravity is pushing the player down.  If you go above 0 then you will start to float away. -30 seems sort of realistic.";
                propBag.Ref.ToolTipMapping[PropertyBagNameAccelProperty] = "This changes how fast your player goes from 0 to your move speed. A higher number will make the player get to that speed faster. If it is 0 your player never start moving.";
                propBag.Ref.ToolTipMapping[PropertyBagNameDeccelProperty] = "This changes how fast your player goes from move speed to 0. If you have a small number here then your player will feel like they are walking on ice.";

                //ScaleProperty
                propBag.Ref.CreateProperty<float>(PropertyBagNameScaleProperty, "", "", true, false, false, 1.0f);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameScaleProperty] = "Scale      ";
                propBag.Ref.PropertyCategory[PropertyBagNameScaleProperty] = "CPropBagCategory_physics";
                scaleProperty = propBag.Ref.GetProperty<float>(PropertyBagNameScaleProperty, false);

                // Later reads and writes go through .Value on these cached handles. When pickups
                // raise moveSpeedProperty or replace projectileObject, the next frame uses the new
                // value.
                moveSpeedProperty = propBag.Ref.GetProperty<float>(PropertyBagNameMoveSpeed, false);
                runAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningAnimation, false);
                runLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningLeftAnimation, false);
                jumpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingAnimation, false);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, false);
                shootAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootAnimation, false);
                shootLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootLeftAnimation, false);
                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, false);
                numberOfAirJumpsProperty = propBag.Ref.GetProperty<int>(PropertyBagNameNumberOfAirJumps, false);
                monsterKnockback = propBag.Ref.GetProperty<float>(PropertyBagNameMonsterKnockback, false);
                playerJumpHeight = propBag.Ref.GetProperty<float>(PropertyBagNameJumpHeight, false);
                playerHealth = propBag.Ref.GetProperty<float>(PropertyBagNamePlayerHealth, false);
                fireRate = propBag.Ref.GetProperty<float>(PorpertyBagNamePlayerAttackSpeed, false);
                projectileObject = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PorpertyBagNameProjectileObject, false);
                gravityProperty = propBag.Ref.GetProperty<float>(PropertyBagNameGravityProperty, false);
                accelProperty = propBag.Ref.GetProperty<float>(PropertyBagNameAccelProperty, false);
                decelProperty = propBag.Ref.GetProperty<float>(PropertyBagNameDeccelProperty, false);
                jumpAudioClip = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyBagNameJumpSound, false);
            }
            // Set outside the guard, so repeated calls skip only the creation block.
            propertyBagInitialized = true;

            transform = EntityHandle.Ref.GetComponent<CTransform>();
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>().Ref;

            float scale = scaleProperty.Value;
            transform = EntityHandle.Ref.GetComponent<CTransform>();
            // A scale of 0 or -2 is applied as 0.1 on X and Y, while Z stays 1.
            if (scale < 0.1f)
            {
                scale = 0.1f;
            }
            transform.Ref.SetScale(new Vector3(scale, scale, 1f));

            // The idle animation becomes the default and is started only when an animator exists
            // and the idle handle is set and valid. Otherwise the animator is left as it was.
            if (animator != null && idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
            {
                // The animation is taken through the asset cache's handle for that asset, not the
                // bag's handle directly.
                animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(idleAnimationProperty.Value.Ref);
                animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
            }
        }
        //Trigger Entity Created End

        public override void Update(GameTime time)
        {
            base.Update(time);
            if (gameRunning)
            {
                //Initialize Property Bag
                if (!startSetupDone)
                {
                    // On the first running frame the bag creation is skipped, since the flag is
                    // already set, but components, scale and idle animation are fetched and
                    // applied again.
                    InitializePropertyBag();
                    // Only the first CForceAccumulatorAcceleration found in the parent scene
                    // receives the gravity value, and only when one exists.
                    ObjectHandle<CForceAccumulatorAcceleration> constantForceComp =
                    (ObjectHandle<CForceAccumulatorAcceleration>)EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CForceAccumulatorAcceleration>();
                    if (constantForceComp != null)
                        constantForceComp.Ref.DesiredAcceleration = new Vector3(0, gravityProperty.Value, 0f);


                    if (propBag == null)
                    {
                        return;
                    }
                    // Snapshot of health taken once, after which the first-frame block never runs
                    // again.
                    playerStartingHealth = playerHealth.Value;
                    startSetupDone = true;
                }
                // The collision handler is attached once a component of base type
                // IComponentCollider is found. Until then this is retried every frame, and
                // collisions are not handled.
                if (!collisionConfigured)
                {
                    IComponentCollider col = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;

                    if (col != null)
                    {
                        col.EntityCollisionEvent += Col_EntityCollisionEvent;
                        collisionConfigured = true;
                    }
                    cb.LogCritical("I BE PLAYER {0}", new object[] { EntityHandle.Ref.SerializedAssetId });
                }
                // While no UI model is available, Update returns here every frame, skipping all
                // movement, input and death logic.
                if(UIModel == null)
                {
                    UIModel = GenericPlayerFunctions.SetUIModel(EntityHandle.Ref.Engine, systemProvider);

                    if(UIModel == null)
                    {
                        return;
                    }

                    // Health is cast to int for the UI, so 2.7 shows as 2.
                    UIModel.setPlayerHealth((int)playerHealth.Value);
                }

                //Layer Reference
                if (layerReference == null)
                {
                    // Taken from this entity's CTileMapTile once and reused for the bounds check.
                    layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
                }

                // The camera lookup is retried every frame until one is found. It is then told to
                // follow this entity's transform in side-scrolling mode.
                if (followingCamera == null)
                {
                    followingCamera = EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();
                    if (followingCamera != null)
                    {
                        followingCamera.Ref.SetToFollow(EntityHandle.Ref.Transform.Ref);
                        followingCamera.Ref.sideScrollingCamera = true;
                    }
                }

                //npcs
                if (CurrentNPC != null && touchingNPC == true)
                {
                    // Both this NPC's CNPCBehavior and its property bag are read, so an NPC entity
                    // is expected to carry both.
                    ObjectHandle<CNPCBehavior> _BehaviorScript = CurrentNPC.GetComponent<CNPCBehavior>();
                    // The panel is filled and shown once per contact, and the optional portrait
                    // animation is passed only when the NPC's portrait property is set.
                    if (!setUpNPCinteration)
                    {
                        UIModel.setNPCInfo(getCurrentNPCIcon(), getCurrentNPCIconSourceRect(), getCurrentNPCText());
                        ObjectHandle<SpriteAnimation> tempNPCPortrate = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;
                        if (tempNPCPortrate != null)
                        {
                            ObjectHandle<SpriteAnimation> tempNPCPortrateRef = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(tempNPCPortrate.Ref);
                            UIModel.setNPCAniamtion(tempNPCPortrateRef);
                        }
                        

                        UIModel.showNPCPanel();
                        setUpNPCinteration = true;
                    }

                    // The contact ends when the distance between the NPC's reported position and
                    // this player's getPosition value exceeds 100. A difference of (60, 80) gives
                    // exactly 100, which keeps the panel open, while (60, 81) closes it.
                    Vector2 npcPos = _BehaviorScript.Ref.getPostition();
                    Vector2 playerPos = getPosition();
                    Vector2 temp3 = new Vector2(npcPos.X - playerPos.X, npcPos.Y - playerPos.Y);
                    float distR = (float)Math.Sqrt(temp3.X * temp3.X + temp3.Y * temp3.Y);

                    // Closing clears both sides of the contact, the player's flags and the NPC's
                    // touchingPlayer, and hides the panel.
                    if (distR > 100)
                    {
                        touchingNPC = false;
                        setUpNPCinteration = false;
                        UIModel.hideNPCPanel();
                        _BehaviorScript.Ref.touchingPlayer = false;

                    }
                }

                //TIMERS
                timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;

                IInputSystem inputSystem = systemProvider.GetSystem<IInputSystem>();

                #region Input Handling...

                // Left is pressed when the joystick X axis is negative or the left arrow is held.
                // Otherwise the flag is cleared when the axis reads exactly 0 or the left arrow
                // was released.
                if (inputSystem.Mapping.GetAxisMap("Joystick X").GetAxisValue() < 0
                    || inputSystem.RawKeyboard.Check(Keys.Left) == true)
                {
                    LeftInputPressed = true;
                    noInput = false;
                }
                else if (inputSystem.Mapping.GetAxisMap("Joystick X").GetAxisValue() == 0
                        || inputSystem.RawKeyboard.Released(Keys.Left) == true)
                {
                    LeftInputPressed = false;
                    moving = false;
                }
                // Right mirrors left with a positive axis or the right arrow. Both flags can be
                // set in one frame, in which case the movement code below favours left.
                if (inputSystem.Mapping.GetAxisMap("Joystick X").GetAxisValue() > 0
                    || inputSystem.RawKeyboard.Check(Keys.Right) == true)
                {
                    RightInputPressed = true;
                    noInput = false;
                }
                else if (inputSystem.Mapping.GetAxisMap("Joystick X").GetAxisValue() == 0
                        || inputSystem.RawKeyboard.Released(Keys.Right) == true)
                {
                    RightInputPressed = false;
                    moving = false;
                }
                // A button state uses the mapped PGDA button or Space. It is cleared when the
                // button is released or Space is not held, so it normally matches "held this
                // frame".
                if (inputSystem.Mapping.GetButton("PGDA").Status() || inputSystem.RawKeyboard.Check(Keys.Space) == true)
                {
                    AInputPressed = true;
                }
                else if (inputSystem.Mapping.GetButton("PGDA").Released() || (!inputSystem.RawKeyboard.Check(Keys.Space)) == true)
                {
                    AInputPressed = false;
                }
                // The B button follows the same pattern with PGDB or Right Control.
                if (inputSystem.Mapping.GetButton("PGDB").Status() || inputSystem.RawKeyboard.Check(Keys.RightControl) == true)
                {
                    BInputPressed = true;
                }
                else if (inputSystem.Mapping.GetButton("PGDB").Released() || (!inputSystem.RawKeyboard.Check(Keys.RightControl)) == true)
                {
                    BInputPressed = false;
                }
                if (!inputSystem.Mapping.GetButton("PGDLeft").Status() && !inputSystem.Mapping.GetButton("PGDRight").Status() && !inputSystem.Mapping.GetButton("PGDA").Status() && !inputSystem.Mapping.GetButton("PGDB").Status())
                {
                    noInput = true;
                }
                #endregion


                #region OnScreen movement
                //Horizontal movement calcuation...
                if (LeftInputPressed && !dying)
                {
                    if (direction == 1)
                    //move to left
                    {
                        currentVolcity = 0;
                        if (!grounded)
                        {
                            animator.StartAnimation(jumpLeftAnimationProperty.Value.Ref, false, false, true, false, false);
                        }
                    }
                    currentVolcity += accelProperty.Value * (float)(time.ElapsedGameTime.TotalSeconds);
                    if (currentVolcity >= moveSpeedProperty.Value)
                    {
                        currentVolcity = moveSpeedProperty.Value;
                    }
                    direction = -1;
                    facingDirection = new Vector2(-1, 0);
                    moving = true;
                }
                else if (RightInputPressed && !dying)
                {
                    //move to right
                    if (direction == -1)
                    {
                        currentVolcity = 0;
                        if (!grounded)
                        {
                            animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true, false, false);
                        }
                    }
                    currentVolcity += accelProperty.Value * (float)(time.ElapsedGameTime.TotalSeconds);
                    if (currentVolcity >= moveSpeedProperty.Value)
                    {
                        currentVolcity = moveSpeedProperty.Value;
                    }
                    direction = 1;

                    facingDirection = new Vector2(1, 0);
                    moving = true;
                }
                else if (!jumping)
                {
                    if (currentVolcity > 0)
                    {
                        currentVolcity -= decelProperty.Value * (float)(time.ElapsedGameTime.TotalSeconds);
                    }
                    if (currentVolcity < 0)
                    {
                        currentVolcity = 0;
                    }
                }

                #endregion
                // The X velocity is written only outside the damage window, so the velocity left
                // by a hit's knockback is not replaced during those 300 ms. Downward speed is also
                // capped at 13, so a fall at -20 becomes -13 while upward speed is untouched.
                if (!takingDamage)
                {
                    rigidBody.Velocity = new Vector3(currentVolcity * direction, rigidBody.Velocity.Y, 0);

                    if (Math.Abs(rigidBody.Velocity.Y) >= 13 && rigidBody.Velocity.Y < 0)
                    {
                        rigidBody.Velocity = new Vector3(rigidBody.Velocity.X, -13, rigidBody.Velocity.Z);
                    }
                }

                //takingDamage control
                if (takingDamage == true)
                {
                    // The damage window lasts until the counter passes 300 ms, then it ends and
                    // resets. At 60 frames per second that is about 19 frames.
                    takingDamageCounter += (float)time.ElapsedGameTime.TotalMilliseconds;
                    if (takingDamageCounter > 300f)
                    {
                        takingDamage = false;
                        takingDamageCounter = 0;
                    }
                }


                #region Jumping
                // A jump press is accepted while the jump count is within the air-jump allowance.
                // The jump sound plays only when a ground jump or an air jump is actually ready,
                // and only when a valid clip is set.
                if (AInputPressed && !dying)
                {
                    if (numberOfJumpsSinceLastGround <= numberOfAirJumpsProperty.Value)
                    {
                        if (jumpAudioClip != null && jumpAudioClip.Value != null && jumpAudioClip.Value.ReferenceIsValid)
                        {
                            if (canJumpFromGround || airJumpReady)
                            {
                                systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(jumpAudioClip.Value.Ref);
                            }
                        }
                        // An air jump needs airJumpReady, which comes from releasing the button in
                        // the air, and a count above 0, so it can only follow a ground jump. It
                        // ends any ground jump climb and records the start point for the air
                        // jump's height check.
                        if (airJumpReady && (numberOfJumpsSinceLastGround > 0))
                        {
                            numberOfJumpsSinceLastGround++;

                            airJumpPosition = getPosition();
                            jumping = false;
                            airJumping = true;
                        }
                        // A ground jump needs canJumpFromGround and no climb in progress. It
                        // records the takeoff point, starts the climb and consumes the ground
                        // jump.
                        if (!jumping && canJumpFromGround)
                        {
                            jumpPosition = getPosition();
                            jumping = true;
                            canJumpFromGround = false;
                            numberOfJumpsSinceLastGround++;
                        }
                    }
                }
                else if (!AInputPressed)
                {
                    if (!grounded && numberOfAirJumpsProperty.Value > 0)
                    {
                        airJumpReady = true;
                    }
                    if (!airJumpReady)
                    {
                        jumping = false;
                    }
                    if (airJumpReady)
                    {
                        airJumping = false;
                    }
                    if (grounded)
                    {
                        canJumpFromGround = true;
                    }
                }

                //jump
                if (jumping && AInputPressed && !airJumping)
                {
                    jumpingPosition = getPosition();
                    Vector2 temp = new Vector2(jumpPosition.X - jumpingPosition.X, jumpPosition.Y - jumpingPosition.Y);
                    float dist = (float)Math.Sqrt(temp.X * temp.X + temp.Y * temp.Y);
                    if (dist <= playerJumpHeight.Value * 100f)
                    {
                        grounded = false;
                        rigidBody.Velocity = new Vector3(rigidBody.Velocity.X, 8, rigidBody.Velocity.Z);
                        if (!jumpAnimationStarted)
                        {
                            // The jump animation is requested once per jump, chosen by facing
                            // direction. It is re-armed when the climb ends or the collision
                            // handler detects landing.
                            if (facingDirection == new Vector2(-1, 0) && numberOfJumpsSinceLastGround >= 1)
                            {
                                animator.StartAnimation(jumpLeftAnimationProperty.Value.Ref, true, false, true, false, false);
                                jumpAnimationStarted = true;
                            }
                            if (facingDirection == new Vector2(1, 0) && numberOfJumpsSinceLastGround >= 1)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, true, false, true, false, false);
                                jumpAnimationStarted = true;
                            }
                        }
                    }
                    if (dist >= playerJumpHeight.Value * 100)
                    {

                        jumping = false;
                        jumpAnimationStarted = false;
                    }
                }

                //airJump
                if (AInputPressed && airJumping && !jumping)
                {
                    airJumpReady = false;
                    airJumpingPosition = getPosition();
                    Vector2 temp = new Vector2(airJumpPosition.X - airJumpingPosition.X, airJumpPosition.Y - airJumpingPosition.Y);
                    float dist = (float)Math.Sqrt(temp.X * temp.X + temp.Y * temp.Y);
                    if (dist < playerJumpHeight.Value * 100f)
                    {
                        grounded = false;
                        rigidBody.Velocity = new Vector3(rigidBody.Velocity.X, 8, rigidBody.Velocity.Z);
                        if (!airJumpAnimationStarted)
                        {
                            if (facingDirection == new Vector2(-1, 0) && numberOfJumpsSinceLastGround >= 1)
                            {
                                animator.StartAnimation(jumpLeftAnimationProperty.Value.Ref, true, false, true, false, false);
                                airJumpAnimationStarted = true;

                            }
                            if (facingDirection == new Vector2(1, 0) && numberOfJumpsSinceLastGround >= 1)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, true, false, true, false, false);
                                airJumpAnimationStarted = true;

                            }
                        }
                    }
                    else if (dist > playerJumpHeight.Value * 100)
                    {
                        airJumping = false;
                        jumping = false;
                        airJumpAnimationStarted = false;
                    }
                }
                // After a bounce, horizontal velocity is zeroed and the damage window is cleared
                // once 300 ms have passed.
                if (justBounced)
                {
                    bounceTimeCounter += (float)time.ElapsedGameTime.TotalMilliseconds;

                    if (bounceTimeCounter >= 300f)
                    {
                        rigidBody.Velocity = new Vector3(0f, rigidBody.Velocity.Y, rigidBody.Velocity.Z);
                        justBounced = false;
                        takingDamage = false;
                        bounceTimeCounter = 0;
                    }
                }
                //for jumping condidtions when the player is on the ground
                if (grounded)
                {
                    numberOfJumpsSinceLastGround = 0;
                    jumping = false;
                    airJumping = false;
                    airJumpReady = false;

                }
                #endregion

                #region Shooting

                // Firing requires the cooldown to have passed. The next allowed time is now plus
                // the cooldown in seconds times 1000: with timePassed 10000 and a cooldown of 0.5,
                // the next shot is allowed once timePassed exceeds 10500. A projectile spawns only
                // when a prefab is set, but the attack animation runs either way.
                if (BInputPressed && timePassed > nextFire && !dying)
                {
                    nextFire = timePassed + fireRate.Value * 1000f;
                    attacking = true;
                    BInputPressed = false;
                    attackAnimationTimePassed = 0;
                    if(projectileObject != null && projectileObject.Value != null && projectileObject.Value.Ref != null)
                    {
                        shootProjectile(facingDirection);
                    }
                }

                #endregion

                // While attacking, the shoot animation matching the facing is requested each
                // frame, and the left side falls back to the right shoot animation if none is set.
                // When the time since the shot passes the current animation's MaxDuration times
                // 1000, treated as seconds, the player returns to idle and attacking ends.
                if (attacking && !dying)
                {
                    attackAnimationTimePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
                    if (facingDirection.X == 1)
                    {
                        animator.StartAnimation(shootAnimationProperty.Value.Ref, false, false, false, false, false);
                    }
                    else if (facingDirection.X == -1)
                    {
                        if (shootLeftAnimationProperty != null && shootLeftAnimationProperty.Value != null && shootLeftAnimationProperty.Value.Ref!= null)
                        {
                            animator.StartAnimation(shootLeftAnimationProperty.Value.Ref, false, false, false, false, false);
                        }
                        else
                        {
                            animator.StartAnimation(shootAnimationProperty.Value.Ref, false, false, false, false, false);
                        }
                    }
                    if (attackAnimationTimePassed > animator.CurrentAnimation.Ref.MaxDuration * 1000f)
                    {
                        if(idleLeftAnimationProperty != null && idleLeftAnimationProperty.Value != null && idleLeftAnimationProperty.Value.Ref != null && facingDirection == new Vector2(-1, 0))
                        {

                            animator.StartAnimation(idleLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                        }if(facingDirection == new Vector2(1, 0))
                            {
                            animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
                        }

                        attacking = false;
                    }
                }
                else if (moving == true && grounded == true && jumping == false && !dying)
                {
                    if (facingDirection == new Vector2(-1, 0))
                    {
                        animator.StartAnimation(runLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                    }
                    if (facingDirection == new Vector2(1, 0))
                    {
                        animator.StartAnimation(runAnimationProperty.Value.Ref, false, true, false, false, false);
                    }

                }
                else if (!dying && grounded == true && idleLeftAnimationProperty != null && idleLeftAnimationProperty.Value !=null && idleLeftAnimationProperty.Value.Ref != null)
                {
                    if (facingDirection == new Vector2(-1, 0))
                    {
                        animator.StartAnimation(idleLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                    }else if(facingDirection == new Vector2(1, 0))
                        {
                        animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
                    }

                }
                // Clearing both direction flags here means a frame with no direction input stops
                // acceleration, even when the release checks above did not fire.
                LeftInputPressed = false;
                RightInputPressed = false;

                // Health below 1 counts as dead, so 0.5 is fatal. The death animation plays, or
                // the right jump animation if none is set. Once the elapsed dying time passes the
                // current animation's length, the player respawns at the last checkpoint if it
                // allows, or the game ends through GenericGameLifeCycle.GameOver with the
                // collectable dictionaries.
                if(playerHealth.Value < 1)
                {
                    dying = true;
                    currentVolcity = 0f;
                    if (deathAnimationProperty != null)
                    {
                        if (deathAnimationProperty.Value != null)
                        {
                            animator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true, false, false);
                        }
                        else
                        {
                            animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true, false, false);
                        }
                        dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                       
                        // With a checkpoint, Respawn is called first and canRespawn is read
                        // afterwards. A successful respawn moves the player, restores starting
                        // health, updates the UI and resets the dying timer.
                        if (dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000f && CurrentCheckPoint != null)//death animation is over
                        {
                            CurrentCheckPoint.Respawn();
                            if (CurrentCheckPoint.canRespawn)
                            {
                                dying = false;
                                transform.Ref.Position = CurrentCheckPoint.getPosition();
                                playerHealth.Value = playerStartingHealth;
                                if (UIModel != null)
                                {
                                    UIModel.setPlayerHealth((int)playerHealth.Value);
                                }
                                dyingtimepassed = 0;
                            }
                            else
                            {
                                ObjectHandle<GenericGameLifeCycle> gameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                                if (gameLifeCycle != null)
                                {
                                    gameLifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                                }
                            }
                        }

                        else if (dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000f)
                        {
                            ObjectHandle<GenericGameLifeCycle> gameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (gameLifeCycle != null)
                            {
                                gameLifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                            }
                        }
                    }
                }

                // The check runs only when the layer has a nonzero height. The bottom bound in
                // tiles is scaled by the in-game tile size and moved into world space by the layer
                // entity's transform. With BoundsBottomRight.Y of -20, tile height 0.5 and an
                // identity transform, the bound is -10, and the player triggers it below -15
                // because of the 5-unit leniency.
                if (layerReference != null && layerReference.Ref.BoundsTopLeft.Y != layerReference.Ref.BoundsBottomRight.Y)
                {

                    Vector3 bound = new Vector3(0, layerReference.Ref.BoundsBottomRight.Y, 0f);
                    bound *= new Vector3(layerReference.Ref.InGameTileSize.X, layerReference.Ref.InGameTileSize.Y, 1f);
                    bound = Vector3.Transform(bound, layerReference.Ref.EntityHandle.Ref.Transform.Ref.WorldTransformation);
                    const float leniency = 5f;
                    if (EntityHandle.Ref.Transform.Ref.Position.Y < bound.Y - leniency && CurrentCheckPoint != null)//Trigger Bounds
                    {
                        // Out of bounds with a checkpoint that allows it, velocity is zeroed and
                        // the player is moved back with starting health. Otherwise, or with no
                        // checkpoint, the game ends.
                        CurrentCheckPoint.Respawn();
                        if (CurrentCheckPoint.canRespawn)
                        {
                            rigidBody.Velocity = new Vector3(0, 0, rigidBody.Velocity.Z);
                            transform.Ref.Position = CurrentCheckPoint.getPosition();
                            playerHealth.Value = playerStartingHealth;

                        }
                        else
                        {
                            ObjectHandle<GenericGameLifeCycle> gameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (gameLifeCycle != null)
                            {
                                gameLifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                            }
                        }
                    }
                    else if (EntityHandle.Ref.Transform.Ref.Position.Y < bound.Y - leniency)
                    {
                        ObjectHandle<GenericGameLifeCycle> gameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                        if (gameLifeCycle != null)
                        {
                            gameLifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rounds health up for callers, so 2.1 reports as 3. It returns 15 when the health handle
        /// has not been fetched yet.
        /// </summary>
        public float getHealth()
        {
            if (playerHealth != null)
            {
                return (float)Math.Ceiling((double)playerHealth.Value);
            }
            return 15;
        }

        /// <summary>
        /// Subtracts with no lower limit, so health can go negative. Update's below-1 check turns
        /// any such value into death on the next frame. The UI receives the value cast to int.
        /// </summary>
        public void takeDamage(int damage)
        {
            if (playerHealth != null)
            {
                playerHealth.Value = (playerHealth.Value - damage);
                if (UIModel != null)
                {
                    UIModel.setPlayerHealth((int)playerHealth.Value);
                }
            }
        }
        //Tries to shoot a projectile given the current state and parameters of player
        private void shootProjectile(Vector2 direction)
        {
            if (projectileObject != null && projectileObject.Value != null)
            {
                ObjectHandle<PrefabWrapper> _projectileObject = projectileObject.Value;
                PrefabWrapper wrapper = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(_projectileObject.Ref);
                // The entity handle comes from the asset cache of the wrapped object's origin
                // system provider, not from this component's systemProvider.
                ObjectHandle<EntityBase> newProjectileEntity = (ObjectHandle<EntityBase>)wrapper.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(wrapper.WrappedObject.BaseRef);
                // Positions the projectile using the field facingDirection for the offset, while
                // the parameter is what gets stored as the projectile's direction. Update passes
                // facingDirection, so both agree.
                Vector3 pos = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X + facingDirection.X, EntityHandle.Ref.Transform.Ref.Position.Y + facingDirection.Y, 0f);
                newProjectileEntity.Ref.GetComponent<CTransform>().Ref.Position =  pos;
                Vector2 tilePos = new Vector2(pos.X, pos.Y);
                ObjectHandle<CProjectile> projectileComponent = newProjectileEntity.Ref.GetComponent<CProjectile>();
                if (projectileComponent != null)
                {
                    projectileComponent.Ref.CurrentDirection = direction;
                    projectileComponent.Ref.originatedFromPlayer = true;
                    // The boost is added to whatever "Missile Damage" the new instance starts
                    // with. With a prefab value of 2 and two boosts of 1, the projectile deals 4.
                    newProjectileEntity.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<float>("Missile Damage", false).Value += bulletDamageBoost;
                }
                else
                {
                    ObjectHandle<CGroundBlock> groundComponent = newProjectileEntity.Ref.GetComponent<CGroundBlock>();
                    if(groundComponent != null)
                    {
                        // The spawn point is turned into a tile index on layer 1 and back into
                        // that tile's world position. Spawning at world (3.4, 1.2) with unit tiles
                        // therefore lands on the containing tile's position, and the same index is
                        // written into the block's tile component.
                        ObjectHandle<CTileMap> tileMap = (ObjectHandle<CTileMap>)EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CTileMap>();
                        ObjectHandle<CTileMapLayer> tileMapLayer = tileMap.Ref.GetLayer(1);
                        ObjectHandle<CTileMapTile> tileComponent = newProjectileEntity.Ref.GetComponent<CTileMapTile>();
                        Vector2 tileToMoveTo = tileMapLayer.Ref.GetWorldPositionForTileIndex(tileMapLayer.Ref.GetTileIndexForWorldPosition(tilePos));//where the tile will be.
                        Vector3 pos3 =   new Vector3(tileToMoveTo.X, tileToMoveTo.Y, 0f);
                        Point tileIndex = tileMapLayer.Ref.GetTileIndexForWorldPosition(tilePos);
                        tileComponent.Ref.TileX = tileIndex.X;
                        tileComponent.Ref.TileY = tileIndex.Y;
                        ObjectHandle<CTileMapTile> foundTile = tileMapLayer.Ref.GetClickedTile(tilePos);
                        newProjectileEntity.Ref.GetComponent<CTransform>().Ref.Position = pos3;
                        tileMapLayer.Ref.SetTile(tileComponent.Ref);
                        // The block path adds the entity and returns early so it is not added a
                        // second time below.
                        EntityHandle.Ref.ParentScene.Ref.AddEntity(newProjectileEntity);
                        return;
                    }
                }
                EntityHandle.Ref.ParentScene.Ref.AddEntity(newProjectileEntity);


            }
        }

        /// <summary>
        /// Handles every collision reported by the collider. Each region below checks independently
        /// for one component type on the touched entity, so one entity can trigger several regions
        /// in a single call. Any exception is logged to analytics and rethrown.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            try
            {
                if (EntityHandle != null && EntityHandle.Ref != null)
                {

                    #region Solid Ground Objects

                    ObjectHandle<CTileMapCompositeCollider> test = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();

                    if (test != null && test.ReferenceIsValid)
                    {
                        // Contact normals are compared exactly. Only a normal of exactly (., 1)
                        // from the tile map counts as landing, and exactly -1 counts as a head hit
                        // that ends the upward push. Side contacts change neither flag.
                        if (e.ContactInformation.ContactNormal.Y == 1f)
                        {
                            grounded = true;
                            jumpAnimationStarted = false;
                            airJumpAnimationStarted = false;
                        }
                        else if (e.ContactInformation.ContactNormal.Y == -1f)
                        {
                            jumping = false;
                            airJumping = false;
                        }
                    }
                    #endregion;
                    #region Collision with doomba
                    ObjectHandle<CStompDoomba> doomba = e.CollidedEntity.GetComponent<CStompDoomba>();
                    if (doomba != null && doomba.ReferenceIsValid)
                    {
                        // If the contact normal equals this enemy's damage direction on both axes,
                        // the player hits it. The enemy's health is reduced through getHit, its
                        // death starts once health is 0 or less, and the player is knocked back
                        // and enters the damage window without losing health.
                        if (e.ContactInformation.ContactNormal.Y == doomba.Ref.getDamageDirection().Y && e.ContactInformation.ContactNormal.X == doomba.Ref.getDamageDirection().X)//bump a doomba
                        {
                            int health = doomba.Ref.getHit();
                            if (health <= 0)
                            {
                                if (!doomba.Ref.dying)
                                {
                                    doomba.Ref.startDeathAnimation();
                                }
                            }
                            takingDamage = true;
                            KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value, false);
                        }
                        else
                        {
                            if (!takingDamage && !doomba.Ref.dying)
                            {
                                float damage = doomba.Ref.getDamage();
                                takeDamage((int)damage);
                                takingDamage = true;
                            }
                            KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value, false);

                            {
                                if (!dying)
                                {
                                    animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true, false, false);
                                }
                            }
                        }


                    }
                    #endregion

                    #region NPC
                    // Touching an NPC marks both sides and makes it the current NPC. Update then
                    // shows the panel and watches the distance.
                    ObjectHandle<CNPCBehavior> npc = e.CollidedEntity.GetComponent<CNPCBehavior>();
                    if (npc != null && npc.ReferenceIsValid)
                    {
                        touchingNPC = true;
                        CurrentNPC = e.CollidedEntity;
                        npc.Ref.touchingPlayer = true;



                    }
                    #endregion

                    #region projectileSwapper
                    // A live swapper replaces the projectile prefab only when it offers one,
                    // always replaces the attack cooldown, and then starts its own death animation
                    // so it is taken once.
                    ObjectHandle<CProjectileSwapper> _projectileSwapper = e.CollidedEntity.GetComponent<CProjectileSwapper>();
                    if (_projectileSwapper != null && _projectileSwapper.ReferenceIsValid)
                    {
                        if (!_projectileSwapper.Ref.dying)
                        {
                            if (_projectileSwapper.Ref.getNewProjectile() != null)
                            {
                                projectileObject.Value = _projectileSwapper.Ref.getNewProjectile();
                            }
                            fireRate.Value = _projectileSwapper.Ref.getNewAttackInterval();
                            _projectileSwapper.Ref.startDeathAnimation();

                        }
                    }
                    #endregion

                    #region Check Point
                    // The last checkpoint touched becomes the respawn point and is marked
                    // activated.
                    ObjectHandle<CCheckPoint> cpoint = e.CollidedEntity.GetComponent<CCheckPoint>();
                    if (cpoint != null && cpoint.ReferenceIsValid)
                    {

                        CurrentCheckPoint = cpoint.Ref;
                        cpoint.Ref.activated = true;
                    }
                    #endregion

                    #region Take Damage From Projectile
                    // Enemy projectiles are ignored when fired by the player, already dying, or
                    // when the damage window is open. Otherwise they deal damage, open the window
                    // and apply knockback.
                    ObjectHandle<CProjectile> pj = e.CollidedEntity.GetComponent<CProjectile>();
                    if (pj != null && pj.ReferenceIsValid && !pj.Ref.originatedFromPlayer && !pj.Ref.dying && !takingDamage)
                    {
                        float damage = pj.Ref.getDamage();
                        takeDamage((int)damage);
                        takingDamage = true;
                        KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value, false);
                        if (!dying)
                        {
                            animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true, false, false);
                        }
                    }
                    #endregion

                    #region Take For Puzzle Block
                    // A puzzle block landed on from above grounds the player like a tile. Any
                    // other contact sets the block's touchingPlayer flag instead.
                    ObjectHandle<CPuzzleBlockBehavior> puzBlock = e.CollidedEntity.GetComponent<CPuzzleBlockBehavior>();
                    if (puzBlock != null && puzBlock.ReferenceIsValid)
                    {
                        if (e.ContactInformation.ContactNormal.Y == 1f)
                        {
                            grounded = true;
                            jumpAnimationStarted = false;
                            airJumpAnimationStarted = false;
                        }
                        else
                        {
                            puzBlock.Ref.touchingPlayer = true;
                        }
                    }
                    #endregion

                    #region Doomba
                    // A CDoombaBehavior contact deals damage only outside the damage window, but
                    // applies knockback and the right jump animation on every contact.
                    ObjectHandle<CDoombaBehavior> db = e.CollidedEntity.GetComponent<CDoombaBehavior>();

                    if (db != null && db.ReferenceIsValid)
                    {
                        if (!takingDamage)
                        {
                            float damage = db.Ref.getDamage();
                            takeDamage((int)damage);
                            takingDamage = true;

                        }
                        KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value, false);

                        {
                            if (!dying)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true, false, false);
                            }
                        }
                    }
                    #endregion

                    #region FlyingMonster
                    // A CFlyingMonster contact applies damage and knockback together, only outside
                    // the damage window.
                    ObjectHandle<CFlyingMonster> fm = e.CollidedEntity.GetComponent<CFlyingMonster>();
                    if (fm != null && fm.ReferenceIsValid)
                    {
                        if (!takingDamage)
                        {
                            float damage = fm.Ref.getDamage();
                            takeDamage((int)damage);
                            takingDamage = true;
                            KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value, false);

                        }

                        {
                            if (!dying)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true, false, false);
                            }
                        }
                    }
                    #endregion

                    #region FightingMonster
                    // A CFightingMonster deals damage only while charging and outside the damage
                    // window, and its charging flag is cleared on that hit. Knockback outside that
                    // check runs on every contact.
                    ObjectHandle<CFightingMonster> cf = e.CollidedEntity.GetComponent<CFightingMonster>();
                    if (cf != null && cf.ReferenceIsValid)
                    {
                        if (cf.Ref.charging && !takingDamage)
                        {
                            float damage = cf.Ref.getDamage();
                            KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value, false);
                            takeDamage((int)damage);
                            cf.Ref.charging = false;
                            takingDamage = true;
                        }
                        KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value, false);

                        {
                            if (!dying)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true, false, false);
                            }
                        }


                    }
                    #endregion

                    #region BossMonster
                    // A CBossMonster contact applies damage, knockback and the hurt animation
                    // together, only outside the damage window.
                    ObjectHandle<CBossMonster> bm = e.CollidedEntity.GetComponent<CBossMonster>();
                    if (bm != null && bm.ReferenceIsValid)
                    {
                        if (!takingDamage)
                        {
                            float damage = bm.Ref.getDamage();
                            takeDamage((int)damage);
                            takingDamage = true;
                            KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value, false);

                            if (!dying)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true, false, false);
                            }
                        }


                    }
                    #endregion

                    #region Other Collectable
                    ObjectHandle<CCollectable> collect = e.CollidedEntity.GetComponent<CCollectable>();


                    if (collect != null && collect.ReferenceIsValid)
                    {
                        //get the object that is supposed to be serialized. 
                        CCollectable col = collect.Ref.ParentTwinPrefabInstance.BaseRef as CCollectable;
                        if (!collect.Ref.dying)
                        {
                            ulong id = col.SerializedAssetId;
                            if (collectablesCollected.ContainsKey(id))
                            {
                                collectablesCollected[id]++;
                            }
                            else
                            {
                                collectablesCollected[id] = 1;
                            }
                            if (!allCollectables.ContainsKey(id))
                            {
                                allCollectables[id] = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(col);
                            }

                            // A live collectable is counted, starts its death animation so it is
                            // not counted again, and adds its value to the UI money.
                            collect.Ref.startDeathAnimation();
                            if (UIModel != null)
                            {
                                UIModel.addMoney(collect.Ref.getValue());
                            }
                        }
                    }

                    #endregion

                    #region door

                    ObjectHandle<CDoorBehavior> door = e.CollidedEntity.GetComponent<CDoorBehavior>();
                    // A door with a collectable cost above 0 opens only if it is closed, a UI
                    // exists and the UI money covers the cost. The cost is then spent from that
                    // money.
                    if (door != null && door.ReferenceIsValid && door.Ref.getCollectableValue() > 0)
                    {
                        if (!door.Ref.open && UIModel != null)
                        {
                            if (!door.Ref.open && UIModel != null && UIModel.getMoney() >= door.Ref.getCollectableValue())
                            {
                                UIModel.useMoney(door.Ref.getCollectableValue());
                                door.Ref.openDoor();
                            }
                        }
                    }
                    else if (door != null && door.ReferenceIsValid && !door.Ref.open) //Key
                    {
                        if (door.Ref.CheckForKey())
                        {
                            door.Ref.OpenWithKey(ObjectsHeld);
                        }
                        else if(UIModel != null && UIModel.getKeysNumber() > 0)
                        {
                            if (UIModel != null)
                            {
                                UIModel.useKey();
                            }
                            door.Ref.openDoor();

                        }
                    }
                    #endregion door

                    #region Key Collectable
                    ObjectHandle<CKeyBehavior> key = e.CollidedEntity.GetComponent<CKeyBehavior>();
                    if (key != null && key.ReferenceIsValid)
                    {
                        // A live key raises the key count and the ObjectsHeld counter for its
                        // prefab twin's asset id, adds a key to the UI, and starts its death
                        // animation so it is taken once.
                        if (!key.Ref.dying)
                        {
                            inventory_keys += 1;
                            CKeyBehavior col = key.Ref.ParentTwinPrefabInstance.BaseRef as CKeyBehavior;
                            //keep track for unloading asset cache
                            ulong id = col.SerializedAssetId;
                            if (!ObjectsHeld.ContainsKey(id))
                            {
                                ObjectsHeld.Add(id, 0);
                            }

                            ObjectsHeld[id] += 1;
                            //keep track for UI Animation
                            if (UIModel != null)
                            {
                                UIModel.addKeyUI();
                            }
                            key.Ref.startDeathAnimation();
                        }
                    }
                    #endregion

                    #region Max Health Upgrade
                    ObjectHandle<CMaxHealthUpgrade> healthUpgrade = e.CollidedEntity.GetComponent<CMaxHealthUpgrade>();
                    if (healthUpgrade != null && healthUpgrade.ReferenceIsValid)
                    {
                        if (!healthUpgrade.Ref.dying)
                        {
                            // Raises current health only. playerStartingHealth is unchanged, so a
                            // later respawn returns to the starting value.
                            playerHealth.Value += healthUpgrade.Ref.getHealthValueUpgrade();
                            if (UIModel != null)
                            {
                                UIModel.setPlayerHealth((int)playerHealth.Value);
                            }

                            healthUpgrade.Ref.startDeathAnimation();
                        }
                    }
                    #endregion

                    #region speed Upgrade
                    ObjectHandle<CSpeedUpgrade> speedUpgrade = e.CollidedEntity.GetComponent<CSpeedUpgrade>();
                    if (speedUpgrade != null && speedUpgrade.ReferenceIsValid)
                    {
                        if (!speedUpgrade.Ref.dying)
                        {
                            // Raises the top speed stored in the bag, which the movement code
                            // reads as its cap from the next frame on.
                            moveSpeedProperty.Value += speedUpgrade.Ref.getSpeedUpgradeValue();
                            speedUpgrade.Ref.startDeathAnimation();
                        }
                    }
                    #endregion

                    #region damageUpgrade
                    ObjectHandle<CDamagePowerup> damageUpgrade = e.CollidedEntity.GetComponent<CDamagePowerup>();
                    if (damageUpgrade != null && damageUpgrade.ReferenceIsValid)
                    {
                        if (!damageUpgrade.Ref.dying)
                        {
                            // The boost accumulates, and only projectiles spawned afterwards
                            // receive it.
                            bulletDamageBoost += damageUpgrade.Ref.getDamageUpgradeValue();
                            damageUpgrade.Ref.startDeathAnimation();
                        }
                    }
                    #endregion
                    #region Remover Collectables
                    ObjectHandle<CRemovePlayerCollectable> removeUpgrade = e.CollidedEntity.GetComponent<CRemovePlayerCollectable>();
                    if (removeUpgrade != null && removeUpgrade.ReferenceIsValid)
                    {
                        // Touching a live CRemovePlayerCollectable starts its death animation at
                        // the player's position, removes the player's own entity from the scene
                        // and force-unloads this component from the asset cache.
                        if (!removeUpgrade.Ref.dying)
                        {
                            removeUpgrade.Ref.startDeathAnimation(new Vector2(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y));
                            EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                            systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                        }
                    }
                    #endregion
                    #region Spikes
                    ObjectHandle<CSpike> spikeUpgrade = e.CollidedEntity.GetComponent<CSpike>();
                    if (spikeUpgrade != null && spikeUpgrade.ReferenceIsValid)
                    {
                        // Spikes set health to 0, which Update treats as death on the next frame,
                        // whatever health was before.
                        playerHealth.Value = 0;
                    }
                    #endregion
                    #region Quest NPC tool@

                    ObjectHandle<QuestObject> questItem = e.CollidedEntity.GetComponent<QuestObject>();
                    if(questItem != null && questItem.ReferenceIsValid)
                    {

                        // A live quest object adds to the total quest count and to the per-id
                        // count in ObjectsHeld, shows that per-id count in the UI and starts its
                        // death animation.
                        if (!questItem.Ref.dying)
                        {
                            questItemCount++;
                            QuestObject col = questItem.Ref.ParentTwinPrefabInstance.BaseRef as QuestObject;
                            //keep track for unloading asset cache
                            ulong id = col.SerializedAssetId;
                            if (!ObjectsHeld.ContainsKey(id))
                            {
                                ObjectsHeld.Add(id, 0);
                            }

                            ObjectsHeld[id] += 1;
                            //keep track for UI Animation
                            if (UIModel != null)
                            {
                                UIModel.setQuestObjectsNumber(ObjectsHeld[id]);
                            }

                            questItem.Ref.startDeathAnimation();
                        }
                        // If a quest NPC has been touched earlier, the total count is compared
                        // with its "Number of Quest Objects" property. Reaching it marks that
                        // NPC's quest finished. The check runs on every quest item contact, even
                        // one already dying.
                        if (CurrentQuestNPC != null)
                        {
                            int queestNumberNeeded = CurrentQuestNPC.GetComponent<CPropertyBag>().Ref.GetProperty<int>("Number of Quest Objects", false).Value;
                            if (questItemCount >= queestNumberNeeded)
                            {
                                if (CurrentQuestNPC.GetComponent<CQuestNPC>().Ref != null)
                                {
                                    CurrentQuestNPC.GetComponent<CQuestNPC>().Ref.questFinished = true;
                                }
                            }
                        }
                    }
                    #endregion

                    #region QuestNPC

                    ObjectHandle<CQuestNPC> questCollider = e.CollidedEntity.GetComponent<CQuestNPC>();
                    if(questCollider != null && questCollider.ReferenceIsValid)
                    {
                        // Remembers the quest NPC so later quest item pickups are compared against
                        // its required count.
                        CurrentQuestNPC = e.CollidedEntity;
                    }
                    #endregion QuestNpc

                    #region FinishLineConditions
                    ObjectHandle<CFinishLine> finesh = e.CollidedEntity.GetComponent<CFinishLine>();
                    // Touching a finish line ends the game only when its scene-to-load property
                    // exists and holds 0.
                    if (finesh != null && finesh.ReferenceIsValid && finesh.Ref.sceneToLoadProperty != null && finesh.Ref.sceneToLoadProperty.Value == 0 )
                    {
                        ObjectHandle<GenericGameLifeCycle> gameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                        if (gameLifeCycle != null)
                        {
                            gameLifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // The exception is recorded with analytics and then rethrown unchanged, so the
                // failure still reaches the caller.
                IAnalyticsSystem analytics = systemProvider.GetSystem<IAnalyticsSystem>();
                analytics.CrashLog("Hit a thing. Something went wrong. Shootingplayer.");
                analytics.CrashRecordException(ex);
                throw;
            }
        }

        #region Object WorldPositions

        //<summary>
        //Attempts to give the position of the player
        //
        //</summary>
        public Vector2 getPosition()
        {
            if (transform != null)
            {
                return new Vector2(transform.Ref.Position.X * 100, transform.Ref.Position.Y * 100);
            }
            return new Vector2(100, 100);
        }

        #endregion

        #region NPCInformation
        /// <summary>
        /// Returns the cached texture of the first frame of the current NPC's portrait animation.
        /// It returns null when there is no current NPC or no portrait set.
        /// </summary>
        public ObjectHandle<STexture> getCurrentNPCIcon()
        {
            if (CurrentNPC != null)
            {

                ObjectHandle<SpriteAnimation> tempNPCPortrate = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;
                if (tempNPCPortrate != null)
                {
                    return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(tempNPCPortrate.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceAtlas.Texture.Ref);
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the source rectangle of that same first portrait frame, or an empty rectangle
        /// when there is no NPC or no portrait.
        /// </summary>
        public Rectangle getCurrentNPCIconSourceRect()
        {
            if (CurrentNPC != null)
            {

                ObjectHandle<SpriteAnimation> tempNPCPortrate = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;
                if (tempNPCPortrate != null)
                {
                    return tempNPCPortrate.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceRectangle;
                }
            }
            return new Rectangle(0, 0, 0, 0);
        }
        /// <summary>
        /// Returns the current NPC's text and caches it in NPCText. A fixed fallback message is
        /// returned when there is no NPC, no behavior, no text property or a null text.
        /// </summary>
        public string getCurrentNPCText()
        {
            if (CurrentNPC != null)
            {

                ObjectHandle<CNPCBehavior> tempNPCPortrate = CurrentNPC.GetComponent<CNPCBehavior>();
                if (tempNPCPortrate != null && tempNPCPortrate.Ref != null && tempNPCPortrate.Ref.NPCTextProperty != null)
                {
                    if (tempNPCPortrate.Ref.NPCTextProperty.Value != null)
                    {
                        NPCText = tempNPCPortrate.Ref.NPCTextProperty.Value;
                        return NPCText;
                    }
                    else
                        return "Something is broken if you could tell exampledev in the discord server that this happened that would be so nice.";
                }
            }
            return "Something is broken if you could tell exampledev in the discord server that this happened that would be so nice.";
        }
        #endregion

        //Game State...
        public void LevelStart()
        {
            gameRunning = true;

        }

        /// <summary>
        /// Stops Update's per-frame logic. The state reached so far, such as health, flags and
        /// collectables, is left as it is.
        /// </summary>
        public void LevelEnd()
        {
            gameRunning = false;
        }



    }
}
