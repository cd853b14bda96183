/*
 * Keeps a handle to a screen manager, turns each frame's touches into UI coordinates for it, and
 * turns its output into draw commands. Update gathers the touches and passes them to the screen
 * manager before updating it, either by casting them through the camera onto the entity's plane
 * (WorldSpace) or by mapping them through the viewport (ScreenSpace). UpdateMatrices asks the
 * screen manager for draw commands and points them all at a dummy render target. It then appends
 * one pooled command that draws that target. The shader, pooled command, target id and press
 * buffers persist between frames and are released in OnEntityRemoved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.UI;
using CaldaTra.UI.UIRendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace CaldaTra.Engine.Entities
{
    /// <summary>
    /// Component that holds a collection of screens (stacked on top of each other) [0] is the lowest, and so on
    /// </summary>
    public class CUIManager : CScriptable, IRenderable
    {
        public const string PropertyNameScreenManager = "UIScreenManager";
        /// <summary>
        /// Assigned in InitializeProperties; the ScreenManager accessor reads and writes through
        /// ScreenManagerProperty, so it depends on that having run.
        /// </summary>
        private PropertyMetadata<ObjectHandle<ScreenManager>> ScreenManagerMetadata;
        private Property<ObjectHandle<ScreenManager>> ScreenManagerProperty;
        /// <summary>
        /// May be null or point at a released asset, so the methods here reach it through
        /// TryGetScreenManager.
        /// </summary>
        public ObjectHandle<ScreenManager> ScreenManager
        {
            get => ScreenManagerProperty.Value;
            set => ScreenManagerProperty.Value = value;
        }

        public const string PropertyNameRenderLocation = "CUIManager_RenderLocation";
        private PropertyMetadata<UIRenderLocation> RenderLocationMetadata;
        private Property<UIRenderLocation> RenderLocationProperty;
        public UIRenderLocation RenderLocation
        {
            get => RenderLocationProperty.Value;
            set => RenderLocationProperty.Value = value;
        }
        /// <summary>
        /// WorldSpace draws on the entity's plane with the scene camera; ScreenSpace ignores the
        /// entity transform and uses the cached orthographic view and projection.
        /// </summary>
        public enum UIRenderLocation
        {
            WorldSpace = 0,
            ScreenSpace = 1
        }

        /// <summary>
        /// Loaded lazily on the first draw calculation and disposed in OnEntityRemoved.
        /// </summary>
        private ObjectHandle<Shader> uiShader;
        /// <summary>
        /// Taken from the graphics draw command pool on the first draw calculation after it is
        /// null; RecreateRootDrawCommand and OnEntityRemoved give it back to the pool.
        /// </summary>
        private DrawCommandOtherRenderTarget otherTargetDrawCommand;
        /// <summary>
        /// Id returned by RegisterDummyRenderTarget; every UI draw command is sent to this target
        /// and otherTargetDrawCommand draws it.
        /// </summary>
        private int otherTargetId;
        private IEngineSystem engineSystem;

        //Cached values to reuse memory
        private Matrix customView;
        /// <summary>
        /// Rebuilt only when the screen manager size differs from
        /// lastCalculatedCustomPerspectiveDimensions, which starts at (0,0), so the first non-zero
        /// size triggers a build.
        /// </summary>
        private Matrix customPerspective;
        private Vector2 lastCalculatedCustomPerspectiveDimensions;
        /// <summary>
        /// Reused every input pass to avoid allocating a new list per frame.
        /// </summary>
        private List<ScreenPressIdLocation> gatheredPresses; //note this is presses relative to this manager        
        /// <summary>
        /// Keyed by touch id with every entry starting false; a repeated id in one touch collection
        /// would make Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, bool> foundDirectlyStatus;

        private List<DrawCommandBase> drawCommands;
        /// <summary>
        /// Same list instance every frame; its contents are replaced on each UpdateMatrices call.
        /// </summary>
        public List<DrawCommandBase> DrawCommands => drawCommands;
        private int numberDrawCommands;
        /// <summary>
        /// Includes the trailing otherTargetDrawCommand, and is 0 when there is no screen manager
        /// or nothing to draw.
        /// </summary>
        public int NumberDrawCommands => numberDrawCommands;

        /// <summary>
        /// Constructor without a screen manager
        /// </summary>
        /// <param name="systemProvider"></param>
        public CUIManager(ISystemProvider systemProvider) : base(systemProvider)
        {
            // No screen manager is assigned here, so Update and draw calculation return early
            // until one is set.
            drawCommands = new List<DrawCommandBase>();
            numberDrawCommands = 0;
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
            gatheredPresses = new List<ScreenPressIdLocation>();
            foundDirectlyStatus = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Generic constructor
        /// </summary>
        /// <param name="screenWidth"></param>
        /// <param name="screenHeight"></param>
        /// <param name="themeToUse"></param>    
        /// <param name="systemProvider"></param>
        public CUIManager(int screenWidth, int screenHeight, ObjectHandle<UITheme> themeToUse, ISystemProvider systemProvider) : base(systemProvider)
        {
            // The new ScreenManager is registered with the asset cache and only its handle is
            // stored.
            ScreenManager = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(new ScreenManager(screenWidth, screenHeight, themeToUse, systemProvider));
            drawCommands = new List<DrawCommandBase>();
            numberDrawCommands = 0;
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
            gatheredPresses = new List<ScreenPressIdLocation>();
            foundDirectlyStatus = new Dictionary<int, bool>();
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Defaults to null, meaning no screen manager.
            ScreenManagerMetadata = CreateProperty<ObjectHandle<ScreenManager>>(PropertyNameScreenManager, "category", "description", true, "Template", null);
            ScreenManagerProperty = GetProperty(ScreenManagerMetadata);
            // Defaults to ScreenSpace.
            RenderLocationMetadata = CreateProperty(PropertyNameRenderLocation, "category", "description", true, UIRenderLocation.ScreenSpace);
            RenderLocationProperty = GetProperty(RenderLocationMetadata);
        }

        public override void OnEntityRemoved()
        {
            base.OnEntityRemoved();

            if (TryGetScreenManager(out ScreenManager existingManager))
            {
                // Screens are removed before the shader and draw command are released.
                existingManager.RemoveScreens();
            }

            if(uiShader != null)
            {
                uiShader.DisposeHandle();
            }            

            // The pooled command is cleared before it goes back to the pool, so the next user gets
            // it without this UI's state.
            var drawCommandPool = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool();
            numberDrawCommands = 0;
            drawCommands.Clear();
            if (otherTargetDrawCommand != null)
            {
                otherTargetDrawCommand.Clear();
                drawCommandPool.ReturnDrawCommandToPool(otherTargetDrawCommand);
                otherTargetDrawCommand = null;
            }
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="time"></param>
        public override void Update(GameTime time)
        {
            base.Update(time);
            if (!TryGetScreenManager(out ScreenManager screenManager))
            {
                return;
            }

            // Input is handed over before screenManager.Update, so the update sees this frame's
            // presses.
            HandInputToScreenManager(time, screenManager);
            screenManager.Update(time);
        }

        /// <summary>
        /// Fits the UI aspect ratio inside the back buffer. Example: UI 1280x720 (aspect about
        /// 1.778) on 1920x1200 (1.6) takes the letterbox branch: width 1920, height
        /// (int)(1920/1.778)=1080, y offset (1200-1080)/2=60.
        /// </summary>
        private Rectangle CalculateAspectCorrectedViewport(int backBufferWidth, int backBufferHeight)
        {
            if (!TryGetScreenManager(out var screenManager))
            {
                // Without a screen manager the whole back buffer is used, with each side at least
                // 1 pixel.
                return new Rectangle(0, 0, Math.Max(1, backBufferWidth), Math.Max(1, backBufferHeight));
            }

            float uiAspect = (float)screenManager.Width / screenManager.Height;
            float screenAspect = (float)backBufferWidth / (float)backBufferHeight;

            int vpWidth, vpHeight, vpX, vpY;
            if (screenAspect > uiAspect)
            {
                // Pillarboxing (Black bars on left and right)
                vpHeight = backBufferHeight;
                vpWidth = (int)(backBufferHeight * uiAspect);
                vpX = (backBufferWidth - vpWidth) / 2;
                vpY = 0;
            }
            else
            {
                // Letterboxing (Black bars on top and bottom)
                vpWidth = backBufferWidth;
                vpHeight = (int)(backBufferWidth / uiAspect);
                vpX = 0;
                vpY = (backBufferHeight - vpHeight) / 2;
            }

            return new Rectangle(vpX, vpY, vpWidth, vpHeight);
        }

        private void HandInputToScreenManager(GameTime time, ScreenManager screenManager)
        {
            var inputSystem = systemProvider.GetSystem<IInputSystem>();

            // Touches are read even when the camera check below then cancels the pass.
            TouchCollection ts = inputSystem.Mapping.DefaultAllScreen.AllTouches();

            if (engineSystem.Engine.Camera == null && RenderLocation == UIRenderLocation.WorldSpace)
            {
                return; //if there is no camera and we are relying on the 3d dimensions, cancel
            }

            // The buffers are fields, so they are emptied here before refilling; earlier presses
            // would otherwise be handed in again.
            gatheredPresses.Clear();
            foundDirectlyStatus.Clear();

            // The inverse world matrix takes world-space points into this entity's local space, so
            // the UI plane can be treated as local XY.
            Matrix worldTransform = EntityHandle.Ref.Transform.Ref.WorldInverseTransformation;
            if (RenderLocation == UIRenderLocation.WorldSpace)
            {
                foreach (var t in ts)
                {
                    // This chunk of code just raycasts into the UI world plane by producing a world inverse matrix
                    // And we have to account for whatever the current entity's transformation matrix is

                    var pressLocation = t.Position;

                    // Touch position is converted to homogeneous screen coordinates, projected
                    // into the world at depth 0.1 through the camera, then brought into
                    // entity-local space.
                    var screenSpacePressPosition = MouseObject.MousePositionToHomogenousScreenPosition(pressLocation, engineSystem.Engine);
                    var somewhatTransformedProjection = engineSystem.Engine.Camera.ScreenToWorldSpace(screenSpacePressPosition, 0.1f);
                    var cursorInWorldSpace = Vector3.Transform(somewhatTransformedProjection, worldTransform);

                    // fully transform it to relate to this ui entity's transformation matrix
                    cursorInWorldSpace.Z = 0;
                    cursorInWorldSpace.Y = cursorInWorldSpace.Y * -1;
                    var cursorInWorldSpaceLocal = new Vector2(cursorInWorldSpace.X, cursorInWorldSpace.Y);

                    // Both locations carry the same local value.
                    var screenPress = new ScreenPressIdLocation()
                    {
                        PressId = t.Id,
                        ScreenPressLocation = cursorInWorldSpaceLocal,
                        RelativeToUIPressLocation = cursorInWorldSpaceLocal
                    };

                    gatheredPresses.Add(screenPress);
                    foundDirectlyStatus.Add(screenPress.PressId, false);
                }
            }
            else if(RenderLocation == UIRenderLocation.ScreenSpace)
            {
                // Viewport whose rectangle the touch is mapped through; see
                // GetScreenSpaceInputViewport.
                Viewport inputViewport = GetScreenSpaceInputViewport();
                Vector2 uiSize = new Vector2(screenManager.Width, screenManager.Height);

                foreach (var t in ts)
                {
                    Vector2 uiPressLocation = ConvertScreenSpaceTouchToUIPosition(t.Position, inputViewport, screenManager);
                    // Keeps each press within 0..Width and 0..Height of the UI.
                    uiPressLocation.X = MathHelper.Clamp(uiPressLocation.X, 0f, uiSize.X);
                    uiPressLocation.Y = MathHelper.Clamp(uiPressLocation.Y, 0f, uiSize.Y);

                    var screenPress = new ScreenPressIdLocation()
                    {
                        PressId = t.Id,
                        ScreenPressLocation = uiPressLocation,
                        RelativeToUIPressLocation = uiPressLocation
                    };

                    gatheredPresses.Add(screenPress);
                    foundDirectlyStatus.Add(screenPress.PressId, false);                    
                }
            }
            else
            {
                // Reached only if RenderLocation holds a value outside the two defined members.
                throw new NotImplementedException($"Render location of type {RenderLocation}");
            }

            // The screen manager receives the presses together with the per-id status map, all
            // entries set to false.
            screenManager.HandleInput(time, gatheredPresses, foundDirectlyStatus);
        }

        /// <summary>
        /// Get Viewport
        /// </summary>
        /// <returns></returns>
        private Viewport GetScreenSpaceInputViewport()
        {
            // Falls back to the graphics device viewport when the engine reports a zero or
            // negative screen size.
            Viewport fallbackViewport = systemProvider.GetSystem<IGraphicsSystem>().Graphics.Viewport;

            int backBufferWidth = engineSystem.Engine.ScreenWidth;
            int backBufferHeight = engineSystem.Engine.ScreenHeight;

            if (backBufferWidth <= 0 || backBufferHeight <= 0)
            {
                return fallbackViewport;
            }

            // When the device viewport exactly covers the back buffer from the origin, an equal
            // viewport is built from the engine size. Any other viewport, such as
            // (240,0,1440,1080), is returned unchanged and touches are mapped within it.
            bool viewportLooksDefault = fallbackViewport.X == 0 &&
                                        fallbackViewport.Y == 0 &&
                                        fallbackViewport.Width == backBufferWidth &&
                                        fallbackViewport.Height == backBufferHeight;

            if (!viewportLooksDefault)
            {
                return fallbackViewport;
            }

            return new Viewport(0, 0, Math.Max(1, backBufferWidth), Math.Max(1, backBufferHeight));
        }

        private Vector2 ConvertScreenSpaceTouchToUIPosition(Vector2 screenPos, Viewport screenSpaceViewport, ScreenManager screenManager)
        {
            // A zero-sized viewport would divide by zero, so every press maps to the UI origin
            // instead.
            if (screenSpaceViewport.Width <= 0 || screenSpaceViewport.Height <= 0)
            {
                return Vector2.Zero;
            }

            // 1. Convert from screen space to 0..1 normalized ratio within the viewport
            float normalizedRatioX = (screenPos.X - screenSpaceViewport.X) / (screenSpaceViewport.Width);
            float normalizedRatioY = (screenPos.Y - screenSpaceViewport.Y) / (screenSpaceViewport.Height);

            // Clamp to ensure presses directly outside of the viewport black bars don't register inside the UI.
            normalizedRatioX = MathHelper.Clamp(normalizedRatioX, 0f, 1f);
            normalizedRatioY = MathHelper.Clamp(normalizedRatioY, 0f, 1f);

            // 2. Scale it up by the UI resolution to get back to UI local coordinates (e.g. 1280x720 space)
            return new Vector2(normalizedRatioX * screenManager.Width, normalizedRatioY * screenManager.Height);
        }

        #region IRenderable

        public void UpdateMatrices(Matrix WorldTransform, GameTime gameTime)
        {
            // All draw command work happens here, once per call.
            calculateDrawCommands(WorldTransform, gameTime);
        }

        /// <summary>
        /// Recreate root draw command - useful after a blit to a new render target when auto reset isn't being used and the old target draw command is no longer valid
        /// </summary>
        public void RecreateRootDrawCommand()
        {
            // The next draw calculation sees null, takes a fresh command from the pool and
            // registers a new dummy render target.
            if (otherTargetDrawCommand != null)
            {
                // Now return it
                systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool().ReturnDrawCommandToPool<DrawCommandOtherRenderTarget>(otherTargetDrawCommand);
                otherTargetDrawCommand = null;
            }
        }

        /// <summary>
        /// calculates draw commands
        /// </summary>
        /// <param name="gameTime"></param>
        private void calculateDrawCommands(Matrix world, GameTime gameTime)
        {
            // Emptied before any early return, so a missing screen manager leaves no commands
            // behind.
            drawCommands.Clear();
            
            if (uiShader == null)
            {
                // Fetched by fixed asset id from the asset cache, once per component lifetime.
                uiShader = systemProvider.GetSystem<IAssetCacheSystem>().LoadObject<Shader>(0x0002);
            }

            if (!TryGetScreenManager(out ScreenManager screenManager))
            {
                numberDrawCommands = 0;
                return;
            }

            Matrix worldToUse = world;
            if(RenderLocation == UIRenderLocation.ScreenSpace)
            {
                // Screen-space UI ignores the entity's world transform.
                worldToUse = Matrix.Identity;
            }
            
            DrawCommands.Clear();
            // The screen manager fills drawCommands in place through the ref parameter.
            screenManager.CalculateTextureRenderQuads(worldToUse, gameTime, ref drawCommands);

            // We create a draw command for the screen that draws the entire thing to another target
            if (otherTargetDrawCommand == null)
            {
                // A new dummy target is registered each time the root command is recreated.
                otherTargetId = systemProvider.GetSystem<IGraphicsSystem>().RegisterDummyRenderTarget();
                otherTargetDrawCommand = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool().GetDrawCommandFromPool<DrawCommandOtherRenderTarget>();

                otherTargetDrawCommand.Setup(
                    uiShader,
                    DrawCommandBase.BlendState.AlphaBlend,
                    DrawCommandBase.DepthBuffer.DepthRead,
                    engineSystem.Engine.RuntimeInstanceId,
                    SerializedAssetId);
            }
            
            // Reassigned every frame so the command follows the current otherTargetId.
            otherTargetDrawCommand.RenderTargetToDraw = otherTargetId;

            if(RenderLocation == UIRenderLocation.ScreenSpace)
            {
                CalculateCustomPerspectives(screenManager);
                
                otherTargetDrawCommand.CanBeFrustrumCulled = false;
                for(int i = 0; i < drawCommands.Count; i++)
                {
                    drawCommands[i].RenderTargetId = otherTargetId;
                    // Screen-space commands use viewport layer 127, skip frustum culling and carry
                    // the cached orthographic matrices; the world-space branch below resets these
                    // to layer 0, culling and identity matrices.
                    drawCommands[i].ViewportLayer = 127;
                    drawCommands[i].CanBeFrustrumCulled = false;
                    drawCommands[i].HasCustomViewAndPerspective = true;
                    drawCommands[i].CustomViewMatrix = customView;
                    drawCommands[i].CustomPerspectiveMatrix = customPerspective;
                }
            }
            else {
                otherTargetDrawCommand.CanBeFrustrumCulled = true;
                for(int i = 0; i < drawCommands.Count; i++)
                {
                    drawCommands[i].RenderTargetId = otherTargetId;
                    drawCommands[i].ViewportLayer = 0;
                    drawCommands[i].CanBeFrustrumCulled = true;
                    drawCommands[i].HasCustomViewAndPerspective = false;
                    drawCommands[i].CustomViewMatrix = Matrix.Identity;
                    drawCommands[i].CustomPerspectiveMatrix = Matrix.Identity;
                }
            }

            // The target-drawing command is appended last and only when there is UI content, so an
            // empty UI yields zero commands.
            if (DrawCommands.Count > 0)
            {
                DrawCommands.Add(otherTargetDrawCommand);
            }
            numberDrawCommands = DrawCommands.Count;
        }

        private void CalculateCustomPerspectives(ScreenManager screenManager)
        {
            Vector2 currentDimensions = new Vector2(screenManager.Width, screenManager.Height);
            if(currentDimensions != lastCalculatedCustomPerspectiveDimensions)
            {
                lastCalculatedCustomPerspectiveDimensions = currentDimensions;
                // Maps x from 0 to Width and y from -Height to 0, with the camera at z=5 looking
                // toward -Z; for 1280x720 that spans x 0..1280 and y -720..0.
                customPerspective = Matrix.CreateOrthographicOffCenter(0, screenManager.Width, -screenManager.Height, 0, 0.001f, 1000.0f);
                customView = Matrix.CreateLookAt(
                    new Vector3(0f, 0f, 5f),
                    new Vector3(0f, 0f, -12f),
                    Vector3.UnitY);
            }
        }

        #endregion
        private bool TryGetScreenManager(out ScreenManager screenManager)
        {
            screenManager = null;
            ObjectHandle<ScreenManager> managerHandle = ScreenManager;
            // Fails on a null handle, an invalid reference or a null base reference, leaving
            // screenManager null.
            if (managerHandle == null || !managerHandle.ReferenceIsValid || managerHandle.BaseRef == null)
            {
                return false;
            }

            screenManager = managerHandle.Ref;
            return screenManager != null;
        }
    }
}
