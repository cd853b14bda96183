/*
 * Stands in for a null value: it stores nothing, ignores its source and always reconstructs null.
 */
using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateNull : ISerializableTransformTarget
	{
		public SurrogateNull()
		{
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return null;
		}
	}
}
