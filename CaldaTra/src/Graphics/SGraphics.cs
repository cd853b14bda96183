using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Lights;
using CaldaTra.Engine.Systems;
using CaldaTra.Performance;

namespace CaldaTra.Graphics
{
    /// <summary>
    /// The engine's graphics system: wraps the GraphicsDevice, collects each frame's draw commands
    /// per render target and draws them, sorted by their material sort key, with the camera of
    /// their target. Render target 0 is the back buffer.
    /// </summary>
    /// <remarks>
    /// A registered render target is drawn into its own texture before the back buffer, so a
    /// widget showing that texture sees this frame's picture. A dummy render target has no surface:
    /// its commands are drawn wherever a <see cref="DrawCommandOtherRenderTarget"/> naming it is
    /// reached, onto the surface being drawn at that moment.
    /// </remarks>
    public class SGraphics : IGraphicsSystem
    {
        /// <summary>
        /// Built sampler states per device and key. A SamplerState is bound to the first device
        /// that uses it, so each device gets its own set; equal keys share one state.
        /// </summary>
        private static readonly Dictionary<GraphicsDevice, Dictionary<TextureSamplerKey, SamplerState>> samplerStates = new Dictionary<GraphicsDevice, Dictionary<TextureSamplerKey, SamplerState>>();

        private const ulong PrimitiveShaderId = 1;
        private const ulong TextShaderId = 2;
        private const string ScreenTextFontSpecialName = "DefaultFont";

        private EngineInstance engine;
        private IGraphicsPerfSystem graphicsPerf;

        /// <summary>
        /// Registered targets by id; a dummy target is stored with a null surface.
        /// </summary>
        private Dictionary<int, RenderTarget2D> renderTargets;
        private int lastRenderTargetId;
        private List<SDirectionalLight> sceneDirectionalLights;
        /// <summary>
        /// The shader of the last drawn command, to count shader swaps.
        /// </summary>
        private Shader lastShader;

        private RasterizerState rasterizerState;
        private RasterizerState scissorRasterizerState;

        public GraphicsDevice Graphics { get; private set; }
        public DrawCommandPool DrawCommandPool { get; private set; }
        public Dictionary<int, List<DrawCommandBase>> AllDrawCommands { get; private set; }
        public Dictionary<int, CameraBase> RenderTargetToCameras { get; private set; }

        /// <summary>
        /// Debug lines of the frame, in world space or screen space.
        /// </summary>
        public PrimitiveRenderer PrimitiveDraw { get; private set; }

        /// <summary>
        /// Text drawn straight onto the screen, such as the FPS counter.
        /// </summary>
        public ScreenTextRenderer ScreenTextRenderer { get; private set; }

        public SGraphics(EngineInstance engine, GraphicsDevice graphics)
        {
            this.engine = engine;
            Graphics = graphics;
            DrawCommandPool = new DrawCommandPool(engine);
            renderTargets = new Dictionary<int, RenderTarget2D>();
            AllDrawCommands = new Dictionary<int, List<DrawCommandBase>>();
            AllDrawCommands[0] = new List<DrawCommandBase>();
            RenderTargetToCameras = new Dictionary<int, CameraBase>();
            sceneDirectionalLights = new List<SDirectionalLight>();

            // Culling stays off: mirrored sprites and text reverse their winding.
            rasterizerState = new RasterizerState() { CullMode = CullMode.None };
            scissorRasterizerState = new RasterizerState() { CullMode = CullMode.None, ScissorTestEnable = true };
        }

        public void Initialize(ISystemProvider provider)
        {
            graphicsPerf = provider.GetSystem<IGraphicsPerfSystem>();
        }

        /// <summary>
        /// The built-in shaders exist once the asset cache has post-initialized, which happens
        /// before this system in the engine's list.
        /// </summary>
        public void PostInitialize(ISystemProvider provider)
        {
            IAssetCacheSystem assetCache = provider.GetSystem<IAssetCacheSystem>();
            PrimitiveDraw = new PrimitiveRenderer(this, engine, assetCache.LoadObject<Shader>(PrimitiveShaderId));
            ScreenTextRenderer = new ScreenTextRenderer(this, engine, assetCache.LoadObject<Shader>(TextShaderId), ScreenTextFontSpecialName);
        }

