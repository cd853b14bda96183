/*
 * Publishes monster settings (six directional sprite animations and a scale) into the entity's
 * property bag and applies the scale to the entity's transform. Each update retries the bag setup,
 * hooks the collider once, caches the parent tile layer and searches for the player entity. Once
 * states are ready, it turns toward the player by setting the X sign of CurrentDirection, and it
 * runs the state machine only within 5 units and while not dying. A hit from a live player
 * projectile computes a unit contact direction, marks the projectile dying and passes its damage
 * to GoToStaggerState, while level messages toggle a running flag.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.ForcedStates;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;


namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    public class TEMPStateMonster2 : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        /// <summary>
        /// Each constant here is the key of a property-bag entry; the matching Property field is
        /// bound to that entry in InitializePropertyBag.
        /// </summary>
        public const string PropertyBagNameAggroRightAnimation2 = "TEMPStateMonster2 Aggro Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> aggroRightAnimationProperty;

        public const string PropertyBagNameAggroLeftAnimation2 = "TEMPStateMonster2 Aggro Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> aggroLeftAnimationProperty;

        /// <summary>
        /// Compared against the machine's current state so a hit is not applied while already
        /// staggering, and given the knockback and contact direction of each hit.
        /// </summary>
        private StaggerState staggerState;
        public const string PropertyBagNameStaggerRightAnimation2 = "TEMPStateMonster2 Stagger Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerRightAnimationProperty;

        public const string PropertyBagNameStaggerLeftAnimation2 = "TEMPStateMonster2 Stagger Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerLeftAnimationProperty;

        private DeathState deathState;
        public const string PropertyBagNameDeathRightAnimation2 = "TEMPStateMonster2 Death Right Animation";
        private Property<ObjectHandle<SpriteAnimation>> deathRightAnimationProperty;

        public const string PropertyBagNameDeathLeftAnimation2 = "TEMPStateMonster2 Left Animation";
        private Property<ObjectHandle<SpriteAnimation>> deathLeftAnimationProperty;

        /// <summary>
        /// Key of the scale entry, created with a default of 1.0 and clamped to at least 0.1 when
        /// applied.
        /// </summary>
        public const string PropertyBagNameScaleProperty2 = "TEMPMonster2ScaleProperty";
        private Property<float> scaleProperty;


        /// <summary>
        /// Set by LevelStart and cleared by LevelEnd.
        /// </summary>
        private bool gameRunning;
        /// <summary>
        /// Becomes true only after the bag entries are created, because the early return for a
        /// missing bag skips the assignment, so creation is retried later.
        /// </summary>
        private bool propertyBagInitialized = false;
        /// <summary>
        /// Stays null until the entity has a CPropertyBag; Update checks it each frame to retry the
        /// setup.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;

        private ObjectHandle playerReferenceHandle;
        private ComponentBase playerReferenceComponent;
        public CTransform playerReferenceTransform;
        /// <summary>
        /// Limits the player search to 1000 updates; it is reset to 0 when the found player
        /// reference goes stale, so the search starts over.
        /// </summary>
        private int playerCheckCount;
        private bool statesInitialized;
        private StateMachine StateMachine;
        private bool collisionConfigured;
        private ObjectHandle<CTileMapLayer> layerReference;
        /// <summary>
        /// While true, the state machine is not updated.
        /// </summary>
        private bool dying;

        public const string PropertyNameCurrentDirection = "TEMPMonster2CurrentDirection";
        /// <summary>
        /// Registered in InitializeProperties with default (-1, 0), so the monster starts facing
        /// left.
        /// </summary>
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;

        public Property<Vector2> CurrentDirectionProperty;

        /// <summary>
        /// Reads and writes go through CurrentDirectionProperty, so InitializeProperties must have
        /// run first.
        /// </summary>
        public Vector2 CurrentDirection
        {
            get
            {
                return CurrentDirectionProperty.Value;
            }
            set
            {
                CurrentDirectionProperty.Value = value;
            }
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Metadata must be created before GetProperty can bind the live property to it.
            CurrentDirectionMetadata = CreateProperty<Vector2>(TEMPStateMonster2.PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1f, 0f));
            CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata, false);
        }


        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);


            // The bag may not be attached yet at this point; Update calls the same method again
            // until it is found.
            InitializePropertyBag();
        }


        /// <summary>
        /// Creates each animation entry with an editor-facing friendly name and binds its Property
        /// field, once. The scale is re-applied on every call that gets past the bag check.
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                //AGGRO RIGHT
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Returning here leaves propertyBagInitialized false and skips the scale step, so
                // the next call starts over.
                if (propBag == null)
                {
                    return;
                }
                propBag.Ref.CreateProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameAggroRightAnimation2);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster2.PropertyBagNameAggroRightAnimation2] = "Move Right";
                aggroRightAnimationProperty = propBag.Ref.GetProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameAggroRightAnimation2);

                //AGGRO LEFT
                propBag.Ref.CreateProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameAggroLeftAnimation2);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster2.PropertyBagNameAggroLeftAnimation2] = "Move Left";
                aggroLeftAnimationProperty = propBag.Ref.GetProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameAggroLeftAnimation2);

                //STAGGER RIGHT
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                propBag.Ref.CreateProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameStaggerRightAnimation2);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster2.PropertyBagNameStaggerRightAnimation2] = "Damaged Right";
                staggerRightAnimationProperty = propBag.Ref.GetProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameStaggerRightAnimation2);

                //STAGGER LEFT
                propBag.Ref.CreateProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameStaggerLeftAnimation2);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster2.PropertyBagNameStaggerLeftAnimation2] = "Damaged Left";
                staggerLeftAnimationProperty = propBag.Ref.GetProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameStaggerLeftAnimation2);


                //DEATH RIGHT
                propBag.Ref.CreateProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameDeathRightAnimation2);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster2.PropertyBagNameDeathRightAnimation2] = "Death Right";
                deathRightAnimationProperty = propBag.Ref.GetProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameDeathRightAnimation2);

                //DEATH LEFT
                propBag.Ref.CreateProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameDeathLeftAnimation2);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster2.PropertyBagNameDeathLeftAnimation2] = "Death Left";
                deathLeftAnimationProperty = propBag.Ref.GetProperty<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(TEMPStateMonster2.PropertyBagNameDeathLeftAnimation2);

               
                //SCALE
                propBag.Ref.CreateProperty<float>(TEMPStateMonster2.PropertyBagNameScaleProperty2, "", "", true, false, false, 1.0f);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster2.PropertyBagNameScaleProperty2] = "Scale      ";
                // Files the scale with the physics settings in the bag's category mapping.
                propBag.Ref.PropertyCategory[TEMPStateMonster2.PropertyBagNameScaleProperty2] = "CPropBagCategory_physics";
                scaleProperty = propBag.Ref.GetProperty<float>(TEMPStateMonster2.PropertyBagNameScaleProperty2);

            }

            propertyBagInitialized = true;

            // Falls back to 1 when the scale entry is not bound.
            float scalePropertyValue = 1f;

            if (scaleProperty != null)
            {
                scalePropertyValue = scaleProperty.Value;
            }

            // Example: a stored 0.05 becomes 0.1; a stored 2 stays 2 and yields scale (2, 2, 1). Z
            // stays 1 so depth is not scaled.
            if (scalePropertyValue < 0.1f){
                scalePropertyValue = 0.1f;
            }
            
            // Requires the entity to have a CTransform component.
            EntityHandle.Ref.GetComponent<CTransform>().Ref.SetScale(new Vector3(scalePropertyValue, scalePropertyValue, 1.0f));
            
        }

        private void InitializeStates()
        {
        }


        /// <summary>
        /// Runs the setup steps in order each frame, each one skipped once it succeeds, and then
        /// the facing and state logic.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            // Without a bag the rest of the frame is skipped.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null){
                    return;
                }
            }

            if (!collisionConfigured)
            {
                // Looks up any component implementing IComponentCollider; if none is found yet,
                // the hook is retried next frame.
                object baseRef = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef;
                IComponentCollider collider = baseRef as IComponentCollider;
                if (collider != null)
                {
                    collider.EntityCollisionEvent += Col_EntityCollisionEvent;
                    collisionConfigured = true;
                }
                cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);
            }

            if (layerReference == null)
            {
                // Requires a CTileMapTile component; its parent layer is read once and cached.
                layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
            }

            // Example: if no StatePlayer exists, the search runs for 1000 updates and then stops
            // until playerCheckCount is reset.
            if (playerCheckCount < 1000 && playerReferenceHandle == null)
            {
                playerReferenceHandle = EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(StatePlayer));
                if (playerReferenceHandle != null)
                {
                    // The component and its transform are cached so later frames read the player
                    // position directly.
                    playerReferenceComponent = (ComponentBase)playerReferenceHandle.BaseRef;
                    playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                }

                playerCheckCount++;
            }

            if (playerReferenceHandle != null)
            {
                // A null BaseRef means the player component is gone, so the handle and the counter
                // are cleared to restart the search.
                if (playerReferenceHandle.BaseRef != null)
                {
                    playerPosition = new Vector2(playerReferenceTransform.Position.X, playerReferenceTransform.Position.Y);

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

            if (statesInitialized)
            {
                // Planar distance between player and monster, using only X and Y.
                float distance = Distance.calculateWithVectors(new Vector2(playerReferenceTransform.Position.X, playerReferenceTransform.Position.Y), new Vector2(EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X, EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y));
                // Example: monster X 3 and player X 7 give direction (1, Y). Equal X falls to the
                // else branch and gives -1. The Y component is kept.
                if (EntityHandle.Ref.Transform.Ref.Position.X < playerReferenceTransform.Position.X)
                {
                    CurrentDirection = new Vector2(1.0f, CurrentDirection.Y);
                }
                else
                {
                    CurrentDirection = new Vector2(-1.0f, CurrentDirection.Y);
                }

                // The state machine advances only when the player is within 5 units and the
                // monster is not dying.
                if (!dying && distance <= 5)
                {
                    StateMachine.Update(time);
                }
            }
        }

        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            // Guards against events arriving after the entity is gone.
            if (EntityHandle != null && EntityHandle.Ref != null)
            {
                ObjectHandle<CProjectile> projectile = e.CollidedEntity.GetComponent<CProjectile>();

                // Only valid projectiles from the player that are not already dying count. Marking
                // the projectile dying below keeps the same projectile from hitting again.
                if (projectile != null && projectile.ReferenceIsValid && projectile.Ref.originatedFromPlayer && !projectile.Ref.dying)
                {
                    Vector3 pos = projectile.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                    // The vector points from the monster to the projectile. Example: projectile at
                    // (5, 2) and monster at (3, 2) give (2, 0), which normalizes to (1, 0).
                    Vector2 contactDirection = new Vector2(pos.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X, pos.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                    contactDirection.Normalize();

                    projectile.Ref.dying = true;

                    float damage = projectile.Ref.getDamage();
                    // Knockback is a fixed 100 for projectile hits; the damage comes from the
                    // projectile.
                    GoToStaggerState(contactDirection, damage, 100f);
                }
            }
        }

        public void GoToStaggerState(Vector2 contactDirection, float damage, float knockback)
        {
            // Acts only when a state machine exists and it is not already in the stagger state.
            if (StateMachine != null && StateMachine.CurrentState != staggerState)
            {
                this.staggerState.knockBack = knockback;
                this.staggerState.ContactDirection = contactDirection;
                this.staggerState.knockBack = knockback;
                this.staggerState.ContactDirection = contactDirection;

                // Health starts at 1, so any damage of 1 or more brings it to zero or below.
                Health -= damage;
                throw new NotImplementedException("GARVEDEX YOU IDIOT AND YOUR STATES");
            }
        }

        /// <summary>
        /// Refreshed from the player transform's X and Y on each update while the player reference
        /// is valid.
        /// </summary>
        public Vector2 playerPosition = new Vector2(0, 0);

        private float Health = 1;

        /// <summary>
        /// Passes the system provider to the CScriptable base.
        /// </summary>
        public TEMPStateMonster2(ISystemProvider systemProvider) : base(systemProvider){


        }

        #region IGameStateMessageHandler and stuff that is important
        /// <summary>
        /// Called at level start to mark the level as running.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }

        /// <summary>
        /// Called at level end to clear the running flag.
        /// </summary>
        public void LevelEnd()
        {
            gameRunning = false;
        }
        #endregion
    }
}
