/*
 * Serializes a SpriteAtlas. The dimension type and the in-game dimensions are written as protobuf
 * members. The texture handle and the sprite-image handle list are carried as two atoms in a fixed
 * order. ReconstructFromAtoms restores those two references, and ReconstructSourceTyped builds a
 * new atlas from them plus the decoded dimensions.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.ExtensionMethods;
using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateSpriteAtlas : ISerializableTransformTarget<SpriteAtlas>, ISerializableAtom
	{
		[ProtoMember(1)]
		public SpriteAtlas.DimensionType DimensionType { get; set; }
		
		[ProtoMember(2)]
		public float PixelsPerUnit { get; set; }
		
		[ProtoMember(3)]
		public SerializableVector2 InGameDimensions { get; set; }
		
		[ProtoMember(4)]
		public SerializablePoint TopRightOfLastSprite { get; set; }
		
		
		[ProtoMember(5)]
		public int CurrentRowMaxHeight { get; set; }

		ObjectHandle<STexture> spriteTexture;
		List<ObjectHandle<SpriteImage>> spriteImages;

		public SurrogateSpriteAtlas()
		{
			//need a parameterless constructor for protobuf
		}

		public SurrogateSpriteAtlas(SpriteAtlas spr, StraySerializationContext serializationContext)
		{
			this.PopulateWithSourceTyped(spr, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((SpriteAtlas)source, serializationContext);
		}

		public void PopulateWithSourceTyped(SpriteAtlas source, StraySerializationContext serializationContext)
		{
			spriteTexture = source.Texture;
			DimensionType = source.SpriteDimensionType;
			
			// Written as 0 here whatever the source holds; ReconstructSourceTyped does not read
			// it.
			PixelsPerUnit = 0f;
			
			
			InGameDimensions = new SerializableVector2(source.InGameDimensions, serializationContext);
			
			// The image handle list is taken from SpriteImageHandles as is; this method makes no
			// copy.
			spriteImages = source.SpriteImageHandles;
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public SpriteAtlas ReconstructSourceTyped(StraySerializationContext serializationContext)	
		{
			Microsoft.Xna.Framework.Vector2 dims = InGameDimensions.ReconstructSourceTyped(serializationContext);
			// Example: a stream holding dimensions (0, 0) yields an atlas with dimensions (1, 1);
			// any non-zero vector passes through unchanged.
			if (dims.Equals(Microsoft.Xna.Framework.Vector2.Zero))
			{
				//never null, try default
				dims = Microsoft.Xna.Framework.Vector2.One;
			}
			return new SpriteAtlas(
			    spriteTexture,
			    dims,
			    spriteImages,
			    serializationContext.SystemProvider
			);
		}

		#region ISerializableAtom

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			// Texture first, then images. ReconstructFromAtoms reads offset +1 as the texture and
			// +2 as the images, so this order must not change.
			traceResult.Add(spriteTexture);
			traceResult.Add(spriteImages);
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			// Two children: the texture handle at currentIndex + 1 and the image list at
			// currentIndex + 2.
			totalChildren = 2;
			spriteTexture = (ObjectHandle<STexture>)thisNode.ValueAtOffset(currentIndex + 1);
			spriteImages = (List<ObjectHandle<SpriteImage>>)thisNode.ValueAtOffset(currentIndex + 2);
		}

		#endregion
	}
}
