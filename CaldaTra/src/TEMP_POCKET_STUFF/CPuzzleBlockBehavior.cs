/*
 * Runs a pushable block. Attaching it creates move and default animation properties in the
 * entity's CPropertyBag. Each Update picks one of those animations from touchingPlayer, then
 * clears velocity components on the rigid body. The first Update also scans the scene once for a
 * nonzero acceleration component, which decides whether Y velocity is kept. The collision event is
 * subscribed on the first Update that finds a collider. touchingPlayer is a per-frame flag that
 * outside code sets before Update runs and Update clears at its end.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// Block that plays a move animation while the player touches it and otherwise zeroes its
    /// sideways velocity each frame so it never keeps sliding.
    /// </summary>
    public class CPuzzleBlockBehavior : CScriptable
    {
        /// <summary>
        /// Key under which InitializeProperties creates the direction property; CurrentDirection
        /// reads and writes through it.
        /// </summary>
        public const string PropertyNameCurrentDirection = "CPuzzleBlockMoveDirection";
        PropertyMetadata<Vector2> CurrentDirectionMetadata;
        /// <summary>
        /// Null until InitializeProperties runs, so using CurrentDirection before then throws a
        /// NullReferenceException.
        /// </summary>
        Property<Vector2> CurrentDirectionProperty;
        ObjectHandle<CPropertyBag> propBag;

        public const string PropertyBagMoveAnimation = "CPuzzleBlockMoveAnimation";
        public const string PropertyBagNameDefaultAnimation = "CPuzzleBlockDefaultAnimation";

        /// <summary>
        /// Both animation properties are fetched once by InitializePropertyBag; their Value stays
        /// null until an animation is assigned, and Update checks for that before starting one.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> MoveAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> DefaultAnimationProperty;




        public Vector2 CurrentDirection
        {
            get { return CurrentDirectionProperty.Value; }
            set { CurrentDirectionProperty.Value = value; }
        }

        /// <summary>
        /// Stays false until a collider component is found, so Update keeps searching every frame;
        /// InitializeProperties resets it to false.
        /// </summary>
        bool collisionRegistered;
        bool propertyBagInitialized;
        /// <summary>
        /// Set on the first pass through the setup block, so the scene scan for an acceleration
        /// component runs only once.
        /// </summary>
        bool gravityChecked;

        /// <summary>
        /// Only ever set to true, during that single scan; later changes to the scene's
        /// acceleration are not seen.
        /// </summary>
        public bool gravity { get; private set; }

        public bool touchingPlayer { get; set; }
       

        ObjectHandle<CRigidBody> rigidBody;


        public CPuzzleBlockBehavior(ISystemProvider systemProvider) : base (systemProvider)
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
            // Direction defaults to (-1, 0), facing left.
            CurrentDirectionMetadata = CreateProperty(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(-1.0f, 0.0f));
            CurrentDirectionProperty = GetProperty(CurrentDirectionMetadata);
            collisionRegistered = false;
        }

        /// <summary>
        /// The guard stops the bag properties from being created twice; once the flag is set, later
        /// calls do nothing.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                // The lines below use propBag.Ref directly, so the entity needs its CPropertyBag
                // when this runs.
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation, string.Empty, string.Empty, true, false, false, null);




                propBag.Ref.FriendlyNameMapping[PropertyBagMoveAnimation] = "Move            ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDefaultAnimation] = "Default       ";



                MoveAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation);
                DefaultAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation);


            }
            // Set outside the if, so any later call skips property creation.
            propertyBagInitialized = true;
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            var spriteAnimator = EntityHandle.Ref.GetComponent<CSpriteAnimator>();
            var animator = spriteAnimator.Ref;
            var transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;

            if (!collisionRegistered)
            {
                var collider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (collider != null && collider.ReferenceIsValid)
                {
                    var realCol = collider.BaseRef as IComponentCollider;
                    realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;

                    collisionRegistered = true;

                }
                cb.LogCritical("I BE DOOMBA MY ID IS {0}", EntityHandle.Ref.SerializedAssetId);
            }


            // gravityChecked starts false, so this block always runs on the first Update; after
            // that, only a null bag re-enters it.
            if (propBag == null || !gravityChecked) 
            { 
                InitializePropertyBag();
                gravityChecked = true;

                // Gravity is checked once, during the first Update, by looking
                // for any acceleration force in the scene.
                var gravityComponent = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CForceAccumulatorAcceleration>();

                // When the search yields nothing the handle is null and gravity stays false.
                var gravityObj = (ObjectHandle<CForceAccumulatorAcceleration>)gravityComponent;

                // Only a nonzero acceleration counts as gravity.
                if(gravityObj != null && gravityObj.Ref.DesiredAcceleration != new Vector3(0f, 0f, 0f))
                {
                    gravity = true;
                }

                // Returning here skips the animation and velocity steps for this frame.
                if (propBag == null) 
                    return; 
            }

            // Fetched once and then used through rigidBody.Ref without a check, so the velocity
            // step needs a CRigidBody on the entity.
            if (rigidBody == null) { rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>(); }

           
            // touchingPlayer must be set again before every Update; it is cleared at the end of
            // each frame.
            if (touchingPlayer)
            {
                // Only null is checked here; the handle's ReferenceIsValid is not.
                if (MoveAnimationProperty.Value != null)
                    animator.StartAnimation(MoveAnimationProperty.Value.Ref, false, true, false, false, false);
            }
            else
            {
                if (DefaultAnimationProperty.Value != null)
                    animator.StartAnimation(DefaultAnimationProperty.Value.Ref, false, true, false, false, false);

            }

            if(gravity)
            {
                // With gravity, X is cleared and Y and Z kept so the block still falls; the added
                // zero vector changes nothing.
                rigidBody.Ref.Velocity = new Vector3(0, rigidBody.Ref.Velocity.Y, rigidBody.Ref.Velocity.Z) + new Vector3(0, 0, 0) * 0;
            }
            else
            {
                // Without gravity, X and Y are both cleared so only Z motion remains.
                rigidBody.Ref.Velocity = new Vector3(0, 0, rigidBody.Ref.Velocity.Z) + new Vector3(0, 0, 0) * 0;
            }
            touchingPlayer = false;
        }

        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            var dir = e.ContactInformation.ContactNormal.X;

            var vel = -CurrentDirection.X;

        }
    }
}
