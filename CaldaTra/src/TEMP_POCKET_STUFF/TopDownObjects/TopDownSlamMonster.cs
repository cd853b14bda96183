/*
 * Moves an entity that waits at one spot, then speeds up along a set direction when a player comes
 * within range or a repeating interval runs out. It damages or knocks back the player or top-down
 * monster it hits, pauses, and then travels back the way it came. Update runs each tick as a state
 * machine over the flags slamming, isRecovering, isReturningToStartingPoint and slamReady, cycling
 * through idle, slamming, recovering after a collision, returning, and idle again. The collision
 * handler ends a slam by calling resetSlam, and Update subscribes it once a collider exists.
 * Tunable values live in the entity's CPropertyBag, which InitializePropertyBag fills when the
 * component is added or retries from Update. Positions and distances are world coordinates times
 * 100, and timing uses accumulated game milliseconds.
 */
using Microsoft.Xna.Framework;
using System;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;

namespace CaldaTra.TEMP_POCKET_STUFF.TopDownObjects
{
    /// <summary>
    /// Scriptable component that also receives LevelStart and LevelEnd; a slam only gains speed
    /// between those two calls.
    /// </summary>
    public class TopDownSlamMonster : CScriptable, IGameStateMessageHandler
    {
        public const string PropertyNameCurrentDirection = "DoombaCurrentDirection";
        /// <summary>
        /// Metadata for the component-level direction property created in InitializeProperties;
        /// CurrentDirection reads and writes through the property fetched from it.
        /// </summary>
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        private Property<Vector2> CurrentDirectionProperty;
        /// <summary>
        /// Passes straight through to CurrentDirectionProperty, whose default from
        /// InitializeProperties is (0, -1).
        /// </summary>
        public Vector2 CurrentDirection
        {
            get { return this.CurrentDirectionProperty.Value; }
            set { this.CurrentDirectionProperty.Value = value; }

        }

        public const string PropertyNameSlamDirection = "Slam Direction";
        /// <summary>
        /// Direction the slam speeds up along; the return moves the opposite way, and players'
        /// getHit receives it as the hit direction. Its length scales both the acceleration and the
        /// return speed, since neither path normalizes it.
        /// </summary>
        private Property<Vector2> slamDirection;

        /// <summary>
        /// Stays null until InitializePropertyBag finds a CPropertyBag; while it is null, Update
        /// does nothing after the collider registration step.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;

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
        /// When true, slams fire on the slamTimer interval and the aggro distance check is skipped
        /// entirely.
        /// </summary>
        private Property<bool> slamTimerEnabled;

        public const string PropertyNameMonsterAggroRadius = "CFlyingSlamMonsterAggroRadius";
        /// <summary>
        /// In world units; isAggrod multiplies it by 100 to match the scaled positions, so the
        /// default 5.0 becomes 500.
        /// </summary>
        private Property<float> aggroRadius;

        public const string PropertyNameMonsterDamage = "CFlyingSlamMonsterDamage";
        /// <summary>
        /// Truncated to int wherever it is applied, so a value of 1.9 deals 1 damage.
        /// </summary>
        private Property<float> damage;

        public const string PropertyNameSlamVelocity = "CFlyingSlamMonster Speed";
        /// <summary>
        /// Divided by 10 in startToSlam to give the per-tick acceleration; the default 2.0 gives
        /// 0.2.
        /// </summary>
        private Property<float> slamVelocity;

        public const string PropertyNameReturningSpeed = "CFlyingSlamMonster Returning Speed";
        /// <summary>
        /// Used directly as the speed factor while returning, multiplied by the negated
        /// slamDirection.
        /// </summary>
        private Property<float> returningSpeed;

        public const string PropertyNameSlamTimer = "CFlyingSlamTimer";
        /// <summary>
        /// Seconds between timed slams; tryToSlamWithTimer multiplies it by 1000 to compare against
        /// the millisecond clock.
        /// </summary>
        private Property<float> slamTimer;

        /// <summary>
        /// This entity's position times 100, refreshed in Update only while a player handle is
        /// held.
        /// </summary>
        private Vector2 monsterPosition = new Vector2();

