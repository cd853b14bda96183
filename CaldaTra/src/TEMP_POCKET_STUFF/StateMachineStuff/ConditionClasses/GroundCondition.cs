/*
 * Condition that passes while the given entity's CGroundAware component reports the entity as
 * grounded.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    class GroundCondition : Condition
    {
        EntityBase EntityHandle { get; set; }

        public GroundCondition(EntityBase entityHandle)
        {
            EntityHandle = entityHandle;
        }

        public override bool CheckCondition(IInputSystem Input)
        {
            // The component handle is dereferenced directly, so the entity must carry a
            // CGroundAware component or this line throws; the input argument is not used.
            var ground = EntityHandle.GetComponent<CGroundAware>().Ref.IsGrounded;

            if (ground == true)
            {
                return true;
            }

            return false;
        }
    }
}
