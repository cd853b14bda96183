/*
 * Converts a non-generic IList to a protobuf surrogate that keeps the count and element type in
 * its contract and passes each element out as its own atom. On load, ReconstructFromAtoms gathers
 * ListCount atoms into a temporary list, and ReconstructSourceTyped copies them into a new List<T>
 * of the recorded element type, so the atom step must come first. A HashSet<ulong> surrogate
 * stored as a plain list of ulong is registered here too.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using CaldaTra;
using ProtoBuf.Meta;
using CaldaTra.ExtensionMethods;

namespace CaldaTra.Engine.Serialization
{
    [ProtoContract]
    public class SurrogateIList : ISerializableTransformTarget<IList>, ISerializableAtom
    {
        [ProtoMember(1)]
        public int ListCount { get; set; }

        [ProtoMember(2)]
        public SurrogateTypeFast ListGenericType { get; set; }

        public IList StoredList { get; set; }

        private List<object> temporaryList;

        static SurrogateIList()
        {
            // This registers a protobuf surrogate for HashSet<ulong> on the default model once,
            // before the first instance is constructed.
            ProtoBuf.Meta.RuntimeTypeModel.Default.Add(typeof(HashSet<ulong>), false).SetSurrogate(typeof(HashSetUlongSurrogate));
        }

        public SurrogateIList()
        {
            
        }
		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((IList)source, serializationContext);
		}

		public void PopulateWithSourceTyped(IList source, StraySerializationContext serializationContext)
		{
			// ListCount tells ReconstructFromAtoms how many following atoms belong to this list; a
			// list of three elements claims three.
			ListCount = source.Count;
            Type sourceType = source.GetType();
            // The element type is the first generic argument of the list's runtime type, e.g. int
            // for List<int>.
            ListGenericType = new SurrogateTypeFast(serializationContext.GetGenericTypesFromCache(sourceType)[0], serializationContext);
            StoredList = source;
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

        public IList ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            Type listConcreteType = typeof(List<>);
            listConcreteType = listConcreteType.MakeGenericType(ListGenericType.ReconstructSourceTyped(serializationContext));
            // Always a List<> of the recorded element type, whatever concrete list type was saved.
            IList listToReturn = (IList)Activator.CreateInstance(listConcreteType);
            for (int i = 0; i < temporaryList.Count; i++)
            {
				listToReturn.Add(temporaryList[i]);
            }
            return listToReturn;

        }

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
            // One atom per element, in list order, so ReconstructFromAtoms can read them back by
            // position.
            for (int i = 0; i < StoredList.Count; i++)
            {
				traceResult.Add(StoredList[i]);
            }
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
            temporaryList = new List<object>();
            temporaryList.AddRange(thisNode.ValuesAtOffsets(currentIndex + 1, ListCount));
            // Each element counts as one child, so totalChildren equals ListCount.
            totalChildren = ListCount;
		}



	}

    [ProtoContract]
    public class HashSetUlongSurrogate
    {
        [ProtoMember(1)]
        public List<ulong> Items { get; set; } 

        public static implicit operator HashSet<ulong>(HashSetUlongSurrogate surrogate)
        {
            if(surrogate != null)
            {
                // A surrogate whose Items is null yields an empty set; a null surrogate yields
                // null.
                return new HashSet<ulong>(surrogate.Items ?? Enumerable.Empty<ulong>());
            }
            return null;
        }

        public static implicit operator HashSetUlongSurrogate(HashSet<ulong> set)
        {
            if(set != null)
            {
                // Items follows the set's enumeration order, e.g. a set holding 3 and 5 becomes a
                // two-item list.
                return new HashSetUlongSurrogate() { Items = set.ToList() }; 
            }

            return null;
        }

    }





}
