/*
 * Declares a sub-state that is built for an entity through the SubState base and assigns its shoot
 * field to the inherited Action.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateActions;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    public class ShootingSubState : SubState
    {
        private Property<ObjectHandle<PrefabWrapper>> ProjectileObject { get; set; }


        private ShootAction shoot;
        public ShootingSubState(EntityBase entityHandle) : base(entityHandle)
        {
            Action = shoot;
        }
    }
}
