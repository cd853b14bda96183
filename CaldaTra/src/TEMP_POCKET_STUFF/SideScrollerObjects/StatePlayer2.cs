/*
 * Player component for a side-scroller, found by other objects through IPlayerComponent. On
 * attachment it registers its direction among its own properties, and its animation and projectile
 * slots in the entity's CPropertyBag with display names. Update then completes setup across
 * frames, each step retried until it succeeds: the bag and gravity, the UI model and health
 * display, the following camera and the tile layer. A missing bag or UI model causes an early
 * return. Once setup is done, each frame reads the input system and turns the two sticks into
 * CurrentDirection and facingDirection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Entities;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.ForcedStates;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    /// <summary>
    /// Implementing IPlayerComponent is what lets StateMonster find this component through its
    /// engine-wide search by base type.
    /// </summary>
    public class StatePlayer2 : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        bool gameRunning = false;

        /// <summary>
        /// propertyBagInitialized guards slot creation in InitializePropertyBag, and
        /// gravityInitialized guards the gravity and starting-health block at the top of Update.
        /// </summary>
        bool propertyBagInitialized = false;
        bool statesInitialized = false;
        bool gravityInitialized = false;
        ObjectHandle<CPropertyBag> propBag;

        /// <summary>
        /// Cached camera handle; while it is null, Update searches the engine for a camera on every
        /// frame that gets that far.
        /// </summary>
        ObjectHandle<C2DFollowingCamera> followingCamera;

        public IInputSystem input;

        Dictionary<ulong, ObjectHandle<CCollectable>> allCollectables;
        Dictionary<ulong, int> collectablesCollected;

        public bool onGround = false;
        /// <summary>
        /// Created lazily in Update; while it is null, Update returns before the camera, layer and
        /// input steps.
        /// </summary>
        public GenericUIButtonOverlayModel UIModel { get; private set; }
        #region States

        #region Properties - Property Current Direction

        #region Metadata Settings
        public const string PropertyNameCurrentDirection = "StatePlayer2CurrentDirection";
        /// <summary>
        /// Metadata returned by CreateProperty in InitializeProperties, and the key used to fetch
        /// CurrentDirectionProperty.
        /// </summary>
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        #endregion

        #region PropertyClass
        /// <summary>
        /// Unlike StateMonster, which keeps its direction in the entity's bag, this property is
        /// created on the component itself. updateDirection writes only X; Y keeps its default of 0
        /// unless other code sets it.
        /// </summary>
        public Property<Vector2> CurrentDirectionProperty;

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
        #endregion

        #endregion // Properties - Property Drawable Bag - Current Direction

        #region Properties - Properties - Property Variables
        public float speed = 0.0f;
        public float numberOfJumpsDone = 0.0f;

        /// <summary>
        /// playerHealth is set to 5 when the bag slots are first created, and Update copies it into
        /// playerStartingHealth once and hands the int value to the UI model when that is created.
        /// </summary>
        public float playerStartingHealth;
        public float playerHealth;
        #region Properties - Property Bag - Idle Right Animation

        /// <summary>
        /// The animation slots below are created in the entity's bag under these keys by
        /// InitializePropertyBag; each movement animation has a Right and a Left variant.
        /// </summary>
        public const string PropertyBagNameIdleRightAnimation = "StatePlayer2 IdleRight Animation";
        public Property<ObjectHandle<SpriteAnimation>> idleRightAnimationProperty;
        #endregion // Properties - Property Bag - Idle Right Animation
        #region Properties - Property Bag - Idle Left Animation
        public const string PropertyBagNameIdleLeftAnimation = "StatePlayer2 IdleLeft Animation";
        public Property<ObjectHandle<SpriteAnimation>> idleLeftAnimationProperty; 
        #endregion // Properties - Property Bag - Idle Left Animation


        #region Properties - Property Bag - Running on Ground Animation
        public const string PropertyBagNameRunningRightAnimation = "StatePlayer2 Run Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> runRightAnimationProperty;
        public const string PropertyBagNameRunningLeftAnimation = "StatePlayer2 Run Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> runLeftAnimationProperty;
        #endregion // Properties - Property Bag - Running on Ground Animation

        #region Properties - Property Bag - Jumping Animation
        public const string PropertyBagNameJumpingRightAnimation = "StatePlayer2 Jump Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> jumpRightAnimationProperty;

        public const string PropertyBagNameJumpingLeftAnimation = "StatePlayer2 Jump Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> jumpLeftAnimationProperty;

        #endregion // Properties - Property Bag - Jumping Animation
        #region Properties - Property Bag - Stagger Animation
        public const string PropertyBagNameStaggerRightAnimation = "StatePlayer2 Stagger Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerRightAnimationProperty;

        public const string PropertyBagNameStaggerLeftAnimation = "StatePlayer2 Stagger Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerLeftAnimationProperty;

        private StaggerState staggerState = null;
        #endregion // Properties - Property Bag - Stagger Animation

        #region Properties - Property Bag - Shooting Animations

        #region Properties - Property Bag - Shooting Animation - Projectile
        /// <summary>
        /// Key for a prefab slot rather than an animation; its value is an
        /// ObjectHandle&lt;PrefabWrapper&gt;.
        /// </summary>
        public const string PropertyBagNameProjectileObject = "StatePlayer2ProjectTileObjectProperty";

        private Property<ObjectHandle<PrefabWrapper>> projectileObject;
        #endregion

        #region Properties - Property Bag - Shooting Animation - Default Object
        /// <summary>
        /// Shooting has four directional slots: right, left, up and down.
        /// </summary>
        public const string PropertyBagNameShootRightAnimation = "StatePlayer2 Shoot Right Animation";
        private Property<ObjectHandle<SpriteAnimation>> shootRightAnimationProperty;

        public const string PropertyBagNameShootLeftAnimation = "StatePlayer2 ShootLeft Animation";
        private Property<ObjectHandle<SpriteAnimation>> shootLeftAnimationProperty;

        public const string PropertyBagNameShootUpAnimation = "StatePlayer2 Shoot Up Animation";
        private Property<ObjectHandle<SpriteAnimation>> shootUpAnimationProperty;

        public const string PropertyBagNameShootDownAnimation = "StatePlayer2 Shoot Down Animation";
        private Property<ObjectHandle<SpriteAnimation>> shootDownAnimationProperty;

        #endregion // Shoot Default Object

        #endregion // Properties - Property Bag - Shooting Animations

        #endregion // Properties - Properties - Property Variables

        #region State Handling

        public List<TEMP_POCKET_STUFF.StateMachineStuff.State> States = new List<TEMP_POCKET_STUFF.StateMachineStuff.State>();

        TEMP_POCKET_STUFF.StateMachineStuff.StateMachine StateMachine;
        #endregion
        #endregion

        #region Variables
        /// <summary>
        /// Tile map layer that holds this entity's CTileMapTile; fetched in Update once the UI
        /// model exists, and kept once it is non-null.
        /// </summary>
        ObjectHandle<CTileMapLayer> layerReference;
        #region Movement Stuff

        /// <summary>
        /// Aim direction from the second stick, kept separate from CurrentDirection; it starts as
        /// (1, 0) and is stored as raw axis values, not normalized.
        /// </summary>
        public Vector2 facingDirection = new Vector2(1, 0);

        public float maxSpeed = 5.0f;
        public float acceleration = 5.0f;
        public float deceleration = 1.0f;
        public float friction = 0.5f;

        public float maxJumpHeight = 2f;
        public float numberOfJumps = 2f;

        public float dashSpeed = 20.0f;
        public float dashDistance = 4.0f;
        public float airBoosterMovement = 1.0f;
        public float maxAirSideToSideMaxSpeed = 5.0f;
        #endregion

        #endregion
        #region Constructors
        /// <summary>
        /// Only the collectable dictionaries are created here; property setup waits for
        /// InitializeProperties and OnAdded.
        /// </summary>
        public StatePlayer2(ISystemProvider systemProvider) : base(systemProvider)
        {
            this.allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
            this.collectablesCollected = new Dictionary<ulong, int>();
        }
        #endregion
        #region Update Loop
        #region Game State Begins

        /// <summary>
        /// Creates the direction property with default (-1, 0) on this component after the base
        /// class's own properties, keeping both the metadata and the property handle.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            this.CurrentDirectionMetadata = this.CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1, 0));
            this.CurrentDirectionProperty = this.GetProperty<Vector2>(this.CurrentDirectionMetadata, false);
        }

        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            this.InitializePropertyBag();
        }

        /// <summary>
        /// Returns early, with the flag still false, when the entity has no CPropertyBag; Update
        /// calls this again each frame from the gravity block until it succeeds. On success each
        /// slot is created, given a display name in FriendlyNameMapping, and its Property handle
        /// cached.
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!this.propertyBagInitialized)
            {
                this.propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
                if (this.propBag == null)
                {
                    return;
                }

                #region Properties - Property Bag - Move Animations
                #region Properties - Property Bag - Move Idle Animation


                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleRightAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleRightAnimation] = "Idle Right     ";
                this.idleRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleRightAnimation, false);

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleLeftAnimation] = "Idle Left    ";
                this.idleLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation, false);
                #endregion // Properties - Property Bag - Move Idle Animation

                #region Properties - Property Bag - Run Animation

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningRightAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningRightAnimation] = "Run Right      ";
                this.runRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningRightAnimation, false);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningLeftAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningLeftAnimation] = "Run Left      ";
                this.runLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningLeftAnimation, false);

                #endregion // Properties - Property Bag - Run Animation

                #region Properties - Property Bag - Jump Animation

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingRightAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingRightAnimation] = "Jump Right";
                this.jumpRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingRightAnimation, false);

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingLeftAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingLeftAnimation] = "Jump Left";
                this.jumpLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingLeftAnimation, false);

                #endregion // Properties - Property Bag - Jump Animation

                #region Properties - Property Bag - Stagger Animation

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerRightAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameStaggerRightAnimation] = "Stagger Right";
                this.staggerRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerRightAnimation, false);

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerLeftAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameStaggerLeftAnimation] = "Stagger Left";
                this.staggerLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerLeftAnimation, false);

                #endregion // Properties - Property Bag - Stagger Animation

                #endregion // Properties - Property Bag - Move Animations

                #region Properties - Property Bag - Shoot Animations

                #region Properties - Property Bag - Shoot - Object
                this.propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameProjectileObject, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameProjectileObject] = "Projectile       ";
                this.projectileObject = this.propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameProjectileObject, false);
                #endregion // Properties - Property Bag - Shoot - Object

                #region Properties - Property Bag - Shoot - Default Object

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootRightAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameShootRightAnimation] = "Shoot Right   ";
                this.shootRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootRightAnimation, false);

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootLeftAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameShootLeftAnimation] = "Shoot Left   ";
                this.shootLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootLeftAnimation, false);

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootUpAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameShootUpAnimation] = "Shoot Up   ";
                this.shootUpAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootUpAnimation, false);

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootDownAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameShootDownAnimation] = "Shoot Down   ";
                this.shootDownAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootDownAnimation, false);

                #endregion // Properties - Property Bag - Shoot - Default Object

                #endregion // Properties - Property Bag - Shoot Animations

                // Starting health of 5; Update later copies this into playerStartingHealth and
                // sends it to the UI as an int.
                this.playerHealth = 5;

                propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();

                this.propertyBagInitialized = true;
            }
        }

        private void InitializeStates()
        {

        }

        /// <summary>
        /// Each setup step below is retried on later frames until it succeeds. A missing bag or UI
        /// model ends the frame early, so input is read only once both exist.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);



            // This block runs until it completes once, so gravity is normally set once, on the
            // first frame the bag exists.
            if (!this.gravityInitialized)
            {
                // Called here as well as in OnAdded, so a bag that shows up after this component
                // was added is still picked up.
                this.InitializePropertyBag();

                // Finds the scene's acceleration accumulator used for gravity
                ObjectHandle<CForceAccumulatorAcceleration> _ForceAccumulatorAccelerationHandle = (ObjectHandle<CForceAccumulatorAcceleration>)this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CForceAccumulatorAcceleration>();

                if (_ForceAccumulatorAccelerationHandle != null)
                {
                    // A desired acceleration of -30 on Y is written to the scene's accumulator, so
                    // it affects whatever that accumulator drives, not only this entity.
                    _ForceAccumulatorAccelerationHandle.Ref.DesiredAcceleration = new Vector3(0, -30.0f, 0);
                }
                // The gravity write above happens even when this returns, so it is repeated on
                // every frame until the bag exists.
                if (this.propBag == null)
                {
                    return;
                }
                // Runs after InitializePropertyBag has set playerHealth, so the starting value
                // captured here is 5.
                playerStartingHealth = playerHealth;
                this.gravityInitialized = true;
            }

            if(UIModel == null)
            {
                // If no model is available the frame ends here and the next frame tries again.
                // Health is pushed only once, when the model is created: a playerHealth of 5
                // becomes setPlayerHealth(5).
                UIModel = GenericPlayerFunctions.SetUIModel(EntityHandle.Ref.Engine, systemProvider);

                if (UIModel == null)
                    return;
                else
                    UIModel.setPlayerHealth((int)playerHealth);
            }

            // Searches the engine each frame until a following camera exists, then points it at
            // this entity's transform in side-scrolling mode; once the handle is non-null this
            // setup is not repeated.
            if (this.followingCamera == null)
            {
                this.followingCamera = this.EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();
                if (this.followingCamera != null)
                {
                    this.followingCamera.Ref.SetToFollow(this.EntityHandle.Ref.Transform.Ref);
                    this.followingCamera.Ref.sideScrollingCamera = true;
                }

            }

            if (!this.statesInitialized)
            {
                InitializeStates();
            }

            if (layerReference == null)
            {
                // .Ref of this entity's CTileMapTile is taken directly, so the player entity must
                // carry that component by the time this runs.
                layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
            }

            // The input system is fetched again on every frame rather than kept from an earlier
            // one.
            this.input = this.systemProvider.GetSystem<IInputSystem>();

            updateDirection(this.input);
        }

        #endregion

        #region Helper Functions
        /// <summary>
        /// Updates the direction aspects of the player
        /// </summary>
        /// <param name="input"> The Input system of the
        /// Playstate System </param>
        private void updateDirection(IInputSystem input)
        {
            // X of CurrentDirection becomes the sign of the first stick's X axis: 0.3 gives 1,
            // -0.8 gives -1 and exactly 0 gives 0. Y is carried over unchanged each time, and the
            // axis is read afresh for each test.
            if (input.Mapping.GetAxisMap("Joystick X").GetAxisValue() > 0)
            {
                this.CurrentDirection = new Vector2(1, this.CurrentDirection.Y);
            }

            if (input.Mapping.GetAxisMap("Joystick X").GetAxisValue() < 0)
            {
                this.CurrentDirection = new Vector2(-1, this.CurrentDirection.Y);
            }

            if (input.Mapping.GetAxisMap("Joystick X").GetAxisValue() == 0)
            {
                this.CurrentDirection = new Vector2(0, this.CurrentDirection.Y);
            }

            // Now to set Up the data for when you are shooting, which is entirely seperate from movement direction
            if (input.Mapping.GetAxisMap("Joystick 2X").GetAxisValue() != 0)
            {
                // Aim changes only while the second stick's X is non-zero: (0.5, -0.7) is stored
                // as is, while (0, 1) leaves the previous facingDirection in place.
                this.facingDirection = new Vector2(input.Mapping.GetAxisMap("Joystick 2X").GetAxisValue(), input.Mapping.GetAxisMap("Joystick 2Y").GetAxisValue());

                cb.LogCritical("Facing Direction: " + this.facingDirection);
            }
        }
        #endregion
        #region IGameStateMessageHandler Implementation

        public void LevelStart()
        {
            this.gameRunning = true;
        }

        public void LevelEnd()
        {
            this.gameRunning = false;
        }

        #endregion

        #region EntityFunctions

        public void GoToStaggerState(Vector2 contactDirection)
        {

        }
        #endregion
        #endregion // Update Loop
    }
}
