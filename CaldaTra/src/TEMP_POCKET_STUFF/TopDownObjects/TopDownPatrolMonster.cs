/*
 * A top-down monster component that patrols back and forth, trades damage with player components
 * on contact, and plays a death sequence that ends by dropping loot and removing its own entity.
 * Its tunable values live in the entity's CPropertyBag. InitializePropertyBag creates them once
 * and keeps typed Property references that the other methods read each frame. Update drives the
 * per-frame state: it registers the collision handler, runs the patrol, applies the one-second
 * damage window, and plays the death timer and animations. RealCol_EntityCollisionEvent sets the
 * shared flags and CurrentDirection that Update then reads.
 */
using System;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Referencing;
using CaldaTra.TEMP_POCKET_STUFF.MonsterPatrol;

namespace CaldaTra.TEMP_POCKET_STUFF.TopDownObjects
{
    public class TopDownPatrolMonster : CScriptable
    {
        /// <summary>
        /// Key of the direction property created in InitializeProperties, held on this component
        /// rather than in the property bag.
        /// </summary>
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";
        /// <summary>
        /// Set when health reaches zero, on spike contact, or by startDeathAnimation. Once set,
        /// nothing in this class clears it, so the death sequence in Update runs on every later
        /// frame.
        /// </summary>
        public bool dying = false;
        /// <summary>
        /// Guards the loot drop and entity removal so that they happen once, even if Update is
        /// called again after removal.
        /// </summary>
        bool dead = false;
        /// <summary>
        /// Milliseconds spent in the dying state, compared against the current animation's length
        /// to decide when the entity is removed.
        /// </summary>
        double dyingtimepassed = 0.0;

        PropertyMetadata<Vector2> CurrentDirectionMetadata;
        Property<Vector2> CurrentDirectionProperty;

        /// <summary>
        /// Direction of travel, read and written through the component property. Update and the
        /// collision handler expect each axis to be -1, 0 or 1, for example (-1, 0) for the default
        /// leftward start.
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
        /// Patrol helper that moves the entity each frame and is told by the collision handler
        /// whenever the direction has been reversed.
        /// </summary>
        MonsterPatrolState monsterPatrol = new MonsterPatrolState();

        ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// Keys for the values created in the entity's property bag. The bag is looked up by these
        /// strings, so renaming one makes InitializePropertyBag create a new entry instead of
        /// reading the existing one.
        /// </summary>
        public const string PropertyBagMoveRightUpAnimation = "CStompDoombaMonsterMoveAnimation";
        public const string PropertyBagNameTakeDamageAnimation = "CStompDoombaMonsterTakeDamageAnimation";
        public const string PropertyBagNameDeathAnimation = "CStompDoombaMonsterDeathAnimation";
        public const string PropertyBagNameMoveLeftDownAnimation = "CStompDoombaMonsterMoveLeftAnimation";
        public const string PropertyNameMonsterHealth = "StompMonster Health";
        public const string PropertyNameVelocity = "StompMonster Speed";
        public const string PropertyNamePatrolDistance = "StompMonster Wander Distance Right";
        public const string PropertyNamePatrolDistanceLeft = "StompMonster Wander Distance Left";
        public const string PropertyNameMonsterDamage = "StompMonster Damage";
        public const string propertyNameLootProperty = "StompCMonsterLootObject";
        public const string PropertyBagNameDirectionFlipped = "StompMonster Flip Direction";
        public const string PropertyBagNameUpDownToggle = "StompMonster Up/Down Toggle";
        const string PropertyNameTakeDamageSound = "CStompDoombaPropertyNameTakeDamageSound";
        const string PropertyNameDeathSound = "CStompDoombaPropertyNameDeathSound";
        Property<ObjectHandle<Engine.Audio.AudioClip>> takeDamageSound;
        Property<ObjectHandle<Engine.Audio.AudioClip>> deathSound;

