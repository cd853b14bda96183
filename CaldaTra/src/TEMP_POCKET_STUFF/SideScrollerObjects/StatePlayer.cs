/*
 * Runs a side-scroller player as an engine script component. It registers animation and projectile
 * slots on the entity's property bag that can be assigned in an editor, wires itself to the scene
 * a piece at a time during Update, and turns collisions into stagger calls with a direction, a
 * damage and a knockback. Setup is split between OnAdded and the early frames of Update. Each
 * dependency (the property bag, the gravity accumulator, the UI model, the camera, the collider
 * and the tile layer) is retried on later frames until it is found. Update returns early while the
 * bag or the UI model is missing, so the joystick read and StateMachine.Update only run once both
 * exist. Direction, health and the current checkpoint live in fields shared by Update, the
 * collision handler and updateDirection.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.ForcedStates;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates;
using System;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    /// <summary>
    /// Player component that owns its property-bag slots, its collectable tallies and its direction
    /// state, and receives collision events from its entity's collider.
    /// </summary>
    public class StatePlayer : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        #region

        /// <summary>
        /// Each constant below is the key used both to create a slot in the entity's CPropertyBag
        /// and to fetch it back, so renaming one changes which saved prefab value it binds to.
        /// </summary>
        public const string PropertyBagNameIdleRightAnimation = "StatePlayer IdleRight Animation";
        /// <summary>
        /// Cached in InitializePropertyBag; it stays null until a CPropertyBag component is present
        /// on the entity.
        /// </summary>
        public Property<ObjectHandle<SpriteAnimation>> idleRightAnimationProperty;

        public const string PropertyBagNameIdleLeftAnimation = "StatePlayer IdleLeft Animation";
        public Property<ObjectHandle<SpriteAnimation>> idleLeftAnimationProperty;


        public const string PropertyBagNameRunningRightAnimation = "StatePlayer Run Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> runRightAnimationProperty;

        public const string PropertyBagNameRunningLeftAnimation = "StatePlayer Run Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> runLeftAnimationProperty;


        public const string PropertyBagNameJumpingRightAnimation = "StatePlayer Jump Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> jumpRightAnimationProperty;

        public const string PropertyBagNameJumpingLeftAnimation = "StatePlayer Jump Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> jumpLeftAnimationProperty;


        public const string PropertyBagNameStaggerRightAnimation = "StatePlayer Stagger Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerRightAnimationProperty;

        public const string PropertyBagNameStaggerLeftAnimation = "StatePlayer Stagger Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerLeftAnimationProperty;


        /// <summary>
        /// Prefab slot for the projectile, registered alongside the animation slots.
        /// </summary>
        public const string PropertyBagNameProjectileObject = "StatePlayerProjectTileObjectProperty";
        private Property<ObjectHandle<PrefabWrapper>> projectileObject;


        public const string PropertyBagNameShootRightAnimation = "StatePlayer Shoot Right Animation";
        private Property<ObjectHandle<SpriteAnimation>> shootRightAnimationProperty;

        public const string PropertyBagNameShootLeftAnimation = "StatePlayer ShootLeft Animation";
        private Property<ObjectHandle<SpriteAnimation>> shootLeftAnimationProperty;


        public const string PropertyBagNameDeathRightAnimation = "StatePlayer Death Right Animation";
        private Property<ObjectHandle<SpriteAnimation>> deathRightAnimationProperty;

        public const string PropertyBagNameDeathLeftAnimation = "StatePlayer Death Left Animation";
        private Property<ObjectHandle<SpriteAnimation>> deathLeftAnimationProperty;

        #endregion Serialized Properties

        /// <summary>
        /// Set by LevelStart and cleared by LevelEnd.
        /// </summary>
        private bool gameRunning = false;

        /// <summary>
        /// Filled lazily in Update; while it is null, Update returns before camera, collision and
        /// input setup.
        /// </summary>
        public GenericUIButtonOverlayModel UIModel { get; private set; }

        private StateMachine StateMachine;

        #region all other things
        /// <summary>
        /// Taken from the entity's CTileMapTile on the first Update that reaches that step, then
        /// kept.
        /// </summary>
        private ObjectHandle<CTileMapLayer> layerReference;

        public List<State> States = new List<State>();

        /// <summary>
        /// Flags that make the lazy setup steps run once; each one flips only when its step
        /// succeeds.
        /// </summary>
        bool propertyBagInitialized = false;
        bool statesInitialized = false;
        bool gravityInitialized = false;

        /// <summary>
        /// Handle to the entity's property bag; a null value tells InitializePropertyBag and Update
        /// that setup must be retried.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// Null until a C2DFollowingCamera is found in the engine; Update keeps searching on each
        /// frame until one is.
        /// </summary>
        private ObjectHandle<C2DFollowingCamera> followingCamera;


        /// <summary>
        /// Refetched from the system provider on every Update before the direction is read.
        /// </summary>
        public IInputSystem input;

        // Player variable stats to be refined and calibrated by designers
        // Used in the code to make moving the character easier
        public Vector2 facingDirection = new Vector2(1, 0);
        // The speed at which the character walks
        public float speed = 0;
        //every jump create force and pushed agianst normal to lift player up.
        public float maxSpeed = 5;
        public float acceleration = 5;
        public float deceleration = 1;
        public float friction = .5f;
        public float maxJumpHeight = 2;
        public float numberOfJumps = 2;

        #region different jumps
        public float dashSpeed = 20f;
        public float dashDistance = 4;
        public float airBoosterMovement = 1; //after the max Height has been reached, we can steer the player to the left or right slightly.
        public float maxAirSideToSideMaxSpeed = 5f;
        #endregion DifferentJumpsImplement

        #region scripting variables

        /// <summary>
        /// Kept apart from numberOfJumps, which holds the allowed count rather than the number
        /// used.
        /// </summary>
        public float numberOfJumpsDone = 0;

        public float playerStartingHealth = 10f;
        /// <summary>
        /// Set from playerStartingHealth when the property bag is first initialized (10 by
        /// default), then pushed to the UI model once it exists.
        /// </summary>
        public float playerHealth;

        /// <summary>
        /// Key of the engine property that backs CurrentDirection; InitializeProperties creates it
        /// with a default of (-1, 0).
        /// </summary>
        public const string PropertyNameCurrentDirection = "StatePlayerCurrentDirection";
        PropertyMetadata<Vector2> CurrentDirectionMetadata;
        public Property<Vector2> CurrentDirectionProperty;

        #region for states and UI
        private StaggerState staggerState;
        private DeathState deathState;
        /// <summary>
        /// Replaced with the checkpoint entity's transform whenever the player touches a
        /// checkpoint.
        /// </summary>
        private CTransform CurrentCheckPoint;
        #endregion for states and UI

        /// <summary>
        /// Becomes true once the collision handler has been subscribed, so it is never attached
        /// twice.
        /// </summary>
        bool collisionConfigured = false;

        public int KillCount;

        #endregion

        /// <summary>
        /// Reads and writes through CurrentDirectionProperty, so it can only be used after
        /// InitializeProperties has run.
        /// </summary>
        public Vector2 CurrentDirection
        {
            get => CurrentDirectionProperty.Value;
            set => CurrentDirectionProperty.Value = value;
        }

        /// <summary>
        /// Both dictionaries are created empty in the constructor and handed to GameOver when the
        /// finish line is reached.
        /// </summary>
        private Dictionary<ulong, ObjectHandle<CCollectable>> allCollectables;
        private Dictionary<ulong, int> collectablesCollected;
        #endregion // New Stuff
        public bool onGround = false;

        /// <summary>
        /// Allocates the collectable dictionaries up front so they are never null when passed on at
        /// the finish line.
        /// </summary>
        public StatePlayer(ISystemProvider systemProvider) : base(systemProvider)
        {
            allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
            collectablesCollected = new Dictionary<ulong, int>();
        }

        #region INTERNAL STUFF
        /// <summary>
        /// Registers the direction property with the engine before any reads of CurrentDirection;
        /// the base call comes first so the base class sets up its own properties.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            CurrentDirectionMetadata = CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1, 0));
            CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata, false);
        }

        /// <summary>
        /// Tries the property-bag setup as soon as the component is attached; if the bag is not
        /// there yet, Update retries it.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        /// <summary>
        /// Creates every prefab slot on the entity's bag, sets its editor label and caches the
        /// returned Property, then seeds health; the whole block is guarded so slots are not
        /// created twice.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Returning here leaves propertyBagInitialized false, so the next call from Update
                // tries again.
                if (propBag == null)
                {
                    return;
                }

                #region creating properties for prefab
                //idleRight
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleRightAnimation, string.Empty, string.Empty, true, false, false, null);
                // The label is what the editor shows for the slot; the padding spaces are part of
                // the stored text.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleRightAnimation] = "Idle Right     ";
                idleRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleRightAnimation, false);

                // idleLeft
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleLeftAnimation] = "Idle Left    ";
                idleLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation, false);

                // runningRight
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningRightAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningRightAnimation] = "Run Right      ";
                runRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningRightAnimation, false);

                // runningLeft
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningLeftAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningLeftAnimation] = "Run Left      ";
                runLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningLeftAnimation, false);

                //jumpingRight
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingRightAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingRightAnimation] = "Jump Right";
                jumpRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingRightAnimation, false);

                // jumpingLeft
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingLeftAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingLeftAnimation] = "Jump Left";
                jumpLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingLeftAnimation, false);

                // staggering right
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerRightAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameStaggerRightAnimation] = "Stagger Right";
                staggerRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerRightAnimation, false);

                // staggering left
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerLeftAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameStaggerLeftAnimation] = "Stagger Left";
                staggerLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerLeftAnimation, false);

                //projectile
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameProjectileObject, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameProjectileObject] = "Projectile       ";
                projectileObject = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameProjectileObject, false);


                // shoot right
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootRightAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameShootRightAnimation] = "Shoot Right   ";
                shootRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootRightAnimation, false);

                // shoot left
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootLeftAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameShootLeftAnimation] = "Shoot Left   ";
                shootLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootLeftAnimation, false);

                //death right
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathRightAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathRightAnimation] = "Death Right   ";
                deathRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathRightAnimation, false);

                //death left
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathLeftAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathLeftAnimation] = "Death Left   ";
                deathLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathLeftAnimation, false);




                #endregion // Properties For Prefab

                #region setting player health
                // With the default playerStartingHealth of 10, health starts at 10.
                playerHealth = playerStartingHealth;

                // Fetches the bag again before marking the setup done; the handle was already
                // obtained above.
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                propertyBagInitialized = true;
                #endregion // setting player health
            }
        }

        /// <summary>
        /// Called on every Update while statesInitialized is false.
        /// </summary>
        public void InitializeStates()
        {

        }

        /// <summary>
        /// Runs the one-time setup steps in a fixed order, then reads input and advances the state
        /// machine; any early return skips everything after it for that frame.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            #region first couple of entities to be updated

            // This path runs until it completes once, so gravity is set on the first frame the
            // bag exists.
            if (!gravityInitialized)
            {
                // Retries the bag setup until it succeeds, because gravity setup below depends on
                // the bag existing.
                InitializePropertyBag();

                // Get the pushcomponent out of the
                ObjectHandle<CForceAccumulatorAcceleration> pushComponent = (ObjectHandle<CForceAccumulatorAcceleration>)EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CForceAccumulatorAcceleration>();
                // The accelerator is looked up in the parent scene; when one exists, its desired
                // acceleration is set to 30 units downward on Y, and this is repeated on each
                // frame until the bag check below passes.
                if (pushComponent != null)
                {
                    pushComponent.Ref.DesiredAcceleration = new Vector3(0, -30, 0);
                }

                // Without a bag, the UI, camera, collision and input steps are all skipped for
                // this frame.
                if (propBag == null)
                {
                    return;
                }
                else
                {
                    // Copies the seeded health back into playerStartingHealth and marks this block
                    // as done, so it will not run again.
                    playerStartingHealth = playerHealth;
                    gravityInitialized = true;
                }
            }

            #region UIModel
            if (UIModel == null)
            {
                // The lookup is delegated to GenericPlayerFunctions and may yield null, in which
                // case it is tried again next frame.
                UIModel = GenericPlayerFunctions.SetUIModel(EntityHandle.Ref.Engine, systemProvider);

                if (UIModel == null)
                {
                    return;
                }

                // Sends the current health, truncated to an int, to the UI once, when the model is
                // first obtained.
                UIModel.setPlayerHealth((int)playerHealth);
            }
            #endregion // UIModel

            if (followingCamera == null)
            {
                // The camera is found through the engine rather than the scene, and it is told to
                // follow this entity's transform in side-scrolling mode.
                followingCamera = EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();
                if (followingCamera != null)
                {
                    followingCamera.Ref.SetToFollow(EntityHandle.Ref.Transform.Ref);
                    followingCamera.Ref.sideScrollingCamera = true;
                }
            }

            // The collider is looked up by its interface type, so any collider component on the
            // entity will do.
            if (!collisionConfigured)
            {
                IComponentCollider col = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;
                if (col != null)
                {
                    // Subscribes only once; collisionConfigured stops a second handler from being
                    // attached on later frames.
                    col.EntityCollisionEvent += Col_EntityCollisionEvent;
                    collisionConfigured = true;
                }
                // Sits inside the guard, so it logs on each frame until a collider is found,
                // including the frame where the subscription succeeds.
                cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);
            }

            // statesInitialized is never set in the shown code, so InitializeStates is called on
            // every frame.
            if (!statesInitialized)
            {
                InitializeStates();
            }
            //Set LayerReference
            if (layerReference == null)
            {
                // Reads the parent tile-map layer from the entity's own CTileMapTile component.
                layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
            }

            // Always get the freshest version of input

            input = systemProvider.GetSystem<IInputSystem>();
            // Always determine the direction 
            updateDirection(input);

            // Runs after the direction update, so states see this frame's CurrentDirection.
            StateMachine.Update(time);
            #endregion // first couple of entities to be updated
        }



        /// <summary>
        /// Checks the collided entity for each kind of hazard or trigger in turn. The checks are
        /// separate ifs, not else-ifs, so an entity that carries several of these components fires
        /// every matching branch in this order.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            // Skips all handling if this component's entity has already gone away.
            if (EntityHandle != null && EntityHandle.Ref != null)
            {
                // Only enemy projectiles count: those fired by the player, and those already
                // marked dying, are ignored.
                if (e.CollidedEntity.GetComponent<CProjectile>() is ObjectHandle<CProjectile> projectile && projectile.ReferenceIsValid && !projectile.Ref.originatedFromPlayer && !projectile.Ref.dying)
                {
                    Vector3 enemyPosition = projectile.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                    Vector2 contactDirection = new Vector2((enemyPosition.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X), enemyPosition.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                    // The vector points from the player toward the source; for example, with the
                    // player at (0,0) and a projectile at (3,4), it normalizes to (0.6,0.8).
                    contactDirection.Normalize();

                    // Marking the projectile dying before taking damage means a second contact
                    // with the same projectile fails the check above.
                    projectile.Ref.dying = true;
                    float damage = projectile.Ref.getDamage();
                    // Projectile hits pass the projectile's own damage value with zero knockback.
                    GoToStaggerState(contactDirection, damage, 0f);
                }

                if (e.CollidedEntity.GetComponent<TEMPStateMonster2>() is ObjectHandle<TEMPStateMonster2> baseMonster && baseMonster.ReferenceIsValid)
                {

                    Vector3 enemyPosition = baseMonster.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                    Vector2 contactDirection = new Vector2((enemyPosition.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X), enemyPosition.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                    contactDirection.Normalize();

                    // Contact with this monster type always passes 1 damage and 35 knockback.
                    GoToStaggerState(contactDirection, 1f, 35f);
                }

                if (e.CollidedEntity.GetComponent<TEMPStateMonster3>() is ObjectHandle<TEMPStateMonster3> base2Monster && base2Monster.ReferenceIsValid)
                {
                    // What happens depends on the monster's current state type; in any state other
                    // than the two tested, contact does nothing.
                    if (base2Monster.Ref.StateMachine.CurrentState.GetType() == typeof(SlamState))
                    {
                        Vector3 enemyPosition = base2Monster.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                        // During a slam, the Y difference is dropped so the direction is purely
                        // horizontal; a monster 2 units to the left gives (-1,0).
                        Vector2 contactDirection = new Vector2((enemyPosition.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X), 0f);
                        contactDirection.Normalize();

                        GoToStaggerState(contactDirection, 1f, 0f);
                    }
                    else if (base2Monster.Ref.StateMachine.CurrentState.GetType() == typeof(IdleState))
                    {
                        Vector3 enemyPosition = base2Monster.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                        Vector2 contactDirection = new Vector2((enemyPosition.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X), enemyPosition.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                        contactDirection.Normalize();

                        // Touching the idle monster passes no damage, only a knockback of 75.
                        GoToStaggerState(contactDirection, 0f, 75f);
                    }

                }

                // The three boss phases differ only in the values passed: phase 1 passes 1 damage
                // and 75 knockback, phase 2 passes 0 and 25, and phase 3 passes 1 and 25.
                if (e.CollidedEntity.GetComponent<TEMPBossPhase1>() is ObjectHandle<TEMPBossPhase1> phase1Boss && phase1Boss.Ref != null)
                {
                    Vector3 enemyPosition = phase1Boss.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                    Vector2 contactDirection = new Vector2((enemyPosition.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X), enemyPosition.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                    contactDirection.Normalize();

                    GoToStaggerState(contactDirection, 1f, 75f);
                }

                if (e.CollidedEntity.GetComponent<TEMPBossPhase2>() is ObjectHandle<TEMPBossPhase2> phase2Boss && phase2Boss.Ref != null)
                {
                    Vector3 enemyPosition = phase2Boss.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                    Vector2 contactDirection = new Vector2((enemyPosition.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X), enemyPosition.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                    contactDirection.Normalize();

                    GoToStaggerState(contactDirection, 0f, 25f);
                }

                if (e.CollidedEntity.GetComponent<TEMPBossPhase3>() is ObjectHandle<TEMPBossPhase3> phase3Boss && phase3Boss.Ref != null)
                {
                    Vector3 enemyPosition = phase3Boss.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                    Vector2 contactDirection = new Vector2((enemyPosition.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X), enemyPosition.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                    contactDirection.Normalize();

                    GoToStaggerState(contactDirection, 1f, 25f);
                }


                // Touching a checkpoint records its transform and marks it activated, every time,
                // even if it was already active.
                if (e.CollidedEntity.GetComponent<CCheckPoint>() is ObjectHandle<CCheckPoint> checkpoint && checkpoint.ReferenceIsValid)
                {
                    CurrentCheckPoint = e.CollidedEntity.Transform.Ref;
                    checkpoint.Ref.activated = true;
                    // This is a reference check against the cached deathState instance, so only
                    // that exact state object counts.
                    if (StateMachine.CurrentState == deathState)
                    {
                        // Health is reset to a fixed 10 here, not to playerStartingHealth.
                        playerHealth = 10;
                    }
                }

                // Only a finish line whose scene property exists and holds 0 ends the game here;
                // any other value is ignored by this handler.
                if (e.CollidedEntity.GetComponent<CFinishLine>() is ObjectHandle<CFinishLine> finishLine && finishLine.ReferenceIsValid && finishLine.Ref.sceneToLoadProperty != null && finishLine.Ref.sceneToLoadProperty.Value == 0)
                {
                    if (EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() is ObjectHandle<GenericGameLifeCycle> gameLifeCycle)
                    {
                        // Passes an empty string along with both collectable dictionaries, the
                        // full set and the collected counts.
                        gameLifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                    }
                }
            }
        }
        #endregion // All Entity Functions

        #region updatedirection
        /// <summary>
        /// Maps the sign of the "Joystick X" axis to -1, 0 or 1 in CurrentDirection.X while keeping
        /// its Y. facingDirection changes only on non-zero input, so it keeps the last direction
        /// used: an input of 0.3 gives (1,y) for both, and a later 0 sets only CurrentDirection to
        /// (0,y).
        /// </summary>
        private void updateDirection(IInputSystem input)
        {

            // The axis is read separately for each test, so the three branches each sample the
            // mapping.
            if (input.Mapping.GetAxisMap("Joystick X").GetAxisValue() > 0)
            {
                CurrentDirection = new Vector2(1, CurrentDirection.Y);
                facingDirection = new Vector2(1, CurrentDirection.Y);
            }
            if (input.Mapping.GetAxisMap("Joystick X").GetAxisValue() < 0)
            {
                CurrentDirection = new Vector2(-1, CurrentDirection.Y);
                facingDirection = new Vector2(-1, CurrentDirection.Y);
            }
            // Neutral input clears only the movement direction; facingDirection is left alone.
            if (input.Mapping.GetAxisMap("Joystick X").GetAxisValue() == 0)
            {
                CurrentDirection = new Vector2(0, CurrentDirection.Y);
            }
    
        }

        /// <summary>
        /// Toggles gameRunning for level start and end.
        /// </summary>
        public void LevelStart() => gameRunning = true;
        public void LevelEnd() => gameRunning = false;

        /// <summary>
        /// Receives the contact direction (pointing from the player toward the source), the damage
        /// and the knockback chosen by the collision handler.
        /// </summary>
        public void GoToStaggerState(Vector2 contactDirection, float damage, float knockback)
        {
        }
        #endregion update dir
    }
}
