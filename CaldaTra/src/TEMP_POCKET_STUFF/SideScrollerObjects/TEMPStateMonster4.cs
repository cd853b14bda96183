/*
 * Runs a monster entity as a scriptable component. When added, it registers editor-facing
 * property-bag entries for the wander, shoot, stagger and death animations, a projectile prefab
 * and a scale, starts the wander-left animation as the default, and applies the scale. Each Update
 * first finishes any setup that could not run yet: it retries the property bag, subscribes once to
 * the entity's collider, caches the tile layer and searches for the player component, then copies
 * the player's X and Y into playerPosition. Collisions with live player-fired projectiles pass a
 * normalized direction and the projectile's damage to GoToStaggerState. The state machine is
 * updated only once statesInitialized is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Physics;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.ForcedStates;

using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    public class TEMPStateMonster4 : CScriptable, IGameStateMessageHandler, IPlayerComponent
	{
		public float speed;


		// Property wrappers

		public const string PropertyBagNameWanderRightAnimation4 = "TEMPStateMonster4 WanderRight Animation";

		/// <summary>
		/// Bound in InitializePropertyBag and null until the property bag has been found, as are
		/// the other bag-backed properties below.
		/// </summary>
		public Property<ObjectHandle<SpriteAnimation>> wanderRightAnimationProperty;

		public const string PropertyBagNameWanderLeftAnimation4 = "TEMPStateMonster4 WanderLeft Animation";

		public Property<ObjectHandle<SpriteAnimation>> wanderLeftAnimationProperty;

		public const string PropertyBagNameProjectileObject4 = "TEMPStateMonster4ProjectTileObjectProperty";
		//Holds the object reference in order to drop it when the monster shoots
		private Property<ObjectHandle<PrefabWrapper>> projectileObject;

		public const string PropertyBagNameShootAnimation4 = "TEMPStateMonster4 Shoot Animation";
		private Property<ObjectHandle<SpriteAnimation>> shootRightAnimationProperty;

		public const string PropertyBagNameStaggerRightAnimation4 = "TEMPStateMonster4 Stagger Right Animation";
		public Property<ObjectHandle<SpriteAnimation>> staggerRightAnimationProperty;

		public const string PropertyBagNameStaggerLeftAnimation4 = "TEMPStateMonster4 Stagger Left Animation";
		public Property<ObjectHandle<SpriteAnimation>> staggerLeftAnimationProperty;

		public const string PropertyBagNameDeathRightAnimation4 = "TEMPStateMonster4  Death Right Animation";
		private Property<ObjectHandle<SpriteAnimation>> deathRightAnimationProperty;

		public const string PropertyBagNameDeathLeftAnimation4 = "TEMPStateMonster4  Death Left Animation";
		private Property<ObjectHandle<SpriteAnimation>> deathLeftAnimationProperty;

		public const string PropertyBagNameScaleProperty4 = "TEMPMonster4ScaleProperty";
		/// <summary>
		/// Scale read once when the bag is set up; it is applied to X and Y and clamped to at least
		/// 0.1.
		/// </summary>
		private Property<float> scaleProperty;

		public Vector2 animationDirection = new Vector2(1.0f, 0f);
		public Vector2 direction = new Vector2(0f, 0f);
		public float maxWanderSpeed = 2f;
		public float maxAggroSpeed = 5f;
		public float wanderAcceleration = 0.3f;
		public float aggroAcceleration = 1.0f;
		public float deceleration = 1.0f;
		public float friction = 0.5f;

		public Vector2 playerPosition = new Vector2(0, 0);

		private bool gameRunning = false;
		private float Health = 2f;

		/// <summary>
		/// Gates creation of the bag entries so they are created and bound only once per component.
		/// </summary>
		bool propertyBagInitialized = false;
		/// <summary>
		/// Stays null while the entity has no CPropertyBag; Update uses that null to keep retrying
		/// setup.
		/// </summary>
		ObjectHandle<CPropertyBag> propBag;

		private StateMachine StateMachine;

		public CTransform transform;

		public bool onGround = false;

		public List<State> States = new List<State>();

		public const string PropertyNameCurrentDirection = "TEMPStateMonster4CurrentDirection";
		private PropertyMetadata<Vector2> CurrentDirectionMetadata;
		public Property<Vector2> CurrentDirectionProperty;
		/// <summary>
		/// Reads and writes the CurrentDirection property value registered in InitializeProperties,
		/// whose default is (-1, 0).
		/// </summary>
		public Vector2 CurrentDirection
		{
			get { return CurrentDirectionProperty.Value; }
			set { CurrentDirectionProperty.Value = value; }
		}

		/// <summary>
		/// The handle to the player component, its cast component and its transform are cached
		/// together; the transform supplies playerPosition each frame.
		/// </summary>
		private ObjectHandle playerReferenceHandle;
		private ComponentBase playerReferenceComponent;
		public CTransform playerReferenceTransform;
		/// <summary>
		/// Counts failed and successful lookups for the player so the scene search is tried at most
		/// 1000 times before a reset.
		/// </summary>
		private int playerCheckCount;
		private bool statesInitialized;

		private StaggerState staggerState;
		private DeathState deathState;

		bool collisionConfigured = false;

		ObjectHandle<CTileMapLayer> layerReference;

		private bool dying;

		public override void InitializeProperties()
		{
			base.InitializeProperties();
			// The property must be created before GetProperty can bind its handle, so these two
			// calls keep this order.
			CurrentDirectionMetadata = CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, "", new Vector2(-1.0f, 0.0f));
			CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata, false);
			// Cleared so the next Update subscribes to the collider again.
			collisionConfigured = false;
		}

		/// <summary>
		/// Updated to include property bag initialization, right now.  Should be refactored
		/// for a more generic approach.
		/// </summary>
		public override void OnAdded(EntityBase Entity)
		{
			base.OnAdded(Entity);
			// Runs setup as soon as the entity is attached; if the bag is not there yet, Update
			// retries it.
			InitializePropertyBag();
		}

		private void InitializePropertyBag()
		{
			if (!propertyBagInitialized)
			{
				// Safe to assume component has a parent entity at this time?
				propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
				if (propBag == null)
				{
					// Leaves propertyBagInitialized false, so a later call from Update can repeat
					// the whole creation block.
					return;
				}

				// Each entry follows the same three steps: create it with a null or default value,
				// give it an editor label in FriendlyNameMapping, then fetch the typed handle that
				// the field keeps.
				propBag.Ref.CreateProperty(TEMPStateMonster4.PropertyBagNameWanderRightAnimation4, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
				propBag.Ref.FriendlyNameMapping[TEMPStateMonster4.PropertyBagNameWanderRightAnimation4] = "Wander Right";
				wanderRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster4.PropertyBagNameWanderRightAnimation4, false);

				propBag.Ref.CreateProperty(TEMPStateMonster4.PropertyBagNameWanderLeftAnimation4, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
				propBag.Ref.FriendlyNameMapping[TEMPStateMonster4.PropertyBagNameWanderLeftAnimation4] = "Wander Left";
				wanderLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster4.PropertyBagNameWanderLeftAnimation4, false);

				propBag.Ref.CreateProperty(TEMPStateMonster4.PropertyBagNameProjectileObject4, "", "", true, false, false, (ObjectHandle<PrefabWrapper>)null);
				propBag.Ref.FriendlyNameMapping[TEMPStateMonster4.PropertyBagNameProjectileObject4] = "Projectile       ";
				projectileObject = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(TEMPStateMonster4.PropertyBagNameProjectileObject4, false);

				propBag.Ref.CreateProperty(TEMPStateMonster4.PropertyBagNameShootAnimation4, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
				propBag.Ref.FriendlyNameMapping[TEMPStateMonster4.PropertyBagNameShootAnimation4] = "Drop Projectile";
				shootRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster4.PropertyBagNameShootAnimation4, false);

				propBag.Ref.CreateProperty(TEMPStateMonster4.PropertyBagNameStaggerRightAnimation4, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
				propBag.Ref.FriendlyNameMapping[TEMPStateMonster4.PropertyBagNameStaggerRightAnimation4] = "Stagger Right";
				staggerRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster4.PropertyBagNameStaggerRightAnimation4, false);

				propBag.Ref.CreateProperty(TEMPStateMonster4.PropertyBagNameStaggerLeftAnimation4, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
				propBag.Ref.FriendlyNameMapping[TEMPStateMonster4.PropertyBagNameStaggerLeftAnimation4] = "Stagger Left";
				staggerLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster4.PropertyBagNameStaggerLeftAnimation4, false);

				propBag.Ref.CreateProperty(TEMPStateMonster4.PropertyBagNameDeathRightAnimation4, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
				propBag.Ref.FriendlyNameMapping[TEMPStateMonster4.PropertyBagNameDeathRightAnimation4] = "Death Right";
				deathRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster4.PropertyBagNameDeathRightAnimation4, false);

				propBag.Ref.CreateProperty(TEMPStateMonster4.PropertyBagNameDeathLeftAnimation4, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
				propBag.Ref.FriendlyNameMapping[TEMPStateMonster4.PropertyBagNameDeathLeftAnimation4] = "Death Left";
				deathLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster4.PropertyBagNameDeathLeftAnimation4, false);

				propBag.Ref.CreateProperty(TEMPStateMonster4.PropertyBagNameScaleProperty4, "", "", true, false, false, 1.0f);
				propBag.Ref.FriendlyNameMapping[TEMPStateMonster4.PropertyBagNameScaleProperty4] = "Scale      ";
				// Puts the scale entry in the physics category of the property bag instead of the
				// default one.
				propBag.Ref.PropertyCategory[TEMPStateMonster4.PropertyBagNameScaleProperty4] = "CPropBagCategory_physics";
				scaleProperty = propBag.Ref.GetProperty<float>(TEMPStateMonster4.PropertyBagNameScaleProperty4, false);
			}

			//Set starting animation to the walking left one
			if (EntityHandle.Ref.GetComponent<CSpriteAnimator>() != null && wanderLeftAnimationProperty.Value != null && wanderLeftAnimationProperty.Value.ReferenceIsValid)
			{
				// The asset cache turns the referenced animation into a handle used as the
				// animator's default, which is then started right away.
				EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CaldaTra.Engine.Animation.SpriteAnimation>(wanderLeftAnimationProperty.Value.Ref);

				EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref.StartAnimation(EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation.Ref);
			}

			// Reached whenever the bag was found, so the animation and scale steps below also run
			// again on later calls.
			propertyBagInitialized = true;
			float scale = 1.0f;
			if (scaleProperty != null)
			{
				scale = scaleProperty.Value;
			}

			// For example, a stored scale of 0.05 becomes 0.1, while 2.0 is applied unchanged; Z
			// stays 1.0.
			if (scale < 0.1f)
			{
				scale = 0.1f;
			}

			EntityHandle.Ref.GetComponent<CTransform>().Ref.SetScale(new Vector3(scale, scale, 1.0f));

		}

		private void InitializeStates()
		{
		}

		/// <summary>
		/// This should be refactored into LoadComplete.  For now, can test physics by placing object in the level.
		/// 
		/// This was refactored out of Update before scaled transform, delta time calculations, etc
		/// </summary>
		public override void Update(GameTime time)
		{
			base.Update(time);

			// Until a property bag exists, Update returns here and none of the collision, player
			// or state logic runs.
			if (propBag == null)
			{
				InitializePropertyBag();

				if (propBag == null)
				{
					return;
				}
			}

			// If the entity has no collider yet, the flag stays false and the lookup repeats every
			// frame.
			if (!collisionConfigured)
			{
				var col = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;
				if (col != null)
				{
					col.EntityCollisionEvent += Col_EntityCollisionEvent;
					collisionConfigured = true;
				}

				cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);
			}

			if (layerReference == null)
			{
                // Cached once; this assumes the entity carries a CTileMapTile component.
                layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
			}


			// The search runs only while the handle is null and the counter is below 1000, once
			// per frame.
			if ((playerCheckCount < 1000))
			{
				if (playerReferenceHandle == null)
				{
					playerReferenceHandle = EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(StatePlayer));
					if (playerReferenceHandle != null)
					{
                        playerReferenceComponent = (ComponentBase)playerReferenceHandle.BaseRef;
						playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
					}
					// Incremented on each attempt, including the one that finds the player.
					playerCheckCount++;
				}
			}

			if (playerReferenceHandle != null)
			{
				// A null BaseRef means the player component is gone, so the branch below clears
				// the handle and resets the counter, giving the search a fresh budget of 1000
				// tries.
				if (playerReferenceHandle.BaseRef != null)
				{
					playerPosition = new Vector2(playerReferenceTransform.Position.X, playerReferenceTransform.Position.Y);

					if (!statesInitialized)
					{
						InitializeStates();
						var body = EntityHandle.Ref.GetComponent<CRigidBody>();
						// Sets a multiplier of -1 for force category 0 on this body, reversing
						// that category's forces; this runs on each frame where the player is
						// valid and statesInitialized is false.
						body.Ref.SetForceCategoryMultiplier(ForceCategories.ForceCategory0, -1.0f);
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
				// Overwrites the direction property with (0, -1) on every frame before the state
				// machine update, so states see that value rather than the (-1, 0) default.
				CurrentDirection = new Vector2(0, -1);
				StateMachine.Update(time);
			}
		}

		

		private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
			// The collision can arrive for an entity that has been removed, so the handle is
			// checked before any component lookup.
			if (EntityHandle != null && EntityHandle.Ref != null) {
                ObjectHandle<CProjectile> projectileReference = e.CollidedEntity.GetComponent<CProjectile>();
                if (projectileReference != null && projectileReference.ReferenceIsValid) {
                    // Only projectiles fired by the player that are not already dying count;
                    // because the projectile is then marked dying, each one triggers this branch
                    // at most once.
                    if (projectileReference.Ref.originatedFromPlayer && !projectileReference.Ref.dying)
					{
						//Colliding entity is the player's tongue
                        //get its current position
                        Vector3 tonguePosition = projectileReference.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                        //calculate a direction from the tongue end position 
                        //to this enemy and store it into a vector2
                        //using it as the knockback dir.
                        Vector2 vector = new Vector2(tonguePosition.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X,
                            tonguePosition.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                        // The vector points from this monster toward the projectile; an offset of
                        // (3, 4) normalizes to (0.6, 0.8).
                        vector.Normalize();
						//Mark tongue as dead or it will fly all the way it entered this monster.
						projectileReference.Ref.dying = true;

						// Damage comes from the projectile and is passed on with a knockback of 0.
						float damage = projectileReference.Ref.getDamage();

						//go to stagger state
                        GoToStaggerState(vector, damage, 0f);
                    }
                }
            }
        }

		/// <param name="contactDirection"></param>
		/// <param name="damage"></param>
		/// <param name="knockback"></param>
        public void GoToStaggerState(Vector2 contactDirection, float damage, float knockback)
		{
		}

		/// <summary>
		/// The system provider goes to the base class, and the default animation lookup in
		/// InitializePropertyBag reaches the asset cache through it.
		/// </summary>
		public TEMPStateMonster4(ISystemProvider systemProvider) : base(systemProvider)
		{

		}

		/// <summary>
		/// Sets the gameRunning flag to true on level start; LevelEnd sets it back to false.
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
