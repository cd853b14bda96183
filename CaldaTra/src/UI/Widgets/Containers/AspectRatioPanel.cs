/*
 * Sizes and places each child inside this panel's padded area according to the FillOptions mode.
 * HandleMeasure measures the children: a child that has the AspectRatio property is given a size
 * derived from that ratio, and any other child is given the whole inner area. HandleLayout then
 * puts every child at the same padded origin, so children overlap. It scales each child's measured
 * size by the same fill mode and centers it on the axis that has room left. Both passes read the
 * fill mode through properties that InitializeProperties creates, so it must run before either
 * pass.
 */
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.UI.Widgets.Containers
{
    public class AspectRatioPanel : UIControl
    {
        #region Properties

        #region Fill Options Property

        public const string PropertyNameFillOptions = "UIAspectRationPanelFill";

        /// <summary>
        /// Both property fields are assigned only in InitializeProperties, and the FillOptions
        /// accessors dereference FillOptionsProperty, so those accessors depend on that call having
        /// run.
        /// </summary>
        private PropertyMetadata<AspectRatioFillOptions> FillOptionsMetadata;
        private Property<AspectRatioFillOptions> FillOptionsProperty;

        public AspectRatioFillOptions FillOptions
        {
            get
            {
                return FillOptionsProperty.Value;
            }
            set
            {
                FillOptionsProperty.Value = value;
            }
        }

        #endregion

        #region Aspect Ratio Property

        public const string PropertyNameAspectRatio = "UIAspectPanelRatio";

        /// <summary>
        /// HandleMeasure looks up this metadata on each child, not on the panel. A child that has
        /// the property is measured to its own ratio, and the others are measured without one.
        /// </summary>
        public PropertyMetadata<Vector2> AspectRatioMetadata;
        private Property<Vector2> AspectRatioProperty;

        public Vector2 AspectRatio
        {
            get
            {
                return AspectRatioProperty.Value;
            }
            set
            {
                AspectRatioProperty.Value = value;
            }
        }

        #endregion

        #endregion

        #region Constructor / Initialization

        public AspectRatioPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// Registers both properties after the base ones. The fill mode defaults to FillKeepRatio
        /// and the ratio defaults to Vector2.Zero.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // FillOptionsProperty is fetched through the metadata just created, so these two steps
            // must stay in this order.
            FillOptionsMetadata = CreateProperty<AspectRatioFillOptions>(PropertyNameFillOptions, "category", "description", true, AspectRatioFillOptions.FillKeepRatio);
            FillOptionsProperty = GetProperty(FillOptionsMetadata);

            AspectRatioMetadata = CreateProperty<Vector2>(PropertyNameAspectRatio, "category", "description", true, Vector2.Zero);
            AspectRatioProperty = GetProperty(AspectRatioMetadata);
        }

        #endregion

        /// <summary>
        /// Returns the size this panel wants. The designated size loses the margin to give
        /// selfSize, and then loses the padding to give the area offered to children. Each child is
        /// measured against that area, and the largest child width and height are tracked
        /// separately. Any axis without a defined size takes that child maximum. Any axis with a
        /// defined size takes selfSize.
        /// </summary>
        protected override Vector2 HandleMeasure(Vector2 parentSize, Vector2 availableSize)
        {
            float designatedWidth = CalculateDesiredWith(parentSize, availableSize);
            float designatedHeight = CalculateDesiredHeight(parentSize, availableSize);

            Vector2 parentMargin = new Vector2(DesiredMargin.X + DesiredMargin.Z, DesiredMargin.Y + DesiredMargin.W);
            Vector2 parentPadding = new Vector2(DesiredPadding.X + DesiredPadding.Z, DesiredPadding.Y + DesiredPadding.W);
            Vector2 selfSize = new Vector2(designatedWidth, designatedHeight);

            selfSize -= parentMargin;
            // Padding is removed only for the children; selfSize keeps it, and a defined dimension
            // is reported from selfSize.
            Vector2 sizeAvailableForChildren = selfSize - parentPadding;
            Vector2 maxElementDesiredSize = Vector2.Zero;

            // calculate max size of child elements.
            foreach (UIControl child in Children)
            {
                // Only children that carry the AspectRatio property are resized by the fill mode;
                // others get the full inner area.
                if (!child.HasProperty(AspectRatioMetadata))
                {
                    child.Measure(sizeAvailableForChildren);
                }
                else
                {
                    // The ratio comes from the child, but the fill mode comes from this panel.
                    Vector2 ratio = child.GetValue(AspectRatioMetadata);
                    Vector2 actualSize = new Vector2(sizeAvailableForChildren.X, sizeAvailableForChildren.Y);

                    switch (FillOptions)
                    {
                        // Absolute keeps the full inner area that actualSize already holds.
                        case AspectRatioFillOptions.Absolute:
                            actualSize.X = sizeAvailableForChildren.X;
                            actualSize.Y = sizeAvailableForChildren.Y;
                            break;
                        // The height stays full and the width follows the ratio. For example, with
                        // an inner area of 200x100 and a ratio of 16x9, the scale is 100/9 ≈
                        // 11.11, so the child is measured at about 177.8x100.
                        case AspectRatioFillOptions.FillHeight:

                            float amtScalingByY = sizeAvailableForChildren.Y / ratio.Y;
                            float xToUse = ratio.X * amtScalingByY;
                            actualSize.X = xToUse;
                            break;
                        // The width stays full and the height follows the ratio: an area of
                        // 200x100 with ratio 16x9 scales by 12.5, giving 200x112.5.
                        case AspectRatioFillOptions.FillWidth:

                            float amtScalingByX = sizeAvailableForChildren.X / ratio.X;
                            float yToUse = ratio.Y * amtScalingByX;
                            actualSize.Y = yToUse;
                            break;
                        // Uses the smaller of the two scales, so the ratio box fits inside the
                        // area. For an area of 200x100 and a ratio of 16x9, the X scale is 12.5
                        // and the Y scale is about 11.11. The X scale is not smaller, so the width
                        // becomes 16 × 11.11 ≈ 177.8 and the height stays 100.
                        case AspectRatioFillOptions.FillKeepRatio:

                            float amtScalingByXX = sizeAvailableForChildren.X / ratio.X;
                            float amtScalingByYY = sizeAvailableForChildren.Y / ratio.Y;

                            if (amtScalingByXX < amtScalingByYY)
                            {
                                actualSize.Y = ratio.Y * amtScalingByXX;
                            }
                            else
                            {
                                actualSize.X = ratio.X * amtScalingByYY;
                            }

                            break;
                    }

                    child.Measure(actualSize);
                }

                // The two maxima may come from different children: children of 100x20 and 40x80
                // give 100x80.
                maxElementDesiredSize.X = Math.Max(maxElementDesiredSize.X, child.DesiredWidth);
                maxElementDesiredSize.Y = Math.Max(maxElementDesiredSize.Y, child.DesiredHeight);
            }

            Vector2 preferredSize = Vector2.Zero;
            // Without a defined width the panel reports the widest child, with no padding added
            // back.
            if (!HasDefinedWidth)
            {
                preferredSize.X = maxElementDesiredSize.X;
            }
            else
            {
                preferredSize.X = selfSize.X;
            }

            if (!HasDefinedHeight)
            {
                preferredSize.Y = maxElementDesiredSize.Y;
            }
            else
            {
                preferredSize.Y = selfSize.Y;
            }

            return preferredSize;
        }

        /// <summary>
        /// Each child gets a rectangle that starts at the padded origin and spans the size minus
        /// the padding. That rectangle is then adjusted by the fill mode, which scales the child's
        /// measured DesiredWidth and DesiredHeight rather than reading the child's AspectRatio
        /// property.
        /// </summary>
        protected override void HandleLayout(Vector2 position, Vector2 size)
        {
            //First get the starting point.
            Vector2 currentRenderPosition = position + new Vector2(DesiredPadding.X, DesiredPadding.Y);
            // This is the total padding on each axis, taken off the size passed in to give the
            // area a child may use.
            Vector2 decreasePerSize = new Vector2(DesiredPadding.X + DesiredPadding.Z, DesiredPadding.Y + DesiredPadding.W);

            foreach (UIControl child in Children)
            {
                // figure out how large the control wants to be
                Vector2 desiredSize = new Vector2(child.DesiredWidth, child.DesiredHeight);

                //Where we want to render the item, including available space.
                Vector4 renderRectangle = new Vector4(currentRenderPosition.X, currentRenderPosition.Y, size.X - decreasePerSize.X, size.Y - decreasePerSize.Y);

                // An unmodified copy is kept because the switch overwrites renderRectangle. The
                // centering offsets still need the original width and height.
                Vector4 availableRenderRectangle = new Vector4(renderRectangle.X, renderRectangle.Y, renderRectangle.Z, renderRectangle.W);

                switch (FillOptions)
                {
                    // Absolute uses the child's measured size and centers it. With 300 available
                    // and a desired width of 100, X moves by (300 - 100) / 2 = 100. A child larger
                    // than the area gets a negative offset.
                    case AspectRatioFillOptions.Absolute:
                        renderRectangle.Z = desiredSize.X;
                        renderRectangle.W = desiredSize.Y;

                        renderRectangle.X = renderRectangle.X + ((availableRenderRectangle.Z - desiredSize.X) / 2);
                        renderRectangle.Y = renderRectangle.Y + ((availableRenderRectangle.W - desiredSize.Y) / 2);
                        break;
                    // The child fills the full height. Its width is its measured width scaled by
                    // the same factor, and it is centered horizontally in the leftover width.
                    case AspectRatioFillOptions.FillHeight:

                        float amtScalingByY = availableRenderRectangle.W / desiredSize.Y;
                        float xToUse = desiredSize.X * amtScalingByY;

                        float remainingX = availableRenderRectangle.Z - xToUse;
                        renderRectangle.X = renderRectangle.X + (remainingX / 2);

                        renderRectangle.Z = xToUse;
                        break;
                    // The child fills the full width. Its height is scaled by the same factor, and
                    // it is centered vertically.
                    case AspectRatioFillOptions.FillWidth:

                        float amtScalingByX = availableRenderRectangle.Z / desiredSize.X;
                        float yToUse = desiredSize.Y * amtScalingByX;

                        float remainingY = availableRenderRectangle.W - yToUse;
                        renderRectangle.Y = renderRectangle.Y + (remainingY / 2);

                        renderRectangle.W = yToUse;
                        break;
                    // The smaller scale wins and the other axis is centered. For an area of
                    // 300x100 and a desired size of 160x90, the scales are 1.875 and about 1.111.
                    // The Y scale is used, so the width becomes about 177.8 and X moves by (300 -
                    // 177.8) / 2 ≈ 61.1.
                    case AspectRatioFillOptions.FillKeepRatio:

                        float amtScalingByXX = availableRenderRectangle.Z / desiredSize.X;
                        float amtScalingByYY = availableRenderRectangle.W / desiredSize.Y;

                        if (amtScalingByXX < amtScalingByYY)
                        {
                            renderRectangle.W = desiredSize.Y * amtScalingByXX;
                            renderRectangle.Y = renderRectangle.Y + ((availableRenderRectangle.W - renderRectangle.W) / 2);
                        }
                        else
                        {
                            renderRectangle.Z = desiredSize.X * amtScalingByYY;
                            renderRectangle.X = renderRectangle.X + ((availableRenderRectangle.Z - renderRectangle.Z) / 2);
                        }

                        break;
                }

                // The final position and size go to the base layout routine for this child.
                LayoutElement(child, new Vector2(renderRectangle.X, renderRectangle.Y), new Vector2(renderRectangle.Z, renderRectangle.W));
            }
        }
    }
}
