using CaldaTra.Engine.ContentTypes;
using Microsoft.Xna.Framework.Graphics;

namespace CaldaTra.Engine.AssetManagement
{
    /// <summary>
    /// Creates and releases MonoGame's own resources: content built by the content pipeline, and
    /// textures, render targets and buffers made at run time. Everything that can be released by
    /// name is kept in the controlled content manager, so Unload(name) disposes it.
    /// </summary>
    public class NativeAssetFactory : AssetFactoryBase
    {
        private ControlledContentManager content;
        private GraphicsDevice graphics;
        /// <summary>
        /// Counts the textures made at run time, to give each one its own content name.
        /// </summary>
        private ulong createdTextureCount;

        public override string EmptyAssetName => "<NO-NAME NATIVE ASSET>";

        public NativeAssetFactory(ControlledContentManager content, GraphicsDevice graphics)
        {
            this.content = content;
            this.graphics = graphics;
        }

        /// <summary>
        /// Loads built content (an .xnb under the content root) once per name; later calls return the
        /// same object until it is unloaded.
        /// </summary>
        public T Load<T>(string assetName)
        {
            return content.Load<T>(assetName);
        }

        /// <summary>
        /// Releases the content with this name, disposing it when it is disposable.
        /// </summary>
        public void Unload(string assetName)
        {
            content.Unload(assetName);
        }

        /// <summary>
        /// An empty colour texture; its Name is the content name that Unload takes to dispose it.
        /// </summary>
        public Texture2D CreateTemporaryTexture(int width, int height)
        {
            var texture = new Texture2D(graphics, width, height);
            RegisterCreatedTexture(texture, "TemporaryTexture");
            return texture;
        }

        /// <summary>
        /// The contents are preserved when the target is set again, because the texture is drawn on
        /// later frames without being rendered anew. Its Name is the content name Unload takes.
        /// </summary>
        public RenderTarget2D CreateRenderTarget(int width, int height, SurfaceFormat surfaceFormat, DepthFormat depthFormat)
        {
            var target = new RenderTarget2D(graphics, width, height, false, surfaceFormat, depthFormat, 0, RenderTargetUsage.PreserveContents);
            RegisterCreatedTexture(target, "RenderTarget");
            return target;
        }

        /// <summary>
        /// Uploads the first vertexCount vertices into a new buffer; the caller owns and disposes it.
        /// </summary>
        public VertexBuffer CreateVertexBuffer<T>(T[] vertices, int vertexCount, BufferUsage bufferUsage) where T : struct, IVertexType
        {
            var buffer = new VertexBuffer(graphics, typeof(T), vertexCount, bufferUsage);
            buffer.SetData(vertices, 0, vertexCount);
            return buffer;
        }

        /// <summary>
        /// Uploads the first indexCount indices into a new buffer; the caller owns and disposes it.
        /// </summary>
        public IndexBuffer CreateIndexBuffer<T>(T[] indices, IndexElementSize elementSize, int indexCount, BufferUsage bufferUsage) where T : struct
        {
            var buffer = new IndexBuffer(graphics, elementSize, indexCount, bufferUsage);
            buffer.SetData(indices, 0, indexCount);
            return buffer;
        }

        private void RegisterCreatedTexture(Texture2D texture, string kind)
        {
            createdTextureCount++;
            texture.Name = kind + "_" + createdTextureCount;
            content.RegisterNativeContent(texture.Name, texture);
        }
    }
}
