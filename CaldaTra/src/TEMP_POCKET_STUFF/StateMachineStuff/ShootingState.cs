/*
 * Builds a sub-state whose action fires projectiles. Each constructor stores the projectile
 * property, wraps it in a Shoot action bound to this entity and its system provider, and installs
 * that as the state's Action. The two constructors differ only in the cooldown passed to Shoot.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateActions;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    public class ShootingState : SubState
    {
        Shoot shoot;
        private Property<ObjectHandle<PrefabWrapper>> ProjectileObject { get; set; }

        public ShootingState(EntityBase entityHandle, string rightAnimation, string leftAnimation, Property<ObjectHandle<PrefabWrapper>> projectileObject, bool player, string upAnimation = "", string downAnimation = "") : base(entityHandle, rightAnimation, leftAnimation, upAnimation, downAnimation)
        {
            ProjectileObject = projectileObject;
            // Uses 0.8 as the cooldown when the caller gives none. The player flag is passed
            // through so spawned projectiles record who fired them.
            shoot = new Shoot(ProjectileObject, EntityHandle, EntityHandle.OriginSystemProvider, 0.8f, player);
            Action = shoot;
        }

        public ShootingState(EntityBase entityHandle, string rightAnimation, string leftAnimation, Property<ObjectHandle<PrefabWrapper>> projectileObject, bool player, float cooldown, string upAnimation = "", string downAnimation = "") : base(entityHandle, rightAnimation, leftAnimation, upAnimation, downAnimation)
        {
            ProjectileObject = projectileObject;
            shoot = new Shoot(ProjectileObject, EntityHandle, EntityHandle.OriginSystemProvider, cooldown, player);
            Action = shoot;
        }
    }
}
