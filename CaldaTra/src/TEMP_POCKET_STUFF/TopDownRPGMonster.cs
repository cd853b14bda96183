/*
 * Runs a top-down monster that chases a player, attacks on contact, gets knocked back when hit,
 * and dies with optional loot. Update does the per-frame work: it subscribes to the collider and
 * finds the property bag, rigid body and player as they become available, then steers toward the
 * player and advances timed phases. Those phases are driven by flags that the collision handler
 * and getHit set. Stats, animations, sounds, scale and loot live in the entity's shared
 * CPropertyBag, which InitializePropertyBag fills once. Positions and the aggro radius are both
 * multiplied by 100 before they are compared.
 */
using Microsoft.Xna.Framework;
using System;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Audio;


namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class TopDownRPGMonster : CScriptable
    {

        /// <summary>
        /// Key for the direction property stored on this component itself rather than in the
        /// entity's bag; InitializeProperties gives it a default of (-1, 0).
        /// </summary>
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        private Property<Vector2> CurrentDirectionProperty;
        public Vector2 CurrentDirection
        {
            get { return CurrentDirectionProperty.Value; }
            set { CurrentDirectionProperty.Value = value; }
        }
        /// <summary>
        /// Set when health reaches zero in getHit or through startDeathAnimation; once true, Update
        /// skips the attack and knockback branches and plays the death sequence instead.
        /// </summary>
        public bool dying;
        /// <summary>
        /// Guards the loot drop and entity removal so they run at most once.
        /// </summary>
        private bool dead;
        /// <summary>
        /// Milliseconds since dying began, compared against the current animation's MaxDuration
        /// times 1000.
        /// </summary>
        private double dyingtimepassed;

        public TopDownRPGMonster(ISystemProvider systemProvider)
            : base(systemProvider)
        {

        }

        /// <summary>
        /// Null until InitializePropertyBag runs; Update retries initialization while it is null.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;
        private bool aggro;

        /// <summary>
        /// Bag keys; each is used for CreateProperty, for GetProperty and as the
        /// FriendlyNameMapping key, so all three uses must name the same constant.
        /// </summary>
        public const string PropertyBagMoveAnimation = "RPGMonsterMoveAnimation";
        public const string PropertyBagNameTakeDamageAnimation = "RPGMonsterTakeDamageAnimation";
        public const string PropertyBagNameAttackAnimation = "RPGMOnsterAttackAnimation";
        public const string PropertyBagNameDeathAnimation = "RPGDownMOnsterDeathAnimation";

        public const string PropertyNameMonsterAggroRadius = "RPGMonsterAggroRadius";
        public const string PropertyNameMonsterHealth = "RPGMonster Health";
        public const string PropertyNameVelocity = "RPGMonster Speed";
        public const string PropertyNameMonsterDamage = "RPGMonster Damage";
        public const string PropertyNameMonsterKnockback = "RPGMonster Knockback";
        public const string PropertyNameMonsterLoot = "RPGMonsterLoot";

        /// <summary>
        /// Handles cached from the bag in InitializePropertyBag and null before then, which is why
        /// getHit, getDamage and getKnockback check for null.
        /// </summary>
        private Property<float> velocity;
        public Property<int> health;
        private Property<float> damage;
        private Property<float> knockback;
        private Property<float> aggroRadius;

        private Property<ObjectHandle<SpriteAnimation>> MoveAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> TakeDamageAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> AttackAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;
        private Property<ObjectHandle<PrefabWrapper>> lootToDrop;

        public const string PropertyBagNameScaleProperty = "CRPGMonsterScaleProperty";
        private Property<float> scaleProperty;
        /// <summary>
        /// Reset in InitializeProperties; Update sets it once the collision handler is attached, so
        /// the handler is subscribed only once.
        /// </summary>
        private bool collisionRegistered;


        /// <summary>
        /// Builds the property bag as soon as the component joins an entity, so stats and handles
        /// exist before the first Update.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        /// <summary>
        /// Creates only the direction property here; the monster stats go into the entity's
        /// property bag instead.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            this.CurrentDirectionMetadata = this.CreateProperty<Vector2>(TopDownRPGMonster.PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1, 0));
            this.CurrentDirectionProperty = this.GetProperty<Vector2>(this.CurrentDirectionMetadata, false);
            collisionRegistered = false;

        }

        private bool propertyBagInitialized;
        /// <summary>
        /// The first call creates the bag properties with defaults, maps display names and caches
        /// handles; the flag stops OnAdded and Update from creating them twice. The scale is
        /// reapplied on every call.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {

                // Expects the entity to carry a CPropertyBag component.
                this.propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();

                // Defaults are speed 1, health 1, damage 1, knockback 5 and aggro radius 5; the
                // animation and loot entries start null until assigned.
                this.propBag.Ref.CreateProperty<float>(TopDownRPGMonster.PropertyNameVelocity, "", "", true, false, false, 1.0f);
                this.propBag.Ref.CreateProperty<int>(TopDownRPGMonster.PropertyNameMonsterHealth, "", "", true, false, false, 1);
                this.propBag.Ref.CreateProperty<float>(TopDownRPGMonster.PropertyNameMonsterDamage, "", "", true, false, false, 1.0f);
                this.propBag.Ref.CreateProperty<float>(TopDownRPGMonster.PropertyNameMonsterKnockback, "", "", true, false, false, 5);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TopDownRPGMonster.PropertyBagMoveAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TopDownRPGMonster.PropertyBagNameAttackAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TopDownRPGMonster.PropertyBagNameTakeDamageAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TopDownRPGMonster.PropertyBagNameDeathAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<float>(TopDownRPGMonster.PropertyNameMonsterAggroRadius, "", "", true, false, false, 5.0f);
                this.propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(TopDownRPGMonster.PropertyNameMonsterLoot, "", "", true, false, false, null);


                // The trailing spaces are part of the display labels.
                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyNameVelocity] = "Move Speed      ";
                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyNameMonsterHealth] = "Health         ";
                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyNameMonsterDamage] = "Damage       ";
                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyNameMonsterKnockback] = "Player Knockback ";


                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyBagNameTakeDamageAnimation] = "Take Damage     ";
                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyBagNameDeathAnimation] = "Die             ";

                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyBagMoveAnimation] = "Move            ";
                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyBagNameAttackAnimation] = "Attack         ";
                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyNameMonsterAggroRadius] = "Aggro Distance";
                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyNameMonsterLoot] = "Loot to Drop";



                this.velocity = this.propBag.Ref.GetProperty<float>(TopDownRPGMonster.PropertyNameVelocity, false);
                this.health = this.propBag.Ref.GetProperty<int>(TopDownRPGMonster.PropertyNameMonsterHealth, false);
                this.damage = this.propBag.Ref.GetProperty<float>(TopDownRPGMonster.PropertyNameMonsterDamage, false);
                this.knockback = this.propBag.Ref.GetProperty<float>(TopDownRPGMonster.PropertyNameMonsterKnockback, false);


                this.MoveAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TopDownRPGMonster.PropertyBagMoveAnimation, false);
                this.AttackAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TopDownRPGMonster.PropertyBagNameAttackAnimation, false);
                this.TakeDamageAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TopDownRPGMonster.PropertyBagNameTakeDamageAnimation, false);
                this.deathAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TopDownRPGMonster.PropertyBagNameDeathAnimation, false);
                this.aggroRadius = this.propBag.Ref.GetProperty<float>(TopDownRPGMonster.PropertyNameMonsterAggroRadius, false);
                this.lootToDrop = this.propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(TopDownRPGMonster.PropertyNameMonsterLoot, false);


                this.propBag.Ref.CreateProperty<float>(TopDownRPGMonster.PropertyBagNameScaleProperty, "", "", true, false, false, 1.0f);
                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyBagNameScaleProperty] = "Scale      ";
                this.propBag.Ref.PropertyCategory[TopDownRPGMonster.PropertyBagNameScaleProperty] = "CPropBagCategory_physics";
                this.scaleProperty = this.propBag.Ref.GetProperty<float>(TopDownRPGMonster.PropertyBagNameScaleProperty, false);



                // The sound keys are private constants declared further down; C# allows using them
                // before their declaration.
                this.propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(TopDownRPGMonster.PropertyNameTakeDamageSound, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(TopDownRPGMonster.PropertyNameDeathSound, "", "", true, false, false, null);

                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyNameTakeDamageSound] = "Take Damage   ";
                this.propBag.Ref.FriendlyNameMapping[TopDownRPGMonster.PropertyNameDeathSound] = "Death     ";

                this.takeDamageSound = this.propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(TopDownRPGMonster.PropertyNameTakeDamageSound, false);
                this.deathSound = this.propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(TopDownRPGMonster.PropertyNameDeathSound, false);
            }


            // Values below 0.1 are clamped: a stored 0.05 gives a scale of (0.1, 0.1, 1). Z stays
            // 1 so only the sprite's plane is scaled.
            float scale = this.scaleProperty.Value;
            if (scale < 0.1f)
            {
                scale = 0.1f;
            }
            // Runs on every call, even when the bag already exists, so calling this again applies
            // an edited scale.
            this.EntityHandle.Ref.GetComponent<CTransform>().Ref.SetScale(new Vector3(scale, scale, 1.0f));


            this.propertyBagInitialized = true;
        }

        /// <summary>
        /// Returns the remaining health, or 1 when the hit is ignored. Hits are ignored while
        /// takingDamage is set, which lasts until the knockback finishes just over 200 ms later.
        /// Example: with health 3 and damage 2.7, the cast truncates the damage to 2 and the method
        /// returns 1; a later hit of 1 brings health to 0 and sets dying.
        /// </summary>
        public int getHit(float damage)
        {
            if (!takingDamage)
            {
                this.takingDamage = true;
                this.startKnockback = true;
                // direction is the last unit vector toward the player, so its negation pushes the
                // monster away. If the monster never chased, direction is zero and there is no
                // knockback motion.
                this.collisionDirectionForKnockback = new Vector3(-direction.X, -direction.Y, 0);
                if (health != null)
                {


                    // The sound plays only when the property, its handle and the referenced clip
                    // are all present.
                    if (this.takeDamageSound != null && this.takeDamageSound.Value != null && this.takeDamageSound.Value.ReferenceIsValid)
                    {
                        this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(this.takeDamageSound.Value.Ref, false, false);
                    }



                    health.Value -= (int)damage;
                    if(health.Value <= 0)
                    {
                        dying = true;
                    }
                    return health.Value;
                }
                // Reached when the bag was never initialized and health is still null.
                return 1;
            }
            else
            {
                return 1;
            }

        }

        public float getDamage()
        {

            if (damage != null)
            {
                return damage.Value;
            }
            // Returns 0 before the bag exists.
            return 0;
        }

        public float getKnockback()
        {
            if (knockback != null)
            {
                return knockback.Value;
            }
            // The fallback here is 1, while the bag's default knockback is 5.
            return 1;


        }


        /// <summary>
        /// Blocks getHit from applying damage again until the knockback branch in Update clears it.
        /// </summary>
        private bool takingDamage;
        /// <summary>
        /// Triggers the knockback branch in Update, which clears it after just over 200 ms.
        /// </summary>
        private bool startKnockback;


        /// <summary>
        /// Order each frame: attach the collider, ensure the bag, rigid body and player, chase,
        /// then run the pre-attack, damage and knockback-or-move-or-death steps. Later steps
        /// overwrite the velocity set by earlier ones.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            // Expects both a CSpriteAnimator and a CTransform on the entity.
            var animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            var transform = this.EntityHandle.Ref.GetComponent<CTransform>().Ref;

            if (!collisionRegistered)
            {
                // The collider may not exist yet; the lookup repeats each frame until one is
                // found.
                var colliderRef = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (colliderRef != null && colliderRef.ReferenceIsValid)
                {
                    var theActualCollider = colliderRef.BaseRef as IComponentCollider;

                    theActualCollider.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
                cb.LogCritical("I BE DOOMBA MY ID IS {0}", EntityHandle.Ref.SerializedAssetId);

            }


            // If the bag still cannot be set up, the rest of the frame is skipped.
            if (this.propBag == null)
            {
                this.InitializePropertyBag();
                if (this.propBag == null)
                {
                    return;
                }
            }

            if (this.rigidBody == null)
            {
                this.rigidBody = this.EntityHandle.Ref.GetComponent<CRigidBody>();
            }


            // Searches the engine for any IPlayerComponent while none is held. The search stops
            // after 1000 failed attempts, and the counter is reset when a held reference is lost
            // so the search starts again.
            if (this.playerCheckCount < 1000 && this.playerReferenceHandle == null)
            {
                this.playerReferenceHandle = this.EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(IPlayerComponent));

                if (this.playerReferenceHandle != null)
                {
                    this.playerReferenceComponent = (ComponentBase)this.playerReferenceHandle.BaseRef;
                    this.playerReferenceTransform = this.playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                }
                this.playerCheckCount++;
            }

            if (this.playerReferenceHandle != null)
            {
                if (this.playerReferenceHandle.BaseRef != null)
                {
                    playerPosition = new Vector2(this.playerReferenceTransform.Position.X * 100, this.playerReferenceTransform.Position.Y * 100);
                }
                else
                {
                    this.playerReferenceHandle = null;
                    this.playerCheckCount = 0;
                }

                // Example: with aggroRadius 5, the threshold is 500. A monster at (0, 0) and a
                // player at (3, 4) give 300 and 400, a length of 500, which is not below 500, so
                // there is no chase.
                monsterPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);

                Vector2 distanceToPlayer = new Vector2(monsterPosition.X - playerPosition.X, monsterPosition.Y - playerPosition.Y);
                float length = (float)Math.Sqrt(distanceToPlayer.X * distanceToPlayer.X + distanceToPlayer.Y * distanceToPlayer.Y);

                if (length < aggroRadius.Value * 100)
                {
                    if (this.rigidBody != null)
                    {
                        if (this.rigidBody.ReferenceIsValid)
                        {
                            // Points from the monster to the player; after Normalize it has unit
                            // length, so the later velocity equals the move speed.
                            direction = playerPosition - monsterPosition;

                            direction.Normalize();
                            // Acos of the dot product with (0, 1) gives an angle from 0 to π.
                            // Crossing Up with (x, y, 0) has Z equal to -x, so theta is negated
                            // when x is negative. Example: (1, 0) gives π/2 and (-1, 0) gives
                            // -π/2.
                            float theta = getAngle(direction, new Vector2(0, 1));

                            Vector3 direction3d = Vector3.Cross(Vector3.Up, new Vector3(direction, 0));

                            if (direction3d.Z > 0)
                            {
                                theta *= -1.0f;
                            }

                           

                            // When the player lies almost exactly along +Y, neither rotation nor
                            // velocity is updated this frame.
                            if(Math.Abs(theta) > .001f)
                            {
                                transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Forward, (theta));

                                aggro = true;
                                // Unit direction times the move speed.
                                this.rigidBody.Ref.Velocity = new Vector3(direction.X, direction.Y, 0f) * velocity.Value;
                               
                                
                            }
                          
                           
                        }
                    }
                    
                }
                else
                {
                    aggro = false;
                }
            }

            //preAttackPhase lock movement
            if (preAttackPhase && !dying)
            {
               animator.StartAnimation(AttackAnimationProperty.Value.Ref, false,false,true);
               
                this.rigidBody.Ref.Velocity = new Vector3(0f, 0f, 0f) * velocity.Value;

                attackingTimePassed += time.ElapsedGameTime.TotalMilliseconds;

                // CurrentAnimation is the attack animation that was just started.
                if (attackingTimePassed > ((animator.CurrentAnimation.Ref.MaxDuration * 1000) + 500))
                {
                    preAttackPhase = false;
                    attackingTimePassed = 0;
                    damageAttackPhase = true;
                }

            }

            //damage attack phase
            if (damageAttackPhase && !dying)
            {
                // Lasts just over 200 ms, during which the public actuallydamageplayer flag is
                // true; it is cleared when the phase ends.
                damageAttackPhaseTimePassed += time.ElapsedGameTime.TotalMilliseconds;
                actuallydamageplayer = true;
                animator.StartAnimation(AttackAnimationProperty.Value.Ref, false,false,true);

                if (damageAttackPhaseTimePassed > 200)
                {
                    damageAttackPhase = false;
                    damageAttackPhaseTimePassed = 0;
                    actuallydamageplayer = false;
                }
            }

            // This branch runs only while not dying; it overrides any chase or attack velocity set
            // earlier in the frame.
            if (startKnockback && !dying)
            {

                knockbackTimePassed += time.ElapsedGameTime.TotalMilliseconds;
                // The take-damage animation is skipped during the pre-attack phase so the attack
                // animation is not interrupted.
                if (!preAttackPhase)
                {
                    if (TakeDamageAnimationProperty != null && TakeDamageAnimationProperty.Value != null && TakeDamageAnimationProperty.Value.Ref != null)
                    {
                        animator.StartAnimation(TakeDamageAnimationProperty.Value.Ref, false,false,true);
                    }
                }
                


                // Uses a fixed factor of 5 rather than the bag's knockback value, which
                // getKnockback hands out instead.
                Vector3 knockbackVelocity = new Vector3(5 * collisionDirectionForKnockback.X, 5 * collisionDirectionForKnockback.Y, 0);
                this.EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = knockbackVelocity;




                if(knockbackTimePassed > 200)
                {
                    startKnockback = false;
                    takingDamage = false;
                    knockbackTimePassed = 0;
                    // Negating the reversed direction restores the chase direction, so the monster
                    // resumes moving toward the player at its move speed. Clearing takingDamage
                    // lets getHit accept hits again.
                    this.EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(velocity.Value * -collisionDirectionForKnockback.X, velocity.Value * -collisionDirectionForKnockback.Y, 0);
                }
            }
            else
            {
                // Reached when there is no knockback or the monster is dying; a monster that is
                // dying with knockback still pending ends up here.
                if (!dying && !preAttackPhase)
                {
                    if (MoveAnimationProperty != null && MoveAnimationProperty.Value != null && MoveAnimationProperty.Value.Ref != null)
                    {
                        animator.StartAnimation(MoveAnimationProperty.Value.Ref, false,true,false);
                    }
                }
                else if (dying)
                {
                    if (deathAnimationProperty != null && deathAnimationProperty.Value != null && deathAnimationProperty.Value.Ref != null)
                    {
                        animator.StartAnimation(deathAnimationProperty.Value.Ref, false,false,true);
                    }

                    dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

                    // deathSoundStarted makes the death sound play once, no matter how many frames
                    // dying lasts.
                    if(deathSound != null && deathSound.Value != null && deathSound.Value.ReferenceIsValid && !deathSoundStarted)
                    {
                        deathSoundStarted = true;
                        this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(this.deathSound.Value.Ref, false, false);

                    }

                    // Compares against whatever animation is current, which is the death animation
                    // when one is assigned.
                    if (dyingtimepassed > ((animator.CurrentAnimation.Ref.MaxDuration * 1000)) && !dead)
                    {
                        if(lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
                        {
                            this.dropLoot();
                        }
                        // Set before removal so the drop and removal are not repeated.
                        dead = true;
                        this.EntityHandle.Ref.ParentScene.Ref.RemoveEntity(this.EntityHandle);
                        // Unloads this component through the asset cache after its entity has left
                        // the scene.
                        this.systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                    }
                }

            }

            
        }

        private ObjectHandle<CRigidBody> rigidBody;


        /// <summary>
        /// The player is found by interface type; its component and transform are cached so later
        /// frames only read the position.
        /// </summary>
        private ObjectHandle playerReferenceHandle;
        private ComponentBase playerReferenceComponent;
        private CTransform playerReferenceTransform;
        private int playerCheckCount;
        private Vector2 monsterPosition;


        private const string PropertyNameTakeDamageSound = "TopDownRPGTakeDamageSoundProperty";
        private const string PropertyNameDeathSound = "TopDownRPGDeathSoundProperty";

        private Property<ObjectHandle<AudioClip>> takeDamageSound;
        private Property<ObjectHandle<AudioClip>> deathSound;



        private double knockbackTimePassed;

        private Vector3 collisionDirectionForKnockback;


        private Vector2 direction;
        private Vector2 playerPosition;
        private bool preAttackPhase;
        double attackingTimePassed;



        private bool damageAttackPhase;
        double damageAttackPhaseTimePassed;
        public bool actuallydamageplayer;
        private bool deathSoundStarted;

        #region Collider Stuff

        /// <summary>
        /// Contact with an entity carrying any of three player component types starts the
        /// pre-attack phase. Repeated contacts while it is already set do not reset its timer.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {

            var rpgPlayerReference = e.CollidedEntity.GetComponent<CRPGPlayer>();
            if (rpgPlayerReference != null)
            {
                if (rpgPlayerReference.ReferenceIsValid)
                {
                    preAttackPhase = true;
                }


            }

            var mazePlayerReference = e.CollidedEntity.GetComponent<CMazePlayer>();
            if (mazePlayerReference != null)
            {
                if (mazePlayerReference.ReferenceIsValid)
                {
                    preAttackPhase = true;

                }


            }

            var stylizedPlayerReference = e.CollidedEntity.GetComponent<CRPGPlayer_SpriteBased>();
            if(stylizedPlayerReference != null)
            {
                if (stylizedPlayerReference.ReferenceIsValid)
                {
                    preAttackPhase = true;
                }
            }



        }
        #endregion

        #region Monster Movement Functions
        /// <summary>
        /// Returns radians between 0 and π and assumes both vectors are unit length; for example,
        /// (1, 0) and (0, 1) give π/2.
        /// </summary>
        public float getAngle(Vector2 towardsMonster, Vector2 facingDirection)
        {
            double theta = Math.Acos(Vector2.Dot(towardsMonster, facingDirection));
            return (float)theta;
        }

        /// <summary>
        /// Only sets the flag; health is left unchanged, and Update's death branch plays the
        /// animation and sound and removes the entity.
        /// </summary>
        public void startDeathAnimation()
        {
            dying = true;
        }

        /// <summary>
        /// Instantiates the loot prefab, obtains its entity handle through the prefab's own asset
        /// cache, places it at the monster's X and Y with Z set to 0, and adds it to the same
        /// scene. Update calls this before RemoveEntity, while ParentScene is still reachable.
        /// </summary>
        public void dropLoot()
        {
            if (lootToDrop != null)
            {
                ObjectHandle<PrefabWrapper> pfh = lootToDrop.Value;

                var pf = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(pfh.Ref);

                ObjectHandle<EntityBase> nextItem = (ObjectHandle<EntityBase>)pf.WrappedObject.BaseRef.OriginSystemProvider
                    .GetSystem<IAssetCacheSystem>().RequestHandleForAsset(pf.WrappedObject.BaseRef);

                nextItem.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(this.EntityHandle.Ref.Transform.Ref.Position.X, this.EntityHandle.Ref.Transform.Ref.Position.Y, 0);
                this.EntityHandle.Ref.ParentScene.Ref.AddEntity(nextItem);

            }
        }


        #endregion



    }

}
