/*
 * An empty component type: its constructor only forwards the system provider to ComponentBase,
 * adding no behavior.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CTopDownSpikes : ComponentBase
    {
        public CTopDownSpikes(ISystemProvider systemProvider) 
            : base(systemProvider)
        { }


    }
}
