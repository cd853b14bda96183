/*
 * A non-generic IList that also exposes a List<ObjectHandle>.
 */
using CaldaTra.Engine.Referencing;
using System.Collections;
using System.Collections.Generic;

namespace CaldaTra.Structures
{
    public interface ObjectHandleWrapperList : IList
    {
        public List<ObjectHandle> ListOfHandles { get; }
    }
}
