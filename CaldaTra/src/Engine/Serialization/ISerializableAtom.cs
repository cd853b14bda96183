using System.Collections.Generic;
using Newtonsoft.Json;

namespace CaldaTra.Engine.Serialization
{
    /// <summary>
    /// For complex serializable types, we need a way to trace back out all the atomic sub-components
    /// included within the complex object, and keep track of the declared hierarchy.
    /// They can either be identified at a static definition level (mix neatly with concrete
    /// inheritance) or they can be dynamically identified at runtime (required with interfaces)
    /// </summary>
    public interface ISerializableAtom
    {
        /// <summary>
        /// Returns a list (in order) of all the Atoms and complex types contained within this
        /// complex type
        /// </summary>
        /// <param name="traceResult"></param>
        void RetrieveSerializableAtoms(List<object> traceResult);

        /// <summary>
        /// Uses a list of objects (preferably using a LinkedListNode) and walks through them
        /// in order until it has consumed all the generated objects. These should have all
        /// complex type containers, which are stored alongside of the complex type to have
        /// them propery rebuild their object
        /// </summary>
        /// <param name="LinkedList"></param>
        void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren);
    }
}
