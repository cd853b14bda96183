/*
 * A component with no fields or behavior beyond what its base class provides.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CGroundBlock : ComponentBase
    {
        public CGroundBlock(ISystemProvider systemProvider) :
            base(systemProvider)
        {
        }
    }
}
