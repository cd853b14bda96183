/*
 * Lays out children one after another in rows (Horizontal) or columns (Vertical), starting a new
 * row or column when the next child would run past the space left after margin and padding.
 * HandleMeasure turns the spacing properties into a pixel spacing stored in DesiredFlowSpacing. It
 * measures every child and simulates the wrapping to find the size the panel wants. HandleLayout
 * reads that stored spacing and repeats the wrap walk to place each child. Because of that shared
 * field, a measure must happen before layout, or layout uses spacing from an older measure.
 */
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.UI.Widgets.Containers
{
    public class FlowPanel : UIControl
    {
        #region Properties

        #region Desired Flow Spacing

        /// <summary>
        /// HandleMeasure writes this value and HandleLayout reads it, so it links the two passes.
        /// Its X is the gap between children along a row, and its Y is the gap between rows or down
        /// a column.
        /// </summary>
        public Vector2 DesiredFlowSpacing { get; set; }

        #endregion

        #region Direction Property

        public const string PropertyNameDirection = "UIFlowPanelDirection";

        /// <summary>
        /// Like every property field below, this is assigned only in InitializeProperties, and the
        /// accessors dereference it.
        /// </summary>
        private PropertyMetadata<StackPanelDirection> DirectionMetadata;
        private Property<StackPanelDirection> DirectionProperty;

        public StackPanelDirection Direction
        {
            get
            {
                return DirectionProperty.Value;
            }
            set
            {
                DirectionProperty.Value = value;
            }
        }

        #endregion

        #region Horizontal Flow Spacing Property

        public const string PropertyNameHorizontalFlowSpacing = "UIFlowPanelHoriontalSpacing";

        private PropertyMetadata<float> HorizontalFlowSpacingMetadata;
        private Property<float> HorizontalFlowSpacingProperty;
        public float HorizontalFlowSpacing
        {
            get
            {
                return HorizontalFlowSpacingProperty.Value;
            }
            set
            {
                HorizontalFlowSpacingProperty.Value = value;
            }
        }

        #endregion

        #region Vertical Flow Spacing Property

        public const string PropertyNameVerticalFlowSpacing = "UIFlowPanelVerticalSpacing";

        private PropertyMetadata<float> VerticalFlowSpacingMetadata;
        private Property<float> VerticalFlowSpacingProperty;
        public float VerticalFlowSpacing
        {
            get
            {
                return VerticalFlowSpacingProperty.Value;
            }
            set
            {
                VerticalFlowSpacingProperty.Value = value;
            }
        }

        #endregion

        #region Horizontal Flow Spacing Type Property

        public const string PropertyNameHorizontalFlowSpacingType = "UIHorizontalFlowSpacingType";

        private PropertyMetadata<PaddingMarginType> HorizontalFlowSpacingTypeMetadata;
        private Property<PaddingMarginType> HorizontalFlowSpacingTypeProperty;
        public PaddingMarginType HorizontalFlowSpacingType
        {
            get
            {
                return HorizontalFlowSpacingTypeProperty.Value;
            }
            set
            {
                HorizontalFlowSpacingTypeProperty.Value = value;
            }
        }

        #endregion

        #region Vertical Flow Spacing Type Property

        public const string PropertyNameVerticalFlowSpacingType = "UIVerticalFlowSpacingType";

        private PropertyMetadata<PaddingMarginType> VerticalFlowSpacingTypeMetadata;
        private Property<PaddingMarginType> VerticalFlowSpacingTypeProperty;
        public PaddingMarginType VerticalFlowSpacingType
        {
            get
            {
                return VerticalFlowSpacingTypeProperty.Value;
            }
            set
            {
                VerticalFlowSpacingTypeProperty.Value = value;
            }
        }

        #endregion

        #endregion

        #region Constructor / Initialization

        public FlowPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// The defaults are Horizontal flow, zero spacing on both axes, and RelativeMin spacing
        /// types. With zero spacing, every spacing type yields 0.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            DirectionMetadata = CreateProperty<StackPanelDirection>(PropertyNameDirection, "category", "description", true, "Template", StackPanelDirection.Horizontal);
            DirectionProperty = GetProperty(DirectionMetadata);

            HorizontalFlowSpacingMetadata = CreateProperty<float>(PropertyNameHorizontalFlowSpacing, "category", "description", true, "Template", 0.0f);
            HorizontalFlowSpacingProperty = GetProperty(HorizontalFlowSpacingMetadata);

            VerticalFlowSpacingMetadata = CreateProperty<float>(PropertyNameVerticalFlowSpacing, "category", "description", true, "Template", 0.0f);
            VerticalFlowSpacingProperty = GetProperty(VerticalFlowSpacingMetadata);

            HorizontalFlowSpacingTypeMetadata = CreateProperty<PaddingMarginType>(PropertyNameHorizontalFlowSpacingType, "category", "description", true, "Template", PaddingMarginType.RelativeMin);
            HorizontalFlowSpacingTypeProperty = GetProperty(HorizontalFlowSpacingTypeMetadata);

            VerticalFlowSpacingTypeMetadata = CreateProperty<PaddingMarginType>(PropertyNameVerticalFlowSpacingType, "category", "description", true, "Template", PaddingMarginType.RelativeMin);
            VerticalFlowSpacingTypeProperty = GetProperty(VerticalFlowSpacingTypeMetadata);
        }

        #endregion

        /// <summary>
        /// Measures all children against the padded inner area and simulates the flow to find the
        /// content size. For each axis without a defined size, it returns that content size plus
        /// the padding. For each axis with a defined size, it returns selfSize, which is the
        /// designated size minus the margin.
        /// </summary>
        protected override Vector2 HandleMeasure(Vector2 parentSize, Vector2 availableSize)
        {
            float designatedWidth = CalculateDesiredWith(parentSize, availableSize);
            float designatedHeight = CalculateDesiredHeight(parentSize, availableSize);

            Vector2 parentMargin = new Vector2(DesiredMargin.X + DesiredMargin.Z, DesiredMargin.Y + DesiredMargin.W);
            Vector2 parentPadding = new Vector2(DesiredPadding.X + DesiredPadding.Z, DesiredPadding.Y + DesiredPadding.W);
            Vector2 selfSize = new Vector2(designatedWidth, designatedHeight);

            selfSize -= parentMargin;
            // The spacing is computed from the size after the margin is removed but before the
            // padding is removed, so relative spacing types scale with that size.
            DesiredFlowSpacing = CalculateDesiredFlowSpacing(selfSize);
            Vector2 sizeAvailableForChildren = selfSize - parentPadding;

            Vector2 measuredSize = Vector2.Zero;
            Vector2 maxChild = Vector2.Zero;
            float maxColumnWidth = 0f, maxRowHeight = 0f;

            for (int i = 0; i < Children.Count; i++)
            {
                UIControl child = Children[i];
                // Every child is measured against the same full inner area, even when the panel's
                // own size is fixed.
                child.Measure(sizeAvailableForChildren);

                // When both dimensions are defined, the flow simulation is skipped. measuredSize
                // stays zero and is not used, because both results come from selfSize.
                if (HasDefinedHeight && HasDefinedWidth)
                {
                    continue;
                }

                // Spacing is added to every child, including the last one in a row or column, and
                // is removed once at the end.
                Vector2 desiredSize = new Vector2(child.DesiredWidth, child.DesiredHeight) + DesiredFlowSpacing;

                switch (Direction)
                {
                    case StackPanelDirection.Vertical:
                        // The wrap test compares against the height available to the children,
                        // which excludes margin and padding.
                        if (maxChild.Y + desiredSize.Y > sizeAvailableForChildren.Y)
                        {
                            // Closes the current column. The column's height feeds the
                            // tallest-column maximum, its widest child is added to the total
                            // width, and the current child opens the next column.
                            measuredSize.Y = Math.Max(measuredSize.Y, maxChild.Y);
                            maxChild.X += maxColumnWidth;
                            measuredSize.X += maxColumnWidth;
                            maxColumnWidth = 0f;
                            maxChild.Y = 0f + desiredSize.Y;
                            maxColumnWidth = desiredSize.X;
                        }
                        else
                        {
                            maxChild.Y += desiredSize.Y;
                            maxColumnWidth = Math.Max(maxColumnWidth, desiredSize.X);
                        }
                        break;
                    case StackPanelDirection.Horizontal:
                        // For example, with an available width of 100 and children 40 wide with spacing
                        // included, two fit at 80. The third would reach 120, so it moves to a new
                        // row and maxChild.X becomes 40.
                        if (maxChild.X + desiredSize.X > sizeAvailableForChildren.X)
                        {
                            // Closes the current row and starts the next row with this child. If
                            // the very first child is already wider than the area, this branch
                            // runs on an empty row, so it adds zero height and the child still
                            // begins the first row.
                            measuredSize.X = Math.Max(measuredSize.X, maxChild.X);
                            maxChild.Y += maxRowHeight;
                            measuredSize.Y += maxRowHeight;
                            maxRowHeight = 0f;
                            maxChild.X = 0f + desiredSize.X;
                            maxRowHeight = desiredSize.Y;
                        }
                        else
                        {
                            maxChild.X += desiredSize.X;
                            maxRowHeight = Math.Max(maxRowHeight, desiredSize.Y);
                        }
                        break;
                }
            }

            // Adds the last open row or column, which the loop never closes. For example, take a
            // width of 100 and three children that are 40x30 with spacing 10 included. The first
            // row is 80 wide, and the third child opens a second row. That gives 80x60, which
            // becomes 70.1x50.1 once 0.99 of the spacing is taken off.
            switch (Direction)
            {
                case StackPanelDirection.Vertical:
                    measuredSize.X += maxColumnWidth;
                    measuredSize.Y = Math.Max(measuredSize.Y, maxChild.Y);
                    measuredSize -= DesiredFlowSpacing * 0.99f; //Removes the spacing added after the last element.
                    break;
                case StackPanelDirection.Horizontal:
                    measuredSize.Y += maxRowHeight;
                    measuredSize.X = Math.Max(measuredSize.X, maxChild.X);
                    measuredSize -= DesiredFlowSpacing * 0.99f; //Removes the spacing added after the last element.
                    break;
            }

            // Padding is added back only on axes that take their size from the content.
            Vector2 preferredSize = Vector2.Zero;
            if (!HasDefinedWidth)
            {
                preferredSize.X = measuredSize.X + parentPadding.X;
            }
            else
            {
                preferredSize.X = selfSize.X;
            }

            if (!HasDefinedHeight)
            {
                preferredSize.Y = measuredSize.Y + parentPadding.Y;
            }
            else
            {
                preferredSize.Y = selfSize.Y;
            }

            return preferredSize;
        }

        /// <summary>
        /// Walks the children in order from the padded origin, moving along the flow axis by each
        /// child's desired extent plus spacing. It wraps back to the origin of the flow axis when a
        /// child would pass the limit. Every child is given the full inner size rather than its
        /// desired size, so only its position depends on the flow.
        /// </summary>
        protected override void HandleLayout(Vector2 position, Vector2 size)
        {
            //First get the starting point.
            Vector2 currentRenderPosition = position + new Vector2(DesiredPadding.X, DesiredPadding.Y);
            // This is the padded origin, kept fixed so each wrap can return the flow axis to it.
            Vector2 elementBasePosition = currentRenderPosition;

            Vector2 decreasePerSize = new Vector2(DesiredPadding.X + DesiredPadding.Z, DesiredPadding.Y + DesiredPadding.W);

            // figure out how large everything wants to be
            Vector2 allChildrenMaxSize = Vector2.Zero;
            // isFirst makes only the first child's wrap test include one extra spacing. Later
            // children are tested without it.
            bool isFirst = true;

            //elements fill up in a row when out of the way, then drop down one row and start over
            switch (Direction)
            {
                case StackPanelDirection.Vertical:
                    {
                        foreach (UIControl child in Children)
                        {
                            //If we need to increase rows.
                            float newX = currentRenderPosition.Y + child.DesiredHeight;

                            if (isFirst)
                            {
                                isFirst = false;
                                newX += DesiredFlowSpacing.Y;
                            }

                            // The limit is the height left for the children once margin and
                            // padding are taken off, measured from the padded origin. A single child
                            // taller than that still wraps once and is then placed anyway.
                            if (newX > (elementBasePosition.Y + DesiredHeight - DesiredMargin.Y - DesiredMargin.W - decreasePerSize.Y))
                            {
                                currentRenderPosition.Y = elementBasePosition.Y;
                                // Each new column is offset by the widest child in the previous
                                // column, and the running width is reset for the new column.
                                currentRenderPosition.X = currentRenderPosition.X + allChildrenMaxSize.X + DesiredFlowSpacing.X;
                                allChildrenMaxSize.X = 0f;
                            }

                            // This runs after any reset, so the child that opens a new column
                            // counts toward that column's width.
                            allChildrenMaxSize.X = Math.Max(allChildrenMaxSize.X, child.DesiredWidth);

                            //Actually do the layout for the element.
                            LayoutElement(child, currentRenderPosition, size - decreasePerSize);

                            //Position the next element after spacing.
                            currentRenderPosition.Y = currentRenderPosition.Y + child.DesiredHeight + DesiredFlowSpacing.Y;
                        }
                    }
                    break;
                case StackPanelDirection.Horizontal:
                    {
                        foreach (UIControl child in Children)
                        {
                            //If we need to increase rows.
                            float newX = currentRenderPosition.X + child.DesiredWidth;

                            // The horizontal case mirrors the vertical one, with X as the flow
                            // axis and rows in place of columns.
                            if (isFirst)
                            {
                                isFirst = false;
                                newX += DesiredFlowSpacing.X;
                            }

                            // A wrap occurs only when the child would extend beyond the width left
                            // for the children, without margin and padding, from the padded origin.
                            if (newX > (elementBasePosition.X + DesiredWidth - DesiredMargin.X - DesiredMargin.Z - decreasePerSize.X))
                            {
                                currentRenderPosition.X = elementBasePosition.X;
                                // Rows advance by the tallest child of the previous row only.
                                currentRenderPosition.Y = currentRenderPosition.Y + allChildrenMaxSize.Y + DesiredFlowSpacing.Y;
                                allChildrenMaxSize.Y = 0f;
                            }

                            // Tracks the tallest child of the current row. After a wrap, the child
                            // that opens the row sets the starting value.
                            allChildrenMaxSize.Y = Math.Max(allChildrenMaxSize.Y, child.DesiredHeight);

                            //Actually do the layout for the element.
                            LayoutElement(child, currentRenderPosition, size - decreasePerSize);

                            //Position the next element after spacing.
                            currentRenderPosition.X = currentRenderPosition.X + child.DesiredWidth + DesiredFlowSpacing.X;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts each spacing property into pixels against the given size. For example, with a
        /// size of 200x100 and spacing 0.05, Relative gives 10 horizontally and 5 vertically, while
        /// RelativeMin gives 5 on both axes.
        /// </summary>
        private Vector2 CalculateDesiredFlowSpacing(Vector2 size)
        {
            return new Vector2(CalculateDesiredFlowSpacingForSide(HorizontalFlowSpacingType, HorizontalFlowSpacing, size.X, size), CalculateDesiredFlowSpacingForSide(VerticalFlowSpacingType, VerticalFlowSpacing, size.Y, size));
        }

        /// <summary>
        /// givenSide matters only for Relative. The other relative types use the full size, and a
        /// type not listed here yields 0.
        /// </summary>
        private float CalculateDesiredFlowSpacingForSide(PaddingMarginType spacingType, float spacingSize, float givenSide, Vector2 size)
        {
            switch (spacingType)
            {
                case PaddingMarginType.Absolute:
                    return spacingSize;
                case PaddingMarginType.Relative:
                    return givenSide * spacingSize;
                case PaddingMarginType.RelativeMax:
                    return Math.Max(size.X, size.Y) * spacingSize;
                case PaddingMarginType.RelativeMin:
                    return Math.Min(size.X, size.Y) * spacingSize;
                case PaddingMarginType.RelativeX:
                    return size.X * spacingSize;
                case PaddingMarginType.RelativeY:
                    return size.Y * spacingSize;
            }

            return 0f;
        }
    }
}
