/*
 * Converts a Material into its blend state, kept in the protobuf contract, and two object handles,
 * for the shader and the property block, that travel as atoms. ReconstructFromAtoms must restore
 * both handles before ReconstructSourceTyped creates the new Material and applies the saved
 * transparency.
 */
using ProtoBuf;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.ExtensionMethods;
using CaldaTra.Graphics;
using System.Collections.Generic;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateMaterial : ISerializableTransformTarget<Material>, ISerializableAtom
	{
		[ProtoMember(1)]
		public DrawCommandBase.BlendState BlendState { get; set; }

		/// <summary>
		/// Held only between atom tracing and reconstruction; neither handle is a protobuf member.
		/// </summary>
		private Referencing.ObjectHandle<Shader> shaderToUse;
		private Referencing.ObjectHandle<MaterialPropertyBlock> propertyBlock;

		public SurrogateMaterial()
		{
		}

		public SurrogateMaterial(Material material, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped(material, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((Material)source, serializationContext);
		}

		public void PopulateWithSourceTyped(Material source, StraySerializationContext serializationContext)
		{
			shaderToUse = source.ShaderToUse;
			propertyBlock = source.PropertyBlock;
			BlendState = source.Transparency;
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public Material ReconstructSourceTyped(StraySerializationContext serializationContext)
		{
			Material retVal = new Material(shaderToUse, propertyBlock);
			retVal.Transparency = BlendState;
			return retVal;
		}

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			// Order matters: the shader is the first atom and the property block the second.
			traceResult.Add(this.shaderToUse);
			traceResult.Add(this.propertyBlock);
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			totalChildren = 2;
			// Offsets 1 and 2 past currentIndex match the shader-then-property-block order of
			// RetrieveSerializableAtoms; totalChildren of 2 accounts for both.
			shaderToUse = (Referencing.ObjectHandle<Shader>)thisNode.ValueAtOffset(currentIndex + 1);
			propertyBlock = (Referencing.ObjectHandle<MaterialPropertyBlock>)thisNode.ValueAtOffset(currentIndex + 2);
		}
	}
}
