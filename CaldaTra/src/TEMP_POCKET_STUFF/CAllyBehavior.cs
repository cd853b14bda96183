/*
 * Drives a non-player ally: sets up its editable settings in the entity's CPropertyBag, then each
 * frame chooses its velocity and animation. OnAdded creates the properties once and caches their
 * handles; Update reads them to either wander or stand still, and to play the idle, movement or
 * touching animation. Wandering works in positions scaled by 100 from the transform. The ally
 * moves toward a target, waits two seconds on arrival, then picks a random new target. Tile-map
 * collisions reported through the collider event move the target back away from the wall.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF
{
  /// <summary>
  /// Only Update, the collision handler and the two public getters act on the properties after
  /// InitializePropertyBag has cached them.
  /// </summary>
  public class CAllyBehavior : CScriptable
  {
    /// <summary>
    /// Keys for the four movement animations in the property bag; the labels shown for them are set
    /// separately through FriendlyNameMapping.
    /// </summary>
    public const string PropertyBagNameMoveDownAnimation = "Cally Move Down Animation";
    public const string PropertyBagMoveLeftAnimation = "CallyMoveAnimation";
    public const string PropertyBagNameMoveRightAnimation = "Cally Move Right Animation";
    public const string PropertyBagNameMoveUpAnimation = "Cally Move Up Animation";

    private Property<ObjectHandle<SpriteAnimation>> moveDownAnimationProperty;
    private Property<ObjectHandle<SpriteAnimation>> moveLeftAnimationProperty;
    private Property<ObjectHandle<SpriteAnimation>> moveRightAnimationProperty;
    private Property<ObjectHandle<SpriteAnimation>> moveUpAnimationProperty;

    public const string PropertyNameAllyText = "Ally Text";
    public const string PropertyBagNameAllyDefaultAnimation = "Ally Default Animation";
    public const string PropertyBagNameTouchingAnimation = "CAllyPlayerTouchingAnimation";
    public const string PropertyBagNamePortraitAnimation = "CAllyPlayerPortraitAnimation";
    private ObjectHandle<CPropertyBag> propBag;
    private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
    public Property<ObjectHandle<SpriteAnimation>> touchingAnimationProperty;
    public Property<ObjectHandle<SpriteAnimation>> portraitAnimationProperty;
    public Property<string> AllyTextProperty;

    private bool propertyBagInitialized;

    private CSpriteAnimator animator;
    private CTransform transform;
    private bool collisionRegistered;
    /// <summary>
    /// When true, Update stops the rigid body and plays the touching animation in place of
    /// wandering or idling.
    /// </summary>
    public bool touchingPlayer;

    #region Wander Behavior Vars

    /// <summary>
    /// Keys for the wander settings, which default to speed 1, distance 3 and wandering off.
    /// </summary>
    public const string PropertyBagNameMoveSpeed = "CAllyMoveSpeed";
    public const string PrpertyBagNameMaxDistance = "CallyMaxDistance";
    public const string PropertyNameWander = "CAllywandering";
    private Property<bool> isWander;
    /// <summary>
    /// Speed multiplier applied to the normalized heading, so it is the length of the velocity set
    /// while moving.
    /// </summary>
    private Property<int> currentVelocity;
    /// <summary>
    /// Wander radius in transform units; it is multiplied by 100 to match the scaled positions.
    /// </summary>
    private Property<int> wanderMaxDistance;
    private ObjectHandle<CRigidBody> rigidBody;
    /// <summary>
    /// Current wander target, in transform position times 100.
    /// </summary>
    private Vector2 nextPosition;
    private Vector2 npcPosition = Vector2.Zero;
    /// <summary>
    /// Last normalized heading; the wall-bounce step also reads it to decide which way to step
    /// back.
    /// </summary>
    private Vector2 direction;
    /// <summary>
    /// Milliseconds spent in the current wait; waitCycle marks that a wait is running.
    /// </summary>
    private float waitCycleCounter;
    bool waitCycle = false;
    /// <summary>
    /// Set when a wait ends, so the same Update picks a fresh target.
    /// </summary>
    bool getNewPosition = false;
    /// <summary>
    /// Locks the wander target's Y to the current Y; set when a side-scrolling following camera is
    /// found.
    /// </summary>
    bool noYmovement = false;
    ObjectHandle<C2DFollowingCamera> followingCamera;
    #endregion

    public CAllyBehavior(ISystemProvider systemProvider) : base(systemProvider)
    {

    }

    public override void OnAdded(EntityBase Entity)
    {
      base.OnAdded(Entity);

      InitializePropertyBag();
    }

    /// <summary>
    /// Property creation and handle caching run only on the first call. Every call re-reads the
    /// animator and transform, starts the idle animation if one is set, and resets the wander
    /// target to the current position.
    /// </summary>
    public void InitializePropertyBag()
    {
      if (!this.propertyBagInitialized)
      {
        propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
        // The last argument is the default value, so a new ally says "Hello!" and wandering starts
        // off.
        this.propBag.Ref.CreateProperty<string>(PropertyNameAllyText, "", "", true, false, false, "Hello!");
        this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTouchingAnimation, "", "", true, false, false, null);
        this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAllyDefaultAnimation, "", "", true, false, false, null);
        this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePortraitAnimation, "", "", true, false, false, null);

        //Behavior properties
        this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveLeftAnimation, "", "", true, false, false, null);
        this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveUpAnimation, "", "", true, false, false, null);
        this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveDownAnimation, "", "", true, false, false, null);
        this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveRightAnimation, "", "", true, false, false, null);
        // Friendly names are the labels shown for each key; the padding spaces are part of the
        // stored text.
        this.propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveDownAnimation] = "Move Down     ";
        this.propBag.Ref.FriendlyNameMapping[PropertyBagMoveLeftAnimation] = "Move Left    ";
        this.propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveRightAnimation] = "Move Right    ";
        this.propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveUpAnimation] = "Move Up       ";
        moveDownAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveDownAnimation, false);
        moveLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveLeftAnimation, false);
        moveRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveRightAnimation, false);
        moveUpAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveUpAnimation, false);

        this.propBag.Ref.FriendlyNameMapping[PropertyBagNameAllyDefaultAnimation] = "Default      ";
        this.propBag.Ref.FriendlyNameMapping[PropertyBagNameTouchingAnimation] = "Interact      ";
        this.propBag.Ref.FriendlyNameMapping[PropertyBagNamePortraitAnimation] = "Portrait Icon ";
        this.propBag.Ref.FriendlyNameMapping[PropertyNameAllyText] = "Text       ";

        this.touchingAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTouchingAnimation, false);
        this.idleAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAllyDefaultAnimation, false);
        this.portraitAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePortraitAnimation, false);

        this.AllyTextProperty = this.propBag.Ref.GetProperty<string>(PropertyNameAllyText, false);

        //Behavior 
        this.propBag.Ref.CreateProperty<int>(PropertyBagNameMoveSpeed, "", "", true, false, false, 1);
        this.propBag.Ref.CreateProperty<int>(PrpertyBagNameMaxDistance, "", "", true, false, false, 3);
        this.propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveSpeed] = "Wander Speed  ";
        this.propBag.Ref.FriendlyNameMapping[PrpertyBagNameMaxDistance] = "Wander Distance   ";
        currentVelocity = this.propBag.Ref.GetProperty<int>(PropertyBagNameMoveSpeed, false);
        wanderMaxDistance = this.propBag.Ref.GetProperty<int>(PrpertyBagNameMaxDistance, false);

        this.propBag.Ref.CreateProperty<bool>(PropertyNameWander, "", "", true, false, false, false);
        this.propBag.Ref.FriendlyNameMapping[PropertyNameWander] = "Wander";
        isWander = this.propBag.Ref.GetProperty<bool>(PropertyNameWander, false);

      }

      // Set outside the guarded block, so later calls skip straight to refreshing the components.
      this.propertyBagInitialized = true;


      this.animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
      this.transform = this.EntityHandle.Ref.GetComponent<CTransform>().Ref;

      // The idle animation is used only if the animator exists and the stored handle still points
      // to a valid asset.
      if (this.animator != null && this.idleAnimationProperty.Value != null && this.idleAnimationProperty.Value.ReferenceIsValid)
      {
        this.animator.DefaultAnimation = this.systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(this.idleAnimationProperty.Value.Ref);
        this.animator.StartAnimation(this.animator.DefaultAnimation.Ref, false, true, false);
      }

      // Seeding the target with the current position makes the first wander frame measure a
      // distance of 0. That frame enters the wait cycle, so the ally first moves two seconds after
      // wandering begins.
      nextPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);

    }

    /// <summary>
    /// Picks a random point in a square around the given position. With X = 500 and distance 3 the
    /// range is 200 to 799, because Random.Next excludes its upper bound. A new Random is created
    /// on each call.
    /// </summary>
    private Vector2 getNextWanderVector(Vector2 monsterPosition)
    {
      Random random = new Random();
      float randomCoordiantesX = random.Next((int)monsterPosition.X - (wanderMaxDistance.Value * 100), (int)monsterPosition.X + (wanderMaxDistance.Value * 100));
      float randomCoordiantesY = random.Next((int)monsterPosition.Y - (wanderMaxDistance.Value * 100), (int)monsterPosition.Y + (wanderMaxDistance.Value * 100));
      Vector2 newPostionVector = new Vector2(randomCoordiantesX, randomCoordiantesY);
      if (noYmovement)
      {
        newPostionVector.Y = npcPosition.Y;
      }
      return newPostionVector;
    }

    /// <summary>
    /// Moves the target one world unit (100 scaled) against the last heading on each axis. For
    /// example, moving right and down from (400, 300) gives (300, 400). The target's Y is then held
    /// level when noYmovement is set.
    /// </summary>
    private void getNextAwayFromWallPosition(Vector3 contactVector)
    {
      if (direction.X > 0)
      {
        nextPosition.X = (npcPosition.X - 100);
      }
      else
      {
        nextPosition.X = (npcPosition.X + 100);
      }


      if (direction.Y > 0)
      {
        nextPosition.Y = npcPosition.Y - 100;
      }
      else
      {
        nextPosition.Y = npcPosition.Y + 100;
      }
      if (noYmovement)
      {
        nextPosition.Y = npcPosition.Y;
      }
    }



    public override void Update(GameTime time)
    {
      base.Update(time);

      // Re-read every frame, so the field follows whatever CSpriteAnimator the entity holds now.
      this.animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

      // Retried every frame until the entity has a valid collider implementing IComponentCollider;
      // after that the handler is attached only once.
      if (!this.collisionRegistered)
      {
        var monsterCollider = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
        if (monsterCollider != null && monsterCollider.ReferenceIsValid)
        {
          var realCol = monsterCollider.BaseRef as IComponentCollider;
          realCol.EntityCollisionEvent += this.RealCol_EntityCollisionEvent;
          this.collisionRegistered = true;
        }
      }
      // Covers an Update that runs before OnAdded has set the bag; the frame is skipped if the bag
      // is still missing.
      if (propBag == null)
      {
        this.InitializePropertyBag();
        if (propBag == null) return;
      }
      if (rigidBody == null)
        rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();

      if (followingCamera == null)
      {
        // Checked once, on first Update; a side-scrolling camera locks the character's Y. A scene
        // with no following camera leaves Y free.
        followingCamera = EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();
        if (followingCamera != null && followingCamera.ReferenceIsValid && followingCamera.Ref.sideScrollingCamera)
        {
          noYmovement = true;
        }
      }

      if (isWander != null)
      {
        if (isWander.Value)
        {
          if (!touchingPlayer)
          {
            // Same times-100 scale as nextPosition and the random targets.
            npcPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);

            Vector2 vectorToNextPos = new Vector2(npcPosition.X - nextPosition.X, npcPosition.Y - nextPosition.Y);
            float distance = (float)Math.Sqrt((vectorToNextPos.X * vectorToNextPos.X) + (vectorToNextPos.Y * vectorToNextPos.Y));

            // Arrival means being within 1 scaled unit (0.01 transform units). A wait that is
            // already running keeps the ally still even if it has been pushed away.
            if (distance > 1 && !waitCycle)
            {
              direction = nextPosition - npcPosition;

              direction.Normalize();

              // E.g. from (250, 100) toward (550, 100) the heading is (1, 0), so with speed 2 the
              // velocity is (2, 0, 0).
              rigidBody.Ref.Velocity = new Vector3(direction.X, direction.Y, 0) * (float)currentVelocity.Value;
            }
            else
            {
              waitCycle = true;
            }

            if (waitCycle)
            {
              // After more than 2000 ms of accumulated frame time, the wait ends and a new target
              // is requested.
              waitCycleCounter += (float)time.ElapsedGameTime.TotalMilliseconds;
              if (idleAnimationProperty.Value != null)
                this.animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false);
              // Multiplying by 0 gives a zero velocity while waiting.
              rigidBody.Ref.Velocity = new Vector3(direction.X, direction.Y, 0) * currentVelocity.Value * 0;
              if (waitCycleCounter > 2000)
              {
                waitCycle = false;
                waitCycleCounter = 0;
                getNewPosition = true;
              }
            }

            if (getNewPosition)
            {

              // The target is chosen around the current position, and in this same frame; movement
              // toward it starts next Update.
              nextPosition = getNextWanderVector(npcPosition);
              getNewPosition = false;
            }
            if (!waitCycle)
            {
              // Horizontal heading is checked first, so the up and down animations play only when
              // X is exactly 0 and |Y| is over 0.45, e.g. in pure vertical motion.
              if (direction.X < 0)
              {
                if (moveLeftAnimationProperty != null && moveLeftAnimationProperty.Value != null && moveLeftAnimationProperty.Value.Ref != null)
                {
                  this.animator.StartAnimation(moveLeftAnimationProperty.Value.Ref, false, true, false);
                }
              }
              else if (direction.X > 0)
              {
                if (moveRightAnimationProperty != null && moveRightAnimationProperty.Value != null && moveRightAnimationProperty.Value.Ref != null)
                {
                  this.animator.StartAnimation(moveRightAnimationProperty.Value.Ref, false, true, false);
                }
              }
              else if (direction.Y > .45)
              {
                if (moveUpAnimationProperty != null && moveUpAnimationProperty.Value != null && moveUpAnimationProperty.Value.Ref != null)
                {
                  this.animator.StartAnimation(moveUpAnimationProperty.Value.Ref, false, true, false);
                }
              }
              else if (direction.Y < -.45)
              {
                if (moveDownAnimationProperty != null && moveDownAnimationProperty.Value != null && moveDownAnimationProperty.Value.Ref != null)
                {
                  this.animator.StartAnimation(moveDownAnimationProperty.Value.Ref, false, true, false);
                }
              }
            }
          }
          // Touching the player overrides the wander step in the same frame: velocity is zeroed
          // and the touching animation is started.
          if (touchingPlayer)
          {
            rigidBody.Ref.Velocity = new Vector3(0, 0, 0);
            if (touchingAnimationProperty.Value != null)
              this.animator.StartAnimation(touchingAnimationProperty.Value.Ref, false, true, false);
          }

        }
        else
        {
          // When not wandering, the ally is held still and shows the touching animation or the
          // idle one, depending on touchingPlayer.
          rigidBody.Ref.Velocity = new Vector3(0, 0, 0);

          if (touchingPlayer && touchingAnimationProperty.Value != null)
          {
            this.animator.StartAnimation(touchingAnimationProperty.Value.Ref, false, true, false);
          }

          if (!touchingPlayer && idleAnimationProperty.Value != null)
          {
            this.animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false);
          }

        }
      }
      else
      {
        // With no wander property, only the animation is chosen; the rigid body's velocity is left
        // untouched.
        if (touchingPlayer && touchingAnimationProperty.Value != null)
        {
          this.animator.StartAnimation(touchingAnimationProperty.Value.Ref, false, true, false);
        }

        if (!touchingPlayer && idleAnimationProperty.Value != null)
        {
          this.animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false);
        }

      }
    }

    /// <summary>
    /// Returns the position in the same times-100 scale as the wander logic, or (0, 0) before the
    /// transform has been cached.
    /// </summary>
    public Vector2 getPostition()
    {
      if (transform == null)
        return new Vector2(0.0f, 0.0f);

      return new Vector2(transform.Position.X * 100, transform.Position.Y * 100);
    }

    /// <summary>
    /// Falls back to "Loading." until the text property has been created and cached.
    /// </summary>
    public string getAllyTextPropertyValue()
    {
      if (AllyTextProperty != null)
      {
        return AllyTextProperty.Value;
      }
      return "Loading.";
    }

    /// <summary>
    /// Only collisions with a tile-map collider, while wandering is on, redirect the target.
    /// </summary>
    private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
    {
      var TileMapCollider = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
      if (TileMapCollider != null && TileMapCollider.ReferenceIsValid)
      {
        if (isWander != null)
        {
          if (isWander.Value)
          {
            if (noYmovement)
            {
              // In side-scrolling mode, only contacts whose normal has an X part count. Floor
              // contacts have a zero-X normal, so they don't keep resetting the target.
              if(e.ContactInformation.ContactNormal.X != 0)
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
}