        public Property<int> health { get; private set; }
        Property<float> velocity;
        Property<float> patrolDistance;
        Property<float> patrolDistanceLeft;
        Property<float> damage;
        /// <summary>
        /// True for the damage window after a hit. While it is set, getHit ignores further hits and
        /// Update skips the patrol.
        /// </summary>
        bool takeDamage = false;
        float takeDamageTime = 0.0f;
        Property<bool> directionFlipped;
        Property<bool> upDownToggle;
        Property<ObjectHandle<Engine.ContentTypes.PrefabWrapper>> lootToDrop;
        Property<Engine.Referencing.ObjectHandle<Engine.Animation.SpriteAnimation>> MoveRightUpAnimationProperty;
        Property<Engine.Referencing.ObjectHandle<Engine.Animation.SpriteAnimation>> TakeDamageAnimationProperty;
        Property<Engine.Referencing.ObjectHandle<Engine.Animation.SpriteAnimation>> MoveLeftDownAnimationProperty;
        Property<Engine.Referencing.ObjectHandle<Engine.Animation.SpriteAnimation>> deathAnimationProperty;
        /// <summary>
        /// Reset in InitializeProperties so that Update subscribes to the collider's event again.
        /// </summary>
        bool collisionRegistered = false;
        /// <summary>
        /// Stops InitializePropertyBag from creating and mapping the bag entries a second time. It
        /// is only set after a bag was found.
        /// </summary>
        bool propertyBagInitialized = false;
        ObjectHandle<CRigidBody> rigidBody;
        CTransform transform;

        public TopDownPatrolMonster(ISystemProvider systemProvider) : base(systemProvider) { }

        bool deathSoundStarted = false;



        public event EventHandler stompDoombaDeadEvent;

        /// <summary>
        /// Tries to bind to the property bag as soon as the component joins an entity. If the bag
        /// is not there yet, Update retries on each frame until it is.
        /// </summary>
        public override void OnAdded(Engine.Entities.EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        /// <summary>
        /// Creates the direction property with a default of (-1, 0), so a new monster starts moving
        /// left unless the stored value says otherwise.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            CurrentDirectionMetadata = CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, String.Empty, new Vector2(-1, 0));
            CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata);

            collisionRegistered = false;
        }

        /// <summary>
        /// Finds the entity's CPropertyBag and, on the first successful call, creates every tunable
        /// entry with its default, its display name and its tool tip, then keeps typed references
        /// to them. Without a bag it returns early, which leaves the flag unset and those
        /// references null, so callers must check them. Defaults: speed 1, health 1, damage 1,
        /// patrol distances 3 each way, flip and up/down off, take-damage direction (0, 1).
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                if (propBag == null)
                {
                    return;
                }

