/*
 * Runs an auto-running side-scroller player whose tunable settings live in the entity's property
 * bag. Each frame of a running level it ramps horizontal speed up to a cap, handles jump input
 * with a limited number of air jumps, and checks for falling below the tile layer, then plays
 * death and respawn. A collision handler, subscribed from Update once a collider is found, reacts
 * to what the player touches: enemies, ground, pickups, projectiles, spikes, the finish line and
 * checkpoints. Both paths share the jump counter, the current speed, the dying flag, the current
 * checkpoint and the collectable tallies handed to GameOver.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Animation;
using Microsoft.Xna.Framework.Input;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// Player behaviour component; LevelStart and LevelEnd flip gameRunning, and Update does no
    /// game work while it is false.
    /// </summary>
    public class CRunningPlayer : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        /// <summary>
        /// Keys into the entity's property bag; each key is used both to create a property and to
        /// fetch it again, so both uses must match.
        /// </summary>
        public const string PropertyBagNameAcceleration = "Player Acceleration"; 
        public const string PropertyBagNameRunningAnimation = "Player Run Animation";
        public const string PropertyBagNameJumpingAnimation = "Player Jump Animation";
        public const string PropertyBagNameIdleAnimation = "Player Idle Animation";
        public const string PropertyBagNameAirJumpAnimation = "Player Air Jump Animation";
        public const string PropertyBagNameNumberOfAirJumps = "Player Air Jumps";
        public const string PropertyBagNameMonsterBoostHeight = "Monster Boost Height";
        public const string PropertyBagNameJumpHeight = "Player Jump Height";
        public const string PropertyBagNameDeathAnimation = "CRunningPlayer DeathAnimation";
        public const string PropertyBagNameGravityProperty = "CRunningPlayerMassProperty";
        public const string PropertyBagNameAccelProperty = "CRunningPlayerAccelProperty";
        public const string PropertyBagNameLoopJumpAnimation = "CRunningPlayerJumpLoopProperty";
        /// <summary>
        /// Sound played on each successful jump; it is created after the other properties, with
        /// default arguments, and is only played when its handle is valid.
        /// </summary>
        Property<ObjectHandle<AudioClip>> jumpSound;
        const string PropertyNammeJumpSound = "CRunningPlayerJumpSoundProperty";
        /// <summary>
        /// Found lazily in Update, then set once to follow this entity's transform.
        /// </summary>
        private ObjectHandle<C2DFollowingCamera> followingCamera;
        private ObjectHandle<CPropertyBag> propBag;
        private Property<float> accelerationProperty;
        private Property<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>> runAnimationProperty;
        private Property<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>> jumpAnimationProperty;
        private Property<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>> airJumpAnimationProperty;
        private Property<int> numberOfAirJumpsProperty;
        private Property<float> monsterBoostHeight;
        private Property<float> playerJumpHeight;
        private Property<bool> loopJumpingAnimation;

        private Property<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>> deathAnimationProperty;
        public Property<float> gravityProperty { get; private set; }
        private Property<float> accelProperty;
        private Property<float> decelProperty;
        /// <summary>
        /// Current horizontal speed; Update adds acceleration times elapsed seconds and clamps it
        /// to the top speed, and it drops to 0 on wall contact and while dying.
        /// </summary>
        private float currentVolcity = 0;
        public bool gameRunning { get; private set; }
        /// <summary>
        /// Keeps the collision handler from being subscribed more than once; Update retries the
        /// collider lookup every frame until this is set.
        /// </summary>
        private bool collisionConfigured = false;
        private bool propertyBagInitialized = false;
        /// <summary>
        /// Jumps since the last ground contact; a jump is allowed while this is at most the air
        /// jump count, so with 0 air jumps the count goes 0 to 1 and a second press is refused
        /// until landing resets it.
        /// </summary>
        private int numberOfJumpsSinceLastGround = 0;
        /// <summary>
        /// Only compared with the contact normal's X; with its value of 1, a contact normal X of -1
        /// counts as running into a wall.
        /// </summary>
        private float direction = 1;
        /// <summary>
        /// Set by hazards or by falling when a checkpoint exists; Update then plays the death
        /// animation and times it before respawn or game over.
        /// </summary>
        public bool dying = false;
        /// <summary>
        /// Milliseconds spent in the dying state, compared with the current animation's duration.
        /// </summary>
        private double dyingtimepassed = 0;
        private ObjectHandle<CTransform> transform;

        /// <summary>
        /// Null until a checkpoint is touched; while null, hazards end the game at once, and
        /// afterwards they set dying so the player can respawn.
        /// </summary>
        private CCheckPoint CurrentCheckPoint;

        /// <summary>
        /// Number of attempts made to find the UI model; the lookup stops after 30.
        /// </summary>
        private int checksforui = 0;

        private int numberOfJumps = 0;
        /// <summary>
        /// The in game UI that shows money
        /// </summary>
        public GenericUIButtonOverlayModel UIModel { get; private set; }

        /// <summary>
        /// The collectable dictionaries are created here, so GameOver gets non-null collections
        /// even if nothing was collected.
        /// </summary>
        public CRunningPlayer(ISystemProvider systemProvider) : base(systemProvider)
        {
            allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
            collectablesCollected = new Dictionary<ulong, int>();
        }

        /// <summary>
        /// Sets up the property bag when the component joins an entity; Update repeats the setup if
        /// propBag is still null later.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        /// <summary>
        /// Creates the properties only on the first call, guarded by propertyBagInitialized, but
        /// every call re-caches the transform and re-applies the idle animation. It dereferences
        /// the entity's CPropertyBag, so that component must already be on the entity.
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                // Default values: top speed 2, air jumps 0, monster boost 6, jump height 12,
                // gravity -30, acceleration 5, and the jump animation hold enabled.
                propBag.Ref.CreateProperty<float>(PropertyBagNameAcceleration, "", "", true, false, false, 2f);
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameIdleAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameRunningAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameJumpingAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameAirJumpAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<int>(PropertyBagNameNumberOfAirJumps, "", "", true, false, false, 0);
                propBag.Ref.CreateProperty<float>(PropertyBagNameMonsterBoostHeight, "", "", true, false, false, 6f);
                propBag.Ref.CreateProperty<float>(PropertyBagNameJumpHeight, "", "", true, false, false, 12f);
                propBag.Ref.CreateProperty<float>(PropertyBagNameGravityProperty, "", "", true, false, false, -30f);
                propBag.Ref.CreateProperty<float>(PropertyBagNameAccelProperty, "", "", true, false, false, 5f);
                propBag.Ref.CreateProperty<bool>(PropertyBagNameLoopJumpAnimation, "", "", true, false, false, true);
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false, false, null);

                // Display labels for each property key.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAcceleration] = "Move Speed    ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningAnimation] = "Run        ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingAnimation] = "Jump       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleAnimation] = "Idle       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameNumberOfAirJumps] = "Air Jumps  ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMonsterBoostHeight] = "Monster Boost  ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpHeight] = "Jump Height   ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAirJumpAnimation] = "Air Jump   ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameLoopJumpAnimation] = "Jump Anim hold" + Environment.NewLine + "on finish";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die         ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameGravityProperty] = "Game Gravity ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAccelProperty] = "Acceleration";

                // Help text for each property key; the animation properties get none.
                propBag.Ref.ToolTipMapping[PropertyBagNameAcceleration] = "This is the top speed of the player";
                propBag.Ref.ToolTipMapping[PropertyBagNameNumberOfAirJumps] = "This is how many times the player can jump in the air.";
                propBag.Ref.ToolTipMapping[PropertyBagNameMonsterBoostHeight] = "This is how high off a monster you will be shot into the air when you jump on its head. Bigger number means higher. ";
                propBag.Ref.ToolTipMapping[PropertyBagNameJumpHeight] = "How high you jump when you press jump.";
                propBag.Ref.ToolTipMapping[PropertyBagNameLoopJumpAnimation] = "If this is checked the the player will freeze on the last frame of the jump animation. If it isn't checked then the jump animation will loop.";
                propBag.Ref.ToolTipMapping[PropertyBagNameGravityProperty] = "The amount of force that gravity is pushing the player down.  If you go above 0 then you will start to float away. -30 seems sort of realistic.";
                propBag.Ref.ToolTipMapping[PropertyBagNameAccelProperty] = "This changes how fast your player goes from 0 to your move speed. A higher number will make the player get to that speed faster. If it is 0 your player never start moving.";

                // Gravity and acceleration are grouped under the physics category.
                propBag.Ref.PropertyCategory[PropertyBagNameGravityProperty] = "CPropBagCategory_physics";
                propBag.Ref.PropertyCategory[PropertyBagNameAccelProperty] = "CPropBagCategory_physics";
                // Keeps typed property objects so that later reads use .Value instead of looking
                // properties up by name.
                accelerationProperty = propBag.Ref.GetProperty<float>(PropertyBagNameAcceleration);
                runAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameRunningAnimation);
                jumpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameJumpingAnimation);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameIdleAnimation);
                airJumpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameAirJumpAnimation);
                numberOfAirJumpsProperty = propBag.Ref.GetProperty<int>(PropertyBagNameNumberOfAirJumps);
                monsterBoostHeight = propBag.Ref.GetProperty<float>(PropertyBagNameMonsterBoostHeight);
                playerJumpHeight = propBag.Ref.GetProperty<float>(PropertyBagNameJumpHeight);
                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameDeathAnimation);
                gravityProperty = propBag.Ref.GetProperty<float>(PropertyBagNameGravityProperty);
                accelProperty = propBag.Ref.GetProperty<float>(PropertyBagNameAccelProperty);
                loopJumpingAnimation = propBag.Ref.GetProperty<bool>(PropertyBagNameLoopJumpAnimation);

                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNammeJumpSound, "", "", true);
                propBag.Ref.FriendlyNameMapping[PropertyNammeJumpSound] = "Jump      ";
                jumpSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNammeJumpSound);


            }
            // Set outside the if so later calls skip creation even when this call did the
            // creation.
            propertyBagInitialized = true;
            // Cached for getPosition and for moving the player on respawn.
            transform = EntityHandle.Ref.GetComponent<CTransform>();
            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            // The idle animation is only applied when an animator exists and the idle handle is
            // valid; the animator gets a cache handle for that asset as its default and starts it.
            if (animator != null && idleAnimationProperty.Value != null)
            {
                if (idleAnimationProperty.Value.ReferenceIsValid == true)
                {
                    animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(idleAnimationProperty.Value.Ref);
                    animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false);
                }
            }

        }


        /// <summary>
        /// The order each frame is: hook collisions, make sure the property bag exists, find the
        /// tile layer and the UI model, ramp speed, attach the camera, handle jumps, check for a
        /// fall, then run dying. Any early return skips everything after it for that frame.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            if (gameRunning)
            {
                if (!collisionConfigured)
                {
                    // The collider is looked up by its interface base type, so any collider
                    // implementation on the entity will do.
                    IComponentCollider col = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;

                    if (col != null)
                    {
                        col.EntityCollisionEvent += Col_EntityCollisionEvent;
                        collisionConfigured = true;
                    }

                    // This log call runs on every frame until a collider has been found.
                    cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);
                }

                // Only reached when OnAdded left propBag null. In this class, this is the only
                // place the scene's force accumulator gets the gravity value, as (0, gravity, 0),
                // which is (0, -30, 0) by default.
                if (propBag == null)
                {
                    InitializePropertyBag();
                    ObjectHandle<CForceAccumulatorAcceleration> accumulator = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CForceAccumulatorAcceleration>() as ObjectHandle<CForceAccumulatorAcceleration>;
                    if(accumulator != null)
                    {
                        accumulator.Ref.DesiredAcceleration = new Vector3(0, gravityProperty.Value, 0);
                    }
                    // If the bag still could not be set up, the rest of the frame is skipped
                    // because the property reads below need it.
                    if (propBag == null)
                    {
                        return;
                    }
                }
                if(layerReference == null)
                {
                    // Takes the layer from the player's own CTileMapTile; that component must be
                    // present, because its Ref is dereferenced.
                    layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
                }

                // While the UI model is missing, each failed try ends the frame early. After 30
                // failed frames the condition is false, so the game carries on without a UI model
                // and pickups add no money.
                if(checksforui < 30 && UIModel == null)
                {
                    UIModel = GenericPlayerFunctions.SetUIModel(EntityHandle.Ref.Engine, systemProvider);
                    checksforui += 1;
                    if(UIModel == null)
                    {
                        return;
                    }

                }

                ObjectHandle<CRigidBody> body = EntityHandle.Ref.GetComponent<CRigidBody>();
                CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
                // The top speed setting caps the ramped speed.
                float xVel = accelerationProperty.Value;

                 // Speed ramps linearly: with acceleration 5 at 1/60 s per frame, it gains about
                 // 0.083 per frame and reaches the default cap of 2 after 0.4 s, about 24 frames.
                 currentVolcity = currentVolcity + (accelProperty.Value * (float)time.ElapsedGameTime.TotalSeconds);
                if(currentVolcity >= xVel){
                    currentVolcity = xVel;
                }

                // Only X is replaced; Y and Z keep the physics values, so gravity and jumps are
                // not overwritten.
                body.Ref.Velocity = new Vector3(currentVolcity, body.Ref.Velocity.Y, body.Ref.Velocity.Z);


                // The camera search repeats each frame until one is found, then the camera is set
                // to side-scroll after this entity without velocity movement.
                if (followingCamera == null)
                {
                    followingCamera = EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();
                    if (followingCamera != null)
                    {
                        followingCamera.Ref.SetToFollow(EntityHandle.Ref.Transform.Ref);
                        followingCamera.Ref.sideScrollingCamera = true;
                        followingCamera.Ref.enableCameraVelocityMovement = false;
                    }
                }


                if (gameRunning)
                {
                    IInputSystem input = systemProvider.GetSystem<IInputSystem>();
                    InputMapping mapping = input.Mapping;
                    ScreenInputMap allScreenMap = mapping.DefaultAllScreen;

                    // A jump is triggered by either a press of the primary touch or the Space key.
                    if (allScreenMap.PrimaryTouch().State == TouchLocationState.Pressed|| input.RawKeyboard.Pressed(Keys.Space))
                    {
                        {

                            // Allows air jumps plus one jumps between ground contacts; with 1 air
                            // jump, counts 0 and 1 pass, so the player gets 2 jumps.
                            if (numberOfJumpsSinceLastGround <= numberOfAirJumpsProperty.Value)
                            {
                                    numberOfJumpsSinceLastGround++;
                                // When an air jump animation is set, later jumps use it and the
                                // first jump uses the jump animation. Otherwise the jump animation
                                // serves both cases, with the first flag true for air jumps and
                                // false for the ground jump.
                                if(airJumpAnimationProperty != null && airJumpAnimationProperty.Value != null && airJumpAnimationProperty.Value.Ref != null)
                                {
                                    if (numberOfJumpsSinceLastGround > 1)
                                    {
                                    animator.StartAnimation(airJumpAnimationProperty.Value.Ref, true, false, loopJumpingAnimation.Value);
                                    }
                                    else if (jumpAnimationProperty.Value != null)
                                    {
                                    animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, loopJumpingAnimation.Value);
                                    }
                                }
                                else if (jumpAnimationProperty.Value == null)
                                {
                                }
                                else if (numberOfJumpsSinceLastGround > 1)
                                {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, true, false, loopJumpingAnimation.Value);
                                }
                                else
                                {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, loopJumpingAnimation.Value);
                                }
                                    
                                if(jumpSound != null && jumpSound.Value != null && jumpSound.Value.ReferenceIsValid == true)
                                {
                                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(jumpSound.Value.Ref);
                                }
                                // Vertical speed is set, not added, so an air jump gives the same
                                // rise as a ground jump whatever the current fall speed.
                                body.Ref.Velocity = new Vector3(body.Ref.Velocity.X, playerJumpHeight.Value, body.Ref.Velocity.Z);
                            }

                        }
                    }
                    
                    // The fall check is skipped when the layer bounds have zero height.
                    if(layerReference != null && layerReference.Ref.BoundsTopLeft.Y != layerReference.Ref.BoundsBottomRight.Y)
                    {
                        // Turns the layer's bottom bound from tiles into world space: scale it by
                        // tile size, then apply the layer entity's world transform. For example,
                        // bottom 20 and tile height 0.5 give 10; with an identity transform the
                        // loss line is 10 - 5 = 5.
                        Vector3 blocation = new Vector3(0, layerReference.Ref.BoundsBottomRight.Y, 0);
                        blocation *= new Vector3(layerReference.Ref.InGameTileSize.X, layerReference.Ref.InGameTileSize.Y,1);
                        blocation = Vector3.Transform(blocation, layerReference.Ref.EntityHandle.Ref.Transform.Ref.WorldTransformation);
                        float bufferToLose = 5;
                        // Below the line with no checkpoint, the game ends at once; with a
                        // checkpoint, the player enters dying with X and Y velocity zeroed. This
                        // is checked again on every frame the player stays below the line.
                        if( EntityHandle.Ref.Transform.Ref.Position.Y < blocation.Y - bufferToLose && CurrentCheckPoint == null)
                        {
                            ObjectHandle<GenericGameLifeCycle> lifecycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (lifecycle != null)
                            {
                                lifecycle.Ref.GameOver("", allCollectables, collectablesCollected);
                            }
                        }
                        else if(EntityHandle.Ref.Transform.Ref.Position.Y < blocation.Y - bufferToLose)
                        {
                            dying = true;
                            body.Ref.Velocity = new Vector3(0,0,body.Ref.Velocity.Z);
                        }
                    }
                    // While dying, speed stays 0 and StartAnimation runs on every frame: the death
                    // animation if set, otherwise the jump animation, otherwise nothing new.
                    if(dying == true)
                    {
                        currentVolcity = 0;
                        if (deathAnimationProperty != null)
                        {
                            if(deathAnimationProperty.Value != null)
                            {
                            animator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true);
                            }
                            else
                            {
                            if (jumpAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                            }
                            }
                            
                            // The timer counts milliseconds against MaxDuration times 1000, so
                            // MaxDuration is read as seconds; a 1.5 value ends dying after 1500
                            // ms.
                            dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                            if(dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000 && CurrentCheckPoint != null)
                            {
                                // Respawn is called before canRespawn is read. If respawn is
                                // allowed, the player is moved to the checkpoint, dying and the
                                // timer are cleared, and the frame ends; if not, the game ends.
                                CurrentCheckPoint.Respawn();

                                if (CurrentCheckPoint.canRespawn == true)
                                {
                                    dying = false;
                                    transform.Ref.Position = CurrentCheckPoint.getPosition();
                                    dyingtimepassed = 0;
                                    return;
                                }
                                else
                                {
                                    ObjectHandle<GenericGameLifeCycle> lifecycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                                    if (lifecycle != null)
                                    {
                                        lifecycle.Ref.GameOver("", allCollectables, collectablesCollected);
                                    }
                                }
                            }
                            else if(dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000)
                            {
                                    ObjectHandle<GenericGameLifeCycle> lifecycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                                    if (lifecycle != null)
                                    {
                                        lifecycle.Ref.GameOver("", allCollectables, collectablesCollected);
                                    }

                            }
                        }
                    }
                    }
                }

        }
        /// <summary>
        /// Pickups keyed by the serialized asset id of their prefab source, with one cache handle
        /// per id; both maps are passed to GameOver.
        /// </summary>
        private  Dictionary<ulong,ObjectHandle<CCollectable>> allCollectables;
        /// <summary>
        /// How many pickups of each prefab id were collected.
        /// </summary>
        private Dictionary<ulong, int> collectablesCollected;
        /// <summary>
        /// The tile layer holding the player, used for the fall threshold.
        /// </summary>
        private ObjectHandle<CTileMapLayer> layerReference;
        /// <summary>
        /// Tests the other entity for each kind of component in turn, so one contact can trigger
        /// several reactions. A contact normal Y of exactly 1 is treated as landing on top, and any
        /// exception is re-thrown unchanged.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            try{
            if (EntityHandle != null && EntityHandle.Ref != null)
            {
                CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
                ObjectHandle<CTileMapCompositeCollider> possibleLevel = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
                ObjectHandle<CDoombaBehavior> baddy = e.CollidedEntity.GetComponent<CDoombaBehavior>();
                // Landing on top deals 1 damage, passing the normal's X. The death animation
                // starts only when hp reaches 0 and the enemy is not already dying, and the player
                // bounces to monster boost height using PrimA's X and Z velocity. The jump counter
                // is left as it was.
                if (baddy != null)
                {
                    if (baddy.ReferenceIsValid == true)
                    {
                        if (e.ContactInformation.ContactNormal.Y == 1)
                        {
                            int hp = baddy.Ref.getHit(1, e.ContactInformation.ContactNormal.X);
                            if (hp <= 0 && baddy.Ref.dying == false)
                            {
                                baddy.Ref.startDeathAnimation();
                            }
                            Vector3 vel = e.ContactInformation.PrimA.RigidBody.Velocity;
                            vel = new Vector3(vel.X, monsterBoostHeight.Value, vel.Z);
                            EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = vel;
                            if (jumpAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                            }
                        }
                        else if(CurrentCheckPoint == null)
                        {
                            ObjectHandle<GenericGameLifeCycle> lifecycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (lifecycle != null)
                            {
                                lifecycle.Ref.GameOver("", allCollectables, collectablesCollected);
                            }
                        }
                        else
                        {
                            dying = true;
                        }
                    }
                }

                // Same stomp-or-hurt rule for this enemy type, whose getHit takes no arguments.
                ObjectHandle<CStompDoomba> doomba = e.CollidedEntity.GetComponent<CStompDoomba>();
                if (doomba != null)
                {
                    if (doomba.ReferenceIsValid == true)
                    {
                        if (e.ContactInformation.ContactNormal.Y == 1)
                        {
                            int hp = doomba.Ref.getHit();
                            if (hp <= 0 && doomba.Ref.dying == false)
                            {
                                doomba.Ref.startDeathAnimation();
                            }
                            Vector3 vel = e.ContactInformation.PrimA.RigidBody.Velocity;
                            vel = new Vector3(vel.X, monsterBoostHeight.Value, vel.Z);
                            EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = vel;
                            if (jumpAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                            }
                        }
                        else if (CurrentCheckPoint == null)
                        {
                            ObjectHandle<GenericGameLifeCycle> lifecycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (lifecycle != null)
                            {
                                lifecycle.Ref.GameOver("", allCollectables, collectablesCollected);
                            }
                        }
   else
                        {
                            dying = true;
                        }
                    }
                }

                // Raises the stored top speed by the upgrade's value for the rest of the run; the
                // dying check stops a pickup that is already animating out from counting twice.
                ObjectHandle<CSpeedUpgrade> speedupgrade = e.CollidedEntity.GetComponent<CSpeedUpgrade>();
                if (speedupgrade != null)
                {
                    if (speedupgrade.ReferenceIsValid == true && speedupgrade.Ref.dying == false)
                    {
                        accelerationProperty.Value += speedupgrade.Ref.getSpeedUpgradeValue();
                        speedupgrade.Ref.startDeathAnimation();
                    }
                }

                // Landing on top of a tile map composite collider counts as ground: the run
                // animation starts and the air jump budget resets.
                if (e.ContactInformation.ContactNormal.Y == 1)
                {
                    if (possibleLevel != null && possibleLevel.ReferenceIsValid)
                    {
                        if (runAnimationProperty.Value != null)
                        {
                            animator.StartAnimation(runAnimationProperty.Value.Ref, false, true);
                        }
                        numberOfJumpsSinceLastGround = 0;
                    }


                }

                


                // Any contact marks the block as touched; landing on top also counts as ground.
                ObjectHandle<CPuzzleBlockBehavior> puzzleBlock = e.CollidedEntity.GetComponent<CPuzzleBlockBehavior>();
                if (puzzleBlock != null)
                {
                    if (puzzleBlock.ReferenceIsValid == true)
                    {
                        if (e.ContactInformation.ContactNormal.Y == 1)
                        {
                            puzzleBlock.Ref.touchingPlayer = true;
                            if (runAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(runAnimationProperty.Value.Ref, false, true);
                            }
                            numberOfJumpsSinceLastGround = 0;
                        }
                        else
                        {
                            puzzleBlock.Ref.touchingPlayer = true;
                        }
                    }
                }

                // Running into a level wall whose normal X is opposite to direction resets speed,
                // so the ramp restarts from 0, for example 0.083 on the next frame.
                if (e.ContactInformation.ContactNormal.X == -direction && possibleLevel != null&& possibleLevel.ReferenceIsValid==true)
                {
                    currentVolcity = 0;
                }



                // Pickups are counted under their prefab source's id, so three coins from one
                // prefab give a count of 3 and one stored handle. The dying check stops a coin
                // from counting twice, and money is only added when a UI model exists.
                ObjectHandle<CCollectable> collectable = e.CollidedEntity.GetComponent<CCollectable>();

                if (collectable != null)
                {
                    if (collectable.ReferenceIsValid == true)
                    {
                        Scene currentScene = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;
                            CCollectable col = collectable.Ref.ParentTwinPrefabInstance.BaseRef as CCollectable;
                            if(collectable.Ref.dying == false)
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

                                collectable.Ref.startDeathAnimation();
                                if(UIModel != null)
                                {
                                    UIModel.addMoney(collectable.Ref.getValue());
                                }
                            }
                    }
                }

                // Any projectile contact is fatal. Without a checkpoint, the jump animation plays
                // before GameOver; otherwise the player starts dying.
                ObjectHandle<CProjectile> enemyProjectile = e.CollidedEntity.GetComponent<CProjectile>();
                if (enemyProjectile != null)
                {
                    if (enemyProjectile.ReferenceIsValid == true)
                    {
                        if(CurrentCheckPoint == null)
                        {
                            if (jumpAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true);
                            }
                            ObjectHandle<GenericGameLifeCycle> lifecycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (lifecycle != null)
                            {
                                lifecycle.Ref.GameOver("", allCollectables, collectablesCollected);
                            }
                        }
                        else
                        {
                            dying = true;
                        }
                    }
                }

                // Starts the remover's animation at the player's X and Y, removes the player
                // entity from the scene and force-unloads this component; the remaining checks in
                // this call still run afterwards.
                ObjectHandle<CRemovePlayerCollectable> removePlayerCollectable = e.CollidedEntity.GetComponent<CRemovePlayerCollectable>();
                if (removePlayerCollectable != null)
                {
                    if (removePlayerCollectable.ReferenceIsValid == true && removePlayerCollectable.Ref.dying == false)
                    {
                        removePlayerCollectable.Ref.startDeathAnimation(new Vector2(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y));
                        EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                        systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                    }
                }

                // Spikes follow the hazard rule: game over at once without a checkpoint, dying
                // with one.
                ObjectHandle<CSpike> spikeBehavior = e.CollidedEntity.GetComponent<CSpike>();
                if (spikeBehavior != null)
                {
                    if (spikeBehavior.ReferenceIsValid == true)
                    {
                        if(CurrentCheckPoint == null)
                        {
                            ObjectHandle<GenericGameLifeCycle> lifecycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (lifecycle != null)
                            {
                                lifecycle.Ref.GameOver("", allCollectables, collectablesCollected);
                            }
                        }
                        else
                        {
                            dying = true;
                        }

                    }
                }

                // Only a finish line whose scene value is 0 ends the game here, and only while the
                // level runs. The message is "You win!" unless the line has non-empty text of its
                // own.
                ObjectHandle<CFinishLine> finishLine = e.CollidedEntity.GetComponent<CFinishLine>();
                if (finishLine != null)
                {
                    if (finishLine.ReferenceIsValid == true)
                    {
                        if (finishLine.Ref.sceneToLoadProperty != null && finishLine.Ref.sceneToLoadProperty.Value == 0 && gameRunning == true)
                        {
                            string text = "You win!";
                            if (finishLine.Ref.endGameTextProperty != null && finishLine.Ref.endGameTextProperty.Value != null && finishLine.Ref.endGameTextProperty.Value != "")
                            {
                                text = finishLine.Ref.endGameTextProperty.Value;
                            }

                            ObjectHandle<GenericGameLifeCycle> lifecycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                            if (lifecycle != null)
                            {
                                lifecycle.Ref.GameOver(text, allCollectables, collectablesCollected);
                            }
                        }

                    }
                }

                // The latest checkpoint touched becomes the respawn point and is marked activated;
                // after that, hazards start dying instead of ending the game.
                ObjectHandle<CCheckPoint> checkpoint = e.CollidedEntity.GetComponent<CCheckPoint>();
                if (checkpoint != null)
                {
                    if (checkpoint.ReferenceIsValid == true)
                    {
                        CurrentCheckPoint = checkpoint.Ref;
                        checkpoint.Ref.activated = true;

                    }
                }
            }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the transform position scaled by 100, so (1.5, -2) gives (150, -200). Before the
        /// transform is cached, it returns (100, 100).
        /// </summary>
        public Vector2 getPosition()
        {
            if(transform!= null)
            {
                return new Vector2(transform.Ref.Position.X * 100, transform.Ref.Position.Y * 100);
            }
            return new Vector2(100, 100);
        }
        #region IGameStateMessageHandler Members

        /// <summary>
        /// Starts per-frame movement, input and fall handling, and lets the finish line end the
        /// level.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }

        /// <summary>
        /// Stops Update's game logic; collisions still run, but a finish line no longer ends the
        /// game.
        /// </summary>
        public void LevelEnd()
        {
            gameRunning = false;
        }

        #endregion
    }
}
