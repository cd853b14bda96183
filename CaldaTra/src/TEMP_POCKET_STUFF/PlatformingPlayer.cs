/*
 * Drives a side-scrolling player entity. Each frame it reads keyboard and gamepad input into flags
 * and turns them into horizontal speed, jumps, air jumps, dashes and wall grabs written to the
 * rigid body. Tunable values live in the entity's property bag, which is filled with defaults when
 * the component is attached. Collision events from the entity's collider change shared state such
 * as grounded, wallGrabbing, takingDamage and health, and handle pickups, doors, checkpoints, NPCs
 * and quests. Update works only between LevelStart and LevelEnd. Health below 1 or falling under
 * the tile map leads to a checkpoint respawn or a game-over call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// All state is held in instance fields written both by Update and by the collider's event
    /// handler, so flags such as grounded, wallGrabbing and takingDamage are usually set in one and
    /// read in the other.
    /// </summary>
    public class PlatformingPlayer : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        /// <summary>
        /// Cached once found; while it stays null Update searches the engine for a following camera
        /// again every frame.
        /// </summary>
        private ObjectHandle<C2DFollowingCamera> followingCamera;
        /// <summary>
        /// Null until InitializePropertyBag runs; Update treats a null value here as the signal to
        /// run late setup.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// These Property fields are handles fetched from the bag after the properties are created,
        /// and the code reads them through Value each time, so a change made through the same
        /// handle (such as the speed upgrade pickup) is seen on the next read.
        /// </summary>
        private Property<float> moveSpeedProperty;
        private Property<ObjectHandle<SpriteAnimation>> runAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> jumpAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> idleLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> rightGrabAnimProperty;
        private Property<ObjectHandle<SpriteAnimation>> leftGrabAnimProperty;
        private Property<ObjectHandle<SpriteAnimation>> runLeftAnimationProperty;
        private Property<ObjectHandle<AudioClip>> jumpAudioClip;
        /// <summary>
        /// Bag key for the left-facing jump animation, used in the same way as the names in the
        /// PropertyNames region.
        /// </summary>
        public const string PropertyBagNameJumpingLeftAnimation = "CPlatformingPlayer Jump Left Animation";
        private Property<ObjectHandle<SpriteAnimation>> jumpLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> dashingLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> dashingRightAnimationProperty;
        /// <summary>
        /// Multiplier given to the rigid body's ForceCategory0 while grabbing a wall, recomputed
        /// each grabbing frame from the slide-speed property; reset to 1 when no grab is active.
        /// </summary>
        private float wallFriction;
        private Property<float> wallGrabStamina;
        private Property<float> wallGrabSlideSpeed;
        private Property<float> playerWallJumpHeight;

        private Property<int> numberOfAirJumpsProperty;
        private Property<float> monsterKnockback;
        private Property<float> playerJumpHeight;
        public Property<float> playerHealth;
        private Property<bool> wallGrabEnabled;
        /// <summary>
        /// Public so other components can read the gravity value; Update copies it into the scene's
        /// acceleration component during late setup.
        /// </summary>
        public Property<float> gravityProperty { get; private set; }
        private Property<float> accelProperty;
        private Property<float> decelProperty;

        /// <summary>
        /// Gate for all of Update: LevelStart sets it and LevelEnd clears it.
        /// </summary>
        public bool gameRunning { get; private set; }
        /// <summary>
        /// Per-frame input flags: A starts jumps, B starts dashes, Left and Right steer. Update
        /// refreshes them from the devices unless the player is dying, and the death branch clears
        /// them.
        /// </summary>
        bool AInputPressed = false;
        bool BInputPressed = false;
        bool LeftInputPressed = false;
        bool RightInputPressed = false;

        #region PropertyNames
        /// <summary>
        /// These strings are the keys under which properties are created and looked up in the bag
        /// and in its friendly-name, tooltip and category maps, so creation and lookup must use the
        /// same constant.
        /// </summary>
        public const string PropertyBagNameMoveSpeed = "CPlatformingPlayerMove Speed";
        public const string PropertyBagNameRunningAnimation = "CPlatformingPlayer Run Animation";
        public const string PropertyBagNameRunningLeftAnimation = "CPlatformingPlayer Run Left Animation";
        public const string PropertyBagNameJumpingAnimation = "CPlatformingPlayer Jump Animation";
        public const string PropertyBagNameIdleAnimation = "CPlatformingPlayer Idle Animation";
        public const string PropertyBagNameIdleLeftAnimation = "CPlatformingPlayer IdleLeft Animation";
        public const string PropertyBagNameNumberOfAirJumps = "CPlatformingPlayer Air Jumps";
        public const string PropertyBagNameMonsterKnockback = "CPlatformingPlayer Boost Height";
        public const string PropertyBagNameJumpHeight = "CPlatformingPlayer Jump Height";
        public const string PropertyBagNameWallGrabRightAnimation = "CPlatformingPlayer Wall Grab Right Animation";
        public const string PropertyBagNameWallGrabLeftAnimation = "CPlatformingPlayer Wall Grab Left Animation";
        public const string PropertyBagNamePlayerHealth = "CPlatformingPlayer Health";
        public const string PropertyBagNameDeathAnimation = "CPlatformingPlayer DeathAnimation";
        public const string PorpertyBagNameWallGrabEnabled = "CPlatformingPlayer WallGrabEnabled";
        public const string PropertyBagNameWallGrabStamina = "CPlatformingPlayer WallGrabStamina";
        public const string PropertyBagNameWallGrabSlideSpeed = "CPlatformingPlayer WallGrabGripStrength";
        public const string PropertyBagNameWallJumpHeight = "CPlatformingPlayer Wall Jump Height";
        public const string PropertyBagNameDashSpeed = "CPlatformingPlayerDash Speed";
        public const string PropertyBagNameDashLength = "CPlatformingPlayerDash Length";
        public const string PropertyBagNameDashCooldown = "CPlatformingPlayerDash Cooldown";
        public const string PropertyBagNameDashingLeftAnimation = "CPlatformingPlayer Dash Left Animation";
        public const string PropertyBagNameDashingRightAnimation = "CPlatformingPlayer Dash Right Animation";
        public const string PropertyBagNameJumpSound = "CPlatformingPlayer JumpSound";
        public const string PropertyBagNameGravityProperty = "CPlatformingPlayerMassProperty";
        public const string PropertyBagNameAccelProperty = "CPlatformingPlayerAccelProperty";
        public const string PropertyBagNameDeccelProperty = "CPlatformingPlayerDeccelProperty";
        #endregion

        #region Player variables
        /// <summary>
        /// True when neither direction is held; together with grounded it enables deceleration in
        /// Update.
        /// </summary>
        bool noInput = true;
        /// <summary>
        /// Latch for ground jumps: cleared when a ground jump starts and set again only when A is
        /// released while grounded, so holding A never repeats a ground jump.
        /// </summary>
        bool canJumpFromGround = true;
        /// <summary>
        /// Sign applied to currentVolcity when horizontal velocity is written: -1 for left, 1 for
        /// right, 0 before any direction has been pressed. It is not changed while a wall jump is
        /// active.
        /// </summary>
        public float direction = 0;
        /// <summary>
        /// Used only to pick left- or right-facing animations; the steering code keeps it in step
        /// with direction.
        /// </summary>
        Vector2 facingDirection = new Vector2(1, 0);
        /// <summary>
        /// Counts the ground jump plus each air jump since the last landing. A jump is allowed
        /// while this is at most the air-jump property, so with 1 air jump the counts 0 and 1 allow
        /// a jump and 2 blocks the next one.
        /// </summary>
        int numberOfJumpsSinceLastGround = 0;
        int inventory_keys;
        /// <summary>
        /// Set true by collisions whose contact normal has Y of 1, and set false only where a
        /// ground jump or air jump applies upward velocity.
        /// </summary>
        public bool grounded;
        /// <summary>
        /// Value of timePassed, in milliseconds, after which the next dash may start.
        /// </summary>
        float nextDash = 0;

        string NPCText = "No text";
        /// <summary>
        /// Set by touching an NPC and cleared by Update once the player is far enough away; while
        /// it is true and CurrentNPC is set, Update keeps the dialogue panel open.
        /// </summary>
        public bool touchingNPC = false;
        EntityBase CurrentNPC = null;
        EntityBase CurrentQuestNPC = null;
        /// <summary>
        /// Last checkpoint touched. While it is null, death and falling off the map end in a
        /// game-over call instead of a respawn.
        /// </summary>
        public CCheckPoint CurrentCheckPoint = null;
        ObjectHandle<STexture> NPCIcon;
        Rectangle NPCSourceRect;

        bool propertyBagInitialized = false;
        bool moving = false;
        bool jumping = false;
        /// <summary>
        /// Armed when A is released in the air while air jumps are configured; the next A press
        /// then starts an air jump rather than a ground jump.
        /// </summary>
        bool airJumpReady = false;
        bool airJumping = false;
        public bool dashing = false;




        /// <summary>
        /// Health restored on respawn. It is captured from the health property in LevelStart and in
        /// late setup, so a health upgrade picked up later raises current health but not this
        /// value.
        /// </summary>
        public float playerStartingHealth = 1;
        #endregion

        private Property<float> dashSpeedProperty;
        private Property<float> dashLengthProperty;
        private Property<float> dashCooldownProperty;

        #region Player Vairables
        /// <summary>
        /// Milliseconds of game time accumulated while the level runs; compared with nextDash to
        /// enforce the dash cooldown.
        /// </summary>
        float timePassed = 0;
        /// <summary>
        /// Horizontal speed as a non-negative magnitude; Update multiplies it by direction when
        /// writing rigid-body velocity.
        /// </summary>
        public float currentVolcity = 0;
        /// <summary>
        /// Start and current positions of a ground jump and of an air jump, in getPosition units
        /// (transform position times 100); their distance decides how long upward velocity is
        /// applied.
        /// </summary>
        Vector2 jumpingPosition;
        Vector2 jumpPosition;
        Vector2 airJumpPosition;
        Vector2 airJumpingPosition;
        bool jumpAnimationStarted = false;
        bool airJumpAnimationStarted = false;
        float currentFallingSpeed = 0;
        float bulletDamageBoost;
        #endregion
        //Stuff gotten from other objects
        ObjectHandle<CTileMapLayer> layerReference = null;
        /// <summary>
        /// Both keyed by the SerializedAssetId of a collectable's prefab instance: allCollectables
        /// holds one asset handle per prefab and collectablesCollected how many of that prefab were
        /// picked up. Both are passed to GameOver.
        /// </summary>
        Dictionary<ulong, ObjectHandle<CCollectable>> allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
        Dictionary<ulong, int> collectablesCollected = new Dictionary<ulong, int>();
        /// <summary>
        /// Counts of keys and quest objects held, keyed the same way by prefab asset id; the whole
        /// dictionary is handed to doors that open with a specific key.
        /// </summary>
        public Dictionary<ulong, int> ObjectsHeld = new Dictionary<ulong, int>();
        ObjectHandle<CTransform> transform;
        CSpriteAnimator animator;
        public CRigidBody rigidBody = null;
        /// <summary>
        /// Set by a side contact with the tile map while airborne and cleared near the end of every
        /// Update, so a grab continues only while the collider keeps reporting wall contact before
        /// each frame.
        /// </summary>
        bool wallGrabbing = false;
        /// <summary>
        /// Records that the first-frame velocity reset of the current grab has been done, so it
        /// happens once per grab and the force multiplier is cleared exactly once after the grab
        /// ends.
        /// </summary>
        bool wallGrabFirstFrameHandled = false;
        /// <summary>
        /// 1 when the grab came from a contact normal of +X, -1 for -X. It selects the wall-jump
        /// push direction, the animation after a wall jump, and which held direction lets go of the
        /// wall.
        /// </summary>
        int wallGrabDirection;
        /// <summary>
        /// While true, further damage is ignored and Update stops overwriting horizontal velocity,
        /// leaving knockback in charge. It is cleared after 300 ms or when a bounce ends.
        /// </summary>
        public bool takingDamage = false;
        float takingDamageCounter = 0f;
        float dashTimeCounter = 0;
        /// <summary>
        /// Milliseconds since the current wall jump began; at 225 the wall jump ends.
        /// </summary>
        double wallJumpingCounter = 0;
        double wallFrictionCounter = 0;
        bool wallJumping = false;
        bool collisionConfigured = false; // For some reason collision needs to be set up in update or you get double the collision calls
        bool setUpNPCinteration = false;
        bool jumpingAnim = false;
        /// <summary>
        /// Set when health drops below 1. While true, input is not read and the collision handler
        /// ignores every contact; TryRespawn clears it.
        /// </summary>
        public bool dying = false;
        double dyingtimepassed = 0;
        public int questItemCount = 0;
        /// <summary>
        /// Public flag; 300 ms after it is set, Update clears it along with takingDamage and zeroes
        /// horizontal velocity.
        /// </summary>
        public bool justBounced = false;
        float bounceTimeCounter = 0f;
        /// <summary>
        /// Created lazily in Update. The collider is subscribed before the model exists, so the
        /// collision handler checks it for null before every UI call.
        /// </summary>
        public GenericUIButtonOverlayModel UIModel
        {
            get;
            set;
        }

        public PlatformingPlayer(ISystemProvider systemProvider)
            : base(systemProvider)
        {
        }
        /// <summary>
        /// Runs setup as soon as the component is attached; Update repeats it later if the property
        /// bag was still missing then.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }
        /// <summary>
        /// Creates each tunable property with its default and editor label, then caches a typed
        /// handle to each. The animator and transform lookups after the guarded block run on every
        /// call, and an assigned idle animation becomes the animator's default and starts playing.
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                // Defaults: move speed 3, jump height 2, 0 air jumps, knockback 5, health 1, wall
                // grab on, gravity -30, acceleration 6, deceleration 10. Animation and sound slots
                // start empty.
                propBag.Ref.CreateProperty(PropertyBagNameMoveSpeed, "", "", true, false, false, 3.0f);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWallGrabRightAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWallGrabLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<int>(PropertyBagNameNumberOfAirJumps, "", "", true, false, false, 0);
                propBag.Ref.CreateProperty<float>(PropertyBagNameMonsterKnockback, "", "", true, false, false, 5f);
                propBag.Ref.CreateProperty<float>(PropertyBagNameJumpHeight, "", "", true, false, false, 2f);
                propBag.Ref.CreateProperty<float>(PropertyBagNamePlayerHealth, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<bool>(PorpertyBagNameWallGrabEnabled, "", "", true, false, false, true);
                propBag.Ref.CreateProperty<float>(PropertyBagNameGravityProperty, "", "", true, false, false, -30f);
                propBag.Ref.CreateProperty<float>(PropertyBagNameAccelProperty, "", "", true, false, false, 6f);
                propBag.Ref.CreateProperty<float>(PropertyBagNameDeccelProperty, "", "", true, false, false, 10f);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyBagNameJumpSound, "", "", true, false, false, null);

                // Friendly names and tooltips only set how a property is labelled in the bag; the
                // trailing spaces in several names are part of the stored label text.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpSound] = "Jump Sound";
                propBag.Ref.ToolTipMapping[PropertyBagNameJumpSound] = "This is a sound effect that plays every time your player jumps.";
                jumpAudioClip = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyBagNameJumpSound);

                propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningAnimation] = "Run Right      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningLeftAnimation] = "Run Left      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingAnimation] = "Jump Right";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleAnimation] = "Idle Right     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleLeftAnimation] = "Idle Left    ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die         ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameWallGrabRightAnimation] = "Wall Grab Right   ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameWallGrabLeftAnimation] = "Wall Grab Left   ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveSpeed] = "Move Speed       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameNumberOfAirJumps] = "Number Air Jumps ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMonsterKnockback] = "Damage Knockback";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpHeight] = "Jump Height      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerHealth] = "Health           ";
                propBag.Ref.FriendlyNameMapping[PorpertyBagNameWallGrabEnabled] = "Enable Wall Grab";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameGravityProperty] = "Game Gravity ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAccelProperty] = "Acceleration";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeccelProperty] = "Deceleration";
                // Gravity, acceleration and deceleration are filed under the physics category.
                propBag.Ref.PropertyCategory[PropertyBagNameGravityProperty] = "CPropBagCategory_physics";
                propBag.Ref.PropertyCategory[PropertyBagNameAccelProperty] = "CPropBagCategory_physics";
                propBag.Ref.PropertyCategory[PropertyBagNameDeccelProperty] = "CPropBagCategory_physics";
                // Dash labels and tooltips are set here, ahead of the CreateProperty calls for the
                // dash values further down.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDashSpeed] = "Dash Speed     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDashLength] = "Dash Length     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDashCooldown] = "Dash Cooldown  ";
                propBag.Ref.ToolTipMapping[PropertyBagNameDashSpeed] = "This is how fast the dash goes in seconds";
                propBag.Ref.ToolTipMapping[PropertyBagNameDashLength] = "This is how far the dash goes. 1 = 1 block in the editor.";
                propBag.Ref.ToolTipMapping[PropertyBagNameDashCooldown] = "This is how long in seconds it takes before you can dash again after you have dashed.";
                propBag.Ref.ToolTipMapping[PropertyBagNameGravityProperty] = "The amount of force that gravity is pushing the player down.  If you go above 0 then you will start to float away. -30 seems sort of realistic.";
                propBag.Ref.ToolTipMapping[PropertyBagNameAccelProperty] = "This changes how fast your player goes from 0 to your move speed. A higher number will make the player get to that speed faster. If it is 0 your player never start moving.";
                propBag.Ref.ToolTipMapping[PropertyBagNameDeccelProperty] = "This changes how fast your player goes from move speed to 0. If you have a small number here then your player will feel like they are walking on ice.";
                propBag.Ref.ToolTipMapping[PropertyBagNameMoveSpeed] = "This is the top speed of your player.";
                propBag.Ref.ToolTipMapping[PropertyBagNameNumberOfAirJumps] = "The number of times a player will jump in the air.";
                propBag.Ref.ToolTipMapping[PropertyBagNameMonsterKnockback] = "The amount of force that is applied to your player when you take damage. Bigger is farther and faster.";
                propBag.Ref.ToolTipMapping[PropertyBagNameJumpHeight] = "The maximum height of your players jump";
                propBag.Ref.ToolTipMapping[PropertyBagNamePlayerHealth] = "How much health your player has.";
                propBag.Ref.ToolTipMapping[PorpertyBagNameWallGrabEnabled] = "If this is checked, when your player jumps into a wall, they will latch onto it and play a wall grab animation.";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingLeftAnimation] = "Jump Left";
                // Dash defaults: speed 15, length 1.5, cooldown 1. Update multiplies length by 100
                // and cooldown by 1000 to get milliseconds, so the defaults give a 150 ms dash
                // covering about 15 × 0.15 = 2.25 units, and then a 1000 ms wait.
                propBag.Ref.CreateProperty(PropertyBagNameDashSpeed, "", "", true, false, false, 15f);
                propBag.Ref.CreateProperty(PropertyBagNameDashLength, "", "", true, false, false, 1.5f);
                propBag.Ref.CreateProperty(PropertyBagNameDashCooldown, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDashingRightAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDashingRightAnimation] = "Dash Right";
                dashingRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDashingRightAnimation);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDashingLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDashingLeftAnimation] = "Dash Left";
                dashingLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDashingLeftAnimation);
                // Stamina 10 becomes 1000 ms of grip through wallStaminaCounter; slide speed 6
                // becomes a force multiplier of 0.6, then 0.8 once stamina is used up.
                propBag.Ref.CreateProperty<float>(PropertyBagNameWallGrabStamina, "", "", true, false, false, 10f);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameWallGrabStamina] = "Wall Grab Stamina";
                propBag.Ref.ToolTipMapping[PropertyBagNameWallGrabStamina] = "How long in seconds your player can hang onto the wall before they let go and fall off. ";
                wallGrabStamina = propBag.Ref.GetProperty<float>(PropertyBagNameWallGrabStamina);
                propBag.Ref.CreateProperty<float>(PropertyBagNameWallGrabSlideSpeed, "", "", true, false, false, 6.0f);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameWallGrabSlideSpeed] = "Wall Slide Speed";
                propBag.Ref.ToolTipMapping[PropertyBagNameWallGrabSlideSpeed] = "How fast your player slides down the wall. Bigger number means you slide down faster.";
                wallGrabSlideSpeed = propBag.Ref.GetProperty<float>(PropertyBagNameWallGrabSlideSpeed);
                // The wall-jump default of 15 gives a push of 5 sideways and 7.5 upward in
                // wallJump.
                propBag.Ref.CreateProperty<float>(PropertyBagNameWallJumpHeight, "", "", true, false, false, 15f);

                propBag.Ref.FriendlyNameMapping[PropertyBagNameWallJumpHeight] = "Wall Jump Height";
                playerWallJumpHeight = propBag.Ref.GetProperty<float>(PropertyBagNameWallJumpHeight);

                // Every Property field that Update reads is fetched in this block, so the movement
                // code must not run before it has executed; Update returns early while propBag is
                // null.
                moveSpeedProperty = propBag.Ref.GetProperty<float>(PropertyBagNameMoveSpeed);
                runAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningAnimation);
                runLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningLeftAnimation);
                jumpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingAnimation);
                jumpLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingLeftAnimation);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation);
                idleLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation);
                rightGrabAnimProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWallGrabRightAnimation);
                leftGrabAnimProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWallGrabLeftAnimation);
                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation);
                numberOfAirJumpsProperty = propBag.Ref.GetProperty<int>(PropertyBagNameNumberOfAirJumps);
                monsterKnockback = propBag.Ref.GetProperty<float>(PropertyBagNameMonsterKnockback);
                playerJumpHeight = propBag.Ref.GetProperty<float>(PropertyBagNameJumpHeight);
                playerHealth = propBag.Ref.GetProperty<float>(PropertyBagNamePlayerHealth);
                wallGrabEnabled = propBag.Ref.GetProperty<bool>(PorpertyBagNameWallGrabEnabled);
                gravityProperty = propBag.Ref.GetProperty<float>(PropertyBagNameGravityProperty);
                accelProperty = propBag.Ref.GetProperty<float>(PropertyBagNameAccelProperty);
                decelProperty = propBag.Ref.GetProperty<float>(PropertyBagNameDeccelProperty);
                dashSpeedProperty = propBag.Ref.GetProperty<float>(PropertyBagNameDashSpeed);
                dashLengthProperty = propBag.Ref.GetProperty<float>(PropertyBagNameDashLength);
                dashCooldownProperty = propBag.Ref.GetProperty<float>(PropertyBagNameDashCooldown);
            }

            // These lookups run on every call, not only the first, so a later call picks up the
            // current animator and transform.
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            transform = EntityHandle.Ref.GetComponent<CTransform>();
            // The idle animation is optional; without one the animator keeps whatever default it
            // already had.
            if (animator != null && idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
            {
                // The asset cache is asked for a handle to the animation object held in the
                // property, and that handle becomes the default animation.
                animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
                animator.StartAnimation(animator.DefaultAnimation.Ref, false, true);
            }
        }

        /// <summary>
        /// One frame of player logic in this order: late setup, death, input, NPC panel, horizontal
        /// speed, wall grab, velocity write, jump start, dash, ground-jump rise, bounce, air-jump
        /// rise, landing reset, wall-jump and damage timers, wall-grab clear, idle animation, and
        /// the off-map check. Later steps overwrite velocity written by earlier ones, so this order
        /// decides which one wins.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            if (gameRunning)
            {

                // Late setup for the case where the bag was missing when the component was
                // attached.
                if (propBag == null)
                {
                    InitializePropertyBag();

                    // Gravity is applied through the scene's acceleration component; the player's
                    // gravity property overwrites that component's desired acceleration here,
                    // once.
                    var forceComponent = (ObjectHandle<CForceAccumulatorAcceleration>)EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CForceAccumulatorAcceleration>();
                    if (forceComponent != null)
                    {
                        forceComponent.Ref.DesiredAcceleration = new Vector3(0f, gravityProperty.Value, 0f);
                    }
                    // If the bag is still missing, every Property field is still null, so the
                    // frame ends here.
                    if (propBag == null)
                    {
                        return;
                    }
                    // This ensures that the checkpoint system works after editing in the Editor ^_^
                    playerStartingHealth = playerHealth.Value;
                }
                // Subscribes once; if the entity has no collider yet, the attempt repeats on later
                // frames.
                if (!collisionConfigured)
                {
                    var col = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;
                    if (col != null)
                    {
                        col.EntityCollisionEvent += new EventHandler<EntityCollisionEventArgs>(Col_EntityCollisionEvent);
                        collisionConfigured = true;
                    }
                    cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);
                }
                // The frame ends until a UI model can be created, so everything below may use
                // UIModel without a null check.
                if (UIModel == null)
                {
                    UIModel = GenericPlayerFunctions.SetUIModel(EntityHandle.Ref.Engine, systemProvider);
                    if (UIModel == null)
                    {
                        return;
                    }
                    // Health is passed to the UI as an int, so 2.7 is shown as 2.
                    UIModel.setPlayerHealth((int)playerHealth.Value);
                }
                // The player is expected to carry a CTileMapTile; its parent layer provides the
                // bounds used in the off-map check at the end of Update.
                if (layerReference == null)
                {
                    layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
                }

                // Fetched again every frame rather than cached.
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>().Ref;

                // Accumulates milliseconds, and pauses while gameRunning is false because this
                // code is skipped then.
                timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
                IInputSystem _inputSystem = systemProvider.GetSystem<IInputSystem>();
                // Any health below 1, such as 0.5, counts as dead. The branch clears speed, dash
                // and input so nothing later in the frame moves the player by steering.
                if (playerHealth.Value < 1f)
                {

                    dying = true;
                    currentVolcity = 0f;
                    dashing = false;
                    LeftInputPressed = false;
                    RightInputPressed = false;
                    AInputPressed = false;
                    BInputPressed = false;
                    // Falls back to the right-facing jump animation when no death animation is
                    // assigned; StartAnimation is called on every dying frame.
                    if (deathAnimationProperty != null)
                    {
                        if (deathAnimationProperty.Value != null)
                        {
                            animator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true);
                        }
                        else
                        {
                            animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                        }
                        // The wait is the current animation's MaxDuration treated as seconds and
                        // converted to milliseconds: for 0.8 the respawn or game over happens on
                        // the first frame after 800 ms of dying.
                        dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

                        // A respawn needs a checkpoint; the same elapsed test without one leads to
                        // the game-over branch below.
                        if (dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000f && CurrentCheckPoint != null)
                        {
                            TryRespawn();

                        }
                        else if (dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000f)
                        {
                            // Without a checkpoint, the scene's life-cycle component ends the game
                            // and receives both collectable tallies.
                            ObjectHandle<GenericGameLifeCycle> lifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (lifeCycle != null)
                            {
                                lifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                            }
                        }

                    }


                }


                // Input is read only while alive; while dying the flags stay as the death branch
                // cleared them.
                if (!dying)
                {
                    // Input management
                    if ((_inputSystem.RawKeyboard.Check(Keys.Left)) || (_inputSystem.Mapping.GetAxisMap("Joystick X").GetAxisValue() < 0))
                    {
                        // Keyboard Left or a negative joystick X sets the flag.
                        LeftInputPressed = true;
                    }
                    else if (_inputSystem.Mapping.GetAxisMap("Joystick X").GetAxisValue() == 0 || !_inputSystem.RawKeyboard.Check(Keys.Left))
                    {
                        // Reaching this branch means the Left key is up, so the else-if test
                        // always passes and the flag is cleared whenever the press test fails; the
                        // other three inputs follow the same pattern.
                        LeftInputPressed = false;
                    }
                    if (_inputSystem.RawKeyboard.Check(Keys.Right) || (_inputSystem.Mapping.GetAxisMap("Joystick X").GetAxisValue() > 0))
                    {
                        RightInputPressed = true;
                    }
                    else if (_inputSystem.Mapping.GetAxisMap("Joystick X").GetAxisValue() == 0 || !_inputSystem.RawKeyboard.Check(Keys.Right))
                    {
                        RightInputPressed = false;
                    }
                    // PGDA and PGDB are input-mapping button names; A also answers to Space and B
                    // to Right Control.
                    if (_inputSystem.Mapping.GetButton("PGDA").Status() || _inputSystem.RawKeyboard.Check(Keys.Space))
                    {
                        AInputPressed = true;
                    }
                    else if (_inputSystem.Mapping.GetButton("PGDA").Released() || !_inputSystem.RawKeyboard.Check(Keys.Space))
                    {
                        AInputPressed = false;
                    }
                    if ((_inputSystem.Mapping.GetButton("PGDB").Status()) || _inputSystem.RawKeyboard.Check(Keys.RightControl))
                    {
                        //Button is pressed:
                        BInputPressed = true;
                    }
                    else if (_inputSystem.Mapping.GetButton("PGDB").Released() || !_inputSystem.RawKeyboard.Check(Keys.RightControl))
                    {
                        //Button was released:
                        BInputPressed = false;
                    }
                }
                // Once found, the camera is told to follow this entity's transform in
                // side-scrolling mode; the search repeats on later frames until one is found.
                if (followingCamera == null)
                {
                    followingCamera = EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();
                    //This is set up so each player entity has a reference to a single 2DFollowingCamera, however this needs to stay updated because of time (Time is relative :O) 
                    if (followingCamera != null)
                    {
                        followingCamera.Ref.SetToFollow(EntityHandle.Ref.Transform.Ref);
                        followingCamera.Ref.sideScrollingCamera = true;
                    }
                }

                //////////////////////////////////////
                //NPC Interactions
                //////////////////////////////////////
                if (CurrentNPC != null && touchingNPC)
                {
                    // The panel is filled once per contact from the NPC's portrait animation and
                    // text, then setUpNPCinteration stops this block from repeating every frame.
                    ObjectHandle<CNPCBehavior> NPCBehaviorComponent = CurrentNPC.GetComponent<CNPCBehavior>();
                    if (!setUpNPCinteration)
                    {
                        UIModel.setNPCInfo(getCurrentNPCIcon(), getCurrentNPCIconSourceRect(), getCurrentNPCText());
                        // The portrait property is optional; without it the panel is shown with no
                        // animation.
                        ObjectHandle<SpriteAnimation> playerPortrait = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation").Value;
                        if (playerPortrait != null)
                        {
                            ObjectHandle<SpriteAnimation> npcAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(playerPortrait.Ref);
                            UIModel.setNPCAniamtion(npcAnimation);
                        }
                        UIModel.showNPCPanel();
                        setUpNPCinteration = true;
                    }

                    // Leaving an NPC is found by distance: once the straight-line distance between
                    // the NPC's reported position and getPosition exceeds 144, the panel closes
                    // and both sides clear their touching flags. getPosition scales the transform
                    // by 100, so for a position in the same units that is 1.44 world units.
                    Vector2 npcPos = NPCBehaviorComponent.Ref.getPostition();
                    Vector2 currentPosition = getPosition();

                    Vector2 dif = new Vector2(npcPos.X - currentPosition.X, npcPos.Y - currentPosition.Y);
                    float magnitude = (float)Math.Sqrt((dif.X * dif.X) + (dif.Y * dif.Y));
                    if (magnitude > 144)
                    {
                        touchingNPC = false;
                        setUpNPCinteration = false;
                        UIModel.hideNPCPanel();
                        NPCBehaviorComponent.Ref.touchingPlayer = false;
                    }
                }



                //////////////////////////////////////
                //Going Left
                //////////////////////////////////////
                if (!LeftInputPressed && !RightInputPressed)
                {
                    // Set true only when neither direction is held; the steering branches below
                    // clear it when a direction is held outside a dash.
                    noInput = true;
                }
                // A dash suppresses steering, so the dash keeps its direction and speed.
                if (LeftInputPressed && dashing == false)
                {
                    noInput = false;
                    //Check if previously not going left then need to change animation
                    if (direction == 1)
                    {
                        // Turning from right to left drops speed to zero, so the reversal starts
                        // accelerating from 0; in the air the left jump animation is shown.
                        currentVolcity = 0f;
                        if (grounded == false)
                        {
                            animator.StartAnimation(jumpLeftAnimationProperty.Value.Ref, false, false, true);
                        }
                    }
                    // While a wall jump is active the direction is locked, so the velocity set by
                    // wallJump is not redirected.
                    if (wallJumping == false)
                    {
                        direction = -1;
                        facingDirection = new Vector2(-1, 0);
                        moving = true;
                    }
                    //Check if wall grabbing means turn off flag
                    if (wallGrabDirection == -1)
                    {
                        // Holding the direction that matches a grab direction of -1 lets go of the
                        // wall.
                        wallGrabbing = false;
                    }
                    //Check if previously not grounded and re-enable previous animation
                    if (grounded)
                    {
                        animator.StartAnimation(runLeftAnimationProperty.Value.Ref, false, true);
                    }

                    // On the ground speed rises by acceleration times frame time, in the air at
                    // half that rate. With acceleration 6 at 60 frames per second that is 0.1 per
                    // frame grounded and 0.05 airborne, so a move speed of 3 is reached after half
                    // a second on the ground.
                    if (grounded)
                    {
                        currentVolcity += accelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds;
                    }
                    else
                    {
                        currentVolcity += accelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds / 2f;
                    }

                    //Cap at moveSpeedProperty
                    if (currentVolcity >= moveSpeedProperty.Value)
                    {
                        // Clamped to the move-speed property, which the speed upgrade pickup can
                        // raise.
                        currentVolcity = moveSpeedProperty.Value;
                    }
                }



                //////////////////////////////////////
                //Going Right
                //////////////////////////////////////
                if (RightInputPressed && dashing == false)
                {
                    // Same rules as the left branch with the signs swapped; here the airborne
                    // half-rate increase is written before the grounded one, which gives the same
                    // result.
                    noInput = false;
                    //Check if previously not going right and need to change animation
                    if (direction == -1)
                    {
                        currentVolcity = 0f;
                        if (grounded == false)
                        {
                            animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                        }
                    }
                    if (wallJumping == false)
                    {
                        direction = 1;
                        facingDirection = new Vector2(1, 0);
                        moving = true;
                    }
                    //Check if wall grabbing means turn off flag
                    if (wallGrabDirection == 1)
                    {
                        wallGrabbing = false;
                    }
                    //Check if previously not grounded and re-enable previous animation
                    if (grounded)
                    {
                        animator.StartAnimation(runAnimationProperty.Value.Ref, false, true);
                    }
                    else
                    {
                        currentVolcity += accelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds / 2f;
                    }
                    if (grounded)
                    {
                        currentVolcity += accelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds;
                    }
                    //Cap at moveSpeedProperty
                    if (currentVolcity >= moveSpeedProperty.Value)
                    {
                        currentVolcity = moveSpeedProperty.Value;
                    }
                }
                // Steering in the air from zero speed, for example right after a reversal reset
                // it, jumps straight to full move speed instead of accelerating.
                if (noInput == false && currentVolcity == 0 && grounded == false)
                {
                    currentVolcity = moveSpeedProperty.Value;
                }
                // Deceleration applies only on the ground with no direction held, so airborne
                // speed is kept. With deceleration 10, a speed of 3 reaches zero in 0.3 s; the
                // step below zero is clamped and moving is cleared, which lets the idle animation
                // play.
                if (grounded && noInput == true)
                {
                    if (currentVolcity > 0)
                    {
                        currentVolcity -= decelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds;
                    }
                    //Don't go bellow 0
                    if (currentVolcity < 0)
                    {
                        currentVolcity = 0;
                        moving = false;
                    }
                }
                // While airborne, a horizontal velocity above 10, such as one left by a knockback,
                // is halved each frame until it is 10 or less.
                if (!grounded && rigidBody.Velocity.X > 10)
                {
                    rigidBody.Velocity = new Vector3(rigidBody.Velocity.X / 2, rigidBody.Velocity.Y, rigidBody.Velocity.Z);
                }




                //////////////////////////////////////
                //Wall Grabbing the walls while falling Left or Right
                //////////////////////////////////////
                if (wallGrabbing)
                {
                    // While grabbing, no air jump is armed, and gravity's force category is scaled
                    // by the slide multiplier; once grip time passes the stamina limit, the larger
                    // second multiplier is used instead.
                    airJumpReady = false;

                    if (wallGrabSlideSpeed != null)
                    {
                        if (wallGrabSlideSpeed.Value != null)
                        {
                            // wallSlideSpeed divides by 10, so the default 6 gives a multiplier of
                            // 0.6.
                            float wallGrabFriction = wallSlideSpeed(wallGrabSlideSpeed.Value);
                            wallFriction = wallGrabFriction;
                        }
                    }
                    else
                    {
                        wallFriction = 0.6f;
                    }
                    // Grip time accumulates in milliseconds and is reset to 0 on any frame without
                    // a grab; since wallGrabbing is cleared every frame, one frame with no
                    // reported wall contact restarts the stamina count.
                    wallFrictionCounter += time.ElapsedGameTime.TotalMilliseconds;
                    // A fallback of 1000 ms is used when there is no stamina property;
                    // wallStaminaCounter multiplies by 100, so the default stamina of 10 also
                    // gives 1000 ms.
                    double staminaTime = 1000;
                    if (wallGrabStamina != null)
                    {
                        if (wallGrabStamina.Value != null)
                        {
                            staminaTime = wallStaminaCounter(wallGrabStamina.Value);
                        }
                    }
                    if (wallFrictionCounter > staminaTime)
                    {
                        if (wallGrabSlideSpeed != null)
                        {
                            if (wallGrabSlideSpeed.Value != null)
                            {
                                // After stamina runs out, wallSlideSpeed2 adds a third of the
                                // value: for 6, (2 + 6) / 10 = 0.8.
                                float wallGrabFriction = wallSlideSpeed2(wallGrabSlideSpeed.Value);
                                wallFriction = wallGrabFriction;
                            }
                        }
                        else
                        {
                            wallFriction = 0.9f;
                        }
                    }
                     
                    // Applied on every grabbing frame so the multiplier follows the stamina state.
                    rigidBody.SetForceCategoryMultiplier(ForceCategories.ForceCategory0, wallFriction);

                    // Only the first grabbing frame replaces velocity, setting vertical speed to 0
                    // and horizontal to speed times direction.
                    if (!wallGrabFirstFrameHandled)
                    {
                        //since we are opverwritting the force multiplier we don't actually care what the velocity was as long as it won't hurt
                        //us later, so overwrite it and be done with it....
                        wallGrabFirstFrameHandled = true;
                        rigidBody.Velocity = new Vector3(currentVolcity * direction, 0, 0);
                    }
                }
                else if (!wallGrabbing)
                {
                    // With no grab, the stored multiplier goes back to 1 and the rigid body's
                    // category override is cleared once, on the first frame after a grab.
                    wallFriction = 1f;
                    wallFrictionCounter = 0;
                    if (wallGrabFirstFrameHandled)
                    {
                        rigidBody.ClearForceCategoryMultiplier(ForceCategories.ForceCategory0);
                        wallGrabFirstFrameHandled = false;
                    }

                }

                //Enemy or npc pushing back check
                if (takingDamage == false && !wallJumping)
                {
                    // Under normal control horizontal velocity is written from speed and direction
                    // every frame; knockback and wall jumps are excluded so their velocity
                    // survives.
                    rigidBody.Velocity = new Vector3(currentVolcity * direction, rigidBody.Velocity.Y, 0);
                    // Positive Y is up here (jumps force Y to 8), so a falling speed beyond 12 is
                    // clamped to -12; rising speed is not limited.
                    if (Math.Abs(rigidBody.Velocity.Y) >= 12 && rigidBody.Velocity.Y < 0)
                    {
                        rigidBody.Velocity = new Vector3(rigidBody.Velocity.X, -12, rigidBody.Velocity.Z);
                    }
                }



                //////////////////////////////////////
                //Jumping
                //////////////////////////////////////
                if (AInputPressed == true && wallJumping == false)
                {
                    // Jump start. A press while grabbing a wall becomes a wall jump; otherwise it
                    // is allowed while the jump count is within the air-jump limit, and it starts
                    // an air jump if one is armed or a ground jump if the ground latch is set.
                    if (numberOfJumpsSinceLastGround <= numberOfAirJumpsProperty.Value && wallGrabbing == false)
                    {
                        // The sound plays only when one of the two jump kinds can start this
                        // frame, so it plays once per jump start even while A stays held.
                        if ((jumpAudioClip != null) && (jumpAudioClip.Value != null) && jumpAudioClip.Value.ReferenceIsValid)
                        {
                            if (canJumpFromGround || airJumpReady)
                            {
                                systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(jumpAudioClip.Value.Ref, false, false);
                            }
                        }
                        //Check for air jumps and the direction facing for the animation
                        if (airJumpReady)
                        {
                            // An armed air jump records its start point and switches from
                            // ground-jump state to air-jump state; the air-jump rise block below
                            // disarms airJumpReady later in this frame.
                            numberOfJumpsSinceLastGround++;
                            airJumpPosition = getPosition();
                            jumping = false;
                            airJumping = true;
                        }
                        //Check for cooldown
                        if (jumping == false && canJumpFromGround)
                        {
                            //Check for jumping and set jump health
                            jumpPosition = getPosition();
                            // A ground jump needs the latch from a grounded release and no ground
                            // jump already in progress.
                            jumping = true;
                            canJumpFromGround = false;
                            numberOfJumpsSinceLastGround++;
                        }
                    }
                    else if (wallGrabbing == true)
                    {
                        // The grab direction sets the sideways push, and wallJumping then locks
                        // direction and velocity until its 225 ms timer runs out.
                        wallJump();
                        wallJumping = true;
                    }
                }
                //When not jumping or wall grabbing when attempting to stop jumping but keeping air jump
                else if (AInputPressed == false)
                {
                    // Releasing A in the air with air jumps configured arms one; when none is
                    // armed, the ground jump's rise stops. Releasing on the ground sets the
                    // ground-jump latch again.
                    if (grounded == false && numberOfAirJumpsProperty.Value > 0)
                    {
                        airJumpReady = true;
                    }
                    if (airJumpReady == false)
                    {
                        jumping = false;
                    }
                    // Once an air jump is armed, the state of any earlier air jump is cleared so
                    // the next press starts a new one.
                    if (airJumpReady == true)
                    {
                        airJumping = false;
                        airJumpAnimationStarted = false;
                    }

                    if (grounded)
                    {
                        canJumpFromGround = true;
                    }
                }


                //////////////////////////////////////
                //Player Dash Checker
                //////////////////////////////////////
                if (BInputPressed == true && timePassed > nextDash && wallGrabbing == false)
                {
                    // Dash start needs B held, the cooldown passed and no wall grab. Clearing
                    // BInputPressed does not stop a held button from retriggering, because input
                    // is read again next frame; the cooldown is what spaces dashes, 1000 ms apart
                    // with the default of 1.
                    dashing = true;

                    nextDash = timePassed + (dashCooldownProperty.Value * 1000f);
                    BInputPressed = false;

                    // The animation follows facingDirection; when the dash animation slot holds no
                    // value, no new animation is started.
                    if (facingDirection == new Vector2(-1, 0) && dashing == true)
                    {
                        if (dashingLeftAnimationProperty != null)
                        {
                            if (dashingLeftAnimationProperty.Value != null && dashingLeftAnimationProperty.Value.Ref != null)
                            {
                                animator.StartAnimation(dashingLeftAnimationProperty.Value.Ref, false, true);
                            }
                        }
                        else
                        {
                            animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, true);
                        }
                    }
                    if (facingDirection == new Vector2(1, 0) && dashing == true)
                    {
                        if (dashingRightAnimationProperty != null)
                        {
                            if (dashingRightAnimationProperty.Value != null && dashingRightAnimationProperty.Value.Ref != null)
                            {
                                animator.StartAnimation(dashingRightAnimationProperty.Value.Ref, false, true);
                            }
                        }
                        else
                        {
                            animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, true);
                        }
                    }

                }
                // While dashing, horizontal velocity is forced to dash speed times direction and
                // vertical velocity to 0, overriding the earlier velocity write. After dash length
                // × 100 ms horizontal velocity is zeroed and the dash ends.
                if (dashing == true)
                {
                    dashTimeCounter += (float)time.ElapsedGameTime.TotalMilliseconds;
                    rigidBody.Velocity = new Vector3(dashSpeedProperty.Value * direction, 0, rigidBody.Velocity.Z);
                    if (dashTimeCounter >= dashLengthProperty.Value * 100f)
                    {
                        rigidBody.Velocity = new Vector3(0, rigidBody.Velocity.Y, rigidBody.Velocity.Z);
                        dashing = false;
                        dashTimeCounter = 0;
                    }
                }



                //////////////////////////////////////
                //For the Jumping Animation
                //////////////////////////////////////
                if (jumping == true && AInputPressed && airJumping == false && wallGrabbing == false)
                {
                    // Ground-jump rise: while A is held, upward velocity is forced to 8 until the
                    // player is jump height × 100 getPosition units from the start, which is jump
                    // height in world units. With height 2 the push stops after 2 units; releasing
                    // A earlier gives a shorter jump.
                    jumpingPosition = getPosition();
                    Vector2 dif = new Vector2(jumpPosition.X - jumpingPosition.X, jumpPosition.Y - jumpingPosition.Y);
                    float magnitude = (float)Math.Sqrt((dif.X * dif.X) + (dif.Y * dif.Y));
                    if (magnitude <= playerJumpHeight.Value * 100f)
                    {
                        grounded = false;
                        //Force setter
                        rigidBody.Velocity = new Vector3(rigidBody.Velocity.X, 8f, rigidBody.Velocity.Z);
                        // The jump animation starts once per jump, and only after the jump counter
                        // has been raised.
                        if (jumpAnimationStarted == false)
                        {
                            if (facingDirection == new Vector2(-1, 0) && numberOfJumpsSinceLastGround >= 1)
                            {
                                animator.StartAnimation(jumpLeftAnimationProperty.Value.Ref, true, false, true);
                                jumpAnimationStarted = true;
                            }
                            if (facingDirection == new Vector2(1, 0) && numberOfJumpsSinceLastGround >= 1)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, true, false, true);
                                jumpAnimationStarted = true;
                            }
                        }
                    }
                    // At exactly the limit both the push above and this stop run in the same
                    // frame.
                    if (magnitude >= playerJumpHeight.Value * 100f)
                    {
                        jumping = false;
                        jumpAnimationStarted = false;
                    }
                }

                //////////////////////////////////////
                //Bounce check
                //////////////////////////////////////
                if (justBounced == true)
                {
                    // 300 ms after a bounce, horizontal velocity is zeroed and damage immunity
                    // ends.
                    bounceTimeCounter += (float)time.ElapsedGameTime.TotalMilliseconds;
                    if (bounceTimeCounter >= 300)
                    {
                        rigidBody.Velocity = new Vector3(0, rigidBody.Velocity.Y, rigidBody.Velocity.Z);
                        justBounced = false;
                        takingDamage = false;
                        bounceTimeCounter = 0;
                    }
                }

                //////////////////////////////////////
                //For the Jumping Animation.
                //////////////////////////////////////
                if (AInputPressed == true && airJumping == true && jumping == false && wallGrabbing == false)
                {
                    // Air-jump rise works like the ground-jump rise but measures from
                    // airJumpPosition and disarms further air jumps. The comparisons are strict,
                    // so at exactly the limit neither branch runs.
                    airJumpReady = false;
                    airJumpingPosition = getPosition();
                    Vector2 dif = new Vector2(airJumpPosition.X - airJumpingPosition.X, airJumpPosition.Y - airJumpingPosition.Y);
                    float magnitude = (float)Math.Sqrt((dif.X * dif.X) + (dif.Y * dif.Y));
                    if (magnitude < playerJumpHeight.Value * 100f)
                    {
                        grounded = false;
                        rigidBody.Velocity = new Vector3(rigidBody.Velocity.X, 8f, rigidBody.Velocity.Z);
                        if (airJumpAnimationStarted == false)
                        {
                            if (facingDirection == new Vector2(-1, 0) && numberOfJumpsSinceLastGround >= 1)
                            {
                                animator.StartAnimation(jumpLeftAnimationProperty.Value.Ref, true, false, true);
                                airJumpAnimationStarted = true;
                            }
                            if (facingDirection == new Vector2(1, 0) && numberOfJumpsSinceLastGround >= 1)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, true, false, true);
                                airJumpAnimationStarted = true;
                            }

                        }
                    }
                    else if (magnitude > playerJumpHeight.Value * 100f)
                    {
                        airJumping = false;
                        jumping = false;
                    }
                }

                //////////////////////////////////////
                //Reset all jump related properties if on the ground.
                //////////////////////////////////////
                if (grounded)
                {

                    // Landing resets every jump and wall flag so the full jump budget is available
                    // again. Because grounded is cleared only by the jump rises, this runs on each
                    // frame after landing until the next jump.
                    numberOfJumpsSinceLastGround = 0;
                    jumping = false;
                    airJumping = false;
                    airJumpReady = false;
                    wallGrabbing = false;
                    wallJumping = false;
                }


                //////////////////////////////////////
                //Wall jumping and taking damage timers
                //////////////////////////////////////
                if (wallJumping == true)
                {
                    // During a wall jump the jump animation for the grab side plays. After 225 ms
                    // control returns, and if more than one jump has been counted, one is given
                    // back.
                    if (wallGrabDirection == 1)
                    {
                        animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                    }
                    else if (wallGrabDirection == -1)
                    {
                        animator.StartAnimation(jumpLeftAnimationProperty.Value.Ref, false, false, true);
                    }
                    wallGrabbing = false;
                    wallJumpingCounter += (float)time.ElapsedGameTime.TotalMilliseconds;
                    if (wallJumpingCounter >= 225)
                    {
                        wallJumping = false;
                        wallJumpingCounter = 0;
                        if (numberOfJumpsSinceLastGround > 1)
                        {
                            numberOfJumpsSinceLastGround--;
                        }
                    }
                }
                // Damage immunity lasts 300 ms and cancels any dash in progress.
                if (takingDamage == true)
                {
                    dashing = false;
                    takingDamageCounter += (float)time.ElapsedGameTime.TotalMilliseconds;
                    if (takingDamageCounter > 300)
                    {

                        takingDamage = false;
                        takingDamageCounter = 0f;
                    }
                }


                //////////////////////////////////////
                //Set idle Animation incase of not grabbing wall anymore
                //////////////////////////////////////
                wallGrabbing = false;

                // Idle plays when stopped on the ground and not dashing. moving is cleared only
                // when deceleration reaches zero, so idle waits until the player has fully
                // stopped. An empty left-idle slot starts nothing; a missing left-idle property
                // falls back to the right idle.
                if (dying == false && moving == false && grounded == true)
                {
                    if (facingDirection == new Vector2(-1, 0))
                    {
                        if (idleLeftAnimationProperty != null)
                        {
                            if (idleLeftAnimationProperty.Value != null)
                            {
                                if (dashing == false)
                                {
                                    animator.StartAnimation(idleLeftAnimationProperty.Value.Ref, false, true);
                                }
                            }
                        }
                        else
                        {
                            if (dashing == false)
                            {
                                animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true);
                            }
                        }
                    }
                    if (facingDirection == new Vector2(1, 0) && dashing == false)
                    {
                        animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true);
                    }
                }
                // Off-map check: the layer's bottom Y in tiles is scaled by tile size and
                // transformed into world space; a layer whose top and bottom Y are equal is
                // skipped. A player more than 5 units below that Y respawns at the checkpoint or
                // ends the game.
                if (layerReference != null && layerReference.Ref.BoundsTopLeft.Y != layerReference.Ref.BoundsBottomRight.Y)
                {
                    Vector3 pos = new Vector3(0, layerReference.Ref.BoundsBottomRight.Y, 0);
                    pos *= new Vector3(layerReference.Ref.InGameTileSize.X, layerReference.Ref.InGameTileSize.Y, 1);
                    pos = Vector3.Transform(pos, layerReference.Ref.EntityHandle.Ref.Transform.Ref.WorldTransformation);

                    const float OFF_MAP_BUFFER = 5f;

                    if (EntityHandle.Ref.Transform.Ref.Position.Y < pos.Y - OFF_MAP_BUFFER && CurrentCheckPoint != null)
                    {
                        // The checkpoint's Respawn decides canRespawn. If allowed, velocity is
                        // zeroed, the player is moved and health restored; unlike TryRespawn, this
                        // path does not update the UI health display or the dying fields.
                        CurrentCheckPoint.Respawn();
                        if (CurrentCheckPoint.canRespawn)
                        {
                            rigidBody.Velocity = new Vector3(0, 0, rigidBody.Velocity.Z);
                            transform.Ref.Position = CurrentCheckPoint.getPosition();
                            playerHealth.Value = playerStartingHealth;
                        }
                        else
                        {
                            //Put game over here
                            ObjectHandle<GenericGameLifeCycle> lifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (lifeCycle != null)
                            {
                                lifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                            }
                        }

                    }
                    else if (EntityHandle.Ref.Transform.Ref.Position.Y < pos.Y - OFF_MAP_BUFFER)
                    {
                        //Put game over here
                        ObjectHandle<GenericGameLifeCycle> lifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                        if (lifeCycle != null)
                        {
                            lifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets velocity directly from the wall-jump value: a third of it sideways in the grab
        /// direction and half of it upward. With the default 15 and a grab direction of -1 that is
        /// (-5, 7.5).
        /// </summary>
        void wallJump()
        {
            if (playerWallJumpHeight != null)
            {
                if (playerWallJumpHeight.Value != null)
                {
                    float wallJumpWidth = (playerWallJumpHeight.Value / 3) * wallGrabDirection;
                    float wallJumpHeight = playerWallJumpHeight.Value / 2;
                    rigidBody.Velocity = new Vector3(wallJumpWidth, wallJumpHeight, rigidBody.Velocity.Z);
                }
            }
            else
            {
                if (playerWallJumpHeight == null)
                {
                    if (playerWallJumpHeight.Value != null)
                    {
                        float wallJumpWidth = (playerWallJumpHeight.Value / 3) * wallGrabDirection;
                        float wallJumpHeight = playerWallJumpHeight.Value / 2;
                        rigidBody.Velocity = new Vector3(wallJumpWidth, wallJumpHeight, rigidBody.Velocity.Z);
                    }
                }
            }
        }

        /// <summary>
        /// Slide multiplier while stamina lasts: the property divided by 10.
        /// </summary>
        float wallSlideSpeed(float wallSlideSpeedProperty)
        {
            return wallSlideSpeedProperty / 10;

        }
        /// <summary>
        /// Slide multiplier after stamina is gone: (value / 3 + value) / 10, four thirds of the
        /// first one; for 9 that is (3 + 9) / 10 = 1.2.
        /// </summary>
        float wallSlideSpeed2(float wallSlideSpeedProperty)
        {
            float desiredWallSlideSpeed = (wallSlideSpeedProperty / 3);
            return (desiredWallSlideSpeed + wallSlideSpeedProperty) / 10;

        }
        /// <summary>
        /// Converts the stamina property to milliseconds by multiplying by 100: 10 gives 1000 ms.
        /// </summary>
        double wallStaminaCounter(float wallStaminaProperty)
        {
            return wallStaminaProperty * 100;
        }

        /// <summary>
        /// Rounds health up, so 0.2 reports as 1; returns 15 when there is no health property.
        /// </summary>
        public float getHealth()
        {
            if (playerHealth != null)
            {
                if (playerHealth.Value != null)
                {
                    return (float)Math.Ceiling(playerHealth.Value);
                }
            }
            return 15;
        }

        /// <summary>
        /// Damage entry point for other components. It is ignored while immune; otherwise it
        /// subtracts damage, starts immunity, and knocks the player back using the vector from this
        /// player to the other entity. Update ends immunity after 300 ms.
        /// </summary>
        public void TakeDamage(float damage, EntityBase collidedEntityHandle)
        {
            if (takingDamage == false)
            {
                playerHealth.Value -= damage;
                takingDamage = true;
                Vector2 monsterPosition = new Vector2(collidedEntityHandle.GetComponent<CTransform>().Ref.Position.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X, collidedEntityHandle.GetComponent<CTransform>().Ref.Position.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                KnockBack.TEMPKnock(EntityHandle.Ref, monsterPosition, gravityProperty.Value, 200, 25);
                if (UIModel != null)
                {
                    UIModel.setPlayerHealth((int)playerHealth.Value);
                }
            }
        }

        /// <summary>
        /// Runs for each collision the collider reports. Every component type is checked
        /// separately, so one entity carrying several of these components triggers each matching
        /// branch. Nothing is handled while dying.
        /// </summary>
        void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            if (EntityHandle != null)
            {
                if ((dying == false))
                {
                    if (EntityHandle.Ref != null)
                    {
                        animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

                        // Tile map contacts are sorted by exact normal values: Y of 1 lands the
                        // player, Y of -1 ends jump rises, and X of ±1 while airborne and not
                        // holding A starts a wall grab if enabled. Slanted normals match none of
                        // these.
                        ObjectHandle<CTileMapCompositeCollider> otherTilemapCollider = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
                        if (otherTilemapCollider != null && otherTilemapCollider.ReferenceIsValid)
                        {
                            if (e.ContactInformation.ContactNormal.Y == 1)
                            {
                                grounded = true;
                                jumpAnimationStarted = false;
                                airJumpAnimationStarted = false;
                            }
                            else if (e.ContactInformation.ContactNormal.Y == -1)
                            {
                                jumping = false;
                                airJumping = false;
                            }
                            else if (e.ContactInformation.ContactNormal.X == 1 && AInputPressed == false && grounded == false)
                            {
                                if (wallGrabEnabled.Value)
                                {
                                    currentVolcity = 0;
                                    wallGrabDirection = 1;
                                    // A +X normal uses the left-grab animation and a -X normal the
                                    // right-grab one; in both cases speed is zeroed.
                                    animator.StartAnimation(leftGrabAnimProperty.Value.Ref, false, true);
                                    wallGrabbing = true;
                                }
                            }
                            else if (e.ContactInformation.ContactNormal.X == -1 && AInputPressed == false && grounded == false && wallGrabEnabled.Value)
                            {
                                currentVolcity = 0;
                                wallGrabDirection = -1;
                                animator.StartAnimation(rightGrabAnimProperty.Value.Ref, false, true);
                                wallGrabbing = true;
                            }
                        }

                        // Flying monster: damage and knockback only when not already immune, then
                        // the jump animation plays.
                        ObjectHandle<CFlyingMonster> otherFlyingMonster = e.CollidedEntity.GetComponent<CFlyingMonster>();
                        if (otherFlyingMonster != null && otherFlyingMonster.ReferenceIsValid)
                        {
                            if (takingDamage == false)
                            {
                                takingDamage = true;
                                float damage = otherFlyingMonster.Ref.getDamage();
                                playerHealth.Value -= damage;
                                KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value);
                                if (UIModel != null)
                                {
                                    UIModel.setPlayerHealth((int)playerHealth.Value);
                                }
                            }
                            // Next(10, 12) returns 10 or 11, which become -1 or 1.
                            int directionOfPushBack = 0;
                            if (e.ContactInformation.ContactNormal.X == 0)
                            {
                                Random rand = new Random();
                                directionOfPushBack = rand.Next(10, 12);
                                if (directionOfPushBack == 10)
                                {
                                    directionOfPushBack = -1;
                                }
                                else if (directionOfPushBack == 11)
                                {
                                    directionOfPushBack = 1;
                                }
                            }

                            if (dying == false)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                            }


                        }
                        // Stomp enemy: a contact normal equal to the enemy's damage direction
                        // counts as a hit on the enemy and knocks the player back; any other
                        // contact damages the player when not immune. Knockback applies in both
                        // cases, and immunity is set on the second path even when no damage was
                        // dealt.
                        ObjectHandle<CStompDoomba> stompableDoomba = e.CollidedEntity.GetComponent<CStompDoomba>();
                        if (stompableDoomba != null && stompableDoomba.ReferenceIsValid)
                        {
                            if (e.ContactInformation.ContactNormal.Y == stompableDoomba.Ref.getDamageDirection().Y && e.ContactInformation.ContactNormal.X == stompableDoomba.Ref.getDamageDirection().X)
                            {
                                // The enemy's death animation starts once its reported hit value
                                // is 0 or less and it is not already dying.
                                int hit = stompableDoomba.Ref.getHit();
                                if (hit <= 0 && !stompableDoomba.Ref.dying)
                                {
                                    stompableDoomba.Ref.startDeathAnimation();
                                }
                                KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value);


                                if (dying == false)
                                {
                                    animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                                }
                            }
                            else
                            {
                                if (takingDamage == false && !stompableDoomba.Ref.dying)
                                {
                                    float damage = stompableDoomba.Ref.getDamage();
                                    playerHealth.Value -= damage;
                                    if (UIModel != null)
                                    {
                                        UIModel.setPlayerHealth((int)playerHealth.Value);
                                    }
                                }
                                KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value);
                                takingDamage = true;
                                if (dying == false)
                                {
                                    animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                                }
                            }

                        }

                        // Records which NPC the panel in Update should show and tells the NPC it
                        // is being touched.
                        ObjectHandle<CNPCBehavior> npc = e.CollidedEntity.GetComponent<CNPCBehavior>();
                        if (npc != null && npc.ReferenceIsValid)
                        {
                            touchingNPC = true;
                            CurrentNPC = e.CollidedEntity;
                            npc.Ref.touchingPlayer = true;
                        }

                        // Touching a checkpoint makes it current and marks it activated; the last
                        // one touched wins.
                        ObjectHandle<CCheckPoint> checkpoint = e.CollidedEntity.GetComponent<CCheckPoint>();
                        if (checkpoint != null && checkpoint.ReferenceIsValid)
                        {
                            CurrentCheckPoint = checkpoint.Ref;
                            checkpoint.Ref.activated = true;

                        }
                        ObjectHandle<CProjectileSwapper> swapper = e.CollidedEntity.GetComponent<CProjectileSwapper>();
                        if (swapper != null && swapper.ReferenceIsValid)
                        {
                        }
                        // Boss: damage, immunity, knockback and animation all happen only when not
                        // already immune.
                        ObjectHandle<CBossMonster> boss = e.CollidedEntity.GetComponent<CBossMonster>();
                        if (boss != null && boss.ReferenceIsValid)
                        {
                            if (takingDamage == false)
                            {
                                float damage = boss.Ref.getDamage();
                                playerHealth.Value -= damage;
                                takingDamage = true;
                                KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value);
                                if (UIModel != null)
                                {
                                    UIModel.setPlayerHealth((int)playerHealth.Value);
                                }
                                if (dying == false)
                                {
                                    animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                                }
                            }
                        }
                        // Projectiles flagged as coming from the player are ignored; others deal
                        // damage when not immune and always knock back.
                        ObjectHandle<CProjectile> otherEnemyProjectile = e.CollidedEntity.GetComponent<CProjectile>();
                        if (otherEnemyProjectile != null && otherEnemyProjectile.ReferenceIsValid && otherEnemyProjectile.Ref.originatedFromPlayer == false)
                        {
                            if (takingDamage == false)
                            {
                                takingDamage = true;
                                float damage = otherEnemyProjectile.Ref.getDamage();
                                playerHealth.Value -= damage;
                                if (UIModel != null)
                                {
                                    UIModel.setPlayerHealth((int)playerHealth.Value);
                                }
                            }
                            KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value);
                            if (dying == false)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                            }
                        }

                        // Puzzle blocks count as ground when the normal has Y of 1; any other
                        // contact tells the block the player is touching it.
                        ObjectHandle<CPuzzleBlockBehavior> puzzleBlanket = e.CollidedEntity.GetComponent<CPuzzleBlockBehavior>();
                        if (puzzleBlanket != null && puzzleBlanket.ReferenceIsValid)
                        {
                            if (e.ContactInformation.ContactNormal.Y == 1)
                            {
                                grounded = true;
                                jumpAnimationStarted = false;
                                airJumpAnimationStarted = false;
                            }
                            else
                            {
                                puzzleBlanket.Ref.touchingPlayer = true;
                            }
                        }

                        // CDoombaBehavior: damage when not immune, with knockback and the jump
                        // animation on every contact.
                        ObjectHandle<CDoombaBehavior> doomba = e.CollidedEntity.GetComponent<CDoombaBehavior>();
                        if (doomba != null && doomba.ReferenceIsValid)
                        {
                            if (takingDamage == false)
                            {
                                float damage = doomba.Ref.getDamage();
                                playerHealth.Value -= damage;
                                takingDamage = true;
                                if (UIModel != null)
                                {
                                    UIModel.setPlayerHealth((int)playerHealth.Value);
                                }

                            }
                            KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value);
                            if (dying == false)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                            }
                        }

                        // Fighting monsters deal damage only while charging and not immune, but
                        // knock the player back on every contact.
                        ObjectHandle<CFightingMonster> jungleMonster = e.CollidedEntity.GetComponent<CFightingMonster>();
                        if (jungleMonster != null && jungleMonster.ReferenceIsValid)
                        {

                            if (takingDamage == false && jungleMonster.Ref.charging == true)
                            {
                                float damage = jungleMonster.Ref.getDamage();
                                playerHealth.Value -= damage;
                                takingDamage = true;
                                if (UIModel != null)
                                {
                                    UIModel.setPlayerHealth((int)playerHealth.Value);
                                }
                            }
                            KnockBack.knockMeBack(EntityHandle.Ref, e, monsterKnockback.Value);
                            if (dying == false)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                            }
                        }

                        // Collectables are tallied by the asset id of their prefab instance, so
                        // copies of one prefab add to one count, and allCollectables gets one
                        // cached handle per prefab. The collectable's dying flag keeps it from
                        // being counted again while its death animation plays.
                        ObjectHandle<CCollectable> collectable = e.CollidedEntity.GetComponent<CCollectable>();
                        if (collectable != null && collectable.ReferenceIsValid)
                        {
                            Scene parentScene = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;
                            var twinprefabInstance = collectable.Ref.ParentTwinPrefabInstance.BaseRef as CCollectable;

                            if (!collectable.Ref.dying)
                            {
                                ulong totallyPersonalCollectablesNamedKey = twinprefabInstance.SerializedAssetId;
                                if (collectablesCollected.ContainsKey(totallyPersonalCollectablesNamedKey))
                                {
                                    collectablesCollected[totallyPersonalCollectablesNamedKey]++;
                                }
                                else
                                {
                                    collectablesCollected[totallyPersonalCollectablesNamedKey] = 1;
                                }
                                if (!allCollectables.ContainsKey(totallyPersonalCollectablesNamedKey))
                                {
                                    allCollectables[totallyPersonalCollectablesNamedKey] = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CCollectable>(twinprefabInstance);

                                }
                                collectable.Ref.startDeathAnimation();
                                if (UIModel != null)
                                {
                                    UIModel.addMoney(collectable.Ref.getValue());
                                }
                            }
                        }

                        // Doors with a collectable value above zero are paid for with money from
                        // the UI model. Other closed doors open through OpenWithKey with the held
                        // objects when CheckForKey passes, or else by spending one key from the UI
                        // count.
                        ObjectHandle<CDoorBehavior> door = e.CollidedEntity.GetComponent<CDoorBehavior>();
                        if (door != null && door.ReferenceIsValid && door.Ref.getCollectableValue() > 0)
                        {
                            if (!door.Ref.open && UIModel != null && UIModel.getMoney() >= door.Ref.getCollectableValue())
                            {
                                UIModel.useMoney(door.Ref.getCollectableValue());
                                door.Ref.openDoor();
                            }
                        }
                        else if (door != null && door.ReferenceIsValid && !door.Ref.open)
                        {
                            if (door.Ref.CheckForKey())
                            {
                                door.Ref.OpenWithKey(ObjectsHeld);
                            }
                            else if (UIModel != null && UIModel.getKeysNumber() > 0)
                            {
                                if (UIModel != null)
                                {
                                    UIModel.useKey();
                                }
                                door.Ref.openDoor();
                            }
                        }

                        // A key raises inventory_keys and its prefab's count in ObjectsHeld, which
                        // OpenWithKey later receives.
                        ObjectHandle<CKeyBehavior> key = e.CollidedEntity.GetComponent<CKeyBehavior>();
                        if (key != null && key.ReferenceIsValid)
                        {
                            if (!key.Ref.dying)
                            {
                                inventory_keys++;
                                var twinprefabInstance = ((CKeyBehavior)key.Ref.ParentTwinPrefabInstance.BaseRef);
                                ulong assetId = twinprefabInstance.SerializedAssetId;
                                if (!ObjectsHeld.ContainsKey(assetId))
                                {
                                    ObjectsHeld.Add(assetId, 0);
                                }
                                ObjectsHeld[assetId] += 1;
                                if (UIModel != null)
                                {
                                    UIModel.addKeyUI();
                                }
                                key.Ref.startDeathAnimation();
                            }
                        }

                        // A health upgrade adds to current health, not to playerStartingHealth, so
                        // a later respawn returns to the starting value.
                        ObjectHandle<CMaxHealthUpgrade> CMaxHealthUpgrade = e.CollidedEntity.GetComponent<CMaxHealthUpgrade>();
                        if (CMaxHealthUpgrade != null && CMaxHealthUpgrade.ReferenceIsValid)
                        {
                            if (!CMaxHealthUpgrade.Ref.dying)
                            {
                                playerHealth.Value += (float)CMaxHealthUpgrade.Ref.getHealthValueUpgrade();
                                if (UIModel != null)
                                {
                                    UIModel.setPlayerHealth((int)playerHealth.Value);
                                }
                                CMaxHealthUpgrade.Ref.startDeathAnimation();
                            }
                        }

                        // A speed upgrade raises the move-speed property itself, which is the cap
                        // used by steering in Update.
                        ObjectHandle<CSpeedUpgrade> CSpeedUpgrade = e.CollidedEntity.GetComponent<CSpeedUpgrade>();
                        if (CSpeedUpgrade != null && CSpeedUpgrade.ReferenceIsValid)
                        {
                            if (!CSpeedUpgrade.Ref.dying)
                            {
                                moveSpeedProperty.Value += CSpeedUpgrade.Ref.getSpeedUpgradeValue();

                                CSpeedUpgrade.Ref.startDeathAnimation();
                            }
                        }
                        // A damage upgrade adds its value to bulletDamageBoost.
                        ObjectHandle<CDamagePowerup> CDamageUpgrade = e.CollidedEntity.GetComponent<CDamagePowerup>();
                        if (CDamageUpgrade != null && CDamageUpgrade.ReferenceIsValid)
                        {
                            if (!CDamageUpgrade.Ref.dying)
                            {
                                bulletDamageBoost += CDamageUpgrade.Ref.getDamageUpgradeValue();

                                CDamageUpgrade.Ref.startDeathAnimation();
                            }
                        }

                        // Starts the pickup's death animation at the player's position, then
                        // removes this player entity from the scene and unloads this component
                        // from the asset cache.
                        ObjectHandle<CRemovePlayerCollectable> removePlayerCollectable = e.CollidedEntity.GetComponent<CRemovePlayerCollectable>();
                        if (removePlayerCollectable != null && removePlayerCollectable.ReferenceIsValid)
                        {
                            if (!removePlayerCollectable.Ref.dying)
                            {
                                removePlayerCollectable.Ref.startDeathAnimation(new Vector2(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y));

                                EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                                systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                            }
                        }

                        // Spikes set health to 0, so the next Update starts the death sequence.
                        ObjectHandle<CSpike> spike = e.CollidedEntity.GetComponent<CSpike>();
                        if (spike != null && spike.ReferenceIsValid)
                        {
                            playerHealth.Value = 0;
                        }

                        // A finish line whose scene property is 0 ends the game through the
                        // life-cycle component; other values are not handled here.
                        ObjectHandle<CFinishLine> finishline = e.CollidedEntity.GetComponent<CFinishLine>();
                        if (finishline != null && finishline.ReferenceIsValid)
                        {
                            if (finishline.Ref.sceneToLoadProperty != null)
                            {
                                if (finishline.Ref.sceneToLoadProperty.Value == 0)
                                {
                                    //put game over here
                                    ObjectHandle<GenericGameLifeCycle> lifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                                    if (lifeCycle != null)
                                    {
                                        lifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                                    }
                                }
                            }
                        }

                        // Quest Management
                        ObjectHandle<QuestObject> questObject = e.CollidedEntity.GetComponent<QuestObject>();
                        // Quest objects are counted both in questItemCount and per prefab in
                        // ObjectsHeld, and the UI shows the per-prefab count. Completion is
                        // checked only against the last quest NPC touched, so that NPC must have
                        // been touched before the final item is picked up.
                        if (questObject != null && questObject.ReferenceIsValid)
                        {
                            if (!questObject.Ref.dying)
                            {
                                questItemCount++;
                                var twinprefabInstance = ((QuestObject)questObject.Ref.ParentTwinPrefabInstance.BaseRef);
                                ulong assetId = twinprefabInstance.SerializedAssetId;
                                if (!ObjectsHeld.ContainsKey(assetId))
                                {
                                    ObjectsHeld.Add(assetId, 0);
                                }
                                ObjectsHeld[assetId] += 1;
                                if (UIModel != null)
                                {
                                    UIModel.setQuestObjectsNumber(ObjectsHeld[assetId]);
                                }
                                questObject.Ref.startDeathAnimation();
                            }
                            if (CurrentQuestNPC != null)
                            {
                                int numberOfQuestItemsToFinishQuest = CurrentQuestNPC.GetComponent<CPropertyBag>().Ref.GetProperty<int>("Number of Quest Objects").Value;
                                if (questItemCount >= numberOfQuestItemsToFinishQuest)
                                {
                                    if (CurrentQuestNPC.GetComponent<CQuestNPC>().Ref != null)
                                    {
                                        CurrentQuestNPC.GetComponent<CQuestNPC>().Ref.questFinished = true;
                                    }

                                }
                            }
                        }

                        // Touching a quest NPC makes it the target of the completion check above.
                        ObjectHandle<CQuestNPC> QuestNPC = e.CollidedEntity.GetComponent<CQuestNPC>();
                        if (QuestNPC != null && QuestNPC.ReferenceIsValid)
                        {
                            CurrentQuestNPC = e.CollidedEntity;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The icon is the atlas texture of the first frame of the NPC's portrait animation,
        /// returned as an asset-cache handle; null when there is no NPC or no portrait. The
        /// animation must have at least one frame.
        /// </summary>
        public ObjectHandle<STexture> getCurrentNPCIcon()
        {

            if (CurrentNPC != null)
            {
                ObjectHandle<SpriteAnimation> playerPortrait = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation").Value;
                if (playerPortrait != null)
                {
                    return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<STexture>(playerPortrait.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceAtlas.Texture.Ref);

                }

            }
            return null;
        }

        /// <summary>
        /// The first portrait frame's rectangle within that atlas, or an empty rectangle when there
        /// is no NPC or portrait.
        /// </summary>
        public Rectangle getCurrentNPCIconSourceRect()
        {
            if (CurrentNPC != null)
            {
                ObjectHandle<SpriteAnimation> playerPortrait = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation").Value;
                if (playerPortrait != null)
                {
                    return playerPortrait.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceRectangle;

                }

            }
            return new Rectangle(0, 0, 0, 0);
        }

        /// <summary>
        /// Returns the transform's X and Y times 100, the unit used for jump heights and NPC
        /// distance: (1.5, 2) gives (150, 200). Without a transform it returns (100, 100).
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
        /// Reads the NPC's text, keeps it in NPCText and returns it; otherwise returns a fixed
        /// fallback message.
        /// </summary>
        public string getCurrentNPCText()
        {

            if (CurrentNPC != null)
            {
                ObjectHandle<CNPCBehavior> currentNPCComponent = CurrentNPC.GetComponent<CNPCBehavior>();
                if (currentNPCComponent != null)
                {
                    if (currentNPCComponent.Ref != null)
                    {
                        NPCText = currentNPCComponent.Ref.getNPCTextPropertyValue();
                        return NPCText;
                    }
                }
            }
            return "Something is broken if you could tell sytedex in the discord server that this happened that would be so nice.";
        }

        /// <summary>
        /// Needs CurrentCheckPoint to be set. The checkpoint's Respawn decides canRespawn: if
        /// allowed, the player moves there with starting health, dying is cleared and the death
        /// timer reset; otherwise the game ends.
        /// </summary>
        public void TryRespawn()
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
                //Put game over here
                ObjectHandle<GenericGameLifeCycle> lifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                if (lifeCycle != null)
                {
                    lifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                }
            }
        }

        /// <summary>
        /// Lets Update run and records current health as the value that respawns restore.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
            if (playerHealth != null)
            {
                playerStartingHealth = playerHealth.Value;
            }
        }

        /// <summary>
        /// Stops Update from running; all other state is left as it is.
        /// </summary>
        public void LevelEnd()
        {
            gameRunning = false;
        }
    }
}
