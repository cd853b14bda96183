/*
 * Collects debug lines, strips, arrows and circles during a frame and submits them as line-list
 * draws. There are two DrawCommandWrapper buffers: one for world-space geometry, and one for
 * screen-space geometry with a fixed view and an orthographic projection rebuilt on each Render.
 * Each public Queue call picks a buffer by its screenSpace flag. Both buffers are created lazily
 * on the first Queue or Render call. Render does not clear the buffers; only Reset does, so
 * anything not reset is submitted again on the next Render.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.Graphics
{
    public class PrimitiveRenderer
    {
        /// <summary>
        /// Owns one pooled line-list draw command and the growable vertex and index arrays it draws
        /// from. Vertices are stored in pairs, one pair per line, and each index simply equals its
        /// vertex position.
        /// </summary>
        public class DrawCommandWrapper
        {
            public DrawCommandUserIndexedPrimitives<VertexPositionColor> DrawCommand;
            public MaterialPropertyBlock MaterialBlock;

            /// <summary>
            /// _curSize is the capacity of both arrays and _curIndex is the number of vertices
            /// written; the two arrays always share the same length.
            /// </summary>
            public int _curSize;
            public int _curIndex;
            public VertexPositionColor[] _lines;
            public int[] _indices;
            private int INITIAL_SIZE = 64;
            private ILogSystem Log;

            public DrawCommandWrapper(SGraphics Graphics, EngineInstance Engine,
                ObjectHandle<Shader> primitiveShader)
            {
                Log = Engine.GetSystem<ILogSystem>();
                _lines = new VertexPositionColor[INITIAL_SIZE];
                _indices = new int[INITIAL_SIZE];
                _curSize = INITIAL_SIZE;
                _curIndex = 0;
                DrawCommand =
                    Graphics.DrawCommandPool.GetDrawCommandFromPool<DrawCommandUserIndexedPrimitives<VertexPositionColor>>();


                // Culling is disabled for this command, since its lines may lie anywhere in the
                // scene.
                DrawCommand.CanBeFrustrumCulled = false;
                DrawCommand.Setup(primitiveShader, DrawCommandBase.BlendState.Opaque, DrawCommandBase.DepthBuffer.Default,
                    Engine.RuntimeInstanceId, ulong.MaxValue);

                MaterialBlock = new MaterialPropertyBlock(Engine);
                MaterialBlock.AddMaterialProperty(new MaterialPropertyMatrix("World", Matrix.Identity));
                // The block is registered through the asset cache to obtain the handle that the
                // draw command stores.
                DrawCommand.AddMaterialPropertyBlock(Engine.GetSystem<CaldaTra.Engine.Systems.IAssetCacheSystem>().RequestHandleForAsset(MaterialBlock));
            }

            public void Reset()
            {
                // Only the write position rewinds. The arrays keep their grown capacity, and later
                // queues overwrite the old contents.
                _curIndex = 0;
            }

            private void checkSize(int toIncrease)
            {
                // Grows when the next write would reach or pass capacity, doubling once, which
                // covers the two vertices each caller asks for. Example: with capacity 64 and 62
                // written, 62 + 2 >= 64, so both arrays become 128 long and the old contents are
                // copied to the front.
                if (_curIndex + toIncrease >= _curSize)
                {
                    _curSize *= 2;
                    Log.LogVerbose("Increasing Primitive Renderer pool size to {0}", _curSize);
                    VertexPositionColor[] replace = _lines;
                    int[] index = _indices;
                    _lines = new VertexPositionColor[_curSize];
                    _indices = new int[_curSize];
                    replace.CopyTo(_lines, 0);
                    index.CopyTo(_indices, 0);
                }
            }

            public void QueueLine(Vector3 a, Vector3 b, Color color)
            {
                checkSize(2);
                _lines[_curIndex] = new VertexPositionColor(a, color);
                _lines[_curIndex + 1] = new VertexPositionColor(b, color);
                _indices[_curIndex] = _curIndex;
                _indices[_curIndex + 1] = _curIndex + 1;
                _curIndex += 2;
            }

            public void QueueLineStrip(List<Vector3> points, Color color)
            {
                // Each segment writes both of its endpoints, so inner points are stored twice. n
                // points give n - 1 lines and 2(n - 1) vertices, and fewer than 2 points queue
                // nothing.
                for (int i = 0; i < points.Count - 1; i++)
                {
                    checkSize(2);
                    _lines[_curIndex] = new VertexPositionColor(points[i], color);
                    _lines[_curIndex + 1] = new VertexPositionColor(points[i + 1], color);
                    _indices[_curIndex] = _curIndex;
                    _indices[_curIndex + 1] = _curIndex + 1;
                    _curIndex += 2;
                }
            }

            public void QueueArrow(Vector3 start, Vector3 end, float arrowheadLength,
                float arrowheadWidth, Color color)
            {
                Vector3 diff = end - start;
                diff.Normalize();
                // perp is diff turned a quarter turn in the XY plane with Z kept, so the arrowhead
                // spreads sideways within that plane.
                Vector3 perp = new Vector3(diff.Y, -diff.X, diff.Z);
                QueueLine(start, end, color);

                // Example: start (0,0,0), end (10,0,0), length 2 and width 2 give diff (1,0,0),
                // perp (0,-1,0), headBase (8,0,0), right (8,-1,0) and left (8,1,0). The three
                // lines below then outline the head as a triangle.
                Vector3 headBase = end - (diff * arrowheadLength);
                Vector3 right = headBase + (perp * arrowheadWidth * 0.5f);
                Vector3 left = headBase - (perp * arrowheadWidth * 0.5f);

                QueueLine(left, end, color);
                QueueLine(end, right, color);
                QueueLine(right, left, color);
            }

            public void QueueCircle(Vector3 center, float radius, int points, Color color)
            {
                if (points < 2)
                {
                    Log.LogError("Can't queue circle primitive with {0} points", points);
                    return;
                }

                List<Vector3> pointsList = new List<Vector3>();
                float angle = 0f;
                // Points are spaced evenly in degrees around center on the XY plane, each lifted
                // 0.01 in Z. Example: 4 points give angles 0, 90, 180 and 270.
                float step = 360f / points;
                for (int i = 0; i < points; i++)
                {
                    angle = step * i;
                    float xPosition = (radius * (float)Math.Cos(MathHelper.ToRadians(angle)));
                    float yPosition = (radius * (float)Math.Sin(MathHelper.ToRadians(angle)));
                    pointsList.Add(center + new Vector3(xPosition, yPosition, 0.01f));
                }

                // The angle-0 point is appended again so the last segment closes the loop; 4
                // points therefore queue 4 lines, or 8 vertices.
                pointsList.Add(center + new Vector3(radius, 0, 0.01f));

                for (int i = 0; i < pointsList.Count - 1; i++)
                {
                    QueueLine(pointsList[i], pointsList[i + 1], color);
                }
            }

            public void Render(SGraphics Graphics)
            {
                // _curIndex serves as the vertex count, and as a LineList it yields _curIndex / 2
                // lines.
                DrawCommand.SetUserData(_lines, _indices, _curIndex, PrimitiveType.LineList);
                Graphics.AddDrawCommand(DrawCommand);
            }
        }


        private DrawCommandWrapper primitiveCommand;
        private DrawCommandWrapper screenSpaceCommand;

        private Matrix customPerspective;
        private Matrix customView;

        private ILogSystem Log;
        private SGraphics Graphics;
        private EngineInstance Engine;
        private ObjectHandle<Shader> primitiveShader;

        /// <summary>
        /// Guards InitializeDrawCommands so the two wrappers and their pooled commands are created
        /// only once.
        /// </summary>
        private bool initialized = false;

        public PrimitiveRenderer(SGraphics Graphics, EngineInstance Engine,
            ObjectHandle<Shader> primitiveShader)
        {
            this.Log = Engine.GetSystem<ILogSystem>();
            this.Graphics = Graphics;
            this.Engine = Engine;
            this.primitiveShader = primitiveShader;
        }

        private void InitializeDrawCommands()
        {
            if (initialized)
            {
                return;
            }

            primitiveCommand = new DrawCommandWrapper(Graphics, Engine, primitiveShader);
            screenSpaceCommand = new DrawCommandWrapper(Graphics, Engine, primitiveShader);

            // The screen-space view sits at z = 5, looks down -Z and has Y up. The matching
            // projection is set on each Render because it depends on the screen size.
            customView = Matrix.CreateLookAt(new Vector3(0, 0, 5), new Vector3(0, 0, -12), Vector3.UnitY);
            screenSpaceCommand.DrawCommand.CustomViewMatrix = customView;
            screenSpaceCommand.DrawCommand.HasCustomViewAndPerspective = true;

            initialized = true;
        }

        public void Reset()
        {
            // Before the first Queue or Render the wrappers don't exist, so there is nothing to
            // rewind.
            if (!initialized)
            {
                return;
            }

            primitiveCommand.Reset();
            screenSpaceCommand.Reset();
        }

        public void QueueLine(Vector3 a, Vector3 b, Color color, bool screenSpace = false)
        {
            InitializeDrawCommands();

            DrawCommandWrapper draw = primitiveCommand;
            if (screenSpace)
            {
                draw = screenSpaceCommand;
            }

            draw.QueueLine(a, b, color);
        }

        public void QueueLineStrip(List<Vector3> points, Color color, bool screenSpace = false)
        {
            InitializeDrawCommands();

            DrawCommandWrapper draw = primitiveCommand;
            if (screenSpace)
            {
                draw = screenSpaceCommand;
            }

            draw.QueueLineStrip(points, color);
        }

        public void QueueArrow(Vector3 start, Vector3 end, float arrowheadLength,
            float arrowheadWidth,
            Color color, bool screenSpace = false)
        {
            InitializeDrawCommands();

            DrawCommandWrapper draw = primitiveCommand;
            if (screenSpace)
            {
                draw = screenSpaceCommand;
            }

            draw.QueueArrow(start, end, arrowheadLength, arrowheadWidth, color);
        }

        public void QueueCircle(Vector3 center, float radius, int points, Color color, bool screenSpace = false)
        {
            InitializeDrawCommands();

            DrawCommandWrapper draw = primitiveCommand;
            if (screenSpace)
            {
                draw = screenSpaceCommand;
            }

            draw.QueueCircle(center, radius, points, color);
        }

        public void Render(SGraphics Graphics, int screenWidth, int screenHeight)
        {
            InitializeDrawCommands();

            // Maps X from 0 to screenWidth and Y from -screenHeight up to 0, so screen-space
            // callers pass a negative Y to move down. Example: on an 800 by 600 screen, (400,
            // -300) lands at the centre.
            customPerspective = Matrix.CreateOrthographicOffCenter(0,
                screenWidth,
                -screenHeight, 0,
                0.001f, 1000.0f);

            screenSpaceCommand.DrawCommand.CustomPerspectiveMatrix = customPerspective;

            // Both wrappers submit on every Render, even when empty; the draw command itself skips
            // a zero vertex count.
            primitiveCommand.Render(Graphics);
            screenSpaceCommand.Render(Graphics);
        }
    }
}
