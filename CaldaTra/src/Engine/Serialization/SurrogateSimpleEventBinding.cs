/*
 * Stores a SimpleEventBinding as its two names, the source event and the target method, and
 * rebuilds the binding from them. It holds no object references, so unlike the other surrogates it
 * does not implement ISerializableAtom.
 */
using CaldaTra.Engine.Binding;
using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateSimpleEventBinding : ISerializableTransformTarget<SimpleEventBinding>
	{
		[ProtoMember(1)]
		public string SourceEventName { get; set; }
		
		[ProtoMember(2)]
		public string TargetMethodName { get; set; }
		

		public SurrogateSimpleEventBinding()
		{
			//parameterless constructor as required by protobuf.
		}
		
		public SurrogateSimpleEventBinding(SimpleEventBinding binding, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped(binding, serializationContext);
		}
		
		public void PopulateWithSourceTyped(SimpleEventBinding source, StraySerializationContext serializationContext)
		{
			SourceEventName = source.SourceEventName;
			TargetMethodName = source.TargetMethodName;
		}
		
		public SimpleEventBinding ReconstructSourceTyped(StraySerializationContext serializationContext)
		{
			// The constructor takes the target method name first and the source event name second.
			// The context supplies the SystemProvider.
			return new SimpleEventBinding(TargetMethodName, SourceEventName, serializationContext.SystemProvider);
		}
		
		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((SimpleEventBinding)source, serializationContext);
		}
		
		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}
	}
}
