/*
 * Declares a scriptable component that only passes its system provider to CScriptable and adds no
 * behaviour of its own.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CSpike : CScriptable
    {
        public CSpike(ISystemProvider systemProvider) : base(systemProvider)
        {

        }
    }
}
