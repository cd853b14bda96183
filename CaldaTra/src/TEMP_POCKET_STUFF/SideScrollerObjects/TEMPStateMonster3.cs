/*
 * Runs a side-scroller enemy component. When it is added to an entity, it registers twelve
 * sprite-animation slots in that entity's property bag, then sets the entity's scale. Each Update
 * first retries bag setup until a bag exists, then lazily looks up the rigid body, collider, tile
 * layer and a StatePlayer component elsewhere in the engine. It copies the player's position,
 * turns to face the player and ticks the state machine unless dying. Collisions with live player
 * projectiles always consume them. Only while the state machine is in recoveryState does a hit
 * also get a direction and damage, which are passed to GoToStaggerState.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.ForcedStates;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using Newtonsoft.Json.Linq;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    public class TEMPStateMonster3 : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        /// <summary>
        /// Each PropertyBagName constant is the key passed to both CreateProperty and GetProperty
        /// in InitializePropertyBag, so changing the text changes which bag entry the animation
        /// field binds to; the label shown for the entry comes from FriendlyNameMapping instead.
        /// </summary>
        public const string PropertyBagNameWanderRightAnimation3 = "TEMPStateMonster3 WanderRight Animation";

        /// <summary>
        /// Every animation slot field stays null until InitializePropertyBag finds a CPropertyBag
        /// on the entity; each entry is created with a null handle as its default value.
        /// </summary>
        public Property<ObjectHandle<SpriteAnimation>> wanderRightAnimationProperty;

        public const string PropertyBagNameWanderLeftAnimation3 = "TEMPStateMonster3 WanderLeft Animation";

        public Property<ObjectHandle<SpriteAnimation>> wanderLeftAnimationProperty;

        public const string PropertyBagNameJumpRightAnimation3 = "TEMPStateMonster3 Jump Right Animation";

        public Property<ObjectHandle<SpriteAnimation>> jumpRightAnimationProperty;

        public const string PropertyBagNameJumpLeftAnimation3 = "TEMPStateMonster3 Jump Left Animation";

        public Property<ObjectHandle<SpriteAnimation>> jumpLeftAnimationProperty;

        public const string PropertyBagNameFallingRightAnimation3 = "TEMPStateMonster3 Falling Right Animation";

        private Property<ObjectHandle<SpriteAnimation>> fallingRightAnimationProperty;

        public const string PropertyBagNameFallingLeftAnimation3 = "TEMPStateMonster3 Falling Left Animation";

        private Property<ObjectHandle<SpriteAnimation>> fallingLeftAnimationProperty;

        public const string PropertyBagNameRecoverRightAnimation3 = "TEMPStateMonster3 Recover Right Animation";

        private Property<ObjectHandle<SpriteAnimation>> recoverRightAnimationProperty;

        public const string PropertyBagNameRecoverLeftAnimation3 = "TEMPStateMonster3 Recover Left Animation";

        private Property<ObjectHandle<SpriteAnimation>> recoverLeftAnimationProperty;

        public const string PropertyBagNameStaggerRightAnimation3 = "TEMPStateMonster3 Stagger Right Animation";

        public Property<ObjectHandle<SpriteAnimation>> staggerRightAnimationProperty;

        public const string PropertyBagNameStaggerLeftAnimation3 = "TEMPStateMonster3 Stagger Left Animation";

        public Property<ObjectHandle<SpriteAnimation>> staggerLeftAnimationProperty;

        /// <summary>
        /// The two death keys contain two spaces after the class name, and they are used exactly as
        /// written, so anything looking these entries up by text must match that spacing.
        /// </summary>
        public const string PropertyBagNameDeathRightAnimation3 = "TEMPStateMonster3  Death Right Animation";

        private Property<ObjectHandle<SpriteAnimation>> deathRightAnimationProperty;

        public const string PropertyBagNameDeathLeftAnimation3 = "TEMPStateMonster3  Death Left Animation";

        private Property<ObjectHandle<SpriteAnimation>> deathLeftAnimationProperty;

        public const string PropertyBagNameScaleProperty3 = "TEMPMonster3Property";

        /// <summary>
        /// Read only when non-null; otherwise InitializePropertyBag uses a scale of 1.
        /// </summary>
        private Property<float> scaleProperty;

        public Vector2 animationDirection = new Vector2(1f, 0f);

        public Vector2 direction = new Vector2(0f, 0f);

        public float maxWanderSpeed = 2f;// created a speed limit
        public float maxAggroSpeed = 5f;
        public float wanderAcceleration = 0.3f;
        public float aggroAcceleration = 1f;
        public float deceleration = 1f;

        public float friction = .5f;

        /// <summary>
        /// Refreshed each Update from the player's transform while the player handle's BaseRef is
        /// non-null; only X and Y are copied, Z is dropped.
        /// </summary>
        public Vector2 playerPosition = new Vector2(0f, 0f);

        private float Health = 3f;

        //Used for giving global setting
        private bool gameRunning = false;

        #region Property Bag Initialization

        /// <summary>
        /// Set after the first pass that found a bag; it guards only the property creation, so
        /// later calls still refetch animator and transform and reapply the scale.
        /// </summary>
        private bool propertyBagInitialized = false;
        /// <summary>
        /// Null until a CPropertyBag is found; Update treats null as the signal to retry
        /// initialization and skips the rest of that frame.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;

        /// <summary>
        /// Animation Engine variables
        /// </summary>
        public CSpriteAnimator animator;

        /// <summary>
        /// State Machine Stuff
        /// </summary>
        public StateMachine StateMachine;

        public ObjectHandle<CRigidBody> rigidBody;

        public CTransform transform;
        public bool onGround = false;

        /// <summary>
        /// Key for the direction property created in InitializeProperties; its default of (-1, 0)
        /// faces left until Update overwrites X.
        /// </summary>
        public const string PropertyNameCurrentDirection = "TEMPStateMonster1CurrentDirection";

        private PropertyMetadata<Vector2> CurrentDirectionMetadata;

        public Property<Vector2> CurrentDirectionProperty;

        /// <summary>
        /// Reads and writes go straight through to CurrentDirectionProperty, so this relies on
        /// InitializeProperties having assigned that field first.
        /// </summary>
        public Vector2 CurrentDirection
        {
            get { return CurrentDirectionProperty.Value; }
            set { CurrentDirectionProperty.Value = value; }
        }

        public object JumpMethod { get; private set; }

        public float speed;

        /// <summary>
        /// Runs the base setup, then creates the current-direction property and keeps the returned
        /// property; it also clears collisionConfigured so the next Update subscribes to the
        /// collider.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            CurrentDirectionMetadata = this.CreateProperty(PropertyNameCurrentDirection, "category",
                "description", true, string.Empty, new Vector2(-1, 0));

            CurrentDirectionProperty = this.GetProperty(CurrentDirectionMetadata, false);
            collisionConfigured = false;
        }

        /// <summary>
        /// InitializePropertyBag runs after the base call, matching its note that it needs the
        /// component already on an entity.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        /// <summary>
        /// Initializes the property bag
        /// <para>Note: This has to occur after the component is added to an entity.</para>
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Returning here leaves propertyBagInitialized false and skips the animator,
                // transform and scale steps, so OnAdded's call can fail harmlessly and Update
                // retries each frame.
                if (propBag == null)
                {
                    return;
                }

                // Each slot follows the same three steps: create the entry with a null default,
                // set its friendly name, then fetch the typed property into the matching field.
                propBag.Ref.CreateProperty(PropertyBagNameWanderRightAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameWanderRightAnimation3] = "Move Right";
                wanderRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWanderRightAnimation3, false);

                propBag.Ref.CreateProperty(PropertyBagNameWanderLeftAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameWanderLeftAnimation3] = "Move Left";
                wanderLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameWanderLeftAnimation3, false);

                propBag.Ref.CreateProperty(PropertyBagNameJumpRightAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpRightAnimation3] = "Jump Right";
                jumpRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpRightAnimation3, false);

                propBag.Ref.CreateProperty(PropertyBagNameJumpLeftAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpLeftAnimation3] = "Jump Left ";
                jumpLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpLeftAnimation3, false);

                propBag.Ref.CreateProperty(PropertyBagNameFallingRightAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameFallingRightAnimation3] = "Slam Right";
                fallingRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameFallingRightAnimation3, false);

                propBag.Ref.CreateProperty(PropertyBagNameFallingLeftAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameFallingLeftAnimation3] = "Slam Left";
                fallingLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameFallingLeftAnimation3, false);

                propBag.Ref.CreateProperty(PropertyBagNameRecoverRightAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRecoverRightAnimation3] = "Stunned Right";
                recoverRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRecoverRightAnimation3, false);

                propBag.Ref.CreateProperty(PropertyBagNameRecoverLeftAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRecoverLeftAnimation3] = "Stunned Left";
                recoverLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRecoverLeftAnimation3, false);

                propBag.Ref.CreateProperty(PropertyBagNameStaggerRightAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameStaggerRightAnimation3] = "Damaged Right";
                staggerRightAnimationProperty =
                    propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerRightAnimation3,
                        false);

                propBag.Ref.CreateProperty(PropertyBagNameStaggerLeftAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameStaggerLeftAnimation3] = "Damaged Left";
                staggerLeftAnimationProperty =
                    propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerLeftAnimation3, false);

                propBag.Ref.CreateProperty(PropertyBagNameDeathRightAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathRightAnimation3] = "Death Right";
                deathRightAnimationProperty =
                    propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathRightAnimation3, false);

                propBag.Ref.CreateProperty(PropertyBagNameDeathLeftAnimation3, "", "", true, false, false,
                    (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathLeftAnimation3] = "Death Left";
                deathLeftAnimationProperty =
                    propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathLeftAnimation3, false);
            }

            // Runs on every successful call, not only the first, so animator and transform are
            // re-read from the entity each time.
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            propertyBagInitialized = true;

            float scale = 1f;

            if (scaleProperty != null)
            {
                scale = scaleProperty.Value;
            }

            // Clamps small or negative scales: a stored 0 or -2 becomes 0.1, while 1.5 passes
            // through; X and Y get the same value and Z stays 1.
            if (scale < .1f)
            {
                scale = .1f;
            }

            EntityHandle.Ref.GetComponent<CTransform>().Ref.SetScale(new Vector3(scale, scale, 1));
        }

        #endregion Property Bag Initialization

        private void InitializeStates()
        {
        }

        /// <summary>
        /// Per-frame step in which each dependency is resolved lazily and retried on later frames;
        /// nothing past the first block runs until a property bag exists.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }
            }

            // Looked up once; after a non-null handle is stored it is not fetched again.
            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }

            // Subscribes once to the first collider found by base type; until one is found this
            // repeats every frame, and the critical log line is written on each attempt, including
            // the successful one.
            if (!collisionConfigured)
            {
                if (EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef is IComponentCollider col)
                {
                    col.EntityCollisionEvent += Col_EntityCollisionEvent;
                    collisionConfigured = true;
                }

                cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);
            }

            // Cached after the first lookup; this reads the parent layer from the entity's
            // CTileMapTile component.
            if (layerReference == null)
            {
                layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
            }

            // Searches the engine for a StatePlayer component at most 1000 times while no handle
            // is held; if no player exists, the search stops after the 1000th frame and resumes
            // only if the counter is reset below.
            if (playerCheckCount < 1000 && playerReferenceHandle == null)
            {
                playerReferenceHandle = EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(StatePlayer));

                if (playerReferenceHandle != null)
                {
                    playerReferenceComponent = (ComponentBase)playerReferenceHandle.BaseRef;

                    playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                }

                playerCheckCount++;
            }

            // A handle whose BaseRef has become null is dropped and the counter reset to 0, which
            // restarts the 1000-attempt search on the next frame.
            if (playerReferenceHandle != null)
            {
                if (playerReferenceHandle.BaseRef != null)
                {
                    playerPosition = new Vector2(playerReferenceTransform.Position.X, playerReferenceTransform.Position.Y);

                    // InitializeStates is attempted only once a live player is known, and only
                    // while statesInitialized is false.
                    if (!statesInitialized)
                    {
                        InitializeStates();
                    }
                }
                else
                {
                    playerReferenceHandle = null;
                    playerCheckCount = 0;
                }
            }

            // Faces the player horizontally: X becomes 1 when this entity is left of the player
            // (for example 100 versus 250) and -1 otherwise, including when both X values are
            // equal; Y is kept.
            if (statesInitialized)
            {
                if (EntityHandle.Ref.Transform.Ref.Position.X < playerReferenceTransform.Position.X)
                {
                    CurrentDirection = new Vector2(1, CurrentDirection.Y);
                }
                else
                {
                    CurrentDirection = new Vector2(-1, CurrentDirection.Y);
                }

                // While dying is true the state machine is not ticked, so whatever state is
                // current stays frozen.
                if (!dying)
                {
                    StateMachine.Update(time);
                }
            }
        }

        /// <summary>
        /// Gates both the InitializeStates call and the facing and state-machine branch in Update.
        /// </summary>
        private bool statesInitialized = false;
        /// <summary>
        /// Counts failed player searches; reset to 0 when a held player handle goes stale.
        /// </summary>
        private int playerCheckCount = 0;

        private StaggerState staggerState;

        private DeathState deathState;
        /// <summary>
        /// Compared against StateMachine.CurrentState in the collision handler to decide whether a
        /// hit deals damage.
        /// </summary>
        private IdleState recoveryState;

        private bool collisionConfigured = false;

        private ObjectHandle<CTileMapLayer> layerReference;

        /// <summary>
        /// Reacts only to projectiles that exist, came from the player and are not already dying;
        /// collisions with anything else are ignored.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            if (EntityHandle != null && EntityHandle.Ref != null)
            {
                ObjectHandle<CProjectile> proj = e.CollidedEntity.GetComponent<CProjectile>();

                if (proj != null && proj.ReferenceIsValid && proj.Ref.originatedFromPlayer && !proj.Ref.dying)
                {
                    if (StateMachine != null && StateMachine.CurrentState == recoveryState)
                    {
                        Vector3 pos = proj.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;

                        // dir points from this entity toward the projectile using X and Y only;
                        // for example, a projectile at (110, 50) and monster at (100, 50) gives
                        // (10, 0), normalized to (1, 0).
                        Vector2 dir = new Vector2(pos.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X,
                            pos.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                        dir.Normalize();

                        // Once the projectile is marked dying, the check above rejects it on any
                        // later collision event, so one projectile cannot register twice.
                        proj.Ref.dying = true;

                        float damage = proj.Ref.getDamage();

                        // Knockback is a fixed 50 for every projectile; only the damage comes from
                        // the projectile itself.
                        GoToStaggerState(dir, damage, 50f);
                    }
                    else
                    {
                        // Outside the recovery state the projectile is still consumed but no
                        // damage or stagger is applied.
                        proj.Ref.dying = true;
                    }
                }
            }
        }

        /// <summary>
        /// When true, Update stops ticking the state machine.
        /// </summary>
        bool dying = false;

        public void GoToStaggerState(Vector2 contactDirection, float damage, float knockback)
        {
        }

        public List<State> States = new List<State>();

        /// <summary>
        /// Sets gameRunning; LevelEnd below clears it.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }

        //Used for genral game state pausing. Example pausing
        public void LevelEnd()
        {
            gameRunning = false;
        }

        /// <summary>
        /// Only forwards the system provider to the base component.
        /// </summary>
        public TEMPStateMonster3(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// The player handle, component and transform are filled together when the engine search
        /// succeeds; the handle alone is cleared when it goes stale.
        /// </summary>
        private ObjectHandle playerReferenceHandle;
        private ComponentBase playerReferenceComponent;

        /// <summary>
        /// Read in Update for both playerPosition and the facing check; it is assigned only when a
        /// player handle is found.
        /// </summary>
        public CTransform playerReferenceTransform;
    }
}
