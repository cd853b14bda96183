/*
 * Turns text requests into alpha-blended triangle-list draw commands placed on screen, reusing
 * commands for repeated requests. Each request is keyed by its text, position, size and anchor. A
 * hit reuses the cached command, while a miss pulls a pooled command, builds its geometry from the
 * font and caches it. Once 20 entries are held, the least recently used one is evicted. The cache
 * is dropped whenever the viewport size changes, since the geometry is sized from the viewport,
 * and Render submits the requests collected since the last Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using Vertex = Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture;
namespace CaldaTra.Graphics
{
    public class ScreenTextRenderer
    {
        /// <summary>
        /// Value key for the command cache. Equality and hashing cover all four fields, and Text
        /// must be non-null because both call methods on it.
        /// </summary>
        private struct TextDrawKey
        {
            public string Text;
            public Vector2 Location;
            public Vector2 Size;
            public Vector2 Anchor;

            public TextDrawKey(string text, Vector2 location, Vector2 size, Vector2 anchor)
            {
                this.Text = text;
                this.Location = location;
                this.Size = size;
                this.Anchor = anchor;
            }

            public override bool Equals(object obj)
            {
                if (obj is TextDrawKey)
                {
                    TextDrawKey k = (TextDrawKey) obj;
                    return k.Text.Equals(this.Text) &&
                           k.Location.Equals(this.Location) &&
                           k.Size.Equals(this.Size) && 
                           k.Anchor.Equals(this.Anchor);
                }
                return false;
            }

            public override int GetHashCode()
            {
                // Multiply-and-add combination, so keys that differ in any single field usually
                // hash apart.
                int hash = 17;
                hash = hash * 23 + Text.GetHashCode();
                hash = hash * 23 + Location.GetHashCode();
                hash = hash * 23 + Size.GetHashCode();
                hash = hash * 23 + Anchor.GetHashCode();
                return hash;
            }
        }

        private const int maxReusedCacheSize = 20;
        private Dictionary<TextDrawKey, DrawCommandIndexedPrimitives> cachedCommands;
        /// <summary>
        /// Commands to submit this frame. Reset clears the list, and a key queued twice in one
        /// frame adds the same command twice.
        /// </summary>
        private List<DrawCommandIndexedPrimitives> registeredCommands;
        /// <summary>
        /// Holds the same keys as cachedCommands, ordered from most recently used at First to least
        /// recently used at Last.
        /// </summary>
        private LinkedList<TextDrawKey> lastUsedFrequencyCache;

        private ISystemProvider systemProvider;
        private ILogSystem Log;
        private ObjectHandle<Shader> shader;
        private string fontSpecialName;
        private ObjectHandle<TextureFontContainer> fontToUse;
        private SGraphics sGraphics;
        private Vector2 cachedViewportSize;

        public ScreenTextRenderer(SGraphics Graphics, EngineInstance Engine, ObjectHandle<Shader> shader, string fontSpecialName)
        {
            this.systemProvider = Engine;
            this.sGraphics = Graphics;
            this.Log = Engine.GetSystem<ILogSystem>();
            this.shader = shader;
            this.fontSpecialName = fontSpecialName;
            this.registeredCommands = new List<DrawCommandIndexedPrimitives>();
            this.cachedCommands = new Dictionary<TextDrawKey, DrawCommandIndexedPrimitives>();
            this.lastUsedFrequencyCache = new LinkedList<TextDrawKey>();
        }

        public void Reset()
        {
            registeredCommands.Clear();
        }

        public void QueueTextDrawCommand(string text, Vector2 pos, Vector2 dims)
        {
            QueueTextDrawCommand(text, pos, dims, Vector2.Zero);
        }

        public void QueueTextDrawCommand(string text, Vector2 pos, Vector2 dims, Vector2 anchor)
        {
            // The font is loaded lazily by its special name and reloaded whenever its handle stops
            // being valid.
            if (fontToUse == null || !fontToUse.ReferenceIsValid)
            {
                fontToUse = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<TextureFontContainer>(fontSpecialName);
            }

            // If the font still can't be obtained, the request is logged and dropped.
            if (fontToUse == null || fontToUse.ReferenceIsValid == false)
            {
                Log.LogCritical("FARTING ON SCREEN TEXT WUHT");
                return;
            }

            Vector2 currentViewportSize = new Vector2(sGraphics.Graphics.Viewport.Width, sGraphics.Graphics.Viewport.Height);
            // Cached geometry was built for the old viewport size, so any size change discards
            // every entry. The field starts as a zero vector, so the first call also records the
            // real size.
            if (currentViewportSize != cachedViewportSize)
            {
                cachedCommands.Clear();
                lastUsedFrequencyCache.Clear();
                cachedViewportSize = currentViewportSize;
            }

            TextDrawKey key = new TextDrawKey(text, pos, dims, anchor);
            DrawCommandIndexedPrimitives command;
            if (cachedCommands.TryGetValue(key, out command))
            {
                // The key exists in the cache, so we can just delievr the result
                registeredCommands.Add(command);
                // A hit only refreshes the key's position in the usage order.
                CacheCommandForKey(key, command);
                return;
            }
            else
            {
                // We need to make a new command
                DrawCommandIndexedPrimitives command2 = GetDrawCommand();
                SetupDrawCommandForText(text, pos, dims, anchor, command2);
                CacheCommandForKey(key, command2);
                registeredCommands.Add(command2);
            }
        }

        private void CacheCommandForKey(TextDrawKey key, DrawCommandIndexedPrimitives drawCommand)
        {
            // LinkedList.Remove searches by value, so moving a key to the front walks the list,
            // which stays at 20 entries at most.
            if (cachedCommands.ContainsKey(key))
            {
                lastUsedFrequencyCache.Remove(key);
                lastUsedFrequencyCache.AddFirst(key);
            }
            else
            {
                // Below 20 entries the key is simply added. At 20, the key at Last, the least
                // recently queued, is removed from both structures before the new key goes in at
                // First, so the count stays at 20.
                if (cachedCommands.Count < maxReusedCacheSize)
                {
                    cachedCommands.Add(key, drawCommand);
                    lastUsedFrequencyCache.AddFirst(key);
                }
                else
                {
                    // Swapsies
                    TextDrawKey toRemove = lastUsedFrequencyCache.Last.Value;
                    cachedCommands.Remove(toRemove);
                    lastUsedFrequencyCache.RemoveLast();
                    lastUsedFrequencyCache.AddFirst(key);
                    cachedCommands.Add(key, drawCommand);
                }
            }
        }

        private DrawCommandIndexedPrimitives GetDrawCommand()
        {
            // Each new command gets its own material block with a World translation of -1 in Z, a
            // white DiffuseColor and the default UV flip. SetupDrawCommandForText later overwrites
            // World and DiffuseColor for each request.
            DrawCommandIndexedPrimitives drawCommand = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool()
                    .GetDrawCommandFromPool<DrawCommandIndexedPrimitives>();
            MaterialPropertyBlock block = new MaterialPropertyBlock(systemProvider);
            block.AddMaterialProperty(new MaterialPropertyMatrix("World", Matrix.CreateTranslation(new Vector3(0, 0, -1f))));
            block.AddMaterialProperty(new MaterialPropertyVector4("DiffuseColor", Vector4.One));
            block.AddMaterialProperty(new MaterialPropertyVector4("UVFlip", Shader.UV_FLIP_DEFAULT));

            drawCommand.AddMaterialPropertyBlock(new ObjectHandle<MaterialPropertyBlock>(block));
            drawCommand.ViewportLayer = 127;
            return drawCommand;
        }

        private DrawCommandIndexedPrimitives SetupDrawCommandForText(string text, Vector2 pos, Vector2 dims, Vector2 anchor, DrawCommandIndexedPrimitives drawCommand)
        {
            // Calculate where it should go
            Vector2 viewportSize = new Vector2(sGraphics.Graphics.Viewport.Width, sGraphics.Graphics.Viewport.Height);
            // dims is a fraction of the viewport: on a 1280 by 720 viewport, dims (0.5, 0.1) give
            // a 640 by 72 area for the font to lay text into.
            Vector2 widthToDraw = viewportSize * dims;
            VertexArray vertices;
            IndexArray indicies;
            ObjectHandle<STexture> textureAtlas;
            Vector2 Size;
            fontToUse.Ref.GetVerticesForText(text, pos, widthToDraw, false, false, 1.0f, out vertices, out indicies,
                out textureAtlas, out Size);
            // Alpha blending with no depth test; the vertices and indices come straight from the
            // font's output buffers.
            drawCommand.Setup(shader, DrawCommandBase.BlendState.AlphaBlend, DrawCommandBase.DepthBuffer.None, vertices.Buffer,
                indicies.Buffer, PrimitiveType.TriangleList, systemProvider.GetSystem<IEngineSystem>().Engine.RuntimeInstanceId, 1ul);
            Vector3 drawPosition = new Vector3(0, 0, 0);
            // The anchor places the measured text within the space it leaves free: 0 keeps it at
            // the origin and 1 moves it the full margin. Example: a 1280 by 720 viewport, Size 200
            // by 40 and anchor (0.5, 1) give margin (1080, 680), so X moves +540 and Y moves -680.
            Vector2 margin = viewportSize - Size;
            drawPosition.X += (margin.X * anchor.X);
            drawPosition.Y -= (margin.Y * anchor.Y);

            // Index 0 is the block attached in GetDrawCommand. Its World and DiffuseColor entries
            // are rewritten here, which turns the text black.
            MaterialPropertyBlock block = drawCommand.MaterialPropertyBlocks[0].Ref;
            block.MaterialProperties["World"].BaseValue =
                Matrix.CreateTranslation(new Vector3(drawPosition.X, drawPosition.Y, -1f));
            block.MaterialProperties["DiffuseColor"].BaseValue = Color.Black.ToVector4();
            block.AddMaterialProperty(new MaterialPropertyVector4("UVFlip", Shader.UV_FLIP_DEFAULT));
            // The font's atlas goes into texture slot 0.
            block.SetTexture(textureAtlas, 0);

            return drawCommand;
        }

        public void Render(SGraphics Graphics)
        {
            // Submits each registered command, cache hits included, on every call until Reset
            // clears the list.
            foreach (DrawCommandIndexedPrimitives command in registeredCommands)
            {
                Graphics.AddDrawCommand(command);
            }
        }
    }
}