        /// <summary>
        /// Returns the shared sampler state for the key, building it on first use for this device.
        /// </summary>
        public static SamplerState GetSamplerState(TextureSamplerKey key, GraphicsDevice graphics)
        {
            lock (samplerStates)
            {
                if (!samplerStates.TryGetValue(graphics, out Dictionary<TextureSamplerKey, SamplerState> deviceStates))
                {
                    deviceStates = new Dictionary<TextureSamplerKey, SamplerState>();
                    samplerStates.Add(graphics, deviceStates);
                }

                if (!deviceStates.TryGetValue(key, out SamplerState state))
                {
                    state = new SamplerState()
                    {
                        Filter = key.Filter,
                        AddressU = key.AddressU,
                        AddressV = key.AddressV,
                        AddressW = key.AddressW
                    };
                    deviceStates.Add(key, state);
                }

                return state;
            }
        }

        public int RegisterRenderTarget(RenderTarget2D renderTarget)
        {
            int id = ++lastRenderTargetId;
            renderTargets[id] = renderTarget;
            AllDrawCommands[id] = new List<DrawCommandBase>();
            return id;
        }

        public int RegisterDummyRenderTarget()
        {
            return RegisterRenderTarget(null);
        }

        public void UnregisterRenderTarget(int renderTargetId)
        {
            renderTargets.Remove(renderTargetId);
            AllDrawCommands.Remove(renderTargetId);
            RenderTargetToCameras.Remove(renderTargetId);
        }

        public DrawCommandPool GetDrawCommandPool()
        {
            return DrawCommandPool;
        }

        /// <summary>
        /// Queues the command for this frame on the render target it names.
        /// </summary>
        public void AddDrawCommand(DrawCommandBase Command)
        {
            AddDrawCommand(Command, Command.RenderTargetId);
        }

        /// <summary>
        /// Queues the command for this frame on the given render target, whatever target the
        /// command names.
        /// </summary>
        public void AddDrawCommand(DrawCommandBase Command, int renderTargetId)
        {
            if (!AllDrawCommands.TryGetValue(renderTargetId, out List<DrawCommandBase> commands))
            {
                commands = new List<DrawCommandBase>();
                AllDrawCommands[renderTargetId] = commands;
            }
            commands.Add(Command);
        }

        /// <summary>
        /// The lights of the scene; each drawn shader gets the first one before the command's own
        /// lights are applied.
        /// </summary>
        public void SetDirectionalLights(List<SDirectionalLight> directionalLights)
        {
            sceneDirectionalLights = directionalLights;
        }

        /// <summary>
        /// Starts a frame: the commands queued last frame are dropped. The commands belong to their
        /// components, which return them to the pool themselves.
        /// </summary>
        public void PreRender()
        {
            foreach (List<DrawCommandBase> commands in AllDrawCommands.Values)
            {
                commands.Clear();
            }
        }

        /// <summary>
        /// Draws the frame: every registered render target into its texture, then target 0 onto the
        /// back buffer.
        /// </summary>
        public void Render(GameTime gameTime)
        {
            graphicsPerf.StartRenderFrame();

            foreach (KeyValuePair<int, RenderTarget2D> target in renderTargets.ToList())
            {
                if (target.Value != null && AllDrawCommands.TryGetValue(target.Key, out List<DrawCommandBase> commands) && commands.Count > 0)
                {
                    SetRenderTarget(target.Value);
                    RenderTargetCommands(target.Key, null, new HashSet<int>());
                }
            }

            SetRenderTarget(null);
            RenderTargetCommands(0, null, new HashSet<int>());

            graphicsPerf.StopRenderFrame(gameTime);
        }

        private void SetRenderTarget(RenderTarget2D target)
        {
            RenderTargetBinding[] current = Graphics.GetRenderTargets();
            Texture previous = current.Length > 0 ? current[0].RenderTarget : null;
            if (previous != target)
            {
                graphicsPerf.RegisterRenderTargetSwap(new GraphicsPerfRenderTargetSwap(previous, target));
            }
            Graphics.SetRenderTarget(target);
        }

        /// <summary>
        /// Draws one target's commands onto the current surface. The target's own camera is used,
        /// or the enclosing target's when it has none. A target already being drawn further up is
        /// skipped, so targets naming each other cannot recurse forever.
        /// </summary>
        private void RenderTargetCommands(int renderTargetId, CameraBase enclosingCamera, HashSet<int> targetsBeingDrawn)
        {
            if (!AllDrawCommands.TryGetValue(renderTargetId, out List<DrawCommandBase> commands) || !targetsBeingDrawn.Add(renderTargetId))
            {
                return;
            }

            if (!RenderTargetToCameras.TryGetValue(renderTargetId, out CameraBase camera) || camera == null)
            {
                camera = enclosingCamera;
            }

            graphicsPerf.RegisterRenderToTargetDrawCommands(new GraphicsPerfRenderToTargetDrawCommands(renderTargetId, commands.Count));

            // Commands placed in the world get their distance along the view as depth; the others
            // (clears, screen batches) keep theirs, so a clear sorts ahead of what it clears for.
            for (int i = 0; i < commands.Count; i++)
            {
                DrawCommandBase command = commands[i];
                if (command.CanBeFrustrumCulled)
                {
                    GetMatrices(command, camera, out Matrix view, out Matrix projection);
                    command.Depth = -Vector3.Transform(command.Position, view).Z;
                }
                command.constructMaterialSort();
            }

            // OrderBy is stable, so commands with equal keys keep the order they were queued in.
            List<DrawCommandBase> sorted = commands.OrderBy(c => c.MaterialSort).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                if (sorted[i] is DrawCommandOtherRenderTarget otherTarget)
                {
                    RenderTargetCommands(otherTarget.RenderTargetToDraw, camera, targetsBeingDrawn);
                }
                else
                {
                    RenderCommand(sorted[i], camera);
                }
            }

