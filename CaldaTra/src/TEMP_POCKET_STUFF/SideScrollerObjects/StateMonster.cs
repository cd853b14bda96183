/*
 * Monster component that, once attached to an entity, registers its direction and animation slots
 * in the entity's CPropertyBag. On each Update it then finishes any setup that failed earlier: bag
 * lookup, collision subscription, rigid body lookup and a search for the player. OnAdded and
 * Update both go through InitializePropertyBag, whose flag stops the properties from being created
 * twice, while a null propBag makes Update retry and return early. The player is found through the
 * engine by the IPlayerComponent base type, which StatePlayer2 implements, and its transform is
 * read every frame into playerPosition. When the player's handle stops resolving, the reference is
 * dropped and the search starts over.
 */
using System;
using System.Collections.Generic;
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

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    public class StateMonster : CScriptable, IGameStateMessageHandler
    {
        bool gameRunning = false;

        /// <summary>
        /// Set once the bag's properties exist; it guards InitializePropertyBag so that OnAdded
        /// followed by later calls never creates the same properties twice.
        /// </summary>
        bool propertyBagInitialized = false;
        /// <summary>
        /// Stays null until the entity has a CPropertyBag; Update treats null as not ready and
        /// skips every other step of that frame.
        /// </summary>
        ObjectHandle<CPropertyBag> propBag;

        /// <summary>
        /// Filled by InitializePropertyBag on every call that finds a bag, including calls made
        /// after the properties were already created.
        /// </summary>
        public CSpriteAnimator animator;
        /// <summary>
        /// Fetched lazily in Update and looked up again on each frame while it is still null.
        /// </summary>
        public ObjectHandle<CRigidBody> rigidBody;
        public CTransform transform;

        public bool onGround = false;

        #region Properties

        #region Properties - Property Current Direction

        public const string PropertyNameCurrentDirection = "StateMonsterCurrentDirection";
        /// <summary>
        /// Points at the property held in the entity's bag, so CurrentDirection reads and writes
        /// the bag's stored value; it is assigned only by InitializePropertyBag.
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

        #endregion // Properties - Property Current Direction

        #region Properties - Property Bag - Idle Animation
        /// <summary>
        /// Each animation slot below is created in the bag under its constant key by
        /// InitializePropertyBag, which keeps the returned Property in the matching private field.
        /// </summary>
        public const string PropBagNameIdleAnimation = "StateEntityIdlePropertyAnimationName";
        private Property<ObjectHandle<SpriteAnimation>> idleAnimation;
        #endregion // Properties - Property Bag - Idle Animation
        #region Properties - Property Bag - Idle Animation 2
        public const string PropBagNameIdleAnimation2 = "StateEntityIdlePropertyAnimationName2";
        private Property<ObjectHandle<SpriteAnimation>> idleAnimation2;
        #endregion // Properties - Property Bag - Idle Animation 2

        #region Properties - Property Bag - Move In Direction Animation
        public const string PropBagNameMoveInDirectionAnimation = "StateEntityMoveInDirectionPropertyAnimationName";
        private Property<ObjectHandle<SpriteAnimation>> moveInDirectionAnimation;
        #endregion // Properties - Property Bag - Move In Direction Animation

        #region Properties - Property Bag - Move Towards Object Animation
        public const string PropBagNameMoveTowardsObjectAnimation = "StateEntityMoveTowardsObjectPropertyAnimationName";
        private Property<ObjectHandle<SpriteAnimation>> moveTowardsObjectAnimation;
        #endregion // Properties - Property Bag - Move Towards Object Animation

        #region Properties - Property Bag - Jumping Animation
        public const string PropBagNameJumpingAnimation = "StateEntityJumpingPropertyAnimationName";
        private Property<ObjectHandle<SpriteAnimation>> jumpingAnimation;
        #endregion // Properties - Property Bag - Jumping Animation
        #region Properties - Property Bag - Fall Animation
        public const string PropBagNameFallAnimation = "StateEntityFallPropertyAnimationName";
        private Property<ObjectHandle<SpriteAnimation>> fallAnimation;
        #endregion // Properties - Property Bag - Fall Animation

        #endregion // Properties

        /// <summary>
        /// Copy of the player's X and Y, refreshed each Update while the player reference resolves;
        /// it starts at (0, 0) and keeps its last value once the player is lost.
        /// </summary>
        public Vector2 playerPosition = new Vector2(0, 0);

        /// <summary>
        /// Null means no player is known, which lets Update search for one again.
        /// </summary>
        private ObjectHandle playerReferenceHandle;
        private ComponentBase playerReferenceComponent;
        public CTransform playerReferenceTransform;
        /// <summary>
        /// Counts search attempts; searching stops once it reaches 1000 and resumes only when a
        /// lost player resets it to zero.
        /// </summary>
        private int playerCheckCount = 0;

        private bool statesInitialized = false;
        private bool collisionConfigured = false;

        public override void InitializeProperties()
        {
            base.InitializeProperties();
        }

        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            this.InitializePropertyBag();
        }

        /// <summary>
        /// With no CPropertyBag on the entity it returns before touching the flag, animator or
        /// transform, so a later call can retry. Once the bag exists, the first successful call
        /// creates the direction property and the six animation slots; every successful call, first
        /// or not, then re-caches the animator and transform.
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!this.propertyBagInitialized)
            {
                this.propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Returning here leaves propertyBagInitialized false and propBag null, so Update
                // calls this again on later frames until the bag appears.
                if (this.propBag == null)
                {
                    return;
                }

                ObjectHandle<CPropertyBag> bag = this.propBag;

                #region Properties - Drawable Bag - Current Direction

                bag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
                // The default direction is (-1, 0); the property is read back from the bag so
                // CurrentDirection shares the bag's stored value.
                bag.Ref.CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1, 0));
                this.CurrentDirectionProperty = this.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<Vector2>(PropertyNameCurrentDirection, false);

                #endregion // Properties - Drawable Bag - Current Direction

                #region Properties - Property Bag - Idle Animations

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropBagNameIdleAnimation, "", "", true, false, false, null);
                this.idleAnimation = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropBagNameIdleAnimation, false);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropBagNameIdleAnimation2, "", "", true, false, false, null);
                this.idleAnimation2 = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropBagNameIdleAnimation2, false);

                #endregion // Properties - Property Bag - Idle Animations

                #region Properties - Property Bag - Move In Direction Animations

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropBagNameMoveInDirectionAnimation, "", "", true, false, false, null);
                this.moveInDirectionAnimation = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropBagNameMoveInDirectionAnimation, false);

                #endregion // Properties - Property Bag - Move In Direction Animations

                #region Properties - Property Bag - Move Towards Object Animations

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropBagNameMoveTowardsObjectAnimation, "", "", true, false, false, null);
                this.moveTowardsObjectAnimation = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropBagNameMoveTowardsObjectAnimation, false);

                #endregion // Properties - Property Bag - Move Towards Object Animations

                #region Properties - Property Bag - Jumping Animations

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropBagNameJumpingAnimation, "", "", true, false, false, null);
                this.jumpingAnimation = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropBagNameJumpingAnimation, false);

                #endregion // Properties - Property Bag - Jumping Animations

                #region Properties - Property Bag - Fall Animations

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropBagNameFallAnimation, "", "", true, false, false, null);
                this.fallAnimation = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropBagNameFallAnimation, false);

                #endregion // Properties - Property Bag - Fall Animations
            }

            // .Ref is taken straight away, so the entity must carry a sprite animator and a
            // transform by the time a bag is found.
            this.animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            this.transform = this.EntityHandle.Ref.GetComponent<CTransform>().Ref;

            this.propertyBagInitialized = true;
        }

        public StateMonster(ISystemProvider systemProvider) : base(systemProvider)
        {
        }


        void InitializeStates()
        {
            this.statesInitialized = true;
        }

        /// <summary>
        /// Setup steps run in this order each frame until each succeeds: property bag, collider
        /// subscription, rigid body, player search; then the player's position is copied. A missing
        /// bag ends the frame before any other step.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            if (this.propBag == null)
            {
                this.InitializePropertyBag();
                if (this.propBag == null)
                {
                    return;
                }
            }

            // The collider is found by its IComponentCollider base type, so any component
            // implementing that interface qualifies. The handler is attached only once, because
            // the flag is set only when a collider was found, and after that this block is
            // skipped.
            if (!this.collisionConfigured)
            {
                IComponentCollider collider = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;

                if (collider != null)
                {
                    collider.EntityCollisionEvent += this.Col_EntityCollisionEvent;
                    this.collisionConfigured = true;
                }
                cb.LogCritical("I BE PLAYER {0}", this.EntityHandle.Ref.SerializedAssetId);
            }

            if (this.rigidBody == null)
            {
                this.rigidBody = this.EntityHandle.Ref.GetComponent<CRigidBody>();
            }

            // Searches the whole engine for a component implementing IPlayerComponent, at most
            // once per frame; with no player in the scene, for example, the search runs for 1000
            // frames and then stops.
            if(playerCheckCount < 1000 && playerReferenceHandle == null)
            {
                playerReferenceHandle = EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(IPlayerComponent));
                if(playerReferenceHandle != null)
                {
                    playerReferenceComponent = (ComponentBase)playerReferenceHandle.BaseRef;
                    // The player's transform is cached together with the handle and read every
                    // frame below.
                    playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                }
                playerCheckCount++;
            }

            if(playerReferenceHandle != null)
            {
                // BaseRef turning null means the player component is gone. The handle is cleared
                // and the counter reset, so a player removed after 7 attempts gives the search a
                // fresh budget of 1000.
                if (playerReferenceHandle.BaseRef != null)
                {
                    playerPosition = new Vector2(playerReferenceTransform.Position.X, playerReferenceTransform.Position.Y);
                    // statesInitialized is first set on the first frame a live player is seen.
                    if (!this.statesInitialized)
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
        }


        #region State Handling

        public List<TEMP_POCKET_STUFF.StateMachineStuff.State> States = new List<TEMP_POCKET_STUFF.StateMachineStuff.State>();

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

        /// <summary>
        /// The hit goes to the entity's CHealth, whose IsDead the state machine checks to enter its
        /// death state. The damage is truncated to CHealth's whole points.
        /// </summary>
        public void TakeDamage(float damage)
        {
            ObjectHandle<CHealth> health = this.EntityHandle.Ref.GetComponent<CHealth>();
            // Without a valid CHealth on the entity the hit is dropped with no effect.
            if (health != null && health.ReferenceIsValid)
            {
                // For example, 2.9 becomes 2, and any value between -1 and 1 becomes 0.
                health.Ref.Damage((int)damage);
            }
        }

        #region EntityEvents
        /// <summary>
        /// Attached to the collider's EntityCollisionEvent in Update. It first checks that this
        /// component's entity still resolves, then looks on the other entity for a
        /// PlatformingPlayer component with a valid reference.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            if(EntityHandle != null && EntityHandle.Ref != null)
            {
                var check = e.CollidedEntity.GetComponent<PlatformingPlayer>();
                if(check != null)
                {
                    if(check.ReferenceIsValid)
                    {

                    }
                }
            }
        }
        #endregion
    }
}
