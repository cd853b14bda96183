using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Lights;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using System.Text;

namespace CaldaTra.Graphics
{
	/// <summary>
	/// All draw commands inherit from base draw command, and override virtual functions to setup their own rendering.
	/// All draw commands should be constructed through the draw command pool, to help keep this framework as fast as possible.
	/// </summary>
	public abstract class DrawCommandBase : IComparable<DrawCommandBase>
	{
		private bool _materialSortIsDirty = false; // This would be expensive to set up publicly - we should always call a function to reconstruct the materialSort
		private uint _fullscreenLayer;
		public uint FullscreenLayer
        {
            get => _fullscreenLayer;
            set
            {
                _fullscreenLayer = value;
                _materialSortIsDirty = true;
            }
        }
        public const int FULLSCREENLAYER_LENGTH = 2;
        private uint _viewport = 0;
		public uint Viewport
        {
            get => _viewport;
            set
            {
				_viewport = value;
                _materialSortIsDirty = true;
            }
        }
        public const int VIEWPORT_LENGTH = 3;
		public const uint ViewportLayerMin = 0; // Will always be the bottom-most layer in the sorting precedence, so it will typically be drawn on the bottom.
		public const uint ViewportLayerMax = 255; // Will always be above the 8th most significant viewport layer value
		public const uint ViewportLayerPredefinedHUD = 127; // Used for objects that should not sort well into the game space, but that we also believe should be obscured by the physical window itself
		private uint _viewportLayer = ViewportLayerMin + 1;
		public uint ViewportLayer
        {
            get => _viewportLayer;
            set
            {
                _viewportLayer = value;
                _materialSortIsDirty = true;
            }
        }
        public const int VIEWPORTLAYER_LENGTH = 8;
		private BlendState _alphaState = BlendState.Opaque; // Should always default to opaque - this way if we forget to set it, we won't be importing random state from previous commands
		public BlendState AlphaState
        {
            get => _alphaState;
            set
            {
                _alphaState = value;
                _materialSortIsDirty = true;
            }
        }
        public const int ALPHASTATE_LENGTH = 2;
		private bool useScissor = false;
		public bool UseScissor
        {
            get => useScissor;
            set => useScissor = value;
        }
        private Vector4 scissorRectangleWorldTopLeft;
        public Vector4 ScissorRectangleWorldTopLeft
        {
            get => scissorRectangleWorldTopLeft;
            set => scissorRectangleWorldTopLeft = value;
        }
        private Vector4 scissorRectangleWorldBottomRight;
        public Vector4 ScissorRectangleWorldBottomRight
        {
            get => scissorRectangleWorldBottomRight;
            set => scissorRectangleWorldBottomRight = value;
        }
        // Command-type commands ignore some flags like layer sorting - they are meant to run in the order they are enqueued
        private bool _isCommand;
        public bool IsCommand
        {
            get => _isCommand;
            set
            {
                _isCommand = value;
                _materialSortIsDirty = true;
            }
        }
        public const int ISCOMMAND_LENGTH = 1;
        private DepthBuffer _depthBufferState = DepthBuffer.Default;
        public DepthBuffer DepthBufferState
        {
            get => _depthBufferState;
            set
            {
                _depthBufferState = value;
                _materialSortIsDirty = true;
            }
        }
        public const int DEPTHBUFFERSTATE_LENGTH = 2;
		// Sort type determines how the command will be sorted based on its layers - the Depth sort will maintain the rest of the material sort, but will make it so
		// that a drawn object can appear in front of a different material type.
		DrawCommandSortType sortType = DrawCommandSortType.BlendBased;
        public DrawCommandSortType SortType
        {
            get => sortType;
            set
            {
				sortType = value;
                _materialSortIsDirty = true;
            }
        }
		public const int MATERIALSORT_LENGTH = 64; // We want at least 16 bits for viewport 5, and ideal would have 24 bits for viewport 5

		// Bits 0-16: engine instance + MaterialSortType bits
		public const int UPPERSORT_SIZE = 16;
        // Bits 17-63:
        public const int LOWERSORT_SIZE = MATERIALSORT_LENGTH - UPPERSORT_SIZE;
        // Sortable layer is used to sort draw commands by engine instance, and any other overlying layers with special order considerations.
        private ulong _materialSort;
        public ulong MaterialSort
        {
            get => _materialSort;
        }
        // Depth will determine the item's z order in the virtual world. Used to sort items and draw them in the proper order.
        // This value is set to a float because we pass the camera's world z position down to this class. Currently, the z value of the draw command's position is ignored.
        public float Depth;
		// This can be modified instead of the depth directly
		public int SpriteRenderDepth
        {
            get;
            set;
        }
        public Vector3 Position;
        
