/*
 * Renders a string in a texture font as one pooled indexed-primitive draw command, placed inside
 * the control by horizontal and vertical justification. Changes to text, font, colour, either
 * justification or word wrap only set a recalculation flag. A render-quad pass with non-blank text
 * and a valid font asks the font for geometry when the flag is set or the pass is forced.
 * getForText then lazily takes the pooled command and shader, fills in the property block and
 * computes the justification offset. Each visible pass that has a command sets the world matrix
 * and queues it, and unloading removes the hooks and returns the command.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace CaldaTra.UI.Widgets
{
    public class TextBlock : UIControl
    {
        public const string PropertyNameText = "UITextBlockText";
        PropertyMetadata<string> TextMetadata;
        Property<string> TextProperty;

        public const string PropertyNameTextBlockFont = "UITextBlockFont";
        PropertyMetadata<ObjectHandle<TextureFontContainer>> TextBlockFontMetadata;
        Property<ObjectHandle<TextureFontContainer>> TextBlockFontProperty;

        public const string PropertyNameTextColor = "UITextBlockTextColor";
        PropertyMetadata<Color> TextColorMetadata;
        Property<Color> TextColorProperty;

        public const string PropertyNameTextHorizontalJustification = "UITextBlockHorizontalJustification";
        PropertyMetadata<HorizontalAlignment> TextHorizontalJustificationMetadata;
        Property<HorizontalAlignment> TextHorizontalJustificationProperty;

        public const string PropertyNameTextVerticalJustfication = "UITextBlockVerticalJustification";
        PropertyMetadata<VerticalAlignment> TextVerticalJustficationMetadata;
        Property<VerticalAlignment> TextVerticalJustficationProperty;

        public const string PropertyNameAllowWordWrap = "TextBlockAllowWordWrap";
        PropertyMetadata<bool> AllowWordWrapMetadata;
        Property<bool> AllowWordWrapProperty;

        /// <summary>
        /// Loaded on the first getForText call that has a valid texture, and reported by
        /// RetrieveAllHandles.
        /// </summary>
        ObjectHandle<Shader> fontShader;
        /// <summary>
        /// Created in getForText and returned to the pool on unload. It stays null while no valid
        /// font texture has been seen.
        /// </summary>
        DrawCommandIndexedPrimitives textDrawCommand;
        /// <summary>
        /// Justification translation, applied before AbsoluteTransform and world on each visible
        /// pass.
        /// </summary>
        Matrix textTransformation;
        /// <summary>
        /// Set by any property change and cleared at the start of each rebuild.
        /// </summary>
        bool textRecalcRequested;
        /// <summary>
        /// Holds the engine system itself; its Engine supplies the RuntimeInstanceId for Setup.
        /// </summary>
        IEngineSystem engineSystem;

        #region Properties
        public string Text
        {
            get { return TextProperty.Value; }
            set { TextProperty.Value = value; }
        }

        public ObjectHandle<TextureFontContainer> TextBlockFont
        {
            get { return TextBlockFontProperty.Value; }
            set { TextBlockFontProperty.Value = value; }
        }

        public Color TextColor
        {
            get { return TextColorProperty.Value; }
            set { TextColorProperty.Value = value; }
        }

        public HorizontalAlignment TextHorizontalJustification
        {
            get { return TextHorizontalJustificationProperty.Value; }
            set { TextHorizontalJustificationProperty.Value = value; }
        }

        public VerticalAlignment TextVerticalJustfication
        {
            get { return TextVerticalJustficationProperty.Value; }
            set { TextVerticalJustficationProperty.Value = value; }
        }

        public bool AllowWordWrap
        {
            get { return AllowWordWrapProperty.Value; }
            set { AllowWordWrapProperty.Value = value; }
        }
        #endregion

        #region Constructors
        public TextBlock(ISystemProvider systemProvider):base(systemProvider)
        {
            UIStyleType = UIRendering.UIStyleTypes.TextBlock;
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
        }

        /// <summary>
        /// Chains to the basic constructor, then sets the text and font through their properties,
        /// which flags a recalculation.
        /// </summary>
        public TextBlock(string text, ObjectHandle<TextureFontContainer> font, ISystemProvider systemProvider) : this(systemProvider)
        {
            Text = text;
            TextBlockFont = font;
        }
        #endregion

        #region Virtuals
        /// <summary>
        /// Registers six properties with their defaults: empty text, no font, white, left and top
        /// justification, and no word wrap. Every change event on them only sets the recalculation
        /// flag.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            TextMetadata = CreateProperty<string>(PropertyNameText, "category", "description", true, "Template", string.Empty);
            TextProperty = GetProperty<string>(TextMetadata, false);
            TextBlockFontMetadata = CreateProperty<ObjectHandle<TextureFontContainer>>(PropertyNameTextBlockFont, "category", "description", true, "Template", null);
            TextBlockFontProperty = GetProperty<ObjectHandle<TextureFontContainer>>(TextBlockFontMetadata, false);
            TextColorMetadata = CreateProperty<Color>(PropertyNameTextColor, "category", "description", true, "Template", Color.White);
            TextColorProperty = GetProperty<Color>(TextColorMetadata, false);
            TextHorizontalJustificationMetadata = CreateProperty<HorizontalAlignment>(PropertyNameTextHorizontalJustification, "category", "description", true, "Template", CaldaTra.UI.HorizontalAlignment.Left);
            TextHorizontalJustificationProperty = GetProperty<HorizontalAlignment>(TextHorizontalJustificationMetadata, false);
            TextVerticalJustficationMetadata = CreateProperty<VerticalAlignment>(PropertyNameTextVerticalJustfication, "category", "description", true, "Template", CaldaTra.UI.VerticalAlignment.Top);
            TextVerticalJustficationProperty = GetProperty<VerticalAlignment>(TextVerticalJustficationMetadata, false);
            AllowWordWrapMetadata = CreateProperty<bool>(PropertyNameAllowWordWrap, "category", "description", true, "Template", false);
            AllowWordWrapProperty = GetProperty<bool>(AllowWordWrapMetadata, false);
            TextProperty.BasePropertyChanged += TextRecalculationProperty_BasePropertyChanged;
            TextBlockFontProperty.BasePropertyChanged += TextRecalculationProperty_BasePropertyChanged;
            TextColorProperty.BasePropertyChanged += TextRecalculationProperty_BasePropertyChanged;
            TextHorizontalJustificationProperty.BasePropertyChanged += TextRecalculationProperty_BasePropertyChanged;
            TextVerticalJustficationProperty.BasePropertyChanged += TextRecalculationProperty_BasePropertyChanged;
            AllowWordWrapProperty.BasePropertyChanged += TextRecalculationProperty_BasePropertyChanged;
        }

        /// <summary>
        /// Reverses the six subscriptions and returns the pooled command, so a later pass takes a
        /// fresh one.
        /// </summary>
        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();

            TextProperty.BasePropertyChanged -= TextRecalculationProperty_BasePropertyChanged;
            TextBlockFontProperty.BasePropertyChanged -= TextRecalculationProperty_BasePropertyChanged;
            TextColorProperty.BasePropertyChanged -= TextRecalculationProperty_BasePropertyChanged;
            TextHorizontalJustificationProperty.BasePropertyChanged -= TextRecalculationProperty_BasePropertyChanged;
            TextVerticalJustficationProperty.BasePropertyChanged -= TextRecalculationProperty_BasePropertyChanged;
            AllowWordWrapProperty.BasePropertyChanged -= TextRecalculationProperty_BasePropertyChanged;

            if (textDrawCommand != null)
            {
                DrawCommandPool pool = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool();
                pool.ReturnDrawCommandToPool(textDrawCommand);
                textDrawCommand = null;
            }
        }

        /// <summary>
        /// Only the shader is added here. The font handle is not reported by this method.
        /// </summary>
        public override void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            base.RetrieveAllHandles(allHandlesOwned);

            if (fontShader != null)
                allHandlesOwned.Add(fontShader);
        }

        private void TextRecalculationProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            textRecalcRequested = true;
        }

        protected override void HandleCalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            base.HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);
            // Blank or whitespace-only text, a null font or an unresolved font skips both
            // rebuilding and queuing, so nothing is drawn. A pending recalculation flag stays set.
            if (!string.IsNullOrWhiteSpace(Text) && TextBlockFont != null && TextBlockFont.ReferenceIsValid)
            {
                if (forceRecalculation || textRecalcRequested)
                {
                    // The flag is cleared before rebuilding. If getForText returns early on an
                    // invalid texture, no rebuild happens until another property change or a
                    // forced pass.
                    textRecalcRequested = false;
                    VertexArray verts;
                    IndexArray indices;
                    ObjectHandle<STexture> tex;
                    Vector2 textSize;

                    // Both layouts start at the origin and are bounded by the control's size.
                    // Their out parameters give the geometry, the glyph texture and the measured
                    // size used for justification.
                    if (AllowWordWrap)
                        TextBlockFont.Ref.GetVerticesForMultilineText(Text, Vector2.Zero, new Vector2(ActualWidth, ActualHeight), out verts, out indices, out tex, out textSize);
                    else
                        TextBlockFont.Ref.GetVerticesForText(Text, Vector2.Zero, new Vector2(ActualWidth, ActualHeight), out verts, out indices, out tex, out textSize);
                    // The return value is not needed, because the command is kept in
                    // textDrawCommand.
                    getForText(world, verts, indices, tex, textSize, ref currentControlDepth);
                }

                // The null check covers the case where getForText has never got a valid texture.
                if (textDrawCommand != null && IsActuallyVisible)
                {
                    textDrawCommand.MaterialPropertyBlocks[0].Ref.MaterialProperties["World"].BaseValue = textTransformation * AbsoluteTransform * world;
                    textDrawCommand.SpriteRenderDepth = currentControlDepth++;
                    drawCommands.Add(textDrawCommand);
                }
            }
        }

        /// <summary>
        /// Builds or reuses the text draw command for freshly generated geometry and sets
        /// textTransformation. It returns null without touching anything when the texture is null
        /// or unresolved.
        /// </summary>
        private DrawCommandBase getForText(Matrix world, VertexArray verts, IndexArray indices, ObjectHandle<STexture> tex, Vector2 textSize, ref int currentControlDepth)
        {
            if (tex == null || !tex.ReferenceIsValid)
                return null;

            if (fontShader == null)
                fontShader = systemProvider.GetSystem<IAssetCacheSystem>().LoadObject<Shader>(2ul);

            if (textDrawCommand == null)
            {
                textDrawCommand = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool().GetDrawCommandFromPool<DrawCommandIndexedPrimitives>();
                MaterialPropertyBlock mpb = new MaterialPropertyBlock(systemProvider);
                mpb.AddMaterialProperty(new MaterialPropertyMatrix("World", Matrix.Identity));
                mpb.AddMaterialProperty(new MaterialPropertyVector4("DiffuseColor", TextColor.ToVector4()));
                mpb.AddMaterialProperty(new MaterialPropertyVector4("UVFlip", Shader.UV_FLIP_DEFAULT));
                ObjectHandle<MaterialPropertyBlock> mpbHandle = new ObjectHandle<MaterialPropertyBlock>(mpb);
                textDrawCommand.AddMaterialPropertyBlock(mpbHandle);
            }
            
            // Disposes the buffers from the previous layout before the new vertex and index
            // buffers are attached.
            textDrawCommand.DisposeBuffers();


            //Calculate text transformation based on the justification
            Vector2 total = new Vector2(ActualWidth, ActualHeight) - textSize;
            // total is the free space: Right and Bottom use all of it, Center uses half, and Left
            // and Top use none. A 120x20 text centred in a 200x50 area gets offset (40, 15); text
            // larger than the area gives negative offsets.
            Vector2 justOffet = Vector2.Zero;

            switch (TextHorizontalJustification)
            {
                case HorizontalAlignment.Right:
                    justOffet.X = total.X;
                    break;
                case HorizontalAlignment.Center:
                    justOffet.X = total.X / 2.0f;
                    break;
            }

            switch (TextVerticalJustfication)
            {
                case VerticalAlignment.Bottom:
                    justOffet.Y = total.Y;
                    break;
                case VerticalAlignment.Center:
                    justOffet.Y = total.Y / 2.0f;
                    break;
            }

            // Y is negated, so downward UI offsets become negative Y in the transform.
            textTransformation = Matrix.CreateTranslation(justOffet.X, -justOffet.Y, 0);

            // This World value is overwritten with the justified transform on every visible pass.
            textDrawCommand.MaterialPropertyBlocks[0].Ref.MaterialProperties["World"].BaseValue = world;
            textDrawCommand.MaterialPropertyBlocks[0].Ref.SetTexture(tex, 0);
            textDrawCommand.MaterialPropertyBlocks[0].Ref.MaterialProperties["DiffuseColor"].BaseValue = TextColor.ToVector4();
            // Draws the font's whole vertex and index buffers as a triangle list; no start offset
            // is passed.
            textDrawCommand.Setup(fontShader, DrawCommandBase.BlendState.AlphaBlend, DrawCommandBase.DepthBuffer.DepthRead, verts.Buffer, indices.Buffer, PrimitiveType.TriangleList, engineSystem.Engine.RuntimeInstanceId, SerializedAssetId);
            // The shared depth counter advances once here and again when this command's depth is
            // taken. A visible pass advances it a third time.
            currentControlDepth++;
            textDrawCommand.SpriteRenderDepth = currentControlDepth++;
            textDrawCommand.SortType = DrawCommandBase.DrawCommandSortType.SpriteOrderBased;

            return textDrawCommand;
        }
        #endregion
    }
}
