/*
 * Draws a list of colored line segments inside a UI control, with endpoints given as fractions of
 * the control's actual width and height. The list is held in an engine property, and assigning a
 * list hooks its modification event, which only sets a dirty flag. During render-quad calculation
 * the widget lazily loads its shader and takes a pooled indexed-primitive draw command. It
 * rebuilds the vertex and index arrays when they are dirty or a rebuild is forced, and queues the
 * command while the widget is visible and the list is non-empty. HandleAssetUnloaded returns the
 * command to the pool, so the next calculation starts with a fresh one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Structures;
using CaldaTra.Graphics;
using System.Collections.Generic;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.UI.Widgets
{
    public class PrimitiveRenderWidget : UIControl
    {
        #region Public Properties
        public const string PropertyNameLineStripsToDraw = "PrimitiveRenderWidget_LineStripsToDraw";
        private PropertyMetadata<NotifyingList<PrimitiveRenderWidgetLineSegment>> LineStripsToDrawMetadata;
        private Property<NotifyingList<PrimitiveRenderWidgetLineSegment>> LineStripsToDrawProperty;
        public NotifyingList<PrimitiveRenderWidgetLineSegment> LineSegmentsToDraw 
        { 
            get
            { 
                return LineStripsToDrawProperty.Value;
            }
            // Moves the modification handler from the old list to the new one, so edits to a
            // replaced list stop marking this widget dirty. It also flags a rebuild, because the
            // vertex arrays still describe the previous list.
            set
            {
                if (LineStripsToDrawProperty.Value != null)
                {
                    LineStripsToDrawProperty.Value.OnCollectionModified -= LineStripsToDraw_OnCollectionModified;
                }
                LineStripsToDrawProperty.Value = value;
                if (value != null)
                {
                    value.OnCollectionModified += LineStripsToDraw_OnCollectionModified;
                }
                recalculateDraw = true;
            }
        }
        
        #endregion Public Properties

        #region Private Fields
        private ObjectHandle<Shader> primitiveShader;
        private DrawCommandUserIndexedPrimitives<VertexPositionColor> primitiveCommand;
        private IAssetCacheSystem assetCache;
        private bool recalculateDraw;

        /// <summary>
        /// Built from the segment list on recalculation and reused every frame until the next
        /// rebuild; vertexCount is twice the segment count.
        /// </summary>
        private VertexPositionColor[] lines;
        private int[] indices;
        private int vertexCount;

        #endregion Private Fields

        #region Constructor
        public PrimitiveRenderWidget(ISystemProvider systemProvider)
            : base(systemProvider)
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
        }
        #endregion Constructor

        #region Overrides
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Registered with a null default, so LineSegmentsToDraw is replaced with an empty list
            // right after and the widget never starts without one.
            LineStripsToDrawMetadata = CreateProperty<NotifyingList<PrimitiveRenderWidgetLineSegment>>(PropertyNameLineStripsToDraw, "category", "description", true, null);

            LineStripsToDrawProperty = GetProperty(LineStripsToDrawMetadata, false);
            LineSegmentsToDraw = new NotifyingList<PrimitiveRenderWidgetLineSegment>();
            // Only edits to the list raise this event. The setter attaches the handler to each
            // list it is given.
        }

        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();

            // Unsubscribes from the current list, which the setter hooked when it was assigned.
            LineSegmentsToDraw.OnCollectionModified -= LineStripsToDraw_OnCollectionModified;

            if (primitiveCommand != null)
            {
                DrawCommandPool drawPool = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool();
                // The pooled command is returned and the field cleared, so calling the calculate
                // method again fetches a new one.
                drawPool.ReturnDrawCommandToPool(primitiveCommand);
                primitiveCommand = null;
            }
        }

        public override void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            base.RetrieveAllHandles(allHandlesOwned);

            if(primitiveShader != null)
            {
                allHandlesOwned.Add(primitiveShader);
            }
        }

        #endregion Overrides

        #region Private Methods
        private void LineStripsToDraw_OnCollectionModified(object sender, CollectionModifiedEventArgs e)
        {
            recalculateDraw = true;
        }
        #endregion Private Methods

        #region Drawing

        protected override void HandleCalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            base.HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);

            // Loaded once and kept for the widget's lifetime; RetrieveAllHandles reports the
            // handle from then on.
            if (primitiveShader == null)
            {
                primitiveShader = assetCache.LoadObject<Shader>(1ul);
            }

            // A command is fetched on first use and again after HandleAssetUnloaded has cleared
            // it. Its single material block carries a World matrix that is overwritten each
            // visible frame. recalculateDraw is forced so the arrays are rebuilt together with the
            // new command.
            if (primitiveCommand == null)
            {
                IGraphicsSystem graphicsSystem = systemProvider.GetSystem<IGraphicsSystem>();

                primitiveCommand = graphicsSystem.GetDrawCommandPool().GetDrawCommandFromPool<DrawCommandUserIndexedPrimitives<VertexPositionColor>>();
                primitiveCommand.Setup(primitiveShader, DrawCommandBase.BlendState.AlphaBlend, DrawCommandBase.DepthBuffer.DepthRead, systemProvider.GetSystem<IEngineSystem>().Engine.RuntimeInstanceId, ulong.MaxValue);
                var mpb = new MaterialPropertyBlock(systemProvider);
                mpb.AddMaterialProperty(new MaterialPropertyMatrix("World", Matrix.Identity));
                ObjectHandle<MaterialPropertyBlock> mpbHandle = new ObjectHandle<MaterialPropertyBlock>(mpb);
                primitiveCommand.AddMaterialPropertyBlock(mpbHandle);

                primitiveCommand.SortType = DrawCommandBase.DrawCommandSortType.SpriteOrderBased;

                recalculateDraw = true;
            }

            if (forceRecalculation || recalculateDraw)
            {
                List<VertexPositionColor> lineList = new List<VertexPositionColor>();
                List<int> indices = new List<int>();

                int index = 0;
                float width = ActualWidth;
                float height = ActualHeight;

                for (int i = 0; i < LineSegmentsToDraw.Count; i++)
                {
                    PrimitiveRenderWidgetLineSegment lineSegment = LineSegmentsToDraw[i];
                    // Endpoints are scaled by the actual size and Y is negated: with width 200,
                    // height 100 and From (0.5, 0.25), the vertex lands at (100, -25, 0).
                    Vector3 from = new Vector3(lineSegment.From.X * width, lineSegment.From.Y * height * -1, 0);
                    Vector3 to = new Vector3(lineSegment.To.X * width, lineSegment.To.Y * height * -1, 0);
                    lineList.Add(new VertexPositionColor(from, lineSegment.FromColor));
                    lineList.Add(new VertexPositionColor(to, lineSegment.ToColor));
                    // Each segment gets two vertices of its own, so two segments produce indices
                    // 0,1,2,3 and the LineList draws them as separate, unjoined lines.
                    indices.Add(index);
                    indices.Add(index + 1);
                    index += 2;
                }
                vertexCount = index;

                lines = lineList.ToArray();
                // The local list named indices hides the field, so the field is reached through
                // this.
                this.indices = indices.ToArray();
                recalculateDraw = false;
            }

            // An invisible widget or an empty list queues nothing; the arrays are still rebuilt
            // above, so they are current when the widget shows again.
            if (IsActuallyVisible && vertexCount > 0)
            {
                // The widget's absolute transform composed with the incoming world matrix places
                // the locally built vertices on screen.
                primitiveCommand.MaterialPropertyBlocks[0].Ref.MaterialProperties["World"].BaseValue = AbsoluteTransform * world;

                primitiveCommand.SpriteRenderDepth = currentControlDepth;
                // Each queued command takes the current depth and advances it, so controls
                // processed later sort after this one.
                currentControlDepth += 1;

                primitiveCommand.SetUserData(lines, indices, vertexCount, PrimitiveType.LineList);
                drawCommands.Add(primitiveCommand);
            }
        }

        #endregion Drawing
    }

    #region Helper Classes
    /// <summary>
    /// Plain data holder for one segment: From and To are read as fractions of the widget's width
    /// and height, and each end has its own vertex color.
    /// </summary>
    public class PrimitiveRenderWidgetLineSegment
    {
        public PrimitiveRenderWidgetLineSegment(Vector2 from, Vector2 to, Color fromColor, Color toColor)
        {
            From = from;
            To = to;
            FromColor = fromColor;
            ToColor = toColor;
        }

        public Vector2 From { get; set; }
        public Vector2 To { get; set; }
        public Color FromColor { get; set; }
        public Color ToColor { get; set; }

    }
    #endregion Helper Classes
}