                propBag.Ref.CreateProperty<float>(PropertyNameVelocity, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<int>(PropertyNameMonsterHealth, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<float>(PropertyNameMonsterDamage, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<ObjectHandle<Engine.Animation.SpriteAnimation>>(PropertyBagMoveRightUpAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<Engine.Animation.SpriteAnimation>>(PropertyBagNameMoveLeftDownAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<Engine.Animation.SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<Engine.Animation.SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<Engine.ContentTypes.PrefabWrapper>>(propertyNameLootProperty, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<float>(PropertyNamePatrolDistance, "", "", true, false, false, 3f);
                propBag.Ref.CreateProperty<float>(PropertyNamePatrolDistanceLeft, "", "", true, false, false, 3f);
                propBag.Ref.CreateProperty<bool>(PropertyBagNameDirectionFlipped, "", "", true, false, false, false);
                propBag.Ref.CreateProperty<bool>(PropertyBagNameUpDownToggle, "", "", true, false, false, false);

                // Display names keyed by property name. The trailing spaces are part of the stored
                // strings.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTakeDamageAnimation] = "Take Damage     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagMoveRightUpAnimation] = "Right/Up           ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveLeftDownAnimation] = "Left/Down         ";
                propBag.Ref.FriendlyNameMapping[PropertyNameVelocity] = "Speed      ";
                propBag.Ref.FriendlyNameMapping[PropertyNamePatrolDistance] = "Right/Up Distance      ";
                propBag.Ref.FriendlyNameMapping[PropertyNamePatrolDistanceLeft] = "Left/Down Distance      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterHealth] = "Health         ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterDamage] = "Damage       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die         ";
                propBag.Ref.FriendlyNameMapping[propertyNameLootProperty] = "Loot to Drop";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDirectionFlipped] = "Direction Flip";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameUpDownToggle] = "Up/Down";

                velocity = propBag.Ref.GetProperty<float>(PropertyNameVelocity);
                patrolDistance = propBag.Ref.GetProperty<float>(PropertyNamePatrolDistance);
                patrolDistanceLeft = propBag.Ref.GetProperty<float>(PropertyNamePatrolDistanceLeft);
                health = propBag.Ref.GetProperty<int>(PropertyNameMonsterHealth);
                damage = propBag.Ref.GetProperty<float>(PropertyNameMonsterDamage);
                MoveRightUpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<Engine.Animation.SpriteAnimation>>(PropertyBagMoveRightUpAnimation);
                MoveLeftDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<Engine.Animation.SpriteAnimation>>(PropertyBagNameMoveLeftDownAnimation);
                TakeDamageAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<Engine.Animation.SpriteAnimation>>(PropertyBagNameTakeDamageAnimation);
                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<Engine.Animation.SpriteAnimation>>(PropertyBagNameDeathAnimation);
                lootToDrop = propBag.Ref.GetProperty<ObjectHandle<Engine.ContentTypes.PrefabWrapper>>(propertyNameLootProperty);
                directionFlipped = propBag.Ref.GetProperty<bool>(PropertyBagNameDirectionFlipped);
                upDownToggle = propBag.Ref.GetProperty<bool>(PropertyBagNameUpDownToggle);
                propBag.Ref.CreateProperty<ObjectHandle<Engine.Audio.AudioClip>>(PropertyNameTakeDamageSound, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<Engine.Audio.AudioClip>>(PropertyNameDeathSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameTakeDamageSound] = "Take Damage      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDeathSound] = "Death         ";
                takeDamageSound = propBag.Ref.GetProperty<ObjectHandle<Engine.Audio.AudioClip>>(PropertyNameTakeDamageSound);
                deathSound = propBag.Ref.GetProperty<ObjectHandle<Engine.Audio.AudioClip>>(PropertyNameDeathSound);
                propBag.Ref.ToolTipMapping[PropertyNameVelocity] = "This it the speed that the monster will move.";
                propBag.Ref.ToolTipMapping[PropertyNamePatrolDistance] = "This controls how far the monster will travel right before changing direction.";
                propBag.Ref.ToolTipMapping[PropertyNamePatrolDistanceLeft] = "This controls how far the monster will travel left before changing direction.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterHealth] = "This is the monsters health.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterDamage] = "This is the amount of damage this monster will do to the player if it hits the player.";
                propBag.Ref.ToolTipMapping[propertyNameLootProperty] = "This is the object the monster drops when it dies.";
                propBag.Ref.ToolTipMapping[PropertyBagNameDirectionFlipped] = "If you check this box the monster will start by patroling to the left or down if Up/Down is selected.";
                propBag.Ref.ToolTipMapping[PropertyBagNameUpDownToggle] = "If you check this box the monster will patrol Up and Down instead of the default Right to Left.";

                // The take-damage direction is read by getDamageDirection and the collision
                // handler. A player can only hurt the monster from the side this vector points to.
                propBag.Ref.CreateProperty<Vector2>(PropertyNameTakeDamageDirection, "", "", true, false, false, new Vector2(0, 1));
                propBag.Ref.FriendlyNameMapping[PropertyNameTakeDamageDirection] = "Take Damage Direction";
                takeDamageDirection = propBag.Ref.GetProperty<Vector2>(PropertyNameTakeDamageDirection);
            }
            // Runs on every call, including calls after the bag was set up, and refreshes the
            // transform that getPosition reads.
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            propertyBagInitialized = true;
        }

        /// <summary>
        /// Ignored while the damage window is open, so a single contact cannot strip several points
        /// of health in a row. Otherwise it plays the optional hit sound, opens the window and
        /// subtracts the damage. Health may go below zero, and Update treats any value of 0 or less
        /// as death.
        /// </summary>
        public void getHit(int damage)
        {
            if (health != null && !takeDamage)
            {
                if (takeDamageSound != null && takeDamageSound.Value != null && takeDamageSound.Value.ReferenceIsValid == true)
                {
                    systemProvider.GetSystem<Engine.Audio.IAudioManagerSystem>().PlayAudioClip(takeDamageSound.Value.Ref, false, false);
                }
                takeDamage = true;
                health.Value -= damage;
            }
        }
        /// <summary>
        /// Returns 0 when the property bag was never bound.
        /// </summary>
        public float getDamage()
        {
            if (damage != null)
            {
                return damage.Value;
            }
            return 0;
        }
        public const string PropertyNameTakeDamageDirection = "CStompDoombaDirection";
        Property<Vector2> takeDamageDirection;

        /// <summary>
        /// damage and takeDamageDirection are assigned in the same block of InitializePropertyBag,
        /// so the check on damage stands for both. Without a bag the method returns the default (0,
        /// 1).
        /// </summary>
        public Vector2 getDamageDirection()
        {
            if (damage != null)
            {
                return takeDamageDirection.Value;
            }
            return new Vector2(0, 1);
        }

        /// <summary>
        /// The sprite animator is fetched first because each branch below may start an animation on
        /// it.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            var spriteAnimator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // The collider is found through its base interface, so any collider type works. If
            // none is present yet, the subscription is retried next frame.
            if (!collisionRegistered)
            {
                var realCollider = EntityHandle.Ref.GetComponentOfBaseType(typeof(Engine.Physics.IComponentCollider));
                if (realCollider != null && realCollider.ReferenceIsValid == true)
                {
                    var realColliderComp = realCollider.BaseRef as Engine.Physics.IComponentCollider;
                    realColliderComp.EntityCollisionEvent += new EventHandler<Engine.Physics.EntityCollisionEventArgs>(RealCol_EntityCollisionEvent);
                    collisionRegistered = true;
                }
            }

            // A second chance to bind the bag when OnAdded ran before the bag existed. The rest of
            // Update dereferences the bag's properties, so the frame is skipped until the bag is
            // found.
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

            // The patrol pauses during the damage window, leaving the monster where the hit and
            // any knockback left it. The direction property is passed in so the helper can read
            // and change it.
            if (!takeDamage)
            {
                monsterPatrol.patrolStart(EntityHandle.Ref, CurrentDirectionProperty, velocity.Value,
                    patrolDistance.Value, patrolDistanceLeft.Value, directionFlipped.Value, false, upDownToggle.Value);
            }


            if (health.Value <= 0)
            {
                dying = true;
            }

            // Setting the speed property to 0 stops patrol movement while the death animation
            // plays, since the patrol step above still runs.
            if (dying)
            {
                velocity.Value = 0;

                if (deathAnimationProperty != null && deathAnimationProperty.Value != null && deathAnimationProperty.Value.Ref != null)
                {
                    // This is called again on every dying frame. Its flags differ from those used
                    // for the move animations.
                    spriteAnimator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true, false, false);
                }

                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

                // deathSoundStarted keeps the clip from being started again on each later frame of
                // the death sequence.
                if (deathSound != null && deathSound.Value != null && deathSound.Value.ReferenceIsValid == true && !deathSoundStarted)
                {
                    deathSoundStarted = true;
                    systemProvider.GetSystem<Engine.Audio.IAudioManagerSystem>().PlayAudioClip(deathSound.Value.Ref, false, false);
                }

                // MaxDuration is multiplied by 1000 to compare with the millisecond counter. For
                // example, 0.8 gives removal on the first frame after 800 ms of dying. The current
                // animation is the death animation if one was set, otherwise whatever was playing
                // before.
                if (dyingtimepassed > (spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000) && dead == false)
                {
                    // Loot is dropped before RemoveEntity, so dropLoot can still reach the parent
                    // scene and read this entity's position.
                    if (lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
                    {
                        dropLoot();
                    }
                    dead = true;
                    EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                    systemProvider.GetSystem<Engine.Systems.IAssetCacheSystem>().ForceUnload(this);
                }
            }

            // A non-dying hit shows the damage animation until takeDamageCounter passes 1000 ms.
            // Then the window closes and hits land again, so at most one hit counts per second.
            if (takeDamage == true && dying == false)
            {
                takeDamageTime += (float)time.ElapsedGameTime.TotalMilliseconds;
                if (TakeDamageAnimationProperty != null && TakeDamageAnimationProperty.Value != null && TakeDamageAnimationProperty.Value.Ref != null)
                {
                    spriteAnimator.StartAnimation(TakeDamageAnimationProperty.Value.Ref, true, false, false, false, false);
                }

                takeDamageCounter += (float)time.ElapsedGameTime.TotalMilliseconds;

                if (takeDamageCounter > 1000)
                {
                    takeDamage = false;
                    takeDamageCounter = 0;
                }
            }
            else
            {
                // Picks the move animation from the sign of the direction: (1, 0) or (0, 1) gives
                // Right/Up, and (-1, 0) or (0, -1) gives Left/Down. Both branches require the
                // Right/Up property and its value to be set.
                if (!dying && MoveRightUpAnimationProperty != null && MoveRightUpAnimationProperty.Value != null)
                {
                    if ((MoveRightUpAnimationProperty != null && MoveRightUpAnimationProperty.Value.Ref != null && CurrentDirection.X == 1) || CurrentDirection.Y == 1)
                    {
                        spriteAnimator.StartAnimation(MoveRightUpAnimationProperty.Value.Ref, false, true, false, false, false);
                    }
                    else if (MoveLeftDownAnimationProperty != null && MoveLeftDownAnimationProperty.Value != null && MoveLeftDownAnimationProperty.Value.Ref != null && (CurrentDirection.X == -1 || CurrentDirection.Y == -1))
                    {
                        spriteAnimator.StartAnimation(MoveLeftDownAnimationProperty.Value.Ref, false, true, false, false, false);
                    }
                }
            }
        }
        /// <summary>
        /// Starts the death sequence on the next Update without touching health.
        /// </summary>
        public void startDeathAnimation()
        {
            dying = true;
        }

