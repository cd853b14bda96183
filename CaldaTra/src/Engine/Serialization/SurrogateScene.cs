/*
 * Converts a Scene into a protobuf-serializable form and rebuilds it. Name, the two list counts
 * and the background colour are written as protobuf members. The entity and prefab-instance
 * handles are handed out separately as atoms through RetrieveSerializableAtoms, entities first and
 * then prefab instances. On reading, ReconstructFromAtoms uses the stored counts to split that
 * single flat child sequence back into the two lists. ReconstructSourceTyped needs both lists to
 * be set before it runs, either by PopulateWithSourceTyped or by ReconstructFromAtoms.
 */
using System.Collections.Generic;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.ExtensionMethods;
using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateScene : ISerializableTransformTarget<Scene>, ISerializableAtom
	{
		[ProtoMember(1)]
		public string Name { get; set; }
		
		[ProtoMember(2)]
		public int NumberOfEntites { get; set; }
		
		[ProtoMember(3)]
		public int NumberOfPrefabInstances { get; set; }
		
		[ProtoMember(4)]
		public SerializableColor BackgroundColor { get; set; }
		
		/// <summary>
		/// Not a protobuf member: the handles travel as atoms, and this list is rebuilt by
		/// ReconstructFromAtoms.
		/// </summary>
		List<ObjectHandle> Entities { get; set; }
		
		List<ObjectHandle> PrefabInstances { get; set; }
		
		


		public SurrogateScene()
		{
			//need a parameterless constructor for protobuf
		}
		
		public SurrogateScene(Scene scn, StraySerializationContext serializationContext)
		{
			this.PopulateWithSourceTyped(scn, serializationContext);
		}
		
		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((Scene)source, serializationContext);
		}
		
		public void PopulateWithSourceTyped(Scene source, StraySerializationContext serializationContext)
		{
			Name = source.Name;
			
			// Both handle lists are new lists, so later adds or removes on the scene's own lists
			// do not change what this surrogate hands out.
			Entities = new List<ObjectHandle>(source.Entities);
			PrefabInstances = new List<ObjectHandle>(source.PrefabInstances);
			
			// These counts are the only record of where entities end and prefab instances begin in
			// the flat atom sequence, so they must match the lists copied above.
			NumberOfEntites = source.Entities.Count;
			NumberOfPrefabInstances = source.PrefabInstances.Count;
			
			BackgroundColor = new SerializableColor(source.BackgroundColor, serializationContext);
		}
		
		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}
		
		public Scene ReconstructSourceTyped(StraySerializationContext serializationContext)	
		{
			List<ObjectHandle<CaldaTra.Engine.Entities.EntityBase>> entities = new List<ObjectHandle<CaldaTra.Engine.Entities.EntityBase>>();
			for (int i = 0; i < Entities.Count; ++i)
			{
				entities.Add((ObjectHandle<CaldaTra.Engine.Entities.EntityBase>)Entities[i]);
			}
			
			List<ObjectHandle<PrefabWrapper>> prefabInstances = new List<ObjectHandle<PrefabWrapper>>();
			for (int i = 0; i < PrefabInstances.Count; ++i)
			{
				prefabInstances.Add((ObjectHandle<PrefabWrapper>)PrefabInstances[i]);
			}
			
			Scene toReturn = new Scene(Name, entities, prefabInstances, serializationContext.SystemProvider);
			
			// BackgroundColor is null when the stream has no field 4; such scenes get
			// CornflowerBlue.
			if (BackgroundColor == null)
			{
				toReturn.BackgroundColor = Microsoft.Xna.Framework.Color.CornflowerBlue;
			}
			else
			{
				toReturn.BackgroundColor = BackgroundColor.ReconstructSourceTyped(serializationContext);
			}
			
			return toReturn;
		}
		
		#region ISerializableAtom
		
		/// <summary>
		/// The order here, all entities and then all prefab instances, is the order
		/// ReconstructFromAtoms relies on when it splits the children by NumberOfEntites.
		/// </summary>
		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			for (int i = 0; i < Entities.Count; ++i)
			{
				traceResult.Add(Entities[i]);
			}
			
			for (int i = 0; i < PrefabInstances.Count; ++i)
			{
				traceResult.Add(PrefabInstances[i]);
			}
		}
		
		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			// Example: 3 entities and 2 prefab instances give 5 children. Indices 0 to 2 become
			// Entities and indices 3 and 4 become PrefabInstances.
			totalChildren = NumberOfEntites + NumberOfPrefabInstances;
			
			object[] children = thisNode.ValuesAtOffsets(totalChildren);
			
			Entities = new List<ObjectHandle>();
			for (int i = 0; i < NumberOfEntites; ++i)
			{
				Entities.Add((ObjectHandle)children[i]);
			}
			
			PrefabInstances = new List<ObjectHandle>();
			for (int i = NumberOfEntites; i < totalChildren; ++i)
			{
				PrefabInstances.Add((ObjectHandle)children[i]);
			}
		}
		
		#endregion
	}
}