        private CTransform transform;
        /// <summary>
        /// Captured once per slam by tryToSlam or tryToSlamWithTimer, guarded by
        /// hasSlamStartPosition, and set back to zero when the return finishes.
        /// </summary>
        private Vector2 monsterPositionAtStartOfSlam = new Vector2();
        /// <summary>
        /// Set in resetSlam from the last position Update sampled, not from the exact collision
        /// point.
        /// </summary>
        private Vector2 monsterPositionAtEndOfSlam = new Vector2();
        private Vector2 playerPosition = new Vector2();

        /// <summary>
        /// The handle stays null until Engine.FindComponentOfBaseType finds an IPlayerComponent,
        /// and playerCheckCount caps the searches at 1000. The count goes back to 0 if a found
        /// player's reference later goes null, which lets the search run again.
        /// </summary>
        private ObjectHandle playerReferenceHandle = null;
        private ComponentBase playerReferenceComponent = null;
        private CTransform playerReferenceTransform = null;
        private int playerCheckCount = 0;

        /// <summary>
        /// slamming is true while the entity is speeding up; slamIsOnCoolDown is only read and
        /// written inside tryToSlamWithTimer.
        /// </summary>
        private bool slamming = false;
        private bool slamIsOnCoolDown = false;

        /// <summary>
        /// isRecovering covers the pause of about 500 ms after a collision;
        /// isReturningToStartingPoint covers the trip back.
        /// </summary>
        private bool isRecovering = false;
        private bool isReturningToStartingPoint = false;

        /// <summary>
        /// Limits the start sound to once per slam; recovery clears it.
        /// </summary>
        private bool hasPlayedSlamSound = false;

        /// <summary>
        /// distanceFromIdlePosition is the distance covered during the slam, recomputed on each
        /// slamming tick. The return stops once distanceFromSlamStopPosition, the distance back
        /// from the end point, reaches it.
        /// </summary>
        private float distanceFromIdlePosition = 0;
        private bool hasSlamStartPosition = false;
        private float distanceFromSlamStopPosition = 0;

        /// <summary>
        /// Milliseconds of game time summed over every Update; every timestamp in this class is
        /// taken from it.
        /// </summary>
        private float timePassed = 0;
        private float recoveringTime = 0;
        private bool hasCollectedRecoveringTimeStamp = false;

        private bool hasCollectedSlamTimerTimeStamp = false;
        private float slamTimerTime = 0;

        /// <summary>
        /// Slam velocity built up per axis; resetSlam zeroes it so the next slam starts from rest.
        /// </summary>
        private float flyingVelocityY = 0;
        private float flyingVelocityX = 0;

        /// <summary>
        /// Prevents subscribing the collision handler more than once; InitializeProperties clears
        /// it.
        /// </summary>
        private bool collisionRegistered = false;
        private bool propertyBagInitialized = false;

        /// <summary>
        /// Looked up in Update only while null; nullCheckRigidBody gates all movement on it.
        /// </summary>
        private ObjectHandle<CRigidBody> rigidBody;

        //GAMESTATESTUFF

        private bool gameRunning = false;

        public TopDownSlamMonster(CaldaTra.Engine.Systems.ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// This method is called when the entity that owns this ScriptableComponent is added to the Engine.
        /// </summary>
        /// <param name="Entity">The Entity that owns this ScriptableComponent.</param>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            // The property bag may not exist yet here; Update calls InitializePropertyBag again
            // each tick while propBag is null.
            InitializePropertyBag();
        }

        /// <summary>
        /// Call the Setup methods associated with this component. Overload this function
        /// if any of the properties are dependent on each other for set-up.
        /// IMPORTANT: This must be called by any component that overrides the function.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Registered under the same name as the bag's slam-direction property, with a default
            // of (0, -1).
            this.CurrentDirectionMetadata = this.CreateProperty<Vector2>(
                  PropertyNameSlamDirection,
                  "category",
                  "description",
                  true,
                  String.Empty,
                  new Vector2(0.0f, -1.0f));
            this.CurrentDirectionProperty = this.GetProperty<Vector2>(this.CurrentDirectionMetadata, false);

            // Makes Update subscribe to the collider again after the properties are
            // re-initialized.
            this.collisionRegistered = false;
        }

