/*
 * An empty component whose constructor only hands the system provider to ComponentBase.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CWallBlock : ComponentBase
    {
        public CWallBlock(ISystemProvider systemProvider) 
            : base(systemProvider)
        { }
    }
}
