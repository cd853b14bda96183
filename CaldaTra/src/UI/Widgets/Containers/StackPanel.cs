/*
 * Lays children out one after another along a horizontal or vertical direction, with a gap between
 * neighbours that is either absolute or a fraction of the panel's size. Measure computes the gap
 * into DesiredStackSpacing and measures each child. For an axis without a defined size, it sums
 * child extents along the direction, takes the largest across it, and adds the gaps and padding.
 * HandleLayout then reads DesiredStackSpacing and the children's desired sizes, so Measure must
 * have run first.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.UI.Widgets.Containers
{
    /// <summary>
    /// 模拟盒子模型，进行定制化的布局
    /// </summary>
    public class StackPanel : UIControl
    {
        /// <summary>
        /// Gap between neighbours from the last Measure, set only on the stacking axis.
        /// HandleLayout reads it.
        /// </summary>
        public Vector2 DesiredStackSpacing { get; set; }

        /// <summary>
        /// Direction defaults to Horizontal, spacing to 0 and spacing type to Relative. The
        /// accessors read fields that stay null until InitializeProperties has run.
        /// </summary>
        public const string PropertyNameDirection = "UIStackPanelDirection";
        private PropertyMetadata<StackPanelDirection> DirectionMetadata;
        private Property<StackPanelDirection> DirectionProperty;
        public StackPanelDirection Direction
        {
            get => DirectionProperty.Value;
            set => DirectionProperty.Value = value;
        }

        public const string PropertyNameStackSpacing = "UIStackPanelSpacing";
        private PropertyMetadata<float> StackSpacingMetadata;
        private Property<float> StackSpacingProperty;
        public float StackSpacing
        {
            get => StackSpacingProperty.Value;
            set => StackSpacingProperty.Value = value;
        }

        public const string PropertyNameStackSpacingType = "UIStackPanelSpacingType";
        private PropertyMetadata<PaddingMarginType> StackSpacingTypeMetadata;
        private Property<PaddingMarginType> StackSpacingTypeProperty;
        public PaddingMarginType StackSpacingType
        {
            get => StackSpacingTypeProperty.Value;
            set => StackSpacingTypeProperty.Value = value;
        }


        public StackPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            DirectionMetadata = CreateProperty(PropertyNameDirection, "category", "description", true, "Template", StackPanelDirection.Horizontal);
            DirectionProperty = GetProperty(DirectionMetadata, false);

            StackSpacingMetadata = CreateProperty(PropertyNameStackSpacing, "category", "description", true, "Template", 0.0f);
            StackSpacingProperty = GetProperty(StackSpacingMetadata, false);

            StackSpacingTypeMetadata = CreateProperty(PropertyNameStackSpacingType, "category", "description", true, "Template", PaddingMarginType.Relative);
            StackSpacingTypeProperty = GetProperty(StackSpacingTypeMetadata, false);
        }

        #region overrides
        protected override Vector2 HandleMeasure(Vector2 parentSize, Vector2 availableSize)
        {
            float desiredWidth = CalculateDesiredWith(parentSize, availableSize);
            float desiredHeight = CalculateDesiredHeight(parentSize, availableSize);

            // calculate sizes
            Vector2 marginSize = new Vector2(DesiredMargin.X + DesiredMargin.Z, DesiredMargin.Y + DesiredMargin.W);
            Vector2 paddingSize = new Vector2(DesiredPadding.X + DesiredPadding.Z, DesiredPadding.Y + DesiredPadding.W);

            Vector2 calculatedSize = new Vector2(desiredWidth, desiredHeight);

            // The size passed for children to measure
            calculatedSize -= marginSize;
             
            // Reset first, so a direction other than Horizontal or Vertical leaves no gap.
            DesiredStackSpacing = Vector2.Zero;

            switch (Direction)
            {
                case (StackPanelDirection.Horizontal):
                {
                        DesiredStackSpacing = new Vector2(CalculateDesiredStackSpacing(calculatedSize), 0);
                    break;
                }
                case (StackPanelDirection.Vertical):
                {
                        DesiredStackSpacing = new Vector2(0, CalculateDesiredStackSpacing(calculatedSize));
                    break;
                }
            }

            // Gaps sit only between children, hence Count - 1. With no children the factor is -1,
            // so the total is one negative gap.
            Vector2 allStackSpacing = DesiredStackSpacing * (Children.Count - 1);

            Vector2 childDesiredTotalSize = Vector2.Zero;
            
            // Every child is measured against the same space: the panel size less padding and all
            // gaps, not what earlier children left. Horizontal example: width 200, padding 10 and
            // 10, a gap of 10 and three children give each child 160. Widths of 40, 50 and 30 then
            // give a measured width of 120 + 20 + 20 = 160.
            foreach(UIControl child in Children)
            {
                child.Measure(calculatedSize - (paddingSize + allStackSpacing));
                switch (Direction)
                {
                    case (StackPanelDirection.Horizontal):
                    {
                        childDesiredTotalSize.X += child.DesiredWidth;
                        childDesiredTotalSize.Y = Math.Max(childDesiredTotalSize.Y, child.DesiredHeight);
                        break;
                    }
                    case (StackPanelDirection.Vertical):
                    {
                        childDesiredTotalSize.X = Math.Max(childDesiredTotalSize.X, child.DesiredWidth);
                        childDesiredTotalSize.Y  += child.DesiredHeight;
                        break;
                    }
                }
            }

            childDesiredTotalSize += allStackSpacing;

            Vector2 measureSize = Vector2.Zero;

            // Without a defined width, the content size plus padding is used. With a defined
            // width, the desired width less margin is used. Height follows the same rule.
            if(HasDefinedWidth == false)
            {

                measureSize.X = childDesiredTotalSize.X + paddingSize.X;
            }
            else
            {
                measureSize.X = calculatedSize.X;
            }

            if(HasDefinedHeight == false)
            {
                measureSize.Y = childDesiredTotalSize.Y + paddingSize.Y;
            }
            else
            {
                measureSize.Y = calculatedSize.Y;
            }

            return measureSize;
        }
        /// <summary>
        /// child 的具体布局展开，实现stackpanel的功能
        /// </summary>
        /// <param name="position"></param>
        /// <param name="size"></param>
        protected override void HandleLayout(Vector2 position, Vector2 size)
        {
            // The first child starts inside the left and top padding. availableSize holds the
            // total padding, and each child is offered the layout size minus it.
            Vector2 calculatedPosition = position + new Vector2(this.DesiredPadding.X, this.DesiredPadding.Y);
            Vector2 availableSize = new Vector2(DesiredPadding.X + DesiredPadding.Z, DesiredPadding.Y + DesiredPadding.W);

            switch (Direction)
            {
                case StackPanelDirection.Horizontal:
                {
                    foreach(UIControl child in Children)
                    {
                        LayoutElement(child, calculatedPosition, size - availableSize);
                        // Advances by the child's desired width, not its laid-out width, plus the
                        // gap from Measure.
                        calculatedPosition.X += child.DesiredWidth + DesiredStackSpacing.X;
                    };
                    break;
                }
                case StackPanelDirection.Vertical:
                {
                    foreach(UIControl child in Children)
                    {
                        LayoutElement(child, calculatedPosition, size - availableSize);
                        // Vertical stacking advances by the child's desired height plus the
                        // vertical gap in the same way.
                        calculatedPosition.Y += child.DesiredHeight + DesiredStackSpacing.Y;
                    };
                    break;
                }
            }

        }

        /// <summary>
        /// Relative follows the stacking axis, RelativeX and RelativeY use a fixed axis, and
        /// RelativeMax and RelativeMin use the larger or smaller one. For size 200 by 100 and
        /// StackSpacing 0.1: Relative gives 20 horizontally and 10 vertically, RelativeMax 20,
        /// RelativeMin 10, and Absolute 0.1.
        /// </summary>
        private float CalculateDesiredStackSpacing(Vector2 size)
        {
            switch (StackSpacingType)
            {
                case PaddingMarginType.Absolute:
                {
                    return StackSpacing;
                }
                case PaddingMarginType.Relative:
                {
                    switch (Direction)
                    {
                        case StackPanelDirection.Horizontal:
                        {
                            return size.X * StackSpacing;
                        }
                        case StackPanelDirection.Vertical:
                        {
                            return size.Y * StackSpacing;
                        }
                    }                    
                    // Relative with a direction that matches neither case falls through to the
                    // final return of 0.
                    break;
                }
                case PaddingMarginType.RelativeMax:
                {
                    return Math.Max(size.X, size.Y) * StackSpacing;
                }
                case PaddingMarginType.RelativeMin:
                {
                    return Math.Min(size.X, size.Y) * StackSpacing;
                }
                case PaddingMarginType.RelativeX:
                {
                    return size.X * StackSpacing;
                }
                case PaddingMarginType.RelativeY:
                {
                    return size.Y * StackSpacing;
                }                
            }

            return 0.0f;
        }
        #endregion
    }
}
