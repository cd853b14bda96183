/*
 * Converts an ObjectHandleWrapperList into its handle element type, kept in the protobuf contract,
 * and its list of handles, passed on as one atom. On load ReconstructFromAtoms takes that list
 * back, and ReconstructSourceTyped closes the generic ObjectHandleWrapperList<> over the stored
 * type and builds it by reflection with the list and the system provider.
 */
using ProtoBuf;
using CaldaTra.Engine.Referencing;
using CaldaTra.ExtensionMethods;
using CaldaTra.Structures;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateObjectHandleWrapperList : ISerializableTransformTarget<ObjectHandleWrapperList>, ISerializableAtom
	{
		[ProtoMember(1)]
		public SurrogateTypeFast ListGenericType { get; set; }

		/// <summary>
		/// Not a protobuf member; it is the list handed out as the single atom.
		/// </summary>
		public List<ObjectHandle> StoredList { get; set; }

		private List<ObjectHandle> temporaryList;

		public SurrogateObjectHandleWrapperList()
		{
		}

		public SurrogateObjectHandleWrapperList(ObjectHandleWrapperList source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped(source, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((ObjectHandleWrapperList)source, serializationContext);
		}

		public void PopulateWithSourceTyped(ObjectHandleWrapperList source, StraySerializationContext serializationContext)
		{
			// Reads the first type argument of the source's runtime type, so that type must be a
			// closed generic type.
			ListGenericType = new SurrogateTypeFast(source.GetType().GenericTypeArguments[0], serializationContext);
			StoredList = source.ListOfHandles;
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public ObjectHandleWrapperList ReconstructSourceTyped(StraySerializationContext serializationContext)
		{
			Type genericObjectHandleWrapperList = typeof(ObjectHandleWrapperList<>);
			genericObjectHandleWrapperList = genericObjectHandleWrapperList.MakeGenericType(ListGenericType.ReconstructSourceTyped(serializationContext));
			IEnumerable<ConstructorInfo> constructors = genericObjectHandleWrapperList.GetTypeInfo().DeclaredConstructors;
			ConstructorInfo paramTargetConstructor = null;
			// The first declared constructor with exactly two parameters is taken, and it receives
			// temporaryList and the system provider in that order.
			foreach(ConstructorInfo info in constructors)
			{
				if(info.GetParameters().Length == 2)
				{
					paramTargetConstructor = info;
					break;
				}
			}
			return (ObjectHandleWrapperList)paramTargetConstructor.Invoke(new object[] { temporaryList, serializationContext.SystemProvider });
		}

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			traceResult.Add(this.StoredList);
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			totalChildren = 1;
			// temporaryList is filled only here, so this must run before ReconstructSourceTyped.
			temporaryList = (List<ObjectHandle>)thisNode.ValueAtOffset(currentIndex + 1);
		}
	}
}