            targetsBeingDrawn.Remove(renderTargetId);
        }

        private static void GetMatrices(DrawCommandBase command, CameraBase camera, out Matrix view, out Matrix projection)
        {
            if (command.HasCustomViewAndPerspective)
            {
                view = command.CustomViewMatrix;
                projection = command.CustomPerspectiveMatrix;
            }
            else if (camera != null)
            {
                view = camera.ViewMatrix;
                projection = camera.ProjectionMatrix;
            }
            else
            {
                view = Matrix.Identity;
                projection = Matrix.Identity;
            }
        }

        private void RenderCommand(DrawCommandBase command, CameraBase camera)
        {
            GetMatrices(command, camera, out Matrix view, out Matrix projection);

            BlendState blendState = command.AlphaState.GetBlendState();
            if (Graphics.BlendState != blendState)
            {
                graphicsPerf.RegisterAlphaBlendSwap(new GraphicsPerfAlphaBlendSwap(Graphics.BlendState, blendState));
                Graphics.BlendState = blendState;
            }

            DepthStencilState depthState = command.DepthBufferState.GetDepthState();
            if (Graphics.DepthStencilState != depthState)
            {
                graphicsPerf.RegisterDepthStateSwap(new GraphicsPerfDepthBufferStateSwap(Graphics.DepthStencilState, depthState));
                Graphics.DepthStencilState = depthState;
            }

            if (command.UseScissor)
            {
                Graphics.ScissorRectangle = ScissorRectangle(command, view, projection);
                Graphics.RasterizerState = scissorRasterizerState;
            }
            else
            {
                Graphics.RasterizerState = rasterizerState;
            }

            Shader shader = (command.ShaderToUse != null && command.ShaderToUse.ReferenceIsValid) ? command.ShaderToUse.Ref : null;
            if (shader != null)
            {
                if (shader != lastShader)
                {
                    graphicsPerf.RegisterShaderSwap(new GraphicsPerfShaderSwap(lastShader, shader));
                    lastShader = shader;
                }
                shader.SetValue("View", view);
                shader.SetValue("Projection", projection);
                if (sceneDirectionalLights.Count > 0)
                {
                    shader.ApplyDirectionalLight(sceneDirectionalLights[0], 0);
                }
            }

            Texture2D previousTexture = Graphics.Textures[0] as Texture2D;
            command.Render(Graphics);
            Texture2D newTexture = Graphics.Textures[0] as Texture2D;
            if (previousTexture != newTexture)
            {
                graphicsPerf.RegisterTextureSwap(new GraphicsPerfTextureSwap(previousTexture, newTexture));
            }
        }

        /// <summary>
        /// Projects the command's two world-space scissor corners onto the viewport and keeps the
        /// part of the rectangle they span that lies on the surface.
        /// </summary>
        private Rectangle ScissorRectangle(DrawCommandBase command, Matrix view, Matrix projection)
        {
            Viewport viewport = Graphics.Viewport;
            Vector4 a = command.ScissorRectangleWorldTopLeft;
            Vector4 b = command.ScissorRectangleWorldBottomRight;
            Vector3 screenA = viewport.Project(new Vector3(a.X, a.Y, a.Z), projection, view, Matrix.Identity);
            Vector3 screenB = viewport.Project(new Vector3(b.X, b.Y, b.Z), projection, view, Matrix.Identity);

            int left = (int)System.Math.Floor(System.Math.Min(screenA.X, screenB.X));
            int top = (int)System.Math.Floor(System.Math.Min(screenA.Y, screenB.Y));
            int right = (int)System.Math.Ceiling(System.Math.Max(screenA.X, screenB.X));
            int bottom = (int)System.Math.Ceiling(System.Math.Max(screenA.Y, screenB.Y));

            return Rectangle.Intersect(new Rectangle(left, top, right - left, bottom - top), viewport.Bounds);
        }
    }
}