        public void InitializePropertyBag()
        {
            // The bag properties are created only on the first successful call; later calls only
            // refresh the transform reference below.
            if (!this.propertyBagInitialized)
            {
                this.propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
                if (this.propBag == null)
                {
                    // Leaves propertyBagInitialized false and transform unset, so the next call
                    // starts over.
                    return;
                }

                // Each block registers a property with its default value, gives it an editor label
                // and tooltip, then keeps the returned Property for the state logic to read.
                this.propBag.Ref.CreateProperty<float>(PropertyNameMonsterDamage, "", "", true, false, false, 1.0f);
                this.propBag.Ref.FriendlyNameMapping[PropertyNameMonsterDamage] = "Damage      ";
                this.propBag.Ref.ToolTipMapping[PropertyNameMonsterDamage] = "Amount of damage it does when colliding.";
                this.damage = this.propBag.Ref.GetProperty<float>(PropertyNameMonsterDamage, false);

                this.propBag.Ref.CreateProperty<float>(PropertyNameSlamVelocity, "", "", true, false, false, 2.0f);
                this.propBag.Ref.FriendlyNameMapping[PropertyNameSlamVelocity] = "Slam Speed      ";
                this.propBag.Ref.ToolTipMapping[PropertyNameSlamVelocity] = "How fast the monster slams.";
                this.slamVelocity = this.propBag.Ref.GetProperty<float>(PropertyNameSlamVelocity, false);


                this.propBag.Ref.CreateProperty<float>(PropertyNameSlamTimer, "", "", true, false, false, 1.0f);
                this.propBag.Ref.FriendlyNameMapping[PropertyNameSlamTimer] = "Slam Timer";
                this.propBag.Ref.ToolTipMapping[PropertyNameSlamTimer] = "If turned on, this number will control the number of seconds between slamming attacks.";
                this.slamTimer = this.propBag.Ref.GetProperty<float>(PropertyNameSlamTimer, false);


                this.propBag.Ref.CreateProperty<Vector2>(PropertyNameSlamDirection, "", "", true, false, false, new Vector2(0, -1));
                this.propBag.Ref.FriendlyNameMapping[PropertyNameSlamDirection] = "Slam Direction ";
                this.propBag.Ref.ToolTipMapping[PropertyNameSlamDirection] = "The direction the monster will slam towards after being agrro'd.";
                this.slamDirection = this.propBag.Ref.GetProperty<Vector2>(PropertyNameSlamDirection, false);


                this.propBag.Ref.CreateProperty<float>(PropertyNameReturningSpeed, "", "", true, false, false, 1.0f);
                this.propBag.Ref.FriendlyNameMapping[PropertyNameReturningSpeed] = "Return Speed ";
                this.propBag.Ref.ToolTipMapping[PropertyNameReturningSpeed] = "How fast the monster goes back to where it started after it slams";
                this.returningSpeed = this.propBag.Ref.GetProperty<float>(PropertyNameReturningSpeed, false);

                // Defaults to false, so out of the box slams are triggered by aggro distance.
                this.propBag.Ref.CreateProperty<bool>(PropertyBagNameSlamTimerEnabled, "", "", true, false, false, false);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameSlamTimerEnabled] = "Enable Timer";
                this.propBag.Ref.ToolTipMapping[PropertyBagNameSlamTimerEnabled] = "If this is checked, will no longer use aggro to activate, will just fall on a set interval.";
                this.slamTimerEnabled = this.propBag.Ref.GetProperty<bool>(PropertyBagNameSlamTimerEnabled, false);

                this.propBag.Ref.CreateProperty<float>(PropertyNameMonsterAggroRadius, "", "", true, false, false, 5.0f);
                this.propBag.Ref.FriendlyNameMapping[PropertyNameMonsterAggroRadius] = "Aggro Distance";
                this.propBag.Ref.ToolTipMapping[PropertyNameMonsterAggroRadius] = "This is how many blocks away before monster will slam. Does nothing if Slam Timer is Enabled.";
                this.aggroRadius = this.propBag.Ref.GetProperty<float>(PropertyNameMonsterAggroRadius, false);

                // The animation and sound properties default to null; every place that plays one
                // checks for null first.
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagIdleAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagIdleAnimation] = "Idle    ";
                this.idleAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagIdleAnimation, false);

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagAggroAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagAggroAnimation] = "Slamming    ";
                this.aggroAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagAggroAnimation, false);


                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRisingUpAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyBagNameRisingUpAnimation] = "Rising Up    ";
                this.risingUpAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRisingUpAnimation, false);


                this.propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameSlamStartSound, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyNameSlamStartSound] = "Slam Start   ";
                this.slamStartSound = this.propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameSlamStartSound, false);

                this.propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameCollisionSound, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyNameCollisionSound] = "Collision    ";
                this.collisionSound = this.propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameCollisionSound, false);
            }

            // Cached for getThisMonstersPosition; reached whenever a property bag exists,
            // including on repeat calls.
            this.transform = this.EntityHandle.Ref.GetComponent<CTransform>().Ref;

            this.propertyBagInitialized = true;
        }

        /// <summary>
        /// Handles every update tick for the monster. Will constantly check for aggro and movement.
        /// </summary>
        /// <param name="time"></param>
        public override void Update(GameTime time)
        {
            base.Update(time);
            // Game time in milliseconds; at 60 ticks per second this grows by about 16.7 per tick.
            this.timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;

            // Fetched every tick and handed to the state methods that switch animations.
            var animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // Retried every tick until a valid component implementing IComponentCollider is
            // present, then subscribed once.
            if (!this.collisionRegistered)
            {
                var realCol = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(CaldaTra.Engine.Physics.IComponentCollider));
                if (realCol != null && realCol.ReferenceIsValid == true)
                {
                    var collider = realCol.BaseRef as CaldaTra.Engine.Physics.IComponentCollider;
                    collider.EntityCollisionEvent += this.RealCol_EntityCollisionEvent;
                    this.collisionRegistered = true;
                }
            }

            // Nothing below runs without the property bag, because the state logic reads its
            // properties.
            if (this.propBag == null)
            {
                this.InitializePropertyBag();

                if (this.propBag == null)
                {
                    return;
                }
            }

            // Looked up again on each tick while the handle is null; the movement block below is
            // skipped until it refers to a live rigid body.
            if (this.rigidBody == null)
            {
                this.rigidBody = this.EntityHandle.Ref.GetComponent<CRigidBody>();
            }

            //Grabs player component if it isn't there yet.
            if (this.playerCheckCount < 1000)
            {
                // Each search uses one of the 1000 attempts. Once the attempts are used up, no
                // further search happens unless a found player is later lost.
                if (this.playerReferenceHandle == null)
                {
                    this.playerReferenceHandle = this.EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(IPlayerComponent));
                    if (this.playerReferenceHandle != null)
                    {
                        // Caches the player's transform so its position can be read every tick
                        // without another lookup.
                        this.playerReferenceComponent = (ComponentBase)(object)this.playerReferenceHandle.BaseRef;
                        this.playerReferenceTransform = this.playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                    }

                    this.playerCheckCount++;
                }


            }

            //Once object is valid updates geometry every update tick.
            if (this.playerReferenceHandle != null)
            {
                // When the player's reference is gone, the handle is dropped and the counter reset
                // so the search resumes next tick. This tick still runs with the previous
                // playerPosition.
                if (this.playerReferenceHandle.BaseRef != null)
                {
                    // Scaled by 100 to match getThisMonstersPosition and the aggro radius.
                    this.playerPosition = new Vector2((this.playerReferenceTransform.Position.X * 100f), (this.playerReferenceTransform.Position.Y * 100f));
                }
                else
                {
                    this.playerReferenceHandle = null;
                    this.playerCheckCount = 0;

                }

                this.monsterPosition = this.getThisMonstersPosition();

                // Both trigger paths sit inside the player check, so neither aggro slams nor timed
                // slams start while no player is held.
                if (!slamMonsterIsOnATimer())
                {
                    //Figure out if the monster is aggrod and should start attacking.
                    float distanceToPlayer = this.calculateDistanceBetweenTwoPoints(this.monsterPosition, this.playerPosition);

                    // tryToSlam does nothing unless slamReady is set, so a player in range during
                    // recovery or the return has no effect.
                    if (isAggrod(distanceToPlayer))
                    {
                        this.tryToSlam();
                    }
                }

                else if (isReadyToSlamOnTimer())
                {
                    // Reached only in timer mode while fully idle, per isReadyToSlamOnTimer.
                    tryToSlamWithTimer();
                }
            }


            // The order matters: startToSlam applies the slam velocity, then the return step sets
            // the return velocity, and recovery or idle zero the planar velocity last.
            if (nullCheckRigidBody())
            {
                //Start monster slamming motion here.
                startToSlam(animator);

                //Check where the monster is in the sequence of attacking.
                if (checkIfSlamIsFinished())
                {
                    this.startReturningToStartPoint(animator);
                }
                
                // Recovery and idle are exclusive; idle also requires that the entity is neither
                // slamming nor returning.
                if (isInRecoveryState())
                {
                    this.goThroughRecoveryState();
                }

                else if (isInIdleState())
                {
                    this.idleState(animator);
                }
            }

        }

        /// <summary>
        /// Handles collision events with the monster and acts accordingly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            // The branches run in a fixed order and each calls resetSlam, which clears slamming.
            // Once one branch reacts, every later branch in the same event fails its slamming
            // check.
            var collidedWithTileMap = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
            if (collidedWithTileMap != null && collidedWithTileMap.ReferenceIsValid && this.slamming)
            {
                // Only exactly axis-aligned contact normals end the slam; a normal such as (0.7,
                // 0.7) does not. Both tests can match the same contact, and the second resetSlam
                // call just sets the same values again.
                if (e.ContactInformation.ContactNormal.X == 1.0f || e.ContactInformation.ContactNormal.X == -1.0f)
                {
                    resetSlam();
                }
                if (e.ContactInformation.ContactNormal.Y == 1.0f || e.ContactInformation.ContactNormal.Y == -1.0f)
                {
                    resetSlam();
                }
            }

            // Hitting another entity with this component stops this slam the same way a tile map
            // does, with no damage dealt.
            var cflyingSlamMonster = e.CollidedEntity.GetComponent<TopDownSlamMonster>();
            if (cflyingSlamMonster != null && cflyingSlamMonster.ReferenceIsValid && this.slamming)
            {
                if (e.ContactInformation.ContactNormal.X == 1.0f || e.ContactInformation.ContactNormal.X == -1.0f)
                {
                    resetSlam();
                }
                if (e.ContactInformation.ContactNormal.Y == 1.0f || e.ContactInformation.ContactNormal.Y == -1.0f)
                {
                    resetSlam();
                }
            }
            



            // Each player type is hit with the damage truncated to int, a fixed second argument of
            // 5f, and the slam direction as a Vector3 with Z set to 0.
            var cPuzzlePlayer = e.CollidedEntity.GetComponent<CPuzzlePlayer>();
            if (cPuzzlePlayer != null && cPuzzlePlayer.ReferenceIsValid && this.slamming)
            {
                resetSlam();
                cPuzzlePlayer.Ref.getHit((int)this.damage.Value, 5f, new Vector3(this.slamDirection.Value.X, this.slamDirection.Value.Y, 0));
            }

            var cRPGPlayer = e.CollidedEntity.GetComponent<CRPGPlayer>();
            if (cRPGPlayer != null && cRPGPlayer.ReferenceIsValid && this.slamming)
            {
                resetSlam();
                cRPGPlayer.Ref.getHit((int)this.damage.Value, 5f, new Vector3(this.slamDirection.Value.X, this.slamDirection.Value.Y, 0));
            }

            var cRPGPlayer_SpriteBased = e.CollidedEntity.GetComponent<CRPGPlayer_SpriteBased>();
            if (cRPGPlayer_SpriteBased != null && cRPGPlayer_SpriteBased.ReferenceIsValid && this.slamming)
            {
                resetSlam();
                cRPGPlayer_SpriteBased.Ref.getHit((int)this.damage.Value, 5f, new Vector3(this.slamDirection.Value.X, this.slamDirection.Value.Y, 0));
            }

            var cMazePlayer = e.CollidedEntity.GetComponent<CMazePlayer>();
            if (cMazePlayer != null && cMazePlayer.ReferenceIsValid && this.slamming)
            {
                resetSlam();
                cMazePlayer.Ref.getHit((int)this.damage.Value, 5f, new Vector3(this.slamDirection.Value.X, this.slamDirection.Value.Y, 0));
            }

            // Other top-down monster types are knocked back with knockBackValue and lose health
            // directly; these checks test Ref rather than ReferenceIsValid.
            var cChargingMonster = e.CollidedEntity.GetComponent<TopDownChargingMonster>();
            if (cChargingMonster != null && cChargingMonster.Ref != null && this.slamming)
            {
                resetSlam();
                KnockBack.knockMeBack(cChargingMonster.Ref.EntityHandle.Ref, e, this.knockBackValue, false);
                // For example, a damage value of 2.7 removes 2 health.
                int monsterDamage = (int)damage.Value;
                cChargingMonster.Ref.health.Value = cChargingMonster.Ref.health.Value - monsterDamage;
            }

            var cFlyingMonster = e.CollidedEntity.GetComponent<TopDownFlyingMonster>();
            if (cFlyingMonster != null && cFlyingMonster.Ref != null && this.slamming)
            {
                resetSlam();
                KnockBack.knockMeBack(cFlyingMonster.Ref.EntityHandle.Ref, e, this.knockBackValue, false);
                int monsterDamage = (int)damage.Value;
                cFlyingMonster.Ref.health.Value = cFlyingMonster.Ref.health.Value - monsterDamage;
            }

            var cRPGMonster = e.CollidedEntity.GetComponent<TopDownRPGMonster>();
            if (cRPGMonster != null && cRPGMonster.Ref != null && this.slamming)
            {
                resetSlam();
                KnockBack.knockMeBack(cRPGMonster.Ref.EntityHandle.Ref, e, this.knockBackValue, false);
                int monsterDamage = (int)damage.Value;
                cRPGMonster.Ref.health.Value = cRPGMonster.Ref.health.Value - monsterDamage;
            }

            var cGenericMonster = e.CollidedEntity.GetComponent<CTopDownMonster>();
            if (cGenericMonster != null && cGenericMonster.Ref != null && this.slamming)
            {
                resetSlam();
                KnockBack.knockMeBack(cGenericMonster.Ref.EntityHandle.Ref, e, this.knockBackValue, false);
                int monsterDamage = (int)damage.Value;
                cGenericMonster.Ref.health.Value = cGenericMonster.Ref.health.Value - monsterDamage;
            }
        }

        /// <summary>
        /// Cleared when resetSlam ends a slam and set again only when the return finishes, so a new
        /// slam cannot start during recovery or the return.
        /// </summary>
        private bool slamReady = true;

        /// <summary>
        /// Passed to KnockBack.knockMeBack for every monster hit.
        /// </summary>
        private float knockBackValue = -3f;

        /// <summary>
        /// Resets monster slam function if monster runs into things. Stops moving and starts recovery.
        /// </summary>
        private void resetSlam()
        {
            // Switches the state from slamming to recovering; goThroughRecoveryState takes over on
            // the next Update.
            this.slamming = false;
            this.slamReady = false;
            // The return distance is measured from this point.
            this.monsterPositionAtEndOfSlam = this.monsterPosition;
            this.isRecovering = true;
            // Clears the built-up speed; the rigid body keeps its old velocity until the recovery
            // step in Update zeroes it.
            this.flyingVelocityY = 0;
            this.flyingVelocityX = 0;
        }

        /// <summary>
        /// Idle state before Aggro.
        /// </summary>
        /// <param name="animator"></param>
        private void idleState(CSpriteAnimator animator)
        {
            // Keeps Z so that only planar motion stops. StartAnimation is called again on every
            // idle tick.
            this.rigidBody.Ref.Velocity = new Vector3(0, 0, this.rigidBody.Ref.Velocity.Z);
            if (this.idleAnimationProperty != null && this.idleAnimationProperty.Value != null)
                animator.StartAnimation(this.idleAnimationProperty.Value.Ref, false, true, false, false, false);
        }

        /// <summary>
        /// Is the monster idle or not?
        /// </summary>
        /// <returns></returns>
        private bool isInIdleState()
        {
            if (!this.slamming && !this.isReturningToStartingPoint && !this.isRecovering)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Is the monster aggrod?
        /// </summary>
        /// <param name="distanceToPlayerToCheckIfAggrod"></param>
        /// <returns></returns>
        private bool isAggrod(float distanceToPlayerToCheckIfAggrod)
        {
            // A strict comparison in scaled units: with a radius of 5 the limit is 500, so a
            // player 499 away triggers a slam and one at 500 does not.
            if (distanceToPlayerToCheckIfAggrod < this.aggroRadius.Value * 100)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Is recovering?
        /// </summary>
        /// <returns></returns>
        private bool isInRecoveryState()
        {
            if (this.isRecovering)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Monster is in Recovery state where they don't move to make sure nothing is going on.
        /// </summary>
        private void goThroughRecoveryState()
        {
            // Holds the entity still for the whole recovery.
            this.rigidBody.Ref.Velocity = new Microsoft.Xna.Framework.Vector3(0, 0, this.rigidBody.Ref.Velocity.Z);
            // On the first recovery tick this plays the collision sound, stamps the start time,
            // and re-enables the start sound for the next slam.
            if (!this.hasCollectedRecoveringTimeStamp)
            {
                if (this.collisionSound != null && this.collisionSound.Value != null)
                    this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(this.collisionSound.Value.Ref, false, false);
                this.recoveringTime = this.timePassed;
                this.hasCollectedRecoveringTimeStamp = true;
                this.hasPlayedSlamSound = false;
            }

            // Recovery lasts just over 500 ms of game time; if stamped at 10000, the return starts
            // on the first tick past 10500.
            if (this.timePassed > (this.recoveringTime + 500))
            {
                this.isRecovering = false;
                this.hasCollectedRecoveringTimeStamp = false;
                this.isReturningToStartingPoint = true;
            }
        }

        /// <summary>
        /// Handles going back to the start point.
        /// </summary>
        /// <param name="animator"></param>
        private void startReturningToStartPoint(CSpriteAnimator animator)
        {
            // Runs on every returning tick, so the rising animation and the velocity are
            // re-applied each tick.
            if (this.risingUpAnimationProperty != null && this.risingUpAnimationProperty.Value != null)
                animator.StartAnimation(this.risingUpAnimationProperty.Value.Ref, false, true, false, false, false);
            this.distanceFromSlamStopPosition = this.calculateDistanceBetweenTwoPoints(this.monsterPosition, this.monsterPositionAtEndOfSlam);
            // Moves opposite the slam direction at returningSpeed; with slamDirection (0, -1) and
            // speed 1 this gives (0, 1).
            this.rigidBody.Ref.Velocity = new Vector3(this.returningSpeed.Value * (this.slamDirection.Value.X * -1), this.returningSpeed.Value * (this.slamDirection.Value.Y * -1), this.rigidBody.Ref.Velocity.Z);

            // Compares the distance travelled back against the slam distance; a slam covering 300
            // scaled units ends its return once the entity is 300 from the end point. Collisions
            // during the return do not stop it, since the handler only reacts while slamming.
            if (this.distanceFromSlamStopPosition >= this.distanceFromIdlePosition)
            {
                this.isReturningToStartingPoint = false;
                this.slamReady = true;
                // Clearing the start position lets the next trigger capture a fresh one.
                this.monsterPositionAtStartOfSlam = new Vector2(0, 0);
                this.hasSlamStartPosition = false;
            }
        }

        /// <summary>
        /// Attempts to trigger monster slam after it detects that the player is aggrod. Note, if the monster is not ready to slam again it triggers nothing.
        /// </summary>
        private void tryToSlam()
        {
            if (this.slamReady)
            {
                // Once this is set, startToSlam in the same Update applies the movement.
                this.slamming = true;

                if (!this.hasPlayedSlamSound)
                {
                    if (this.slamStartSound != null && this.slamStartSound.Value != null)
                        this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(this.slamStartSound.Value.Ref, false, false);
                    this.hasPlayedSlamSound = true;
                }

                // Captured only on the first trigger, so repeated calls while the player stays in
                // range keep the original start point.
                if (!this.hasSlamStartPosition)
                {
                    this.monsterPositionAtStartOfSlam = this.monsterPosition;
                    this.hasSlamStartPosition = true;
                }
            }
        }

        /// <summary>
        /// Is the slam monster using the timer controlled slam function instead of aggro?
        /// </summary>
        /// <returns></returns>
        private bool slamMonsterIsOnATimer()
        {
            if (this.slamTimerEnabled.Value)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Tries to trigger monster slam after the timer has went off.
        /// </summary>
        private void tryToSlamWithTimer()
        {
            // The interval counts from the first idle tick after the previous cycle, since this
            // only runs while idle.
            if (this.hasCollectedSlamTimerTimeStamp == false)
            {
                this.slamTimerTime = this.timePassed;
                this.hasCollectedSlamTimerTimeStamp = true;
            }

            // For example, a slamTimer of 1.0 stamped at 4000 ms fires on the first tick after
            // 5000 ms.
            if (this.timePassed > (this.slamTimerTime + (this.slamTimer.Value * 1000)))
            {
                this.slamIsOnCoolDown = false;

                if (!this.slamIsOnCoolDown && this.slamReady)
                {
                    if (!this.hasPlayedSlamSound)
                    {
                        if (this.slamStartSound != null & this.slamStartSound.Value != null)
                            this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(this.slamStartSound.Value.Ref, false, false);
                        this.hasPlayedSlamSound = true;
                    }
                    this.slamming = true;
                    // Clearing the stamp makes the next idle period start a fresh interval.
                    this.hasCollectedSlamTimerTimeStamp = false;
                    this.slamIsOnCoolDown = true;

                    if (!this.hasSlamStartPosition)
                    {
                        this.monsterPositionAtStartOfSlam = this.monsterPosition;
                        this.hasSlamStartPosition = true;
                    }
                }
            }
        }

        /// <summary>
        /// Is the slam finished?
        /// </summary>
        /// <returns></returns>
        private bool checkIfSlamIsFinished()
        {
            if (this.isReturningToStartingPoint)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the current position of this monster.
        /// </summary>
        /// <returns></returns>
        private Vector2 getThisMonstersPosition()
        {
            // Scales the world position by 100; every distance in this class uses this scaled
            // space.
            return new Vector2((transform.Position.X * 100), (transform.Position.Y * 100));
        }

        /// <summary>
        /// Returns distance between two points.
        /// </summary>
        /// <param name="pointA"></param>
        /// <param name="pointB"></param>
        /// <returns></returns>
        private float calculateDistanceBetweenTwoPoints(Vector2 pointA, Vector2 pointB)
        {
            // Plain Euclidean distance; for example, (0, 0) to (300, 400) gives 500.
            var distanceVector = new Vector2(pointA.X - pointB.X, pointA.Y - pointB.Y);
            return (float)Math.Sqrt(distanceVector.X * distanceVector.X + distanceVector.Y * distanceVector.Y);
        }

        /// <summary>
        /// Can monster slam on timer yet?
        /// </summary>
        /// <returns></returns>
        private bool isReadyToSlamOnTimer()
        {
            // Only an idle entity in timer mode can start a timed slam.
            if (this.slamTimerEnabled.Value && !this.slamming && !this.isReturningToStartingPoint && !this.isRecovering)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts monster slam movement.
        /// </summary>
        /// <param name="animator"></param>
        private void startToSlam(CSpriteAnimator animator)
        {
            if (this.slamming && this.slamReady)
            {
                // Recomputed on every slamming tick, so when resetSlam fires it holds the distance
                // covered, which becomes the return target.
                this.distanceFromIdlePosition = this.calculateDistanceBetweenTwoPoints(this.monsterPosition, this.monsterPositionAtStartOfSlam);
                if (this.aggroAnimationProperty != null && this.aggroAnimationProperty.Value != null)
                    animator.StartAnimation(this.aggroAnimationProperty.Value.Ref, false, true, false, false, false);

                // Acceleration per tick; the default slamVelocity of 2.0 gives 0.2.
                float acceleration = this.slamVelocity.Value / 10;

                // Each tick the velocity grows by the acceleration along the direction plus 1/50
                // of itself, until either axis reaches 10 in magnitude. With direction (0, -1) and
                // acceleration 0.2, Y goes 0, -0.2, -0.404, -0.612.
                if (this.gameRunning && Math.Abs(flyingVelocityX) < 10 && Math.Abs(flyingVelocityY) < 10)
                {
                    this.flyingVelocityY += acceleration * this.slamDirection.Value.Y + this.flyingVelocityY / 50;
                    this.flyingVelocityX += acceleration * this.slamDirection.Value.X + this.flyingVelocityX / 50;
                }

                // Applied on every slamming tick, even when growth is capped or the level is not
                // running.
                this.rigidBody.Ref.Velocity = new Vector3(this.flyingVelocityX, this.flyingVelocityY, this.rigidBody.Ref.Velocity.Z);

            }
        }

        /// <summary>
        /// Does the monsters rigidbody exist?
        /// </summary>
        /// <returns></returns>
        private bool nullCheckRigidBody()
        {
            // Requires both a handle and a live reference; every velocity change in Update sits
            // behind this check.
            if (this.rigidBody != null && this.rigidBody.ReferenceIsValid)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// our game manager sends this out. Systems get engine cycle commands, Ilogic respond to User commands.
        /// </summary>
        public void LevelStart()
        {
            // Enables slam acceleration in startToSlam.
            this.gameRunning = true;
        }

        public void LevelEnd()
        {
            // Stops further acceleration; a slam in progress keeps its current velocity.
            this.gameRunning = false;
        }
    }


}
