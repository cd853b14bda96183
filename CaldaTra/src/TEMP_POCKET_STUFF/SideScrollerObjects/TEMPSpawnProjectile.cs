/*
 * Drives a spawned projectile as a scriptable component. It registers the projectile's tuning
 * values (speed, damage, lifetime, throw force, animations, sounds and a prefab to spawn) in the
 * entity's CPropertyBag. Each Update it pushes velocity into the rigid body, picks the left or
 * right animation from CurrentDirection, and counts elapsed milliseconds against the lifetime. A
 * collision handler, subscribed on a later Update, sets dying when the other entity carries one of
 * the listed monster, terrain, puzzle or player components, and damages monsters along the way.
 * While dying, Update stops the body and plays the hit animation and sound. After that animation's
 * MaxDuration it removes the entity, optionally spawning the prefab first.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Referencing;

using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Physics;
namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    public class TEMPSpawnProjectile : CScriptable
    {
        /// <summary>
        /// Key for the direction property; InitializeProperties registers it with a default of (1,
        /// 0), so a projectile with no direction set moves right.
        /// </summary>
        public const string PropertyNameCurrentDirection = "Spawn Projectile CurrentDirection";
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        private Property<Vector2> CurrentDirectionProperty;

        /// <summary>
        /// Update multiplies X, and also Y when the throw force is zero, by the speed property.
        /// Only an X of exactly -1 selects the left animation.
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

        /// <summary>
        /// Stays null until InitializePropertyBag runs; Update treats null as "not yet initialized"
        /// and retries the setup.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;

        //runtime data
        public const string PropertyNameSpawnProjectileVelocity = "Spawn Projectile Missile Speed";
        /// <summary>
        /// Each of these strings is used as the storage key in the bag and also as the key into its
        /// FriendlyNameMapping and ToolTipMapping tables.
        /// </summary>
        public const string PropertyNameSpawnProjectileMissileDamage = "Spawn Projectile Missile Damage";
        public const string PropertyNameSpawnProjectileLifeTime = "Spawn Projectile Life Time";

        public const string PropertyNameSpawnProjectileHitEffectAnimation = "Spawn Projectile HitAnimation";
        public const string PropertyBagNameSpawnProjectileDefaultAnimation = "Spawn Projectile DefaultAnimation";
        public const string PropertyBagNameProjectileSpawnLeftAnimation = "Spawn Projectile LeftAnimation";

        /// <summary>
        /// Cached property objects, filled in InitializePropertyBag, so Update reads values without
        /// looking up keys each frame.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> hitEffectAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> defaultAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> leftAnimationProperty;
        private Property<float> velocity;
        private Property<float> damage;
        /// <summary>
        /// Lifetime is in seconds, while timeAlive is in milliseconds, so every comparison
        /// multiplies this value by 1000.
        /// </summary>
        private Property<float> lifetime;

        /// <summary>
        /// Returns 1 before the bag is initialized, whereas getDamage returns 0 in that case; the
        /// setter needs damage to be assigned already.
        /// </summary>
        public float Damage
        {
            get
            {
                if (damage != null)
                {
                    return damage.Value;
                }
                else
                {
                    return 1.0f;
                }
            }
            set
            {
                damage.Value = value;
            }
        }

        /// <summary>
        /// Accumulated in milliseconds at the end of each Update, after the lifetime check.
        /// </summary>
        private float timeAlive;
        /// <summary>
        /// Keeps the hit sound to a single play, although the dying branch runs on every frame
        /// until removal.
        /// </summary>
        private bool hitSoundStarted = false;
        /// <summary>
        /// When false, touching any of the player components listed in the collision handler also
        /// ends the projectile.
        /// </summary>
        public bool originatedFromPlayer { get; set; }

        private const string PropertyNameShootSound = "Spawn Projectile ShootSoundProperty";
        private const string PropertyNameHitSound = "Spawn Projectile HitSoundProperty";
        private Property<ObjectHandle<AudioClip>> shootSound;
        private Property<ObjectHandle<AudioClip>> hitSound;

        public const string propertyNameProjectileLootProperty = "Spawn Projectile";
        private Property<ObjectHandle<PrefabWrapper>> lootToDrop;

        private const string PropertyNameProjectileDrop = "Spawn Projectile DropSpeed";
        private Property<float> throwForceProperty;
        /// <summary>
        /// Set by the collision handler; once true, Update stops setting velocity and direction
        /// animations, and further collisions are ignored.
        /// </summary>
        public bool dying = false;
        /// <summary>
        /// Milliseconds spent dying, compared against the current animation's MaxDuration in
        /// milliseconds.
        /// </summary>
        private double dyingtimepassed = 0;
        private bool wallHit;
        private bool monsterHit;

        public TEMPSpawnProjectile(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// Becomes true only after the collider event is subscribed; InitializeProperties resets
        /// it, so the next Update looks the collider up again.
        /// </summary>
        bool collisionRegistered = false;

        /// <summary>
        /// base.OnAdded runs first because InitializePropertyBag dereferences EntityHandle to find
        /// the property bag and transform.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // CreateProperty returns the metadata, which GetProperty then turns into the live
            // Vector2 property behind CurrentDirection.
            CurrentDirectionMetadata = CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(1, 0));

            CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata);

            collisionRegistered = false;
        }

        /// <summary>
        /// Guards only the property creation block; the transform lookup, animation start and
        /// damage clamp below still run on every call.
        /// </summary>
        bool propertyBagInitialized = false;
        public void InitializePropertyBag()
        {

            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Defaults: speed 8, damage 1, lifetime 1 second, and all three animation handles
                // null until set in the bag.
                propBag.Ref.CreateProperty<float>(PropertyNameSpawnProjectileVelocity, "", "", true, false, false, 8.0f);
                propBag.Ref.CreateProperty<float>(PropertyNameSpawnProjectileMissileDamage, "", "", true, false, false, 1.0f);
                propBag.Ref.CreateProperty<float>(PropertyNameSpawnProjectileLifeTime, "", "", true, false, false, 1.0f);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameSpawnProjectileDefaultAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameProjectileSpawnLeftAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameSpawnProjectileHitEffectAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);

                // The trailing spaces in these display names are part of the strings stored in the
                // mapping.
                propBag.Ref.FriendlyNameMapping[PropertyNameSpawnProjectileVelocity] = "Speed      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameSpawnProjectileMissileDamage] = "Damage     ";
                propBag.Ref.FriendlyNameMapping[PropertyNameSpawnProjectileLifeTime] = "Life Time     ";
                propBag.Ref.FriendlyNameMapping[PropertyNameSpawnProjectileHitEffectAnimation] = "Hit Animation";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameSpawnProjectileDefaultAnimation] = "Move Right";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameProjectileSpawnLeftAnimation] = "Move Left";

                propBag.Ref.ToolTipMapping[PropertyNameSpawnProjectileVelocity] = "This is how fast the projectile will move.";
                propBag.Ref.ToolTipMapping[PropertyNameSpawnProjectileMissileDamage] = "This is how much damage the projectile will do to whatever it hits.";
                propBag.Ref.ToolTipMapping[PropertyNameSpawnProjectileLifeTime] = "This is how many seconds the projectile will fly through the air before it disappears.";

                velocity = propBag.Ref.GetProperty<float>(PropertyNameSpawnProjectileVelocity);
                damage = propBag.Ref.GetProperty<float>(PropertyNameSpawnProjectileMissileDamage);

                lifetime = propBag.Ref.GetProperty<float>(PropertyNameSpawnProjectileLifeTime);
                hitEffectAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameSpawnProjectileHitEffectAnimation);
                defaultAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameSpawnProjectileDefaultAnimation);
                leftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameProjectileSpawnLeftAnimation);

                // Sound properties are created and read after the animation block; both default to
                // a null handle, which later checks treat as "no sound".
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameShootSound, "", "", true, false, false, (ObjectHandle<AudioClip>)null);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameHitSound, "", "", true, false, false, (ObjectHandle<AudioClip>)null);
                propBag.Ref.FriendlyNameMapping[PropertyNameShootSound] = "Shoot      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameHitSound] = "Hit        ";
                shootSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameShootSound);
                hitSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameHitSound);

                // A default of 0 makes Update keep ForceCategory0 off, so the projectile flies
                // straight as the tooltip says.
                propBag.Ref.CreateProperty<float>(PropertyNameProjectileDrop, "", "", true, false, false, 0.0f);
                propBag.Ref.FriendlyNameMapping[PropertyNameProjectileDrop] = "Throw Force";
                propBag.Ref.ToolTipMapping[PropertyNameProjectileDrop] = "This is how high the projectile will go when the player shoots it. If it is 0 then the projectile will go in a strait line.";
                throwForceProperty = propBag.Ref.GetProperty<float>(PropertyNameProjectileDrop);

                // Assigns this property to the physics category, unlike the others, which get no
                // category here.
                propBag.Ref.PropertyCategory[PropertyNameProjectileDrop] = "CPropBagCategory_physics";

                // The prefab chosen here is spawned by dropLoot when the projectile expires or
                // finishes its hit animation.
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(propertyNameProjectileLootProperty, "", "", true, false, false, (ObjectHandle<PrefabWrapper>)null);
                propBag.Ref.FriendlyNameMapping[propertyNameProjectileLootProperty] = "Spawn";
                lootToDrop = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(propertyNameProjectileLootProperty);
            }

            // Looked up on every call, outside the guard, so a repeated call refreshes the cached
            // transform.
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;

            propertyBagInitialized = true;

            // animator is assigned only in Update, so during the call from OnAdded it is normally
            // null and nothing starts here. When it runs, it starts the animator's own
            // DefaultAnimation rather than the property's value.
            if (animator != null && defaultAnimationProperty.Value != null && defaultAnimationProperty.Value.ReferenceIsValid)
            {
                animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
            }

            // Clamps damage to at least 1; for example 0.5 becomes 1. Values such as 1.9 stay as
            // they are but are truncated to 1 wherever the handler casts them to int.
            if (damage.Value < 1)
            {
                damage.Value = 1;
            }
        }

        /// <summary>
        /// Returns 0 when the bag was never initialized.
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
        /// Stays null until the first Update; that null check also serves as the one-time trigger
        /// for the gravity setup.
        /// </summary>
        private ObjectHandle<CRigidBody> rigidBody;
        private CSpriteAnimator animator;
        private float throwForce = 0;
        private CTransform transform;
        /// <summary>
        /// Ensures the throw force sets the vertical velocity only on the first moving frame.
        /// </summary>
        private bool initialThorwApplied = false;
        public override void Update(GameTime time)
        {
            base.Update(time);

            // Repeats every frame until a valid collider is found. The log call sits inside this
            // block, so it fires on each of those frames, including the one that subscribes.
            if (!collisionRegistered)
            {
                /*dangerous but concise*/
                ObjectHandle collider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (collider != null && collider.ReferenceIsValid)
                {
                    // The lookup searched by IComponentCollider, so the base reference is cast
                    // back to that interface to reach its event.
                    IComponentCollider realCollider = collider.BaseRef as IComponentCollider;
                    realCollider.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
                cb.LogCritical("Projectile {0}", EntityHandle.Ref.SerializedAssetId);
            }

            // Recovers when OnAdded did not set up the bag. If it is still null, the frame is
            // abandoned. The shoot sound is played only on this path.
            if (propBag == null)
            {
                //should NEVER EVER happen
                InitializePropertyBag();
                if(propBag == null)
                {
                    return;
                }
                if (shootSound != null && shootSound.Value != null && shootSound.Value.ReferenceIsValid)
                {
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(shootSound.Value.Ref);
                }
            }

            if (animator == null)
            {
                animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            }

            // One-time physics setup. ForceCategory0 is cleared and then turned back on only when
            // the throw force is non-zero. throwForce is copied once here, so later edits to the
            // property do not apply to this projectile.
            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
                rigidBody.Ref.ForcesThatAffectThis &= (~ForceCategories.ForceCategory0);

                if (throwForceProperty != null)
                {
                    throwForce = throwForceProperty.Value;
                }
                else
                {
                    throwForce = 0;
                }
                if (throwForce == 0)
                {
                    rigidBody.Ref.ForcesThatAffectThis &= (~ForceCategories.ForceCategory0);
                }
                else
                {
                    rigidBody.Ref.ForcesThatAffectThis |= (ForceCategories.ForceCategory0);
                }
            }

            // With a throw force, X is always direction.X times speed. The first frame sets Y to
            // the throw force, and later frames keep the body's own Y so ForceCategory0 can bend
            // the arc. For example, direction (-1,0), speed 8 and force 5 give (-8,5,0). Without a
            // throw force both axes are scaled: (0.6,0.8) at speed 8 gives (4.8,6.4,0).
            if (rigidBody != null && rigidBody.ReferenceIsValid && !dying)
            {
                if (throwForce != 0)
                {
                    if (!initialThorwApplied)
                    {
                        initialThorwApplied = true;
                        rigidBody.Ref.Velocity = new Vector3((CurrentDirection.X) * velocity.Value, throwForce, 0);
                    }
                    else
                    {
                        rigidBody.Ref.Velocity = new Vector3((CurrentDirection.X) * velocity.Value, rigidBody.Ref.Velocity.Y, 0);
                    }
                }
                else
                {
                    rigidBody.Ref.Velocity = new Vector3((CurrentDirection.X) * velocity.Value, (CurrentDirection.Y) * velocity.Value, 0);
                }
            }

            // Uses an exact float comparison, so an X such as -0.5 plays the right-facing default
            // animation. StartAnimation is called again on every frame that has an animation.
            if (CurrentDirection.X == -1 && !dying)
            {
                if (leftAnimationProperty != null && leftAnimationProperty.Value != null && leftAnimationProperty.Value.Ref != null)
                {
                    animator.StartAnimation(leftAnimationProperty.Value.Ref, false, true, false, false, false);
                }
            }
            else
            {
                if (!dying && defaultAnimationProperty != null && defaultAnimationProperty.Value != null && defaultAnimationProperty.Value.Ref != null)
                {
                    animator.StartAnimation(defaultAnimationProperty.Value.Ref, false, true, false, false, false);
                }
            }

            // Lifetime 1 means removal on the first frame whose timeAlive exceeds 1000 ms. The
            // check runs before this frame's time is added, and the rest of Update still executes
            // after RemoveEntity.
            if (timeAlive > (lifetime.Value * 1000))
            {
                if (lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
                {
                    dropLoot();
                }
                EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
            }
            timeAlive += (float)time.ElapsedGameTime.TotalMilliseconds;

            // Velocity is zeroed every frame here because the movement block above is skipped
            // while dying.
            if (dying)
            {
                rigidBody.Ref.Velocity = Vector3.Zero;
                // The hit sound is tied to this branch, so no hit sound plays when no hit
                // animation is set.
                if (hitEffectAnimationProperty != null && hitEffectAnimationProperty.Value != null && hitEffectAnimationProperty.Value.Ref != null)
                {
                    animator.StartAnimation(hitEffectAnimationProperty.Value.Ref, false, false, false, false, false);
                    if (hitSound != null && hitSound.Value != null && hitSound.Value.ReferenceIsValid && !hitSoundStarted)
                    {
                        hitSoundStarted = true;
                        systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(hitSound.Value.Ref);
                    }
                }

                // Times against whatever animation is current. With no hit animation that is the
                // last movement animation, so, for example, a MaxDuration of 0.5 gives removal
                // after 500 ms.
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                if (dyingtimepassed > (animator.CurrentAnimation.Ref.MaxDuration * 1000) && EntityHandle.Ref != null)
                {
                    if (lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
                    {
                        dropLoot();
                    }
                    //Might work bad for splitshot
                    EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                    systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                }
            }
        }

        /// <summary>
        /// Milliseconds accumulated by Update.
        /// </summary>
        public float getTimeAlive()
        {
            return timeAlive;
        }

        /// <summary>
        /// Milliseconds: lifetime times 1000, or 5000 before the bag is initialized.
        /// </summary>
        public float getLifeTime()
        {
            if (propBag != null)
            {
                return lifetime.Value * 1000;
            }
            else
            {
                return 5000;
            }
        }

        /// <summary>
        /// Instantiates the configured prefab through the asset cache. It obtains an entity handle
        /// from the wrapped object's own system provider, places it one unit above the projectile
        /// at Z 0, and adds it to the projectile's scene. Callers check that the prefab reference
        /// is non-null first.
        /// </summary>
        private void dropLoot()
        {
            if (lootToDrop != null)
            {
                ObjectHandle<PrefabWrapper> prefabHandle = lootToDrop.Value;
                PrefabWrapper lootPrefab = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(prefabHandle.Ref);
                ObjectHandle<EntityBase> prefabHandle2 = (ObjectHandle<EntityBase>)lootPrefab.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(lootPrefab.WrappedObject.BaseRef);
                prefabHandle2.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y + 1, 0);
                EntityHandle.Ref.ParentScene.Ref.AddEntity(prefabHandle2);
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
        /// Each component check below is independent rather than else-if, so an entity carrying
        /// several of these components takes a hit from each. The dying guard means only the first
        /// qualifying contact has any effect.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            float normalX = e.ContactInformation.ContactNormal.X;
            float direction = -CurrentDirection.X;

            if (!dying)
            {
                ObjectHandle<CDoombaBehavior> doomba = e.CollidedEntity.GetComponent<CDoombaBehavior>();

                if (doomba != null && doomba.ReferenceIsValid)
                {
                    dying = true;
                    // The damage is cast to int, so 2.7 deals 2. The contact normal's X is passed
                    // along, and the death animation starts only when hp reaches 0 and the monster
                    // is not already dying.
                    int hp = doomba.Ref.getHit((int)damage.Value, e.ContactInformation.ContactNormal.X);
                    if (hp <= 0 && (!doomba.Ref.dying))
                    {
                        doomba.Ref.startDeathAnimation();
                    }
                }

                ObjectHandle<CBossMonster> boss = e.CollidedEntity.GetComponent<CBossMonster>();

                if (boss != null && boss.ReferenceIsValid)
                {
                    dying = true;
                    int hp = boss.Ref.getHit((int)damage.Value, e.ContactInformation.ContactNormal.X);
                    if (hp <= 0 && (!boss.Ref.dying))
                    {
                        boss.Ref.startDeathAnimation();
                    }
                }

                ObjectHandle<CFlyingMonster> bat = e.CollidedEntity.GetComponent<CFlyingMonster>();

                if (bat != null && bat.ReferenceIsValid)
                {
                    dying = true;
                    // This monster type takes no damage amount, so getHit is called without the
                    // projectile's damage or the contact normal.
                    int hp = bat.Ref.getHit();
                    if (hp <= 0 && (!bat.Ref.dying))
                    {
                        bat.Ref.startDeathAnimation();
                    }
                }

                ObjectHandle<CFightingMonster> monster = e.CollidedEntity.GetComponent<CFightingMonster>();

                if (monster != null && monster.ReferenceIsValid)
                {
                    dying = true;
                    int hp = monster.Ref.getHit((int)damage.Value, e.ContactInformation.ContactNormal.X);
                    if (hp <= 0 && (!monster.Ref.dying))
                    {
                        monster.Ref.startDeathAnimation();
                    }
                }

                ObjectHandle<CStompDoomba> stompDoomba = e.CollidedEntity.GetComponent<CStompDoomba>();

                if (stompDoomba != null && stompDoomba.ReferenceIsValid)
                {
                    dying = true;
                    int hp = stompDoomba.Ref.getHit();
                    if (hp <= 0 && (!stompDoomba.Ref.dying))
                    {
                        stompDoomba.Ref.startDeathAnimation();
                    }
                }

                ObjectHandle<CTowerDefenseMonster> tdMonster = e.CollidedEntity.GetComponent<CTowerDefenseMonster>();

                if (tdMonster != null && tdMonster.ReferenceIsValid)
                {
                    dying = true;
                    // This type receives the float damage without truncation.
                    int hp = tdMonster.Ref.getHit(damage.Value);
                    if (hp <= 0 && (!tdMonster.Ref.dying))
                    {
                        tdMonster.Ref.startDeathAnimation();
                    }
                }

                ObjectHandle<CTopDownMonster> tdMonster2 = e.CollidedEntity.GetComponent<CTopDownMonster>();

                if (tdMonster2 != null && tdMonster2.ReferenceIsValid)
                {
                    dying = true;
                    // This type receives the full contact normal, and no hp check or death
                    // animation is started from here.
                    tdMonster2.Ref.getHit((int)damage.Value, e.ContactInformation.ContactNormal);
                }

                ObjectHandle<TopDownRPGMonster> topDownRpgMonster = e.CollidedEntity.GetComponent<TopDownRPGMonster>();

                if (topDownRpgMonster != null && topDownRpgMonster.ReferenceIsValid)
                {
                    dying = true;
                    int hp = topDownRpgMonster.Ref.getHit(damage.Value);
                    if (hp <= 0 && (!topDownRpgMonster.Ref.dying))
                    {
                        topDownRpgMonster.Ref.startDeathAnimation();
                    }
                }

                // Tile map colliders, slam monsters, puzzle blocks and doors only stop the
                // projectile; nothing is called on them.
                ObjectHandle<CTileMapCompositeCollider> tileMapComposite = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();

                if (tileMapComposite != null && tileMapComposite.ReferenceIsValid)
                {
                    dying = true;
                }

                ObjectHandle<CFlyingSlamMonster> flyingMonster = e.CollidedEntity.GetComponent<CFlyingSlamMonster>();

                if (flyingMonster != null && flyingMonster.ReferenceIsValid)
                {
                    dying = true;
                }

                ObjectHandle<CPuzzleBlockBehavior> puzzleBlock = e.CollidedEntity.GetComponent<CPuzzleBlockBehavior>();

                if (puzzleBlock != null && puzzleBlock.ReferenceIsValid)
                {
                    dying = true;
                }

                ObjectHandle<CDoorBehavior> puzzleDoor = e.CollidedEntity.GetComponent<CDoorBehavior>();

                if (puzzleDoor != null && puzzleDoor.ReferenceIsValid)
                {
                    dying = true;
                }

                // Enemy projectiles end on contact with any of these player components, but no
                // damage is applied to the player from this handler.
                if (!originatedFromPlayer)
                {
                    ObjectHandle<PlatformingPlayer> platformingPlayer = e.CollidedEntity.GetComponent<PlatformingPlayer>();

                    if (platformingPlayer != null && platformingPlayer.ReferenceIsValid)
                    {
                        dying = true;
                    }

                    ObjectHandle<CShootingPlayer_V2> shootingPlayer = e.CollidedEntity.GetComponent<CShootingPlayer_V2>();

                    if (shootingPlayer != null && shootingPlayer.ReferenceIsValid)
                    {
                        dying = true;
                    }

                    ObjectHandle<CRunningPlayer> runningPlayer = e.CollidedEntity.GetComponent<CRunningPlayer>();

                    if (runningPlayer != null && runningPlayer.ReferenceIsValid)
                    {
                        dying = true;
                    }

                    ObjectHandle<CFlyingPlayer> flyingPlayer = e.CollidedEntity.GetComponent<CFlyingPlayer>();

                    if (flyingPlayer != null && flyingPlayer.ReferenceIsValid)
                    {
                        dying = true;
                    }

                    ObjectHandle<CRPGPlayer> rpgPlayer = e.CollidedEntity.GetComponent<CRPGPlayer>();

                    if (rpgPlayer != null && rpgPlayer.ReferenceIsValid)
                    {
                        dying = true;
                    }

                    ObjectHandle<CMazePlayer> mazePlayer = e.CollidedEntity.GetComponent<CMazePlayer>();

                    if (mazePlayer != null && mazePlayer.ReferenceIsValid)
                    {
                        dying = true;
                    }
                }
            }
        }
    }
}