        private ObjectHandle<Shader> shaderToUse;
        public ObjectHandle<Shader> ShaderToUse
        {
            get => shaderToUse;
            set
            {
                // Ownership rule: the command keeps its own instanced handle from the asset cache
                // and disposes the previous one. When the same referenced asset is assigned again
                // the old handle is kept and nothing is disposed.
                var oldShader = shaderToUse;
                
                if (shaderToUse != null && value != null && oldShader.SerializedReferenceId == value.SerializedReferenceId)
                    oldShader = null;
                else if (value != null)
                {
                    // A valid handle is re-instanced through the system provider it came from;
                    // otherwise the command's own provider is used.
                    if (value.ReferenceIsValid)
                        shaderToUse = value.Ref.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset(value);
                    else
                        shaderToUse = systemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset(value);
                }
                else
                    shaderToUse = value;

                // Disposal comes after the new handle is obtained, so reassigning a shader never
                // leaves the field pointing at a disposed handle in between.
                if(oldShader != null)
                    oldShader.DisposeHandle();
            }
        }

        public int RenderTargetId { get; set; } = 0; // The render target Id that this command should be drawn in

        private ObjectHandle<Material> _materialToUse = null; // Should only be non-null if we want to override with material settings - should only use instanced handles
        private List<ObjectHandle<MaterialPropertyBlock>> _materialPropertyBlocks = null; // The block of material properties that we want to pass to the shader - should only use instanced handles, should clean them up on clear

        public List<ObjectHandle<MaterialPropertyBlock>> MaterialPropertyBlocks // should only be used to add, not to remove (eventually need a remove and add here)
        {
            get => _materialPropertyBlocks;
        }

        private List<SDirectionalLight> _directionalLights = null;

        protected ILogSystem Log;
        protected ISystemProvider systemProvider;

		public Matrix CustomViewMatrix { get; set; } // the draw command was generated with the intent to manually set matrices
		public Matrix CustomPerspectiveMatrix { get; set; }
		public bool HasCustomViewAndPerspective { get; set; } = false;

        public bool CanBeFrustrumCulled { get; set; }
        public ulong SourceEngineInstance { get; set; }
        public ulong SourceAssetId { get; set; }

        public DrawCommandBase(bool canBeFrustrumCulled, ISystemProvider systemProvider)
        {
            Log = systemProvider.GetSystem<ILogSystem>();
            CanBeFrustrumCulled = canBeFrustrumCulled;
            this.systemProvider = systemProvider;
            SetToDefaultEmpty();
        }

        /// <summary>
        /// Runs from the constructor and again on every Clear when a command goes back to the pool,
        /// so it must release every instanced handle the command owns before dropping the
        /// references.
        /// </summary>
        protected virtual void SetToDefaultEmpty()
        {
            _viewportLayer = ViewportLayerMin + 1;
            if (_materialToUse != null)
                _materialToUse.DisposeHandle();
            _materialToUse = null;
			// We should be cleaning all note-allocated objects here (like the matPropBlock)
			if(_materialPropertyBlocks != null)
            {
				for(int i = 0; i < _materialPropertyBlocks.Count; i++)
                {
					_materialPropertyBlocks[i].DisposeHandle();
                }
            }

            if(shaderToUse != null)
            {
                shaderToUse.DisposeHandle();
                shaderToUse = null;
            }
            // Fresh lists are created after disposing the old contents, so a list passed to
            // SetLights is never carried into the command's next use.
            _materialPropertyBlocks = new List<ObjectHandle<MaterialPropertyBlock>>();
            _directionalLights = new List<SDirectionalLight>();
            Position = Vector3.Zero;
            SortType = DrawCommandSortType.BlendBased;
            RenderTargetId = 0;

			// Overrides the ViewportLayerMin + 1 set above and goes through the setter, which also
			// marks the sort key dirty.
			ViewportLayer = 0;

			CustomViewMatrix = Matrix.Identity;
			CustomPerspectiveMatrix = Matrix.Identity;
			HasCustomViewAndPerspective = false;
		}

