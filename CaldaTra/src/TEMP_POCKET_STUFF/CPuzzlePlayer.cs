/*
 * Moves a player entity in one of four directions from mapped buttons, drives its sprite
 * animations and reacts to collisions reported by its collider. Tuning values and animations live
 * in a property bag on the same entity; they are created once and cached as Property handles that
 * Update reads every frame. On its first frames Update wires up the collision handler, camera and
 * tile layer, then sets rigid-body acceleration from the stored direction and plays out a timed
 * knockback. The collision handler shares direction, canChangeDirection, the knockback fields and
 * monster with Update, and ends the game through the scene's life-cycle component on death, spikes
 * or the finish line, passing on the collectable tallies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using CaldaTra.Engine.Animation;
using CaldaTra.TEMP_POCKET_STUFF.TopDownObjects;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CPuzzlePlayer : CScriptable
    {
        /// <summary>
        /// Keys under which InitializePropertyBag creates, labels and fetches each property, so all
        /// three uses stay in step through these constants.
        /// </summary>
        public const string PropertyBagNameMoveSpeed            = "Player Move Speed";
        public const string PropertyBagNameMoveUpAnimation      = "Player Move Up Animation";
        public const string PropertyBagNameMoveDownAnimation    = "Player Move Down Animation";
        public const string PropertyBagNameMoveLeftAnimation    = "Player Move Left Animation";
        public const string PropertyBagNameMoveRightAnimation    = "Player Move Right Animation";
        public const string PropertyBagNameIdleAnimation    = "Player Idle Animation";
        public const string PropertyBagNamePlayerHealth         = "Player Health";
        ObjectHandle<C2DFollowingCamera> followingCamera;
        ObjectHandle<CPropertyBag> propBag;
        Property<float> moveSpeedProperty;
        Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> moveUpAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> moveDownAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> moveLeftAnimationProperty;
        Property<ObjectHandle<SpriteAnimation>> moveRightAnimationProperty;
        float screenWidth;
        float screenHeight;
        /// <summary>
        /// Axis vector last chosen by input, one of (±1, 0, 0) or (0, ±1, 0); it starts as zero, so
        /// there is no acceleration until a direction button is seen. The collision handler also
        /// compares it against contact normals.
        /// </summary>
        Vector3 direction;
        /// <summary>
        /// Set by an enemy collision and cleared by Update once more than 200 ms of knockback have
        /// passed.
        /// </summary>
        bool startKnockback = false;
        /// <summary>
        /// Milliseconds of game time accumulated since the current knockback started; reset to 0 on
        /// each enemy hit.
        /// </summary>
        double knockbackTimePassed = 0;
        Vector3 collisionDirectionForKnockback;
        /// <summary>
        /// Starts true; any collision whose normal is not exactly opposite to direction clears it,
        /// and only a head-on contact with a tile-map collider sets it again.
        /// </summary>
        private bool canChangeDirection = true;
        /// <summary>
        /// Last enemy touched; Update reads its knockback strength every frame while knockback
        /// runs.
        /// </summary>
        private ObjectHandle<CTopDownMonster> monster;

        public Property<float> playerHealth;

        /// <summary>
        /// Becomes true once the handler is attached, so the collision event is subscribed only
        /// once.
        /// </summary>
        bool collisionConfigured = false;

        Vector3 playerPosition;
        Vector3 touchPosition;

        /// <summary>
        /// Keeps the creation block from running twice when both OnAdded and Update call
        /// InitializePropertyBag.
        /// </summary>
        bool propertyBagInitialized = false;

        int numberOfJumpsSinceLastGround = 0;

        ObjectHandle<CTileMapLayer> layerReference;

        /// <summary>
        /// Both dictionaries are keyed by the collectable prefab's SerializedAssetId: one handle
        /// and one pickup count per kind, handed to GameOver.
        /// </summary>
        Dictionary<ulong, ObjectHandle<CCollectable>> allCollectables;
        Dictionary<ulong, int> collectablesCollected;

        /// <summary>
        /// Screen size is read once from the engine at construction.
        /// </summary>
        public CPuzzlePlayer(ISystemProvider systemProvider)
            : base(systemProvider)
        {
            allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
            collectablesCollected = new Dictionary<ulong, int>();
            screenWidth = systemProvider.GetSystem<IEngineSystem>().Engine.ScreenWidth;
            screenHeight = systemProvider.GetSystem<IEngineSystem>().Engine.ScreenHeight;
        }

        /// <summary>
        /// Creates the properties as soon as the component joins its entity, so they are in place
        /// before Update reads them.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        /// <summary>
        /// The creation block runs only on the first call: move speed and health default to 1,
        /// animations to null, each gets a label in FriendlyNameMapping, then its typed handle is
        /// cached. Every call, including later ones, reapplies the idle animation below.
        /// </summary>
        void InitializePropertyBag()
        {
            if (propertyBagInitialized == false)
            {
                //This is a very limited set of allowed properties. We cant allow users that have
                //access to the scene editor to create arbitrary properties and try to use them with script code
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                propBag.Ref.CreateProperty<float>(PropertyBagNameMoveSpeed, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveUpAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveDownAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveRightAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<float>(PropertyBagNamePlayerHealth, "", "", true, false, false, 1);

                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveSpeed]                = "Move Speed     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveUpAnimation]          = "Move Up          ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveDownAnimation]        = "Move Down      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveLeftAnimation]          = "Move Left       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameMoveRightAnimation]        = "Move Right   ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleAnimation]              = "Idle        ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePlayerHealth]             = "Health      ";

                moveSpeedProperty = propBag.Ref.GetProperty<float>(PropertyBagNameMoveSpeed, false);
                moveUpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveUpAnimation, false);
                moveDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveDownAnimation, false);
                moveLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveLeftAnimation, false);
                moveRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveRightAnimation, false);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, false);
                playerHealth = propBag.Ref.GetProperty<float>(PropertyBagNamePlayerHealth, false);
            }

            propertyBagInitialized = true;

            // The idle animation, requested through the asset cache, becomes the animator's
            // default and starts at once; this is skipped when there is no animator or no valid
            // idle animation.
            CSpriteAnimator spriteAnimator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            if (spriteAnimator != null && idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid == true)
            {
                spriteAnimator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
                spriteAnimator.StartAnimation(spriteAnimator.DefaultAnimation.Ref, false, true, false, false, false);
            }
        }


        /// <summary>
        /// True only when the property holds a handle whose reference is still valid, so callers
        /// never start a null or dead animation.
        /// </summary>
        private static bool IsAnimationSet(Property<ObjectHandle<SpriteAnimation>> animationProperty)
        {
            return animationProperty.Value != null && animationProperty.Value.ReferenceIsValid;
        }

        /// <summary>
        /// Per-frame step whose order matters: setup first, then the idle animation, then input
        /// that may override it, then acceleration, and finally knockback, which overwrites
        /// velocity.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            // Retried every frame until a collider component exists; the log line is written on
            // each of those frames.
            if (collisionConfigured == false)
            {
                IComponentCollider entityCollider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;
                if (entityCollider != null)
                {
                    entityCollider.EntityCollisionEvent += Col_EntityCollisionEvent;
                    collisionConfigured = true;
                }
                cb.LogCritical("I BE PLAYER {0}", EntityHandle.Ref.SerializedAssetId);
            }

            // If the bag is still missing after another initialization attempt, the frame is
            // skipped rather than reading properties that were never fetched.
            if (propBag == null)
            {
                InitializePropertyBag();

                if (propBag == null) return;
            }

            // The tile layer is taken from the entity's tile component on the first update and
            // kept.
            if (layerReference == null)
            {
                layerReference = EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
            }

            CRigidBody rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>().Ref;
            CSpriteAnimator spriteAnimator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            // Looked up each frame until a camera exists, then told once to follow this entity's
            // transform.
            if (followingCamera == null)
            {
                followingCamera = EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();
                if (followingCamera != null)
                {
                    followingCamera.Ref.SetToFollow(EntityHandle.Ref.Transform.Ref);
                }
            }

            float fSpeed = moveSpeedProperty.Value;

            // When set, the idle animation is started every frame before input is read. A direction button
            // pressed in the same frame replaces it with that direction's animation.
            if (IsAnimationSet(idleAnimationProperty))
                spriteAnimator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);

            IInputSystem inputSystem = systemProvider.GetSystem<IInputSystem>();


            // Buttons are checked in the order left, right, up, down, and each overwrites
            // direction and the animation. With several reporting true, the last wins: left and up
            // together give (0, 1, 0) and the up animation.
            if (canChangeDirection)
            {
                if (inputSystem.Mapping.GetButton("PGDLeft").Status() == true)
                {
                    direction = new Vector3(-1, 0f, 0);
                    if (IsAnimationSet(moveLeftAnimationProperty))
                        spriteAnimator.StartAnimation(moveLeftAnimationProperty.Value.Ref, false, true, false, false, false);
                }
                if (inputSystem.Mapping.GetButton("PGDRight").Status() == true)
                {
                    direction = new Vector3(1, 0f, 0);
                    if (IsAnimationSet(moveRightAnimationProperty))
                        spriteAnimator.StartAnimation(moveRightAnimationProperty.Value.Ref, false, true, false, false, false);
                }
                if (inputSystem.Mapping.GetButton("PGDUp").Status() == true)
                {
                    direction = new Vector3(0, 1, 0);
                    if (IsAnimationSet(moveUpAnimationProperty))
                        spriteAnimator.StartAnimation(moveUpAnimationProperty.Value.Ref, false, true, false, false, false);
                }
                if (inputSystem.Mapping.GetButton("PGDDown").Status() == true)
                {
                    direction = new Vector3(0, -1, 0);
                    if (IsAnimationSet(moveDownAnimationProperty))
                        spriteAnimator.StartAnimation(moveDownAnimationProperty.Value.Ref, false, true, false, false, false);
                }
                if (inputSystem.Mapping.GetButton("PGDA").Pressed() == true)
                {
                }
                if (inputSystem.Mapping.GetButton("PGDB").Pressed() == true)
                {
                }
            }

            // Component-wise product: speed 2 with direction (-1, 0, 0) gives acceleration (-2, 0,
            // 0). Because direction is a field, acceleration continues after the button is
            // released.
            rigidBody.Acceleration = new Vector3(fSpeed, fSpeed, 0) * direction;

            // While knockback runs, velocity is replaced every frame by the monster's knockback
            // strength times the stored contact normal, and the idle animation is restarted with
            // different flags.
            if (startKnockback)
            {
                knockbackTimePassed += time.ElapsedGameTime.TotalMilliseconds;

                Vector3 knockbackForce = new Vector3(monster.Ref.getKnockback() * collisionDirectionForKnockback.X, monster.Ref.getKnockback() * collisionDirectionForKnockback.Y, 0);
                EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = knockbackForce;
                if (IsAnimationSet(idleAnimationProperty))
                    spriteAnimator.StartAnimation(idleAnimationProperty.Value.Ref, false, false, true, false, false);

                // After more than 200 ms of accumulated time, knockback ends and velocity becomes
                // move speed against the normal: speed 3 with normal (1, 0, 0) gives (-3, 0, 0).
                if (knockbackTimePassed > 200)
                {
                    startKnockback = false;
                    EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(moveSpeedProperty.Value * -collisionDirectionForKnockback.X, moveSpeedProperty.Value * -collisionDirectionForKnockback.Y, 0);
                }
            }
        }
        /// <summary>
        /// Subtracts damage from health and sets velocity to the X and Y of direction scaled by
        /// knockAmount, dropping Z: direction (0, 1, 5) with knockAmount 4 gives (0, 4, 0). It
        /// neither starts the timed knockback nor checks for death.
        /// </summary>
        public void getHit(int damage, float knockAmount, Vector3 direction)
        {
            playerHealth.Value -= damage;
            Vector3 knockbackVector = new Vector3(direction.X, direction.Y, 0);
            Vector3 knockbackForce = knockbackVector * knockAmount;
            CRigidBody rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>().Ref;
            rigidBody.Velocity = knockbackForce;

        }
        /// <summary>
        /// Handles every collision on the player's collider. The enemy, collectable, spike and
        /// finish-line checks run independently, so one contact can trigger more than one. Any
        /// exception is crash-logged with the contact details and rethrown.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            try
            {
                CSpriteAnimator spriteAnimator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

                    ObjectHandle<CTileMapCompositeCollider> cTileMapCompositeCollider = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
                    // Uses exact vector equality. Moving right (1, 0, 0) into a tile-map wall
                    // gives normal (-1, 0, 0), which idles the animation and re-enables steering.
                    // Any other normal disables steering, while an opposite normal from something
                    // that is not a tile map leaves it unchanged.
                    if (e.ContactInformation.ContactNormal == -direction)
                    {
                        if (cTileMapCompositeCollider != null && cTileMapCompositeCollider.ReferenceIsValid)
                        {
                            if (IsAnimationSet(idleAnimationProperty))
                                spriteAnimator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
                            canChangeDirection = true;
                        }
                    }
                    else
                    {
                        canChangeDirection = false;
                    }

                bool collisionIsWithEnemy = false;

                var ctopDownMonster = e.CollidedEntity.GetComponent<CTopDownMonster>();
                if (ctopDownMonster != null && ctopDownMonster.ReferenceIsValid)
                {
                    collisionIsWithEnemy = true;
                    monster = e.CollidedEntity.GetComponent<CTopDownMonster>();
                }

                // Damage comes from the monster, knockback restarts from zero with this contact's
                // normal, and at health zero or below the game ends.
                if (collisionIsWithEnemy)
                {
                    float damage = monster.Ref.getDamage();
                    playerHealth.Value -= damage;
                    startKnockback = true;
                    knockbackTimePassed = 0;
                    collisionDirectionForKnockback = e.ContactInformation.ContactNormal;

                    if (playerHealth.Value <= 0)
                    {
                        // The lookup is cast with as, so a missing or differently typed component
                        // yields null and only a log line.
                        var cTopDownGameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CTopDownGameLifeCycle>() as ObjectHandle<CTopDownGameLifeCycle>;
                        if (cTopDownGameLifeCycle == null)
                        {
                            cb.LogCritical("Can't find {0} so can't end game due to Killed to death", nameof(CTopDownGameLifeCycle));
                        }
                        else
                        {
                            cTopDownGameLifeCycle.Ref.GameOver("Killed to death", allCollectables, collectablesCollected);
                        }
                    }
                }

                var ccollectable = e.CollidedEntity.GetComponent<CCollectable>();
                if (ccollectable != null && ccollectable.ReferenceIsValid)
                {
                    Scene currentScene = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;
                    // Counts are kept per prefab source rather than per instance: two pickups made
                    // from the same prefab both add to one entry under the parent prefab's asset
                    // id.
                    var CollectableComponent = ccollectable.Ref.ParentTwinPrefabInstance.BaseRef as CCollectable;
                    ulong CollectableId = CollectableComponent.SerializedAssetId;
                    if (collectablesCollected.ContainsKey(CollectableId))
                    {
                        collectablesCollected[CollectableId]++;
                    }
                    else
                    {
                        collectablesCollected[CollectableId] = 1;
                    }
                    if (!allCollectables.ContainsKey(CollectableId))
                    {
                        allCollectables[CollectableId] = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CCollectable>(CollectableComponent);
                    }
                    // The collided entity is found in the active scene by matching ids, removed,
                    // and its component unloaded. First throws when nothing matches, which the
                    // catch below logs and rethrows.
                    var collectableEntity = currentScene.Entities.Where(a => a.SerializedReferenceId == e.CollidedEntity.SerializedAssetId).First();
                    currentScene.RemoveEntity(collectableEntity);
                    systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(ccollectable.Ref);

                }


                // Touching a spike ends the game at once, whatever the remaining health.
                var cspike = e.CollidedEntity.GetComponent<CSpike>();
                if (cspike != null && cspike.ReferenceIsValid)
                {
                    var cTopDownGameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CTopDownGameLifeCycle>() as ObjectHandle<CTopDownGameLifeCycle>;
                    if (cTopDownGameLifeCycle == null)
                    {
                        cb.LogCritical("Can't find {0} so can't end game due to spiked", nameof(CTopDownGameLifeCycle));
                    }
                    else
                    {
                        cTopDownGameLifeCycle.Ref.GameOver("Spiked", allCollectables, collectablesCollected);
                    }
                }

                // Reaching the finish line ends the game as a win, passing the same collectable
                // tallies.
                var finishLine = e.CollidedEntity.GetComponent<CFinishLine>();
                if (finishLine != null && finishLine.ReferenceIsValid)
                {
                    var cTopDownGameLifeCycle = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CTopDownGameLifeCycle>() as ObjectHandle<CTopDownGameLifeCycle>;
                    if (cTopDownGameLifeCycle == null)
                    {
                        cb.LogCritical("Can't find {0} so can't end game due to finish line", nameof(CTopDownGameLifeCycle));
                    }
                    else
                    {
                        cTopDownGameLifeCycle.Ref.GameOver("You win!", allCollectables, collectablesCollected);
                    }
                }
            }
            catch (Exception)
            {
                // Each part of the message falls back to "null" when the value or its text is
                // null; throw then rethrows the original exception with its stack.
                var analytics = systemProvider.GetSystem<IAnalyticsSystem>();
                analytics.CrashLog("Collided with: " + (e.CollidedEntity?.ToString() == null ? "null" : e.CollidedEntity.ToString()) +
                                   " A: " + (e.ContactInformation.PrimA?.ToString() == null ? "null" : e.ContactInformation.PrimA.ToString()) +
                                   " B: " + (e.ContactInformation.PrimB?.ToString() == null ? "null" : e.ContactInformation.PrimB.ToString()));
                throw;
            }
        }
    }
}
