/*
 * Converts PropertyMetadata to a protobuf surrogate holding its value type and descriptive fields,
 * with the default value, typed only as object, passed as a separate atom. Reconstruction does not
 * call a constructor directly; it asks the property system from the context to build the metadata
 * from the stored fields and the default value, which ReconstructFromAtoms must have restored
 * first.
 */
using ProtoBuf;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.ExtensionMethods;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogatePropertyMetadata : ISerializableTransformTarget<PropertyMetadata>, ISerializableAtom
	{
		[ProtoMember(1)]
		public SurrogateTypeFast MetadataType { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

		[ProtoMember(3)]
		public string Category { get; set; }

		[ProtoMember(4)]
		public string Description { get; set; }

		[ProtoMember(6)]
		public long PropertyId { get; set; }

		[ProtoMember(7)]
		public bool IsSerialized { get; set; }

		[ProtoMember(8)]
		public string InheritancePropertyName { get; set; }

		[ProtoMember(9)]
		public bool IsTransient { get; set; }

		/// <summary>
		/// Not a protobuf member; it travels only through the atom methods.
		/// </summary>
		public object DefaultValue { get; set; }

		public SurrogatePropertyMetadata()
		{
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((PropertyMetadata)source, serializationContext);
		}

		public void PopulateWithSourceTyped(PropertyMetadata source, StraySerializationContext serializationContext)
		{
			Type t = source.GetType();
			// The value type is the first generic argument of the metadata's runtime type, read
			// through the context's cache; for a runtime type whose first type argument is int,
			// MetadataType records int.
			Type propertyType = serializationContext.GetGenericTypesFromCache(t)[0];
			MetadataType = new SurrogateTypeFast(propertyType, serializationContext);
			Name = source.Name;
			Category = source.Category;
			Description = source.Description;
			PropertyId = source.PropertyId;
			DefaultValue = source.DefaultValue;
			IsSerialized = source.IsSerialized;
			InheritancePropertyName = source.InheritancePropertyName;
			IsTransient = source.IsTransient;
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public PropertyMetadata ReconstructSourceTyped(StraySerializationContext serializationContext)
		{
			// Arguments go in the order type, name, category, description, id, serialized flag,
			// inheritance name, transient flag, default value.
			return serializationContext.SystemProvider.GetSystem<IPropertySystem>().ConstructPropertyMetadata(MetadataType.ReconstructSourceTyped(serializationContext), this.Name, this.Category, this.Description, this.PropertyId, this.IsSerialized, this.InheritancePropertyName, this.IsTransient, this.DefaultValue);
		}

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			traceResult.Add(this.DefaultValue);
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			totalChildren = 1;
			DefaultValue = thisNode.ValueAtOffset(currentIndex + 1);
		}
	}
}