        protected void SetupBase(ObjectHandle<Shader> ShaderToUse, BlendState BlendState, DepthBuffer DepthState, ulong sourceEngineInstance, ulong sourceAssetId)
        {
            this.ShaderToUse = ShaderToUse;
            // Blend and depth are written to the fields directly, bypassing the setters, so the
            // dirty flag is not raised here.
            _alphaState = BlendState;
            _depthBufferState = DepthState;
            SourceEngineInstance = sourceEngineInstance;
            SourceAssetId = sourceAssetId;
            // Scissors - not behaviour, but thought we should build the ability to use scissors into the draw command base class
            UseScissor = false;
            ScissorRectangleWorldBottomRight = Vector4.Zero;
            ScissorRectangleWorldTopLeft = Vector4.Zero;
        }

        public virtual void Clear()
        {
            SetToDefaultEmpty();
        }

        public void SetPosition(Vector3 position)
        {
            Position = position;
        }

        public void SetMaterial(ObjectHandle<Material> mat)
        {
            // The handle is stored as given, not re-instanced, yet SetToDefaultEmpty disposes it,
            // so the caller hands ownership to the command. Passing null throws on the next line.
            _materialToUse = mat;
            AlphaState = mat.Ref.Transparency;
            ShaderToUse = mat.Ref.ShaderToUse;
        }
		
        public void AddMaterialPropertyBlock(ObjectHandle<MaterialPropertyBlock> matBlock)
        {
            // Duplicates are rejected with a logged error and the list is left unchanged, so each
            // block is applied and disposed only once.
            if(_materialPropertyBlocks.Contains(matBlock))
            {
                Log.LogError("DrawCommand already has a reference to property block {0}!", matBlock.ToString());
                return;
            }
            // Do we need to check for material properties that are being doubled up? Message that in case we want to fix that bug later, but it may not constitute broken behaviour
            _materialPropertyBlocks.Add(matBlock);
        }

        public void RemoveMaterialPropertyBlock(ObjectHandle<MaterialPropertyBlock> matBlock)
        {
            if(!_materialPropertyBlocks.Contains(matBlock))
            {
                Log.LogError("DrawCommand doesn't have a reference to property block {0}!", matBlock.ToString());
                return;
            }
            _materialPropertyBlocks.Remove(matBlock);
        }

		public enum DepthBuffer : uint
        {
			Default,
			DepthRead,
            // For an object that doesn't necessarily sort depth correctly based on depth value, but that we'd like drawn closer in a specified depth layer.
			None
        }
		public enum BlendState : uint
        {
            Opaque,
			AlphaBlend,
			Additive,
			NonPremultiplied,
			AlphaBlendBorder = AlphaBlend
        }

		/// <summary>
		/// Without a shader nothing is applied; subclasses must check for this themselves before
		/// issuing draws.
		/// </summary>
		public virtual void Render(GraphicsDevice Graphics)
        {
            var shader = ShaderToUse?.Ref;
			if (shader == null)
				return;
			// Generic render steps for all commands
			ApplyMaterialProperties(Graphics, shader);
            ApplyLights(shader);
        }

        /// <summary>
        /// Called again after each pass.Apply in Render, since applying a pass may reset texture
        /// and sampler state on the device.
        /// </summary>
        public void ApplyTextures(GraphicsDevice Graphics)
        {
            if (_materialToUse != null)
            {
                for (int i = 0; i < _materialToUse.Ref.PropertyBlock.Ref.Textures.Length; i++)
                {
                    Graphics.Textures[i] = (Texture)_materialToUse.Ref.PropertyBlock.Ref.Textures[i].Ref.Texture;
                    Graphics.SamplerStates[i] = _materialToUse.Ref.PropertyBlock.Ref.Textures[i].Ref.TextureSampler;
                }
            }

            // Each property block writes from sampler slot 0, so later blocks overwrite the
            // material's and earlier blocks' textures in the same slots.
            for (int i = 0; i < _materialPropertyBlocks.Count; i++)
            {
                for (int j = 0; j < _materialPropertyBlocks[i].Ref.Textures.Length; j++)
                {
                    Graphics.Textures[j] = (Texture)_materialPropertyBlocks[i].Ref.Textures[j].Ref.Texture;
					Graphics.SamplerStates[j] = _materialPropertyBlocks[i].Ref.Textures[j].Ref.TextureSampler;
                }
            }
        }


