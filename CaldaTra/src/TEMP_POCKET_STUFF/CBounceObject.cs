/*
 * Makes an entity act as a bouncer. When certain player or monster entities touch its collider, it
 * overwrites their rigid-body X and Y velocity with a configured force along a configured
 * direction, plays an optional sound, and switches its sprite from a resting animation to a bounce
 * animation for one animation length. The settings live in the entity's CPropertyBag, which
 * InitializePropertyBag fills on OnAdded, or later from Update if the bag is still missing. Update
 * hooks the collision event once a collider exists and drives the animation state. The collision
 * handler calls BounceMe, which calls getHit to set the hasBounced flag that Update then consumes.
 */
using Microsoft.Xna.Framework;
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
    public class CBounceObject : CScriptable
    {
        /// <summary>
        /// When true, Update starts neither the bounce nor the resting animation and the bounce
        /// timer stops advancing, but collisions still bounce entities.
        /// </summary>
        public bool dying;
        PropertyMetadata<Vector2> CurrentDirectionMetadata;
        Property<Vector2> CurrentDirectionProperty;
        /// <summary>
        /// Backed by the component's own property, not the property bag. BounceMe and the collision
        /// handler read bouncerDirection from the bag instead, so setting this value does not
        /// change the bounce.
        /// </summary>
        public Vector2 CurrentDirection { get { return CurrentDirectionProperty.Value; } set { CurrentDirectionProperty.Value = value; } }

        /// <summary>
        /// Filled from the entity's CPropertyBag in InitializePropertyBag; Update returns early on
        /// every frame while it is still null.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;
        public const string PropertyBagDefaultAnimation = "CStompDoombaMonsterMoveAnimation";
        public const string PropertyBagNameBounceAnimation = "CBounceObjectBounceAnimation";
        public const string PropertyNameBounceForce = "CBounceObjectForce";
        public const string PropertyNameBouncerDirection = "Bounce Direction";
        private const string PropertyNameBounceSound = "CStompDoombaPropertyNameTakeDamageSound";
        private Property<ObjectHandle<AudioClip>> bounceSound;
        public CBounceObject(ISystemProvider systemProvider) : base(systemProvider)
        {

        }
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            // Creates the bag entries as soon as the component joins an entity; Update calls this
            // again if propBag is still null.
            InitializePropertyBag();

        }
        Property<float> bounceForce;

        /// <summary>
        /// Set by getHit and cleared by Update once hasBouncedTime, counted in milliseconds, passes
        /// the length of the current animation.
        /// </summary>
        bool hasBounced = false;
        float hasBouncedTime = 0;


        Property<ObjectHandle<SpriteAnimation>> restingAnimation;
        Property<ObjectHandle<SpriteAnimation>> BounceAnimation;

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // The default direction (0,1) matches the default given to the bag entry of the same
            // name below.
            CurrentDirectionMetadata = CreateProperty<Vector2>(PropertyNameBouncerDirection, "category", "description", true, string.Empty, new Vector2(0, 1));
            CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata);
            // Clearing this makes the next Update search for a collider and subscribe to its
            // collision event.
            collisionRegistered = false;

        }

        bool collisionRegistered = false;
        
        bool propertyBagInitialized = false;
        public void InitializePropertyBag()
        {
            // The bag entries are created only once per instance, while the transform below is
            // fetched again on every call.
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                // The bounce force defaults to 15; getBounceForce falls back to 5 only while this
                // property has not yet been fetched.
                propBag.Ref.CreateProperty<float>(PropertyNameBounceForce, "", "", true, false, false, 15);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagDefaultAnimation, "", "", true, false, false, null);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameBounceAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameBounceAnimation] = "Bounce     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagDefaultAnimation] = "Default        ";

				propBag.Ref.FriendlyNameMapping[PropertyNameBounceForce] = "Bounce Force    ";
				propBag.Ref.ToolTipMapping[PropertyNameBounceForce] = "This is how hard things will bounce off the bounce object.";

                bounceForce = propBag.Ref.GetProperty<float>(PropertyNameBounceForce);

                restingAnimation = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagDefaultAnimation);
                BounceAnimation = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameBounceAnimation);

                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameBounceSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameBounceSound] = "Bounce      ";
                bounceSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameBounceSound);


                // With this default of (0,1) and the default force of 15, BounceMe sets a hit
                // entity's X,Y velocity to (0,15).
                propBag.Ref.CreateProperty<Vector2>(PropertyNameBouncerDirection, "", "", true, false, false, new Vector2(0, 1));
                propBag.Ref.FriendlyNameMapping[PropertyNameBouncerDirection] = "Bounce Direction ";
                propBag.Ref.ToolTipMapping[PropertyNameBouncerDirection] = "This is what direction something will bounce away from a bounce object when they hit it.";
                bouncerDirection = propBag.Ref.GetProperty<Vector2>(PropertyNameBouncerDirection);
            }
            // This runs outside the guard, so the transform that getPosition returns is refreshed
            // on every call.
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            propertyBagInitialized = true;
        }


        /// <summary>
        /// Plays the bounce sound only when the property exists, holds a handle and that handle's
        /// reference is valid. hasBounced is set either way, which starts the bounce animation on
        /// the next Update.
        /// </summary>
        private void getHit()
        {
            if(bounceSound != null)
            {
                if (bounceSound.Value != null)
                {
                    if (bounceSound.Value.ReferenceIsValid)
                    {
                        systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(bounceSound.Value.Ref);
                    }
                }
            }
            hasBounced = true;
        }

        ObjectHandle<CRigidBody> rigidBody;
        CTransform transform;
        Property<Vector2> bouncerDirection;
        /// <summary>
        /// The collider hook comes first, so collisions can be caught even on frames that return
        /// early at the property-bag check.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            // Fetched every frame with no null check, so the entity must carry a CSpriteAnimator.
            var animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            // Retried each frame until a valid collider implementing IComponentCollider is found;
            // once found, that collider is also marked static.
            if (!collisionRegistered)
            {
                ObjectHandle collider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (collider != null)
                {
                    if (collider.ReferenceIsValid)
                    {
                        IComponentCollider collide =
                            collider.BaseRef as IComponentCollider;
                        collide.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                        collisionRegistered = true;
                        collide.IsStatic = true;
                    }
                }
            }
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }
            }
            // Fetched once. A body with zero inverse mass, that is infinite mass, is given a mass
            // of 1.
            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
                if (rigidBody.Ref.InverseMass == 0)
                {
                    rigidBody.Ref.Mass = 1;
                }
            }

            // While a bounce is active, StartAnimation is called with the bounce animation on
            // every frame and the elapsed milliseconds pile up in hasBouncedTime.
            if (hasBounced && !dying)
            {
                hasBouncedTime+= (float)time.ElapsedGameTime.TotalMilliseconds;

                    if(BounceAnimation != null)
                {
                    if (BounceAnimation.Value != null)
                    {
                        if (BounceAnimation.Value.Ref != null)
                        {
                            animator.StartAnimation(BounceAnimation.Value.Ref, false, false, true);

                        }
                    }
                }
                // MaxDuration is scaled by 1000 to compare it with milliseconds: a MaxDuration of
                // 0.5 gives 500 ms, about 30 frames at 60 fps. The check uses the animator's
                // current animation, which is the resting one if no bounce animation is assigned.
                if(hasBouncedTime > (animator.CurrentAnimation.Ref.MaxDuration*1000))
                {
                    hasBounced = false;
                    hasBouncedTime = 0;
                }
                // Returning here keeps the resting branch from running on bounce frames.
                return;
            } else if (!dying)
            {
                if (restingAnimation != null)
                {
                    if (restingAnimation.Value != null)
                    {
                        if (restingAnimation.Value.Ref != null)
                        {
                            animator.StartAnimation(restingAnimation.Value.Ref, false, true);

                        }
                    }
                }

            }
        }


        /// <summary>
        /// Returns the bag's bounce force, or 5 if that property has not been fetched yet.
        /// </summary>
        float getBounceForce()
        {
            if(bounceForce != null)
            {
                return bounceForce.Value;
            }
            return 5.0f;
        }
        /// <summary>
        /// Replaces the X and Y velocity of the hit entity's rigid body with the force times the
        /// bag direction and keeps Z. For example, with force 15 and direction (1,0), a velocity of
        /// (3,-2,4) becomes (15,0,4). The old velocity is neither reflected nor added to, and the
        /// hit entity must have a CRigidBody.
        /// </summary>
        private void BounceMe(EntityBase entityToBounce)
        {

            getHit();
            
            var rigidBodyData = entityToBounce.GetComponent<CRigidBody>();
            Vector3 velocity = rigidBodyData.Ref.Velocity;
            float fasterThanBounce = getBounceForce();
            float bounceForce = fasterThanBounce;
            
            Vector2 desiredBounce = bounceForce * bouncerDirection.Value;
            velocity = new Vector3(desiredBounce, velocity.Z);
            rigidBodyData.Ref.Velocity = velocity;
        }
        /// <summary>
        /// Returns the position of the transform cached by InitializePropertyBag, or the origin
        /// before that has run.
        /// </summary>
        public Vector3 getPosition()
        {
            if (transform != null)
            {
                return transform.Position;
            }
            return new Vector3(0, 0, 0);
        }

        /// <summary>
        /// Each listed component type found on the colliding entity triggers its own BounceMe, so
        /// an entity carrying two of them is bounced twice and the sound plays twice.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            ObjectHandle<PlatformingPlayer> plat = e.CollidedEntity.GetComponent<PlatformingPlayer>();
            if (plat != null)
            {
                if (plat.ReferenceIsValid)
                {
                    // A direction with any X component marks the player as taking damage and as
                    // just bounced. A purely vertical direction only bounces, and a (0,0)
                    // direction leaves these players untouched.
                    if (bouncerDirection.Value.X != 0)
                    {
                        plat.Ref.takingDamage = true;
                        BounceMe(e.CollidedEntity);
                        plat.Ref.justBounced = true;
                    }
                    else if (bouncerDirection.Value.Y != 0)
                    {
                        BounceMe(e.CollidedEntity);
                    }
                }
            }
            ObjectHandle<CShootingPlayer_V2> topDown = e.CollidedEntity.GetComponent<CShootingPlayer_V2>();
            if (topDown != null)
            {
                if (topDown.ReferenceIsValid)
                {
                    if (bouncerDirection.Value.X != 0)
                    {
                        topDown.Ref.takingDamage = true;
                        BounceMe(e.CollidedEntity);
                        topDown.Ref.justBounced = true;
                    }
                    else if (bouncerDirection.Value.Y != 0)
                    {
                        BounceMe(e.CollidedEntity);
                    }
                }
            }

            // Monster types and the remaining player types are bounced whatever the direction.
            ObjectHandle<CStompDoomba> doomba = e.CollidedEntity.GetComponent<CStompDoomba>();
            if (doomba != null)
            {
                if (doomba.ReferenceIsValid)
                {
                    BounceMe(e.CollidedEntity);
                }

            }

            ObjectHandle<TopDownRPGMonster> topDownMon = e.CollidedEntity.GetComponent<TopDownRPGMonster>();
            if (topDownMon != null)
            {
                if (topDownMon.ReferenceIsValid)
                {

                    BounceMe(e.CollidedEntity);
                }

            }

            ObjectHandle<CBossMonster> boss = e.CollidedEntity.GetComponent<CBossMonster>();
            if (boss != null)
            {
                if (boss.ReferenceIsValid)
                {

                    BounceMe(e.CollidedEntity);
                }

            }

            ObjectHandle<CDoombaBehavior> cDoombaBehavior = e.CollidedEntity.GetComponent<CDoombaBehavior>();
            if (cDoombaBehavior != null)
            {
                if (cDoombaBehavior.ReferenceIsValid)
                {

                    BounceMe(e.CollidedEntity);
                }

            }

            ObjectHandle<CFightingMonster> fightingMon = e.CollidedEntity.GetComponent<CFightingMonster>();
            if (fightingMon != null)
            {
                if (fightingMon.ReferenceIsValid)
                {

                    BounceMe(e.CollidedEntity);
                }

            }

            ObjectHandle<CRPGPlayer_SpriteBased> Rb = e.CollidedEntity.GetComponent<CRPGPlayer_SpriteBased>();
            if (Rb != null)
            {
                if (Rb.ReferenceIsValid)
                {

                    BounceMe(e.CollidedEntity);
                }

            }
            ObjectHandle<CMazePlayer> cMazePlayer = e.CollidedEntity.GetComponent<CMazePlayer>();
            if (cMazePlayer != null)
            {
                if (cMazePlayer.ReferenceIsValid)
                {
                    // Maze players are marked as taking damage for every bounce direction, unlike
                    // the platforming and shooting players.
                    cMazePlayer.Ref.takingDamage = true;
                    BounceMe(e.CollidedEntity);
                }

            }
            ObjectHandle<CRPGPlayer> cRPGPlayer = e.CollidedEntity.GetComponent<CRPGPlayer>();
            if (cRPGPlayer != null)
            {
                if (cRPGPlayer.ReferenceIsValid)
                {

                    BounceMe(e.CollidedEntity);
                }

            }
        }
    }
}
