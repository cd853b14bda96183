/*
 * Contract for containers that list the ObjectHandle references they hold.
 */
using System.Collections.Generic;

namespace CaldaTra.Engine.Referencing
{
    public interface IGarbageContainer
    {
        public List<ObjectHandle> ReferencesInThisGarbageContainer();
    }
}
