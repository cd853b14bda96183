/*
 * A component that draws one sprite image from a sprite atlas through a pooled indexed-primitive
 * draw command, which points at the atlas's shared vertex and index buffers and texture.
 * InitializeProperties creates the serialized properties and hands initializeDrawCommand, with the
 * sprite and atlas properties, to a DependentPropertyHandleMethodDefinition. OnEntityAdded also
 * builds the command if none exists, and OnEntityRemoved clears it and returns it to the pool.
 * Changing the sprite or the flip flags only marks state dirty, so UpdateDrawCommand must run
 * afterwards to re-run Setup and recompute the UV flip vector. Sprite and atlas handles are cached
 * per asset and dropped when a handle reports disposal.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;

namespace CaldaTra.Engine.Entities
{
	public class CSpriteRender : ComponentBase
	{
		/// <summary>
		/// The blend state to apply when drawing the set sprite
		/// </summary>
		private Property<DrawCommandBase.BlendState> alphaStateProperty;

		/// <summary>
		/// The blend state to apply when drawing the set sprite
		/// </summary>
		public DrawCommandBase.BlendState AlphaState
		{
			get { return alphaStateProperty.Value; }
			set
			{
				// The property is written first, so a command built later by initializeDrawCommand
				// picks the value up through Setup; a command that already exists is patched
				// directly, without waiting for UpdateDrawCommand.
				alphaStateProperty.Value = value;

				if (drawCommand != null)
				{
					drawCommand.AlphaState = value;
				}
			}
		}

		/// <summary>
		/// The depth buffer state to apply when drawing the set sprite
		/// </summary>
		private Property<DrawCommandBase.DepthBuffer> depthStateProperty;

		/// <summary>
		/// The depth buffer state to apply when drawing the set sprite
		/// </summary>
		public DrawCommandBase.DepthBuffer DepthState
		{
			get { return depthStateProperty.Value; }
			set
			{
				depthStateProperty.Value = value;

				if (drawCommand != null)
				{
					drawCommand.DepthBufferState = value;
				}
			}
		}

		/// <summary>
		/// The sprite to draw
		/// </summary>
		Property<ObjectHandle<SpriteImage>> spriteToDrawProperty;

		/// <summary>
		/// The sprite to draw
		/// </summary>
		public ObjectHandle<SpriteImage> SpriteToDraw
		{
			// There is no setter; the sprite is changed through SetNewSpriteToDraw, which also
			// updates the vertex offset, the atlas handle and the dirty flag.
			get
			{
				return spriteToDrawProperty.Value;
			}
		}

		Property<ObjectHandle<SpriteAtlas>> spriteAtlasOfSpriteToDrawProperty;


		public ObjectHandle<SpriteAtlas> SpriteAtlasOfSpriteToDraw
		{
			get { return spriteAtlasOfSpriteToDrawProperty.Value; }
		}

		bool flipX = false;

		public bool FlipX
		{
			get { return flipX; }
			set
			{
				// Only a real change raises flipIsDirty, so setting the same value repeatedly
				// costs nothing; the new UVFlip value is written on the next UpdateDrawCommand.
				if (flipX != value)
				{
					flipX = value;
					flipIsDirty = true;
				}
			}
		}

		bool flipY = false;

		public bool FlipY
		{
			get { return flipY; }
			set
			{
				if (flipY != value)
				{
					flipY = value;
					flipIsDirty = true;
				}
			}
		}


		/// <summary>
		/// The draw command, contains all resources to draw the set sprite
		/// </summary>
		DrawCommandIndexedPrimitives drawCommand;
		/// <summary>
		/// The draw command that is used to render the sprite
		/// </summary>
		public DrawCommandIndexedPrimitives DrawCommand
		{
			// Null until initializeDrawCommand gets past its checks, and null again after
			// OnEntityRemoved has returned the command to the pool.
			get { return drawCommand; }
		}

		MaterialPropertyBlock materialPropertyBlock;

		public MaterialPropertyBlock MaterialPropertyBlock
		{
			get { return materialPropertyBlock; }
		}

		/// <summary>
		/// Assigned in InitializeProperties from a fixed asset id; every Setup call passes this
		/// handle as the shader.
		/// </summary>
		Property<ObjectHandle<Shader>> shaderToUse;

		private bool flipIsDirty = false;

		/// <summary>
		/// UV flip values handed to the shader: x and z are the flip signs for each axis,
		/// y and w are the centre of the sprite in atlas UV space.
		/// </summary>
		Vector4 flipMatrixWorkaround;

		DependentPropertyHandleMethodDefinition dependentLoad;

		IAssetCacheSystem assetCache;
		IEngineSystem engineSystem;

		/// <summary>
		/// Looked up by the asset's SerializedAssetId and stored and removed under the handle's
		/// SerializedReferenceId; an entry is removed when its handle raises HandleDisposed.
		/// </summary>
		Dictionary<ulong, ObjectHandle<SpriteAtlas>> spriteAtlasHandleCache;

		Dictionary<ulong, ObjectHandle<SpriteImage>> spriteImageHandleCache;

		/// <summary>
		/// The vertex offset the source atlas reports for the current sprite; it is recomputed
		/// whenever the sprite changes and passed to every Setup call.
		/// </summary>
		int vertexOffsetForFrame = 0;

		/// <summary>
		/// Starts true, so the first UpdateDrawCommand always re-runs Setup.
		/// </summary>
		bool drawCommandIsDirty;

		/// <summary>
		/// This constructor sets no sprite, so initializeDrawCommand logs and returns until a valid
		/// sprite handle is in place.
		/// </summary>
		public CSpriteRender(ISystemProvider systemProvider)
			: base(systemProvider)
		{
			drawCommandIsDirty = true;

			assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

			spriteAtlasHandleCache = new Dictionary<ulong, ObjectHandle<SpriteAtlas>>();
			spriteImageHandleCache = new Dictionary<ulong, ObjectHandle<SpriteImage>>();

			engineSystem = systemProvider.GetSystem<IEngineSystem>();
		}

		/// <summary>
		/// Uses an opaque blend state and the default depth buffer state.
		/// </summary>
		public CSpriteRender(SpriteImage sprite, ISystemProvider systemProvider)
			: this(sprite, DrawCommandBase.BlendState.Opaque, DrawCommandBase.DepthBuffer.Default, systemProvider)
		{

		}

		public CSpriteRender(SpriteImage sprite, DrawCommandBase.BlendState alphaState, DrawCommandBase.DepthBuffer depthState, ISystemProvider systemProvider)
			: base(systemProvider)
		{
			engineSystem = systemProvider.GetSystem<IEngineSystem>();

			drawCommandIsDirty = true;

			spriteAtlasHandleCache = new Dictionary<ulong, ObjectHandle<SpriteAtlas>>();
			spriteImageHandleCache = new Dictionary<ulong, ObjectHandle<SpriteImage>>();

			this.spriteToDrawProperty.Value = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteImage>(sprite);
			this.spriteAtlasOfSpriteToDrawProperty.Value = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAtlas>(sprite.SourceAtlas);
			this.alphaStateProperty.Value = alphaState;
			this.depthStateProperty.Value = depthState;

			assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
		}

		/// <summary>
		/// Throws on null and returns early for the sprite already shown. Otherwise it swaps in a
		/// cached handle, recomputes the vertex offset and raises the dirty flag, so the command
		/// only changes on the next UpdateDrawCommand.
		/// </summary>
		public void SetNewSpriteToDraw(SpriteImage newSpriteToDraw)
		{
			if (newSpriteToDraw == null)
			{
				throw new NullReferenceException("newSpriteToDraw");
			}

			if (newSpriteToDraw == this.SpriteToDraw.Ref)
			{
				//We might be trying to set the new sprite to the old sprite..  exit early if this is the offend
				return;
			}

			this.spriteToDrawProperty.Value = this.TryGetSpriteImageFromCache(newSpriteToDraw);

			vertexOffsetForFrame = this.spriteToDrawProperty.Value.Ref.SourceAtlas.VertexOffsetForSpriteImage(this.SpriteToDraw.Ref);

			drawCommandIsDirty = true;

			// The atlas handle is replaced only when the new sprite comes from a different atlas
			// than the current one.
			if (this.SpriteToDraw.Ref.SourceAtlas == this.SpriteAtlasOfSpriteToDraw.Ref)
			{
				return;
			}

			this.spriteAtlasOfSpriteToDrawProperty.Value = this.TryGetSpriteAtlasFromCache(newSpriteToDraw.SourceAtlas);
		}

		/// <summary>
		/// Each property is created with its name, the category "CSpriteRender" and a default
		/// value. The dependent load is built last because it needs the sprite and atlas properties
		/// to exist already.
		/// </summary>
		public override void InitializeProperties()
		{
			base.InitializeProperties();

			shaderToUse = GetProperty(this.CreateProperty<ObjectHandle<Shader>>(
				"ShaderToUse",
				"CSpriteRender",
				"",
				true,
				string.Empty,
				null
			));

			this.shaderToUse.Value = (ObjectHandle<Shader>)systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(2ul, typeof(Shader));

			alphaStateProperty = GetProperty(this.CreateProperty<DrawCommandBase.BlendState>(
				"AlphaState",
				"CSpriteRender",
				"",
				true,
				string.Empty,
				DrawCommandBase.BlendState.Opaque
			));

			depthStateProperty = GetProperty(this.CreateProperty<DrawCommandBase.DepthBuffer>(
				"DepthState",
				"CSpriteRender",
				"",
				true,
				string.Empty,
				DrawCommandBase.DepthBuffer.Default
			));

			spriteToDrawProperty = GetProperty(this.CreateProperty<ObjectHandle<SpriteImage>>(
				"SpriteToDraw",
				"CSpriteRender",
				"",
				true,
				string.Empty,
				null
			));

			spriteAtlasOfSpriteToDrawProperty = GetProperty(this.CreateProperty<ObjectHandle<SpriteAtlas>>(
				"SpriteAtlasOfSpriteToDraw",
				"CSpriteRender",
				"",
				true,
				string.Empty,
				null
			));

			dependentLoad = new DependentPropertyHandleMethodDefinition(
				new List<Property>() { this.spriteToDrawProperty, this.spriteAtlasOfSpriteToDrawProperty },
				initializeDrawCommand,
				true,
				true,
				systemProvider
				);
		}

		/// <summary>
		/// Rebuilds the command when the component is added again after OnEntityRemoved has set it
		/// to null.
		/// </summary>
		public override void OnEntityAdded()
		{
			base.OnEntityAdded();

			if (drawCommand == null)
			{
				initializeDrawCommand(systemProvider);
			}
		}

		public override void OnEntityRemoved()
		{
			base.OnEntityRemoved();

			// The command is cleared before it goes back to the pool, and the field is set to null
			// so that a later add fetches a fresh command.
			if (DrawCommand != null)
			{
				DrawCommand.Clear();
				systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool().ReturnDrawCommandToPool<DrawCommandIndexedPrimitives>(DrawCommand);

				drawCommand = null;
			}
		}

		/// <summary>
		/// Three checks each log and return without touching the command: the sprite handle is
		/// missing or invalid, its atlas handle is missing or invalid, or the atlas has not loaded.
		/// Past them, the method reuses or fetches a pooled command, runs Setup and attaches the
		/// material block. It ends by raising both dirty flags, so the next UpdateDrawCommand
		/// re-runs Setup and recomputes UVFlip.
		/// </summary>
		void initializeDrawCommand(ISystemProvider systemProvider)
		{
			if (spriteToDrawProperty.Value == null ||
				spriteToDrawProperty.Value.ReferenceIsValid == false
			)
			{
				cb.LogVerboseSource("CSpriteRender {0} Can't initialize draw commands, sprite to draw {1} is missing", "Components", this.SerializedAssetId, spriteToDrawProperty.Value?.SerializedReferenceId);
				return;
			}

			if (spriteToDrawProperty.Value.Ref.SourceAtlasHandle == null ||
				spriteToDrawProperty.Value.Ref.SourceAtlasHandle.ReferenceIsValid == false
			)
			{
				cb.LogVerboseSource("CSpriteRender {0} Can't initialize draw commands, sprite to draw SourceAtlas {1} is missing", "Components", this.SerializedAssetId, spriteToDrawProperty.Value.Ref.SourceAtlasHandle?.SerializedReferenceId);
				return;
			}

			if (spriteToDrawProperty.Value.Ref.SourceAtlasHandle.Ref.HasLoaded == false)
			{
				cb.LogVerboseSource("CSpriteRender {0} Can't initialize draw commands, sprite to draw SourceAtlas {1} isn't loaded", "Components", this.SerializedAssetId, spriteToDrawProperty.Value.Ref.SourceAtlasHandle.SerializedReferenceId);
				return;
			}

			cb.LogSuperVerboseSource("CSpriteRender {0} is initializing draw commands", "Components", SerializedAssetId);

			// True when the command does not yet carry this component's property block: either it
			// has just come from the pool, or the block is being created now.
			bool drawCommandIsNew = false;
			if(drawCommand == null)
			{
				drawCommandIsNew = true;
				drawCommand = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool().GetDrawCommandFromPool<DrawCommandIndexedPrimitives>();
			}

			vertexOffsetForFrame = spriteToDrawProperty.Value.Ref.SourceAtlas.VertexOffsetForSpriteImage(this.SpriteToDraw.Ref);
			drawCommand.Setup(
				shaderToUse.Value,
				alphaStateProperty.Value,
				depthStateProperty.Value,
				spriteToDrawProperty.Value.Ref.SourceAtlas.VertexBuffer,
				spriteToDrawProperty.Value.Ref.SourceAtlas.IndexBuffer,
				PrimitiveType.TriangleStrip,
				vertexOffsetForFrame,
				0,
				2,
				engineSystem.Engine.RuntimeInstanceId,
				this.SerializedAssetId
			);

			// The property block is created only once and attached to each newly fetched command,
			// and later calls only swap its texture, so repeated initialisation never attaches a second block.
			if (materialPropertyBlock == null)
			{
				materialPropertyBlock = new MaterialPropertyBlock(systemProvider);

				materialPropertyBlock.AddMaterialProperty(new ContentTypes.MaterialPropertyMatrix("World", Matrix.Identity));
				materialPropertyBlock.AddMaterialProperty(new ContentTypes.MaterialPropertyVector4("DiffuseColor", Vector4.One));
				materialPropertyBlock.AddMaterialProperty(new ContentTypes.MaterialPropertyVector4("UVFlip", ContentTypes.Shader.UV_FLIP_DEFAULT));

				drawCommandIsNew = true;
			}
			if (drawCommandIsNew)
			{
				drawCommand.AddMaterialPropertyBlock(new ObjectHandle<MaterialPropertyBlock>(materialPropertyBlock));
			}
			// The texture is reassigned on every call, so the block follows whichever atlas the
			// current sprite uses.
			materialPropertyBlock.SetTexture(spriteToDrawProperty.Value.Ref.SourceAtlas.Texture, 0);

			drawCommandIsDirty = true;
			flipIsDirty = true;
		}

		/// <summary>
		/// Requires a successful initializeDrawCommand first, because it dereferences drawCommand
		/// and the sprite handle without checks.
		/// </summary>
		public void UpdateDrawCommand()
		{
			if (drawCommandIsDirty)
			{
				drawCommand.Setup(
					shaderToUse.Value,
					alphaStateProperty.Value,
					depthStateProperty.Value,
					spriteToDrawProperty.Value.Ref.SourceAtlas.VertexBuffer,
					spriteToDrawProperty.Value.Ref.SourceAtlas.IndexBuffer,
					PrimitiveType.TriangleStrip,
					vertexOffsetForFrame,
					0,
					2,
					engineSystem.Engine.RuntimeInstanceId,
					this.SerializedAssetId
				);

				drawCommandIsDirty = false;
			}

			if (flipIsDirty)
			{
				UpdateFlipMatrix();
			}
		}

		/// <summary>
		/// Example: with a 256x128 atlas and a sprite rectangle at X=64, Y=32, W=32, H=32,
		/// topLeftUV is (0.25, 0.25) and bottomRightUV is (0.375, 0.5), so the centre is (0.3125,
		/// 0.375). With FlipX set and FlipY clear, the result is (-1, 0.3125, 1, 0.375).
		/// </summary>
		void UpdateFlipMatrix()
		{
			var spriteRect = spriteToDrawProperty.Value.Ref.SourceRectangle;
			var spriteAtlasDims = new Vector2(spriteToDrawProperty.Value.Ref.SourceAtlas.Texture.Ref.Width, spriteToDrawProperty.Value.Ref.SourceAtlas.Texture.Ref.Height);

			var topLeftUV = new Vector2(spriteRect.X, spriteRect.Y) / spriteAtlasDims;
			var bottomRightUV = new Vector2(spriteRect.X + spriteRect.Width, spriteRect.Y + spriteRect.Height) / spriteAtlasDims;

			var newMapPoint = (bottomRightUV - topLeftUV) / 2f + topLeftUV;
			var mapMagnitudeX = FlipX ? -1f : 1f;
			var mapMagnitudeY = FlipY ? -1f : 1f;

			flipMatrixWorkaround = new Vector4(mapMagnitudeX, newMapPoint.X, mapMagnitudeY, newMapPoint.Y);

			// Relies on the "UVFlip" entry that initializeDrawCommand adds when it first creates
			// the property block.
			materialPropertyBlock.MaterialProperties["UVFlip"].BaseValue = flipMatrixWorkaround;

			flipIsDirty = false;
		}

		/// <summary>
		/// Returns the cached handle only if it is still valid and loaded. A stale entry is
		/// unsubscribed and removed; then a fresh handle is requested, subscribed to disposal and
		/// stored.
		/// </summary>
		ObjectHandle<SpriteAtlas> TryGetSpriteAtlasFromCache(SpriteAtlas atlas)
		{
			if (spriteAtlasHandleCache.TryGetValue(atlas.SerializedAssetId, out ObjectHandle<SpriteAtlas> foundHandle) == true)
			{
				if (foundHandle.ReferenceIsValid && foundHandle.HasLoaded)
				{
					return spriteAtlasHandleCache[atlas.SerializedAssetId];
				}
				else
				{
					foundHandle.HandleDisposed -= SpriteAtlasHandle_HandleDisposed;
					this.spriteAtlasHandleCache.Remove(foundHandle.SerializedReferenceId);
				}
			}

			ObjectHandle<SpriteAtlas> newHandle = assetCache.RequestHandleForAsset<SpriteAtlas>(atlas);

			newHandle.HandleDisposed += SpriteAtlasHandle_HandleDisposed;
			this.spriteAtlasHandleCache[newHandle.SerializedReferenceId] = newHandle;

			return newHandle;
		}

		/// <summary>
		/// Unsubscribes and drops the entry, so a disposed handle is never returned from the cache
		/// and the next request fetches a new one.
		/// </summary>
		private void SpriteAtlasHandle_HandleDisposed(object sender, ObjectHandleDisposedArgs e)
		{
			ObjectHandle<SpriteAtlas> senderHandle = sender as ObjectHandle<SpriteAtlas>;

			senderHandle.HandleDisposed -= SpriteAtlasHandle_HandleDisposed;
			this.spriteAtlasHandleCache.Remove(senderHandle.SerializedReferenceId);
		}

		/// <summary>
		/// Same caching rules as TryGetSpriteAtlasFromCache, applied to sprite image handles.
		/// </summary>
		ObjectHandle<SpriteImage> TryGetSpriteImageFromCache(SpriteImage atlas)
		{
			if (spriteImageHandleCache.TryGetValue(atlas.SerializedAssetId, out ObjectHandle<SpriteImage> foundHandle) == true)
			{
				if (foundHandle.ReferenceIsValid && foundHandle.HasLoaded)
				{
					return spriteImageHandleCache[atlas.SerializedAssetId];
				}
				else
				{
					foundHandle.HandleDisposed -= SpriteImageHandle_HandleDisposed;
					this.spriteImageHandleCache.Remove(foundHandle.SerializedReferenceId);
				}
			}

			ObjectHandle<SpriteImage> newHandle = assetCache.RequestHandleForAsset<SpriteImage>(atlas);

			newHandle.HandleDisposed += SpriteImageHandle_HandleDisposed;
			this.spriteImageHandleCache[newHandle.SerializedReferenceId] = newHandle;

			return newHandle;
		}

		/// <summary>
		/// Unsubscribes and removes the entry, so the next lookup for this sprite requests a fresh
		/// handle.
		/// </summary>
		private void SpriteImageHandle_HandleDisposed(object sender, ObjectHandleDisposedArgs e)
		{
			ObjectHandle<SpriteImage> senderHandle = sender as ObjectHandle<SpriteImage>;

			senderHandle.HandleDisposed -= SpriteImageHandle_HandleDisposed;
			this.spriteImageHandleCache.Remove(senderHandle.SerializedReferenceId);
		}
	}
}
