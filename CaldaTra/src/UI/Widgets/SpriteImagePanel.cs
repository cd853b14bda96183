/*
 * Draws one sprite image from its atlas as a textured quad, sized into the control's area by a
 * fill mode and tinted by a colour. Changes to the image, fill-mode and colour properties, and
 * buffer changes on the current image, set a dirty flag and do nothing else. On each render-quad
 * pass the control lazily takes a pooled draw command and loads a shader. When the flag is set or
 * a pass is forced, it rebuilds the quad placement, and on every visible pass it updates the world
 * matrix and queues the command. Unloading removes the event hooks and returns the command to the
 * pool.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaldaTra.UI.Widgets
{
    public class SpriteImagePanel : UIControl
    {
        public const string PropertyNameSpriteImage = "SpriteImagePanelSpriteImage";
        PropertyMetadata<ObjectHandle<SpriteImage>> SpriteImageMetadata;
        Property<ObjectHandle<SpriteImage>> SpriteImageProperty;

        public const string PropertyNameImageFillOptions = "SpriteImagePanelImageFillOptions";
        PropertyMetadata<AspectRatioFillOptions> ImageFillOptionsMetadata;
        Property<AspectRatioFillOptions> ImageFillOptionsProperty;

        public const string PropertyNameImageColor = "SpriteImagePanelImageColor";
        PropertyMetadata<Color> ImageColorMetadata;
        Property<Color> ImageColorProperty;

        /// <summary>
        /// Pooled draw command, taken on the first pass that has a valid image and returned on
        /// unload. It is null before that pass and after unload.
        /// </summary>
        DrawCommandIndexedPrimitives imageDraw;
        /// <summary>
        /// Loaded on the first render-quad pass, reused after that, and reported by
        /// RetrieveAllHandles.
        /// </summary>
        ObjectHandle<Shader> imageShader;
        /// <summary>
        /// Dirty flag, set by property, buffer and draw-command-creation events and cleared once
        /// placement and draw setup have been rebuilt.
        /// </summary>
        bool recalculateDraw;
        /// <summary>
        /// Supplies the RuntimeInstanceId passed to the draw command's Setup.
        /// </summary>
        EngineInstance engineSystem;

        /// <summary>
        /// Scales the sprite quad to the fill size and moves it to the fill centre. It is cached
        /// between rebuilds and combined with AbsoluteTransform and world on every visible pass.
        /// </summary>
        Matrix imageOffset;

        #region Properties
        public ObjectHandle<SpriteImage> SpriteImage
        {
            get { return SpriteImageProperty.Value; }
            // Stores a new handle instance requested from the asset cache, not the caller's
            // handle. Only a previous value whose source is Local is disposed; values from other
            // sources are left untouched.
            set
            {
                ObjectHandle<SpriteImage> disposeRef = null;
                // The old handle is captured before assignment, because assigning overwrites
                // Value.
                if (SpriteImageProperty.ValueSourceType == Property.ValueSource.Local)
                    disposeRef = SpriteImageProperty.Value;

                if(value != null)
                {
                    // A valid handle asks the asset cache of the provider its reference came from.
                    // An unresolved handle falls back to this control's own provider.
                    if (value.ReferenceIsValid)
                    {
                        SpriteImageProperty.Value = value.Ref.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<SpriteImage>(value);
                    }
                    else
                    {
                        SpriteImageProperty.Value = systemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<SpriteImage>(value);
                    }
                }
                else
                {
                    SpriteImageProperty.Value = value;
                }
                

                // The old handle is disposed only after the new value has been assigned.
                if (disposeRef != null)
                    disposeRef.DisposeHandle();
            }
        }

        public AspectRatioFillOptions ImageFillOptions 
        {
            get { return ImageFillOptionsProperty.Value; }
            set { ImageFillOptionsProperty.Value = value; }
        }

        public Color ImageColor
        {
            get { return ImageColorProperty.Value; }
            set { ImageColorProperty.Value = value; }
        }
        #endregion

        #region Constructors
        public SpriteImagePanel(ISystemProvider systemProvider): base(systemProvider)
        {
            UIStyleType = UIRendering.UIStyleTypes.SpriteImagePanel;
            // Cached engine instance, needed later for the draw command's RuntimeInstanceId.
            engineSystem = systemProvider.GetSystem<IEngineSystem>().Engine;
        }

        public SpriteImagePanel(ObjectHandle<SpriteImage> image, ISystemProvider systemProvider): base(systemProvider)
        {
            UIStyleType = UIRendering.UIStyleTypes.SpriteImagePanel;
            // Goes through the setter, so the control holds its own requested handle, not the one
            // passed in.
            SpriteImage = image;
            engineSystem = systemProvider.GetSystem<IEngineSystem>().Engine;
        }
        #endregion

        #region Virtuals
        /// <summary>
        /// Registers the three properties with their defaults (keep-ratio fill, white, no image)
        /// and routes their change events to the dirty flag. The image property also gets a typed
        /// handler that moves the buffer-modified subscription from one image to the next.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            ImageFillOptionsMetadata = CreateProperty<AspectRatioFillOptions>(PropertyNameImageFillOptions, "category", "description", true, "Template", AspectRatioFillOptions.FillKeepRatio);
            ImageFillOptionsProperty = GetProperty<AspectRatioFillOptions>(ImageFillOptionsMetadata, false);

            ImageColorMetadata = CreateProperty<Color>(PropertyNameImageColor, "category", "description", true, "Template", Color.White);
            ImageColorProperty = GetProperty<Color>(ImageColorMetadata, false);

            SpriteImageMetadata = CreateProperty<ObjectHandle<SpriteImage>>(PropertyNameSpriteImage, "category", "description", true, string.Empty, null);
            SpriteImageProperty = GetProperty<ObjectHandle<SpriteImage>>(SpriteImageMetadata, false);
            SpriteImageProperty.PropertyChanged += SpriteImageProperty_PropertyChanged;
            SpriteImageProperty.BasePropertyChanged += RedrawProperty_BasePropertyChanged;
            ImageFillOptionsProperty.BasePropertyChanged += RedrawProperty_BasePropertyChanged;
            ImageColorProperty.BasePropertyChanged += RedrawProperty_BasePropertyChanged;
        }

        /// <summary>
        /// Reverses the subscriptions made in InitializeProperties and detaches from the current
        /// image's buffer event. It then returns the pooled command, so a later pass would have to
        /// take a fresh one.
        /// </summary>
        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();

            SpriteImageProperty.PropertyChanged -= SpriteImageProperty_PropertyChanged;
            SpriteImageProperty.BasePropertyChanged -= RedrawProperty_BasePropertyChanged;
            ImageFillOptionsProperty.BasePropertyChanged -= RedrawProperty_BasePropertyChanged;
            ImageColorProperty.BasePropertyChanged -= RedrawProperty_BasePropertyChanged;

            if (SpriteImage != null && SpriteImage.ReferenceIsValid)
            {
                SpriteImage.Ref.OnBuffersModified -= Ref_OnBuffersModified;
            }

            if (imageDraw != null)
            {
                DrawCommandPool pool = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool();
                pool.ReturnDrawCommandToPool(imageDraw);
                imageDraw = null;
            }
        }

        /// <summary>
        /// Adds the sprite and shader handles, when present, after the base control's handles.
        /// </summary>
        public override void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            base.RetrieveAllHandles(allHandlesOwned);

            if(SpriteImage != null)
                allHandlesOwned.Add(SpriteImage);

            if(imageShader != null)
                allHandlesOwned.Add(imageShader);
        }

        /// <summary>
        /// Handles whose reference is not valid are skipped when subscribing or unsubscribing, but
        /// a redraw is flagged in every case.
        /// </summary>
        private void SpriteImageProperty_PropertyChanged(object sender, PropertyChangedEventArgs<ObjectHandle<SpriteImage>> e)
        {
            if(e.OldValue != null && e.OldValue.ReferenceIsValid)
            {
                e.OldValue.Ref.OnBuffersModified -= Ref_OnBuffersModified;
            }

            if(e.NewValue != null && e.NewValue.ReferenceIsValid)
            {
                e.NewValue.Ref.OnBuffersModified += Ref_OnBuffersModified;
            }

            recalculateDraw = true;
        }

        /// <summary>
        /// The atlas buffers changed, so the sprite's offset and buffers must be read again.
        /// </summary>
        private void Ref_OnBuffersModified(object sender, EventArgs e)
        {
            recalculateDraw = true;
        }

        private void RedrawProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            recalculateDraw = true;
        }

        /// <summary>
        /// Returns early without queuing anything while the atlas vertex buffer is missing or
        /// disposed. The dirty flag is left set, so a later pass retries the rebuild.
        /// </summary>
        protected override void HandleCalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            base.HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);

            if (imageShader == null)
                imageShader = systemProvider.GetSystem<IAssetCacheSystem>().LoadObject<Shader>(2ul);

            if (SpriteImage != null && SpriteImage.ReferenceIsValid)
            {
                if(imageDraw == null)
                {
                    // The property block carries World, DiffuseColor and UVFlip. World and
                    // DiffuseColor are overwritten during setup and drawing, so their initial
                    // values matter only until then.
                    imageDraw = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool().GetDrawCommandFromPool<DrawCommandIndexedPrimitives>();
                    MaterialPropertyBlock mpb = new MaterialPropertyBlock(systemProvider);
                    mpb.AddMaterialProperty(new MaterialPropertyMatrix("World", Matrix.Identity));
                    mpb.AddMaterialProperty(new MaterialPropertyVector4("DiffuseColor", ImageColor.ToVector4()));
                    mpb.AddMaterialProperty(new MaterialPropertyVector4("UVFlip", Shader.UV_FLIP_DEFAULT));
                    ObjectHandle<MaterialPropertyBlock> mpbHandle = new ObjectHandle<MaterialPropertyBlock>(mpb);
                    imageDraw.AddMaterialPropertyBlock(mpbHandle);
                    recalculateDraw = true;
                }

                // Checked before the rebuild, so Setup never receives a null or disposed vertex
                // buffer.
                if (SpriteImage.Ref.SourceAtlas == null || SpriteImage.Ref.SourceAtlas.VertexBuffer == null || SpriteImage.Ref.SourceAtlas.VertexBuffer.IsDisposed)
                {
                    recalculateDraw = true;
                    return;
                }

                if (forceRecalculation || recalculateDraw)
                {
                    // The source rectangle size is the image's natural size, and each fill mode
                    // scales from it.
                    Vector2 imageAspect = new Vector2(SpriteImage.Ref.SourceRectangle.Width, SpriteImage.Ref.SourceRectangle.Height);

                    // fill holds x, y, width and height local to the control and starts as the
                    // whole area. Only the width and height (Z, W) of rect are read below.
                    Vector4 fill = new Vector4(0, 0, ActualWidth, ActualHeight);
                    Vector4 rect = new Vector4(ActualX, ActualY, ActualWidth, ActualHeight);

                    // Any value not handled below leaves fill as the full area, stretching the
                    // image to the control's size.
                    switch (ImageFillOptions)
                    {
                        // Uses the natural size, centred. A 300x300 image in a 200x100 area gets
                        // offsets of -50 and -100, so it overflows on every side.
                        case AspectRatioFillOptions.Absolute:
                            fill.Z = imageAspect.X;
                            fill.W = imageAspect.Y;

                            fill.X += (rect.Z - imageAspect.X) / 2.0f;
                            fill.Y += (rect.W - imageAspect.Y) / 2.0f;
                            break;
                        // Matches the area's height and lets the width follow the ratio, centred.
                        // A 50x100 image in a 200x100 area scales by 1 and gets width 50 and X
                        // offset (200-50)/2 = 75.
                        case AspectRatioFillOptions.FillHeight:
                            float magicHeight = rect.W / imageAspect.Y;
                            float magicWidth = imageAspect.X * magicHeight;
                            float spaceInWidth = rect.Z - magicWidth;
                            fill.X += spaceInWidth / 2.0f;

                            fill.Z = magicWidth;
                            break;
                        // Matches the area's width and lets the height follow the ratio, centred.
                        // A 100x50 image in a 200x200 area scales by 2 and gets height 100 and Y
                        // offset 50.
                        case AspectRatioFillOptions.FillWidth:
                            float magicWidth2 = rect.Z / imageAspect.X;
                            float magicHeight2 = imageAspect.Y * magicWidth2;
                            float spaceInHeight = rect.W - magicHeight2;
                            fill.Y += spaceInHeight / 2.0f;

                            fill.W = magicHeight2;
                            break;
                        // Scales by the smaller ratio so the image fits fully and is centred on
                        // the other axis. Example with a 50x50 sprite in a 200x100 area: ratios
                        // are 4 and 2, so height is kept, width becomes 100, and X is offset by
                        // (200-100)/2 = 50.
                        case AspectRatioFillOptions.FillKeepRatio:
                            float fillWRatio = rect.Z / imageAspect.X;
                            float fillHRatio = rect.W / imageAspect.Y;

                            if (fillWRatio < fillHRatio)
                            {
                                //Keep Width
                                float magicHeight3 = imageAspect.Y * fillWRatio;

                                fill.W = magicHeight3;
                                fill.Y += (rect.W - fill.W) / 2.0f;
                            }
                            else
                            {
                                //Keep Height
                                float magicWidth3 = imageAspect.X * fillHRatio;

                                fill.Z = magicWidth3;
                                fill.X += (rect.Z - fill.Z) / 2.0f;
                            }
                            break;
                    }

                    Vector2 pos = new Vector2(fill.X, fill.Y);
                    Vector2 size = new Vector2(fill.Z, fill.W);
                    // The translation goes to the centre of the fill rectangle. Y is negated, so
                    // downward UI offsets become negative Y in the transform.
                    Vector2 posCenter = pos + size / 2.0f;

                    imageOffset = Matrix.CreateScale(new Vector3(size.X, size.Y, 1)) * Matrix.CreateTranslation(new Vector3(posCenter.X, -posCenter.Y, 0));

                    VertexBuffer buff = SpriteImage.Ref.SourceAtlas.VertexBuffer;
                    IndexBuffer indexBuff = SpriteImage.Ref.SourceAtlas.IndexBuffer;
                    // The atlas shares its buffers among its sprites, so this sprite is picked out
                    // by its vertex offset.
                    int indexOffset = SpriteImage.Ref.SourceAtlas.VertexOffsetForSpriteImage(SpriteImage.Ref);

                    imageDraw.MaterialPropertyBlocks[0].Ref.SetTexture(SpriteImage.Ref.SourceAtlas.Texture, 0);
                    // The colour is refreshed here because the block was created with whatever
                    // colour was set at that time.
                    imageDraw.MaterialPropertyBlocks[0].Ref.MaterialProperties["DiffuseColor"].BaseValue = ImageColor.ToVector4();
                    imageDraw.Setup(imageShader, DrawCommandBase.BlendState.AlphaBlend, DrawCommandBase.DepthBuffer.DepthRead, buff, indexBuff, PrimitiveType.TriangleStrip, indexOffset, 0, 2, engineSystem.RuntimeInstanceId, SerializedAssetId);
                    // When the control is also visible, the depth is assigned again below, so a
                    // rebuilding visible pass advances the shared counter twice.
                    imageDraw.SpriteRenderDepth = currentControlDepth++;
                    imageDraw.SortType = DrawCommandBase.DrawCommandSortType.SpriteOrderBased;
                    recalculateDraw = false;
                }

                // World is recomputed on every visible pass, not only when dirty, because
                // AbsoluteTransform and the world parameter can change without any property of
                // this control changing.
                if (IsActuallyVisible)
                {
                    imageDraw.MaterialPropertyBlocks[0].Ref.MaterialProperties["World"].BaseValue = imageOffset * AbsoluteTransform * world;
                    imageDraw.SpriteRenderDepth = currentControlDepth++;
                    drawCommands.Add(imageDraw);
                }
            }
        }
        #endregion
    }
}