        public void ApplyMaterialProperties(GraphicsDevice Graphics)
        {
            var shader = ShaderToUse?.Ref;
			if (shader == null)
				return;
			ApplyMaterialProperties(Graphics, shader);
		}

        private void ApplyMaterialProperties(GraphicsDevice Graphics, Shader shader)
        {
			if (_materialToUse != null)
			{
				shader.ApplyMaterialProperties(_materialToUse);
				for (int i = 0; i < _materialToUse.Ref.PropertyBlock.Ref.Textures.Length; i++)
				{
					Graphics.Textures[i] = (Texture)_materialToUse.Ref.PropertyBlock.Ref.Textures[i].Ref.Texture;
					Graphics.SamplerStates[i] = _materialToUse.Ref.PropertyBlock.Ref.Textures[i].Ref.TextureSampler;
				}
			}

			for (int i = 0; i < _materialPropertyBlocks.Count; i++)
			{
				shader.ApplyMaterialProperties(_materialPropertyBlocks[i]);

				for (int j = 0; j < _materialPropertyBlocks[i].Ref.Textures.Length; j++)
				{
					Graphics.Textures[j] = (Texture)_materialPropertyBlocks[i].Ref.Textures[j].Ref.Texture;
					Graphics.SamplerStates[j] = _materialPropertyBlocks[i].Ref.Textures[j].Ref.TextureSampler;
				}
			}
		}

        public void ApplyLights()
        {
            var shader = ShaderToUse?.Ref;
            if (shader == null)
                return;
            ApplyLights(shader);
        }

        private void ApplyLights(Shader shader)
        {
            for (int i = 0; i < _directionalLights.Count; i++)
            {
                // Only the first directional light is ever applied; any further lights in the list
                // are ignored.
                if (i > 0)
                    return;
                shader.ApplyDirectionalLight(_directionalLights[i], i);
            }
        }

        public void SetLights(List<SDirectionalLight> DirectionalLights)
        {
            this._directionalLights = DirectionalLights;
        }

		public void constructMaterialSort()
        {
			// The key is rebuilt from zero on every call, so no bits from a previous configuration
			// of a pooled command survive.
			_materialSort = 0; // will clear reserved bits, but we don't have any reserved bits at the moment

			// Write all the values in sorting order to the sortable layer

            // Fullscreen layer - will appear topmost in the drawing order
			_materialSort |= FullscreenLayer;
			// Sort key is built most-significant first: each field is OR'd into the low bits, then
			// shifted left by the width of the next field, so earlier fields end up in higher bits
			// and dominate the unsigned comparison in CompareTo.
			_materialSort <<= VIEWPORT_LENGTH;

			_materialSort |= Viewport;
			_materialSort <<= VIEWPORTLAYER_LENGTH;

			// ViewportLayer is OR'd in unmasked; a value above 255 would spill into the viewport
			// bits, and likewise Viewport above 7 or FullscreenLayer above 3 spill upward.
			_materialSort |= ViewportLayer;
			_materialSort <<= ALPHASTATE_LENGTH;

			// After this line the key holds fullscreen (2) + viewport (3) + viewport layer (8) +
			// alpha (2) = 15 bits; the branches below shift it further left to make room for
			// shader and depth.
			_materialSort |= (uint)AlphaState;

			// Command-type entries stop here with only the 15 layer bits, so they carry no shader
			// or depth ordering and compare equal to each other within the same layers.
			if(!IsCommand)
            {
				switch (SortType)
				{
					case DrawCommandSortType.BlendBased:
						switch(AlphaState)
                        {
							case BlendState.Opaque:
								setOpaqueSort();
								break;
							case BlendState.AlphaBlend:
							case BlendState.Additive:
							case BlendState.NonPremultiplied:
								setTransparentSort();
								break;
						}
						break;
					case DrawCommandSortType.SpriteOrderBased:
						setSpriteOrderSort();
						break;
					default:
						break;
				}
			}
		}

		private void setSpriteOrderSort()
        {
			// Shifts by 48 on top of the 15 layer bits, so the layer fields occupy bits 48 to 62
			// and the sprite depth sits in the low 32 bits.
			_materialSort <<= LOWERSORT_SIZE;
			// The int is cast to uint, so a negative SpriteRenderDepth such as -1 becomes
			// 0xFFFFFFFF and sorts after every non-negative depth.
			_materialSort |= (uint)SpriteRenderDepth;
        }

