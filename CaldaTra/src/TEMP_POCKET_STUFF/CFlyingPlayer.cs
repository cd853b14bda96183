/*
 * Drives a touch-controlled player that flies forward through a level, shoots and takes hits. When
 * the component is attached it registers its tunable values in the entity's property bag and
 * caches the Property objects. Each Update ramps a forward speed up to the move-speed cap and
 * steers the rigid body toward the primary touch point. While gameRunning is true, Update also
 * fires projectiles on a timer, checks for falling below the tile layer and for health below 1,
 * and then respawns at the last checkpoint or calls GameOver. A collision handler, hooked on the
 * first Update that finds a collider, applies damage, pickups, upgrades and checkpoints through
 * the same fields Update reads. LevelStart and LevelEnd switch gameRunning and take the health
 * snapshot used on respawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// LevelStart and LevelEnd, public here, are the only code in this class that changes
    /// gameRunning. Input, shooting, fall checks and death all wait on that flag, while the speed
    /// ramp and camera setup run regardless.
    /// </summary>
    public class CFlyingPlayer : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        /// <summary>
        /// The property bag name used for specifying move speed
        /// </summary>
        public const string PropertyBagNameMoveSpeed = "CFlyingPlayerMoveSpeed";

        /// <summary>
        /// The property bag name used for specifying the fly up animation
        /// </summary>
        public const string PropertyBagNameFlyingUpAnimation = "CFlyingPlayerMoveUpAnimation";

        /// <summary>
        /// Key of the animation started while the touch point is below the player; a null value
        /// skips the animation change.
        /// </summary>
        public const string PropertyBagNameFlyingDownAnimation = "CFlyingPlayerMoveDownAnimation";

        /// <summary>
        /// Key of the prefab spawned by shootProjectile; with the null default nothing is fired,
        /// though the fire timer still advances.
        /// </summary>
        public const string PropertyBagNameFlyingProjectile = "CFlyingPlayerProjectile";

        /// <summary>
        /// The property bag name used for specifying the default animation
        /// </summary>
        public const string PropertyBagNameDefaultAnimation = "CFlyingPlayerFlyingAnimation";

        /// <summary>
        /// The      property bag name for specifying the gravity property
        /// </summary>
        public const string PropertyBagNameGravityProperty = "CFlyingPlayerMassProperty";

        /// <summary>
        /// The property bag name for specifying the acceleration property
        /// </summary>
        public const string PropertyBagNameAccelProperty = "CFlyingPlayerAccelProperty";

        /// <summary>
        /// Key of the delay between shots in seconds; Update multiplies it by 1000 because its own
        /// clock counts milliseconds.
        /// </summary>
        public const string PropertyBagNameAttackInterval = "CFlyingPlayerAttackInterval";

        /// <summary>
        /// Key of the player's health; Update starts the death sequence once the value drops below
        /// 1.
        /// </summary>
        public const string PropertBagNameHealthProperty = "CFlyingPlayerHealth";

        /// <summary>
        /// Filled from the bag with a default of 0; Update writes it as the Y of the scene's
        /// acceleration accumulator, but only in its fallback initialization path.
        /// </summary>
        public Property<float> gravityProperty { get; private set; }

        /// <summary>
        /// Returns a value indicating whether the game has started or not.
        /// </summary>
        public bool gameRunning { get; private set; }

        /// <summary>
        /// The property bag name for specifying whether the up/down animation holds on finish
        /// </summary>
        public const string PropertyBagNameLoopJumpAnimation = "CFlyingPlayerJumpLoopProperty";

        /// <summary>
        /// Key of the animation played while dying; the animation's MaxDuration sets how long the
        /// player stays dead before respawn or game over.
        /// </summary>
        public const string PropertyBagNameDeathAnimation = "CFlyingPlayer DeathAnimation";

        /// <summary>
        /// Looked up until found; once found it follows this entity, and its velocity is set to the
        /// move speed of that moment, so later speed upgrades do not change it.
        /// </summary>
        private ObjectHandle<C2DFollowingCamera> followingCamera;

        /// <summary>
        /// Set by InitializePropertyBag; while it is null, Update retries the initialization on
        /// every frame and returns early.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;

        /// <summary>
        /// This is the maximum speed the entity moves at.
        /// </summary>
        private Property<float> accelerationProperty;


        /// <summary>
        /// Animation started each frame the touch point is more than 0.25 world units above the
        /// player.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> flyUpAnimationProperty;
        
        /// <summary>
        /// Animation started each frame the touch point is more than 0.25 world units below the
        /// player.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> flydownAnimationProperty;

        /// <summary>
        /// Idle animation: started on attach, on touch release, and in place of a missing death
        /// animation.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> defaultAnimationProperty;

        /// <summary>
        /// The non-null check on this field passes once the bag is initialized; the Value inside it
        /// may still be null.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;

        /// <summary>
        /// Seconds between shots; a CProjectileSwapper pickup overwrites it.
        /// </summary>
        private Property<float> attackInterval;

        /// <summary>
        /// Prefab fired by shootProjectile; a CProjectileSwapper pickup replaces it when the
        /// swapper supplies a non-null prefab.
        /// </summary>
        private Property<ObjectHandle<PrefabWrapper>> projectileObjectProperty;

        /// <summary>
        /// Reduced by enemy and projectile collisions and reset to playerStartingHealth on a
        /// checkpoint respawn after death.
        /// </summary>
        private Property<int> healthProperty;

        /// <summary>
        /// Passed as the fourth StartAnimation argument for the up and down animations only.
        /// </summary>
        private Property<bool> loopJumpingAnimation;

        /// <summary>
        /// Added to currentVolcity once per second of game time; with the default of 1 and a move
        /// speed of 3, the player reaches full speed after 3 seconds.
        /// </summary>
        private Property<float> accelProperty;

        /// <summary>
        /// Speed in world units per second, ramped from 0 up to the move-speed cap; it is set back
        /// to 0 when the player hits a tile-map wall head on and on every frame of the death
        /// sequence.
        /// </summary>
        private float currentVolcity = 0.0f;

        /// <summary>
        /// Stays 1, so the wall check in the collision handler only matches contact normals whose X
        /// is -1.
        /// </summary>
        private float direction = 1.0f;

        /// <summary>
        /// Health read from the property bag when the level starts, or the first time Update sees
        /// a null bag.
        /// </summary>
        private int playerStartingHealth;

        /// <summary>
        /// Determines whether or not the entity has configured collison detection.
        /// </summary>
        private bool collisionConfigured;

        /// <summary>
        /// Determines whether or not the entity has initialized the property bag.
        /// </summary>
        private bool propertyBagInitialized = false;

        /// <summary>
        /// Value of timePassed in milliseconds at which the next shot may fire; starting at 0 makes
        /// the first running frame fire at once.
        /// </summary>
        private float nextFire = 0;

        /// <summary>
        /// Milliseconds accumulated on every Update, including frames before the level starts.
        /// </summary>
        private float timePassed = 0;

        /// <summary>
        /// Sum of all damage powerups collected; each new projectile gets it added to its "Missile
        /// Damage" property.
        /// </summary>
        private float bulletDamageBoost = 0;

        /// <summary>
        /// Looked up by Update for at most 30 frames; the UI receives the starting health and the
        /// money from collectables.
        /// </summary>
        public GenericUIButtonOverlayModel UIModel { get; private set; }

        /// <summary>
        /// This is the actual handle to the transform component attached to this entity.
        /// </summary>
        private ObjectHandle<CTransform> transform;

        /// <summary>
        /// Tile layer that holds this entity's tile; its bottom edge is the fall limit.
        /// </summary>
        private ObjectHandle<CTileMapLayer> layerReference;

        /// <summary>
        /// Last checkpoint touched; while it is null, a fall or a death ends the game directly.
        /// </summary>
        private CCheckPoint CurrentCheckPoint;

        /// <summary>
        /// Set when health drops below 1 and cleared only by a checkpoint respawn.
        /// </summary>
        public bool dying = false;

        /// <summary>
        /// Milliseconds spent in the death sequence, compared against the current animation's
        /// length.
        /// </summary>
        private double dyingtimepassed = 0;

        /// <summary>
        /// One cached handle per distinct source prefab of the collectables picked up, keyed by its
        /// SerializedAssetId and passed to GameOver.
        /// </summary>
        private Dictionary<ulong, ObjectHandle<CCollectable>> allCollectables;

        /// <summary>
        /// Number of pickups per source prefab id, passed to GameOver along with allCollectables.
        /// </summary>
        private Dictionary<ulong, int> collectablesCollected;

        /// <summary>
        /// Counts UI lookups; after 30 failed tries Update stops looking and runs without a UI
        /// model.
        /// </summary>
        private int checksforui = 0;
        /// <summary>
        /// Both dictionaries are created here so that pickups can be recorded from the first
        /// collision onward.
        /// </summary>
        public CFlyingPlayer(ISystemProvider systemProvider) : base(systemProvider)
        {
            allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
            collectablesCollected = new Dictionary<ulong, int>();
        }

        /// <summary>
        /// Initializes the bag as soon as the component is attached, so the keys and cached
        /// Property references exist before the first Update.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            this.InitializePropertyBag();

        }

        /// <summary>
        /// The flag guards only the creation and caching of properties; every call still refreshes
        /// the transform handle and restarts the default animation.
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                //The default value is provided just so the default property name won't be null.
                propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
                // The last argument of each CreateProperty is the default: move speed 1, attack
                // delay 0.3 seconds, looping on, health 1, gravity 0, acceleration 1, and null for
                // each animation and the projectile.
                propBag.Ref.CreateProperty<float>(CFlyingPlayer.PropertyBagNameMoveSpeed, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingPlayer.PropertyBagNameDefaultAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingPlayer.PropertyBagNameFlyingUpAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CFlyingPlayer.PropertyBagNameFlyingDownAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<float>(CFlyingPlayer.PropertyBagNameAttackInterval, "", "", true, false, false, .300f);
                propBag.Ref.CreateProperty<bool>(CFlyingPlayer.PropertyBagNameLoopJumpAnimation, "", "", true, false, false, true);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameFlyingProjectile, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<int>(PropertBagNameHealthProperty, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<float>(PropertyBagNameGravityProperty, "", "", true, false, false, 0f);
                propBag.Ref.CreateProperty<float>(CFlyingPlayer.PropertyBagNameAccelProperty, "", "", true, false, false, 1f);

                // Display names for the bag keys; the trailing spaces are part of the strings.
                propBag.Ref.FriendlyNameMapping[CFlyingPlayer.PropertyBagNameMoveSpeed] =      "Move Speed    ";

                propBag.Ref.FriendlyNameMapping[CFlyingPlayer.PropertyBagNameFlyingUpAnimation] = "Fly up        ";

                propBag.Ref.FriendlyNameMapping[CFlyingPlayer.PropertyBagNameFlyingDownAnimation] = "Fly Down       ";

                propBag.Ref.FriendlyNameMapping[CFlyingPlayer.PropertyBagNameDefaultAnimation] =   "Idle       ";

                propBag.Ref.FriendlyNameMapping[CFlyingPlayer.PropertyBagNameDeathAnimation] =     "Die         ";

                propBag.Ref.FriendlyNameMapping[PropertyBagNameFlyingProjectile] = "Projectile      ";

                //Loop animation.
                propBag.Ref.FriendlyNameMapping[CFlyingPlayer.PropertyBagNameLoopJumpAnimation] = "Up/Down Anim hold" + System.Environment.NewLine + "on finish";

                propBag.Ref.FriendlyNameMapping[CFlyingPlayer.PropertyBagNameAttackInterval] = "Attack Delay     ";

                propBag.Ref.FriendlyNameMapping[PropertBagNameHealthProperty] = "Health        ";

                propBag.Ref.FriendlyNameMapping[PropertyBagNameAccelProperty] = "Acceleration   ";

                //Tool tips
                propBag.Ref.ToolTipMapping[CFlyingPlayer.PropertyBagNameFlyingProjectile] = "Projectile      ";

                //Loop animation.
                propBag.Ref.ToolTipMapping[CFlyingPlayer.PropertyBagNameLoopJumpAnimation] = "Up/Down Anim hold" + System.Environment.NewLine + "on finish";

                propBag.Ref.ToolTipMapping[CFlyingPlayer.PropertyBagNameAttackInterval] = "The number of seconds between attacks.";

                propBag.Ref.ToolTipMapping[PropertBagNameHealthProperty] = "How much health the player has.";

                propBag.Ref.ToolTipMapping[PropertyBagNameAccelProperty] = "How quickly the player goes from 0 to max speed.";

                // Gravity and acceleration share one property category key.
                propBag.Ref.PropertyCategory[PropertyBagNameGravityProperty] = "CPropBagCategory_physics";
                propBag.Ref.PropertyCategory[PropertyBagNameAccelProperty] = "CPropBagCategory_physics";

                propBag.Ref.FriendlyNameMapping[PropertyBagNameGravityProperty] = "Gravity     ";

                propBag.Ref.ToolTipMapping[PropertyBagNameGravityProperty] = "The gravity is at 0 to make the player fly.";

                // The move-speed key is cached in the field named accelerationProperty, which is
                // the speed cap, while the acceleration key goes into accelProperty.
                accelerationProperty = this.propBag.Ref.GetProperty<float>(CFlyingPlayer.PropertyBagNameMoveSpeed, false);
                flyUpAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingPlayer.PropertyBagNameFlyingUpAnimation, false);
                flydownAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingPlayer.PropertyBagNameFlyingDownAnimation, false);
                defaultAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingPlayer.PropertyBagNameDefaultAnimation, false);
                attackInterval = this.propBag.Ref.GetProperty<float>(CFlyingPlayer.PropertyBagNameAttackInterval, false);

                healthProperty = this.propBag.Ref.GetProperty<int>(PropertBagNameHealthProperty, false);
                projectileObjectProperty = this.propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(CFlyingPlayer.PropertyBagNameFlyingProjectile, false);
                deathAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingPlayer.PropertyBagNameDeathAnimation, false);

                loopJumpingAnimation = this.propBag.Ref.GetProperty<bool>(CFlyingPlayer.PropertyBagNameLoopJumpAnimation, false);
                gravityProperty = propBag.Ref.GetProperty<float>(CFlyingPlayer.PropertyBagNameGravityProperty, false);
                accelProperty = propBag.Ref.GetProperty<float>(CFlyingPlayer.PropertyBagNameAccelProperty, false);
            }
            // Set after the block, so a second call skips straight to the transform and animation
            // setup.
            propertyBagInitialized = true;

            // Cached for getPosition, which falls back to a fixed point while this handle is null.
            this.transform = this.EntityHandle.Ref.GetComponent<CTransform>();
            var anim = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            // The default animation starts only when the entity has an animator and the configured
            // handle is non-null and still valid.
            if (anim != null && defaultAnimationProperty.Value != null && defaultAnimationProperty.Value.ReferenceIsValid)
            {
                // The default animation is requested again through the asset cache from the
                // configured asset, and the returned handle is the one started.
                anim.DefaultAnimation = this.systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(defaultAnimationProperty.Value.Ref);
                anim.StartAnimation(anim.DefaultAnimation.Ref, false, true, false, false, false);
            }
        }

        /// <summary>
        /// Fixed order each frame: advance the clock, hook the collider, fall back to bag
        /// initialization, find the layer and UI, ramp speed, attach the camera, and then, only
        /// while the game runs, handle input, firing, falls and death.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            // Measured in milliseconds, unlike currentVolcity's ramp, which uses seconds; nextFire
            // is kept on this same clock.
            timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;

            // Retried every frame until some IComponentCollider is found, so collisions before
            // then are not handled.
            if (!this.collisionConfigured)
            {
                var col = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;

                if (col != null)
                {
                    col.EntityCollisionEvent += this.Col_EntityCollisionEvent;
                    collisionConfigured = true;
                }

                cb.LogCritical("I BE PLAYER {0}", this.EntityHandle.Ref.SerializedAssetId);
            }

            // Runs only when OnAdded did not leave a bag handle; this is the only place that
            // pushes gravity into the scene's CForceAccumulatorAcceleration.
            if (propBag == null)
            {
                this.InitializePropertyBag();

                ObjectHandle<CForceAccumulatorAcceleration> handle = this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CForceAccumulatorAcceleration>() as ObjectHandle<CForceAccumulatorAcceleration>;

                if (handle != null)
                {
                    handle.Ref.DesiredAcceleration = new Vector3(0.0f, this.gravityProperty.Value, 0.0f);
                }

                // If the bag still could not be found, the rest of the frame is skipped and the
                // next Update tries again.
                if (propBag == null)
                {
                    return;
                }
                // Taken here so that a respawn after death has a health value to restore even if
                // LevelStart has not run yet.
                playerStartingHealth = healthProperty.Value;
            }
            // Fetched once from the entity's CTileMapTile and reused for the fall check.
            if (layerReference == null)
            {
                layerReference = this.EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
            }

            // Components are fetched again every frame rather than cached.
            CRigidBody rigid = this.EntityHandle.Ref.GetComponent<CRigidBody>().Ref;
            CSpriteAnimator animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            CTransform trans = this.EntityHandle.Ref.GetComponent<CTransform>().Ref;

            // The ramp below clamps currentVolcity to this cap.
            float accelSpeed = this.accelerationProperty.Value;
            // Until the UI model is found, Update returns early, so the player does not move for
            // up to 30 frames; after that the player runs without UI.
            if (checksforui < 30 && UIModel == null)
            {
                UIModel = GenericPlayerFunctions.SetUIModel(this.EntityHandle.Ref.Engine, this.systemProvider);
                checksforui++;
                if (UIModel == null)
                {
                    return;
                }
                else
                {
                    // The UI health is set only when the model is first found; later damage is not
                    // pushed to it in this class.
                    UIModel.setPlayerHealth(healthProperty.Value);
                }
            }

            // Example: an acceleration of 1 at 60 frames per second adds about 0.0167 per frame;
            // with a cap of 2 the speed reaches 2 after 2 seconds and is clamped there.
            currentVolcity += accelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds;
            if (currentVolcity >= accelSpeed)
            {
                currentVolcity = accelSpeed;
            }

            // Retried each frame until a following camera exists; once one is found the camera
            // tracks this entity's transform.
            if (followingCamera == null)
            {
                followingCamera = this.EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();

                if (followingCamera != null)
                {
                    followingCamera.Ref.SetToFollow(this.EntityHandle.Ref.Transform.Ref);
                    followingCamera.Ref.enableCameraVelocityMovement = true;
                    followingCamera.Ref.velocity = this.accelerationProperty.Value;
                }
            }

            

            if (gameRunning)
            {
                var inputs = systemProvider.GetSystem<IInputSystem>();
                var mapping = inputs.Mapping;
                var defaultScreen = mapping.DefaultAllScreen;


                // Only the primary touch steers; Pressed and Moved steer, Released returns to
                // idle, and any other state keeps cruising.
                var primaryTouch = defaultScreen.PrimaryTouch();

                if (primaryTouch.State == TouchLocationState.Pressed || primaryTouch.State == TouchLocationState.Moved)
                {
                    // The touch is shifted 65 screen units to the right before it is converted to
                    // world space.
                    var primaryTouchPosition = primaryTouch.Position + new Vector2(65, 0);

                    var engine = systemProvider.GetSystem<IEngineSystem>();

                    // Converts the touch to world space at depth 0.1, then flattens Z so only X
                    // and Y are compared.
                    Vector3 pos = systemProvider.GetSystem<IEngineSystem>().Engine.Camera.ScreenToWorldSpace(MouseObject.MousePositionToHomogenousScreenPosition(primaryTouchPosition, engine.Engine), 0.1f);
                    pos.Z = 0;

                    var tapInWorldSpace = new Vector2(pos.X, pos.Y);

                    // Along each axis, a distance of up to 0.25 world units counts as on target.
                    var deltaX = Math.Abs(trans.Position.X - tapInWorldSpace.X);
                    var deltaY = Math.Abs(trans.Position.Y - tapInWorldSpace.Y);

                    //Movement for x-axis
                    if (deltaX > .25)
                    {
                        // A touch to the right moves at double speed and a touch to the left at
                        // single speed backwards; with currentVolcity 2 that gives X velocity 4 or
                        // -2.
                        if (tapInWorldSpace.X > trans.Position.X)
                        {
                            rigid.Velocity = new Vector3(currentVolcity * 2 * 1, rigid.Velocity.Y, rigid.Velocity.Z);
                        }
                        if (tapInWorldSpace.X < trans.Position.X)
                        {
                            rigid.Velocity = new Vector3(-currentVolcity, rigid.Velocity.Y, rigid.Velocity.Z);
                        }
                    }
                    else
                    {
                        // A touch within the dead zone keeps the normal forward drift at
                        // currentVolcity.
                        rigid.Velocity = new Vector3(currentVolcity * 1, rigid.Velocity.Y, rigid.Velocity.Z);
                    }

                    //Y-axis
                    if (deltaY > .25)
                    {
                        // Smaller world Y is treated as below the player, so the player moves down
                        // and the fly-down animation starts; a larger Y moves the player up.
                        if (tapInWorldSpace.Y < trans.Position.Y)
                        {
                            rigid.Velocity = new Vector3(rigid.Velocity.X, -currentVolcity, rigid.Velocity.Z);
                            if (flydownAnimationProperty.Value != null)
                                animator.StartAnimation(flydownAnimationProperty.Value.Ref, false, false, loopJumpingAnimation.Value, false, false);
                        }
                        if (tapInWorldSpace.Y > trans.Position.Y)
                        {
                            rigid.Velocity = new Vector3(rigid.Velocity.X, currentVolcity, rigid.Velocity.Z);
                            if (flyUpAnimationProperty.Value != null)
                                animator.StartAnimation(flyUpAnimationProperty.Value.Ref, false, false, loopJumpingAnimation.Value, false, false);
                        }
                    }
                    else
                    {
                        // Vertical motion stops once the touch is level with the player, within
                        // 0.25 units.
                        rigid.Velocity = new Vector3(rigid.Velocity.X, 0, rigid.Velocity.Z);
                    }

                }
                else if (primaryTouch.State == TouchLocationState.Released)
                {
                    // On release the player cruises forward, vertical speed drops to zero and the
                    // idle animation starts.
                    rigid.Velocity = new Vector3(currentVolcity, 0.0f, rigid.Velocity.Z);
                    if (defaultAnimationProperty.Value != null)
                        animator.StartAnimation(defaultAnimationProperty.Value.Ref, false, true, false, false, false);
                }
                else
                {
                    // With no active touch, forward speed follows the ramp and vertical velocity
                    // is left unchanged.
                    rigid.Velocity = new Vector3(currentVolcity, rigid.Velocity.Y, rigid.Velocity.Z);
                }

                //Attack projectile

                if (timePassed > nextFire)
                {
                    // The next shot is scheduled before the projectile is checked, so the timer
                    // keeps running with no projectile set; with timePassed 1000 and a delay of
                    // 0.3, the next shot comes after 1300.
                    nextFire = timePassed + attackInterval.Value * 1000;
                    if (projectileObjectProperty != null && projectileObjectProperty.Value != null && projectileObjectProperty.Value.Ref != null)
                    {
                        // Player shots always travel to the right.
                        shootProjectile(new Vector2(1, 0));
                    }
                }

                // The fall check is skipped for a layer whose top and bottom Y are equal.
                if (layerReference != null && layerReference.Ref.BoundsTopLeft.Y != layerReference.Ref.BoundsBottomRight.Y)
                {
                    // The layer's bottom edge is given in tiles; it is scaled by the tile size and
                    // then moved into world space by the layer's transform.
                    Vector3 bounds = new Vector3(0, layerReference.Ref.BoundsBottomRight.Y, 0);

                    bounds = bounds * new Vector3(layerReference.Ref.InGameTileSize.X, layerReference.Ref.InGameTileSize.Y, 1);


                    bounds = Vector3.Transform(bounds, layerReference.Ref.EntityHandle.Ref.Transform.Ref.WorldTransformation);

                    // The player must fall 5 world units below that edge before the fall is
                    // handled.
                    var distance = 5;

                    if (EntityHandle.Ref.Transform.Ref.Position.Y < bounds.Y - distance &&
                        CurrentCheckPoint != null)
                    {
                        // canRespawn is read after Respawn is called; when it is true, the player
                        // is moved to the checkpoint with its X and Y velocity zeroed.
                        CurrentCheckPoint.Respawn();

                        if (CurrentCheckPoint.canRespawn)
                        {
                            rigid.Velocity = new Vector3(0, 0, rigid.Velocity.Z);
                            trans.Position = CurrentCheckPoint.getPosition();
                        }
                        else
                        {

                            // A fall with a checkpoint that cannot respawn ends the game with
                            // empty text, as long as a GenericGameLifeCycle exists in the scene.
                            var genericGameLifecycle = this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (genericGameLifecycle != null)
                            {

                                genericGameLifecycle.Ref.GameOver("", allCollectables, collectablesCollected);

                            }
                            
                        }

                    }
                    else if (EntityHandle.Ref.Transform.Ref.Position.Y < bounds.Y - distance)
                    {
                        // With no checkpoint, a fall ends the game directly.
                        var genericGameLifecycle = this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                        if (genericGameLifecycle != null)
                        {

                            genericGameLifecycle.Ref.GameOver("", allCollectables, collectablesCollected);

                        }
                    }
                }
                // Runs again on every running frame while health stays below 1, restarting the
                // death animation and advancing the death timer.
                if (healthProperty.Value < 1)
                {
                    dying = true;
                    // Zeroed each death frame, so the forward ramp starts from 0 again after a
                    // respawn.
                    currentVolcity = 0;
                    if (deathAnimationProperty != null)
                    {

                        if (deathAnimationProperty.Value != null)
                        {
                            // Falls back to the idle animation when no death animation is set.
                            animator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true, false, false);
                        }
                        else
                        {
                            animator.StartAnimation(defaultAnimationProperty.Value.Ref, false, false, true, false, false);
                        }


                        // Example: a current animation with MaxDuration 1.2 seconds ends the
                        // sequence on the first frame after more than 1200 milliseconds.
                        dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                        if (dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000)
                        {
                            if (CurrentCheckPoint != null)
                            {
                                CurrentCheckPoint.Respawn();
                                if (CurrentCheckPoint.canRespawn)
                                {
                                    dying = false;
                                    // Restores the health snapshot from LevelStart or from the
                                    // first bag initialization, resets the timer and skips the
                                    // rest of the frame.
                                    healthProperty.Value = playerStartingHealth;
                                    trans.Position = CurrentCheckPoint.getPosition();
                                    dyingtimepassed = 0;
                                    return;
                                }
                                else
                                {
                                    // A death at a checkpoint that cannot respawn ends the game.
                                    var genericGameLifecycle = this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>()
                                       as ObjectHandle<GenericGameLifeCycle>;
                                    if (genericGameLifecycle != null)
                                    {
                                        genericGameLifecycle.Ref.GameOver("", allCollectables, collectablesCollected);

                                    }
                                }


                            }
                            else
                            {
                                // With no checkpoint, a death ends the game once the animation
                                // time has passed.
                                var genericGameLifecycle = this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>()
                                   as ObjectHandle<GenericGameLifeCycle>;
                                if (genericGameLifecycle != null)
                                {
                                    genericGameLifecycle.Ref.GameOver("", allCollectables, collectablesCollected);

                                }
                            }



                        }
                    }




                }
            }

        }

        /// <summary>
        /// Checks the other entity against each component type in turn, so one contact can trigger
        /// several blocks; any exception is logged and then rethrown.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            try
            {


                CSpriteAnimator threeD = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

                // Used only for the head-on wall check further down.
                ObjectHandle<CTileMapCompositeCollider> col = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();

                ObjectHandle<CStompDoomba> stompDoomba = e.CollidedEntity.GetComponent<CStompDoomba>();

                // The dying check makes each CStompDoomba deal damage once; it is then marked
                // dying and the player is knocked upward.
                if (stompDoomba != null && stompDoomba.ReferenceIsValid && !stompDoomba.Ref.dying)
                {
                    float dam = stompDoomba.Ref.getDamage();
                    stompDoomba.Ref.dying = true;

                    healthProperty.Value -= (int)dam;


                    // Keeps X and Z from the velocity of PrimA's rigid body and sets Y to 5 as the
                    // bounce.
                    Vector3 tempvel = e.ContactInformation.PrimA.RigidBody.Velocity;
                    tempvel = new Vector3(tempvel.X, 5, tempvel.Z);

                    EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = tempvel;
                }


                // Damage is applied only while the CDoombaBehavior is not dying, but the upward
                // bounce applies on every contact.
                ObjectHandle<CDoombaBehavior> doomBA = e.CollidedEntity.GetComponent<CDoombaBehavior>();
                if (doomBA != null && doomBA.ReferenceIsValid)
                {
                    if (!doomBA.Ref.dying)
                    {
                        float dam = doomBA.Ref.getDamage();
                        healthProperty.Value -= (int)dam;
                        // With div fixed at 0, the check below comes down to the enemy not yet
                        // dying.
                        int div = 0;//where health value used to be...
                        if (div <= 0 && !doomBA.Ref.dying)
                        {
                            doomBA.Ref.startDeathAnimation();
                        }
                    }
                    Vector3 tempvel = e.ContactInformation.PrimA.RigidBody.Velocity;
                    tempvel = new Vector3(tempvel.X, 5, tempvel.Z);

                    EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = tempvel;
                }

                // Since direction is 1, this matches a tile-map contact whose normal X is -1 and
                // stops forward speed; the ramp builds it up again on the next frames.
                if (e.ContactInformation.ContactNormal.X == -direction && col != null && col.ReferenceIsValid)
                {

                    currentVolcity = 0;
                }

                // Pickups are grouped by the prefab they were instanced from, so three coins from
                // one prefab give a count of 3 and one cached handle.
                ObjectHandle<CCollectable> collectable = e.CollidedEntity.GetComponent<CCollectable>();
                if (collectable != null && collectable.ReferenceIsValid)
                {
                    Scene scene = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;

                    CCollectable original = collectable.Ref.ParentTwinPrefabInstance.BaseRef as CCollectable;

                    // A collectable already dying is not counted again.
                    if (!collectable.Ref.dying)
                    {
                        ulong id = original.SerializedAssetId;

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
                            // The handle is requested only once per prefab id.
                            allCollectables[id] = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CCollectable>(original);
                        }



                        collectable.Ref.startDeathAnimation();
                        if (UIModel != null)
                        {
                            // Money goes to the UI only if the model was found.
                            UIModel.addMoney(collectable.Ref.getValue());
                        }
                    }
                }
                ObjectHandle<CSpeedUpgrade> speedBoost = e.CollidedEntity.GetComponent<CSpeedUpgrade>();
                if (speedBoost != null && speedBoost.ReferenceIsValid && !speedBoost.Ref.dying)
                {
                    // Raises the speed cap stored in the bag, so the ramp reaches the new speed;
                    // the camera velocity set earlier stays unchanged.
                    this.accelerationProperty.Value += speedBoost.Ref.getSpeedUpgradeValue();

                    speedBoost.Ref.startDeathAnimation();

                }

                ObjectHandle<CDamagePowerup> damageBoost = e.CollidedEntity.GetComponent<CDamagePowerup>();
                if (damageBoost != null && damageBoost.ReferenceIsValid && !damageBoost.Ref.dying)
                {
                    // Applies only to projectiles fired from now on.
                    this.bulletDamageBoost += damageBoost.Ref.getDamageUpgradeValue();

                    damageBoost.Ref.startDeathAnimation();
                }

                // Touching a CRemovePlayerCollectable plays its death animation at the player's X
                // and Y, removes the player entity from the scene and unloads this component
                // through the asset cache.
                ObjectHandle<CRemovePlayerCollectable> playerSpriteChanger = e.CollidedEntity.GetComponent<CRemovePlayerCollectable>();
                if (playerSpriteChanger != null && playerSpriteChanger.ReferenceIsValid && !playerSpriteChanger.Ref.dying)
                {
                    playerSpriteChanger.Ref.startDeathAnimation(new Vector2(this.EntityHandle.Ref.Transform.Ref.Position.X, this.EntityHandle.Ref.Transform.Ref.Position.Y));
                    this.EntityHandle.Ref.ParentScene.Ref.RemoveEntity(this.EntityHandle);
                    this.systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                }

                ObjectHandle<CProjectileSwapper> projectileSwapper = e.CollidedEntity.GetComponent<CProjectileSwapper>();
                if (projectileSwapper != null && projectileSwapper.ReferenceIsValid && !projectileSwapper.Ref.dying)
                {
                    // The prefab is replaced only when the swapper supplies one, but the attack
                    // delay is always replaced.
                    if (projectileSwapper.Ref.getNewProjectile() != null)
                    {
                        this.projectileObjectProperty.Value = projectileSwapper.Ref.getNewProjectile();
                    }


                    this.attackInterval.Value = projectileSwapper.Ref.getNewAttackInterval();
                    projectileSwapper.Ref.startDeathAnimation();
                }

                ObjectHandle<CProjectile> projectile = e.CollidedEntity.GetComponent<CProjectile>();
                // Projectiles fired by the player are ignored, and each enemy projectile is marked
                // dying so it hits only once.
                if (projectile != null && projectile.ReferenceIsValid && !projectile.Ref.originatedFromPlayer && !projectile.Ref.dying)
                {
                    projectile.Ref.dying = true;

                    float damage = projectile.Ref.Damage;
                    // Every hit costs at least 1 health and fractions are truncated: 0.4 costs 1
                    // and 2.7 costs 2.
                    if (damage < 1)
                    {
                        damage = 1;
                    }
                    healthProperty.Value -= (int)damage;
                }

                // A spike ends the game at once, with no health loss and no checkpoint respawn.
                var spike = e.CollidedEntity.GetComponent<CSpike>();
                if (spike != null && spike.ReferenceIsValid)
                {
                    var genericGameLifecycle = this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>()
                          as ObjectHandle<GenericGameLifeCycle>;
                    if (genericGameLifecycle != null)
                    {
                        genericGameLifecycle.Ref.GameOver("", allCollectables, collectablesCollected);

                    }
                }

                var finishLine = e.CollidedEntity.GetComponent<CFinishLine>();
                if (finishLine != null && finishLine.ReferenceIsValid)
                {
                    if (finishLine.Ref.sceneToLoadProperty != null)
                    {
                        if (finishLine.Ref.sceneToLoadProperty.Value != 0)
                        {
                        }
                    }
                    else
                    {
                        // Reached only for a finish line with no scene property; it ends a running
                        // game with the line's end text, or "You win!" when that text is null or
                        // empty.
                        if (gameRunning)
                        {
                            string text = "You win!";
                            if (finishLine.Ref.endGameTextProperty != null && finishLine.Ref.endGameTextProperty.Value != null && finishLine.Ref.endGameTextProperty.Value != "")
                            {
                                text = finishLine.Ref.endGameTextProperty.Value;
                            }

                            var genericGameLifecycle = this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>()
                                 as ObjectHandle<GenericGameLifeCycle>;
                            if (genericGameLifecycle != null)
                            {
                                genericGameLifecycle.Ref.GameOver(text, allCollectables, collectablesCollected);
                            }

                        }
                    }
                }

                // The latest checkpoint touched replaces any earlier one and is marked activated.
                var checkpoint = e.CollidedEntity.GetComponent<CCheckPoint>();
                if (checkpoint != null && checkpoint.ReferenceIsValid)
                {
                    CurrentCheckPoint = checkpoint.Ref;
                    checkpoint.Ref.activated = true;
                }

            }
            catch (Exception)
            {

                // Records the collided entity and both contact primitives, writing "null" for any
                // that are missing, and then rethrows the original exception.
                var analytics = systemProvider.GetSystem<IAnalyticsSystem>();

                analytics.CrashLog("Collided with: " + (e.CollidedEntity?.ToString() ?? "null") + " A: " + (e.ContactInformation.PrimA?.ToString() ?? "null") + " B: " + (e.ContactInformation.PrimB?.ToString() ?? "null"));
                throw;
            }




        }

        /// <summary>
        /// Spawns one projectile from the configured prefab, places it just ahead of the player,
        /// tags it as the player's own and adds it to the player's scene.
        /// </summary>
        private void shootProjectile(Vector2 direction)
        {
            if (projectileObjectProperty != null && projectileObjectProperty.Value != null)
            {
                ObjectHandle<PrefabWrapper> prefabW = projectileObjectProperty.Value;

                PrefabWrapper prefab = this.systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(prefabW.Ref);

                // The entity handle is requested through the system provider that the instantiated
                // object came from.
                ObjectHandle<EntityBase> shotProjectile = prefab.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(prefab.WrappedObject.BaseRef) as ObjectHandle<EntityBase>;

                // Example: a player at (4, 2) firing along (1, 0) places the shot at (5.15, 2, 0).
                shotProjectile.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(this.EntityHandle.Ref.Transform.Ref.Position.X + (direction.X + 0.15f), this.EntityHandle.Ref.Transform.Ref.Position.Y + direction.Y, 0.0f);

                ObjectHandle<CProjectile> projectileComponent = shotProjectile.Ref.GetComponent<CProjectile>();

                if (projectileComponent != null)
                {
                    projectileComponent.Ref.CurrentDirection = direction;
                    // The tag makes the player's own collision handler ignore this shot.
                    projectileComponent.Ref.originatedFromPlayer = true;
                    // Adds the damage bonus from collected powerups to the projectile's "Missile
                    // Damage" property.
                    shotProjectile.Ref
                        .GetComponent<CPropertyBag>().Ref
                        .GetProperty<float>("Missile Damage", false).Value
                    += bulletDamageBoost;
                }


                this.EntityHandle.Ref.ParentScene.Ref.AddEntity(shotProjectile);
            }
        }

        /// <summary>
        /// Returns the world position scaled by 100, so (1.5, -2) gives (150, -200); before the
        /// transform is cached it returns (100, 100).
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
        /// The null check covers a call made before the bag has been initialized; the snapshot is
        /// the health restored on a checkpoint respawn after death.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
            if (healthProperty != null)
                playerStartingHealth = healthProperty.Value;
        }

        /// <summary>
        /// Stops input, firing, fall checks and death handling; the speed ramp and the collision
        /// handler keep running.
        /// </summary>
        public void LevelEnd()
        {
            gameRunning = false;
        }
    }
}
