/*
 * Declares a grid container whose row count, column count, cell spacing and spacing type are
 * stored as engine properties. Their defaults are one row, one column, zero spacing and Relative
 * spacing. Measuring asks every child for its size within the panel's own desired size less margin
 * and padding. On each axis without a defined size, the panel takes the largest child extent.
 * Placing the children is left to the base layout.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.UI.Widgets.Containers
{
    public class GridPanel : UIControl
    {
        /// <summary>
        /// Each of the four public properties follows one pattern: a name constant, metadata
        /// created in InitializeProperties, and a Property field whose Value the accessor reads and
        /// writes. These fields stay null until InitializeProperties runs, so using an accessor
        /// earlier throws a NullReferenceException.
        /// </summary>
        public const string PropertyNameRowCount = "GridPanelRowCount";
        private PropertyMetadata<int> RowCountMetadata;
        private Property<int> RowCountProperty;
        public int RowCount
        {
            get => RowCountProperty.Value;
            set => RowCountProperty.Value = value;
        }

        public const string PropertyNameColumnCount = "GirdPanelColumnCount";
        private PropertyMetadata<int> ColumnCountMetadata;
        private Property<int> ColumnCountProperty;
        public int ColumnCount
        {
            get => ColumnCountProperty.Value;
            set => ColumnCountProperty.Value = value;
        }

        public const string PropertyNameGridSpacing = "GridPanelGridSpacing";
        private PropertyMetadata<Vector2> GridSpacingMetadata;
        private Property<Vector2> GridSpacingProperty;
        public Vector2 GridSpacing
        {
            get => GridSpacingProperty.Value;
            set => GridSpacingProperty.Value = value;
        }

        public const string PropertyNameGridSpacingType = "GridPanelGridSpacingType";
        private PropertyMetadata<PaddingMarginType> GridSpacingTypeMetadata;
        private Property<PaddingMarginType> GridSpacingTypeProperty;
        public PaddingMarginType GridSpacingType
        {
            get => GridSpacingTypeProperty.Value;
            set => GridSpacingTypeProperty.Value = value;
        }

        public GridPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public override void InitializeProperties()
        {
            // The base properties are set up first. The four grid properties are then created with
            // their defaults and kept in the backing fields.
            base.InitializeProperties();

            // property initialization
            RowCountMetadata = CreateProperty(PropertyNameRowCount, "category", "description", true, 1);
            RowCountProperty = GetProperty(RowCountMetadata, false);

            ColumnCountMetadata = CreateProperty(PropertyNameColumnCount, "category", "description", true, 1);
            ColumnCountProperty = GetProperty(ColumnCountMetadata, false);

            GridSpacingMetadata = CreateProperty(PropertyNameGridSpacing, "category", "description", true, Vector2.Zero);
            GridSpacingProperty = GetProperty(GridSpacingMetadata, false);

            GridSpacingTypeMetadata = CreateProperty(PropertyNameGridSpacingType, "category", "description", true, PaddingMarginType.Relative);
            GridSpacingTypeProperty = GetProperty(GridSpacingTypeMetadata, false);
        }

        #region overrides
        protected override Vector2 HandleMeasure(Vector2 parentSize, Vector2 availableSize)
        {
            // The panel's own desired size comes from the base helpers. Margin is then taken off
            // that size, and padding is also taken off the space each child may use.
            float desiredWidth = CalculateDesiredWith(parentSize, availableSize);
            float desiredHeight = CalculateDesiredHeight(parentSize, availableSize);

            Vector2 marginSize = new Vector2(DesiredMargin.X + DesiredMargin.Z, DesiredMargin.Y + DesiredMargin.W);
            Vector2 paddingSize = new Vector2(DesiredPadding.X + DesiredPadding.Z, DesiredPadding.Y + DesiredPadding.W);

            Vector2 calculatedSize = new Vector2(desiredWidth, desiredHeight);
            
            calculatedSize -= marginSize;

            Vector2 childMaxSize = Vector2.Zero;
            
            // Each child is measured against the same space, not against what its siblings leave,
            // and only the widest and tallest results are kept. For children of 80x30 and 50x60,
            // the kept size is 80x60.
            foreach(UIControl child in Children)
            {
                child.Measure(calculatedSize - paddingSize);
                childMaxSize.X = Math.Max(childMaxSize.X, child.DesiredWidth);
                childMaxSize.Y = Math.Max(childMaxSize.Y, child.DesiredHeight);
            }

            Vector2 measureSize = Vector2.Zero;

            // Without a defined width, the panel is as wide as its widest child, with no padding
            // added. With a defined width, it keeps its desired width less margin.
            if(HasDefinedWidth == false)
            {

                measureSize.X = childMaxSize.X;
            }
            else
            {
                measureSize.X = calculatedSize.X;
            }

            // Height follows the same rule as width, using the tallest child.
            if(HasDefinedHeight == false)
            {
                measureSize.Y = childMaxSize.Y;
            }
            else
            {
                measureSize.Y = calculatedSize.Y;
            }

            return measureSize;
        }

        protected override void HandleLayout(Vector2 position, Vector2 size)
        {
            // Child placement is done entirely by the base layout.
            base.HandleLayout(position, size);
        }
        #endregion
    }
}