		private void setOpaqueSort()
        {
			// SHADER
			uint shaderId = ShaderToUse == null ? 0 : System.BitConverter.ToUInt32(System.BitConverter.GetBytes(ShaderToUse.Ref.SerializedAssetId), 0);
            uint ReservedForOtherShaderTypes = 0;

            // Keeps the top 12 bits: 0xABCDE123 >> 20 gives 0xABC, which fits the 12-bit field
            // opened by the next shift.
            shaderId >>= 20;
            // Opaque layout: 15 layer bits, then 12 shader bits, 12 reserved bits and 24 depth
            // bits, 63 bits in total.
            _materialSort <<= 12;
            _materialSort |= shaderId;

            // Always zero here, so this 12-bit field only reserves space in the key.
            ReservedForOtherShaderTypes >>= 20;
            _materialSort <<= 12;
            _materialSort |= ReservedForOtherShaderTypes;


            // DEPTH
            ulong depth = System.BitConverter.ToUInt32(System.BitConverter.GetBytes(Depth), 0);
			// Drops the low 8 mantissa bits to fit 24 bits: 1.0f is 0x3F800000, giving 0x3F8000.
			depth >>= 8;
            _materialSort <<= 24;
            _materialSort |= depth;
        }

        private void setTransparentSort()
        {
            // DEPTH -- Depth is a bit worse on precision because there are less bits reserved, but it will give us 16 bits of precision -- should be ok in our framework
            ulong depth = uint.MaxValue - System.BitConverter.ToUInt32(System.BitConverter.GetBytes(Depth), 0); // Flip bits to reverse z ordering for transparency
            // Keeps the top 24 bits of the inverted value, so depths whose bit patterns differ
            // only in the low 8 bits tie.
            depth >>= 8; // Clearing 24 bits
            _materialSort <<= 24;
            _materialSort |= depth;

			// The final 24-bit shift leaves the low bits zero, keeping transparent keys at the
			// same 63-bit width as opaque ones with depth in the same position.
			_materialSort <<= 24;
        }

        private static string ToBinaryString(byte[] bytes)
        {
            var builder = new StringBuilder();
            for (var i = bytes.Length - 1; i >= 0; i--)
            {
                var b = bytes[i];
                builder.Append("|" + Convert.ToString(b, 2).PadLeft(8, '0'));
            }
            return builder.ToString();
        }

        public override string ToString()
        {
            return $"({SourceEngineInstance}:{SourceAssetId}):{GetType().Name}:{Depth.ToString("F6")}";
        }

		/// <summary>
		/// Compares only the packed key, so the key must be rebuilt with constructMaterialSort
		/// after layer, blend, shader or depth changes; the dirty flag is set by the setters but
		/// never read here.
		/// </summary>
		public int CompareTo(DrawCommandBase other)
		{
			return MaterialSort.CompareTo(other.MaterialSort);
		}

		// written for debugging purposes only
		public virtual string ExhaustiveString()
        {
			var useScissor = UseScissor;
			var viewport = Viewport;
			var sortType = SortType;
			var shaderName = (ShaderToUse != null && ShaderToUse.ReferenceIsValid) ? ShaderToUse.Ref.Effect.Name : "none";
			var spriteRenderDepth = SpriteRenderDepth;
			var commandName = GetType().Name;
			var sRBR = ScissorRectangleWorldBottomRight;
			var sRTL = ScissorRectangleWorldTopLeft;
			var matSort = _materialSort;
			return $"CMD: {commandName} shaderName: {shaderName} spriteRenderDepth {spriteRenderDepth} sortType: {sortType} viewportId: {viewport} useScissor: {useScissor} scissorBR: {sRBR} scissorTL: {sRTL} matSort: {matSort} Depth: {Depth} MatBlocks: {TraceMatBLocks()}";
		}

