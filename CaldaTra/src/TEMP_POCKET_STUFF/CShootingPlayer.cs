/*
 * Drives a side-scrolling player from mapped buttons: each Update reads input, sets horizontal
 * velocity, handles limited air jumps, fires projectiles on a cooldown, picks the animation to
 * play, and ends the game on zero health or on falling below the tile layer. Tunable values are
 * properties in the entity's CPropertyBag. They are created once by InitializePropertyBag, which
 * runs from OnAdded or is retried from Update. A collision handler is hooked in the first Update
 * that finds a collider. It resets jump state on landing, applies enemy damage and knockback, and
 * handles stomps, pickups, keys, doors, spikes and the finish line. Update and the handler share
 * the jump, health and dying state, and the pickup dictionaries are handed to GameOver.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CaldaTra;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CaldaTra.TEMP_POCKET_STUFF
{
	public class CShootingPlayer : CScriptable
	{
		public const string PropertyBagNameMoveSpeed = "Player Move Speed";
		public const string PropertyBagNameRunningAnimation = "Player Run Animation";
		public const string PropertyBagNameRunningLeftAnimation = "Player Run Left Animation";
		public const string PropertyBagNameBulletObject = "Bullet Object";
        public const string PropertyBagNameJumpingAnimation = "Player Jump Animation";
		public const string PropertyBagNameIdleAnimation = "Player Idle Animation";
		public const string PropertyBagNameNumberOfAirJumps = "Player Air Jumps";
		public const string PropertyBagNameMonsterKnockback = "Monster Boost Height";
		public const string PropertyBagNameJumpHeight = "Player Jump Height";
		public const string PropertyBagNameShootAnimation = "Player Shoot Animation";
		public const string PropertyBagNameShootLeftAnimation = "CShootingPlayer ShootLeft Animation";
		public const string PropertyBagNamePlayerHealth = "Player Health";
		public const string PorpertyBagNamePlayerAttackSpeed = "CShootingPlayer Attack Speed";
		public const string PropertyBagNamePlayerAttackDamage = "CShootingPlayerAttackDamage";
        public const string PropertyBagNameDeathAnimation = "CShootingPlayer DeathAnimation";

        private ObjectHandle<C2DFollowingCamera> followingCamera;
		/// <summary>
		/// Only ever set to (1,0) or (-1,0). Update reads it to pick run and shoot animations, and
		/// shootBullet uses it for the spawn offset and the projectile's direction.
		/// </summary>
		private Vector2 facingDirection = new Vector2(1, 0);
		private float direction = 1;
		private ObjectHandle<CPropertyBag> propBag;

        private Property<float> moveSpeedProperty;
		private Property<ObjectHandle<SpriteAnimation>> runAnimationProperty;
		private Property<ObjectHandle<SpriteAnimation>> jumpAnimationProperty;
		private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
		private Property<ObjectHandle<SpriteAnimation>> shootAnimationProperty;
		private Property<ObjectHandle<SpriteAnimation>> shootLeftAnimationProperty;
		private Property<ObjectHandle<SpriteAnimation>> runLeftAnimationProperty;
		private Property<ObjectHandle<SpriteAnimation>> bulletObjectProperty;
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;
		private Property<float> bulletDamage;
		private Property<int> numberOfAirJumpsProperty;
		private Property<float> monsterKnockback;
		private Property<float> playerJumpHeight;
		private Property<float> playerHealth;

		/// <summary>
		/// A and B are latched on the frame they are pressed and cleared only when the action runs.
		/// A B press during the fire cooldown therefore stays pending and fires as soon as the
		/// cooldown ends. Left and Right are re-read from the held state every frame and cleared at
		/// the end of Update.
		/// </summary>
		private bool AInputPressed;
		private bool BInputPressed;
		private bool LeftInputPressed;
		private bool RightInputPressed;


		private bool noInput = true;
		private bool collisionConfigured;
		private bool hasKey;
		private bool propertyBagInitialized;
		/// <summary>
		/// Reset to 0 only when the collision handler sees a landing on the tile map from above. A
		/// jump is allowed while this is at most the air-jump count, so with 2 air jumps the player
		/// gets 3 jumps in total before landing.
		/// </summary>
		private int numberOfJumpsSinceLastGround;
		/// <summary>
		/// Set when a direction is released while airborne. Until the next landing it halves
		/// horizontal speed: with move speed 4, holding left gives X velocity -2 instead of -4.
		/// </summary>
		private bool releaseEventInAir;
		private bool moving;
		private bool attacking;
		private bool jumping;
		/// <summary>
		/// Milliseconds, on the same clock as timePassed. A shot is allowed only once timePassed is
		/// strictly greater than this value.
		/// </summary>
		private float nextFire;
		private Property<float> fireRate;
		private float timePassed;
		private float attackAnimationTimePassed;
		public bool dying;
		private double dyingtimepassed;

		private ObjectHandle<CTileMapLayer> layerReference;
		/// <summary>
		/// Both dictionaries are keyed by the SerializedAssetId of a collectable's twin prefab, so
		/// every instance of the same prefab counts under one key.
		/// </summary>
		private Dictionary<ulong, ObjectHandle<CCollectable>> allCollectables;
		private Dictionary<ulong, int> collectablesCollected;

		private List<EntityBase> bullets;

        public CShootingPlayer(ISystemProvider systemProvider)
			: base(systemProvider)
		{
			// Created here so they exist before any collision or GameOver call can read them.
			allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
			collectablesCollected = new Dictionary<ulong, int>();
			bullets = new List<EntityBase>();
		}

		public override void OnAdded(EntityBase Entity)
		{
			base.OnAdded(Entity);
			// If the entity has no CPropertyBag yet, this returns early and Update retries on each
			// frame until one appears.
			InitializePropertyBag();
		}

		private void InitializePropertyBag()
		{
			// The guard makes property creation happen once. The idle-animation setup below still
			// runs on every call.
			if (propertyBagInitialized == false)
			{
				propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
				if (propBag == null)
				{
					// Returns before propertyBagInitialized is set, so a later call can still
					// create the properties.
					return;
				}
				// Defaults: move speed 1, air jumps 0, knockback 1, jump height 6, health 1,
				// attack delay 1 second, damage 1. Animation slots start null and must be assigned
				// in the bag.
				propBag.Ref.CreateProperty<float>(PropertyBagNameMoveSpeed, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningAnimation, "", "", true, false, false, null);
				propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, "", "", true, false, false, null);
				propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootAnimation, "", "", true, false, false, null);
				propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootLeftAnimation, "", "", true, false, false, null);
				propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameBulletObject, "", "", true, false, false, null);
				propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<int>(PropertyBagNameNumberOfAirJumps, "", "", true, false, false, 0);
				propBag.Ref.CreateProperty<float>(PropertyBagNameMonsterKnockback, "", "", true, false, false, 1f);
				propBag.Ref.CreateProperty<float>(PropertyBagNameJumpHeight, "", "", true, false, false, 6f);
				propBag.Ref.CreateProperty<float>(PropertyBagNamePlayerHealth, "", "", true, false, false, 1f);
				propBag.Ref.CreateProperty<float>(PorpertyBagNamePlayerAttackSpeed, "", "", true, false, false, 1f);
				propBag.Ref.CreateProperty<float>(PropertyBagNamePlayerAttackDamage, "", "", true, false, false, 1f);
                
                // Display labels for the same keys; they do not change how the properties are
                // looked up.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningAnimation] = "Run Right      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningLeftAnimation] = "Run Left      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingAnimation] = "Jump Animation ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleAnimation] = "Idle Animation ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameShootAnimation] = "Shoot Right   ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameShootLeftAnimation] = "Shoot Left   ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameBulletObject] = "Bullet Object  ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveSpeed] = "Move Speed       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameNumberOfAirJumps] = "Number Air Jumps ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMonsterKnockback] = "Damage Knockback ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpHeight] = "Jump Height      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerHealth] = "Health           ";
                propBag.Ref.FriendlyNameMapping[PorpertyBagNamePlayerAttackSpeed] = "Attack Delay      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerAttackDamage] = "Attack Damage    ";


                // The cached Property objects are read and written throughout the class. Writes
                // such as health loss, upgrades and zeroing move speed go through these objects.
                moveSpeedProperty = propBag.Ref.GetProperty<float>(PropertyBagNameMoveSpeed, false);
                runAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningAnimation, false);
                runLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningLeftAnimation, false);
                jumpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingAnimation, false);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, false);
				shootAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootAnimation, false);
				shootLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootLeftAnimation, false);
				bulletObjectProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameBulletObject, false);
				deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, false);

				numberOfAirJumpsProperty = propBag.Ref.GetProperty<int>(PropertyBagNameNumberOfAirJumps, false);
				monsterKnockback = propBag.Ref.GetProperty<float>(PropertyBagNameMonsterKnockback, false);
				playerJumpHeight = propBag.Ref.GetProperty<float>(PropertyBagNameJumpHeight, false);
				playerHealth = propBag.Ref.GetProperty<float>(PropertyBagNamePlayerHealth, false);
				fireRate = propBag.Ref.GetProperty<float>(PorpertyBagNamePlayerAttackSpeed, false);
				bulletDamage = propBag.Ref.GetProperty<float>(PropertyBagNamePlayerAttackDamage, false);

				
			}
			propertyBagInitialized = true;

			CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

			// Idle becomes the animator's default only when an animator exists and the idle slot
			// holds a valid reference. The handle is obtained through the asset cache.
			if (animator != null && idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
			{
				animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
				animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
			}


		}

		public override void Update(GameTime time)
		{
			base.Update(time);
			// Milliseconds accumulated since the component started updating; used only for the
			// fire cooldown.
			timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
			IInputSystem inputSystem = systemProvider.GetSystem<IInputSystem>();
			if (inputSystem.Mapping.GetButton("PGDLeft").Status() == true)
			{
				LeftInputPressed = true;
				noInput = false;
			}

			if (inputSystem.Mapping.GetButton("PGDRight").Status() == true)
			{
				RightInputPressed = true;
				noInput = false;
			}

			// Release checks come after the held checks. A button released this frame therefore
			// ends up not pressed and stops the running state.
			if (inputSystem.Mapping.GetButton("PGDLeft").Released() == true)
			{
				LeftInputPressed = false;
				moving = false;
				if (jumping == true)
				{
					releaseEventInAir = true;
				}
			}

			if (inputSystem.Mapping.GetButton("PGDRight").Released() == true)
			{
				RightInputPressed = false;
				moving = false;
				if (jumping == true)
				{
					releaseEventInAir = true;
				}
			}

			if (inputSystem.Mapping.GetButton("PGDA").Pressed() == true)
			{
				AInputPressed = true;
				noInput = false;
			}

			if (inputSystem.Mapping.GetButton("PGDB").Pressed() == true)
			{
				BInputPressed = true;
				noInput = false;
			}

			// Recomputed from the held state each frame, so any held mapped button keeps this
			// false.
			if (inputSystem.Mapping.GetButton("PGDLeft").Status() == false
				&& inputSystem.Mapping.GetButton("PGDRight").Status() == false
				&& inputSystem.Mapping.GetButton("PGDA").Status() == false
				&& inputSystem.Mapping.GetButton("PGDB").Status() == false
				)
			{
				noInput = true;
			}

			// Subscription happens once: the flag is set only after a collider is found. Until
			// then, this check is retried every frame.
			if (collisionConfigured == false)
			{
				
				IComponentCollider cc = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;
				
				if (cc != null)
				{
					cc.EntityCollisionEvent += Col_EntityCollisionEvent;
					collisionConfigured = true;
				}
				cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);
			}
			// Without a property bag none of the cached properties exist, so the whole frame is
			// skipped, including movement and death checks.
			if (propBag == null)
			{
				InitializePropertyBag();
				if (propBag == null)
				{
					return;
				}
			}
			if (layerReference == null)
			{
				// Cached once from the entity's CTileMapTile and used for the fall-death check at
				// the end of Update.
				layerReference = EntityHandle.Ref.GetComponent<CaldaTra.Engine.Entities.CTileMapTile>().Ref.ParentLayer;
			}
			CRigidBody rigidBody = EntityHandle.Ref.GetComponent<CaldaTra.Engine.Entities.CRigidBody>().Ref;
			CSpriteAnimator spriteAnimator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

			if (followingCamera == null)
			{
				// Looked up until a camera is found. The camera is told to follow this entity's
				// transform only once, when it is first found.
				followingCamera = EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();
				if (followingCamera != null)
				{
					followingCamera.Ref.SetToFollow(EntityHandle.Ref.Transform.Ref);
				}
			}

			// Horizontal velocity is rebuilt from input every frame, so the player stops as soon
			// as no direction is held. Y and Z are kept so gravity and jumps carry over.
			rigidBody.Velocity = new Vector3(0, rigidBody.Velocity.Y, rigidBody.Velocity.Z);
			if (LeftInputPressed == true && dying == false)
			{//move left
				if (jumping == true)
				{
					if (releaseEventInAir == true)
					{
						rigidBody.Velocity += Vector3.Left * (moveSpeedProperty.Value / 2f);
					}
					else
					{
						rigidBody.Velocity += Vector3.Left * moveSpeedProperty.Value;
					}
				}
				else
				{
					rigidBody.Velocity += Vector3.Left * moveSpeedProperty.Value;
				}
				facingDirection = new Vector2(-1, 0);
				moving = true;
			}

			// Left and right are applied independently. Holding both adds -speed and +speed for a
			// net X of 0, yet leaves the player facing right with moving set.
			if (RightInputPressed == true && dying == false)
			{//move right
				if (jumping == true)
				{
					if (releaseEventInAir == true)
					{
						rigidBody.Velocity += Vector3.Right * (moveSpeedProperty.Value / 2f);
					}
					else
					{
						rigidBody.Velocity += Vector3.Right * moveSpeedProperty.Value;
					}
				}
				else
				{
					rigidBody.Velocity += Vector3.Right * moveSpeedProperty.Value;
				}
				facingDirection = new Vector2(1, 0);
				moving = true;

			}
			if (AInputPressed == true && dying == false)
			{
				// Marked as jumping even when the jump is refused. This keeps the ground run and
				// idle animations off until the next landing resets it.
				jumping = true;
				AInputPressed = false;
				if (numberOfJumpsSinceLastGround <= numberOfAirJumpsProperty.Value)
				{
					numberOfJumpsSinceLastGround++;
					// A count above 1 means this is an air jump. Air jumps pass a different second
					// argument to StartAnimation than the first jump from the ground does.
					if (numberOfJumpsSinceLastGround > 1)
					{
						spriteAnimator.StartAnimation(jumpAnimationProperty.Value.Ref, true, false, true, false, false);
					}
					else
					{
						spriteAnimator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true, false, false);
					}
					
					// The vertical velocity is replaced rather than added, so every jump and air
					// jump starts at the same upward speed whatever the current fall speed.
					rigidBody.Velocity = new Vector3(rigidBody.Velocity.X, playerJumpHeight.Value, rigidBody.Velocity.Z);
				}
			}
			if (BInputPressed == true && timePassed > nextFire && dying == false)
			{
				// The attack delay is stored in seconds. For example, a delay of 0.5 at timePassed
				// 1200 sets nextFire to 1700, and the next shot needs timePassed above 1700.
				nextFire = timePassed + (fireRate.Value * 1000);
				attacking = true;
				BInputPressed = false;
				// Restarts the attack timer for the animation below, so a new shot during an
				// attack extends the shooting animation.
				attackAnimationTimePassed = 0;
				var thisbullet = shootBullet();
				bullets.Add(thisbullet);
			}

			// While attacking, the shoot animation takes priority over run, jump and idle. It is
			// restarted every frame until the timer passes the current animation's length.
			if(attacking == true && dying == false)
			{
				attackAnimationTimePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
				if (facingDirection.X == 1)
				{
					spriteAnimator.StartAnimation(shootAnimationProperty.Value.Ref, false, false, true, false, false);
				}
				else if(facingDirection.X == -1)
				{
					// Facing left falls back to the right-facing shoot animation when no left one
					// is assigned.
					if (shootLeftAnimationProperty != null && shootLeftAnimationProperty.Value != null && shootLeftAnimationProperty.Value.Ref != null)
					{
						spriteAnimator.StartAnimation(shootLeftAnimationProperty.Value.Ref, false, false, true, false, false);
					}
					else
					{
						spriteAnimator.StartAnimation(shootAnimationProperty.Value.Ref, false, false, true, false, false);
					}

				}
				//is attacking
				if (attackAnimationTimePassed > (spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000))
				{
					spriteAnimator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
					attacking = false;
				}
			}
			else if(jumping == false)
			{
				if (moving == true && dying == false)
				{//move
					if (facingDirection == new Vector2(-1, 0))
					{//left
						spriteAnimator.StartAnimation(runLeftAnimationProperty.Value.Ref, false, true, false, false, false);
					}

					if (facingDirection == new Vector2(1, 0))
					{//right
						spriteAnimator.StartAnimation(runAnimationProperty.Value.Ref, false, true, false, false, false);
					}
				}
				else if(dying == false)
				{//is idle
					spriteAnimator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
				}

				
			}


			// Cleared so that next frame's movement depends only on that frame's held state.
			LeftInputPressed = false;
			RightInputPressed = false;

			// Health is checked after movement, so the frame in which health reaches 0 still
			// applies that frame's input.
			if (playerHealth.Value <= 0)
			{
				dying = true;
				// Writes 0 into the bag property, so the player stays unable to move even though
				// the input branches also check dying.
				moveSpeedProperty.Value = 0;
				if (deathAnimationProperty != null && deathAnimationProperty.Value != null && deathAnimationProperty.Value.Ref != null)
				{
					spriteAnimator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true, false, false);
				}
				
				// The game ends once the dying time exceeds the length of whatever animation is
				// current: the death animation if one is assigned, or else whatever was already
				// playing.
				dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                if (dyingtimepassed > spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000)
                {
					//game over fail
					var GameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CPlatformGameLifeCycle>() as ObjectHandle<CPlatformGameLifeCycle>;
					GameLifeCycle.Ref.GameOver("Killed in action", allCollectables, collectablesCollected);
				}
			}

			// Skipped when the layer's top and bottom bounds share the same Y, which means the
			// layer has no vertical extent to measure a bottom from.
			if (layerReference != null && layerReference.Ref.BoundsTopLeft.Y != layerReference.Ref.BoundsBottomRight.Y)
			{
				// The bottom bound is in tile units: it is scaled by the in-game tile size, then
				// moved into world space by the layer entity's transform. If the bottom maps to
				// world Y -20, falling below -25 ends the game.
				Vector3 lowestPoint = new Vector3(0, layerReference.Ref.BoundsBottomRight.Y, 0);
				lowestPoint *= new Vector3(layerReference.Ref.InGameTileSize.X, layerReference.Ref.InGameTileSize.Y, 1);
				lowestPoint = Vector3.Transform(lowestPoint, layerReference.Ref.EntityHandle.Ref.Transform.Ref.WorldTransformation);
				var buffer = 5f;

				if (EntityHandle.Ref.Transform.Ref.Position.Y < lowestPoint.Y - buffer)
				{
					var GameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CPlatformGameLifeCycle>() as ObjectHandle<CPlatformGameLifeCycle>;
					GameLifeCycle.Ref.GameOver("You fell to your death.", allCollectables, collectablesCollected);
				}
			}
		}

		/// <summary>
		/// Read when each projectile is built, so damage upgrades affect only shots fired after
		/// them.
		/// </summary>
		public float getDamage()
		{
			return this.bulletDamage.Value;
		}

		public float getHealth()
		{
			// Rounds up for display, so 2.25 remaining health shows as 3 and any positive fraction
			// shows as at least 1.
			return (float)System.Math.Ceiling(this.playerHealth.Value);
		}


		private EntityBase shootBullet()
		{
			var filePathSystem = systemProvider.GetSystem<IFilePathSystem>();
			var cacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();


			EntityBase projectile = new EntityBase("Projectile", systemProvider);
			projectile.AddComponent(new CTransform(systemProvider));
			// Spawns one unit ahead of the player in the facing direction, at the player's height,
			// with Z set to 0.
			projectile.Transform.Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X + facingDirection.X, EntityHandle.Ref.Transform.Ref.Position.Y, 0);

			CPropertyBag pb = new CPropertyBag(systemProvider);
			projectile.AddComponent(pb);

			CRigidBody rigidBody = new CRigidBody(3, 0f, systemProvider);
			projectile.AddComponent(rigidBody);

			// A 1x1 box centred on the projectile's position.
			CRectangleCollider collider = new CRectangleCollider(new Vector2(-.5f, +.5f), new Vector2(+.5f, -.5f), systemProvider);
			projectile.AddComponent(collider);

			// Add SpriteRender and SpriteAnimator:
			CSpriteAnimator spriteAnimat = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
			CPropertyBag propertyBagReferenced = EntityHandle.Ref.GetComponent<CPropertyBag>().Ref;
            // The bullet slot must hold an animation with at least one frame, because frame 0's
            // image is used for the renderer below.
            SpriteAnimation entityPosition = (propertyBagReferenced.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameBulletObject, false)).Value.Ref;
			CSpriteRender coinRender = new CSpriteRender(entityPosition.AnimationFrames[0].Ref.FrameImage.Ref, DrawCommandBase.BlendState.AlphaBlend, DrawCommandBase.DepthBuffer.DepthRead, systemProvider);
			CSpriteAnimator coinanimator = new CSpriteAnimator((propertyBagReferenced.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameBulletObject, false)).Value.Ref, systemProvider);

			projectile.AddComponent(coinRender);
			projectile.AddComponent(coinanimator);

			projectile.AddComponent(new CProjectile(systemProvider));
			// Direction and damage are copied onto the projectile at fire time. Turning around or
			// collecting upgrades later does not change a bullet already in flight.
			projectile.GetComponent<CProjectile>().Ref.CurrentDirection = facingDirection;
			projectile.GetComponent<CProjectile>().Ref.Damage = getDamage();

			// The projectile joins the scene through a handle from the asset cache, so the scene
			// updates it independently of this player.
			EntityHandle.Ref.ParentScene.Ref.AddEntity(cacheSystem.RequestHandleForAsset<EntityBase>(projectile));


			return projectile;
		}

		private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
		{
            try
            {
                CSpriteAnimator spriteAnimator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
                ObjectHandle<CTileMapCompositeCollider> tileMapComposite = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();


                //hit floor from top
                if (e.ContactInformation.ContactNormal.Y == 1 && dying == false)
                {//y up positive y, this is above oponent
                    ObjectHandle<CStompDoomba> stompDoomba = e.CollidedEntity.GetComponent<CStompDoomba>();
                    if (stompDoomba != null && stompDoomba.ReferenceIsValid == true)
                    {
                        // Each stomp lands a hit. Only the hit that brings health to 0 or below,
                        // on an enemy not already dying, subscribes to its death event and starts
                        // its death animation. Repeat contacts during that animation do not
                        // subscribe twice.
                        int health = stompDoomba.Ref.getHit();
                        if (health <= 0)
                        {
                            if (stompDoomba.Ref.dying == false)
                            {
                                stompDoomba.Ref.stompDoombaDeadEvent += Ref_stompDoombaDeadEvent;
                                stompDoomba.Ref.startDeathAnimation();
                            }

                        }

                        // The bounce keeps the horizontal velocity of the contact's first
                        // primitive and replaces the vertical velocity with the knockback value,
                        // launching the player upward.
                        Vector3 currentVelocity = e.ContactInformation.PrimA.RigidBody.Velocity;
                        currentVelocity = new Vector3(currentVelocity.X, monsterKnockback.Value, currentVelocity.Z);
                        EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = currentVelocity;
                        spriteAnimator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true, false, false);
                    }

                    // Only landing on the tile map resets the jump count and the halved air speed.
                    // Landing on an enemy does not, so stomps do not restore air jumps.
                    if (tileMapComposite != null && tileMapComposite.ReferenceIsValid == true)
                    {
                        numberOfJumpsSinceLastGround = 0;
                        releaseEventInAir = false;
                        jumping = false;
                    }
                }

                // Enemy damage applies whatever the contact direction, and is applied again on
                // each collision event with that entity.
                ObjectHandle<CDoombaBehavior> doombaBehavior = e.CollidedEntity.GetComponent<CDoombaBehavior>();
                if (doombaBehavior != null && doombaBehavior.ReferenceIsValid == true)
                {
                    float damage = doombaBehavior.Ref.getDamage();
                    playerHealth.Value = playerHealth.Value - damage;
                    //Gets hit,knock back                 
                    Vector3 currentVelocity = e.ContactInformation.PrimA.RigidBody.Velocity;
                    currentVelocity = new Vector3(currentVelocity.X, monsterKnockback.Value, currentVelocity.Z);
                    EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = currentVelocity;

                    if (dying == false)
                    {
                        spriteAnimator.StartAnimation(jumpAnimationProperty.Value.Ref, false, false, true, false, false);
                    }
                }

                //collectables
                ObjectHandle<CCollectable> collectable = e.CollidedEntity.GetComponent<CCollectable>();
                if (collectable != null && collectable.ReferenceIsValid == true)
                {
                    var scene = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;

                    // Counting uses the twin prefab's asset id rather than this instance's.
                    CCollectable twinreference = collectable.Ref.ParentTwinPrefabInstance.BaseRef as CCollectable;


                    // The dying check keeps a collectable from being counted again while its death
                    // animation plays. For example, touching two coins from the same prefab leaves
                    // collectablesCollected[id] at 2.
                    if (collectable.Ref.dying == false)
                    {
                        ulong assetid = twinreference.SerializedAssetId;
                        if (collectablesCollected.ContainsKey(assetid))
                        {
                            collectablesCollected[assetid] += 1;
                        }
                        else
                        {
                            collectablesCollected[assetid] = 1;
                        }

                        if (allCollectables.ContainsKey(assetid) == false)
                        {
                            // Stored only the first time an asset id is seen, so GameOver receives
                            // one handle per kind of collectable.
                            allCollectables[assetid] = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CCollectable>(twinreference);
                        }
                        collectable.Ref.startDeathAnimation();
                    }
                }

                //work with doors
                ObjectHandle<CDoorBehavior> doorBehavior = e.CollidedEntity.GetComponent<CDoorBehavior>();
                // Doors open only after a key has been picked up. Nothing in this class clears
                // hasKey afterward, so one key opens any later closed door.
                if (doorBehavior != null && doorBehavior.ReferenceIsValid == true && doorBehavior.Ref.open == false && hasKey == true)
                {
                    doorBehavior.Ref.openDoor();
                }

                //work with Key
                ObjectHandle<CKeyBehavior> keyBehavior = e.CollidedEntity.GetComponent<CKeyBehavior>();
                if (keyBehavior != null && keyBehavior.ReferenceIsValid == true && keyBehavior.Ref.dying == false)
                {
                    hasKey = true;
                    keyBehavior.Ref.startDeathAnimation();
                }

                //work with health upgrades
                ObjectHandle<CMaxHealthUpgrade> healthBehavior = e.CollidedEntity.GetComponent<CMaxHealthUpgrade>();
                // The upgrade's value is added to current health. Like the speed and damage
                // pickups below, each one is consumed by starting its death animation.
                if (healthBehavior != null && healthBehavior.ReferenceIsValid == true && healthBehavior.Ref.dying == false)
                {
                    playerHealth.Value += healthBehavior.Ref.healthValue.Value;
                    healthBehavior.Ref.startDeathAnimation();
                }

                //speed up player
                ObjectHandle<CSpeedUpgrade> moveBehavior = e.CollidedEntity.GetComponent<CSpeedUpgrade>();
                if (moveBehavior != null && moveBehavior.ReferenceIsValid == true && moveBehavior.Ref.dying == false)
                {
                    moveSpeedProperty.Value += moveBehavior.Ref.speedValue.Value;
                    moveBehavior.Ref.startDeathAnimation();
                }

                //work with damage powerups
                ObjectHandle<CDamagePowerup> damageBehavior = e.CollidedEntity.GetComponent<CDamagePowerup>();
                if (damageBehavior != null && damageBehavior.ReferenceIsValid == true && damageBehavior.Ref.dying == false)
                {
                    bulletDamage.Value += damageBehavior.Ref.damageValue.Value;
                    damageBehavior.Ref.startDeathAnimation();
                }


                //dying
                ObjectHandle<CSpike> spikeBehavior = e.CollidedEntity.GetComponent<CSpike>();
                if (spikeBehavior != null && spikeBehavior.ReferenceIsValid == true)
                {
                    var GameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CPlatformGameLifeCycle>() as ObjectHandle<CPlatformGameLifeCycle>;

                    GameLifeCycle.Ref.GameOver("You died...", allCollectables, collectablesCollected);
                }

                //finish line
                ObjectHandle<CFinishLine> lineBehavior = e.CollidedEntity.GetComponent<CFinishLine>();
                if (lineBehavior != null && lineBehavior.ReferenceIsValid == true)
                {
                    var GameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CPlatformGameLifeCycle>() as ObjectHandle<CPlatformGameLifeCycle>;

                    GameLifeCycle.Ref.GameOver("You didn't die...", allCollectables, collectablesCollected);
                }
            }
            catch(Exception)
            {
                // Logs which entity and contact primitives were involved, then rethrows, so the
                // exception still reaches the caller.
                var analyticsSystem = systemProvider.GetSystem<IAnalyticsSystem>();
                analyticsSystem.CrashLog("Collided with: " + (e.CollidedEntity?.ToString() ?? "null") + " A: " + (e.ContactInformation.PrimA?.ToString() ?? "null") + " B: " + (e.ContactInformation.PrimB?.ToString() ?? "null"));
                throw;
            }
		}

		public void Ref_stompDoombaDeadEvent(object sender, EventArgs e)
		{
			//get own references
			Scene ActiveScene = systemProvider.GetSystem<Engine.Systems.IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;
			// The sender is assumed to be the CStompDoomba that raised the event; it was
			// subscribed when its health reached 0.
			CStompDoomba stompDoomba = (CStompDoomba)sender;
			IAssetCacheSystem cacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();


			//remove component

			ObjectHandle<CStompDoomba> componentTochange = cacheSystem.RequestHandleForAsset<CStompDoomba>(stompDoomba);
			// Unsubscribed before removal so this handler cannot run twice for the same enemy. The
			// entity is then removed from the active scene and its component force-unloaded from
			// the asset cache.
			stompDoomba.stompDoombaDeadEvent -= Ref_stompDoombaDeadEvent;
			ActiveScene.RemoveEntity(componentTochange.Ref.EntityHandle);
			systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(stompDoomba);
		}
	}
}