        /// <summary>
        /// Handles each contact reported by this entity's collider. It looks up every component
        /// type it reacts to on the other entity, and each kind of contact is handled in its own
        /// block, so one contact can trigger several blocks.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, Engine.Physics.EntityCollisionEventArgs e)
        {
            var tileCollider = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
            ObjectHandle<TopDownPatrolMonster> doomba = e.CollidedEntity.GetComponent<TopDownPatrolMonster>();
            ObjectHandle<CSpike> spike = e.CollidedEntity.GetComponent<CSpike>();
            ObjectHandle<CProjectile> proj = e.CollidedEntity.GetComponent<CProjectile>();
            ObjectHandle<CMazePlayer> player = e.CollidedEntity.GetComponent<CMazePlayer>();
            ObjectHandle<CPuzzlePlayer> player3 = e.CollidedEntity.GetComponent<CPuzzlePlayer>();
            ObjectHandle<CRPGPlayer> player2 = e.CollidedEntity.GetComponent<CRPGPlayer>();
            ObjectHandle<CRPGPlayer_SpriteBased> player4 = e.CollidedEntity.GetComponent<CRPGPlayer_SpriteBased>();

            if (tileCollider != null && tileCollider.ReferenceIsValid)
            {
                // A wall reverses only the axis the monster is moving into. Moving (1, 0) into a
                // wall whose normal is (-1, 0) matches -CurrentDirection, so the direction becomes
                // (-1, 0). Side or diagonal normals, and contacts that do not exactly equal
                // -CurrentDirection, leave the direction unchanged.
                if (e.ContactInformation.ContactNormal.X == 1.0f || e.ContactInformation.ContactNormal.X == -1.0f)
                {
                    var testDirection = (CurrentDirection) * -1;
                    if (e.ContactInformation.ContactNormal.X == testDirection.X && e.ContactInformation.ContactNormal.Y == testDirection.Y)
                    {
                        CurrentDirection = new Vector2(CurrentDirection.X * -1, CurrentDirection.Y);
                        monsterPatrol.patrolHasHitAWall();
                    }
                }
                // Same test on the vertical axis. Moving (0, -1) into a normal of (0, 1) turns the
                // direction to (0, 1).
                if (e.ContactInformation.ContactNormal.Y == 1.0f || e.ContactInformation.ContactNormal.Y == -1.0f)
                {
                    var testDirection = CurrentDirection * -1;
                    if (e.ContactInformation.ContactNormal.X == testDirection.X && e.ContactInformation.ContactNormal.Y == testDirection.Y)
                    {
                        CurrentDirection = new Vector2(CurrentDirection.X, CurrentDirection.Y * -1);
                        monsterPatrol.patrolHasHitAWall();
                    }
                }
            }
            // When two monsters touch, the direction is flipped on the axis of the contact, as
            // with walls.
            if (doomba != null && doomba.ReferenceIsValid == true)
            {
                if (e.ContactInformation.ContactNormal.X == 1.0f || e.ContactInformation.ContactNormal.X == -1.0f)
                {
                    var testDirection = (CurrentDirection) * -1;
                    if (e.ContactInformation.ContactNormal.X == testDirection.X && e.ContactInformation.ContactNormal.Y == testDirection.Y)
                    {
                        CurrentDirection = new Vector2(CurrentDirection.X * -1, CurrentDirection.Y);
                        monsterPatrol.patrolHasHitAWall();
                    }
                }
                if (e.ContactInformation.ContactNormal.Y == 1.0f || e.ContactInformation.ContactNormal.Y == -1.0f)
                {
                    var testDirection = CurrentDirection * -1;
                    if (e.ContactInformation.ContactNormal.X == testDirection.X && e.ContactInformation.ContactNormal.Y == testDirection.Y)
                    {
                        CurrentDirection = new Vector2(CurrentDirection.X, CurrentDirection.Y * -1);
                        monsterPatrol.patrolHasHitAWall();
                    }
                }
            }

            // Spike contact kills outright by zeroing health as well as setting dying.
            if (spike != null && spike.ReferenceIsValid == true)
            {
                health.Value = 0;
                dying = true;
            }
            // Only projectiles marked as fired by the player push the monster back. Nothing here
            // takes health away.
            if (proj != null && proj.ReferenceIsValid == true && proj.Ref.originatedFromPlayer == true)
            {
                KnockBack.knockMeBack(EntityHandle.Ref, e, 1.5f, true);
            }
            // The negated take-damage direction is the contact normal that marks a hit on the
            // vulnerable side. With the default (0, 1), a normal of (0, -1) counts as the player
            // striking that side.
            if (player != null && player.ReferenceIsValid == true)
            {
                float takeDamageXDirection = takeDamageDirection.Value.X * -1;
                float takeDamageYDirection = takeDamageDirection.Value.Y * -1;
                // A player that is attacking always lands its melee damage and a knockback of
                // strength 1, whatever the contact side.
                if (player.Ref.attacking == true)
                {
                    if (!takeDamage)
                    {
                        getHit((int)(player.Ref.meleeAttackDamage.Value));
                        KnockBack.knockMeBack(EntityHandle.Ref, e, 1f, true);
                    }
                }
                else if (e.ContactInformation.ContactNormal.X == takeDamageXDirection && e.ContactInformation.ContactNormal.Y == takeDamageYDirection)
                {
                    if (!takeDamage)
                    {
                        getHit(1);
                    }
                }
                else if (!takeDamage)
                {
                    // On any other side the player is hurt instead, pushed along the negated
                    // contact normal. This is skipped while the monster's own damage window is
                    // open.
                    player.Ref.getHit((int)damage.Value, 5, new Vector3(e.ContactInformation.ContactNormal.X * -1, e.ContactInformation.ContactNormal.Y * -1, 0));
                }
            }

            // The other player types follow the same side test but have no attack case. They are
            // hurt and pushed along the monster's current direction, and their damage is not gated
            // by the monster's damage window.
            if (player3 != null && player3.ReferenceIsValid == true)
            {
                float takeDamageXDirection = takeDamageDirection.Value.X * -1;
                float takeDamageYDirection = takeDamageDirection.Value.Y * -1;
                if (e.ContactInformation.ContactNormal.X == takeDamageXDirection && e.ContactInformation.ContactNormal.Y == takeDamageYDirection)
                {
                    if (!takeDamage)
                    {
                        getHit(1);
                    }
                }
                else
                {
                    player3.Ref.getHit((int)damage.Value, 5, new Vector3(CurrentDirection.X, CurrentDirection.Y, 0));
                }
            }

            if (player2 != null && player2.ReferenceIsValid == true)
            {
                float takeDamageXDirection = takeDamageDirection.Value.X * -1;
                float takeDamageYDirection = takeDamageDirection.Value.Y * -1;
                if (e.ContactInformation.ContactNormal.X == takeDamageXDirection && e.ContactInformation.ContactNormal.Y == takeDamageYDirection)
                {
                    if (!takeDamage)
                    {
                        getHit(1);
                    }
                }
                else
                {
                    player2.Ref.getHit((int)damage.Value, 5, new Vector3(CurrentDirection.X, CurrentDirection.Y, 0));
                }
            }

            if (player4 != null && player4.ReferenceIsValid == true)
            {
                float takeDamageXDirection = takeDamageDirection.Value.X * -1;
                float takeDamageYDirection = takeDamageDirection.Value.Y * -1;
                if (e.ContactInformation.ContactNormal.X == takeDamageXDirection && e.ContactInformation.ContactNormal.Y == takeDamageYDirection)
                {
                    if (!takeDamage)
                    {
                        getHit(1);
                    }
                }
                else
                {
                    player4.Ref.getHit((int)damage.Value, 5, new Vector3(CurrentDirection.X, CurrentDirection.Y, 0));
                }
            }
        }
        /// <summary>
        /// Milliseconds since the damage window opened, reset to 0 when Update closes the window.
        /// </summary>
        float takeDamageCounter = 0.0f;
        /// <summary>
        /// Returns the transform position multiplied by 100, so (1.5, 2) gives (150, 200). Before
        /// InitializePropertyBag has set the transform, it returns (100, 100).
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
        /// Creates an instance of the configured prefab through the asset cache. It gets the
        /// instance's entity handle from the asset cache of the provider the asset came from,
        /// places it at this monster's X and Y with Z set to 0, and adds it to this monster's
        /// scene.
        /// </summary>
        void dropLoot()
        {
            if (lootToDrop != null)
            {
                var prefabObjHandle = lootToDrop.Value;

                var asset = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(prefabObjHandle.Ref);

                var ent = (ObjectHandle<Engine.Entities.EntityBase>)asset.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(asset.WrappedObject.BaseRef);

                ent.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X,
                        EntityHandle.Ref.Transform.Ref.Position.Y, 0);

                EntityHandle.Ref.ParentScene.Ref.AddEntity(ent);
            }
        }
    }
}