		private string TraceMatBLocks()
        {
			var sb = new StringBuilder();
			if(_materialToUse != null && _materialToUse.ReferenceIsValid)
            {
				sb.Append("Root Material " + _materialToUse.Ref.SerializedAssetId);
				var mat = _materialToUse.Ref.PropertyBlock;
				if(mat != null && mat.ReferenceIsValid)
                {
					foreach(var t in mat.Ref.Textures)
                    {
						if(t != null && t.ReferenceIsValid)
                        {
							sb.Append("Texture " + t.Ref.SerializedAssetId);
                        }
                    }
					List<MaterialProperty> props = mat.Ref.MaterialPropertiesList;
					foreach(var prop in props)
                    {
						sb.Append(prop.Key + ":" + prop.BaseValue);
                    }
                }
            }

			foreach(var m in MaterialPropertyBlocks)
            {
				sb.Append("Separate MatBlock: " + m.SerializedReferenceId);
				if (m != null && m.ReferenceIsValid)
				{
					foreach (var t in m.Ref.Textures)
					{
						if (t != null && t.ReferenceIsValid)
						{
							sb.Append("Texture " + t.Ref.SerializedAssetId);
						}
					}
					List<MaterialProperty> props = m.Ref.MaterialPropertiesList;
					foreach (var prop in props)
					{
						sb.Append(prop.Key + ":" + prop.BaseValue);
					}
				}
			}

			return sb.ToString();
        }

		public enum DrawCommandSortType
		{
			BlendBased,
			SpriteOrderBased
		}
	}

	/// <summary>
	/// A draw command derived from the base draw command that is specific to rendering vertex buffers using the draw indexed primitives function.
	/// </summary>
	public class DrawCommandIndexedPrimitives : DrawCommandBase
    {
		private VertexBuffer _vertexBuffer; // maybe we should have an update command that updates the vertexbuffer from the array - that way the draw command receipient could keep track of layers
		public VertexBuffer SetupVertexBuffer
        {
			get => _vertexBuffer;
		}
		private IndexBuffer _indexBuffer;
		public IndexBuffer SetupIndexBuffer
        {
			get => _indexBuffer;
        }
		private PrimitiveType _primitiveType;
		private int _primitiveCount;
		private int _vertexOffset;
		private int _startIndex;
		

		/// <summary>
		/// For debugging purposes only!!!
		/// </summary>
		public VertexBuffer INTERNAL_TEMP_DEBUG_VERTEXBUFFERSTATUS
		{
			get => _vertexBuffer;
		}

		public VertexArray INTERNAL_TEMP_DEBUG_VERTSARRAY { get; set; }


		public DrawCommandIndexedPrimitives(ISystemProvider systemProvider) : base(true, systemProvider) { }

        public void Setup(ObjectHandle<Shader> ShaderToUse, BlendState BlendState, DepthBuffer DepthState, VertexBuffer VertexBuffer, IndexBuffer IndexBuffer, PrimitiveType PrimitiveType, ulong sourceEngineInstance, ulong sourceAssetId)
        {
            SetupBase(ShaderToUse, BlendState, DepthState, sourceEngineInstance, sourceAssetId);
			this._vertexBuffer = VertexBuffer;
			this._indexBuffer = IndexBuffer;
			this._primitiveType = PrimitiveType;
			this._vertexOffset = 0;
			this._startIndex = 0;

			// Setting up all of our parameters to draw the entire buffer
			int numIndices = _indexBuffer.IndexCount;
			switch (_primitiveType)
			{
				case PrimitiveType.LineList:
					_primitiveCount = numIndices / 2;
					break;
				case PrimitiveType.LineStrip:
					_primitiveCount = numIndices - 1;
					break;
				case PrimitiveType.TriangleList:
					_primitiveCount = numIndices / 3;
					break;
				case PrimitiveType.TriangleStrip:
					_primitiveCount = numIndices - 2;
					break;
			}
		}

		/// <summary>
		/// When you'd like to draw a subset of the buffer
		/// </summary>
		public void Setup(ObjectHandle<Shader> ShaderToUse, BlendState BlendState, DepthBuffer DepthState, VertexBuffer VertexBuffer, IndexBuffer IndexBuffer, PrimitiveType PrimitiveType, int vertexOffset, int startIndex, int primitiveCount, ulong sourceEngineInstance, ulong sourceAssetId)
		{
			SetupBase(ShaderToUse, BlendState, DepthState, sourceEngineInstance, sourceAssetId);
			this._vertexBuffer = VertexBuffer;
			this._indexBuffer = IndexBuffer;
			this._primitiveType = PrimitiveType;
			this._vertexOffset = vertexOffset;
			this._startIndex = startIndex;
			this._primitiveCount = primitiveCount;
		}

