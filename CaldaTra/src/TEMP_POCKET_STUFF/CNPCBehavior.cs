/*
 * Drives an NPC entity. It registers editor properties for text, idle, interact and portrait
 * animations, four walking animations and wander settings, then each frame sets animations and
 * rigid-body velocity. Nothing moves or animates until LevelStart sets the running flag, and
 * LevelEnd clears it again. With wander on, the NPC walks toward a random target within the wander
 * distance, waits two seconds on arrival and then picks another; touching a tile map collider
 * moves the target one transform unit back from the wall. Positions are handled as transform
 * coordinates multiplied by 100, and on a side-scrolling camera targets keep the NPC's current Y.
 */
using System;
using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// This is the behavior for an NPC type
    /// NPC's sit and display text when the player talks to them.
    /// You can change their default animation and their 'talking' animation that plays when the local player is touching and interacts and displays text.
    /// </summary>
    public class CNPCBehavior
        : CScriptable, IGameStateMessageHandler
    {
        /// <summary>
        /// Set by LevelStart and cleared by LevelEnd; while it is false Update only does collider
        /// registration and property setup, with no movement or animation.
        /// </summary>
        bool gameRunning = false;

        /// <summary>
        /// Property bag keys; each one is used both to create a property and to fetch it back, so
        /// the two uses must match exactly.
        /// </summary>
        public const string PropertyNameNPCText = "NPC Text";
        public const string PropertyBagNameNPCDefaultAnimation = "NPC Default Animation";
        public const string PropertyBagNameTouchingAnimation = "CNPCPlayerTouchingAnimation";
        public const string PropertyBagNamePortraitAnimation = "CNPCPlayerPortraitAnimation";
        public const string PropertyBagMoveLeftAnimation = "CnpcMoveAnimation";
        public const string PropertyBagNameMoveUpAnimation = "Cnpc Move Up Animation";
        public const string PropertyBagNameMoveDownAnimation = "Cnpc Move Down Animation";
        public const string PropertyBagNameMoveRightAnimation = "Cnpc Move Right Animation";

        /// <summary>
        /// Walking animations picked in Update from the sign of the wander direction; any of them
        /// may be left unset, and then no animation is started for that heading.
        /// </summary>
        Property<ObjectHandle<SpriteAnimation>> moveDownAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> moveLeftAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> moveRightAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> moveUpAnimationProperty;

        /// <summary>
        /// Update treats a null bag as not yet initialized and calls InitializePropertyBag again.
        /// </summary>
        ObjectHandle<CPropertyBag> propBag = null;
        public Property<string> NPCTextProperty = null;


        Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty = null;
        public Property<ObjectHandle<SpriteAnimation>> touchingAnimationProperty = null;
        public Property<ObjectHandle<SpriteAnimation>> portraitAnimationProperty = null;

        /// <summary>
        /// Guards property creation so that a later InitializePropertyBag call only refreshes the
        /// component lookups and the default animation.
        /// </summary>
        bool propertyBagInitialized = false;

        CSpriteAnimator animator = null;
        CTransform transform = null;
        /// <summary>
        /// Becomes true once the collision handler is attached, so Update subscribes at most once;
        /// until a valid collider component exists it retries every frame.
        /// </summary>
        bool collisionRegistered = false;
        ObjectHandle<CRigidBody> rigidBody = null;

        /// <summary>
        /// Public flag read by Update: while true the NPC is stopped and plays the interact
        /// animation. This class only reads it.
        /// </summary>
        public bool touchingPlayer = false;

        //the next position the npc is going to move on its random walk around the map
        Vector2 nextPosition;
        /// <summary>
        /// Last sampled position in scaled units. The wall handler steps back from it, so it is
        /// only as recent as the last wandering frame.
        /// </summary>
        Vector2 npcPosition;
        //the direction the NPC is walking in
        Vector2 direction;

        /// <summary>
        /// Speed scales the unit wander direction into a velocity, and the distance, in transform
        /// units, bounds how far random targets may lie from the NPC.
        /// </summary>
        public const string PropertyBagNameMoveSpeed = "CNPCMoveSpeed";
        public const string PrpertyBagNameMaxDistance = "CnpcMaxDistance";

        //wander properties
        public const string PropertyNameWander = "CNPCwandering";
        /// <summary>
        /// Null until the bag is initialized; while it is null Update falls back to the plain idle
        /// or interact animation.
        /// </summary>
        Property<bool> isWander;
        Property<int> currentVelocity;
        Property<int> wanderMaxDistance;

        /// <summary>
        /// Milliseconds spent waiting at a reached target; the wait ends once it passes 2000.
        /// </summary>
        float waitCycleCounter = 0;
        bool waitCycle = false;
        /// <summary>
        /// Set when a wait ends so that the same frame picks a fresh target from the current
        /// position.
        /// </summary>
        bool getNewPosition = false;

        /// <summary>
        /// Set when the scene's following camera is side-scrolling; wander targets and wall steps
        /// then keep the NPC's current Y.
        /// </summary>
        bool noYmovement = false;
        ObjectHandle<C2DFollowingCamera> followingCamera;

        public CNPCBehavior(ISystemProvider systemProvider)
            : base(systemProvider)
        {
        }

        /// <summary>
        /// Runs the base handling first, then sets up the properties as soon as the component joins
        /// an entity.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        public void InitializePropertyBag()
        {
            if (propertyBagInitialized == false)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                //setup property bag
                propBag.Ref.CreateProperty<string>(PropertyNameNPCText, "", "", true, false, false, "Hello!");

                // Animation properties default to null, meaning unset, which is why every later
                // use checks Value for null before starting an animation.
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameNPCDefaultAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTouchingAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePortraitAnimation, "", "", true, false, false, null);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveUpAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveDownAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveRightAnimation, "", "", true, false, false, null);

                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveDownAnimation] =   "Move Down     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagMoveLeftAnimation] =       "Move Left    ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveRightAnimation] =  "Move Right    ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveUpAnimation] =     "Move Up       ";

                // The property objects are cached so Update reads the current editor values
                // without looking them up by key each frame.
                moveDownAnimationProperty =  propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveDownAnimation);
                moveLeftAnimationProperty =  propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveLeftAnimation);
                moveRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveRightAnimation);
                moveUpAnimationProperty =    propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveUpAnimation);

                //setup friendly names for property bag
                propBag.Ref.FriendlyNameMapping[PropertyBagNameNPCDefaultAnimation] = "Default      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTouchingAnimation] =   "Interact      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePortraitAnimation] =   "Portrait Icon ";
                propBag.Ref.FriendlyNameMapping[PropertyNameNPCText] =                "Text       ";

                //get property values
                touchingAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTouchingAnimation);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameNPCDefaultAnimation);
                portraitAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePortraitAnimation);
                NPCTextProperty = propBag.Ref.GetProperty<string>(PropertyNameNPCText);

                //wander properties

                propBag.Ref.CreateProperty<int>(PropertyBagNameMoveSpeed, "", "", true, false, false, 1);
                // Wander speed defaults to 1 and maximum distance to 3, so targets lie up to 300
                // scaled units from the NPC on each axis.
                propBag.Ref.CreateProperty<int>(PrpertyBagNameMaxDistance, "", "", true, false, false, 3);

                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveSpeed] =    "Wander Speed  ";
                propBag.Ref.FriendlyNameMapping[PrpertyBagNameMaxDistance] =   "Wander Distance   ";

                propBag.Ref.ToolTipMapping[PropertyBagNameMoveSpeed] =         "This is how fast the NPC will walk around if you have wander enabled.";
                propBag.Ref.ToolTipMapping[PrpertyBagNameMaxDistance] =        "This is how far you NPC will roam around if you have wander eneabled.";

                currentVelocity =         propBag.Ref.GetProperty<int>(PropertyBagNameMoveSpeed);
                wanderMaxDistance =       propBag.Ref.GetProperty<int>(PrpertyBagNameMaxDistance);

                // Wander defaults to off, so a newly placed NPC stands still and only switches
                // between idle and interact animations.
                propBag.Ref.CreateProperty<bool>(PropertyNameWander, "", "", true, false, false, false);
                propBag.Ref.FriendlyNameMapping[PropertyNameWander] = "Wander";
                propBag.Ref.ToolTipMapping[PropertyNameWander] = "If you have this checked then the NPC will wander around randomly.  Sometimes they will walk into the air and I haven't fixed it yet. :(";

                isWander =                propBag.Ref.GetProperty<bool>(PropertyNameWander);


            }

            // Set after the block, so every later call skips property creation.
            propertyBagInitialized = true;

            // These lookups and the default animation start run on every call, not only the first.
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;

            if (animator != null)
            {
                // The idle animation is applied only when it is set and its handle still resolves;
                // otherwise the animator keeps its existing default.
                if (idleAnimationProperty.Value != null)
                {
                    if (idleAnimationProperty.Value.ReferenceIsValid)
                    {
                        // The handle is requested through the asset cache system for the
                        // referenced animation and then stored as the animator's default before
                        // being started.
                        animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
                        animator.StartAnimation(animator.DefaultAnimation.Ref);
                    }
                }
            }

            // The starting target equals the current position, so when wandering begins the
            // distance is 0, the NPC first waits two seconds and only then picks a real target,
            // unless a side-scrolling camera replaces this target first.
            nextPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);
        }

        //generates a random vector to move to
        Vector2 getNextWanderVector(Vector2 monsterPosition)
        {
            Vector2 nextVector;

            Random randomGenerator = new Random();

            // Bounds are truncated to int and the upper bound of Random.Next is exclusive.
            // Example: X of 250.7 and distance 3 give Next(-50, 550), a value from -50 to 549.
            float xPos = randomGenerator.Next((int)monsterPosition.X - wanderMaxDistance.Value * 100, (int)monsterPosition.X + wanderMaxDistance.Value * 100);
            float yPos = randomGenerator.Next((int)monsterPosition.Y - wanderMaxDistance.Value * 100, (int)monsterPosition.Y + wanderMaxDistance.Value * 100);

            nextVector = new Vector2(xPos, yPos);
            if (noYmovement == true)
            {
                // Also refreshes npcPosition as a side effect before copying its Y into the
                // target.
                npcPosition = getPostition();
                nextVector.Y = npcPosition.Y;
            }

            return nextVector;
        }

        /// <summary>
        /// Places the target 100 scaled units, one transform unit, opposite the current heading on
        /// each axis. Example: direction (0.8, -0.6) and npcPosition (500, 300) give a target of
        /// (400, 400).
        /// </summary>
        void getNextAwayFromWallPosition(Vector3 contactVector)
        {
            if (direction.X > 0)
            {
                nextPosition.X = npcPosition.X - 100;
            }
            else
            {
                nextPosition.X = npcPosition.X + 100;
            }
            if (direction.Y > 0)
            {
                nextPosition.Y = npcPosition.Y - 100;
            }
            else
            {
                nextPosition.Y = npcPosition.Y + 100;
            }
            // On a side scroller the Y step is discarded and the target keeps the current height.
            if (noYmovement == true)
            {
                npcPosition = getPostition();
                nextPosition.Y = npcPosition.Y;
            }

        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            // The animator is looked up again every frame, so a replaced animator component is
            // picked up.
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            if (collisionRegistered == false)
            {
                // Any component implementing IComponentCollider is accepted; the handler is
                // attached only when the handle resolves.
                ObjectHandle physComponentOrNull = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));

                if (physComponentOrNull != null)
                {
                    if (physComponentOrNull.ReferenceIsValid == true)
                    {
                        IComponentCollider realCol = physComponentOrNull.BaseRef as IComponentCollider;
                        realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                        collisionRegistered = true;
                    }
                }
            }

            // Returns early when no property bag was found, so the wander and animation logic
            // never runs on missing properties.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    //trying to tell us we don't have all the anmations we need yet.
                    return;
                }
            }

            if (gameRunning == true)
            {
                // The rigid body is fetched once on the first running frame, and its mass is set
                // to 0 at that point.
                if (rigidBody == null)
                {
                    rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
                    rigidBody.Ref.Mass = 0;
                }
                if (followingCamera == null)
                {
                    // While no camera is found this lookup repeats every frame; the side-scrolling
                    // check runs only when a camera is first found.
                    followingCamera = EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();
                    // A scene with no following camera leaves Y free.
                    if (followingCamera != null && followingCamera.Ref.sideScrollingCamera == true)
                    {
                        noYmovement = true;
                        // npcPosition is not sampled yet on this first running frame, so the
                        // first side-scroll target is centred on the current position.
                        nextPosition = getNextWanderVector(getPostition());
                    }

                }

                // A null flag means the bag is not initialized; the final else then only switches
                // idle and interact animations without touching velocity.
                if (isWander != null)
                {
                    if (isWander.Value)
                    {
                        if (touchingPlayer == false)
                        {
                            // Sampled fresh on each wandering frame and shared with the wall
                            // handler and target picking.
                            npcPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);

                            Vector2 difference = new Vector2(npcPosition.X - nextPosition.X, npcPosition.Y - nextPosition.Y);
                            float length = (float)Math.Sqrt(difference.X * difference.X + difference.Y * difference.Y);

                            // Moving requires being more than 10 scaled units (0.1 transform
                            // units) from the target. Example: target (600, 300) and NPC (595,
                            // 300) give length 5, so the wait cycle starts.
                            if (length > 10 && waitCycle == false)
                            {
                                direction = nextPosition - npcPosition;

                                // The length check above guarantees a non-zero vector here, so
                                // Normalize yields unit length.
                                direction.Normalize();

                                // Velocity magnitude equals the speed value because the direction
                                // is a unit vector. Example: speed 2 and direction (0.6, 0.8) give
                                // (1.2, 1.6, 0).
                                rigidBody.Ref.Velocity = new Vector3(direction.X, direction.Y, 0) * currentVelocity.Value;
                            }
                            else
                            {
                                waitCycle = true;
                            }

                            if (waitCycle == true)
                            {
                                // Accumulates real elapsed time, so the wait lasts about two
                                // seconds at any frame rate, e.g. about 120 frames of 16.7 ms.
                                waitCycleCounter += (float)time.ElapsedGameTime.TotalMilliseconds;
                                // An idle or touching animation left unset in the editor is
                                // skipped, as in initialization.
                                if (idleAnimationProperty.Value != null)
                                {
                                    animator.StartAnimation(idleAnimationProperty.Value.Ref);
                                }
                                // The product with 0 stops the body while direction keeps the last
                                // heading, which the wall handler still uses.
                                rigidBody.Ref.Velocity = new Vector3(direction.X, direction.Y, 0) * currentVelocity.Value*0;
                                if (waitCycleCounter > 2000)
                                {
                                    waitCycle = false;
                                    waitCycleCounter = 0;
                                    getNewPosition = true;
                                }
                            }

                            if (getNewPosition == true)
                            {
                                // Picked from this frame's position, so the next target lies
                                // within the wander distance of where the NPC stopped.
                                nextPosition = getNextWanderVector(npcPosition);
                                getNewPosition = false;
                            }

                            if (waitCycle == false)
                            {
                                // Horizontal headings are tested first, so the up and down
                                // animations play only when X is exactly 0 and Y is beyond ±0.45.
                                if (direction.X < 0)
                                {
                                    if (moveLeftAnimationProperty != null)
                                    {
                                        if (moveLeftAnimationProperty.Value != null)
                                        {
                                            if (moveLeftAnimationProperty.Value.Ref != null)
                                            {
                                                animator.StartAnimation(moveLeftAnimationProperty.Value.Ref);
                                            }
                                        }
                                    }
                                }
                                else if (direction.X > 0)
                                {
                                    if (moveRightAnimationProperty != null)
                                    {
                                        if (moveRightAnimationProperty.Value != null)
                                        {
                                            if (moveRightAnimationProperty.Value.Ref != null)
                                            {
                                                animator.StartAnimation(moveRightAnimationProperty.Value.Ref);
                                            }
                                        }
                                    }
                                }
                                else if (direction.Y > 0.45)
                                {
                                    if (moveUpAnimationProperty != null)
                                    {
                                        if (moveUpAnimationProperty.Value != null)
                                        {
                                            if (moveUpAnimationProperty.Value.Ref != null)
                                            {
                                                animator.StartAnimation(moveUpAnimationProperty.Value.Ref);
                                            }
                                        }
                                    }
                                }
                                else if (direction.Y < -0.45)
                                {
                                    if (moveDownAnimationProperty != null)
                                    {
                                        if (moveDownAnimationProperty.Value != null)
                                        {
                                            if (moveDownAnimationProperty.Value.Ref != null)
                                            {
                                                animator.StartAnimation(moveDownAnimationProperty.Value.Ref);
                                            }
                                        }
                                    }
                                }
                            }

                            
                        }

                        // Touching the player overrides wandering for this frame: the body stops
                        // and the interact animation plays.
                        if (touchingPlayer == true)
                        {
                            rigidBody.Ref.Velocity = new Vector3(0, 0, 0);
                            if (touchingAnimationProperty.Value != null)
                            {
                                animator.StartAnimation(touchingAnimationProperty.Value.Ref);
                            }
                        }
                    }
                    else//if the isWander is false.
                    {
                        // With wander off the NPC is held still each frame and only switches
                        // between interact and idle animations.
                        rigidBody.Ref.Velocity = new Vector3(0, 0, 0);
                        if (touchingPlayer == true && touchingAnimationProperty.Value != null)
                        {
                            animator.StartAnimation(touchingAnimationProperty.Value.Ref);
                        }

                        if (touchingPlayer == false && idleAnimationProperty.Value != null)
                        {
                            animator.StartAnimation(idleAnimationProperty.Value.Ref);
                        }
                    }
                }
                else//if there is no wander flag
                {
                    // Same animation choice as the non-wandering case, but velocity is left as it
                    // is.
                    if (touchingPlayer == true && touchingAnimationProperty.Value != null)
                    {
                        animator.StartAnimation(touchingAnimationProperty.Value.Ref);
                    }

                    if (touchingPlayer == false && idleAnimationProperty.Value != null)
                    {
                        animator.StartAnimation(idleAnimationProperty.Value.Ref);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the transform position scaled by 100, matching the wander coordinates; before a
        /// transform is known it returns (0, 0).
        /// </summary>
        public Vector2 getPostition() {
            if (transform == null)
            {
                return new Vector2(0, 0);
            }
            return new Vector2(transform.Position.X * 100, transform.Position.Y * 100);
        }

        /// <summary>
        /// Returns the placeholder "Loading." until the text property has been fetched.
        /// </summary>
        public string getNPCTextPropertyValue() {
            if (NPCTextProperty != null)
            {
                return NPCTextProperty.Value;
            }
            return "Loading.";
        }

        /// <summary>
        /// Reacts only to contacts with an entity that has a valid tile map collider while wander
        /// is on; the new target is set from npcPosition and the current direction.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            ObjectHandle<CTileMapCompositeCollider> tileCollider = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();

            if (tileCollider != null)
            {
                if (tileCollider.ReferenceIsValid == true)
                {
                    if (isWander != null)
                    {
                        if (isWander.Value == true)
                        {
                            if (noYmovement == true)
                            {
                                //on a side scroller only contacts along X push the NPC away
                                if (e.ContactInformation.ContactNormal.X != 0)
                                {
                                    getNextAwayFromWallPosition(e.ContactInformation.ContactNormal);
                                }
                            }
                            else
                            {
                                getNextAwayFromWallPosition(e.ContactInformation.ContactNormal);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called through IGameStateMessageHandler; starts the per-frame behavior in Update.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }

        /// <summary>
        /// Stops all Update behavior past setup; velocity and animation are left as last set.
        /// </summary>
        public void LevelEnd()
        {
            gameRunning = false;
        }
    }
}
