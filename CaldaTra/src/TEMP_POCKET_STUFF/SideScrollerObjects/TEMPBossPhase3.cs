/*
 * Runs a side-scroller boss component that wires itself up over its first frames instead of all at
 * once. InitializePropertyBag runs once the entity's CPropertyBag can be found. It registers the
 * editor-facing finish, animation and scale properties, then applies the scale to the transform.
 * Update retries each missing piece every frame: the property bag, rigid body, collider
 * subscription, tile layer and the player, found by its StatePlayer component. When the state
 * machine is set up, Update also points the boss toward the player and advances the machine. Hits
 * from player projectiles go through Col_EntityCollisionEvent, which consumes the projectile and
 * only forwards damage to GoToStaggerState while the vulnerable state is current.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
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
using System;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
	/// <summary>
	/// Boss entity script; receives level start and end messages through IGameStateMessageHandler
	/// and reacts to collider events on its own entity.
	/// </summary>
	public class TEMPBossPhase3 : CScriptable, IGameStateMessageHandler, IPlayerComponent
	{
		#region Phase3 Stuff

		public Vector2 animationDirection = new Vector2(1, 0);
		public Vector2 direction = new Vector2(0, 0);
		public float maxWanderSpeed = 2.0f;
		public float maxAggroSpeed = 5.0f;
		public float wanderAcceleration = 0.3f;
		public float aggroAcceleration = 1.0f;
		public float deceleration = 1.0f;
		public float friction = 0.5f;
		public Vector2 playerPosition = new Vector2(0, 0);
		/// <summary>
		/// Starting hit points for the boss.
		/// </summary>
		private float Health = 3.0f; 
		public List<State> States = new List<State>();
		#endregion

		/// <summary>
		/// Each PropertyBagName constant is the key under which InitializePropertyBag creates and
		/// then fetches a property, so the create and get calls must use the same string exactly as
		/// written.
		/// </summary>
		public const string PropertyBagNameFinish = "Finish ObjectProperty";
		Property<ObjectHandle<PrefabWrapper>> finish;
		
		public const string PropertyBagNameEnterAnimation = "TEMPBossPhase3 Enter Animation";
		public Property<ObjectHandle<SpriteAnimation>> enterAnimationProperty;

		public const string PropertyBagNameDashRightAnimationPhase3 = "TEMPBossPhase3 DashRight Animation";
		public Property<ObjectHandle<SpriteAnimation>> dashRightAnimationProperty;

		public const string PropertyBagNameDashLeftAnimationPhase3 = "TEMPBossPhase3 DashLeft Animation";
		public Property<ObjectHandle<SpriteAnimation>> dashLeftAnimationProperty;

		public const string PropertyBagNameJumpRightAnimationPhase3 = "TEMPBossPhase3 Jump Right Animation";
		public Property<ObjectHandle<SpriteAnimation>> jumpRightAnimationProperty;

		public const string PropertyBagNameJumpLeftAnimationPhase3 = "TEMPBossPhase3 Jump Left Animation";
		public Property<ObjectHandle<SpriteAnimation>> jumpLeftAnimationProperty;

		public const string PropertyBagNameFallingAnimationPhase3 = "TEMPBossPhase3 Falling Right Animation";
		Property<ObjectHandle<SpriteAnimation>> fallingAnimationProperty;

		public const string PropertyBagNameRecoverRightAnimationPhase3 = "TEMPBossPhase3 Recover Right Animation";
		Property<ObjectHandle<SpriteAnimation>> recoverRightAnimationProperty;

		public const string PropertyBagNameRecoverLeftAnimationPhase3 = "TEMPBossPhase3 Recover Left Animation";
		Property<ObjectHandle<SpriteAnimation>> recoverLeftAnimationProperty;

		public const string PropertyBagNameVulnRightAnimation3 = "TEMPBossPhase3 Vuln Right Animation";
		Property<ObjectHandle<SpriteAnimation>> vulnRightAnimationProperty;

		public const string PropertyBagNameStaggerRightAnimationPhase3 = "TEMPBossPhase3 Stagger Right Animation";
		public Property<ObjectHandle<SpriteAnimation>> staggerRightAnimationProperty;

		public const string PropertyBagNameDeathRightAnimationPhase3 = "TEMPBossPhase3  Death Right Animation";
		Property<ObjectHandle<SpriteAnimation>> deathRightAnimationProperty;

		#region Size Scaling Property
		/// <summary>
		/// Key for the scale value, which defaults to 1.0 and is clamped to at least 0.1 before
		/// being applied to the transform.
		/// </summary>
		public const string PropertyBagNameScalePropertyPhase3 = "TEMPMonsterPhase3Property";
		Property<float> scaleProperty;
		private bool gameRunning = false;
		#endregion

		/// <summary>
		/// Guards property creation so the property bag entries are registered only once; stays
		/// false until a property bag has been found.
		/// </summary>
		private bool propertyBagInitialized = false;
		private ObjectHandle<CPropertyBag> propBag;
		public CSpriteAnimator animator;
		public StateMachine StateMachine;
		public ObjectHandle<CRigidBody> rigidBody;
		public CTransform transform;
		public bool onGround = false;

		public const string PropertyNameCurrentDirectionPhase3 = "TEMPBossPhase3CurrentDirection";
		/// <summary>
		/// Metadata for the facing direction; X is set to +1 or -1 in Update depending on which
		/// side of the boss the player is.
		/// </summary>
		PropertyMetadata<Vector2> CurrentDirectionMetadata;
		public Property<Vector2> CurrentDirectionProperty;
		public Vector2 CurrentDirection { get { return this.CurrentDirectionProperty.Value; } set { this.CurrentDirectionProperty.Value = value; } }
		public object JumpMethod { get; private set; }

		public float speed;
		private ObjectHandle playerReferenceHandle;
		private ComponentBase playerReferenceComponent;
		public CTransform playerReferenceTransform;
		/// <summary>
		/// Counts player lookups so the engine-wide search stops after 1000 failed attempts; reset
		/// to 0 when a found player handle goes stale.
		/// </summary>
		private int playerCheckCount = 0;
		private bool statesInitialized = false;
		private StaggerState staggerState;
		private DeathState deathState;
		/// <summary>
		/// The state the collision handler compares against to decide whether a projectile deals
		/// damage.
		/// </summary>
		private IdleState vulnState;
		/// <summary>
		/// Set once the collision event is subscribed, so Update does not add the handler twice.
		/// </summary>
		private bool collisionConfigured;
		private ObjectHandle<CTileMapLayer> layerReference;

		public override void InitializeProperties()
		{
			base.InitializeProperties();
			// Creates the direction property with a default of (-1, 0), then fetches the typed
			// property that the CurrentDirection accessor reads and writes.
			this.CurrentDirectionMetadata = this.CreateProperty<Vector2>(PropertyNameCurrentDirectionPhase3, "category", "description", true, string.Empty, new Vector2(-1, 0));
			this.CurrentDirectionProperty = this.GetProperty<Vector2>(this.CurrentDirectionMetadata, false);
			// Cleared here so that Update performs the collider subscription on a later frame,
			// when the collider component can be looked up.
			collisionConfigured = false;
		}

		public override void OnAdded(EntityBase Entity)
		{
			base.OnAdded(Entity);
			// May return without doing anything if the property bag isn't attached yet; Update
			// keeps calling it until one is found.
			InitializePropertyBag();
			
		}

		private void InitializePropertyBag()
		{
			// while we might not have access to the property bag the first few frames
			// we should once we do, check if it's initialized, otherwise initialize it
			if (!propertyBagInitialized)
			{
				// find the property bag, if it's there.
				this.propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
				// Returning before propertyBagInitialized is set means the next call tries the
				// lookup again.
				if (this.propBag == null)
				{
					return;
				}

				// === Finish =================================
				this.propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameFinish, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameFinish] = "Finish Line";
				this.finish = this.propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameFinish, false);
				// === Enter Animation =========================
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameEnterAnimation, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameEnterAnimation] = "Entrance";
				this.enterAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameEnterAnimation, false);
				// === Dash Right Animation =================================
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDashRightAnimationPhase3, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameDashRightAnimationPhase3] = "Dash Right";
				this.dashRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDashRightAnimationPhase3, false);
				// === Dash left Animation =================================
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDashLeftAnimationPhase3, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameDashLeftAnimationPhase3] = "Dash Left";
				this.dashLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDashLeftAnimationPhase3, false);
				// === Jump Right Animation =================================
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpRightAnimationPhase3, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpRightAnimationPhase3] = "Jump Right";
				this.jumpRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpRightAnimationPhase3, false);
				// === Jump Left Animation =================================
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpLeftAnimationPhase3, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpLeftAnimationPhase3] = "Jump Left";
				this.jumpLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpLeftAnimationPhase3, false);
				// === Falling Animation =================================
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameFallingAnimationPhase3, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameFallingAnimationPhase3] = "Slam";
				this.fallingAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameFallingAnimationPhase3, false);
				// === Recover Right Animation =================================
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRecoverRightAnimationPhase3, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameRecoverRightAnimationPhase3] = "Rev Right";
				this.recoverRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRecoverRightAnimationPhase3, false);
				// === Recover Left Animation =================================
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRecoverLeftAnimationPhase3, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameRecoverLeftAnimationPhase3] = "Rev Left";
				this.recoverLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRecoverLeftAnimationPhase3, false);
				// === Vuln Animation =================================
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameVulnRightAnimation3, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameVulnRightAnimation3] = "Vuln";
				this.vulnRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameVulnRightAnimation3, false);
				// === Stagger Right Animation =================================
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerRightAnimationPhase3, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameStaggerRightAnimationPhase3] = "Stagger";
				this.staggerRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerRightAnimationPhase3, false);
				// === Death Right Animation =================================
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathRightAnimationPhase3, "", "", true, false, false, null);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathRightAnimationPhase3] = "Death";
				this.deathRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathRightAnimationPhase3, false);
				// === Scale  ==================================
				this.propBag.Ref.CreateProperty<float>(PropertyBagNameScalePropertyPhase3, "", "", true, false, false, 1.0f);
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameScalePropertyPhase3] = "Scale      ";
				this.propBag.Ref.PropertyCategory[PropertyBagNameScalePropertyPhase3] = "CPropBagCategory_physics";
				this.scaleProperty = this.propBag.Ref.GetProperty<float>(PropertyBagNameScalePropertyPhase3, false);
			}

			// Reached on every call once the bag exists, so the scale is re-applied even when the
			// properties were already created.
			propertyBagInitialized = true;
			float scale = 1.0f;
			if (scaleProperty != null)
			{
				scale = scaleProperty.Value;
			}

			// Clamp small or negative scales: a value of 0.05 becomes 0.1, while 2.0 passes
			// through unchanged.
			if (scale < .1f)
			{
				scale = 0.1f;
			}
			// Only X and Y are scaled; Z stays 1.
			this.EntityHandle.Ref.GetComponent<CTransform>().Ref.SetScale(new Vector3(scale, scale, 1));
		}

		private void InitializeStates()
		{
		}

		public override void Update(GameTime time)
		{
			base.Update(time);
			// Nothing else in Update runs until a property bag has been found.
			if (propBag == null)
			{
				// if the prop isn't defined yet, it's probably the first few frames while things initialized. 
				InitializePropertyBag();
				if (propBag == null)
				{
					// the above call didn't record the property bag, so we should bail out for now
					return;
				}
			}

			// Retried every frame while the rigid body hasn't been found.
			if (rigidBody == null)
			{
				rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
			}

			if (!collisionConfigured)
			{
				// Looks the collider up by its interface, so any collider component type works;
				// the cast yields null if the found object doesn't implement IComponentCollider.
				var componentcol = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;
				if (componentcol != null)
				{
					componentcol.EntityCollisionEvent += Col_EntityCollisionEvent;
					collisionConfigured = true;
				}
				// Logs the entity's serialized asset id on each pass where the subscription hasn't
				// been recorded yet.
				cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);

			}

			if (layerReference == null)
			{
				// Caches the parent layer of this entity's CTileMapTile component the first time
				// through.
				layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
			}

			// Search the engine for the player at most 1000 times in a row; each Update call with
			// no handle spends one attempt.
			if (playerCheckCount < 1000 && playerReferenceHandle == null)
			{
				// try to get a reference to the player
				playerReferenceHandle = EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(StatePlayer));
				if (playerReferenceHandle != null)
				{
					// Caches the player's component and transform so later frames read the
					// position without another search.
					playerReferenceComponent = (ComponentBase)playerReferenceHandle.BaseRef;
					playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
				}
				playerCheckCount++;
			}

			// if we have a playerhandle. make sure it's valid
			if (playerReferenceHandle != null)
			{
				// A null BaseRef means the player object behind the handle is gone; the else
				// branch clears the handle and restarts the search with a fresh 1000-attempt
				// budget.
				if (playerReferenceHandle.BaseRef != null)
				{
					// update the player information
					playerPosition = new Vector2(playerReferenceTransform.Position.X, playerReferenceTransform.Position.Y);

					// if the player handle is valid, also initialize the state machine if it isn't already.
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

			// update every update, passing our components to
			// the state machines.
			if (statesInitialized)
			{
				// Faces toward the player on X and keeps the current Y. For example, a boss at
				// X=100 with the player at X=150 gets (1, Y). Equal positions fall to the else
				// branch and give (-1, Y).
				if(EntityHandle.Ref.Transform.Ref.Position.X < playerReferenceTransform.Position.X)
				{
					CurrentDirection = new Vector2(1, CurrentDirection.Y);
				}
				else
				{
					CurrentDirection = new Vector2(-1, CurrentDirection.Y);
				}
				// Runs after the direction update so the current state sees this frame's facing.
				StateMachine.Update(time);
			}
		}

        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
			// Ignores events that arrive after this component's entity is no longer valid.
			if (EntityHandle != null && EntityHandle.Ref != null)
			{

				var projectile = e.CollidedEntity.GetComponent<CProjectile>();
				// Only valid projectiles fired by the player are handled; other collisions pass
				// through untouched.
				if (projectile != null && projectile.ReferenceIsValid && projectile.Ref.originatedFromPlayer )
				{
					// The dying flag keeps one projectile from registering more than one hit.
					if(projectile.Ref.dying == false)
                    {
						if (StateMachine != null && StateMachine.CurrentState == vulnState)
						{
							var projTransform = projectile.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
							// Vector from the boss to the projectile, normalized to a unit
							// direction. For example, a projectile at (110, 50) and a boss at
							// (100, 50) give (10, 0), which becomes (1, 0).
							var contactPoint = new Vector2(projTransform.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X, projTransform.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
							contactPoint.Normalize();
							// The projectile is marked dying before its damage is read and
							// forwarded.
							projectile.Ref.dying = true;
							float damage = projectile.Ref.getDamage();
							// Passes zero knockback along with the hit direction and the
							// projectile's damage.
							GoToStaggerState(contactPoint, damage, 0);
						}
						else
						{
							// Outside the vulnerable state the projectile is consumed but deals no
							// damage.
							projectile.Ref.dying = true;
						}
					}
				}
			}
		}
		public void GoToStaggerState(Vector2 contactDirection, float damage, float knockback)
		{
		}
		/// <summary>
		/// Called at level start to mark the level as running; LevelEnd clears the same flag.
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
		/// Hands the system provider to the CScriptable base.
		/// </summary>
		public TEMPBossPhase3(ISystemProvider systemProvider) : base(systemProvider)
		{
		}
	}
}