		public override void Render(GraphicsDevice Graphics)
        {
			// Material setup
			var shader = ShaderToUse?.Ref;
			// Checks the technique as well as the shader, because the pass loop below dereferences
			// it.
			if (shader?.Effect?.CurrentTechnique == null)
				return;
			base.Render(Graphics);
			// Draw command
			Graphics.SetVertexBuffer(_vertexBuffer);
			Graphics.Indices = _indexBuffer;
			foreach (var pass in shader.Effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				ApplyTextures(Graphics);
				Graphics.DrawIndexedPrimitives(_primitiveType, _vertexOffset, _startIndex, _primitiveCount);
			}
		}

		/// <summary>
		/// The buffers are disposed by this command and the fields are nulled, so a second call
		/// does nothing.
		/// </summary>
		public void DisposeBuffers()
        {
			if(_vertexBuffer != null && !_vertexBuffer.IsDisposed)
            {
				_vertexBuffer.Dispose();
				_vertexBuffer = null;
            }

			if (_indexBuffer != null && !_indexBuffer.IsDisposed)
			{
				_indexBuffer.Dispose();
				_indexBuffer = null;
			}
		}

        protected override void SetToDefaultEmpty()
        {
            base.SetToDefaultEmpty();
		}

		/// <summary>
		/// Buffers are only dropped, not disposed, when returning to the pool; disposal is left to
		/// DisposeBuffers.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_vertexBuffer = null;
			_indexBuffer = null;
		}

		public override string ExhaustiveString()
        {
			var standardTrace = base.ExhaustiveString();
			var extensionTrace = new StringBuilder();
			extensionTrace.Append($"{standardTrace} DrawCommandIndexedPrimitives: PrimType {_primitiveType} PrimCount {_primitiveCount} StartIndex {_startIndex} VertOffset {_vertexOffset} Verts: ");
			TraceVerts(extensionTrace);
			return extensionTrace.ToString();
        }

