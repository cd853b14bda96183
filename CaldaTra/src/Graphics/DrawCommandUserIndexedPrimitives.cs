/*
 * Wraps one indexed draw of caller-supplied vertex and index arrays as a draw command. Setup fixes
 * the shader, blend, depth and source ids. SetUserData stores the arrays and derives the primitive
 * count from the vertex count and primitive type. Render then replays the draw once for each pass
 * of the shader's current technique. SetUserData must run before Render, because Render reads only
 * the fields that SetUserData fills.
 */
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Graphics
{
    public class DrawCommandUserIndexedPrimitives<T> : DrawCommandBase where T : struct, IVertexType
    {
        private int _vertexCount;
        private T[] _vertices;
        private int[] _indices;
        private PrimitiveType _primitiveType;
        private int _primitiveCount;

        public DrawCommandUserIndexedPrimitives(ISystemProvider systemProvider)
            : base(true, systemProvider)
        {
        }

        public void Setup(ObjectHandle<Shader> ShaderToUse, BlendState BlendState, DepthBuffer DepthState,
            ulong sourceEngineInstance, ulong sourceAssetId)
        {
            SetupBase(ShaderToUse, BlendState, DepthState, sourceEngineInstance, sourceAssetId);
        }

        protected override void SetToDefaultEmpty()
        {
            base.SetToDefaultEmpty();
        }


        public void SetUserData(T[] Vertices, int[] Indices, int VertexCount, PrimitiveType PrimitiveType)
        {
            // The arrays are kept by reference, so whatever the caller writes into them before
            // Render is what gets drawn. VertexCount, not the arrays' lengths, decides how much of
            // them is used.
            _vertices = Vertices;
            _indices = Indices;
            _vertexCount = VertexCount;
            _primitiveType = PrimitiveType;

            // PointList and any other type draw one primitive per vertex.
            switch (_primitiveType)
            {
                case PrimitiveType.LineList:
                    {
                        _primitiveCount = VertexCount / 2;
                        break;
                    }
                case PrimitiveType.LineStrip:
                    {
                        _primitiveCount = VertexCount - 1;
                        break;
                    }
                case PrimitiveType.TriangleList:
                    {
                        // Integer division drops a trailing partial primitive: 7 vertices as a
                        // TriangleList give 7 / 3 = 2 triangles.
                        _primitiveCount = VertexCount / 3;
                        break;
                    }
                case PrimitiveType.TriangleStrip:
                    {
                        _primitiveCount = VertexCount - 2;
                        break;
                    }
                default:
                    {
                        _primitiveCount = VertexCount;
                        break;
                    }
            }
        }

        public override void Render(GraphicsDevice Graphics)
        {
            // A zero or negative count skips the draw entirely, for example when SetUserData was
            // never called or was called with nothing queued. This also keeps a strip count such
            // as 0 - 2 from reaching the device.
            if (_vertexCount > 0)
            {
                Shader shader = ShaderToUse?.Ref;
                if (shader?.Effect?.CurrentTechnique == null)
                {
                    return;
                }

                base.Render(Graphics);

                foreach (var pass in shader.Effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // Textures are bound after pass.Apply, so they are the last bindings set
                    // before each pass's draw.
                    ApplyTextures(Graphics);
                    Graphics.DrawUserIndexedPrimitives(_primitiveType, _vertices, 0, _vertexCount, _indices, 0,
                        _primitiveCount);
                }
            }
        }
    }
}
