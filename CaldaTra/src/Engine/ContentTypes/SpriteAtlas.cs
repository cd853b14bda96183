using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.ContentTypes
{
	/// <summary>
	/// Represents a collection of sprite images that all belong to an atlas of sprites.
	/// These sprites may be dynamically or statically created
	/// </summary>
	public class SpriteAtlas : ISerializableReferenceAsset, ILoadable, ISerializableTransformSource<SurrogateSpriteAtlas>, ISerializableTransformSource
	{
		public enum DimensionType
		{
			/// <summary>
			/// Defined dimensions are when the size of all sprites and the sheet are defined in pixels
			/// </summary>
			Defined
		}

		public ObjectHandle<STexture> Texture { get; private set; }

		public DimensionType SpriteDimensionType { get; private set; }
		/// <summary>
		/// For defined dimension types, this is the size of the quad for each sprite image
		/// </summary>
		public Vector2 InGameDimensions { get; private set; }

		private VertexBuffer vertexBuffer;
		public VertexBuffer VertexBuffer { get { return vertexBuffer; } }
		private IndexBuffer indexBuffer;
		public IndexBuffer IndexBuffer { get { return indexBuffer; } }

		//this class manages pixels and new/old images in the scene
		public Point TopRightOfLastSprite { get; private set; }
		/// <summary>
		/// Height of the tallest sprite on the current row; the next row starts this far below the
		/// current row's top.
		/// </summary>
		public int MaxCurrentRowSize { get; private set; } //the maximum current row size - this makes it easy to know if we go to the second row that big we can't really make use of the last rows to get maximum efficiency

		private List<SpriteImage> spriteImages;
		public List<SpriteImage> SpriteImages
		{
			get
			{
				return spriteImages;
			}
		}

		private List<ObjectHandle<SpriteImage>> spriteImageHandles;
		internal List<ObjectHandle<SpriteImage>> SpriteImageHandles
		{
			get
			{
				return new List<ObjectHandle<SpriteImage>>(spriteImageHandles);
			}
		}

		public ulong SerializedAssetId
		{
			get;
			set;
		}


		private ISystemProvider systemProvider;
		public ISystemProvider OriginSystemProvider { get { return systemProvider; } }

		public bool HasLoaded { get; private set; }

		public event EventHandler ObjectLoaded;
		public event EventHandler ObjectUnloaded;

		/// <summary>
		/// Called when we add a new image or remove an image, used for redrawing parent objects of this sprite atlas to reflect changed geometry
		/// </summary>
		public event EventHandler OnBuffersModified;

		private ILogSystem Log;

		internal SpriteAtlas(ObjectHandle<STexture> texture, ISystemProvider systemProvider)
		{
			this.Texture = texture;
			Log = systemProvider.GetSystem<ILogSystem>();

			spriteImages = new List<SpriteImage>();
			spriteImageHandles = new List<ObjectHandle<SpriteImage>>();

			this.systemProvider = systemProvider;
			// The actual quad build runs through doActualLoad, triggered by this dependency
			// tracker when the texture handle is ready, not by Load.
			dependentLoad = new DependentHandleMethodDefinition(new List<ObjectHandle> { Texture }, doActualLoad, true, true, systemProvider);
		}
		/// <summary>
		/// Creates a new SpriteAtlas using specified dimensions and the source texture
		/// </summary>
		internal SpriteAtlas(ObjectHandle<STexture> texture, Vector2 InGameDimensions, ISystemProvider systemProvider)
			: this(texture, systemProvider)
		{
			this.InGameDimensions = InGameDimensions;
			this.SpriteDimensionType = DimensionType.Defined;
		}
		internal SpriteAtlas(ObjectHandle<STexture> texture, Vector2 InGameDimensions, List<ObjectHandle<SpriteImage>> spriteImages, ISystemProvider systemProvider)
			: this(texture, InGameDimensions, systemProvider)
		{
			
			// Handles given here may still be unresolved; their images are added later, as each
			// reference arrives.
			RegisterSpriteImageHandleList(spriteImages);
		}

		public void Load(ISystemProvider systemProvider)
		{

		}
		private void doActualLoad(ISystemProvider systemProvider)
		{
			//now that the texture is loaded, load the appropriate vertices
			calculateQuads(systemProvider);
		}
		public void Unload(ISystemProvider systemProvider)
		{
			//unload the buffers
			vertexBuffer?.Dispose();
			indexBuffer?.Dispose();

			HasLoaded = false;

			if (ObjectUnloaded != null)
				ObjectUnloaded(this, new EventArgs());
		}

		/// <summary>
		/// Returns the vertex offset to get the quad you want from the main VertexBuffer
		/// </summary>
		public int VertexOffsetForSpriteImage(SpriteImage spriteImage)
		{
			int indexOfImage = -1;

			// An image not in the atlas yields offset 0, which is the first sprite's quad, not an
			// error value.
			if ((indexOfImage = spriteImages.IndexOf(spriteImage)) == -1)
				return 0;

			// Each image owns four consecutive vertices, so image 3 starts at vertex 12.
			return indexOfImage * 4; //skip the last 4 verts which represent the last added index
		}

		/// <summary>
		/// Can the new image with the specified dimensions be fit?
		/// </summary>
		public bool CanFitNewSprite(int width, int height)
		{
			int atlasWidth = Texture.Ref.Width;
			int atlasHeight = Texture.Ref.Height;

			//try to fit it on the current row first
			if (TopRightOfLastSprite.X + width < atlasWidth && TopRightOfLastSprite.Y + height <= atlasHeight)
			{
				return true;
			}
			// Uses the same new-row test as RequestNewSpriteImage, starting below the current
			// row's tallest sprite.
			if (TopRightOfLastSprite.Y + MaxCurrentRowSize + height < atlasHeight && width < atlasWidth)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns a valid sprite image using the specified dimensions.
		/// If the sheet can't fit this sprite image, do not call this method
		/// </summary>
		public SpriteImage RequestNewSpriteImage(int width, int height)
		{
			int atlasWidth = Texture.Ref.Width;
			int atlasHeight = Texture.Ref.Height;
			Rectangle rectangle = Rectangle.Empty;
			//try to fit it on the current row first
			if (TopRightOfLastSprite.X + width < atlasWidth && TopRightOfLastSprite.Y + height <= atlasHeight)
			{
				rectangle = new Rectangle(TopRightOfLastSprite.X, TopRightOfLastSprite.Y, width, height);
				TopRightOfLastSprite = new Point(TopRightOfLastSprite.X + width, TopRightOfLastSprite.Y);

				MaxCurrentRowSize = Math.Max(MaxCurrentRowSize, height);
			}
			else if (TopRightOfLastSprite.Y + MaxCurrentRowSize + height < atlasHeight) //if the image doesn't fit on the top row, try to fit it on the bottom
			{
				// A new row starts at the left edge, just below the tallest sprite in the previous
				// row, e.g. row top 0 with max height 32 gives Y = 32.
				rectangle = new Rectangle(0, TopRightOfLastSprite.Y + MaxCurrentRowSize, width, height);
				TopRightOfLastSprite = new Point(width, rectangle.Y);

				// The new row's height starts with only this sprite's height.
				MaxCurrentRowSize = height;
			}

			// If neither branch fits, rectangle stays Empty and a zero-size image is still
			// registered.
			SpriteImage newImage = new SpriteImage(this, rectangle, systemProvider);
			RegisterNewSpriteImage(newImage);

			return newImage;
		}

		/// <summary>
		/// Returns a new
		/// </summary>
		public SpriteImage RequestSpecificSpriteImage(Rectangle source)
		{
			// The cursor moves to this rectangle's top-right corner, so later automatic placement
			// continues from here even if earlier space was unused.
			TopRightOfLastSprite = new Point(source.Right, source.Top);
			MaxCurrentRowSize = source.Height;

			SpriteImage newImage = new SpriteImage(this, source, systemProvider);
			RegisterNewSpriteImage(newImage);

			return newImage;
		}

		private void RegisterNewSpriteImage(SpriteImage newImage)
		{
			//it can only be fit
			spriteImages.Add(newImage);

			ObjectHandle<SpriteImage> curHandle = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(newImage);
			spriteImageHandles.Add(curHandle);

			// Every registration rebuilds and reuploads the buffers for all sprites, so adding n
			// sprites one at a time costs O(n²) vertex writes.
			calculateQuads(systemProvider);
		}


		//it's possible we deserialize sprite images
		private void RegisterSpriteImageHandleList(List<ObjectHandle<SpriteImage>> imageHandles)
		{
			for(int j = 0; j < imageHandles.Count; j++)
			{
				ObjectHandle<SpriteImage> curHandle = imageHandles[j];

				spriteImageHandles.Add(curHandle);
				dependentLoad.AddNewDependency(curHandle, systemProvider);

				//it can only be fit
				if (curHandle.ReferenceIsValid)
				{
					spriteImages.Add(curHandle.Ref);
				}
				else
				{
					curHandle.ReferenceChanged += CurHandle_ReferenceChanged;
				}
			}
		}

		private void CurHandle_ReferenceChanged(object sender, ReferenceChangedEventArgs<SpriteImage> e)
		{
			if(e.OldValue == null && e.NewValue != null)
			{
				spriteImages.Add(e.NewValue);
				// The handler removes itself after the first null to non-null change, so each
				// handle adds its image only once.
				e.ObjectHandleChanged.ReferenceChanged -= CurHandle_ReferenceChanged;
			}
		}

		private DependentHandleMethodDefinition dependentLoad;

		/// <summary>
		/// I want to get rid of this method because its too specific - SpriteAtlas is something that a user might want to use in a much wider way
		/// </summary>
		private void calculateQuads(ISystemProvider systemProvider)
		{
			// Returns quietly while the texture is missing or not loaded; the dependent load calls
			// back later.
			if (Texture == null || Texture.ReferenceIsValid == false || Texture.Ref.HasLoaded == false)
			{
				Log.LogVerboseSource("Can't calculate quads on Sprite, Texture isn't valid", "Components");
				return;
			}

			Texture2D backingTexture = Texture.Ref.Texture;

			//determine the UV's and absolute positions for this texture
			Vector2 Sizes = Vector2.Zero;

			// Every sprite gets the same centred quad; InGameDimensions 2x1 gives corners at ±1,
			// ±0.5 whatever the pixel size.
			Sizes = InGameDimensions / 2f;

			//since we generated a new index, add new quad data to the vertices
			if(spriteImages == null || spriteImages.Count == 0)
			{
				// With no images the old buffers, if any, are kept and no events fire.
				return;
			}
			VertexPositionColorTexture[] verts = new VertexPositionColorTexture[4 * spriteImages.Count];
			// One shared strip index list covers a single quad; each sprite is drawn with a
			// base-vertex offset of i*4.
			short[] indices = { 0, 1, 2, 3 };

			for (int i = 0; i < spriteImages.Count; i++)
			{
				SpriteImage image = spriteImages[i];

				// Pixel rect to 0..1 UVs: x=64, width=32 on a 256-wide sheet gives U from 0.25 to
				// 0.375.
				float xMinUV = (float)image.SourceRectangle.X / (float)backingTexture.Width;
				float xMaxUV = (float)(image.SourceRectangle.X + image.SourceRectangle.Width) / (float)backingTexture.Width;
				float yMinUV = (float)image.SourceRectangle.Y / (float)backingTexture.Height;
				float yMaxUV = (float)(image.SourceRectangle.Y + image.SourceRectangle.Height) / (float)backingTexture.Height;

				// V is flipped: bottom corners take yMaxUV because texture rows grow downward
				// while the quad's Y grows upward.
				verts[i * 4 + 0] = new VertexPositionColorTexture(new Vector3(-Sizes.X, -Sizes.Y, 0.0f), Color.White, new Vector2(xMinUV, yMaxUV));
				verts[i * 4 + 1] = new VertexPositionColorTexture(new Vector3(-Sizes.X, Sizes.Y, 0.0f), Color.White, new Vector2(xMinUV, yMinUV));
				verts[i * 4 + 2] = new VertexPositionColorTexture(new Vector3(Sizes.X, -Sizes.Y, 0.0f), Color.White, new Vector2(xMaxUV, yMaxUV));
				verts[i * 4 + 3] = new VertexPositionColorTexture(new Vector3(Sizes.X, Sizes.Y, 0.0f), Color.White, new Vector2(xMaxUV, yMinUV));
			}

			// The old buffers are disposed before replacement, so anyone holding an earlier
			// VertexBuffer reference is left with a disposed object; OnBuffersModified tells them
			// to fetch it again.
			if (vertexBuffer != null)
				vertexBuffer.Dispose();
			vertexBuffer = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>()
				.CreateVertexBuffer(verts, verts.Length, BufferUsage.WriteOnly);

			if (indexBuffer != null)
				indexBuffer.Dispose();
			indexBuffer = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>()
				.CreateIndexBuffer(indices, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);

			HasLoaded = true;

			if (ObjectLoaded != null)
				ObjectLoaded(this, null);
			if (OnBuffersModified != null)
				OnBuffersModified(this, null);
		}

		public bool TryGetBufferInfoForSprite(SpriteImage sprite, out VertexBuffer verts, out IndexBuffer indices, out int offset, out int primitiveCount, out PrimitiveType primitiveType)
		{
			int index = -1;
			for(int i = 0; i < SpriteImages.Count; i++)
			{
				SpriteImage curImage = SpriteImages[i];
				// Uses Equals, whereas VertexOffsetForSpriteImage relies on List.IndexOf; both
				// give the same index only when Equals agrees with the list's default comparer.
				if(sprite.Equals(curImage))
				{
					index = i;
					break;
				}
			}

			if(index == -1)
			{
				//it couldn't find the image?
				verts = null;
				indices = null;
				primitiveType = PrimitiveType.LineList;
				primitiveCount = 0;
				offset = 0;
				return false;
			}

			verts = VertexBuffer;
			indices = IndexBuffer;
			offset = index * 4;
			// Two triangles from the four-vertex strip 0,1,2,3 form one sprite quad.
			primitiveCount = 2;
			primitiveType = PrimitiveType.TriangleStrip;

			return true;
		}

		public CaldaTra.Engine.Serialization.SurrogateSpriteAtlas TransformToSerializableTyped(StraySerializationContext serializationContext)
		{
			return new Serialization.SurrogateSpriteAtlas(this, serializationContext);
		}
		public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
		{
			return TransformToSerializableTyped(serializationContext);
		}

		public void RecalculateDueToResize(int dims)
		{
			//we can reset our image sizes to dims and recalculate quads
			//but we might not want to do this, e.g. if we have more than one image.
			//we'll have to coerce some kind of "original size" to show this one image exactly as it was when we first 

			if (SpriteImages.Count > 1)
				throw new NotSupportedException("ROBIN PLS");

			// Treats the single sprite as a dims-square placed at the origin, so the cursor moves
			// to its right edge.
			MaxCurrentRowSize = dims;
			TopRightOfLastSprite = new Point(dims, 0);
			calculateQuads(systemProvider);
		}
		public void SpecialResizeEverythingToMatch(int toResizeTo, int oldDimensions, bool keepSameRows)
		{
			throw new NotSupportedException();
		}

		//preforms hard resize operations on source texture data
		private void PopulateColorBasedOnSubGrid(int rootDimensions, int subDimensions, int x, int y, Color[] cols, ref Color[] output)
		{
			int dest = 0;
			for (int i = y; i < y + subDimensions; i++)
			{
				// Source rows are stepped by subDimensions, not rootDimensions, so this index
				// matches the full texture only when the two sizes are equal.
				int src = i * subDimensions + x;
				Array.Copy(cols, src, output, dest, subDimensions);
				dest += subDimensions;
			}
		}
		private void ClearTexture(Color colToUse)
		{
			Color[] cols = new Color[Texture.Ref.Width * Texture.Ref.Height];
			for (int i = 0; i < cols.Length; i++)
			{
				cols[i] = colToUse;
			}

			Texture.Ref.SetColor(cols);
		}

		public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
		{
			throw new NotSupportedException();
		}

		public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
		{
			throw new NotSupportedException();
		}

		public void HandleAssetUnloaded()
		{
			throw new NotSupportedException();
		}
	}
}
