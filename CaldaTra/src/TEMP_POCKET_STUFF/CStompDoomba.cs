/*
 * A script component for a patrolling enemy that keeps its tunable settings in the entity's
 * property bag: speed, patrol distances, health, damage, animations, sounds, loot and a hit
 * direction. It creates those settings the first time the bag is found, either when the script is
 * added or on a later Update. Each Update hooks the collider's collision event once, drives the
 * shared MonsterPatrol state, and then starts one animation: death, take-damage, or move
 * right/left. Collisions reverse direction at tile-map walls, kill the monster on spikes and knock
 * it back from player projectiles. getHit lowers health and sets a flag that ignores further hits
 * until the take-damage animation's duration has passed. Once dying, it plays the death sound
 * once, waits out the current animation, drops loot, removes the entity and unloads this script.
 */
using System;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;



namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CStompDoomba : CScriptable
    {
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";

        /// <summary>
        /// Set by zero health, spikes or startDeathAnimation, and never cleared in this class, so
        /// death cannot be cancelled.
        /// </summary>
        public bool dying = false;
        /// <summary>
        /// Guards the one-time loot drop and entity removal, so they do not repeat if Update runs
        /// again after removal.
        /// </summary>
        private bool dead = false;
        /// <summary>
        /// Milliseconds accumulated since dying began, compared against the current animation's
        /// duration.
        /// </summary>
        private double dyingtimepassed = 0;
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        private Property<Vector2> CurrentDirectionProperty;

        /// <summary>
        /// Patrol bookkeeping, fed every frame through patrolStart and told about wall hits through
        /// patrolHasHitAWall.
        /// </summary>
        MonsterPatrol.MonsterPatrolState monsterPatrol = new MonsterPatrol.MonsterPatrolState();

        /// <summary>
        /// Stays null until the entity has a CPropertyBag, and Update keeps retrying until then.
        /// </summary>
        ObjectHandle<CPropertyBag> propBag;

        public const string PropertyBagMoveAnimation = "CStompDoombaMonsterMoveAnimation";
        public const string PropertyBagNameTakeDamageAnimation = "CStompDoombaMonsterTakeDamageAnimation";
        public const string PropertyBagNameDeathAnimation = "CStompDoombaMonsterDeathAnimation";
        public const string PropertyBagNameMoveLeftAnimation = "CStompDoombaMonsterMoveLeftAnimation";

        public const string PropertyNameMonsterHealth = "StompMonster Health";
        public const string PropertyNameVelocity = "StompMonster Speed";
        public const string PropertyNamePatrolDistance = "StompMonster Wander Distance Right";
        public const string PropertyNamePatrolDistanceLeft = "StompMonster Wander Distance Left";
        public const string PropertyNameMonsterDamage = "StompMonster Damage";
        public const string propertyNameLootProperty = "StompCMonsterLootObject";

        public const string PropertyBagNameDirectionFlipped = "StompMonster Flip Direction";

        private const string PropertyNameTakeDamageSound = "CStompDoombaPropertyNameTakeDamageSound";
        private const string PropertyNameDeathSound = "CStompDoombaPropertyNameDeathSound";


        private Property<ObjectHandle<AudioClip>> takeDamageSound;
        private Property<ObjectHandle<AudioClip>> deathSound;
        Property<float> velocity = null;
        Property<float> patrolDistance = null;
        Property<float> patrolDistanceLeft = null;

        Property<float> damage = null;

        /// <summary>
        /// Null until the property bag is initialized, so callers such as getHit check it first.
        /// </summary>
        public Property<int> health { get; private set; }

        /// <summary>
        /// True from a counted hit until the take-damage animation has run out, and getHit ignores
        /// hits while it is set.
        /// </summary>
        bool takeDamage = false;
        float takeDamageTime = 0;

        Property<bool> directionFlipped;

        Property<ObjectHandle<PrefabWrapper>> lootToDrop;


        public event EventHandler stompDoombaDeadEvent;
        Property<ObjectHandle<SpriteAnimation>> MoveAnimationProperty = null;
        Property<ObjectHandle<SpriteAnimation>> TakeDamageAnimationProperty = null;
        Property<ObjectHandle<SpriteAnimation>> MoveLeftAnimationProperty = null;
        Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty = null;

        /// <summary>
        /// The animation choice compares X with exactly 1 or -1, and collisions flip only X.
        /// </summary>
        public Vector2 CurrentDirection
        {
            get { return CurrentDirectionProperty.Value; }
            set { CurrentDirectionProperty.Value = value; }
        }

        public CStompDoomba(ISystemProvider systemProvider)
            : base(systemProvider)
        {

        }

        /// <summary>
        /// The bag may not exist yet when the script is attached, and in that case Update retries
        /// the setup.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();

        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // The default (-1, 0) means X = -1, which selects the move-left animation until the
            // direction changes.
            CurrentDirectionMetadata = CreateProperty("DoombaCurrentDirection", "category", "description", true, string.Empty, new Vector2(-1, 0));

            CurrentDirectionProperty = GetProperty(CurrentDirectionMetadata, false);

            // Resetting this makes the next Update look up the collider and subscribe to its
            // collision event again.
            collisionRegistered = false;

        }

        bool collisionRegistered = false;


        bool propertyBagInitialized = false;

        ObjectHandle<CRigidBody> rigidBody = null;


        /// <summary>
        /// Creates the bag entries, friendly names and tooltips only once, guarded by
        /// propertyBagInitialized. It leaves that flag false and returns early when the entity has
        /// no bag, so a later call can try again.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (propertyBagInitialized == false)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                if (propBag == null)
                {
                    return;
                }
                //---- EVERY PROPERTY BAG MUST HAVE A DISTINCT NAME
                propBag.Ref.CreateProperty<float>(PropertyNameVelocity, "", "", true, false, false, 1);
                // With the default health of 1, a single getHit brings health to 0, and the next
                // Update starts dying.
                propBag.Ref.CreateProperty<int>(PropertyNameMonsterHealth, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<float>(PropertyNameMonsterDamage, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(propertyNameLootProperty, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<float>(PropertyNamePatrolDistance, "", "", true, false, false, 3);
                propBag.Ref.CreateProperty<float>(PropertyNamePatrolDistanceLeft, "", "", true, false, false, 3);
                propBag.Ref.CreateProperty<bool>(PropertyBagNameDirectionFlipped, "", "", true, false, false, false);

                propBag.Ref.FriendlyNameMapping[PropertyBagNameTakeDamageAnimation] = "Take Damage     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagMoveAnimation] = "Move Right           ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveLeftAnimation] = "Move Left         ";
                propBag.Ref.FriendlyNameMapping[PropertyNameVelocity] = "Move Speed      ";
                propBag.Ref.FriendlyNameMapping[PropertyNamePatrolDistance] = "Patrol Right Distance      ";
                propBag.Ref.FriendlyNameMapping[PropertyNamePatrolDistanceLeft] = "Patrol Left Distance      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterHealth] = "Health         ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterDamage] = "Damage       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die         ";
                propBag.Ref.FriendlyNameMapping[propertyNameLootProperty] = "Loot to Drop";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDirectionFlipped] = "Direction Flip";

                //---- INITIALIZE THE PROPERTY BAG OBJECTS

                velocity = propBag.Ref.GetProperty<float>(PropertyNameVelocity, false);
                // The cached Property objects are read every frame, so edits made through the bag
                // show up without re-initializing.
                patrolDistance = propBag.Ref.GetProperty<float>(PropertyNamePatrolDistance, false);
                patrolDistanceLeft = propBag.Ref.GetProperty<float>(PropertyNamePatrolDistanceLeft, false);
                health = propBag.Ref.GetProperty<int>(PropertyNameMonsterHealth, false);
                damage = propBag.Ref.GetProperty<float>(PropertyNameMonsterDamage, false);
                MoveAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation, false);
                MoveLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveLeftAnimation, false);
                TakeDamageAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, false);
                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, false);
                lootToDrop = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(propertyNameLootProperty, false);
                directionFlipped = propBag.Ref.GetProperty<bool>(PropertyBagNameDirectionFlipped, false);

                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound, "", "", true, false, false, null);

                propBag.Ref.FriendlyNameMapping[PropertyNameTakeDamageSound] = "Take Damage      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDeathSound] = "Death         ";

                takeDamageSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound, false);
                deathSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound, false);

                propBag.Ref.ToolTipMapping[PropertyNameVelocity] = "This it the speed that the monster will move.";
                propBag.Ref.ToolTipMapping[PropertyNamePatrolDistance] = "This controls how far the monster will travel right before changing direction.";
                propBag.Ref.ToolTipMapping[PropertyNamePatrolDistanceLeft] = "This controls how far the monster will travel left before changing direction.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterHealth] = "This is the monsters health.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterDamage] = "This is the amount of damage this monster will do to the player if it hits the player.";
                propBag.Ref.ToolTipMapping[propertyNameLootProperty] = "This is the object the monster drops when it dies.";
                propBag.Ref.ToolTipMapping[PropertyBagNameDirectionFlipped] = "If you check this box monster will start by patroling to the left.";

                //--------------------- ADDED HIT KNOCK BACK  -------//
                propBag.Ref.CreateProperty<Vector2>(PropertyNameTakeDamageDirection, "", "", true, false, false, new Vector2(0f, 1f));

                propBag.Ref.FriendlyNameMapping[PropertyNameTakeDamageDirection] = "Take Damage Direction";

                takeDamageDirection = propBag.Ref.GetProperty<Vector2>(PropertyNameTakeDamageDirection, false);
            }

            // This runs on every call that finds a bag, even an already initialized one, and it
            // caches the transform used by getPosition.
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;


            // Reached only when a bag was found, because the early return skips it.
            propertyBagInitialized = true;
        }

        /// <summary>
        /// Returns the health left after the hit: 3 becomes 2 and plays the hurt sound, while 1
        /// becomes 0 with no hurt sound, because the death sound plays later from Update. While
        /// takeDamage is set, or before initialization, it returns 1 and leaves health unchanged.
        /// </summary>
        public int getHit()
        {
            if (health != null && !takeDamage)
            {
                takeDamage = true;

                if (takeDamageSound != null && takeDamageSound.Value != null && takeDamageSound.Value.ReferenceIsValid && health.Value > 1)
                {
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(takeDamageSound.Value.Ref, false);
                }


                return health.Value -= 1;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns 0 before the property bag has been initialized.
        /// </summary>
        public float getDamage()
        {
            if (damage != null)
                return damage.Value;
            else
                return 0;
        }

        private bool deathSoundStarted;

        /// <summary>
        /// damage and takeDamageDirection are set in the same initialization block, so a non-null
        /// damage means the direction property exists too.
        /// </summary>
        public Vector2 getDamageDirection()
        {
            if (damage != null)
                return takeDamageDirection.Value;
            else
                return new Vector2(0, 1);
        }

        /// <summary>
        /// Order each frame: collider hook, bag retry, patrol step, death check, then either the
        /// death, take-damage or move animation.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            // The animator is dereferenced without a check, and later steps read its
            // CurrentAnimation.
            CSpriteAnimator anim = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // Subscription is retried each frame until a collider component with a valid reference
            // is found.
            if (collisionRegistered == false)
            {
                ObjectHandle collider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));

                if (collider != null && collider.ReferenceIsValid)
                {
                    IComponentCollider realCol = (IComponentCollider)collider.BaseRef;
                    realCol.EntityCollisionEvent += new EventHandler<EntityCollisionEventArgs>(RealCol_EntityCollisionEvent);
                    collisionRegistered = true;
                }
            }

            // If the bag is still missing, the frame stops here, before any property fields that
            // would still be null are read.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }
            }

            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }

            // This runs even while dying, and the velocity zeroed below is what gets passed here
            // on the following frames.
            monsterPatrol.patrolStart(EntityHandle.Ref, CurrentDirectionProperty, velocity.Value, patrolDistance.Value, patrolDistanceLeft.Value, directionFlipped.Value);

            // Health at or below zero, whether from getHit or from spikes, switches the monster
            // into dying.
            if (health.Value <= 0)
            {
                dying = true;
            }

            if (dying)
            {
                velocity.Value = 0;
                if (deathAnimationProperty != null && deathAnimationProperty.Value != null && deathAnimationProperty.Value.Ref != null)
                {
                    anim.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true);
                }


                // Dying time is counted in milliseconds to match the MaxDuration * 1000 comparison
                // below.
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

                // deathSoundStarted makes the death sound play only on the first dying frame that
                // has a valid clip.
                if (deathSound != null && deathSound.Value != null && deathSound.Value.ReferenceIsValid && deathSoundStarted == false)
                {
                    deathSoundStarted = true;
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(deathSound.Value.Ref, false);

                }


                // MaxDuration is multiplied by 1000 to get milliseconds: a MaxDuration of 0.8
                // removes the monster after more than 800 ms. With no death animation assigned,
                // the wait uses whatever animation was last started.
                if (dyingtimepassed > anim.CurrentAnimation.Ref.MaxDuration * 1000 && !dead)
                {
                    if (lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
                    {
                        // Loot is spawned before the entity is removed, while this entity's
                        // position and scene can still be read.
                        dropLoot();
                    }

                    dead = true;
                    EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                    systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                }


            }


            // Dying takes priority, so a hit that drops health to zero skips the take-damage
            // animation.
            if (takeDamage && !dying)
            {
                // takeDamageTime is in milliseconds, so a 0.5 s take-damage animation keeps this
                // branch active for just over 500 ms.
                takeDamageTime += (float)time.ElapsedGameTime.TotalMilliseconds;

                if (TakeDamageAnimationProperty != null && TakeDamageAnimationProperty.Value != null && TakeDamageAnimationProperty.Value.Ref != null)
                {
                    anim.StartAnimation(TakeDamageAnimationProperty.Value.Ref, false, false, true);
                }

                if (takeDamageTime > anim.CurrentAnimation.Ref.MaxDuration * 1000)
                {
                    takeDamage = false;
                    takeDamageTime = 0;
                }

                // Returning here keeps the move animations from replacing the take-damage
                // animation until it has finished.
                return;
            }
            else
                if (!dying && MoveAnimationProperty != null && MoveAnimationProperty.Value != null)
            {
                if (MoveAnimationProperty.Value.Ref != null && CurrentDirection.X == 1)
                {
                    anim.StartAnimation(MoveAnimationProperty.Value.Ref, false, true, false);
                    return;
                }
                else
                    if (MoveLeftAnimationProperty != null & MoveLeftAnimationProperty.Value != null && MoveLeftAnimationProperty.Value.Ref != null && CurrentDirection.X == -1)
                {
                    anim.StartAnimation(MoveLeftAnimationProperty.Value.Ref, false, true, false);
                    return;
                }
            }
        }

        /// <summary>
        /// Wall reversal, spike death and projectile knock-back are checked independently, so one
        /// contact can trigger more than one.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            ObjectHandle<CTileMapCompositeCollider> TileMap = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();

            // Reverses only when the tile-map contact normal points against the movement. Moving
            // right (X = 1), a wall normal of X = -1 flips X to -1. This is an exact float
            // comparison.
            if (TileMap != null && TileMap.ReferenceIsValid && e.ContactInformation.ContactNormal.X == CurrentDirection.X * -1)
            {
                CurrentDirection = new Vector2(CurrentDirection.X * -1, CurrentDirection.Y);

                monsterPatrol.patrolHasHitAWall();
            }

            ObjectHandle<CSpike> Spike = e.CollidedEntity.GetComponent<CSpike>();

            if (Spike != null && Spike.ReferenceIsValid)
            {
                // Zeroing health here means the death check in the next Update agrees with the
                // dying flag.
                health.Value = 0;
                dying = true;
            }

            ObjectHandle<CProjectile> projectile = e.CollidedEntity.GetComponent<CProjectile>();

            if (projectile != null && projectile.ReferenceIsValid)
            {
                // Player projectiles only push the monster back, and health changes only through
                // getHit.
                if (projectile.Ref.originatedFromPlayer)
                {
                    KnockBack.knockMeBack(EntityHandle.Ref, e, 1.5f, true);
                }
            }
        }

        /// <summary>
        /// Starts the death sequence in the next Update without touching health.
        /// </summary>
        public void startDeathAnimation()
        {
            dying = true;
        }

        CTransform transform = null;
        /// <summary>
        /// Scales the transform position by 100: (1.5, 2) becomes (150, 200). It returns (100, 100)
        /// before the transform has been cached.
        /// </summary>
        public Vector2 getPosition()
        {
            if (transform != null)
            {
                return new Vector2(transform.Position.X * 100, transform.Position.Y * 100);
            }
            else
            {
                return new Vector2(100, 100);
            }
        }

        /// <summary>
        /// Instantiates a copy of the loot prefab and gets its entity handle from the instance's
        /// own asset cache. It then places the entity at this monster's X and Y with Z set to 0 and
        /// adds it to the same scene.
        /// </summary>
        private void dropLoot()
        {
            if (lootToDrop != null)
            {
                ObjectHandle<PrefabWrapper> wrappedItemToSpawn = lootToDrop.Value;
                PrefabWrapper unwrappedItem = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(wrappedItemToSpawn.Ref);
                ObjectHandle<EntityBase> lootHandle = (ObjectHandle<EntityBase>)unwrappedItem.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(unwrappedItem.WrappedObject.BaseRef);
                lootHandle.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y, 0);
                EntityHandle.Ref.ParentScene.Ref.AddEntity(lootHandle);
            }
        }
        //--------------------- ADDED HIT KNOCK BACK  -------//
        public const string PropertyNameTakeDamageDirection = "CStompDoombaDirection";
        /// <summary>
        /// Knock-back direction read from the bag and returned by getDamageDirection, set only
        /// during property-bag initialization.
        /// </summary>
        private Property<Vector2> takeDamageDirection;
    }
}
