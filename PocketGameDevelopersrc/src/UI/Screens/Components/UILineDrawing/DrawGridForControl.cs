/*
 * A primitive-render widget that draws grid lines over its own bounds, with NumRows and NumColumns
 * fixed at construction. InitializeProperties registers a boolean property that switches the grid
 * on or off. On each render-quad calculation, the widget rebuilds LineSegmentsToDraw from its
 * current X, Y, Width and Height and then hands off to the base class.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.UI.Widgets;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.Components.UILineDrawing
{
    public class DrawGridForControl : PrimitiveRenderWidget
    {
        /// <summary>
        /// Name under which the grid on/off property is registered, so other code can refer to it
        /// by name.
        /// </summary>
        public const string PropertyNameRenderGridEnabled = "RenderGridEnabled";

        private PropertyMetadata<bool> RenderGridEnabledMetadata;
        private Property<bool> RenderGridEnabledProperty;
        private Color color;

        public int NumRows { get; set; }
        public int NumColumns { get; set; }

        public DrawGridForControl(int numRows, int numColumns, Color color, ISystemProvider systemProvider) : base(systemProvider) 
        {
            NumColumns = numColumns;
            NumRows = numRows;
            this.color = color;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            RenderGridEnabledMetadata = CreateProperty<bool>(PropertyNameRenderGridEnabled, "category", "description", true, string.Empty, true);
            RenderGridEnabledProperty = GetProperty<bool>(RenderGridEnabledMetadata, false);
        }

        protected override void HandleCalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            // Clearing first stops segments from earlier calculations piling up; when the grid is
            // disabled, the list stays empty.
            LineSegmentsToDraw.Clear();

            if (RenderGridEnabledProperty.Value)
            {
                // For example, Width 300 and NumColumns 3 give column width 100, so lines start at
                // X, X+100 and X+200. There is no line at the right edge because the loop stops
                // before i reaches NumColumns.
                float columnWidth = Width / NumColumns;

                for (int i = 0; i < NumColumns; i++)
                {
                    Vector2 vector1 = new Vector2(X + (i * columnWidth), Y);
                    Vector2 vector2 = new Vector2(X + (i * columnWidth), Y + 1);

                    PrimitiveRenderWidgetLineSegment lineSegment = new PrimitiveRenderWidgetLineSegment(vector1, vector2, color, color);
                    LineSegmentsToDraw.Add(lineSegment);
                    
                }


                // Rows follow the same spacing rule as columns: lines sit at Y plus each multiple
                // of the row height, with none at the bottom edge.
                float RowHeight = Height / NumRows;

                for (int i = 0; i < NumRows; i++)
                {
                    Vector2 vector1 = new Vector2(X + 1, Y + (i * RowHeight));
                    Vector2 vector2 = new Vector2(X, Y + (i * RowHeight));

                    PrimitiveRenderWidgetLineSegment lineSegment = new PrimitiveRenderWidgetLineSegment(vector2, vector1, color, color);
                    LineSegmentsToDraw.Add(lineSegment);
                }
            }

            

            // The segments are filled before this call so that the base class receives this
            // calculation's list.
            base.HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);
        }
    }
}
