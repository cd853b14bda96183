/*
 * Converts a DataBinding to and from a protobuf surrogate that keeps only its two value paths, so
 * it needs no atom tracing; rebuilding also takes the system provider from the serialization
 * context.
 */
using CaldaTra.Engine.Binding;
using ProtoBuf;
using CaldaTra.Engine.Properties;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateDataBinding : ISerializableTransformTarget<DataBinding>
	{
		[ProtoMember(1)]
		public string SourcePropertyName { get; set; }

		[ProtoMember(2)]
		public string TargetPropertyName { get; set; }

		public SurrogateDataBinding()
		{
		}

		public SurrogateDataBinding(DataBinding binding, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped(binding, serializationContext);
		}

		/// <summary>
		/// Copies SourceValuePath and TargetValuePath as plain strings; the context is not used
		/// here.
		/// </summary>
		public void PopulateWithSourceTyped(DataBinding source, StraySerializationContext serializationContext)
		{
			SourcePropertyName = source.SourceValuePath;
			TargetPropertyName = source.TargetValuePath;
		}

		public DataBinding ReconstructSourceTyped(StraySerializationContext serializationContext)
		{
			// The target path is passed as the first constructor argument and the source path as
			// the second.
			return new DataBinding(TargetPropertyName, SourcePropertyName, serializationContext.SystemProvider);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((DataBinding)source, serializationContext);
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}
	}
}