		private void TraceVerts(StringBuilder sb)
        {
			if(this.INTERNAL_TEMP_DEBUG_VERTSARRAY != null)
            {
				var verts = this.INTERNAL_TEMP_DEBUG_VERTSARRAY.Vertices;
				foreach(var v in verts)
                {
					sb.Append(v.BaseVertex);
				}
            }
        }
	}

	/// <summary>
	/// Defines a basic camera info - all clear command really needs to know is to clear the color of that camera to a certain color, and maybe depth buffers too.
	/// We would like for the programmer to create the clear command themselves - for some reason we have function overloads for static typing that won't work in this case
	/// (but the programmer still needs to be able to provide new inputs to the render system).
	/// </summary>
	public class DrawCommandClearScreen : DrawCommandBase
    {
		public Color ColorToClear { get; set; }
		public DrawCommandClearScreen(ISystemProvider systemProvider) : base(false, systemProvider)
        {
			ColorToClear = Color.CornflowerBlue;
        }
        protected override void SetToDefaultEmpty()
        {
            base.SetToDefaultEmpty();
			ColorToClear = Color.CornflowerBlue;
        }

        public override void Render(GraphicsDevice Graphics)
        {
			Graphics.Clear(ColorToClear);
        }
	}

	/// <summary>
	/// An alternative command that sets the current render target enqueued from the frame as the system's main render target - this way we can draw objects enqueued with a specified projection and view matrix.
	/// </summary>
	public class DrawCommandOtherRenderTarget : DrawCommandBase
    {
		public int RenderTargetToDraw { get; set; }
		public DrawCommandOtherRenderTarget(ISystemProvider systemProvider) : base(false, systemProvider)
        {
			RenderTargetToDraw = 0;
		}

        protected override void SetToDefaultEmpty()
        {
            base.SetToDefaultEmpty();
			RenderTargetToDraw = 0;
        }

        public void Setup(ObjectHandle<Shader> ShaderToUse, BlendState BlendState, DepthBuffer DepthState, ulong sourceEngineInstance, ulong sourceAssetId)
        {
            SetupBase(ShaderToUse, BlendState, DepthState, sourceEngineInstance, sourceAssetId);
		}

        /// <summary>
        /// Does nothing on its own; the command only carries RenderTargetToDraw and the base
        /// settings for whatever code processes it.
        /// </summary>
        public override void Render(GraphicsDevice Graphics)
        {
		}
	}

	/// <summary>
	/// A pool of pre-allocated draw commands that are stored in queues - this will help avoid allocations, as we will know the max size of a graphics pass.
	/// 
	/// </summary>
	public class DrawCommandPool
	{
		public const int INITIAL_QUEUE_SIZE = 100;

		private class DrawCommandQueue
		{
			private Queue<DrawCommandBase> _queue;
			int _currentSize;
			Type _storedType;
			ISystemProvider systemProvider;
			public DrawCommandQueue(Type StoredType, ISystemProvider systemProvider)
			{
				this.systemProvider = systemProvider;
				_currentSize = INITIAL_QUEUE_SIZE;
				_queue = new Queue<DrawCommandBase>(_currentSize);
                _storedType = StoredType;
				for (int i = 0; i < _currentSize; i++)
				{
					// Every command type must have a public constructor taking a single
					// ISystemProvider, or Activator.CreateInstance throws.
					_queue.Enqueue(((DrawCommandBase)Activator.CreateInstance(_storedType, systemProvider)));
				}
			}

			public T TakeDrawCommand<T>() where T : DrawCommandBase
			{
				if (_queue.Count <= 0)
				{
					// Doing this because we want to take from the queue quickly - we can wait after we've evacuated it to resize it
					resize();
				}
				// The as-cast returns null if T does not match the queue's stored type.
				return _queue.Dequeue() as T;
			}

			public DrawCommandBase TakeDrawCommand()
            {
				if (_queue.Count <= 0)
				{
					// Doing this because we want to take from the queue quickly - we can wait after we've evacuated it to resize it
					resize();
				}
				return _queue.Dequeue();
			}

			public void ReturnDrawCommand(DrawCommandBase command)
			{
				_queue.Enqueue(command);
			}

			/// <summary>
			/// Doubles the total allocation: from 100 it adds 100 more, then 200, and so on. New
			/// commands are only created when the queue is empty.
			/// </summary>
			private void resize()
			{
				int newSize = _currentSize * 2;
				int diff = newSize - _currentSize;
				for (int i = 0; i < diff; i++)
				{
					_queue.Enqueue(((DrawCommandBase)Activator.CreateInstance(_storedType, systemProvider)));
				}
				_currentSize = newSize;
			}
		}

		Dictionary<Type, DrawCommandQueue> _drawCommandPool;
		ISystemProvider systemProvider;
		// Most specific type the dictionary will need is DrawCommandBase (all DrawCommand types should inherit from DCB)
		private Dictionary<Type, int> _queueSizes; // the initial queue size will be set up as how many items come out of the first glance at the draw commands
		public DrawCommandPool(ISystemProvider systemProvider)
		{
			this.systemProvider = systemProvider;
			_drawCommandPool = new Dictionary<Type, DrawCommandQueue>();
			_queueSizes = new Dictionary<Type, int>();
		}

		public T GetDrawCommandFromPool<T>() where T : DrawCommandBase
		{
			if (!_drawCommandPool.ContainsKey(typeof(T)))
			{
				createPoolForType(typeof(T));
			}
			return _drawCommandPool[typeof(T)].TakeDrawCommand<T>();
		}

        public DrawCommandBase GetDrawCommandFromPool(Type t)
        {
			if(!_drawCommandPool.ContainsKey(t))
            {
				createPoolForType(t);
            }
			return _drawCommandPool[t].TakeDrawCommand();
        }

        public void ReturnDrawCommandToPool<T>(DrawCommandBase command) where T : DrawCommandBase
		{
			// Clearing before enqueueing means pooled commands hold no handles, buffers or lights
			// while idle.
			command.Clear();
			// Looks up by T, not by the command's runtime type, so a command returned under the
			// wrong T joins the wrong queue; a T that was never taken throws KeyNotFoundException.
			_drawCommandPool[typeof(T)].ReturnDrawCommand(command);
		}

		public void ReturnDrawCommandToPool(DrawCommandBase command)
        {
			command.Clear();
			// Keyed by the runtime type, so this matches how GetDrawCommandFromPool(Type) created
			// the queue.
			_drawCommandPool[command.GetType()].ReturnDrawCommand(command);
        }

		public void ReturnDrawCommandsToPool(List<DrawCommandBase> commands)
        {
            for(int i = 0; i < commands.Count; ++i)
            {
                var cmd = commands[i];
				ReturnDrawCommandToPool(cmd);
            }
        }

        private void createPoolForType(Type t)
        {
			var pool = new DrawCommandQueue(t, systemProvider);
			_drawCommandPool.Add(t, pool);
        }
	}
}
