/*
 * Wraps a mesh part in a surrogate that protobuf can serialize. PopulateWithSourceTyped copies the
 * four counts and offsets and the index and vertex arrays from the mesh part, and
 * ReconstructSourceTyped builds a mesh part from those same values. The untyped PopulateWithSource
 * and ReconstructSource forward to the typed pair for callers that only hold an object.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public partial class SurrogateSModelMeshPart : ISerializableTransformTarget<SModelMeshPart>
	{
		/// <summary>
		/// Protobuf identifies these fields on the wire by tags 1 to 4, so changing a tag stops
		/// earlier data from being read into this field.
		/// </summary>
		[ProtoMember(1)]
		public int NumVertices { get; set; }
		
		[ProtoMember(2)]
		public int PrimitiveCount { get; set; }
		
		[ProtoMember(3)]
		public int StartIndex { get; set; }
		
		[ProtoMember(4)]
		public int VertexOffset { get; set; }
		
		/// <summary>
		/// Indices and Vertices are not protobuf members and are not traced as atoms here, so this
		/// class never sets them on load.
		/// </summary>
		public IndexArray Indices { get; set; }
		
		public VertexArray Vertices { get; set; }
		

		public SurrogateSModelMeshPart()
		{
			//need a parameterless constructor for protobuf
		}
		
		public SurrogateSModelMeshPart(SModelMeshPart source, StraySerializationContext serializationContext)
		{
			this.PopulateWithSourceTyped(source, serializationContext);
		}
		
		public void PopulateWithSourceTyped(SModelMeshPart source, StraySerializationContext serializationContext)
		{
			NumVertices = source.NumVertices;
			PrimitiveCount = source.PrimitiveCount;
			StartIndex = source.StartIndex;
			VertexOffset = source.VertexOffset;
			Indices = source.Indices;
			Vertices = source.Vertices;
		}
		
		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			// The cast throws InvalidCastException when source is not an SModelMeshPart.
			PopulateWithSourceTyped((SModelMeshPart)source, serializationContext);
		}
		
		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}
		
		public SModelMeshPart ReconstructSourceTyped(StraySerializationContext serializationContext)	
		{
			// Each call builds a new instance rather than returning the one passed to
			// PopulateWithSourceTyped.
			return new SModelMeshPart(NumVertices,
				PrimitiveCount,
				StartIndex,
				VertexOffset,
				Indices,
				Vertices);
		}
	}
}
