/*
 * Drives a fired projectile entity. It registers editable settings (speed, damage, life time,
 * throw force, animations, sounds) in the entity's CPropertyBag. Each Update then steers the rigid
 * body along CurrentDirection, picks the facing animation and removes the entity once its life
 * time runs out. A collision handler, hooked lazily in Update, puts the projectile into its dying
 * state on hitting a tile map, puzzle block or door, and for player-fired shots damages the known
 * monster components on the struck entity. While dying, the body is held still, the hit animation
 * and sound play, and the entity is removed after that animation's maximum duration.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using System;
using System.Reflection;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Audio;

namespace CaldaTra.TEMP_POCKET_STUFF
{
	/// <summary>
	/// Settings live in two places: the travel direction is a property of this component, while the
	/// rest go into the entity's CPropertyBag, where they get friendly names and tooltips.
	/// </summary>
	public class CProjectile : CScriptable
	{
		public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";
		private PropertyMetadata<Vector2> CurrentDirectionMetadata;
		private Property<Vector2> CurrentDirectionProperty;

        /// <summary>
        /// Both components scale the speed for straight shots, and an X of exactly -1 selects the
        /// left animation; the default set in InitializeProperties is (1, 0).
        /// </summary>
        public Vector2 CurrentDirection
        {
            get { return this.CurrentDirectionProperty.Value; }
            set { this.CurrentDirectionProperty.Value = value; }
        }

		/// <summary>
		/// Falls back to 1 before the property bag has been read, whereas getDamage reports 0 in
		/// the same case; the setter needs the bag to have been initialised.
		/// </summary>
		public float Damage
		{
			get
			{
				if (damage != null)
				{
					return damage.Value;
				}
				return 1f;
			}
			set { damage.Value = value; }
		}

		public const string PropertyNameVelocity = "Missile Speed";
		public const string PropertyNameMissileDamage = "Missile Damage";
		public const string PropertyNameLifeTime = "CProjectileMissile Life Time";
		public const string PropertyNameHitEffectAnimation = "CPropjectileHitAnimation";

		public const string PropertyBagNameDefaultAnimation = "ProjectileDefaultAnimation";
		public const string PropertyBagNameLeftAnimation = "ProjectileLeftAnimation";
		private Property<ObjectHandle<SpriteAnimation>> hitEffectAnimationProperty;
		private Property<ObjectHandle<SpriteAnimation>> defaultAnimationProperty;
		private Property<ObjectHandle<SpriteAnimation>> leftAnimationProperty;	

		/// <summary>
		/// Stays null until InitializePropertyBag runs; Update uses that null to tell whether setup
		/// still has to happen.
		/// </summary>
		ObjectHandle<CPropertyBag> propBag;

		private Property<float> velocity;
		private Property<float> damage;
		private Property<float> lifetime;
		/// <summary>
		/// Milliseconds since the first Update, compared against the life time setting multiplied
		/// by 1000.
		/// </summary>
		private float timeAlive = 0f;
        private bool hitSoundStarted = false;
        private bool shootSoundStarted = false;

        private const string PropertyNameShootSound = "CProjectileShootSoundProperty";
        private const string PropertyNameHitSound = "CProjectileHitSoundProperty";
        private Property<ObjectHandle<AudioClip>> shootSound;
        private Property<ObjectHandle<AudioClip>> hitSound;

		private const string PropertyNameProjectileDrop = "CProjectileDropSpeed";
		private Property<float> throwForceProperty;

		public CProjectile(ISystemProvider systemProvider) : base(systemProvider)
		{
		}

		public override void OnAdded(EntityBase Entity)
		{
			base.OnAdded(Entity);
			InitializePropertyBag();
		}

		public override void InitializeProperties()
		{
			base.InitializeProperties();

			CurrentDirectionMetadata = CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, String.Empty, new Vector2(1f, 0f));
			CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata);

			collisionRegistered = false;
		}

		bool propertyBagInitialized = false;
		/// <summary>
		/// Can be called more than once: the flag limits property creation and lookup to the first
		/// call, while the transform lookup, default-animation start and damage clamp repeat on
		/// every call.
		/// </summary>
		public void InitializePropertyBag()
		{
			if (!propertyBagInitialized)
			{
				this.propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

				// Defaults: speed 8, damage 1 and life time 1 second.
				this.propBag.Ref.CreateProperty<float>(PropertyNameVelocity, "", "", true, false, false, 8f);
				this.propBag.Ref.CreateProperty<float>(PropertyNameMissileDamage, "", "", true, false, false, 1f);
				this.propBag.Ref.CreateProperty<float>(PropertyNameLifeTime, "", "", true, false, false, 1f);
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation);
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameLeftAnimation);
				this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameHitEffectAnimation);
				this.propBag.Ref.FriendlyNameMapping[PropertyNameVelocity] = "Speed      ";
				this.propBag.Ref.FriendlyNameMapping[PropertyNameMissileDamage] = "Damage     ";
				this.propBag.Ref.FriendlyNameMapping[PropertyNameLifeTime] = "Life Time     ";
				this.propBag.Ref.FriendlyNameMapping[PropertyNameHitEffectAnimation] = "Hit Animation";
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameDefaultAnimation] = "Move Right";
				this.propBag.Ref.FriendlyNameMapping[PropertyBagNameLeftAnimation] = "Move Left";

				this.propBag.Ref.ToolTipMapping[PropertyNameVelocity] = "This is how fast the projectile will move.";
				this.propBag.Ref.ToolTipMapping[PropertyNameMissileDamage] = "This is how much damage the projectile will do to whatever it hits.";
				this.propBag.Ref.ToolTipMapping[PropertyNameLifeTime] = "This is how many seconds the projectile will fly through the air" +
					" before it disappears.";

				// The cached Property objects are read through .Value on each Update rather than
				// copied, except throw force, which is copied once when the rigid body is found.
				this.velocity = this.propBag.Ref.GetProperty<float>(PropertyNameVelocity);
				this.damage = this.propBag.Ref.GetProperty<float>(PropertyNameMissileDamage);
				this.lifetime = this.propBag.Ref.GetProperty<float>(PropertyNameLifeTime);
				this.hitEffectAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameHitEffectAnimation);
				this.defaultAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation);
				this.leftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameLeftAnimation);

                //create & retrieve shoot/hit sound
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameShootSound);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameHitSound);
                propBag.Ref.FriendlyNameMapping[PropertyNameShootSound] = "Shoot      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameHitSound] = "Hit        ";
                this.shootSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameShootSound);
                this.hitSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameHitSound);

				// Created without a default; the tooltip describes 0 as a straight-line shot,
				// which Update implements by keeping ForceCategory0 off and setting both velocity
				// components itself.
				this.propBag.Ref.CreateProperty<float>(PropertyNameProjectileDrop);
				this.propBag.Ref.FriendlyNameMapping[PropertyNameProjectileDrop] = "Throw Force";

				this.propBag.Ref.ToolTipMapping[PropertyNameProjectileDrop] = "This is how high the projectile will go when the player shoots it. If it is 0 then the" +
					" projectile will go in a strait line.";

				this.throwForceProperty = this.propBag.Ref.GetProperty<float>(PropertyNameProjectileDrop);

				this.propBag.Ref.PropertyCategory[PropertyNameProjectileDrop] = "CPropBagCategory_physics";
			}
			transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;

			propertyBagInitialized = true;
			// Runs only once Update has fetched the animator; it starts the animator's own
			// DefaultAnimation, while the bag's default animation only serves as the gate.
			if (animator != null && defaultAnimationProperty.Value != null && defaultAnimationProperty.Value.ReferenceIsValid)
			{
				animator.StartAnimation(animator.DefaultAnimation.Ref);
			}

			//if the damage hasn't been set yet or is set to 0
			if (damage.Value < 1)
			{
				// Any value below 1, such as 0.5 or 0, is raised to 1, so right after this the
				// integer casts in the collision handler give at least 1.
				damage.Value = 1;
			}
		}

		/// <summary>
		/// Unlike the Damage property, reports 0 when the bag has not been read.
		/// </summary>
		public float getDamage()
		{
			if (damage != null)
			{
				return damage.Value;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Only player-fired projectiles damage monsters; others still die on tile maps, blocks and
		/// doors.
		/// </summary>
		public bool originatedFromPlayer { get; set; }

		bool collisionRegistered = false;
		ObjectHandle<CRigidBody> rigidBody;
		CSpriteAnimator animator;
		float throwForce;
		CTransform transform;
		/// <summary>
		/// Set by the collision handler; once true, movement stops being driven, the hit animation
		/// takes over and later collision events deal no damage.
		/// </summary>
		public bool dying = false;
		double dyingtimepassed = 0;
		bool initialThorwApplied = false;

		private bool wallHit = false;
		private bool monsterHit = false;

		public override void Update(GameTime time)
		{
			base.Update(time);

			if (!collisionRegistered)
			{
				// The collider is looked up by interface type, so any IComponentCollider works;
				// until one is found, the lookup and the log call below repeat every frame.
				var collider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));

				if (collider != null && collider.ReferenceIsValid)
				{
					var Realcollider = collider.BaseRef as IComponentCollider;
					Realcollider.EntityCollisionEvent += RealCol_EntityCollisionEvent;
					collisionRegistered = true;
				}
                cb.LogCritical("Projectile {0}", EntityHandle.Ref.SerializedAssetId);

			}

			// propBag is only null when OnAdded has not initialised it. The shoot sound is played
			// once after this check, whichever path set up the bag.
			if (this.propBag == null)
			{
				InitializePropertyBag();

				if(this.propBag == null)
				{
					return;
				}
			}

            // The started flag is set before playing so the shoot sound fires once per projectile
            // even though this check runs every frame.
            if (!this.shootSoundStarted && this.shootSound != null && this.shootSound.Value != null && this.shootSound.Value.ReferenceIsValid)
            {
                this.shootSoundStarted = true;
                this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(this.shootSound.Value.Ref);
            }


			if (animator == null)
			{
				animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
			}

			// Once assigned, the handle is no longer null, so this block runs only once; throw
			// force is read only here, so later edits to it do not affect a projectile already in
			// flight.
			if (rigidBody == null)
			{
				rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
				//disable world gravity
				rigidBody.Ref.ForcesThatAffectThis &= ~ForceCategories.ForceCategory0;

                if (throwForceProperty != null)
				{
					throwForce = throwForceProperty.Value;
				}
				else
				{
					throwForce = 0;
				}

				// ForceCategory0 was just cleared above; a nonzero throw force turns it back on so
				// the physics can change the vertical velocity into an arc.
				if(throwForce == 0)
				{
					rigidBody.Ref.ForcesThatAffectThis &= ~ForceCategories.ForceCategory0;
				}
				else
				{
					rigidBody.Ref.ForcesThatAffectThis |= ForceCategories.ForceCategory0;
				}
			}
				
			if (rigidBody != null && rigidBody.ReferenceIsValid && !dying)
			{
				if (throwForce != 0)
				{
					// Example: speed 8, direction X 1 and throw force 5 give (8, 5, 0) on the
					// first frame; afterwards only X is rewritten and Y is left to the physics.
					if (!initialThorwApplied)
					{
						initialThorwApplied = true;
						rigidBody.Ref.Velocity = new Vector3(CurrentDirection.X * this.velocity.Value, throwForce, 0);
					}
					else
					{
						rigidBody.Ref.Velocity = new Vector3(CurrentDirection.X * this.velocity.Value, rigidBody.Ref.Velocity.Y, 0);
					}
				}
				else
				{
					// Straight shot: direction (0.6, 0.8) at speed 8 gives (4.8, 6.4, 0),
					// rewritten every frame regardless of other forces on the body.
					rigidBody.Ref.Velocity = new Vector3(CurrentDirection.X * this.velocity.Value, CurrentDirection.Y * this.velocity.Value, 0);
				}
			}

			//dealing with the animator
			if (CurrentDirection.X == -1 && !dying)
			{
				if (leftAnimationProperty != null && leftAnimationProperty.Value != null && leftAnimationProperty.Value.Ref != null)
				{
					animator.StartAnimation(leftAnimationProperty.Value.Ref);
				}
			}
			else
			{
				if (!dying)
				{
					if (defaultAnimationProperty != null && defaultAnimationProperty.Value != null && defaultAnimationProperty.Value.Ref != null)
					{
						animator.StartAnimation(defaultAnimationProperty.Value.Ref);
					}
				}
			}

			//removes the projectile
			if(timeAlive > this.lifetime.Value * 1000)
			{
				EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
				systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
			}

			timeAlive += (float)time.ElapsedGameTime.TotalMilliseconds;

			if (dying)
			{
				// Zeroing every frame keeps the body still while the hit animation plays.
				rigidBody.Ref.Velocity = new Vector3(0f, 0f, 0f);
				if (hitEffectAnimationProperty != null && hitEffectAnimationProperty.Value != null && hitEffectAnimationProperty.Value.Ref != null)
				{
					// The hit sound is nested inside the animation check, so with no hit animation
					// assigned no hit sound plays.
					animator.StartAnimation(hitEffectAnimationProperty.Value.Ref, false);

					if (this.hitSound != null && this.hitSound.Value != null && this.hitSound.Value.ReferenceIsValid && !this.hitSoundStarted)
					{
						this.hitSoundStarted = true;
						this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(this.hitSound.Value.Ref);
					}
				}

				dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

				// MaxDuration is scaled by 1000 to match the millisecond counter, so 0.4 gives
				// removal after 400 ms of dying; the value comes from whichever animation the
				// animator currently plays.
				if(dyingtimepassed > (animator.CurrentAnimation.Ref.MaxDuration * 1000) && EntityHandle.Ref != null)
				{
					EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
					systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
				}
			}
		}

		public float getTimeAlive()
		{
			return timeAlive;
		}

		/// <summary>
		/// Milliseconds; 5000 is returned before the property bag exists.
		/// </summary>
		public float getLifeTime()
		{
			if (propBag != null)
			{
				return this.lifetime.Value * 1000;
			}
			else
			{
				return 5000;
			}
		}

		public bool checkHitWall()
		{
			return wallHit;
		}

		public bool checkHitMonster()
		{
			return monsterHit;
		}

		/// <summary>
		/// Raised by the entity's collider. Tile maps, puzzle blocks and doors end the projectile
		/// for any owner; the monster checks follow and are skipped once dying is true, so a
		/// projectile that hit something in an earlier event deals no more damage.
		/// </summary>
		private void RealCol_EntityCollisionEvent(object sender, Engine.Physics.EntityCollisionEventArgs e)
		{
			var collisionTileMap = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
			if (collisionTileMap != null && collisionTileMap.ReferenceIsValid)
			{
				dying = true;
			}

            var blocks = e.CollidedEntity.GetComponent<CPuzzleBlockBehavior>();
            if (blocks != null && blocks.ReferenceIsValid)
            {
                dying = true;
            }

            var doors = e.CollidedEntity.GetComponent<CDoorBehavior>();
            if (doors != null && doors.ReferenceIsValid)
            {
                dying = true;
            }

			// Within one event each matching monster component on the struck entity is handled,
			// since the checks below do not test dying again.
			if (!dying && originatedFromPlayer)
				{
					var Doomba = e.CollidedEntity.GetComponent<CDoombaBehavior>();

					if (Doomba != null && Doomba.ReferenceIsValid)
					{
						dying = true;
						// getHit receives the damage truncated to an int, so 2.7 becomes 2, plus
						// the contact normal's X; the death animation starts only when health is 0
						// or below and the monster is not already dying.
						int health = Doomba.Ref.getHit((int)damage.Value, e.ContactInformation.ContactNormal.X);
						if (health <= 0 && Doomba.Ref.dying == false)
						{
							Doomba.Ref.startDeathAnimation();
						}
					}

					var boss = e.CollidedEntity.GetComponent<CBossMonster>();

					if (boss != null && boss.ReferenceIsValid)
					{
						dying = true;
						var health = boss.Ref.getHit((int)damage.Value, e.ContactInformation.ContactNormal.X);
						if (health <= 0 && boss.Ref.dying == false)
						{
							boss.Ref.startDeathAnimation();
						}
					}

					var flyMonster = e.CollidedEntity.GetComponent<CFlyingMonster>();

					if (flyMonster != null && flyMonster.ReferenceIsValid)
					{
						dying = true;
						// This getHit takes no damage value, so the projectile's damage setting
						// does not change how hard this monster is hit.
						var health = flyMonster.Ref.getHit();
						if (health <= 0 && flyMonster.Ref.dying == false)
						{
							flyMonster.Ref.startDeathAnimation();
						}
					}

					var fightingMonster = e.CollidedEntity.GetComponent<CFightingMonster>();

					if (fightingMonster != null && fightingMonster.ReferenceIsValid)
					{
						dying = true;
						var health = fightingMonster.Ref.getHit((int)damage.Value, e.ContactInformation.ContactNormal.X);
						if (health <= 0 && fightingMonster.Ref.dying == false)
						{
							fightingMonster.Ref.startDeathAnimation();
						}
					}

					var stompDoomba = e.CollidedEntity.GetComponent<CStompDoomba>();

					if (stompDoomba != null && stompDoomba.ReferenceIsValid)
					{
						dying = true;
						// As with the flying monster, getHit takes no damage value here.
						int health = stompDoomba.Ref.getHit();
						if (health <= 0 && stompDoomba.Ref.dying == false)
						{
							stompDoomba.Ref.startDeathAnimation();
						}
					}

					var sideScrollingMonster = e.CollidedEntity.GetComponent<CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.StateMonster>();
					if (sideScrollingMonster != null && sideScrollingMonster.ReferenceIsValid)
					{
						dying = true;
						// Receives the float damage without truncation, and no health or death
						// check is made here.
						sideScrollingMonster.Ref.TakeDamage(damage.Value);
					}

					var towerMonster = e.CollidedEntity.GetComponent<CTowerDefenseMonster>();
					if (towerMonster != null && towerMonster.ReferenceIsValid)
					{
						dying = true;
						// Receives the float damage untruncated; the returned health still decides
						// whether the death animation starts.
						int health = towerMonster.Ref.getHit(damage.Value);
						if (health <= 0 && !towerMonster.Ref.dying)
						{
							towerMonster.Ref.startDeathAnimation();
						}
					}

					var topDownMonster = e.CollidedEntity.GetComponent<CTopDownMonster>();
					if (topDownMonster != null && topDownMonster.ReferenceIsValid)
					{
						dying = true;
						// Gets the whole contact normal rather than only its X component, and no
						// death check follows.
						topDownMonster.Ref.getHit((int)damage.Value, e.ContactInformation.ContactNormal);
					}

					var rpgMonster = e.CollidedEntity.GetComponent<TopDownRPGMonster>();

					if (rpgMonster != null && rpgMonster.ReferenceIsValid)
					{
						dying = true;
						int health = rpgMonster.Ref.getHit(damage.Value);
						if (health <= 0 && rpgMonster.Ref.dying == false)
						{
							rpgMonster.Ref.startDeathAnimation();
						}
					}

					var flyingMonster = e.CollidedEntity.GetComponent<CFlyingSlamMonster>();

					if (flyingMonster != null && flyingMonster.ReferenceIsValid)
					{
						// Only ends the projectile; nothing is passed to this monster type.
						dying = true;
					}
				}
		}
	}
}
