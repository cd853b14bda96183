/*
 * The second boss phase. It follows the same lifecycle as the first phase but gives its hop,
 * stagger and death animations separate right and left slots, plus a next-phase prefab slot.
 * OnAdded tries to set up the property bag and Update repeats that until a CPropertyBag exists.
 * Update then wires up the collider, caches the tile layer, searches for and tracks the player,
 * and, once statesInitialized is true, sets the facing and steps the state machine. The collision
 * handler reacts both to player projectiles and to contact with another entity of this same type,
 * and both paths route into GoToStaggerState with different damage and knockback.
 */
using Microsoft.Xna.Framework;
using System;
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
    public class TEMPBossPhase2 : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        public Vector2 playerPosition = new Vector2(0, 0);
        /// <summary>
        /// Bag key for the next-phase prefab, shown in the editor as "Next Phase".
        /// </summary>
        public const string PropertyBagNameTEMPBossPhase2Object1 = "TEMPBossPhase2 ObjectProperty";
        private Property<ObjectHandle<PrefabWrapper>> phase2Object;
        /// <summary>
        /// The hop right and hop left animations are stored under separate keys, so each facing has
        /// its own asset slot.
        /// </summary>
        public const string PropertyBagNameAggroRightAnimationPhase2 = "TEMPBossPhasePhase2 Aggro Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> aggroRightAnimationProperty;
        public const string PropertyBagNameAggroLeftAnimationPhase2 = "TEMPBossPhasePhase2 Aggro Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> aggroLeftAnimationProperty;
        private StaggerState staggerState;
        public const string PropertyBagNameStaggerRightAnimationPhase2 = "TEMPBossPhasePhase2 Stagger Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerRightAnimationProperty;
        public const string PropertyBagNameStaggerLeftAnimationPhase2 = "TEMPBossPhasePhase2 Stagger Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerLeftAnimationProperty;
        private DeathState deathState;
        /// <summary>
        /// Each constant is the exact bag key InitializePropertyBag creates, and the six animation
        /// keys are distinct so each slot keeps its own value. Lookups must use the constants
        /// rather than retyped text.
        /// </summary>
        public const string PropertyBagNameDeathRightAnimationPhase2 = "TEMPBossPhasePhase2 Death Right Animation";
        private Property<ObjectHandle<SpriteAnimation>> deathRightAnimationProperty;
        public const string PropertyBagNameDeathLeftAnimationPhase2 = "TEMPBossPhasePhase2 Left Animation";
        private Property<ObjectHandle<SpriteAnimation>> deathLeftAnimationProperty;
        /// <summary>
        /// Scale key for this phase. Its text differs from the first phase's scale key.
        /// </summary>
        public const string PropertyBagNameScalePropertyPhase2 = "TEMPMonsterPhase2" + "ScaleProperty";
        private Property<float> scaleProperty;
        private Boolean gameRunning = false;
        private Boolean propertyBagInitialized = false;
        private ObjectHandle<CPropertyBag> propBag = null;
        private float Health = 1; 
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        public Property<Vector2> CurrentDirectionProperty;
        public Vector2 CurrentDirection { get { return CurrentDirectionProperty.Value; } set { CurrentDirectionProperty.Value = value; } }
        private ObjectHandle playerReferenceHandle = null;
        private ComponentBase playerReferenceComponent = null;
        public CTransform playerReferenceTransform = null;
        private int playerCheckCount = 0;
        private bool statesInitialized = false;
        private StateMachine StateMachine;
        private JumpingState aggroState;
        /// <summary>
        /// Names a component-level property, not a bag entry. Its default is (-1, 0).
        /// </summary>
        public const string PropertyNameCurrentDirection = "TEMPMonster2" + "CurrentDirection";
        /// <summary>
        /// Creates the direction property that CurrentDirection reads and writes. Unlike the first
        /// phase, this method does not clear collisionConfigured, so that flag keeps its field
        /// default until Update sets it.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            CurrentDirectionMetadata = this.CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1, 0));
            CurrentDirectionProperty = this.GetProperty<Vector2>(CurrentDirectionMetadata, false);
        }
		
        public TEMPBossPhase2(ISystemProvider systemProvider)
            : base(systemProvider)
		{
        }
		
        /// <summary>
        /// If the entity has no property bag when the component is added, setup is delayed until
        /// the first Update that finds one.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            this.InitializePropertyBag();
        }
        /// <summary>
        /// Creates seven properties, each with the same create, name, fetch sequence: one prefab
        /// slot, six animations and a scale. The guard limits creation to the first successful
        /// call. The scale is applied again on every call.
        /// </summary>
        private void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // A null bag leaves both propBag and the initialized flag unset, so Update tries
                // this method again on the next frame.
                if (propBag == null)
                {
                    return;
                }
                string phase2ObjectCategory = "";
                string phase2ObjectDescription = "";
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameTEMPBossPhase2Object1, phase2ObjectCategory, phase2ObjectDescription, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTEMPBossPhase2Object1] = "Next Phase";
                phase2Object = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameTEMPBossPhase2Object1, false);
                string aggroRightAnimationCategory = "";
                string aggroRightAnimationDescription = "";
                
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAggroRightAnimationPhase2, aggroRightAnimationCategory, aggroRightAnimationDescription, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAggroRightAnimationPhase2] = "Hop Right";
                aggroRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAggroRightAnimationPhase2, false);
                string aggroLeftAnimationCategory = "";
                string aggroLeftAnimationDescription = "";
                
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAggroLeftAnimationPhase2, aggroLeftAnimationCategory, aggroLeftAnimationDescription, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAggroLeftAnimationPhase2] = "Hop Left";
                aggroLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAggroLeftAnimationPhase2, false);
                // Fetches the bag handle from the entity again. All remaining properties are
                // created through this handle.
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                string staggerRightAnimationCategory = "";
                string staggerRightAnimationDescription = "";
                
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerRightAnimationPhase2, staggerRightAnimationCategory, staggerRightAnimationDescription, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameStaggerRightAnimationPhase2] = "Damaged Right";
                staggerRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerRightAnimationPhase2, false);
                string staggerLeftAnimationCategory = "";
                string staggerLeftAnimationDescription = "";
                
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerLeftAnimationPhase2, staggerLeftAnimationCategory, staggerLeftAnimationDescription, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameStaggerLeftAnimationPhase2] = "Damaged Left";
                staggerLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerLeftAnimationPhase2, false);
                string deathRightAnimationCategory = "";
                string deathRightAnimationDescription = "";
                
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathRightAnimationPhase2, deathRightAnimationCategory, deathRightAnimationDescription, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathRightAnimationPhase2] = "Death Right";
                deathRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathRightAnimationPhase2, false);
                string deathLeftAnimationCategory = "";
                string deathLeftAnimationDescription = "";
                
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>( PropertyBagNameDeathLeftAnimationPhase2, deathLeftAnimationCategory, deathLeftAnimationDescription, true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathLeftAnimationPhase2] = "Death Left";
                deathLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathLeftAnimationPhase2, false);
                string scalePropertyCategory = "";
                string scalePropertyDescription = "";
                propBag.Ref.CreateProperty<float>(PropertyBagNameScalePropertyPhase2, scalePropertyCategory, scalePropertyDescription, true, false, false, 1);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameScalePropertyPhase2] = "Scale      ";
                propBag.Ref.PropertyCategory[PropertyBagNameScalePropertyPhase2] = "CPropBagCategory_physics";
                scaleProperty = propBag.Ref.GetProperty<float>(PropertyBagNameScalePropertyPhase2, false);
            }

            // Set only after a successful pass or a later call, because a missing bag returns
            // before this point.
            propertyBagInitialized = true;
            // Default scale 1, clamped to at least 0.1, so a stored -1 becomes 0.1. Z stays 1, so
            // depth is not scaled.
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
        private void InitializeStates()
        {
            
        }
        /// <summary>
        /// The frame order matches the first phase: bag, collider, tile layer, player search,
        /// player tracking, then facing and the state machine. An early return while the bag is
        /// missing skips everything else.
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
            // Keeps retrying until a collider is present. The handler is added only once because
            // the flag is set when the subscription succeeds, and the log line repeats on each
            // attempt until then.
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
            // The parent layer is read once from the CTileMapTile component and kept.
            if (layerReference == null)
            {
                layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
            }
            // While the player is unknown, one engine-wide search runs per frame, for up to 1000
            // frames. A found player's transform is cached here and read by the tracking and
            // facing steps below.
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
            // When the cached handle no longer resolves, the handle and counter reset, so the next
            // frame starts a fresh search budget.
            if (playerReferenceHandle != null)
            {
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
            // Sets X to 1 when the player is to the right and to -1 otherwise, keeping the current
            // Y. With the boss at x=20 and the player at x=5, X becomes -1. The state machine
            // updates afterwards, using that facing.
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
                StateMachine.Update(time);
            }
            
        }
        
        private bool collisionConfigured;
        private ObjectHandle<CTileMapLayer> layerReference = null;
        bool dying = false;

                
        
        /// <summary>
        /// Handles one collision event through two independent checks. The collided entity can
        /// match both, in which case GoToStaggerState is called twice.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            if (EntityHandle != null && EntityHandle.Ref != null )
            {
                ObjectHandle<CProjectile> proj = e.CollidedEntity.GetComponent<CProjectile>();
                // Any live player projectile counts here, whether or not it is already marked
                // dying. It is then marked dying, and its damage is passed with a knockback of
                // 100.
                if (proj != null && proj.ReferenceIsValid && proj.Ref.originatedFromPlayer)
                {
                    Vector3 projPos = proj.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                    // The direction points from this boss to the projectile and is normalized to
                    // length 1.
                    Vector2 contactDirection = new Vector2(projPos.X - this.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X, projPos.Y - this.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                    contactDirection.Normalize();
                    proj.Ref.dying = true;
                    float damage = proj.Ref.getDamage();
                    GoToStaggerState(contactDirection, damage,100);
                }
                // Contact with another entity carrying this component sends a stagger with zero
                // damage and knockback 5, aimed at the other boss. With this boss at (4,0) and the
                // other at (10,0), the vector (6,0) normalizes to (1,0).
                ObjectHandle<TEMPBossPhase2> enemyMonster = e.CollidedEntity.GetComponent<TEMPBossPhase2>();
                if (enemyMonster != null && enemyMonster.ReferenceIsValid)
                {
                    Vector3 MonsterPos = enemyMonster.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                    Vector2 contactDirection = new Vector2(MonsterPos.X - this.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X, MonsterPos.Y - this.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                    contactDirection.Normalize();
                    GoToStaggerState(contactDirection, 0,5);
                    
                }
            }
        }
        public void GoToStaggerState(Vector2 contactDirection, float damage, float knockback)
        {
        }
        /// <summary>
        /// LevelStart sets gameRunning and LevelEnd clears it.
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
