/*
 * A side-scrolling boss component. It adds its editor-facing settings to the entity's property bag
 * and sizes the entity from a clamped scale value. On each frame it lazily wires up projectile
 * collisions, finds the player and reads the player's position. OnAdded makes the first attempt at
 * setup, and Update repeats it every frame and returns early until a CPropertyBag exists, so
 * nothing else runs on an entity without one. The facing and state-machine steps run only once
 * statesInitialized is true, and they depend on the player transform cached by the player search.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;
using ProtoBuf;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.ForcedStates;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    public class TEMPBossPhase1 : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        public Vector2 animationDirection = new Vector2(1, 0);
        public Vector2 direction = new Vector2(0, 0);
        public float maxWanderSpeed = 2;
        public float maxAggroSpeed = 5;
        public float wanderAcceleration = 0.3f;
        public float aggroAcceleration = 1;
        public float deceleration = 1;
        public float friction = .5f;
        public Vector2 playerPosition = new Vector2(0, 0);
        /// <summary>
        /// Bag key for the idle animation. InitializePropertyBag creates the property under this
        /// key and shows it in the editor as "Idle".
        /// </summary>
        public const string PropertyBagNameTEMPBossPhase1DefaultAnimation = "TEMPBossPhase1 Default Animation";
        public Property<ObjectHandle<SpriteAnimation>> defaultAnimationProperty;
        public const string PropertyBagNameTEMPBossPhase1NextPhaseObject = "TEMPBossPhase1 NextPhase ObjectProperty";
        private Property<ObjectHandle<PrefabWrapper>> nextPhaseObject;
        public const string PropertyBagNameTEMPBossPhase1StaggerAnimation = "TEMPBossPhase1 Stagger Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerAnimationProperty;
        /// <summary>
        /// The two literals join into a single compile-time key that contains two spaces in a row,
        /// so any lookup must use this constant rather than retyped text.
        /// </summary>
        public const string PropertyBagNameTEMPBossPhase1DeathAnimation = "TEMPBossPhase1 " + " Death Animation";
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;
        /// <summary>
        /// Bag key for a float scale that defaults to 1 and is listed under the physics category.
        /// </summary>
        public const string PropertyBagNameScaleProperty5 = "TEMPMonster5" + "ScaleProperty";
        private Property<float> scaleProperty;
        private Boolean gameRunning = false;
        private Boolean propertyBagInitialized = false;
        private ObjectHandle<CPropertyBag> propBag = null;
        private float Health = 2; 
        private StateMachine StateMachine;
        public CTransform transform;
        public bool onGround;
        public List<State> States = new List<State>();
        /// <summary>
        /// This key names a property on the component itself, not in the property bag.
        /// </summary>
        public const string PropertyNameCurrentDirection = "TEMPBossPhase1 " + "CurrentDirection";
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        public Property<Vector2> CurrentDirectionProperty;
        /// <summary>
        /// Reads and writes go straight through CurrentDirectionProperty, so this must not be
        /// touched before InitializeProperties has assigned it.
        /// </summary>
        public Vector2 CurrentDirection { get { return CurrentDirectionProperty.Value; } set { CurrentDirectionProperty.Value = value; } }
        public float speed;
        private ObjectHandle playerReferenceHandle = null;
        private ComponentBase playerReferenceComponent = null;
        public CTransform playerReferenceTransform = null;
        /// <summary>
        /// Counts consecutive failed player searches, which Update caps at 1000.
        /// </summary>
        private int playerCheckCount = 0;
        private bool statesInitialized = false;
        private StaggerState staggerState;
        private DeathState deathState;
        /// <summary>
        /// Creates the component-level direction property with a default of (-1, 0), facing left,
        /// and clears collisionConfigured so that Update subscribes to the collider again.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            CurrentDirectionMetadata = this.CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1, 0));
            CurrentDirectionProperty = this.GetProperty<Vector2>(CurrentDirectionMetadata, false);
            collisionConfigured = false;
        }
		
        public TEMPBossPhase1(ISystemProvider systemProvider)
            : base(systemProvider)
		{
        }
		
        /// <summary>
        /// First attempt at property-bag setup. If the entity has no CPropertyBag yet, Update tries
        /// again.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            this.InitializePropertyBag();
        }
        /// <summary>
        /// Every bag property follows the same three steps: create it with an empty category and
        /// description, give it an editor name, then fetch its typed handle. The
        /// propertyBagInitialized guard means the creation happens once, but the scale is applied
        /// again on every call.
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Returning here leaves propBag null and propertyBagInitialized false, and that is
                // the state Update checks before it calls this method again.
                if (propBag == null)
                {
                    return;
                }
                string defaultAnimationCategory = "";
                string defaultAnimationDescription = "";
                
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTEMPBossPhase1DefaultAnimation, defaultAnimationCategory, defaultAnimationDescription, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTEMPBossPhase1DefaultAnimation] = "Idle";
                defaultAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTEMPBossPhase1DefaultAnimation, false);

                string nextPhaseCategory = "";
                string nextPhaseDescription = "";
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameTEMPBossPhase1NextPhaseObject, nextPhaseCategory, nextPhaseDescription, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTEMPBossPhase1NextPhaseObject] = "Next Phase";
                nextPhaseObject = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameTEMPBossPhase1NextPhaseObject, false);

                string staggerAnimationCategory = "";
                string staggerAnimationDescription = "";
                
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTEMPBossPhase1StaggerAnimation, staggerAnimationCategory, staggerAnimationDescription, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTEMPBossPhase1StaggerAnimation] = "Damaged";
                staggerAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTEMPBossPhase1StaggerAnimation, false);

                string deathAnimationCategory = "";
                string deathAnimationDescription = "";
                
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTEMPBossPhase1DeathAnimation, deathAnimationCategory, deathAnimationDescription, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTEMPBossPhase1DeathAnimation] = "End Phase";
                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTEMPBossPhase1DeathAnimation, false);

                string scalePropertyCategory = "";
                string scalePropertyDescription = "";
                propBag.Ref.CreateProperty<float>(PropertyBagNameScaleProperty5, scalePropertyCategory, scalePropertyDescription, true, false, false, 1);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameScaleProperty5] = "Scale      ";
                propBag.Ref.PropertyCategory[PropertyBagNameScaleProperty5] = "CPropBagCategory_physics";
                scaleProperty = propBag.Ref.GetProperty<float>(PropertyBagNameScaleProperty5, false);
            }

            // Set after the block, so later calls skip creation and only apply the scale again.
            propertyBagInitialized = true;
            // The scale falls back to 1 when there is no property and has a floor of 0.1: a stored
            // 0.05 or -2 becomes 0.1, while 2 stays 2. Z stays 1, so only X and Y are scaled.
            float scaleValue = 1;
            if (scaleProperty != null)
            {
                scaleValue = scaleProperty.Value;
            }
            if (scaleValue < 0.1f)
            {
                scaleValue = 0.1f;
            }
            this.EntityHandle.Ref.GetComponent<CTransform>().Ref.SetScale(new Vector3(scaleValue, scaleValue, 1));
        }
        /// <summary>
        /// Gathers five references to the same next-phase property and, only when a stagger
        /// animation is set, a DurationCondition on time spent in staggerState, bounded by that
        /// animation's MaxDuration.
        /// </summary>
        private void InitializeStates()
        {
            List<Property<ObjectHandle<PrefabWrapper>>> objectsForDeath = new List<Property<ObjectHandle<PrefabWrapper>>>();

            for (int i = 0; i < 5; i++)
            {
                objectsForDeath.Add(nextPhaseObject);
            }
            // This reads MaxDuration through staggerAnimationProperty.Value.Ref, so the condition
            // is only built when a stagger animation is assigned.
            if (staggerAnimationProperty.Value != null && staggerAnimationProperty.Value.Ref != null)
            {
                DurationCondition durCon = new DurationCondition(DurationCondition.DurationToCheck.TimeInState, staggerState, staggerAnimationProperty.Value.Ref.MaxDuration);
            }
        }
        /// <summary>
        /// The steps run in order: property bag, collision hookup, tile-layer cache, player search,
        /// player tracking, then facing and the state machine. Each later step uses something an
        /// earlier one cached.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            // The bag check comes first each frame because everything below reads properties or
            // components of the same entity.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }
            }
            // Subscribes to the first collider found and sets the flag. If no collider exists yet,
            // the flag stays false and the next frame tries again. The log line runs on every
            // attempt, the successful one included.
            if (!collisionConfigured)
            {
                IComponentCollider coll = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;
                if (coll != null)
                {
                    coll.EntityCollisionEvent += new EventHandler<EntityCollisionEventArgs>(Col_EntityCollisionEvent);
                    collisionConfigured = true;
                }
                cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);
            }	    
            // Cached once from the entity's CTileMapTile component.
            if (layerReference == null)
            {
                layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
            }
            // While no player is known, the engine-wide search for a StatePlayer component runs
            // once per frame, for up to 1000 frames. On success, the player entity's transform is
            // cached for later position reads.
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
            // A handle whose BaseRef has become null means the player component is gone. Clearing
            // the handle and the counter gives the search a fresh budget of 1000 frames.
            if (playerReferenceHandle != null)
            {
                if (playerReferenceHandle.BaseRef != null)
                {
                    // Keeps only X and Y of the player's position.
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
            // Faces the player on X only and leaves Y unchanged. With the boss at x=100 and the
            // player at x=150, X becomes 1; at equal X it becomes -1.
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
                // Runs after the facing update, so the states see this frame's direction.
                StateMachine.Update(time);
            }
            
        }
        
        /// <summary>
        /// Declared without an initializer, so it starts false, and InitializeProperties sets it to
        /// false again.
        /// </summary>
        private bool collisionConfigured;
        private ObjectHandle<CTileMapLayer> layerReference = null;
        bool dying = false;

                
        
        /// <summary>
        /// Responds only to player projectiles that are not already marked dying. The projectile is
        /// marked dying before its damage is read, so a later collision event from the same
        /// projectile fails the check and does no more damage.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            if (EntityHandle != null && EntityHandle.Ref != null )
            {
                ObjectHandle<CProjectile> proj = e.CollidedEntity.GetComponent<CProjectile>();
                if (proj != null && proj.ReferenceIsValid && proj.Ref.originatedFromPlayer && !proj.Ref.dying)
                {
                    Vector3 projPos = proj.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                    // Points from the boss to the projectile and is then normalized. With the boss
                    // at (0,0) and a projectile at (3,4), the vector is (3,4) and becomes
                    // (0.6,0.8).
                    Vector2 contactDirection = new Vector2(projPos.X - this.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X, projPos.Y - this.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                    contactDirection.Normalize();
                    proj.Ref.dying = true;
                    float damage = proj.Ref.getDamage();
                    // Projectile hits in this phase pass a knockback of 0.
                    GoToStaggerState(contactDirection, damage,0);
                }
                
            }
        }
        public void GoToStaggerState(Vector2 contactDirection, float damage, float knockback)
        {
        }
        /// <summary>
        /// LevelStart and LevelEnd only toggle gameRunning, which tracks whether a level is in
        /// progress.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }
		
        public void LevelEnd()
        {
            gameRunning = false;
        }
    }
}
