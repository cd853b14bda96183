/*
 * Draws a texture as a UI control, built from one textured quad that is rebuilt only when
 * something marks it dirty. Five bindable properties (image, fill mode, source rectangle, blend
 * state and tint) are registered in InitializeProperties, and each change sets a dirty flag. The
 * render pass then takes a pooled draw command, fits the quad inside the control by the chosen
 * aspect-ratio mode, maps the source rectangle to UVs and queues the command each frame while the
 * control is visible. Unloading unhooks the events and returns the draw command to the pool.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
namespace CaldaTra.UI.Widgets
{
    /// <summary>
    /// The quad's vertices are in control-local space, so moving the control only changes the World
    /// matrix set each frame and needs no rebuild.
    /// </summary>
    public class ImagePanel : UIControl
    {
        //Control Properties
        public ObjectHandle<STexture> Image
        {
            get
            {
                return ImageProperty.Value;
            }
            // The setter never stores the caller's handle. It asks the asset cache for a new
            // instance, so the control owns its own handle. It uses the handle's origin provider
            // when the reference resolves and this control's provider otherwise. Null is stored as
            // is. The old handle is disposed only if it was a local value, and only after the new
            // value is in place.
            set
            {
                ObjectHandle<STexture> valCopy = null;
                if (ImageProperty.ValueSourceType == Property.ValueSource.Local)
                {
                    valCopy = ImageProperty.Value;
                }

                if (value != null)
                {
                    if (value.ReferenceIsValid)
                    {
                        ImageProperty.Value = value.Ref.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<STexture>(value);
                    }
                    else
                    {
                        //Copy the handle with a new instance
                        ImageProperty.Value = systemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<STexture>(value);
                    }
                }
                else
                {
                    ImageProperty.Value = value;
                }

                //Dispose
                if (valCopy != null)
                {
                    valCopy.DisposeHandle();
                }
            }
        }
        /// <summary>
        /// Selects how the quad is fitted inside the control. The default is FillKeepRatio, and a
        /// change rebuilds the quad.
        /// </summary>
        public AspectRatioFillOptions ImageFillOptions
        {
            get
            {
                return ImageFillOptionsProperty.Value;
            }
            set
            {
                ImageFillOptionsProperty.Value = value;
            }
        }
        /// <summary>
        /// Gives the region of the texture to show, in texel units. It is divided by the image size
        /// to get UVs.
        /// </summary>
        public Rectangle ImageSource
        {
            get
            {
                return ImageSourceProperty.Value;
            }
            set
            {
                ImageSourceProperty.Value = value;
            }
        }
        /// <summary>
        /// Passed to the draw command's Setup on each rebuild, so a change takes effect through the
        /// redraw flag.
        /// </summary>
        public DrawCommandBase.BlendState BlendState
        {
            get
            {
                return BlendStateProperty.Value;
            }
            set
            {
                BlendStateProperty.Value = value;
            }
        }
        /// <summary>
        /// Tints the image through the shader's DiffuseColor, since each vertex colour is fixed to
        /// white.
        /// </summary>
        public Color ImageColor
        {
            get
            {
                return ImageColorProperty.Value;
            }
            set
            {
                ImageColorProperty.Value = value;
            }
        }

        //Properties
        public const string PropertyNameImage = "UIImagePanelImage";
        /// <summary>
        /// Every metadata field is paired with the property instance that GetProperty returns for
        /// it. Both are only set after InitializeProperties has run.
        /// </summary>
        private PropertyMetadata<ObjectHandle<STexture>> ImageMetadata;
        private Property<ObjectHandle<STexture>> ImageProperty;

        public const string PropertyNameImageFillOptions = "UIImagePanelFillOptions";
        private PropertyMetadata<AspectRatioFillOptions> ImageFillOptionsMetadata;
        private Property<AspectRatioFillOptions> ImageFillOptionsProperty;

        public const string PropertyNameImageSource = "UIImageSource";
        private PropertyMetadata<Rectangle> ImageSourceMetadata;
        private Property<Rectangle> ImageSourceProperty;

        public const string PropertyNameBlendState = "UIImagePanelBlendState";
        private PropertyMetadata<DrawCommandBase.BlendState> BlendStateMetaData;
        private Property<DrawCommandBase.BlendState> BlendStateProperty;

        public const string PropertyNameImageColor = "UIImageColor";
        private PropertyMetadata<Color> ImageColorMetadata;
        private Property<Color> ImageColorProperty;

        //Graphics Data
        private DrawCommandIndexedPrimitives imageDraw;
        /// <summary>
        /// Loaded on the first render and then reused for every rebuild.
        /// </summary>
        private ObjectHandle<Shader> imageShader;
        /// <summary>
        /// Set by any of the five property change events and by first-time draw creation. It is
        /// cleared only after a full rebuild, so it stays set while the image is null or
        /// unresolved.
        /// </summary>
        private bool recalculateDraw;

        //Engine Data
        private IEngineSystem engineSystem;

        /// <summary>
        /// Creates a panel with no image. Nothing is drawn until Image is set to a handle that
        /// resolves.
        /// </summary>
        public ImagePanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            this.UIStyleType = 12;
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
        }
        /// <summary>
        /// The image must be non-null and resolvable, because its size is read at once to make the
        /// source rectangle cover the whole texture.
        /// </summary>
        public ImagePanel(ObjectHandle<STexture> image, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.UIStyleType = 12;
            this.Image = image;
            this.ImageSource = new Rectangle(0, 0, this.Image.Ref.Width, this.Image.Ref.Height);
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
        }
        /// <summary>
        /// Uses the caller's source rectangle as given, so only part of the texture can be shown.
        /// </summary>
        public ImagePanel(ObjectHandle<STexture> image, Rectangle imageSource, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.UIStyleType = 12;
            this.Image = image;
            this.ImageSource = imageSource;
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
        }

        /// <summary>
        /// Registers each property with its default value and subscribes the shared redraw handler.
        /// HandleAssetUnloaded removes these same five subscriptions.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            this.ImageMetadata = this.CreateProperty<ObjectHandle<STexture>>(PropertyNameImage, "category", "description", true, "Template", null);
            this.ImageProperty = this.GetProperty<ObjectHandle<STexture>>(ImageMetadata, false);

            // If ImageSource is left at its Rectangle.Empty default, every UV works out to zero.
            this.ImageFillOptionsMetadata = this.CreateProperty<AspectRatioFillOptions>(PropertyNameImageFillOptions, "category", "description", true, "Template", AspectRatioFillOptions.FillKeepRatio);
            this.ImageFillOptionsProperty = this.GetProperty<AspectRatioFillOptions>(ImageFillOptionsMetadata, false);

            this.ImageSourceMetadata = this.CreateProperty<Rectangle>(PropertyNameImageSource, "category", "description", true, "Template", Rectangle.Empty);
            this.ImageSourceProperty = this.GetProperty<Rectangle>(ImageSourceMetadata, false);

            this.BlendStateMetaData = this.CreateProperty<DrawCommandBase.BlendState>(PropertyNameBlendState, "category", "description", true, "Template", DrawCommandBase.BlendState.AlphaBlend);
            this.BlendStateProperty = this.GetProperty<DrawCommandBase.BlendState>(BlendStateMetaData, false);

            this.ImageColorMetadata = this.CreateProperty<Color>(PropertyNameImageColor, "category", "description", true, "Template", Color.White);
            this.ImageColorProperty = this.GetProperty<Color>(ImageColorMetadata, false);

            //Property Events
            this.ImageProperty.BasePropertyChanged += RedrawProperty_BasePropertyChanged;
            this.ImageFillOptionsProperty.BasePropertyChanged += RedrawProperty_BasePropertyChanged;
            this.ImageSourceProperty.BasePropertyChanged += RedrawProperty_BasePropertyChanged;
            this.ImageColorProperty.BasePropertyChanged += RedrawProperty_BasePropertyChanged;
            this.BlendStateProperty.BasePropertyChanged += RedrawProperty_BasePropertyChanged;
        }

        /// <summary>
        /// Mirrors InitializeProperties by detaching all five handlers, then releases the draw
        /// command.
        /// </summary>
        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();

            //Remove events
            this.ImageProperty.BasePropertyChanged -= RedrawProperty_BasePropertyChanged;
            this.ImageFillOptionsProperty.BasePropertyChanged -= RedrawProperty_BasePropertyChanged;
            this.ImageSourceProperty.BasePropertyChanged -= RedrawProperty_BasePropertyChanged;
            this.ImageColorProperty.BasePropertyChanged -= RedrawProperty_BasePropertyChanged;
            this.BlendStateProperty.BasePropertyChanged -= RedrawProperty_BasePropertyChanged;

            //Return Draw
            if (this.imageDraw != null)
            {
                // Buffers are freed before the command goes back to the pool. The field is nulled
                // so the next render fetches a fresh command and rebuilds it.
                this.imageDraw.DisposeBuffers();
                var drawPool = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool();
                drawPool.ReturnDrawCommandToPool(this.imageDraw);
                this.imageDraw = null;
            }
        }

        /// <summary>
        /// Reports only what the base control owns. Neither the image handle nor the shader handle
        /// is added here.
        /// </summary>
        public override void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            base.RetrieveAllHandles(allHandlesOwned);
        }

        /// <summary>
        /// Only marks the quad dirty; the actual rebuild is deferred to the next render pass.
        /// </summary>
        private void RedrawProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.recalculateDraw = true;
        }

        /// <summary>
        /// Runs the base control's pass first, so its commands and depth slots come before the
        /// image's.
        /// </summary>
        protected override void HandleCalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            base.HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);

            //Force display as default shader
            if (this.imageShader == null)
            {
                // Loads the shader by a fixed asset id.
                this.imageShader = systemProvider.GetSystem<IAssetCacheSystem>().LoadObject<Shader>(2UL);
            }

            //Draw
            if (this.Image != null && this.Image.ReferenceIsValid)
            {
                //Create Draw Data
                if (this.imageDraw == null)
                {
                    // The material block starts with an identity World matrix, the current tint
                    // and the default UV flip. World and DiffuseColor are overwritten later, and
                    // the textures are set at rebuild time.
                    this.imageDraw = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool().GetDrawCommandFromPool<DrawCommandIndexedPrimitives>();

                    MaterialPropertyBlock matPB = new MaterialPropertyBlock(systemProvider);
                    matPB.AddMaterialProperty(new MaterialPropertyMatrix("World", Matrix.Identity));
                    matPB.AddMaterialProperty(new MaterialPropertyVector4("DiffuseColor", this.ImageColor.ToVector4()));
                    matPB.AddMaterialProperty(new MaterialPropertyVector4("UVFlip", Shader.UV_FLIP_DEFAULT));
                    ObjectHandle<MaterialPropertyBlock> matPBHandle = new ObjectHandle<MaterialPropertyBlock>(matPB);
                    this.imageDraw.AddMaterialPropertyBlock(matPBHandle);

                    // Forces a rebuild, since a fresh command from the pool has no buffers yet.
                    this.recalculateDraw = true;
                }

                //Handle dirty draw
                if (forceRecalculation || this.recalculateDraw)
                {
                    // The previous vertex and index buffers are released before new ones are made,
                    // so each rebuild replaces them rather than adding to them.
                    this.imageDraw.DisposeBuffers();



                    //Calculate bounds within aspect ratio fill
                    Vector2 imageDim = new Vector2(this.Image.Ref.Width, this.Image.Ref.Height);
                    // bounds starts as the full control rectangle at the local origin, as (x, y,
                    // width, height). backgroundBounds only supplies the width and height to fit
                    // against. A fill value not handled below leaves the image stretched to the
                    // whole control.
                    Vector4 bounds = new Vector4(0, 0, ActualWidth, ActualHeight);
                    Vector4 backgroundBounds = new Vector4(ActualX, ActualY, ActualWidth, ActualHeight);
                    switch (this.ImageFillOptions)
                    {
                        // Shows the image at its own size, centred. For example, a 100x50 image in
                        // a 200x200 control gives bounds (50, 75, 100, 50). A larger image gets a
                        // negative offset and spills over the edges.
                        case AspectRatioFillOptions.Absolute:
                        {
                            bounds.Z = imageDim.X;
                            bounds.W = imageDim.Y;
                            bounds.X = bounds.X + ((backgroundBounds.Z - imageDim.X) / 2.0f);
                            bounds.Y = bounds.Y + ((backgroundBounds.W - imageDim.Y) / 2.0f);
                            break;
                        }

                        // Matches the control height and centres horizontally. For example, a
                        // 100x50 image in a 300x100 control gives scalar 2 and width 200, so X is
                        // 50.
                        case AspectRatioFillOptions.FillHeight:
                        {
                            float scalar = backgroundBounds.W / imageDim.Y;
                            float newWidth = imageDim.X * scalar;
                            float widthDiff = backgroundBounds.Z - newWidth;

                            bounds.X = bounds.X + widthDiff / 2.0f;
                            bounds.Z = newWidth;
                            break;
                        }

                        // Matches the control width and centres vertically. For example, a 100x50
                        // image in a 200x300 control gives scalar 2 and height 100, so Y is 100.
                        case AspectRatioFillOptions.FillWidth:
                        {
                            float scalar = backgroundBounds.Z / imageDim.X;
                            float newHeight = imageDim.Y * scalar;
                            float heightDiff = backgroundBounds.W - newHeight;

                            bounds.Y = bounds.Y + heightDiff / 2.0f;
                            bounds.W = newHeight;
                            break;
                        }

                        // Uses the smaller scale so the whole image fits, then centres it along
                        // the axis with spare room.
                        case AspectRatioFillOptions.FillKeepRatio:
                        {
                            //Choose scalar. I'll pick the smaller one
                            float scalarX = backgroundBounds.Z / imageDim.X;
                            float scalarY = backgroundBounds.W / imageDim.Y;
                            // For example, a 100x100 image in a 200x100 control gives scalarX 2
                            // and scalarY 1. The else branch then sets width 100 and X 50. Equal
                            // scalars also take the else branch, which fills both axes.
                            if (scalarX < scalarY)
                            {
                                bounds.W = imageDim.Y * scalarX;
                                bounds.Y = bounds.Y + (backgroundBounds.W - bounds.W) / 2.0f;
                            }
                            else
                            {
                                bounds.Z = imageDim.X * scalarY;
                                bounds.X = bounds.X + (backgroundBounds.Z - bounds.Z) / 2.0f;
                            }
                            break;
                        }
                    }

                    //Calculate UVs
                    Vector4 source = new Vector4(ImageSource.X / imageDim.X, ImageSource.Y / imageDim.Y, ImageSource.Width / imageDim.X, ImageSource.Height / imageDim.Y);



                    // UVs are the source rectangle divided by the image size. For example, a
                    // source of (32, 0, 32, 32) in a 128x64 texture gives (0.25, 0, 0.25, 0.5). Y
                    // is negated because UI Y grows downward. The order bottom-left, top-left,
                    // bottom-right, top-right makes two triangles as a strip.
                    VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[]
                    {
                        new VertexPositionColorTexture(new Vector3(bounds.X,  -bounds.Y - bounds.W, 0.0f), Color.White, new Vector2(source.X, source.Y + source.W)),
                        new VertexPositionColorTexture(new Vector3(bounds.X,  -bounds.Y, 0.0f), Color.White, new Vector2(source.X, source.Y)),
                        new VertexPositionColorTexture(new Vector3(bounds.X + bounds.Z,  -bounds.Y - bounds.W, 0.0f), Color.White, new Vector2(source.X + source.Z, source.Y + source.W)),
                        new VertexPositionColorTexture(new Vector3(bounds.X + bounds.Z,  -bounds.Y, 0.0f), Color.White, new Vector2(source.X + source.Z, source.Y)),
                    };

                    // The index buffer simply lists the four vertices in order, matching the strip
                    // of two primitives passed to Setup.
                    VertexBuffer vertBuffer = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>().CreateVertexBuffer(vertices, 4, BufferUsage.None);
                    IndexBuffer indBuffer = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>().CreateIndexBuffer<Int16>(new Int16[] { 0, 1, 2, 3 }, IndexElementSize.SixteenBits, 4, BufferUsage.None);

                    //Create Draw
                    this.imageDraw.MaterialPropertyBlocks[0].Ref.SetTexture(Image, 0);
                    // The tint is copied here because this is the only place DiffuseColor is
                    // refreshed. That is why ImageColor changes go through the redraw flag.
                    this.imageDraw.MaterialPropertyBlocks[0].Ref.MaterialProperties["DiffuseColor"].BaseValue = this.ImageColor.ToVector4();
                    // The draw command is set up with depth read, a triangle strip of two
                    // primitives, the engine's runtime instance id and this asset's serialized id.
                    this.imageDraw.Setup(this.imageShader, BlendStateProperty.Value, DrawCommandBase.DepthBuffer.DepthRead, vertBuffer, indBuffer, PrimitiveType.TriangleStrip, 0, 0, 2, engineSystem.Engine.RuntimeInstanceId,
                        this.SerializedAssetId);
                    this.imageDraw.SpriteRenderDepth = currentControlDepth;
                    currentControlDepth++;
                    this.imageDraw.SortType = DrawCommandBase.DrawCommandSortType.SpriteOrderBased;

                    // The dirty flag is cleared only after the new buffers and setup are in place.
                    this.recalculateDraw = false;
                }

                //Add to draw commands
                if (this.IsActuallyVisible)
                {
                    // The draw command is queued only while the control is actually visible,
                    // though it is still rebuilt when dirty.
                    imageDraw.CanBeFrustrumCulled = false;
                    // Applied every frame, so the local quad follows the control's current
                    // absolute transform combined with the parent world matrix.
                    this.imageDraw.MaterialPropertyBlocks[0].Ref.MaterialProperties["World"].BaseValue = this.AbsoluteTransform * world;
                    this.imageDraw.SpriteRenderDepth = currentControlDepth;
                    currentControlDepth++;
                    drawCommands.Add(this.imageDraw);
                }
            }
        }
    }
}
