/*
 * Teleports player-controlled entities and projectiles between portal entities that share a
 * channel number. Each portal registers its editable settings in the entity's property bag, then
 * subscribes to its collider's collision event from Update once a collider exists. On a collision,
 * the handler looks for the nearest other portal on the same channel and, unless the entity has
 * just arrived here, moves the entity to that portal, optionally re-aiming its velocity along this
 * portal's exit direction. The destination records each arrival in a set so the entity does not
 * bounce straight back, and its Update releases the entity it last refused once that entity is
 * more than 1.5 units away.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;
using System.Collections.Generic;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CPortal : CScriptable
    {
        /// <summary>
        /// These strings are the creation keys, the lookup keys and the FriendlyNameMapping and
        /// ToolTipMapping keys in the entity's CPropertyBag, so one constant ties all of those
        /// together.
        /// </summary>
        public const string PropertyBagNamePortalAnimation = "Portal Animation";
        public const string PropertyBagNameEnterPortalAnimation = "Enter Portal Animation";
        public const string PropertyBagNameExitPortalAnimation = "Exit Portal Animation";
        public const string PropertyBagNamePortalChannel = "Portal Channel";
        public const string PropertyBagNamePortalAcceleration = "Portal Acceleration";
        public const string PropertyBagNamePortalSound = "Portal Sound";
        /// <summary>
        /// The same name is used twice: for the bag's exit direction, which defaults to (0, 1), and
        /// for this component's own CurrentDirection property, which defaults to (-1, 0) in
        /// InitializeProperties.
        /// </summary>
        public const string PropertyNamePortalDirection = "Exit Direction";
        /// <summary>
        /// When this bag value is false, teleports keep the entity's velocity unchanged and no
        /// momentum is added.
        /// </summary>
        public const string PropertyBagNamePortalDirectionEnabled = "Force Exit Direction";


        public Property<string> PortalTextProperty;
        public Property<ObjectHandle<SpriteAnimation>> portalAnimationProperty;
        public Property<ObjectHandle<SpriteAnimation>> enterPortalAnimationProperty;
        public Property<ObjectHandle<SpriteAnimation>> exitPortalAnimationProperty;
        /// <summary>
        /// Two portals pair only when their channel values are equal, as compared in
        /// getClosestPortal.
        /// </summary>
        Property<int> portalChannelProperty;
        /// <summary>
        /// Only platforming and shooting players use this value, and only when it is above 0 and
        /// the exit direction is enabled.
        /// </summary>
        Property<int> portalAccelerationProperty;
        Property<ObjectHandle<AudioClip>> portalAudioClip;
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        /// <summary>
        /// During a directional teleport the source portal writes its own exit direction into this
        /// property on the destination, and the new velocity is then read back from it.
        /// </summary>
        private Property<Vector2> CurrentDirectionProperty;
        /// <summary>
        /// This is the direction of the portal the entity leaves through, not the one it arrives
        /// at.
        /// </summary>
        Property<Vector2> portalDirection;
        Property<bool> portalDirectionEnabled;






        public Vector2 CurrentDirection
        {
            get => CurrentDirectionProperty.Value;
            set => CurrentDirectionProperty.Value = value;
        }


        public CPortal(ISystemProvider systemProvider)
            : base(systemProvider)
        { }

        /// <summary>
        /// The bag is set up as soon as the component is attached. Update retries the setup if
        /// propBag is still null.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();            
            // This property belongs to the component itself and is serializable, unlike the bag
            // entries created in InitializePropertyBag.
            CurrentDirectionMetadata = CreateProperty<Vector2>(PropertyNamePortalDirection, category: "category",
                              description: "description",
                              serializable: true,
                              inheritancePropertyName: string.Empty,
                              defaultValue: new Vector2(-1, 0));

            CurrentDirectionProperty = GetProperty(CurrentDirectionMetadata);
            // Clearing the flag makes the next Update subscribe to the collider again.
            collisionRegistered = false;
        }

        bool collisionRegistered;
        bool propertyBagInitialized;
        ObjectHandle<CRigidBody> rigidBody;
        CTransform transform;
        CSpriteAnimator animator;
        ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// Holds entities that arrived here by teleport. They may not leave through this portal
        /// until checkCurrentEntityDistance removes them.
        /// </summary>
        HashSet<EntityBase> EntitiesRecentlyTeleportedToThis;
        /// <summary>
        /// This is the last entity whose teleport from here was refused. Update polls its distance,
        /// and a successful teleport away clears it.
        /// </summary>
        EntityBase currentEntity;

        /// <summary>
        /// The bag entries are created only on the first call, guarded by propertyBagInitialized.
        /// Everything after that block runs on every call, so a repeat call empties the
        /// recently-teleported set and reads the animator and transform again.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePortalAnimation, "", "", true, false, false, (SpriteAnimation)null);
                propBag.Ref.FriendlyNameMapping["Portal Animation"] = "Portal      ";
                portalAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePortalAnimation);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameEnterPortalAnimation, "", "", true, false, false, (SpriteAnimation)null);
                propBag.Ref.FriendlyNameMapping["Enter Portal Animation"] = "Enter Portal      ";
                enterPortalAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameEnterPortalAnimation);
                
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameExitPortalAnimation, "", "", true, false, false, (SpriteAnimation)null);
                propBag.Ref.FriendlyNameMapping["Exit Portal Animation"] = "Exit Portal      ";
                exitPortalAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameExitPortalAnimation);

                propBag.Ref.CreateProperty<int>(PropertyBagNamePortalChannel, "", "", true, false, false, defaultValue: 1);
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePortalChannel] = PropertyBagNamePortalChannel;
                propBag.Ref.ToolTipMapping[PropertyBagNamePortalChannel] = "A portal will send the player to the clostest portal that is on the same channel. If a portal's channel is 5, it will only teleport the player to other portals that have channel 5.";
                portalChannelProperty = propBag.Ref.GetProperty<int>(PropertyBagNamePortalChannel);

                propBag.Ref.CreateProperty<int>(PropertyBagNamePortalAcceleration, "", "", true, false, false, defaultValue: 0);
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePortalAcceleration] = "Portal Momentum";
                propBag.Ref.ToolTipMapping[PropertyBagNamePortalAcceleration] = "The force added to something when it travels through a portal.";
                portalAccelerationProperty = propBag.Ref.GetProperty<int>(PropertyBagNamePortalAcceleration);

                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyBagNamePortalSound, "", "", true, false, false, (AudioClip)null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePortalSound] = PropertyBagNamePortalSound;
                portalAudioClip = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyBagNamePortalSound);

                propBag.Ref.CreateProperty<Vector2>(PropertyNamePortalDirection, string.Empty, string.Empty, true, false, false, new Vector2(0, 1));
                propBag.Ref.FriendlyNameMapping[PropertyNamePortalDirection] = "Portal Direction ";
                propBag.Ref.ToolTipMapping[PropertyNamePortalDirection] = "Pick a direction that you want the portal to shoot the player out after a teleport. The portal will shoot the player out in that direction at the same speed the player entered but in the new direction.";
                portalDirection = propBag.Ref.GetProperty<Vector2>(PropertyNamePortalDirection);

                propBag.Ref.CreateProperty<bool>(PropertyBagNamePortalDirectionEnabled, "", "", true, false, false, false);
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePortalDirectionEnabled] = "Enable Portal Direction";
                propBag.Ref.ToolTipMapping[PropertyBagNamePortalDirectionEnabled] = "This checkbox makes the portal able to shoot the player out at a custom direction after they teleport. If this box is not checked the player will teleport like normal.";
                portalDirectionEnabled = propBag.Ref.GetProperty<bool>(PropertyBagNamePortalDirectionEnabled);


            }
            propertyBagInitialized = true;
            EntitiesRecentlyTeleportedToThis = new HashSet<EntityBase>();

            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            // The idle portal animation becomes the animator's default, through an asset-cache
            // handle, only when an animator exists and a valid animation is set.
            if (animator != null && portalAnimationProperty.Value?.ReferenceIsValid == true)
            {
                animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(portalAnimationProperty.Value.Ref);
                animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
            }
        }

        public override void Update(Microsoft.Xna.Framework.GameTime time)
        {
            base.Update(time);
            // The animator is read again every frame, so the enter and exit animations use
            // whatever animator the entity currently has.
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // Collisions are not seen until a valid collider component is found. After that the
            // handler is subscribed exactly once, unless InitializeProperties clears the flag.
            if (!collisionRegistered)
            {
                ObjectHandle collider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));

                if (collider != null && collider.ReferenceIsValid)
                {
                    var realCol = collider.BaseRef as IComponentCollider;
                    realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
            }

            // If the bag is still missing after the retry, the rest of the frame is skipped,
            // including the distance check that releases arrived entities.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null) return;
            }

            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }

            if (currentEntity != null)
            {
                checkCurrentEntityDistance();
            }          

        }

        /// <summary>
        /// Returns the origin when the transform has not been read yet.
        /// </summary>
        private Vector3 getPosition()
        {
            if (transform == null)
            {
                return new Vector3(0, 0, 0);
            }
            return new Vector3(transform.Position.X, transform.Position.Y, transform.Position.Z);
        }

        /// <summary>
        /// Scans every CPortal the engine finds, keeps those on this channel other than this one,
        /// and returns the nearest, or null if there is none. For example, from A at (0,0) on
        /// channel 1, with B at (10,0) on channel 1, C at (4,0) on channel 2 and D at (-6,0) on
        /// channel 1, B is picked first at 10, then replaced by D at 6, and C is skipped.
        /// </summary>
        private ObjectHandle<CPortal> getClosestPortal(bool useSelfAsFallback)
        {
            List<ObjectHandle<CPortal>> allPortals = EntityHandle.Ref.Engine.FindComponents<CPortal>();
            ObjectHandle<CPortal> closest = null;
            float closestDistance = 0;
            foreach (ObjectHandle<CPortal> currportal in allPortals)
            {
                if ((this != currportal.Ref) && portalChannelProperty.Value == currportal.Ref.portalChannelProperty.Value)
                {
                    Vector3 portalPos = currportal.Ref.getPosition();
                    Vector3 portalPos2 = new Vector3(transform.Position.X, transform.Position.Y, transform.Position.Z);
                    float currDistance = Vector3.Distance(portalPos, portalPos2);
                    // A closestDistance of 0 marks that nothing has been chosen yet. Because the
                    // test is <=, a tie goes to the portal found later in the list.
                    if (currDistance <= closestDistance || closestDistance == 0)
                    {
                        closest = currportal;
                        closestDistance = currDistance;
                    }
                }
                else if ((allPortals.Count == 1 && portalChannelProperty.Value == currportal.Ref.portalChannelProperty.Value) && useSelfAsFallback)
                {
                    // This is reached only when this portal is the only one in the engine and
                    // useSelfAsFallback is true. Every caller here passes false.
                    closest = currportal;
                }
            }

            if (closest != null)
            {
                return closest;
            }

            return null;
        }

        /// <summary>
        /// Measures the distance in X and Y only, ignoring Z. For example, with the portal at (0,0)
        /// and the entity at (1,1.2), the distance is sqrt(1 + 1.44) ≈ 1.56, which is above 1.5, so
        /// the entity may use this portal again.
        /// </summary>
        private void checkCurrentEntityDistance()
        {
            ObjectHandle<CTransform> entityTransform = currentEntity.GetComponent<CTransform>();
            Vector3 entityPos = entityTransform.Ref.Position;
            Vector3 portalPos = getPosition();
            Vector2 toPortalVector = new Vector2(portalPos.X - entityPos.X, portalPos.Y - entityPos.Y);
            float distToPortal = (float)System.Math.Sqrt((toPortalVector.X * toPortalVector.X) + (toPortalVector.Y * toPortalVector.Y));
            if (distToPortal > 1.5)
            {
                EntitiesRecentlyTeleportedToThis.Remove(currentEntity);
            }
        }

        /// <summary>
        /// Runs on the source portal: it plays the enter animation and stops tracking any refused
        /// entity.
        /// </summary>
        private void OnEntityTeleportedAwayFrom(EntityBase teleportedEntity)
        {
            if (animator != null && enterPortalAnimationProperty.Value?.ReferenceIsValid == true)
            {
                animator.StartAnimation(enterPortalAnimationProperty.Value.Ref, true, false, false, false, false);
            }
            currentEntity = null;
        }

        /// <summary>
        /// Runs on the destination portal. Adding the entity to the set is what makes the arrival's
        /// own collision with this portal be refused. Adding an entity that is already in the set
        /// has no effect.
        /// </summary>
        private void OnEntityTeleportedTo(EntityBase teleportedEntity)
        {
            if (animator != null && exitPortalAnimationProperty.Value?.ReferenceIsValid == true)
            {
                animator.StartAnimation(exitPortalAnimationProperty.Value.Ref, true, false, false, false, false);
            }

            if (portalAudioClip != null && portalAudioClip.Value != null && portalAudioClip.Value.ReferenceIsValid)
            {
                systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(portalAudioClip.Value.Ref, false, false);
            }

            EntitiesRecentlyTeleportedToThis.Add(teleportedEntity);
        }

        private bool CanTeleportFromHere(EntityBase toCheck)
        {
            if (EntitiesRecentlyTeleportedToThis.Contains(toCheck))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing when destinationPortal is null. Otherwise it notifies both portals, places
        /// the entity at the destination's position, Z included, and optionally redirects its
        /// velocity.
        /// </summary>
        public void TeleportEntityFromThisPortal(EntityBase toTeleport, CPortal destinationPortal, bool directionEnabled)
        {
            if (destinationPortal != null)
            {
                // The destination marks the entity before it is moved, so that when the entity
                // touches the destination it is already blocked from teleporting back.
                destinationPortal.OnEntityTeleportedTo(toTeleport);
                OnEntityTeleportedAwayFrom(toTeleport);
                // This local is the teleported entity's transform and hides the portal's own
                // transform field.
                CTransform transform = toTeleport.GetComponent<CTransform>().Ref;
                transform.Position = destinationPortal.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;
                if (directionEnabled)
                {
                    ObjectHandle<CRigidBody> crb = toTeleport.GetComponent<CRigidBody>();

                    // The speed includes Z, while the direction is applied to X and Y only and Z
                    // is kept. For example, velocity (3,4,2) has speed sqrt(29) ≈ 5.39, so
                    // direction (0,1) gives (0, 5.39, 2). The direction is not normalised, so
                    // (0,2) doubles the speed.
                    Vector3 oldVelocity = crb.Ref.Velocity;
                    destinationPortal.CurrentDirection = portalDirection.Value;
                    float speed = oldVelocity.Length();
                    Vector2 newVelo = speed * destinationPortal.CurrentDirection;
                    crb.Ref.Velocity = new Vector3(newVelo.X, newVelo.Y, oldVelocity.Z);
                }
            }
        }

        private bool shouldTeleportFromHere()
        {
            // Passing false means the entity never teleports onto this same portal, even when it
            // is the only one on its channel.
            ObjectHandle<CPortal> closePortal = getClosestPortal(false);
            if (closePortal != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the collided entity for each of seven controller components, and each matching
        /// block runs on its own. A block teleports the entity when it did not just arrive here and
        /// a partner portal exists. Otherwise it records the entity as currentEntity so Update can
        /// release it later.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            ObjectHandle<PlatformingPlayer> otherPlatformControl = e.CollidedEntity.GetComponent<PlatformingPlayer>();
            ObjectHandle<CShootingPlayer_V2> otherShootControl = e.CollidedEntity.GetComponent<CShootingPlayer_V2>();
            ObjectHandle<CProjectile> projectile = e.CollidedEntity.GetComponent<CProjectile>();
            ObjectHandle<CRPGPlayer> rpgControl = e.CollidedEntity.GetComponent<CRPGPlayer>();
            ObjectHandle<CRPGPlayer_SpriteBased> rpgControlSprite = e.CollidedEntity.GetComponent<CRPGPlayer_SpriteBased>();
            ObjectHandle<CMazePlayer> mazeControl = e.CollidedEntity.GetComponent<CMazePlayer>();
            ObjectHandle<CRunningPlayer> runningPlayer = e.CollidedEntity.GetComponent<CRunningPlayer>();
            if (otherPlatformControl != null && otherPlatformControl.ReferenceIsValid)
            {
                bool shouldTel = shouldTeleportFromHere();
                bool canTel = CanTeleportFromHere(e.CollidedEntity);
                if (canTel && shouldTel)
                {
                    // Before the move, the player is aimed along the exit direction's X, flagged
                    // as taking damage and made airborne.
                    otherPlatformControl.Ref.direction = portalDirection.Value.X;
                    otherPlatformControl.Ref.takingDamage = true;
                    otherPlatformControl.Ref.grounded = false;
                    TeleportEntityFromThisPortal(e.CollidedEntity, getClosestPortal(false).Ref, portalDirectionEnabled.Value);
                    //Added acceleration based on direction + magnitude 


                    if ((portalAccelerationProperty!= null) && portalAccelerationProperty.Value > 0 && portalDirectionEnabled.Value)
                    { 

                        if (portalDirection.Value.X != 0)
                        {
                            // An X component in the exit direction sets the player's horizontal
                            // speed to the momentum value directly. For example, momentum 8 gives
                            // currentVolcity 8.
                            otherPlatformControl.Ref.currentVolcity = portalAccelerationProperty.Value;
                        }
                        if (portalDirection.Value.Y != 0)
                        {
                            // A Y component sets the vertical velocity to momentum × Y, keeps X
                            // and zeroes Z. For example, momentum 8 with direction (0, -1) gives a
                            // vertical velocity of -8.
                            otherPlatformControl.Ref.rigidBody.Velocity = new Vector3(otherPlatformControl.Ref.rigidBody.Velocity.X, portalAccelerationProperty.Value * portalDirection.Value.Y, 0);
                            otherPlatformControl.Ref.takingDamage = false;
                        }
                    }
                    //if taking damge and is grounded set taking damage to false so that teleporting into blocks (to solve softlock)
                    if (otherPlatformControl.Ref.takingDamage && otherPlatformControl.Ref.grounded)
                    {
                        otherPlatformControl.Ref.takingDamage = false;
                    }
                }
                else
                {
                    currentEntity = e.CollidedEntity;
                }
            }
            // This follows the platforming block, but grounded is not touched here.
            if (otherShootControl != null && otherShootControl.ReferenceIsValid)
            {
                bool shouldTel = shouldTeleportFromHere();
                bool canTel = CanTeleportFromHere(e.CollidedEntity);
                if (canTel && shouldTel)
                {
                    otherShootControl.Ref.direction = portalDirection.Value.X;
                    otherShootControl.Ref.takingDamage = true;
                    TeleportEntityFromThisPortal(e.CollidedEntity, getClosestPortal(false).Ref, portalDirectionEnabled.Value);
                    if ((portalAccelerationProperty != null) && portalAccelerationProperty.Value > 0 && portalDirectionEnabled.Value)
                    {
                        if (portalDirection.Value.X != 0)
                        {
                            otherShootControl.Ref.currentVolcity = portalAccelerationProperty.Value;
                        }
                        if (portalDirection.Value.Y != 0)
                        {
                            otherShootControl.Ref.rigidBody.Velocity = new Vector3(otherShootControl.Ref.rigidBody.Velocity.X, portalAccelerationProperty.Value * portalDirection.Value.Y, 0);
                            otherShootControl.Ref.takingDamage = false;
                        }
                    }
                    // This check clears takingDamage whichever path was taken, so the shooting
                    // player never keeps the flag after a teleport.
                    if (otherShootControl.Ref.takingDamage)
                    {
                        otherShootControl.Ref.takingDamage = false;
                    }
                }
                else
                {
                    currentEntity = e.CollidedEntity;
                }
            }
            if (projectile != null && projectile.ReferenceIsValid)
            {
                bool shouldTel = shouldTeleportFromHere();
                bool canTel = CanTeleportFromHere(e.CollidedEntity);
                if (canTel && shouldTel)
                {
                    // The projectile's own direction is set even when the exit direction is
                    // disabled. Its rigid-body velocity changes only when the exit direction is
                    // enabled.
                    projectile.Ref.CurrentDirection = portalDirection.Value;
                    TeleportEntityFromThisPortal(e.CollidedEntity, getClosestPortal(false).Ref, portalDirectionEnabled.Value);
                }
                else
                {
                    currentEntity = e.CollidedEntity;
                }
            }
            // The RPG, sprite-based RPG and maze players only move and optionally get redirected.
            // No controller state is changed.
            if (rpgControl != null && rpgControl.ReferenceIsValid)
            {
                bool shouldTel = shouldTeleportFromHere();
                bool canTel = CanTeleportFromHere(e.CollidedEntity);
                if (canTel && shouldTel)
                {
                    TeleportEntityFromThisPortal(e.CollidedEntity, getClosestPortal(false).Ref, portalDirectionEnabled.Value);
                }
                else
                {
                    currentEntity = e.CollidedEntity;
                }
            }
            if (rpgControlSprite != null && rpgControlSprite.ReferenceIsValid)
            {
                bool shouldTel = shouldTeleportFromHere();
                bool canTel = CanTeleportFromHere(e.CollidedEntity);
                if (canTel && shouldTel)
                {
                    TeleportEntityFromThisPortal(e.CollidedEntity, getClosestPortal(false).Ref, portalDirectionEnabled.Value);
                }
                else
                {
                    currentEntity = e.CollidedEntity;
                }
            }
            if (mazeControl != null && mazeControl.ReferenceIsValid)
            {
                bool shouldTel = shouldTeleportFromHere();
                bool canTel = CanTeleportFromHere(e.CollidedEntity);
                if (canTel && shouldTel)
                {
                    TeleportEntityFromThisPortal(e.CollidedEntity, getClosestPortal(false).Ref, portalDirectionEnabled.Value);
                }
                else
                {
                    currentEntity = e.CollidedEntity;
                }
            }
            // This has the same outcome as the blocks above, written with a nested check and an
            // early return instead of else.
            if (runningPlayer != null && runningPlayer.ReferenceIsValid)
            {
                bool shouldTel = shouldTeleportFromHere();
                bool canTel = CanTeleportFromHere(e.CollidedEntity);
                if (canTel)
                {
                    if (shouldTel)
                    {
                        TeleportEntityFromThisPortal(e.CollidedEntity, getClosestPortal(false).Ref, portalDirectionEnabled.Value);
                        return;
                    }
                }
                currentEntity = e.CollidedEntity;
            }
        }
    }       
}
