/*
 * Drives a hovering enemy that dives along a set direction, stops on impact, pauses, flies back
 * toward where it first stood and waits again. InitializePropertyBag creates the designer-editable
 * settings on the entity's CPropertyBag and keeps handles to them. Update then runs each frame: it
 * lazily finds the collider, rigid body and player, and starts a slam either by player distance or
 * by a repeating timer. The collision handler turns a slam into recovery through resetSlam, and
 * the per-frame phase methods move the body through slamming, recovering, returning and idle using
 * shared boolean flags. LevelStart and LevelEnd decide whether slam speed builds up at all.
 */
using System;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using Microsoft.Xna.Framework;
using CaldaTra.TEMP_POCKET_STUFF;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// Movement phases are held in the slamming, slamReady, isRecovering and
    /// isReturningToStartingPoint flags. The cycle is idle, then slamming, then recovering, then
    /// returning, then idle again, and slamReady stays false from the end of a slam until the body
    /// is back home.
    /// </summary>
    public class CFlyingSlamMonster : CScriptable, IGameStateMessageHandler
    {
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";
        /// <summary>
        /// Set up in InitializeProperties; the movement code in this class reads slamDirection
        /// instead.
        /// </summary>
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        private Property<Vector2> CurrentDirectionProperty;
        public Vector2 CurrentDirection
        {
            get { return CurrentDirectionProperty.Value; }
            set { CurrentDirectionProperty.Value = value; }
        }


        public const string PropertyNameSlamDirection = "Slam Direction";
        /// <summary>
        /// Direction of the dive, read on every slamming frame, with default (0, -1). Its negation
        /// gives both the return velocity and the wall contact normal that ends a slam.
        /// </summary>
        private Property<Vector2> slamDirection;


        public const string PropertyBagAggroAnimation = "CFlyingMonsterAggroAnimation";
        private Property<ObjectHandle<SpriteAnimation>> aggroAnimationProperty;
        public const string PropertyBagIdleAnimation = "CFlyingMonsterIdleAnimation";
        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        public const string PropertyBagNameRisingUpAnimation = "CFlyingMonsterMOnsterRisingUpAnimation";
        private Property<ObjectHandle<SpriteAnimation>> risingUpAnimationProperty;

        private const string PropertyNameSlamStartSound = "CFightingMonsterPropertyNameWindUpSound";
        private Property<ObjectHandle<AudioClip>> slamStartSound;

        private const string PropertyNameCollisionSound = "CFightingMonsterPropertyNameDiveSound";
        private Property<ObjectHandle<AudioClip>> collisionSound;

        public const string PropertyBagNameSlamTimerEnabled = "CPlatformingPlayer WallGrabEnabled";
        /// <summary>
        /// When true, slams fire on the slamTimer interval and player distance is ignored.
        /// </summary>
        private Property<bool> slamTimerEnabled;

        public const string PropertyNameMonsterAggroRadius = "CFlyingSlamMonsterAggroRadius";
        /// <summary>
        /// Compared against the distance from monsterStartPosition, not from the current position,
        /// to the player.
        /// </summary>
        private Property<float> aggroRadius;

        public const string PropertyNameSlamVelocity = "CFlyingSlamMonster Speed";
        /// <summary>
        /// Divided by 10 in startToSlam to give the per-frame velocity increment.
        /// </summary>
        private Property<float> slamVelocity;

        public const string PropertyNameReturningSpeed = "CFlyingSlamMonster Returning Speed";
        /// <summary>
        /// Multiplies the inverted slam direction to form the return velocity.
        /// </summary>
        private Property<float> returningSpeed;

        public const string PropertyNameSlamTimer = "CFlyingSlamTimer";
        /// <summary>
        /// Seconds between timer-driven slams; multiplied by 1000 because timePassed counts
        /// milliseconds.
        /// </summary>
        private Property<float> slamTimer;

        /// <summary>
        /// Home point captured on the first Update. Aggro distance is measured from it, and the
        /// return phase ends within 0.05 of it.
        /// </summary>
        private Vector2 monsterStartPosition;
        private bool hasCapturedStartPosition;
        private CTransform transform;
        /// <summary>
        /// Null until InitializePropertyBag runs; Update re-runs initialisation while it is null.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;

        private Vector2 playerPosition;
        private ObjectHandle playerReferenceHandle;
        private ComponentBase playerReferenceComponent;
        private CTransform playerReferenceTransform;
        /// <summary>
        /// Counts attempts to find the player. Searching stops after 1000 attempts, and the count
        /// restarts at zero when a found player's reference goes null.
        /// </summary>
        private int playerCheckCount;

        /// <summary>
        /// A dive is in progress; set by tryToSlam or tryToSlamWithTimer and cleared by resetSlam.
        /// </summary>
        private bool slamming = false;
        /// <summary>
        /// Allows a new dive; cleared when a slam ends and set again when the return phase reaches
        /// home.
        /// </summary>
        private bool slamReady = true;
        private bool slamIsOnCoolDown = false;
        private bool isRecovering = false;
        private bool isReturningToStartingPoint = false;
        /// <summary>
        /// Stops the start sound from repeating every frame while aggro persists; cleared when
        /// recovery begins.
        /// </summary>
        private bool hasPlayedSlamSound = false;

        /// <summary>
        /// Milliseconds of game time accumulated across Update calls. Both the recovery pause and
        /// the slam timer compare against stamps taken from it.
        /// </summary>
        private float timePassed;
        private float recoveringTime;
        /// <summary>
        /// Makes the recovery timestamp and collision sound happen once per recovery.
        /// </summary>
        private bool hasCollectedRecoveringTimeStamp;

        /// <summary>
        /// Set while a timer interval is being measured. It is cleared when a timed slam fires, so
        /// the next interval is stamped on a later idle frame.
        /// </summary>
        private bool hasCollectedSlamTimerTimeStamp;
        private float slamTimerTime;

        /// <summary>
        /// Velocity components accumulated across slamming frames and zeroed by resetSlam. They
        /// grow per Update call, not per second.
        /// </summary>
        float flyingVelocityY = 0;
        float flyingVelocityX = 0;

        /// <summary>
        /// Passed to KnockBack.knockMeBack for every entity this monster knocks back.
        /// </summary>
        private float knockBackValue = -3f;

        /// <summary>
        /// Guards the one-time collision event subscription done in Update once a collider exists.
        /// </summary>
        bool collisionRegistered;
        private bool propertyBagInitialized;

        /// <summary>
        /// Fetched on the first Update; all force categories are masked off it, so movement comes
        /// from the Velocity writes in the phase methods.
        /// </summary>
        private ObjectHandle<CRigidBody> rigidBody;

        /// <summary>
        /// Toggled by LevelStart and LevelEnd. While it is false, a slam keeps its current velocity
        /// without gaining speed.
        /// </summary>
        bool gameRunning;

        public CFlyingSlamMonster(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// Runs property-bag setup as soon as the component joins an entity, so the settings exist
        /// before the first Update.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        /// <summary>
        /// Registers the component's own direction property with default (0, -1). It also clears
        /// collisionRegistered so that Update redoes the collider subscription.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            CurrentDirectionMetadata = CreateProperty<Vector2>(CFlyingSlamMonster.PropertyNameSlamDirection, "category", "description", true, string.Empty, new Vector2(0, -1));
            CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata, false);

            collisionRegistered = false;
        }

        /// <summary>
        /// Creates each tunable once per component, guarded by propertyBagInitialized, and caches
        /// the Property handles the rest of the class reads. Defaults are slam speed 2, timer 1 s,
        /// direction (0, -1), return speed 1, timer off, aggro 5, and null animations and sounds.
        /// The transform is fetched on every call, outside the guard.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                propBag.Ref.CreateProperty<float>(PropertyNameSlamVelocity, "", "", true, false, false, 2);
                propBag.Ref.FriendlyNameMapping[PropertyNameSlamVelocity] = "Slam Speed      ";
                propBag.Ref.ToolTipMapping[PropertyNameSlamVelocity] = "How fast the monster slams.";
                slamVelocity = propBag.Ref.GetProperty<float>(CFlyingSlamMonster.PropertyNameSlamVelocity, false);

                propBag.Ref.CreateProperty<float>(PropertyNameSlamTimer, "", "", true, false, false, 1);
                propBag.Ref.FriendlyNameMapping[PropertyNameSlamTimer] = "Slam Timer";
                propBag.Ref.ToolTipMapping[PropertyNameSlamTimer] = "If turned on, this number will control the number of seconds between slamming attacks.";
                slamTimer = propBag.Ref.GetProperty<float>(PropertyNameSlamTimer, false);

                propBag.Ref.CreateProperty<Vector2>(CFlyingSlamMonster.PropertyNameSlamDirection, "", "", true, false, false, new Vector2(0,-1));
                propBag.Ref.FriendlyNameMapping[PropertyNameSlamDirection] = "Slam Direction ";
                propBag.Ref.ToolTipMapping[PropertyNameSlamDirection] = "The direction the monster will slam towards after being agrro'd.";
                slamDirection = propBag.Ref.GetProperty<Vector2>(CFlyingSlamMonster.PropertyNameSlamDirection, false);

                propBag.Ref.CreateProperty<float>(PropertyNameReturningSpeed, "", "", true, false, false, 1);
                propBag.Ref.FriendlyNameMapping[PropertyNameReturningSpeed] = "Return Speed ";
                propBag.Ref.ToolTipMapping[PropertyNameReturningSpeed] = "How fast the monster goes back to where it started after it slams";
                returningSpeed = propBag.Ref.GetProperty<float>(PropertyNameReturningSpeed, false);

                propBag.Ref.CreateProperty<bool>(PropertyBagNameSlamTimerEnabled, "", "", true, false, false, false);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameSlamTimerEnabled] = "Enable Timer";
                propBag.Ref.ToolTipMapping[PropertyBagNameSlamTimerEnabled] = "If this is checked, will no longer use aggro to activate, will just fall on a set interval.";
                slamTimerEnabled = propBag.Ref.GetProperty<bool>(CFlyingSlamMonster.PropertyBagNameSlamTimerEnabled, false);

                propBag.Ref.CreateProperty<float>(PropertyNameMonsterAggroRadius, "", "", true, false, false, 5);
                propBag.Ref.FriendlyNameMapping[CFlyingSlamMonster.PropertyNameMonsterAggroRadius] = "Aggro Distance";
                propBag.Ref.ToolTipMapping[CFlyingSlamMonster.PropertyNameMonsterAggroRadius] = "This is how many blocks away before monster will slam. Does nothing if Slam Timer is Enabled.";
                aggroRadius = propBag.Ref.GetProperty<float>(PropertyNameMonsterAggroRadius, false);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagIdleAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagIdleAnimation] = "Idle    ";
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingSlamMonster.PropertyBagIdleAnimation, false);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagAggroAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagAggroAnimation] = "Slamming    ";
                aggroAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingSlamMonster.PropertyBagAggroAnimation, false);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRisingUpAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRisingUpAnimation] = "Rising Up    ";
                risingUpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CFlyingSlamMonster.PropertyBagNameRisingUpAnimation, false);

                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameSlamStartSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameSlamStartSound] = "Slam Start   ";
                slamStartSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameSlamStartSound, false);

                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameCollisionSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameCollisionSound] = "Collision    ";
                collisionSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameCollisionSound, false);
            }

            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;

            propertyBagInitialized = true;
        }

        /// <summary>
        /// Each frame advances the clock, lazily wires up dependencies, decides whether to begin a
        /// slam, then runs the phase methods in a fixed order, so a phase change made by one step
        /// is seen by the next step in the same frame.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            // Milliseconds, so the 500 and slamTimer * 1000 comparisons below are in ms.
            timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;

            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // Subscription is retried every frame until a valid collider is found on the entity.
            if (!collisionRegistered)
            {
                var colliderHandle = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (colliderHandle != null && colliderHandle.ReferenceIsValid)
                {
                    IComponentCollider realCol = (IComponentCollider)(Object)colliderHandle.BaseRef;
                    realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
            }

            // The first Update captures the entity's position at that moment as home. If the bag
            // is still missing, the frame ends before any movement logic runs.
            if (propBag == null || !hasCapturedStartPosition)
            {
                InitializePropertyBag();

                monsterStartPosition = new Vector2(EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X, EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                hasCapturedStartPosition = true;

                if (propBag == null)
                {
                    return;
                }
            }

            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
                // Clearing every force category leaves movement to the Velocity values set by the
                // phase methods.
                rigidBody.Ref.ForcesThatAffectThis &= ~ForceCategories.All;
            }

            //Find Player
            if (playerCheckCount < 1000 && playerReferenceHandle == null)
            {
                // Searches the whole engine for any IPlayerComponent, once per frame while the
                // handle stays null and fewer than 1000 attempts have been made.
                playerReferenceHandle = EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(IPlayerComponent));
                if (playerReferenceHandle != null)
                {
                    playerReferenceComponent = (ComponentBase)(Object)playerReferenceHandle.BaseRef;
                    playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                }
                playerCheckCount++;
            }

            // When the player's BaseRef becomes null, the handle is dropped and the counter reset
            // so the search starts over. This frame still runs the aggro check against the last
            // stored playerPosition.
            if (playerReferenceHandle != null)
            {
                if (playerReferenceHandle.BaseRef != null)
                {
                    playerPosition = new Vector2(playerReferenceTransform.Position.X, playerReferenceTransform.Position.Y);
                }
                else
                {
                    playerReferenceHandle = null;
                    playerCheckCount = 0;
                }

                if (!slamMonsterIsOnATimer())
                {
                    // Distance is measured from home, not from where the dive left the monster.
                    // Example: home (0,0) and player (3,4) give distance 5, which does not aggro
                    // at the default radius 5 because the test is strictly less than.
                    float distanceToPlayerToCheckIfAggrod = Vector2.Distance(monsterStartPosition, playerPosition);

                    if (isAggrod(distanceToPlayerToCheckIfAggrod))
                    {
                        tryToSlam();
                    }
                }
                else if (isReadyToSlamOnTimer())
                {
                    // Reached only in timer mode while idle, because isReadyToSlamOnTimer also
                    // requires no slam, recovery or return.
                    tryToSlamWithTimer();
                }
            }

            // A recovery that ends this frame starts the return on the next frame, because the
            // return check runs before the recovery step. A return that reaches home this frame
            // makes isInIdleState true at once, so idleState zeroes the velocity in the same
            // frame.
            if (nullCheckRigidBody())
            {
                startToSlam(animator);

                if (checkIfSlamIsFinished())
                {
                    startReturningToStartPoint(animator);
                }

                if (isInRecoveryState())
                {
                    goThroughRecoveryState();
                }
                else if (isInIdleState())
                {
                   idleState(animator);
                }
            }
        }

        /// <summary>
        /// Raised by the collider's EntityCollisionEvent. A wall hit ends a slam only when it is
        /// head-on. The other listed monster types are knocked back and have their health set to 0,
        /// and another slam monster ends a slam on an axis-aligned contact. Either player type is
        /// knocked back, flagged as dying and has its health set to 0; the monster and player
        /// effects apply whether or not this monster is slamming.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            ObjectHandle wallCollider = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
            if(wallCollider != null && wallCollider.ReferenceIsValid)
            {
                Vector2 slamDirectionOppositeValue = slamDirection.Value * -1; //peice of was is to inverst the slam dorection
                // A head-on wall hit has a contact normal equal to the negated slam direction.
                // With direction (0, -1), the normal must be exactly (0, 1), so side contacts let
                // the dive continue.
                if (slamming && (e.ContactInformation.ContactNormal.X == slamDirectionOppositeValue.X && e.ContactInformation.ContactNormal.Y == slamDirectionOppositeValue.Y))
                {
                    resetSlam();
                }
            }

            ObjectHandle<CFlyingMonster> flyingMonster = e.CollidedEntity.GetComponent<CFlyingMonster>();
            if (flyingMonster != null && flyingMonster.ReferenceIsValid)
            {
                KnockBack.knockMeBack(flyingMonster.Ref.EntityHandle.Ref, e, knockBackValue, true);
                flyingMonster.Ref.health.Value = 0;
            }

            ObjectHandle<CStompDoomba> doomba = e.CollidedEntity.GetComponent<CStompDoomba>();
            if (doomba != null && doomba.ReferenceIsValid)
            {
                KnockBack.knockMeBack(doomba.Ref.EntityHandle.Ref, e, knockBackValue, true);
                doomba.Ref.health.Value = 0;
            }

            ObjectHandle<CFightingMonster> fightingMonster = e.CollidedEntity.GetComponent<CFightingMonster>();
            if (fightingMonster != null && fightingMonster.ReferenceIsValid)
            {
                KnockBack.knockMeBack(fightingMonster.Ref.EntityHandle.Ref, e, knockBackValue, true);
                fightingMonster.Ref.health.Value = 0;
            }

            ObjectHandle<CBossMonster> bossMonster = e.CollidedEntity.GetComponent<CBossMonster>();
            if (bossMonster != null && bossMonster.ReferenceIsValid)
            {
                KnockBack.knockMeBack(bossMonster.Ref.EntityHandle.Ref, e, knockBackValue, true);
                bossMonster.Ref.health.Value = 0;
            }
            
            ObjectHandle<CFlyingSlamMonster> slamMonster = e.CollidedEntity.GetComponent<CFlyingSlamMonster>();
            if (slamMonster != null && slamMonster.ReferenceIsValid)
            {
                if (slamming)
                {
                    // A normal of plus or minus 1 on either axis counts. A normal with neither
                    // component at plus or minus 1 leaves the slam running.
                    if (e.ContactInformation.ContactNormal.X == 1 || e.ContactInformation.ContactNormal.X == -1) //checking for if hit in the X axis 
                    {
                        resetSlam();
                    }

                    if (e.ContactInformation.ContactNormal.Y == 1 || e.ContactInformation.ContactNormal.Y == -1) //checking for hit in the Y axis
                    {
                        resetSlam();
                    }
                }
            }

            ObjectHandle<PlatformingPlayer> platformPlayerForMonster = e.CollidedEntity.GetComponent<PlatformingPlayer>();
            if (platformPlayerForMonster != null && platformPlayerForMonster.ReferenceIsValid)
            {
                platformPlayerForMonster.Ref.takingDamage = true;
                platformPlayerForMonster.Ref.dying = true;
                platformPlayerForMonster.Ref.dashing = false;
                // Knockback is skipped when health is already 0, so repeated contacts do not push
                // a player whose health is already zero.
                if (platformPlayerForMonster.Ref.playerHealth.Value != 0)
                {
                    KnockBack.knockMeBack(platformPlayerForMonster.Ref.EntityHandle.Ref, e, knockBackValue, true);
                }

                // Ending the slam here starts recovery, so the monster pauses and then returns
                // instead of continuing the dive.
                if (slamming)
                {
                    resetSlam();
                }

                // Health is set to 0 after the knockback check, so that check sees the health from
                // before this hit.
                platformPlayerForMonster.Ref.playerHealth.Value = 0;
            }

            ObjectHandle<CShootingPlayer_V2> shootingPlayerForMonster = e.CollidedEntity.GetComponent<CShootingPlayer_V2>();
            if (shootingPlayerForMonster != null && shootingPlayerForMonster.ReferenceIsValid)
            {
                shootingPlayerForMonster.Ref.takingDamage = true;
                shootingPlayerForMonster.Ref.dying = true;
                if (shootingPlayerForMonster.Ref.playerHealth.Value != 0)
                {
                    KnockBack.knockMeBack(shootingPlayerForMonster.Ref.EntityHandle.Ref, e, knockBackValue, true);
                }

                if (slamming)
                {
                    resetSlam();
                }

                shootingPlayerForMonster.Ref.playerHealth.Value = 0;
            }
        }

        /// <summary>
        /// Builds a new Vector2 from the transform on each call; used to detect arrival at home.
        /// </summary>
        private Vector2 CurrentPosition()
        {
            return new Vector2(EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X, EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
        }

        /// <summary>
        /// Ends a dive and enters recovery. slamReady stays false until the monster is home, so
        /// tryToSlam cannot restart a dive during recovery or the return.
        /// </summary>
        private void resetSlam()
        {
            slamming = false;
            slamReady = false;
            isRecovering = true;
            flyingVelocityY = 0; //going to have to reset the velocity so it doesnt get out of hand the second it comes back
            flyingVelocityX = 0;
        }

        /// <summary>
        /// Holds the body still while keeping its Z velocity, and starts the idle animation when
        /// one is assigned; runs on every idle frame.
        /// </summary>
        private void idleState(CSpriteAnimator animator)
        {
            rigidBody.Ref.Velocity = new Vector3(0, 0, rigidBody.Ref.Velocity.Z);

            if (idleAnimationProperty != null && idleAnimationProperty.Value != null)
            {
                animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true);
            }
        }

        private bool isInIdleState()
        {
            if (!slamming && !isReturningToStartingPoint && !isRecovering)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses strictly less than, so a distance equal to aggroRadius does not aggro.
        /// </summary>
        private bool isAggrod(float distanceToPlayerToCheckIfAggrod)
        {
            if (distanceToPlayerToCheckIfAggrod < aggroRadius.Value)
            {
                return true;
            }
            return false;
        }

        private bool isInRecoveryState()
        {
            if (isRecovering)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// On the first recovery frame, plays the collision sound, stamps the time and clears
        /// hasPlayedSlamSound so the next dive's start sound can play. After more than 500 ms the
        /// return phase begins. Example: with a stamp of 1200 ms, returning starts on the first
        /// frame where timePassed is above 1700.
        /// </summary>
        private void goThroughRecoveryState()
        {
            rigidBody.Ref.Velocity = new Vector3(0, 0, rigidBody.Ref.Velocity.Z);
            if (!hasCollectedRecoveringTimeStamp)
            {
                if (collisionSound != null && collisionSound.Value != null)
                {
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(collisionSound.Value.Ref);
                }

                recoveringTime = timePassed;
                hasCollectedRecoveringTimeStamp = true;
                hasPlayedSlamSound = false;
            }

            if (timePassed > recoveringTime + 500)
            {
                isRecovering = false;
                hasCollectedRecoveringTimeStamp = false;
                isReturningToStartingPoint = true;
            }
        }

        /// <summary>
        /// Runs every frame while returning and flies opposite to the slam direction at
        /// returningSpeed; with direction (0, -1) and speed 1, the velocity is (0, 1). The velocity
        /// points only along the negated slam direction, not at the home point.
        /// </summary>
        private void startReturningToStartPoint(CSpriteAnimator animator)
        {
            if (risingUpAnimationProperty != null && risingUpAnimationProperty.Value != null)
            {
                animator.StartAnimation(risingUpAnimationProperty.Value.Ref, false, true);
            }

            //lets do this before the distance check since it could beif it loses aggro
            rigidBody.Ref.Velocity = new Vector3(returningSpeed.Value * (slamDirection.Value.X * -1), returningSpeed.Value * (slamDirection.Value.Y * -1), rigidBody.Ref.Velocity.Z);

            // Arrival is the only place slamReady becomes true again after a slam.
            if (Vector2.Distance(CurrentPosition(), monsterStartPosition) < 0.05)
            {
                isReturningToStartingPoint = false;
                slamReady = true;
            }
        }

        /// <summary>
        /// Called on every aggro frame. It starts a dive only when slamReady is true and plays the
        /// start sound once per dive through hasPlayedSlamSound.
        /// </summary>
        private void tryToSlam()
        {
            if (slamReady)
            {
                slamming = true;

                if (!hasPlayedSlamSound)
                {
                    if (slamStartSound != null && slamStartSound.Value != null)
                    {
                        systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(slamStartSound.Value.Ref);
                    }
                    hasPlayedSlamSound = true;
                }
            }
        }

        private bool slamMonsterIsOnATimer()
        {
            if (slamTimerEnabled.Value)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stamps the time on the first idle call, then fires a dive once slamTimer seconds have
        /// passed. Example: with a stamp of 2000 ms and slamTimer 1.5, the dive starts on the first
        /// call where timePassed is above 3500.
        /// </summary>
        private void tryToSlamWithTimer()
        {
            if (!hasCollectedSlamTimerTimeStamp)
            {
                slamTimerTime = timePassed;
                hasCollectedSlamTimerTimeStamp = true;
            }

            if (timePassed > slamTimerTime + (slamTimer.Value * 1000))
            {
                slamIsOnCoolDown = false;
                if (!slamIsOnCoolDown && slamReady)
                {
                    if (!hasPlayedSlamSound && slamReady)
                    {
                        if (slamStartSound != null & slamStartSound.Value != null)
                        {
                            systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(slamStartSound.Value.Ref);
                        }
                        hasPlayedSlamSound = true;
                    }
                    
                    slamming = true;
                    hasCollectedSlamTimerTimeStamp = false;
                    slamIsOnCoolDown = true;
                }
            }
        }

        /// <summary>
        /// Returns true for the whole return phase, so startReturningToStartPoint runs every frame
        /// until the monster is home.
        /// </summary>
        private bool checkIfSlamIsFinished()
        {
            if (isReturningToStartingPoint) //honestly it should work just as good with the not isInRecoveryState method, but this is here for clarification
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only in timer mode while idle, so an interval does not begin until the monster has
        /// recovered and returned.
        /// </summary>
        private bool isReadyToSlamOnTimer()
        {
            if (slamTimerEnabled.Value && !slamming && !isReturningToStartingPoint && !isRecovering)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs every frame while slamming and slamReady. Each frame adds the increment times the
        /// direction plus 1/50 of the current value, so speed grows slightly faster than linearly.
        /// Example: speed 2 and direction (0, -1) give an increment of 0.2, and Y goes -0.2, then
        /// -0.404, then about -0.612.
        /// </summary>
        private void startToSlam(CSpriteAnimator animator)
        {
            if (slamming && slamReady)
            {
                if (aggroAnimationProperty != null && aggroAnimationProperty.Value != null)
                {
                    animator.StartAnimation(aggroAnimationProperty.Value.Ref, false, true);
                }
                float velocity = slamVelocity.Value/ 10; //need to divide by 10 becuase it will then give a small enough number for accerlation

                if (gameRunning == true)
                {
                    // The cap is checked before adding, so a component can pass 10 by up to one
                    // increment, and that last value is then held.
                    if (Math.Abs(flyingVelocityX) < 10 && Math.Abs(flyingVelocityY) < 10)
                    {
                        flyingVelocityY += (velocity * this.slamDirection.Value.Y + flyingVelocityY / 50f);
                        flyingVelocityX += (velocity * this.slamDirection.Value.X + flyingVelocityX / 50f);
                    }
                }
                
                // Applied even while gameRunning is false, which holds the dive at its current
                // speed.
                rigidBody.Ref.Velocity = new Vector3(flyingVelocityX, flyingVelocityY, rigidBody.Ref.Velocity.Z);
            }
        }
                
        /// <summary>
        /// Gates all phase methods; without a valid body none of them run, and the flags keep
        /// whatever state they hold.
        /// </summary>
        private bool nullCheckRigidBody()
        {
            if (rigidBody != null && rigidBody.ReferenceIsValid)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// LevelStart and LevelEnd only toggle gameRunning; nothing else in this class is reset
        /// between levels.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }
        
        public void LevelEnd()
        {
            gameRunning = false;
        }
    }
}
