/*
 * Drives a top-down RPG player entity. When the component is added it creates its tunable settings
 * in the entity's property bag: speed, health, damage, acceleration, animations, sounds and a
 * location marker. While the level runs, each Update handles tap-to-move toward a spawned marker,
 * a three-step attack combo, dodging, knockback, death and checkpoint respawn, all sharing the
 * `direction` and `currentVelocity` fields. The collider's collision event changes health, money,
 * keys, quest counts and the collectable tallies that end-of-game calls receive. Game-logic
 * positions are kept at 100 times world units and divided by 100 again wherever a marker is placed
 * in the world.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.TEMP_POCKET_STUFF.TopDownObjects;
using System;
using System.Collections.Generic;
using Vector = Microsoft.Xna.Framework.Vector2;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// Player component: `Update` runs the per-frame state machine, `Col_EntityCollisionEvent`
    /// reacts to touching other entities, and `getHit`, `getDamage`, `getPosition` and `getHealth`
    /// are what other objects call. Nothing in `Update` runs until `LevelStart` sets `gameRunning`.
    /// </summary>
    public class CRPGPlayer : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        /// <summary>
        /// Keys under which the player's settings live in the entity's property bag. Lookups must
        /// match exactly, so the leading and trailing spaces in the move and idle keys are part of
        /// the name.
        /// </summary>
        public const String PropertyBagNameMoveSpeed = "Player Move Speed";
        public const String PropertyBagNameMoveAnimation = " Move ";
        public const String PropertyBagNameAttackAnimation = "Attack";
        public const String PropertyBagNameIdleAnimation = " Idle ";
        public const String PropertyBagNamePlayerHealth = "Player Health";
        public const String PropertyBagNamePlayerMeleeDamage = "CRPGPlayerMeleeDamage";
        public const String PropertyBagNamePlayerDodgeAnimation = "CRPGPlayerDodgeAnimation";
        public const String PropertyBagNamePlayerComboOneAnimation = "CRPGPlayerComboOneAnimation";
        public const String PropertyBagNamePlayerComboTwoAnimation = "CRPGPlayerComboTwoAnimation";
        public const String PropertyBagNameDeathAnimation = "CRPGPlayer DeathAnimation";
        public const String PropertyBagNameAccelProperty = "CShootingPlayerAccelProperty";
        public const String PropertyBagNameDeccelProperty = "CShootingPlayerDeccelProperty";
        /// <summary>
        /// Set only by `LevelStart` and `LevelEnd`; while it is false, `Update` does nothing beyond
        /// the base update.
        /// </summary>
        public bool gameRunning { get; private set; }
        /// <summary>
        /// Created lazily in `Update` through `GenericPlayerFunctions.SetUIModel`. It stays null
        /// until that succeeds, which is why most health and pickup code checks it before use.
        /// </summary>
        public GenericUIButtonOverlayModel UIModel { get; private set; }

        /// <summary>
        /// Holds the last text read from an NPC by `getCurrentNPCText`.
        /// </summary>
        private String NPCText = "No text";

        /// <summary>
        /// Property bag keys for the attack, combo and dodge sound clips. An empty clip is skipped
        /// when played, so a missing sound never blocks its action.
        /// </summary>
        private const String PropertyNameAttackSound = "CRPGPlayerAttackSoundProperty";
        private const String PropertyNameCombo1Sound = "CRPGPlayerCombo1SoundProperty";
        private const String PropertyNameCombo2Sound = "CRPGPlayerCombo2SoundProperty";
        private const String PropertyNameDodgeSound = "CRPGPlayerDodgeSoundProperty";
        private Property<ObjectHandle<AudioClip>> attackSound;
        private Property<ObjectHandle<AudioClip>> combo1Sound;
        private Property<ObjectHandle<AudioClip>> combo2Sound;
        private Property<ObjectHandle<AudioClip>> dodgeSound;

        /// <summary>
        /// When no marker animation is assigned, `spawnLocationMarker` returns null, so no marker
        /// is shown and a new spawn is tried on every tap.
        /// </summary>
        public const String PropertyNameLocationMarkerAnimation = "CRPGPlayer_LocationMarker";
        private Property<ObjectHandle<SpriteAnimation>> locationMarkerAnimationProperty;

        /// <summary>
        /// Set by a collision with an NPC and cleared in `Update` once the NPC is more than 100
        /// scaled units away.
        /// </summary>
        public bool touchingNPC = false;
        private EntityBase CurrentNPC = null;

        /// <summary>
        /// Looked up on each `Update` until a camera is found; it is then told to follow this
        /// entity's transform once.
        /// </summary>
        private ObjectHandle<C2DFollowingCamera> followingCamera;

        private ObjectHandle<CPropertyBag> propBag;
        private Property<float> moveSpeedProperty;

        /// <summary>
        /// Public so other code can read it. Monster contact, projectiles, `getHit` and spikes
        /// lower it, health upgrades raise it, and any value below 1 starts the death sequence in
        /// `Update`.
        /// </summary>
        public Property<float> playerHealth;
        private Property<float> playerMeleeDamage;

        /// <summary>
        /// Total of quest objects picked up, across every kind. It is compared with the requirement
        /// of the last quest NPC touched.
        /// </summary>
        public int questItemCount = 0;

        /// <summary>
        /// Last entity with a `CQuestNPC` component the player collided with; null until one is
        /// touched.
        /// </summary>
        private EntityBase CurrentQuestNPC = null;

        private Property<float> accelProperty;
        private Property<float> decelProperty;
        /// <summary>
        /// Incremented once for each key picked up.
        /// </summary>
        private int inventory_keys = 0;

        /// <summary>
        /// Counts of held keys and quest objects, keyed by the `SerializedAssetId` of the item's
        /// parent prefab, so copies of one prefab share a count. Doors receive it in `OpenWithKey`.
        /// </summary>
        public Dictionary<ulong, int> ObjectsHeld = new Dictionary<ulong, int>();

        /// <summary>
        /// Creates the two collectable dictionaries before any collision can write to them, and
        /// reads the screen size from the engine once.
        /// </summary>
        public CRPGPlayer(ISystemProvider systemProvider)
            : base(systemProvider)
        {
            allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
            collectablesCollected = new Dictionary<ulong, int>();
            screenWidth = systemProvider.GetSystem<IEngineSystem>().Engine.ScreenWidth;
            screenHeight = systemProvider.GetSystem<IEngineSystem>().Engine.ScreenHeight;
        }

        /// <summary>
        /// The entity handle is available from here on, so the property bag setup is done at this
        /// point.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> attackAnimationProperty;

        private Property<ObjectHandle<SpriteAnimation>> dodgeAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> comboOneAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> comboTwoAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;

        private float screenWidth;
        private float screenHeight;

        /// <summary>
        /// Knockback state: a monster collision sets these fields, and `Update` applies the push
        /// for 200 ms along the stored contact normal, scaled by the monster's knockback.
        /// </summary>
        private bool startKnockback;
        private double knockbackTimePassed;
        private Vector3 collisionDirectionForKnockback;
        /// <summary>
        /// The last monster collided with; the knockback step reads its `getKnockback` each frame.
        /// </summary>
        private ObjectHandle<TopDownRPGMonster> monster;

        /// <summary>
        /// Tap target marker. It is spawned on the first tap, moved on later taps, and removed and
        /// unloaded once the player gets within 25 scaled units of the target.
        /// </summary>
        private EntityBase locationMarker;
        /// <summary>
        /// Latest checkpoint touched. While it is null, death and spikes go straight to game over
        /// instead of a respawn.
        /// </summary>
        private CCheckPoint CurrentCheckPoint;
        /// <summary>
        /// Makes the collision handler get subscribed only once, even though `Update` keeps
        /// checking until a collider exists.
        /// </summary>
        private bool collisionConfigured;

        /// <summary>
        /// Unit vector from the player toward the last tap target. Walking, attack lunges and
        /// dodges all move along it, and it keeps its value between taps.
        /// </summary>
        private Vector direction;
        private Vector playerPosition;
        private Vector targetPosition;
        /// <summary>
        /// Walking speed ramped up by the acceleration property and down by the deceleration
        /// property, capped at the move speed and never below 0. It is not reset on a new tap, so
        /// changing target keeps the current speed.
        /// </summary>
        private float currentVelocity;

        /// <summary>
        /// Guards property creation in `InitializePropertyBag` against being repeated when `Update`
        /// calls it again.
        /// </summary>
        private bool propertyBagInitialized;
        private CTransform transform;

        /// <summary>
        /// `attacking` drives the lunge and its timer, and `attackInProgress` blocks new attack
        /// input. Both are set when an attack starts and cleared together once the current
        /// animation's duration has passed.
        /// </summary>
        public bool attacking;
        private bool attackInProgress;
        private double attackingTimePassed;
        public bool dodging;
        private double dodgeTimePassed;
        /// <summary>
        /// Combo step: presses go 1, 2, 3, then the fourth press wraps to 0. On step 0 the attack
        /// flags are still set, but no sound, animation or lunge speed is chosen.
        /// </summary>
        private int attackNumber;
        public bool dying;
        private double dyingtimepassed;
        /// <summary>
        /// Health value read on the first running frame; a checkpoint respawn restores it. Health
        /// upgrades picked up later do not change it.
        /// </summary>
        private float playerStartingHealth;
        private bool startingHealthCaptured;

        private ObjectHandle<CTileMapLayer> layerReference;

        /// <summary>
        /// Passed to `GameOver`. The first holds one handle per collectable prefab id, and the
        /// second counts how many of each were picked up.
        /// </summary>
        private Dictionary<ulong, ObjectHandle<CCollectable>> allCollectables;
        private Dictionary<ulong, int> collectablesCollected;

        /// <summary>
        /// Makes the NPC panel be filled and shown only once per contact; it is cleared when the
        /// player walks out of range.
        /// </summary>
        private bool setUpNPCinteration;
        /// <summary>
        /// Damage cooldown: after a `getHit` lands, further `getHit` calls are ignored until
        /// `Update` has counted 200 ms.
        /// </summary>
        private bool takingDamage;
        private float takingDamageCounter;

        /// <summary>
        /// Creates every player property with its default value, display name and category, then
        /// caches the `Property` objects so `Update` can read their current `.Value` each frame.
        /// The guard covers only creation and caching; the idle-animation setup at the end runs on
        /// every call.
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Speed, health and damage all default to 1.0.
                propBag.Ref.CreateProperty(PropertyBagNameMoveSpeed, "", "", true, false, false, 1.0f);
                propBag.Ref.CreateProperty(PropertyBagNamePlayerHealth, "", "", true, false, false, 1.0f);
                propBag.Ref.CreateProperty(PropertyBagNamePlayerMeleeDamage, "", "", true, false, false, 1.0f);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, "", "", true,
                    false, false);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveAnimation, "", "", true,
                    false, false);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackAnimation, "", "", true,
               false, false);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerComboOneAnimation, "", "", true,
               false, false); 
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerComboTwoAnimation, "", "", true,
               false, false); 
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerDodgeAnimation, "", "", true,
               false, false);
                // Acceleration and deceleration defaults are per second, for example 5 units/s² up
                // and 10 units/s² down.
                propBag.Ref.CreateProperty<float>(PropertyBagNameAccelProperty, "", "", true, false, false, 5f);
                propBag.Ref.CreateProperty<float>(PropertyBagNameDeccelProperty, "", "", true, false, false, 10f);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true,
               false, false);

                // Display labels for the property bag; the padding spaces are part of each label.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveSpeed] = "Move Speed      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveAnimation] = "Moving      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAttackAnimation] = "Attack      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleAnimation] = "Idle         ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerHealth] = "Health       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerMeleeDamage] = "Damage       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerComboOneAnimation] = "Combo 1       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerComboTwoAnimation] = "Combo 2       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerDodgeAnimation] = "Dodge       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die         ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAccelProperty] = "Acceleration";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeccelProperty] = "Deceleration";
                // Puts acceleration and deceleration in the same category.
                propBag.Ref.PropertyCategory[PropertyBagNameAccelProperty] = "CPropBagCategory_physics";
                propBag.Ref.PropertyCategory[PropertyBagNameDeccelProperty] = "CPropBagCategory_physics";

                // The cached objects are read through `.Value` every frame, not copied, so the
                // later upgrade pickups that write to `.Value` change the values `Update` uses.
                moveSpeedProperty = propBag.Ref.GetProperty<float>(PropertyBagNameMoveSpeed, false);
                playerHealth = propBag.Ref.GetProperty<float>(PropertyBagNamePlayerHealth, false);
                playerMeleeDamage = propBag.Ref.GetProperty<float>(PropertyBagNamePlayerMeleeDamage, false);

                moveAnimationProperty =
               propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveAnimation, false);

                attackAnimationProperty =
               propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackAnimation, false);

                idleAnimationProperty =
               propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, false);

                comboOneAnimationProperty =
               propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerComboOneAnimation, false);

                comboTwoAnimationProperty =
               propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerComboTwoAnimation, false);

                dodgeAnimationProperty =
               propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerDodgeAnimation, false);
                deathAnimationProperty =
               propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, false);

                accelProperty = propBag.Ref.GetProperty<float>(PropertyBagNameAccelProperty, false);
                decelProperty = propBag.Ref.GetProperty<float>(PropertyBagNameDeccelProperty, false);

                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(
                    PropertyNameAttackSound, "", "", true, false, false);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(
                    PropertyNameCombo1Sound, "", "", true, false, false);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(
                    PropertyNameCombo2Sound, "", "", true, false, false);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(
                    PropertyNameDodgeSound, "", "", true, false, false);

                propBag.Ref.FriendlyNameMapping[PropertyNameAttackSound] = "Attack      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameCombo1Sound] = "Combo One   ";
                propBag.Ref.FriendlyNameMapping[PropertyNameCombo2Sound] = "Combo Two   ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDodgeSound] = "Dodge        ";

                attackSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameAttackSound, false);
                combo1Sound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameCombo1Sound, false);
                combo2Sound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameCombo2Sound, false);
                dodgeSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameDodgeSound, false);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(
                    PropertyNameLocationMarkerAnimation, "", "", true, false, false);
                propBag.Ref.FriendlyNameMapping[PropertyNameLocationMarkerAnimation] = "Location Marker";
                locationMarkerAnimationProperty =
                    propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameLocationMarkerAnimation, false);
            }

            // Set after the guarded block, so later calls skip property creation but still reach
            // the animator setup below.
            propertyBagInitialized = true;

            CSpriteAnimator anim = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // Only when the entity has an animator and an idle animation is assigned: the idle
            // clip becomes the animator's default and starts, through a handle from the asset
            // cache.
            if (anim != null && idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
            {
                anim.DefaultAnimation =
                    systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(idleAnimationProperty.Value.Ref);
                anim.StartAnimation(anim.DefaultAnimation.Ref, false, true);
            }
        }

        /// <summary>
        /// Per-frame steps run in a fixed order: lazy setup (collision hook, property bag, starting
        /// health, UI, NPC panel, tile layer, camera), then attack, dodge or walk, then death,
        /// knockback and the damage cooldown. A missing property bag or UI model makes the frame
        /// return early, so nothing else runs on that frame.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            if (gameRunning)
            {
                // Subscribes the collision handler to the first collider found. If none exists yet
                // it tries again next frame, and the log call runs on every frame until the
                // subscription succeeds, including that frame.
                if (!collisionConfigured)
                {
                    IComponentCollider col =
   EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;

                    if (col != null)
                    {
                        col.EntityCollisionEvent += Col_EntityCollisionEvent;
                        collisionConfigured = true;
                    }
                    cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);
                }

                // Catches the case where `OnAdded` ran before the bag existed. If the bag is still
                // missing, the whole frame is skipped.
                if (propBag == null)
                {
                    InitializePropertyBag();

                    if (propBag == null)
                        return;
                }

                // Captured once, after the property bag is known to exist, so the value comes from
                // the bag.
                if (!startingHealthCaptured)
                {
                    playerStartingHealth = playerHealth.Value;
                    startingHealthCaptured = true;
                }

                // Until a UI model can be created, every frame returns here, so movement and
                // combat wait for the UI. The health display is filled on the frame the model
                // appears.
                if (UIModel == null)
                {
                    UIModel = GenericPlayerFunctions.SetUIModel(EntityHandle.Ref.Engine, systemProvider);

                    if (UIModel == null)
                    {
                        return;
                    }

                    UIModel.setPlayerHealth((int)playerHealth.Value);
                }

                // On the first frame of an NPC contact, fills the panel with the portrait texture,
                // its source rectangle, the NPC text and the portrait animation. Then it checks
                // range on every frame: for example, NPC at (300,200) and player at (220,140)
                // gives dx=80 and dy=60, a distance of exactly 100, which still counts as
                // touching; anything farther closes the panel.
                if (CurrentNPC != null && touchingNPC)
                {
                    ObjectHandle<CNPCBehavior> currentNPC = CurrentNPC.GetComponent<CNPCBehavior>();
                    if (!setUpNPCinteration)
                    {
                        UIModel.setNPCInfo(this.getCurrentNPCIcon(), this.getCurrentNPCIconSourceRect(), this.getCurrentNPCText());

                        // Reads the portrait from the NPC's own property bag under this exact key.
                        // When that value is null, the panel shows no portrait animation.
                        ObjectHandle<SpriteAnimation> npcAnimationHandle = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;
                        if (npcAnimationHandle != null)
                        {
                            ObjectHandle<SpriteAnimation> npcAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(npcAnimationHandle.Ref);
                            UIModel.setNPCAniamtion(npcAnimation);
                        }
                        UIModel.showNPCPanel();
                        setUpNPCinteration = true;
                    }
                    Vector npcPosition = currentNPC.Ref.getPostition();
                    Vector playerPosition = this.getPosition();

                    Vector distance = new Vector(npcPosition.X - playerPosition.X, npcPosition.Y - playerPosition.Y);
                    float distance_magnitude = (float)Math.Sqrt((double)((distance.X * distance.X) + (distance.Y * distance.Y)));
                    if (distance_magnitude > 100.0f)
                    {
                        touchingNPC = false;
                        setUpNPCinteration = false;
                        UIModel.hideNPCPanel();
                        currentNPC.Ref.touchingPlayer = false;
                    }
                }

                // Fetched once, from the entity's tile component.
                if (layerReference == null)
                {
                    layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
                }

                // Rigid body, transform and animator are fetched again every frame; `transform` is
                // also stored for `getPosition`.
                CRigidBody col2d = EntityHandle.Ref.GetComponent<CRigidBody>().Ref;
                transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
                CSpriteAnimator anim = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

                // The lookup repeats each frame until a camera exists.
                if (followingCamera == null)
                {
                    followingCamera = EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();
                    if (followingCamera != null)
                    {
                        followingCamera.Ref.SetToFollow(EntityHandle.Ref.Transform.Ref);
                    }
                }

                if (gameRunning)
                {

                    // Same 100-unit range test as above, but this one only clears the two touch
                    // flags.
                    if (CurrentNPC != null && touchingNPC)
                    {
                        ObjectHandle<CNPCBehavior> currentNPC = CurrentNPC.GetComponent<CNPCBehavior>();
                        Vector npcPosition = currentNPC.Ref.getPostition();
                        Vector playerPosition = this.getPosition();

                        Vector distance = new Vector(npcPosition.X - playerPosition.X, npcPosition.Y - playerPosition.Y);
                        float distance_magnitude = (float)Math.Sqrt((double)((distance.X * distance.X) + (distance.Y * distance.Y)));
                        if (distance_magnitude > 100.0f)
                        {
                            touchingNPC = false;
                            currentNPC.Ref.touchingPlayer = false;
                        }
                    }
                    // Reads the primary touch of the default full-screen mapping; below it counts
                    // only on the frame the touch is first pressed.
                    IInputSystem input = systemProvider.GetSystem<IInputSystem>();

                    InputMapping mapping = input.Mapping;
                    ScreenInputMap scrMapping = mapping.DefaultAllScreen;
                    TouchLocation primaryTouch = scrMapping.PrimaryTouch();

                    // The mapped attack button only needs no attack in progress. The right mouse
                    // button also needs the player not to be dying.
                    if ((input.Mapping.GetButton("PGDA").Pressed() && !attackInProgress) ||
   (input.RawMouse.MouseButtonPressed(MouseObject.MouseButton.RightButton) && !attackInProgress && !dying))
                    {
                        // Advances the combo: for example, with a counter of 3, the next press
                        // gives 4, which wraps to 0.
                        attackNumber++;
                        if (attackNumber >= 4)
                        {
                            attackNumber = 0;
                        }

                        attacking = true;
                        attackInProgress = true;
                        attackingTimePassed = 0;
                        if (attackNumber == 1)
                        {
                            // Each combo step plays its own sound when one is assigned, then
                            // starts its animation.
                            if (attackSound != null && attackSound.Value != null && attackSound.Value.ReferenceIsValid)
                            {
                                systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(attackSound.Value.Ref, false);
                            }
                            anim.StartAnimation(attackAnimationProperty.Value.Ref, true, false);
                        }
                        else if (attackNumber == 2)
                        {
                            if (combo1Sound != null && combo1Sound.Value != null && combo1Sound.Value.ReferenceIsValid)
                            {
                                systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(combo1Sound.Value.Ref, false);
                            }
                            anim.StartAnimation(comboOneAnimationProperty.Value.Ref, true, false);
                        }
                        else if (attackNumber == 3)
                        {
                            if (combo2Sound != null && combo2Sound.Value != null && combo2Sound.Value.ReferenceIsValid)
                            {
                                systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(combo2Sound.Value.Ref, false);
                            }
                            anim.StartAnimation(comboTwoAnimationProperty.Value.Ref, true, false);
                        }
                    }

                    // The dodge button or Space restarts the dodge timer and animation on every
                    // press, even mid-dodge. The sound is skipped while dying, but the dodge state
                    // is still set.
                    if (input.Mapping.GetButton("PGDB").Pressed() || input.RawKeyboard.Pressed(Keys.Space))
                    {
                        if (dodgeSound != null && dodgeSound.Value != null && dodgeSound.Value.ReferenceIsValid && !dying)
                        {
                            systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(dodgeSound.Value.Ref, false);
                        }
                        dodging = true;
                        dodgeTimePassed = 0;
                        anim.StartAnimation(dodgeAnimationProperty.Value.Ref, true, false);
                    }

                    // Attack takes precedence over dodge, and both over walking. The lunge moves
                    // along the last walking direction at 1×, 1.5× or 3× the move speed for steps
                    // 1–3; for example, a speed of 2 gives 2, 3 and 6.
                    if (attacking)
                    {
                        attackingTimePassed += time.ElapsedGameTime.TotalMilliseconds;
                        if (attackNumber == 1)
                        {
                            col2d.Velocity = new Vector3(direction.X, direction.Y, 0.0f) *
                         (moveSpeedProperty.Value * 1.0f);
                        }
                        else if (attackNumber == 2)
                        {
                            col2d.Velocity = new Vector3(direction.X, direction.Y, 0.0f) *
                         (moveSpeedProperty.Value * 1.5f);
                        }
                        else if (attackNumber == 3)
                        {
                            col2d.Velocity = new Vector3(direction.X, direction.Y, 0.0f) *
                         (moveSpeedProperty.Value * 3.0f);
                        }

                           
                        // The attack ends once elapsed milliseconds exceed the current animation's
                        // `MaxDuration` (seconds) times 1000; a 0.4 s clip ends it after just over
                        // 400 ms.
                        if (attackingTimePassed > anim.CurrentAnimation.Ref.MaxDuration * 1000.0f)
                        {
                            attacking = false;
                            attackInProgress = false;
                        }
                        
                    }
                    else if (dodging)
                    {
                        // A dodge moves at 5× move speed along the last direction; with a speed of
                        // 2 that is 10. It ends when the current animation's duration has passed.
                        dodgeTimePassed += time.ElapsedGameTime.TotalMilliseconds;
                        col2d.Velocity = new Vector3(direction.X, direction.Y, 0.0f) *
                        (moveSpeedProperty.Value * 5.0f);
                        if (dodgeTimePassed > anim.CurrentAnimation.Ref.MaxDuration * 1000.0f)
                        {
                            dodging = false;
                        }
                    }
                    else if (!startKnockback)
                    {
                        // Walking runs only when the player is not attacking, dodging or being
                        // knocked back. The position is scaled ×100 to match the target.
                        playerPosition = new Vector(transform.Position.X * 100.0f, transform.Position.Y * 100.0f);

                        // The touch position is converted to world space at depth 0.1 and Z is
                        // dropped, so the target lies on the play plane.
                        if (primaryTouch.State == TouchLocationState.Pressed)
                        {
                            var lPosition = primaryTouch.Position;

                            IEngineSystem sys = systemProvider.GetSystem<IEngineSystem>();

                            Vector3 pos = systemProvider.GetSystem<IEngineSystem>().Engine.Camera.ScreenToWorldSpace(
                                MouseObject.MousePositionToHomogenousScreenPosition(lPosition, sys.Engine), 0.1f);


                            pos.Z = 0.0f;

                            // Stored at ×100 scale. The marker gets the unscaled world position
                            // back by dividing by 100.
                            targetPosition = new Vector(pos.X * 100.0f, pos.Y * 100.0f);

                            if (locationMarker != null)
                            {
                                moveLocationSpawner(targetPosition / 100.0f);
                            }
                            else
                            {
                                locationMarker = spawnLocationMarker(targetPosition / 100.0f);
                            }


                            playerPosition = new Vector(transform.Position.X * 100.0f, transform.Position.Y * 100.0f);


                            // Unit vector from the player to the target, used until the next tap.
                            direction = (targetPosition) - (playerPosition);
                            direction.Normalize();

                            // `getAngle` gives the unsigned angle from +Y. The cross product with
                            // Up has Z equal to -dx, so targets to the left (dx < 0) flip the
                            // sign: for example, (1,0) stays π/2 and (-1,0) becomes -π/2.
                            float angle = getAngle(direction, new Vector(0.0f, 1.0f));

                            if (Vector3.Cross(Vector3.Up, new Vector3(direction, 0.0f)).Z > 0.0f)
                            {
                                angle = -angle;
                            }

                            // Rotates the sprite about the forward axis so it faces the direction
                            // of travel.
                            transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Forward, angle);
                        }

                        var targetPos = targetPosition;
                        if (!dying)
                        {
                            // Within 25 scaled units (0.25 world units) of the target counts as
                            // arrived: the marker is removed, speed bleeds off, and the idle
                            // animation plays. Otherwise the player accelerates toward the target
                            // with the move animation.
                            Vector distance = new Vector(playerPosition.X - targetPosition.X, playerPosition.Y - targetPosition.Y);
                            float distance_magnitude = (float)Math.Sqrt((double)((distance.X * distance.X) + (distance.Y * distance.Y)));
                            if (distance_magnitude < 25.0f && !dying)
                            {
                                if (locationMarker != null)
                                {
                                    // The marker is first removed from its scene and then
                                    // force-unloaded from the asset cache. The reference is
                                    // cleared so the next tap spawns a new one.
                                    locationMarker.ParentScene.Ref.RemoveEntity(systemProvider.GetSystem<
                                        IAssetCacheSystem>().RequestHandleForAsset<EntityBase>(locationMarker));
                                    systemProvider.GetSystem<
                                        IAssetCacheSystem>().ForceUnload(locationMarker);
                                    locationMarker = null;
                                }

                                //deceleration
                                if (currentVelocity > 0.0f)
                                {
                                    // For example, a deceleration of 10 at 16 ms per frame removes
                                    // 0.16 per frame until the speed reaches the clamp at 0.
                                    currentVelocity -= decelProperty.Value * ((float)time.ElapsedGameTime.TotalSeconds);
                                }
                                if (currentVelocity < 0.0f)
                                {
                                    currentVelocity = 0.0f;
                                }
                                col2d.Velocity = (new Vector3(direction.X, direction.Y, 0.0f)) * currentVelocity;

                                anim.StartAnimation(idleAnimationProperty.Value.Ref, false, true);
                            }
                            else if (!dying)
                            {
                                //acceleration
                                currentVelocity += accelProperty.Value * ((float)time.ElapsedGameTime.TotalSeconds);
                                if (currentVelocity >= moveSpeedProperty.Value)
                                {
                                    currentVelocity = moveSpeedProperty.Value;
                                }
                                col2d.Velocity = (new Vector3(direction.X, direction.Y, 0.0f)) * currentVelocity;
                                anim.StartAnimation(moveAnimationProperty.Value.Ref, false, true);
                            }
                        }
                    }


                    bool attack = input.Mapping.GetButton("PGDB").Pressed();


                    // Death: speed is zeroed and the death animation plays, or idle when none is
                    // assigned. Once the elapsed time exceeds the current clip's duration, a
                    // checkpoint that allows respawn resets position, health and timer; otherwise
                    // `GameOver` is sent to the scene's `GenericGameLifeCycle`, if one exists.
                    if (playerHealth.Value < 1)
                    {
                        dying = true;
                        currentVelocity = 0.0f;
                        if (deathAnimationProperty != null)
                        {
                            if (deathAnimationProperty.Value != null)
                            {
                                anim.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true);
                            }
                            else
                            {
                                anim.StartAnimation(idleAnimationProperty.Value.Ref, false, false, true);
                            }
                            dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                            if (dyingtimepassed > anim.CurrentAnimation.Ref.MaxDuration * 1000.0f && this.CurrentCheckPoint != null)
                            {
                                // `Respawn` is called on the checkpoint first, and its
                                // `canRespawn` flag then decides between respawning and game over.
                                this.CurrentCheckPoint.Respawn();
                                if (this.CurrentCheckPoint.canRespawn)
                                {
                                    dying = false;

                                    this.transform.Position = this.CurrentCheckPoint.getPosition();
                                    // Health goes back to the value captured on the first frame,
                                    // and the UI shows it again.
                                    playerHealth.Value = this.playerStartingHealth;
                                    if (UIModel != null)
                                    {
                                        UIModel.setPlayerHealth((int)playerHealth.Value);
                                    }

                                    this.dyingtimepassed = 0;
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
                            else if (dyingtimepassed > anim.CurrentAnimation.Ref.MaxDuration * 1000.0f)
                            {
                                ObjectHandle<GenericGameLifeCycle> gameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                                if (gameLifeCycle != null)
                                {
                                    gameLifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                                }
                            }
                        }
                    }

                    // For 200 ms, velocity is the monster's knockback strength times the contact
                    // normal, with the idle animation playing. When the push ends, velocity is set
                    // to move speed along the opposite of the normal.
                    if (startKnockback && !dying)
                    {
                         knockbackTimePassed += time.ElapsedGameTime.TotalMilliseconds;

                        Vector3 knock =
                            new Vector3(monster.Ref.getKnockback() * collisionDirectionForKnockback.X, monster.Ref.getKnockback() * collisionDirectionForKnockback.Y, 0);

                        EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity =
                            knock;
                        anim.StartAnimation(idleAnimationProperty.Value.Ref, false, false, true);

                        if (knockbackTimePassed > 200.0f)
                        {
                            startKnockback = false;

                            EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity =
                            new Vector3(moveSpeedProperty.Value * -collisionDirectionForKnockback.X, moveSpeedProperty.Value * -collisionDirectionForKnockback.Y, 0);
                        }
                    }

                    // Counts down the `getHit` cooldown; for example, at 16 ms per frame it clears
                    // on the 13th frame.
                    if (takingDamage)
                    {
                        takingDamageCounter += (float)time.ElapsedGameTime.TotalMilliseconds;
                        if (takingDamageCounter > 200.0f)
                        {
                            takingDamage = false;
                            takingDamageCounter = 0.0f;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Damage entry for other objects. While the cooldown is active, the call does nothing.
        /// Otherwise it lowers health (5 with 2 damage gives 3), updates the UI, starts the 200 ms
        /// cooldown and sets velocity to `direction` × `knockAmount` with Z dropped.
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


                Vector3 directionVector3 =
    new Vector3(direction.X, direction.Y, 0);
                EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = (directionVector3) * (knockAmount);
            }
        }
        /// <summary>
        /// Returns the atlas texture holding the first frame of the current NPC's portrait
        /// animation. Returns null when there is no NPC or no portrait;
        /// `getCurrentNPCIconSourceRect` gives the region of that texture to draw.
        /// </summary>
        public ObjectHandle<STexture> getCurrentNPCIcon()
        {
            if (CurrentNPC != null)
            {
                ObjectHandle<SpriteAnimation> npcAnimationHandle = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;
                if (npcAnimationHandle != null)
                {
                    return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(npcAnimationHandle.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceAtlas.Texture.Ref);
                }
            }
            return null;
        }
        /// <summary>
        /// Rectangle of the portrait's first frame inside its atlas, or an empty rectangle when
        /// there is no NPC or no portrait.
        /// </summary>
        public Rectangle getCurrentNPCIconSourceRect()
        {
            if (CurrentNPC != null)
            {
                ObjectHandle<SpriteAnimation> npcAnimationHandle = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;
                if (npcAnimationHandle != null)
                {
                    return npcAnimationHandle.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceRectangle;
                }
            }
            return new Rectangle(0, 0, 0, 0);
        }
        /// <summary>
        /// Returns the current NPC's text and stores it in `NPCText`. Each missing link in the
        /// chain (no NPC, no behavior, no text property or a null value) falls through to the fixed
        /// fallback message.
        /// </summary>
        public String getCurrentNPCText()
        {
            if (CurrentNPC != null)
            {
                ObjectHandle<CNPCBehavior> currentNPC = CurrentNPC.GetComponent<CNPCBehavior>();
                if (currentNPC != null)
                {
                    if (currentNPC.Ref != null)
                    {
                        if (currentNPC.Ref.NPCTextProperty != null)
                        {
                            if (currentNPC.Ref.NPCTextProperty.Value != null)
                            {
                                NPCText = currentNPC.Ref.NPCTextProperty.Value;
                                return NPCText;
                            }


                            return "Something is broken if you could tell pixelwren in the discord server that this happened that would be so nice.";
                        }
                    }
                }
            }
            return "Something is broken if you could tell pixelwren in the discord server that this happened that would be so nice.";

        }

        /// <summary>
        /// Moves the existing marker to the world position and restarts its animation from the
        /// player's own property. It does nothing when no marker animation is assigned.
        /// </summary>
        private void moveLocationSpawner(Vector location)
        {
            if (locationMarkerAnimationProperty != null)
            {
                if (locationMarkerAnimationProperty.Value != null)
                {
                    locationMarker.Transform.Ref.Position =
                        new Vector3(location.X, location.Y, 0);

                    CSpriteAnimator anim = locationMarker.GetComponent<CSpriteAnimator>().Ref;
                    CPropertyBag propBag = EntityHandle.Ref.GetComponent<CPropertyBag>().Ref;

                    anim.StartAnimation(propBag.GetProperty<ObjectHandle<SpriteAnimation>>(
                        PropertyNameLocationMarkerAnimation, false).Value.Ref, true, false, true);
                }
            }
        }

        /// <summary>
        /// Builds a marker entity with a transform, an empty property bag, a sprite renderer
        /// drawing the animation's first frame and an animator. It registers the entity in the
        /// player's scene through an asset cache handle. Without a marker animation, the built
        /// entity is not added to the scene and null is returned.
        /// </summary>
        private EntityBase spawnLocationMarker(Vector location)
        {
            IFilePathSystem fileSystem = systemProvider.GetSystem<IFilePathSystem>();
            IAssetCacheSystem assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();

            EntityBase entity =
                new EntityBase("LocationMarker", systemProvider);

            entity.AddComponent(new CTransform(systemProvider));

            entity.Transform.Ref.Position =
                new Vector3(location.X, location.Y, 0);

            CPropertyBag propBagMarker = new CPropertyBag(systemProvider);

            entity.AddComponent(propBagMarker);

            CPropertyBag propBag = EntityHandle.Ref.GetComponent<CPropertyBag>().Ref;

            if (locationMarkerAnimationProperty != null)
            {
                if (locationMarkerAnimationProperty.Value != null)
                {
                    SpriteAnimation anim =
                        propBag.GetProperty<ObjectHandle<SpriteAnimation>>(
                        PropertyNameLocationMarkerAnimation, false).Value.Ref;

                    CSpriteRender spriteRenderer =
                        new CSpriteRender(anim.AnimationFrames[0].Ref.FrameImage.Ref, DrawCommandBase.BlendState.AlphaBlend, DrawCommandBase.DepthBuffer.DepthRead, systemProvider);

                    CSpriteAnimator animator =
                        new CSpriteAnimator(anim, systemProvider);

                    entity.AddComponent(spriteRenderer);
                    entity.AddComponent(animator);

                    animator.StartAnimation(
                        anim,
                        true, false, true);

                    EntityHandle.Ref.ParentScene.Ref.AddEntity(systemProvider.
                        GetSystem<IAssetCacheSystem>().RequestHandleForAsset(entity));

                    return entity;
                }
            }

            return null;
        }

        /// <summary>
        /// Start and end of the level, which turn `Update` on and off through `gameRunning`.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }

        public void LevelEnd()
        {
            gameRunning = false;
        }

        /// <summary>
        /// Unsigned angle in radians (0 to π) between two unit vectors; for example, (1,0) against
        /// (0,1) gives π/2. The caller picks the sign.
        /// </summary>
        public float getAngle(Vector towardsMonster, Vector facingDirection)
        {
            double res = Math.Acos(Vector.Dot(towardsMonster, facingDirection));

            return (float)res;
        }

        /// <summary>
        /// Current melee damage, including any damage powerups picked up.
        /// </summary>
        public float getDamage()
        {
            return playerMeleeDamage.Value;
        }

        /// <summary>
        /// Position at the ×100 game-logic scale. Before `Update` has stored the transform, it
        /// returns (100,100).
        /// </summary>
        public Vector getPosition()
        {
            if (transform != null)
            {
                return new Vector(transform.Position.X * 100.0f, transform.Position.Y * 100.0f);
            }
            return new Vector(100, 100);
        }

        // --------------------------------------------------------------
        // Collision stuff
        // --------------------------------------------------------------
        void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            // Checks the collided entity for each known component type in turn, so one contact can
            // trigger several reactions. Any exception is logged to analytics with the collided
            // entity and both contact primitives, then rethrown.
            try
            {
                if (EntityHandle != null && EntityHandle.Ref != null)
                {
                    CSpriteAnimator anim = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

                    ObjectHandle<CTileMapCompositeCollider> tileCol =
    e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();

                    bool collidedWithMonster = false;
                    ObjectHandle<TopDownRPGMonster> monsterCast =
                        e.CollidedEntity.GetComponent<TopDownRPGMonster>();
                    // The monster handle is kept in a field because the knockback step in `Update`
                    // keeps reading it after this event.
                    if (monsterCast != null && monsterCast.ReferenceIsValid)
                    {
                        collidedWithMonster = true;

                        monster =
                            e.CollidedEntity.GetComponent<TopDownRPGMonster>();
                    }

                    if (collidedWithMonster)
                    {
                        // While attacking, touching a monster damages it with the current melee
                        // damage.
                        if (attacking)
                        {
                            monster.Ref.getHit(playerMeleeDamage.Value);
                        }

                        // Monster damage is truncated to an int before it is subtracted; for
                        // example, 2.7 takes 2 health. Knockback then starts along this contact's
                        // normal.
                        if (monster.Ref.actuallydamageplayer)
                        {
                            float monsterDamage = monster.Ref.getDamage();
                            playerHealth.Value -= (int)monsterDamage;
                            if (UIModel != null)
                            {
                                UIModel.setPlayerHealth((int)playerHealth.Value);
                            }
                            startKnockback = true;
                            knockbackTimePassed = 0;
                            collisionDirectionForKnockback = e.ContactInformation.ContactNormal;
                        }
                    }

                    ObjectHandle<CRemovePlayerCollectable> removeCollectableCast =
                        e.CollidedEntity.GetComponent<CRemovePlayerCollectable>();
                    // Touching this object starts its death animation at the player's position.
                    // The player entity is then removed from its scene and this component is
                    // force-unloaded.
                    if (removeCollectableCast != null && removeCollectableCast.ReferenceIsValid &&
                        !removeCollectableCast.Ref.dying)
                    {
                        removeCollectableCast.Ref.startDeathAnimation(new Vector(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y));

                        EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                        IAssetCacheSystem cache =
                            systemProvider.GetSystem<IAssetCacheSystem>();
                        cache.ForceUnload(this);
                    }

                    ObjectHandle<CProjectile> projectileCast =
       e.CollidedEntity.GetComponent<CProjectile>();

                    // Projectile damage is subtracted in full, without truncation, and the UI
                    // shows the health rounded toward zero.
                    if (projectileCast != null && projectileCast.ReferenceIsValid)
                    {
                        float projectileDamage = projectileCast.Ref.getDamage();
                        playerHealth.Value -= projectileDamage;
                        if (UIModel != null)
                        {
                            UIModel.setPlayerHealth((int)playerHealth.Value);
                        }
                    }

                    ObjectHandle<CCollectable> collectableCast =
                        e.CollidedEntity.GetComponent<CCollectable>();

                    // Counts collectables by their parent prefab id: a first pickup sets the count
                    // to 1 and each later one adds 1. A handle to the prefab is stored once per id
                    // for `GameOver`, and the collectable's value goes to the UI money total.
                    if (collectableCast != null && collectableCast.ReferenceIsValid && !collectableCast.Ref.dying)
                    {
                        Scene currentScene = systemProvider.GetSystem<CaldaTra.Engine.Systems.IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;

                        CCollectable collectable = collectableCast.Ref.ParentTwinPrefabInstance.BaseRef as CCollectable;

                        ulong collectableId = collectable.SerializedAssetId;

                        if (collectablesCollected.ContainsKey(collectableId))
                        {
                            collectablesCollected[collectableId]++;
                        }
                        else
                        {
                            collectablesCollected[collectableId] = 1;
                        }

                        if (!allCollectables.ContainsKey(collectableId))
                        {
                            allCollectables[collectableId] = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(collectable);
                        }

                        collectableCast.Ref.startDeathAnimation();
                        if (UIModel != null)
                        {
                            UIModel.addMoney(collectableCast.Ref.getValue());
                        }
                    }

                    ObjectHandle<CDoorBehavior> doorCast =
                        e.CollidedEntity.GetComponent<CDoorBehavior>();

                    // A door with a collectable value above 0 is bought: if it is closed and the
                    // money covers the price, the money is spent and the door opens. Other closed
                    // doors open either through `OpenWithKey` with the held items or by spending
                    // one UI key.
                    if (doorCast != null && doorCast.ReferenceIsValid && doorCast.Ref.getCollectableValue() > 0)
                    {
                        if (!doorCast.Ref.open && UIModel != null && UIModel.getMoney() >= doorCast.Ref.getCollectableValue())
                        {
                            UIModel.useMoney(doorCast.Ref.getCollectableValue());
                            doorCast.Ref.openDoor();
                        }
                    }
                    else if (doorCast != null && doorCast.ReferenceIsValid && !doorCast.Ref.open)
                    {
                        if (doorCast.Ref.CheckForKey())
                        {
                            doorCast.Ref.OpenWithKey(ObjectsHeld);
                        }
                        else if (UIModel.getKeysNumber() > 0)
                        {
                            if (UIModel != null)
                            {
                                UIModel.useKey();
                            }
                            doorCast.Ref.openDoor();
                        }
                    }

                    ObjectHandle<CKeyBehavior> keyCast =
                        e.CollidedEntity.GetComponent<CKeyBehavior>();

                    // Adds one to the held count for this key's prefab id, so two keys from the
                    // same prefab give a count of 2. It also adds a key to the UI and starts the
                    // key's death animation.
                    if (keyCast != null && keyCast.ReferenceIsValid && !keyCast.Ref.dying)
                    {
                        inventory_keys++;

                        CKeyBehavior key = keyCast.Ref.ParentTwinPrefabInstance.BaseRef as CKeyBehavior;

                        ulong keyId = key.SerializedAssetId;

                        if (!ObjectsHeld.ContainsKey(keyId))
                        {
                            ObjectsHeld.Add(keyId, 0);
                        }
                        ObjectsHeld[keyId] += 1;


                        if (UIModel != null)
                        {
                            UIModel.addKeyUI();
                        }
                        keyCast.Ref.startDeathAnimation();
                    }

                    ObjectHandle<CMaxHealthUpgrade> healthCast =
    e.CollidedEntity.GetComponent<CMaxHealthUpgrade>();

                    // Adds the upgrade directly to current health; the starting value used for
                    // respawn stays unchanged.
                    if (healthCast != null && healthCast.ReferenceIsValid && !healthCast.Ref.dying)
                    {
                        playerHealth.Value += healthCast.Ref.getHealthValueUpgrade();
                        if (UIModel != null)
                        {
                            UIModel.setPlayerHealth((int)playerHealth.Value);
                        }
                        healthCast.Ref.startDeathAnimation();
                    }

                    ObjectHandle<CSpeedUpgrade> speedCast =
e.CollidedEntity.GetComponent<CSpeedUpgrade>();

                    // Raises the move speed property, which also raises attack lunges and dodges
                    // because they multiply it.
                    if (speedCast != null && speedCast.ReferenceIsValid && !speedCast.Ref.dying)
                    {
                        moveSpeedProperty.Value += speedCast.Ref.getSpeedUpgradeValue();
                        speedCast.Ref.startDeathAnimation();
                    }

                    ObjectHandle<CDamagePowerup> damageCast =
e.CollidedEntity.GetComponent<CDamagePowerup>();

                    if (damageCast != null && damageCast.ReferenceIsValid && !damageCast.Ref.dying)
                    {
                        // Raises melee damage for later attacks and for `getDamage`.
                        playerMeleeDamage.Value += damageCast.Ref.getDamageUpgradeValue();
                        damageCast.Ref.startDeathAnimation();
                    }

                    ObjectHandle<CSpike> spikeCast =
    e.CollidedEntity.GetComponent<CSpike>();

                    // Spikes end the game only when no checkpoint has been reached. With a
                    // checkpoint set, they zero health so the respawn path runs.
                    if (spikeCast != null && spikeCast.ReferenceIsValid)
                    {
                        // Only a `CTopDownGameLifeCycle` in the player's scene is used here; when
                        // none is found, the spike only logs.
                        ObjectHandle<CTopDownGameLifeCycle> gameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CTopDownGameLifeCycle>() as ObjectHandle<CTopDownGameLifeCycle>;

                        if (gameLifeCycle == null)
                        {
                            cb.LogCritical("Can't find {0} so can't end game due to spiked", "CTopDownGameLifeCycle");
                        }
                        else
                        {
                            if (CurrentCheckPoint == null)
                            {
                                gameLifeCycle.Ref.GameOver("Spiked", allCollectables, collectablesCollected);
                            }
                            else if (CurrentCheckPoint != null)
                            {
                                playerHealth.Value = 0.0f;
                            }
                        }
                    }

                    ObjectHandle<CNPCBehavior> npcCast =
    e.CollidedEntity.GetComponent<CNPCBehavior>();

                    // Marks the NPC as touched on both sides; the next `Update` fills and shows
                    // the panel.
                    if (npcCast != null && npcCast.ReferenceIsValid)
                    {
                        touchingNPC = true;
                        CurrentNPC = e.CollidedEntity;
                        npcCast.Ref.touchingPlayer = true;

                    }

                    ObjectHandle<CFinishLine> lineCast =
       e.CollidedEntity.GetComponent<CFinishLine>();

                    // Only a finish line whose scene-to-load value is 0 ends the game here. The
                    // end text defaults to "You win!" and is replaced by the line's own non-empty
                    // text.
                    if (lineCast != null && lineCast.ReferenceIsValid)
                    {
                        if (lineCast.Ref.sceneToLoadProperty != null &&
lineCast.Ref.sceneToLoadProperty.Value == 0)
                        {
                            String endText = "You win!";

                            if (lineCast.Ref.endGameTextProperty != null && lineCast.Ref.endGameTextProperty.Value != null &&
                                lineCast.Ref.endGameTextProperty.Value != "")
                            {
                                endText = lineCast.Ref.endGameTextProperty.Value;
                            }
                            ObjectHandle<CTopDownGameLifeCycle> gameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CTopDownGameLifeCycle>() as ObjectHandle<CTopDownGameLifeCycle>;

                            if (gameLifeCycle == null)
                            {
                                cb.LogCritical("Can't find {0} so can't end game due to finish line", "CTopDownGameLifeCycle");
                            }
                            else
                            {
                                gameLifeCycle.Ref.GameOver(endText, allCollectables, collectablesCollected);
                            }
                        }
                    }
                    ObjectHandle<CCheckPoint> checkPointCast =
e.CollidedEntity.GetComponent<CCheckPoint>();

                    // The latest checkpoint touched replaces the previous one and is flagged as
                    // activated.
                    if (checkPointCast != null && checkPointCast.ReferenceIsValid)
                    {
                        CurrentCheckPoint = checkPointCast.Ref;
                        checkPointCast.Ref.activated = true;
                    }

                    ObjectHandle<QuestObject> questObjectCast =
    e.CollidedEntity.GetComponent<QuestObject>();

                    // A pickup raises both the total quest count and the per-prefab count in
                    // `ObjectsHeld`; the UI shows the per-prefab count. If a quest NPC was touched
                    // earlier, the total is compared with its "Number of Quest Objects" property:
                    // for example, with 3 required, the third pickup sets `questFinished`.
                    if (questObjectCast != null && questObjectCast.ReferenceIsValid)
                    {
                        if (!questObjectCast.Ref.dying)
                        {
                            questItemCount++;

                            QuestObject key = questObjectCast.Ref.ParentTwinPrefabInstance.BaseRef as QuestObject;

                            ulong objectId = key.SerializedAssetId;

                            if (!ObjectsHeld.ContainsKey(objectId))
                            {
                                ObjectsHeld.Add(objectId, 0);
                            }
                            ObjectsHeld[objectId] += 1;

                            if (UIModel != null)
                            {
                                UIModel.setQuestObjectsNumber(ObjectsHeld[objectId]);
                            }
                            questObjectCast.Ref.startDeathAnimation();
                        }
                        // The requirement check also runs when the object touched is already
                        // dying, but the count is unchanged then.
                        if (CurrentQuestNPC != null)
                        {
                            int numberOfQuestObjectsRequired =
                            CurrentQuestNPC.GetComponent<CPropertyBag>().Ref.GetProperty<int>("Number of Quest Objects", false).Value;

                            if (questItemCount >= numberOfQuestObjectsRequired)
                            {
                                if (CurrentQuestNPC.GetComponent<CQuestNPC>().Ref != null)
                                    CurrentQuestNPC.GetComponent<CQuestNPC>().Ref.questFinished = true;
                            }
                        }
                    }

                    ObjectHandle<CQuestNPC> questNPCCast =
    e.CollidedEntity.GetComponent<CQuestNPC>();

                    // Touching a quest NPC only records it; quest completion is checked on later
                    // quest object pickups.
                    if (questNPCCast != null && questNPCCast.ReferenceIsValid)
                    {
                        CurrentQuestNPC = e.CollidedEntity;
                    }
                }
            }
            catch (Exception)
            {
                IAnalyticsSystem analytics = systemProvider.GetSystem<IAnalyticsSystem>();

                analytics.CrashLog("Collided with: " + (e.CollidedEntity?.ToString() ?? "null") + " A: " + (e.ContactInformation.PrimA?.ToString() ?? "null") + " B: " + (e.ContactInformation.PrimB?.ToString() ?? "null"));

                throw;
            }
        }

        /// <summary>
        /// Rounds health up for display; for example, 2.3 shows as 3, and 0.5 shows as 1 even
        /// though that value has already started the death sequence.
        /// </summary>
        public float getHealth()
        {
            return (float)Math.Ceiling(playerHealth.Value);
        }
    }
}
