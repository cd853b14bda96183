/*
 * Drives an attack entity that moves along the X axis of its direction, counts how long it has
 * existed, and records whether it touched a monster or a tile-map wall. Its direction is a
 * scriptable property that defaults to (1, 0). Speed, damage and elapsed life live in the entity's
 * property bag, created once by InitializePropertyBag. Each Update subscribes to the collider if
 * that has not happened yet, sets the rigid body's velocity and adds the frame's milliseconds to
 * the lifetime. The collision handler only sets flags that are never cleared here, and callers
 * poll them through checkHitWall, checkHitMonster and getTimeAlive.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using System.Reflection;
using CaldaTra.TEMP_POCKET_STUFF.TopDownObjects;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CMeleeAttack : CScriptable
    {
        public const string PropertyNameCurrentDirection = "cmeleecurrentdirection";
        PropertyMetadata<Vector2> CurrentDirectionMetadata;
        Property<Vector2> CurrentDirectionProperty;
        ObjectHandle<CPropertyBag> propBag;

        /// <summary>
        /// Reads and writes go straight through to the scriptable property, so it must exist first,
        /// which InitializeProperties ensures.
        /// </summary>
        public Vector2 CurrentDirection
        {
            get { return CurrentDirectionProperty.Value; }
            set { CurrentDirectionProperty.Value = value; }
        }

        public const string PropertyNameVelocity = "CmeleeSpeed";
        public const string PropertyNameMissileDamage = "Cmelee Damage";
        public const string PropertyNameLifeTime = "cmelee Life Time";

        Property<float> velocity;
        Property<float> damage;
        Property<float> lifetime;

        bool wallHit;
        bool monsterHit;

        public float Damage { get { return damage.Value; } set { damage.Value = value; } }

        bool collisionRegistered;
        bool propertyBagInitialized;

        ObjectHandle<CRigidBody> rigidBody;

        ObjectHandle<CMazePlayer> player;


        public CMeleeAttack(ISystemProvider systemProvider) : base (systemProvider)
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
            // The default direction (1, 0) sends the attack toward positive X.
            CurrentDirectionMetadata = CreateProperty(PropertyNameCurrentDirection, "category", "description", true, string.Empty, new Vector2(1.0f, 0.0f));
            CurrentDirectionProperty = GetProperty(CurrentDirectionMetadata);
            // Clearing the flag makes Update subscribe to the collider again after the properties
            // are rebuilt.
            collisionRegistered = false;

        }

        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Speed defaults to 0, so the attack stays still until a speed is set.
                propBag.Ref.CreateProperty<float>(PropertyNameVelocity, string.Empty, string.Empty, true, false, false, 0.0f);
                propBag.Ref.CreateProperty<float>(PropertyNameMissileDamage, string.Empty, string.Empty, true, false, false, 1.0f);
                // Life Time starts at 0 and Update counts it upward; it holds elapsed time, not a
                // limit.
                propBag.Ref.CreateProperty<float>(PropertyNameLifeTime, string.Empty, string.Empty, true, false, false, 0.0f);


                propBag.Ref.FriendlyNameMapping[PropertyNameVelocity] = "Speed      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMissileDamage] = "Damage     ";
                propBag.Ref.FriendlyNameMapping[PropertyNameLifeTime] = "Life Time     ";



                velocity = propBag.Ref.GetProperty<float>(PropertyNameVelocity);
                damage = propBag.Ref.GetProperty<float>(PropertyNameMissileDamage);
                lifetime = propBag.Ref.GetProperty<float>(PropertyNameLifeTime);
               
            }
            propertyBagInitialized = true;
        }

        public float getDamage()
        {
            return damage.Value;
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            // Subscription is retried every frame until a valid collider is found. The log line
            // below runs on each of those frames, including the one that succeeds.
            if (!collisionRegistered)
            {
                var collider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (collider != null && collider.ReferenceIsValid)
                {
                    var realCol = collider.BaseRef as IComponentCollider;
                    realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;

                    collisionRegistered = true;

                }
                cb.LogCritical("Projectile {0}", EntityHandle.Ref.SerializedAssetId);
            }

            if (propBag == null) { InitializePropertyBag(); if (propBag == null) return; }

            if (rigidBody == null) { rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>(); }

            var msMoveAmount = velocity.Value;


            // Only the X component of the direction is used. For example, direction (-1, 0.5) at
            // speed 0.2 gives velocity (-0.2, 0, 0).
            if (rigidBody != null && rigidBody.ReferenceIsValid)
                rigidBody.Ref.Velocity = new Vector3(CurrentDirection.X, 0, 0) * msMoveAmount;



            float num = time.ElapsedGameTime.Milliseconds;

            var alive = lifetime.Value;

            // Adds elapsed milliseconds, so three 16 ms frames after a start of 0 leave 48.
            lifetime.Value += (float)time.ElapsedGameTime.TotalMilliseconds;

        }
        public float getTimeAlive()
        {
            return lifetime.Value;
        }
        public bool checkHitWall()
        {
            return wallHit;
        }
        public bool checkHitMonster()
        {
            return monsterHit;
        }
        public void setPlayer(ObjectHandle<CMazePlayer> player)
        {
            this.player = player;

        }

        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            var dir = e.ContactInformation.ContactNormal.X;

            var vel = -CurrentDirection.X;

            
            // Any of the three monster component types sets the same monsterHit flag.
            var playerComponent = e.CollidedEntity.GetComponent<CTopDownMonster>();
            if (playerComponent != null && playerComponent.ReferenceIsValid)
            {
                monsterHit = true;
            }





            var playerComponentRPG = e.CollidedEntity.GetComponent<TopDownRPGMonster>();
            if (playerComponentRPG != null && playerComponentRPG.ReferenceIsValid)
            {
                monsterHit = true;
            }

            var TopDownChargingmonster = e.CollidedEntity.GetComponent<TopDownChargingMonster>();
            if (TopDownChargingmonster != null && TopDownChargingmonster.ReferenceIsValid)
            {
                monsterHit = true;
            }


            // Touching an entity that has a tile-map composite collider counts as hitting a wall.
            var tilemapcompositecollider = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();
            if (tilemapcompositecollider != null && tilemapcompositecollider.ReferenceIsValid)
            {
                wallHit = true;
            }
            



        }
    }
}
