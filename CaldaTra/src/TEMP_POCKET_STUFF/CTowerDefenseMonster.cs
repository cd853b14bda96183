using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Audio;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Entities;

using CaldaTra;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// A class to define a monster in tower defense
    /// </summary>
    public class CTowerDefenseMonster : CScriptable
    {
        #region constants
        /// <summary>
        /// the name of the movement animation property
        /// </summary>
        public const string PropertyBagMoveAnimation = "CTowerDefenseMonsterMoveAnimation";
        /// <summary>
        /// the name of the take damage animation property
        /// </summary>
        public const string PropertyBagNameTakeDamageAnimation = "CTowerDefenseMonsterTakeDamageAnimation";
        /// <summary>
        /// the name of the attack animation property
        /// </summary>
        public const string PropertyBagNameAttackAnimation = "CTowerDefenseMonsterAttackAnimation";
        /// <summary>
        /// the name of the death animation property
        /// </summary>
        public const string PropertyBagNameDeathAnimation = "CTowerDefenseMonsterDeathAnimation";
        /// <summary>
        /// the name of the kill reward property
        /// </summary>
        public const string PropertyNameKillReward = "CTowerDefenseMonsterKillReward";
        /// <summary>
        /// the name of the health property
        /// </summary>
        public const string PropertyNameMonsterHealth = "CTowerDefenseMonsterMonsterHealth";
        /// <summary>
        /// The name of the velocity property
        /// </summary>
        public const string PropertyNameVelocity = "CTowerDefenseMonsterMonsterSpeed";
        /// <summary>
        /// The name of the damage property
        /// </summary>
        public const string PropertyNameMonsterDamage = "CTowerDefenseMonsterDamage";
        /// <summary>
        /// the name of the monstrer loot property
        /// </summary>
        public const string PropertyNameMonsterLoot = "CTowerDefenseMonsterLoot";
        /// <summary>
        /// the name of the take damage sound property
        /// </summary>
        const string PropertyNameTakeDamageSound = "CTowerDefenseMonsterTakeDamageSoundProperty";
        /// <summary>
        /// the name of the death sound property
        /// </summary>
        const string PropertyNameDeathSound = "CTowerDefenseMonsterDeathSoundProperty";
        #endregion
        #region stuff
        /// <summary>
        /// how much the kill is worth
        /// </summary>
        public Property<float> killReward { get; private set; }
        /// <summary>
        /// the sound to play when taking damage
        /// </summary>
        private Property<ObjectHandle<AudioClip>> takeDamageSound;
        /// <summary>
        /// sound to play when dying
        /// </summary>
        private Property<ObjectHandle<AudioClip>> deathSound;
        /// <summary>
        /// velocity for moving the monster
        /// </summary>
        private Property<float> velocity;
        /// <summary>
        /// how much health the monster has
        /// </summary>
        private Property<int> health;
        /// <summary>
        /// how much damage the monster does to you
        /// </summary>
        Property<float> damage;
        /// <summary>
        /// the animation to display while the monster is moving
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> MoveAnimationProperty;
        /// <summary>
        /// the animation to play when taking damage
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> TakeDamageAnimationProperty;
        /// <summary>
        /// the animation to play when attacking
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> AttackAnimationProperty;
        /// <summary>
        /// the animation to play when dying
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;
        /// <summary>
        /// the loot to drop when dying
        /// </summary>
        Property<ObjectHandle<PrefabWrapper>> lootToDrop;
        /// <summary>
        /// boolean for if the collision event is registered
        /// </summary>
        bool collisionRegistered = false;
        /// <summary>
        /// boolean for whether the propert bag is initialized
        /// </summary>
        bool propertyBagInitialized = false;
        /// <summary>
        /// Rigid body component handle
        /// </summary>
        ObjectHandle<CRigidBody> rigidBody = null;
        /// <summary>
        /// game manager handle
        /// </summary>
        ObjectHandle<CTowerDefenseGameManager> manager = null;
        /// <summary>
        /// boolean for starting knockback
        /// </summary>
        bool startKnockback = false;
        /// <summary>
        /// total time elapsed for knockback
        /// </summary>
        double knockbackTimePassed = 0;
        /// <summary>
        /// direction for knockback
        /// </summary>
        Vector3 collisionDirectionForKnockback;
        /// <summary>
        /// transform component
        /// </summary>
        CTransform transform;
        /// <summary>
        /// direction to move
        /// </summary>
        Vector2 direction;
        /// <summary>
        /// position of the monster
        /// </summary>
        Vector2 monsterPosition;
        /// <summary>
        /// position of the waypoint
        /// </summary>
        Vector2 nextWaypointPosition;
        /// <summary>
        /// the distance to the waypoint
        /// </summary>
        float smallestWaypointDistance;
        /// <summary>
        /// list of waypoints in the scene
        /// </summary>
        List<ObjectHandle<CWaypointBehavior>> myListofWaypoints;
        /// <summary>
        /// The waypoint the monster needs to move to next.
        /// </summary>
        ObjectHandle<CWaypointBehavior> nextWaypoint;
        /// <summary>
        /// Boolean for the death sound playing
        /// </summary>
        bool deathSoundStarted = false;
        /// <summary>
        /// Bool for the monster dying
        /// </summary>
        public bool dying = false;
        /// <summary>
        /// Bool for the monster being dead and removed
        /// </summary>
        private bool dead = false;
        /// <summary>
        /// amount of time that has passed in the monsters dying animation
        /// </summary>
        double dyingtimepassed;
        /// <summary>
        /// The property bag for the monster
        /// </summary>
        ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// whether the monster is attacking
        /// </summary>
        bool aggro;

        
        #endregion
        /// <summary>
        /// Fields stay at their defaults until InitializePropertyBag binds the Property handles;
        /// Update retries that binding while propBag is still null.
        /// </summary>
        public CTowerDefenseMonster(ISystemProvider systemProvider) : base(systemProvider)
        {

        }


        /// <summary>
        /// On Added to Entity, initialize our property bags.
        /// </summary>
        /// <param name="Entity"></param>
        public override void OnAdded(EntityBase Entity)
        {
            // The base call must run first so EntityHandle is set before InitializePropertyBag
            // reads the property bag from it.
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        /// <summary>
        /// Get rid of reset thing
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Clearing this flag makes the next Update look up the collider and subscribe to its
            // collision event again.
            collisionRegistered = false;
        }


        /// <summary>
        /// put our properties on the bag
        /// </summary>
        public void InitializePropertyBag()
        {

            // The guard keeps a second call (OnAdded, then the retry in Update) from creating the
            // properties again and rebinding the handles.
            if (propertyBagInitialized == false)
            {

                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // The defaults give a speed of 1, health of 1, damage of 1 and a kill reward of 1
                // until the editor sets other values.
                propBag.Ref.CreateProperty<float>(PropertyNameVelocity, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<int>(PropertyNameMonsterHealth, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<float>(PropertyNameMonsterDamage, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<float>(PropertyNameKillReward, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyNameMonsterLoot, "", "", true, false, false, null);

                // The padded spaces in these labels are part of the shown names, so changing them
                // changes how the editor lists them.
                propBag.Ref.FriendlyNameMapping[PropertyNameVelocity] = "Move Speed      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterHealth] = "Health         ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterDamage] = "Damage       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTakeDamageAnimation] = "Take Damage     ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die             ";
                propBag.Ref.FriendlyNameMapping[PropertyBagMoveAnimation] = "Move            ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameAttackAnimation] = "Attack         ";
                propBag.Ref.FriendlyNameMapping[PropertyNameKillReward] = "Kill Reward";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterLoot] = "Spawn on Death";


                propBag.Ref.ToolTipMapping[PropertyNameVelocity] = "This is how fast the monster will move.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterHealth] = "This is how much health the monster will have.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterDamage] = "This is how much damage the monster will do to you if it reaches your level end object.";
                propBag.Ref.ToolTipMapping[PropertyNameKillReward] = "This is how much money the monster will give you if you die.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterLoot] = "This is something the monster will drop if it dies.";



                // GetProperty is called only after CreateProperty for the same name, so each
                // lookup finds a property that already exists.
                velocity = propBag.Ref.GetProperty<float>(PropertyNameVelocity, false);//this defines all the global variables with default values
                health = propBag.Ref.GetProperty<int>(PropertyNameMonsterHealth, false);
                damage = propBag.Ref.GetProperty<float>(PropertyNameMonsterDamage, false);
                MoveAnimationProperty = propBag.Ref.GetProperty <ObjectHandle<SpriteAnimation>>(PropertyBagMoveAnimation, false);
                AttackAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameAttackAnimation, false);
                TakeDamageAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, false);
                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDeathAnimation, false);
                killReward = propBag.Ref.GetProperty<float>(PropertyNameKillReward, false);
                lootToDrop = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyNameMonsterLoot, false);

                // The sound properties are created and bound like the others; they get labels but
                // no tooltips.
                propBag.Ref.CreateProperty <ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameTakeDamageSound] = "Take Damage   ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDeathSound] = "Death        ";
                takeDamageSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameTakeDamageSound, false);
                deathSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameDeathSound, false);


                // This is set only at the end, so if anything above throws, the next call runs the
                // whole block again.
                propertyBagInitialized = true;
            }

        }
        /// <summary>
        /// what to do if another projectile hits the monster
        /// </summary>
        /// <param name="damage"></param>
        /// <returns></returns>
        public int getHit(float damage)
        {
            // Without a health property the hit does no damage and the method returns 1, which a
            // caller reads as still alive.
            if (health != null)//always need to double check it wasn't null
            {
                if (takeDamageSound != null && takeDamageSound.Value != null && takeDamageSound.Value.ReferenceIsValid)
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(takeDamageSound.Value.Ref);

                // The damage is cast to int, which truncates it, so 2.9 damage takes off 2 health
                // and 0.5 takes off none. Health can go below zero and the method returns the new
                // value.
                health.Value = health.Value - ((int)(damage));
                return health.Value;
            }

            return 1;

        }

        /// <summary>
        /// Total damage
        /// </summary>
        /// <returns></returns>
        public float getDamage()
        {
            // This throws if it is called before InitializePropertyBag has bound damage.
            return damage.Value;
        }


        /// <summary>
        /// Update
        /// </summary>
        /// <param name="time"></param>
        public override void Update(GameTime time)
        {
            base.Update(time);
            // The animator and the transform are fetched again every frame instead of being
            // cached.
            CSpriteAnimator spriteAnimComponent = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            // Collision subscription is retried every frame until a collider is found, and is done
            // once per registration.
            if (collisionRegistered == false)
            {
                var Component = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if(Component != null && Component.ReferenceIsValid)
                {
                    var colliderComponent = Component.BaseRef as IComponentCollider;
                    colliderComponent.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
                // This log runs on every frame while no collider has been found.
                cb.LogCritical("I BE DOOMBA MY ID IS {0}", EntityHandle.Ref.SerializedAssetId);

            }
            // Nothing below this runs until the property bag exists, because velocity and the
            // other properties are read from it.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                    return;//if it is still null, just don't update
            }
            // The monster stays idle until a game manager is found; a failed lookup is repeated on
            // the next frame.
            if(manager == null)
            {
                //find and cache
                manager = EntityHandle.Ref.Engine.FindComponent<CTowerDefenseGameManager>();
                if (manager == null)
                    return;
            }
            if(rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }
            
            // The list is taken from the manager once. Reached waypoints are removed from it, so
            // if the manager hands back its own list, removing waypoints here also changes it for
            // the manager.
            if(myListofWaypoints == null && manager != null) //ok this one should only run once when we find everything;
            {
                myListofWaypoints = manager.Ref.getWaypoints();
            }
            if(transform != null && myListofWaypoints != null) //only needs to update with we have these things
            {

                // This runs every frame. smallestWaypointDistance carries over from earlier
                // frames, so a waypoint is chosen only if it is at least as close as the best
                // distance seen so far.
                nextWaypoint = getClosestWaypoint();//these things need to be recalculated then
            }
            if (dying && rigidBody != null && rigidBody.ReferenceIsValid)
                rigidBody.Ref.Velocity = Vector3.Zero;
            if (nextWaypoint!=null)
            {
                nextWaypointPosition = nextWaypoint.Ref.getPosition();
                // Transform units are scaled by 100 to match waypoint getPosition, so 0.25
                // transform units is the 25 pixel threshold below.
                monsterPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);

                Vector2 waypointDistance = new Vector2(monsterPosition.X - nextWaypointPosition.X, monsterPosition.Y - nextWaypointPosition.Y);
                float distance = (float)Math.Sqrt(((waypointDistance.X * waypointDistance.X) + (waypointDistance.Y * waypointDistance.Y)));
                // Within 25 scaled units the waypoint counts as reached. It is removed and the
                // search restarts from zero, so the closest remaining waypoint becomes the next
                // target.
                if (distance < 25)//if it is close, start looking for a new waypoint
                {
                    myListofWaypoints.Remove(nextWaypoint);
                    nextWaypoint = getClosestWaypoint();
                    smallestWaypointDistance = 0;
                }

                if (rigidBody != null && rigidBody.ReferenceIsValid && !dying)
                {
                    direction = nextWaypointPosition - monsterPosition;
                    // If the monster sits exactly on the target, the direction is zero and
                    // Normalize gives NaN.
                    direction.Normalize();
                    aggro = true;

                    // Speed is velocity in units per second along the unit direction, with z
                    // always 0.
                    rigidBody.Ref.Velocity = new Vector3(direction.X, direction.Y, 0) * velocity.Value;
                    //move the monster towards the target by its speed
                }
            }


            // A projectile hit plays the hurt animation for about 200 ms of game time.
            // knockbackTimePassed is never reset, so after the first knockback, later hits end on
            // the next frame.
            if (startKnockback == true && dying == false)//did collide with projectile
            {
                knockbackTimePassed += time.ElapsedGameTime.TotalMilliseconds;

                if (TakeDamageAnimationProperty != null && TakeDamageAnimationProperty.Value != null && TakeDamageAnimationProperty.Value.Ref != null)
                {
                    // The hurt and death animations pass an extra true; the attack and move
                    // animations pass only two flags.
                    spriteAnimComponent.StartAnimation(TakeDamageAnimationProperty.Value.Ref, false, false, true);
                }
                if (knockbackTimePassed > 200)
                {
                    startKnockback = false;
                }

            }
            else if (dying == false)
            {
                // aggro becomes true once a rigid body and a waypoint are found and never goes
                // back to false, so the attack or move animation only starts after the monster
                // first moves.
                if (aggro == true)//to use animations better
                {
                    if (AttackAnimationProperty != null && AttackAnimationProperty.Value != null && AttackAnimationProperty.Value.Ref != null)
                    {

                        spriteAnimComponent.StartAnimation(AttackAnimationProperty.Value.Ref,false,true);
                    }
                    else
                    {
                        if(MoveAnimationProperty != null && MoveAnimationProperty.Value != null && MoveAnimationProperty.Value.Ref != null)
                            spriteAnimComponent.StartAnimation(MoveAnimationProperty.Value.Ref,false,true);
                    }
                }
                    
            }
            else if (dying == true)
            {

                if(deathAnimationProperty != null && deathAnimationProperty.Value != null && deathAnimationProperty.Value.Ref != null)
                    spriteAnimComponent.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true);


                // Dying time builds up while the death animation is restarted every frame.
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

                // deathSoundStarted makes sure the death sound plays only once.
                if(deathSound != null && deathSound.Value != null && deathSound.Value.ReferenceIsValid && deathSoundStarted == false)
                {
                    deathSoundStarted = true;
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(deathSound.Value.Ref);
                }

                //delete the monster after the death animation is complete
                if (dyingtimepassed > spriteAnimComponent.CurrentAnimation.Ref.MaxDuration*1000 && !dead)
                {
                    // Loot is placed at the monster's position, so it has to be spawned before the
                    // entity is removed.
                    if(lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
                        dropLoot();
                    dead = true;
                    if(manager != null)
                        manager.Ref.addMoney((int)killReward.Value );

                    // The method returns right after removal so nothing else touches the removed
                    // entity.
                    EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                    systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                    return;

                    
                }

            }



        }
        /// <summary>
        /// entity collision event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            bool colWithTower = false;
            ObjectHandle<CMeleeAttack> NormalTowerCollision = e.CollidedEntity.GetComponent<CMeleeAttack>();
            if (NormalTowerCollision!=null && NormalTowerCollision.ReferenceIsValid)
            {
                
                // A melee tower collision is detected, but this flag is never read.
                colWithTower = true;

            }
            ObjectHandle<CProjectile> projCollision = e.CollidedEntity.GetComponent<CProjectile>();
            if (projCollision != null && projCollision.ReferenceIsValid)//did collide with projectile
            {
                // A projectile hit only starts the knockback; health is reduced through getHit.
                startKnockback = true;

            }
            ObjectHandle<CFinishLine> finishLineCollision = e.CollidedEntity.GetComponent<CFinishLine>();
            // Each collision with the finish line damages the player by the truncated damage
            // value. The monster itself stays in play here.
            if (finishLineCollision != null && finishLineCollision.ReferenceIsValid && manager!= null)
                manager.Ref.MonsterReachedEnd((int)damage.Value);//collision handling




        }


        /// <summary>
        /// get position
        /// </summary>
        public Vector2 getPosition()
        {
            if (transform != null)
            {
                // The fallback (100, 100) is returned before the first Update has cached the
                // transform.
                return new Vector2(transform.Position.X * 100, transform.Position.Y * 100);
            }
            return new Vector2(100, 100);
        }

        /// <summary>
        /// get the health for the game handler
        /// </summary>
        /// <returns></returns>
        public float getHealth()
        {
            if (health != null)
                return health.Value;
            // -1 marks that there is no health property, so it can be told apart from real health
            // values.
            return -1;
        }

        /// <summary>
        /// gets the next closest waypoint
        /// </summary>
        /// <returns></returns>
        public ObjectHandle<CWaypointBehavior> getClosestWaypoint()
        {
            // This starts from the current target, so if no waypoint beats
            // smallestWaypointDistance, the current target is kept.
            ObjectHandle<CWaypointBehavior> nextWaypoint = this.nextWaypoint;
            foreach (ObjectHandle<CWaypointBehavior> listItem in myListofWaypoints)
            {
                Vector2 checkWaypointPosition = listItem.Ref.getPosition();
                Vector2 monsterPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);

                Vector2 waypointDistance = new Vector2(monsterPosition.X - checkWaypointPosition.X, monsterPosition.Y - checkWaypointPosition.Y);
                float distance = (float)Math.Sqrt(((waypointDistance.X * waypointDistance.X) + (waypointDistance.Y * waypointDistance.Y)));
                //takes the distance to the monster in an xy pair and hypotenuse thing it.
                if (distance <= smallestWaypointDistance || smallestWaypointDistance == 0)
                //saves the value of the current waypoint if the distance to the waypoint passed is smaller than one 
                {
                    nextWaypoint = listItem;
                    smallestWaypointDistance = distance;
                }
            }
            return nextWaypoint;
        }
        /// <summary>
        /// start the death animation
        /// </summary>
        public void startDeathAnimation()
        {
            // Setting this flag is all it takes; Update then plays the death animation, the sound,
            // the reward and the removal.
            dying = true;
        }

        /// <summary>
        /// instantiates a prefab from loot to drop at  the monsters location
        /// </summary>
        public void dropLoot()
        {
            if (lootToDrop != null)
            {
                ObjectHandle<PrefabWrapper> theLootToDrop = lootToDrop.Value;
                // The prefab is cloned from the project asset, and the clone's wrapped entity is
                // then turned into an entity handle through its own asset cache.
                PrefabWrapper lootClone = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(theLootToDrop.Ref);
                ObjectHandle<EntityBase> realLootClone = (ObjectHandle<EntityBase>)lootClone.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(lootClone.WrappedObject.BaseRef);
                // Only x and y are copied from the monster, and z is set to 0.
                realLootClone.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y, 0);
                EntityHandle.Ref.ParentScene.Ref.AddEntity(realLootClone);

            }
        }


    }

}
