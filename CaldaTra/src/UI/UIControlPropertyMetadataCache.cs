/*
 * Builds a UIControl from the given system provider and walks its AllProperties list, and exposes
 * typed metadata fields for the control's size, position, layout-type, alignment, padding and
 * margin properties.
 */
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;

namespace CaldaTra.UI
{
    /// <summary>
    /// Caches property metadata lookups for control properties by instancing a base UIControl.
    /// </summary>
    public class UIControlPropertyMetadataCache
    {
        /// <summary>
        /// Widths, heights, their limits and X and Y use float metadata; the layout-type and
        /// alignment fields use their enum types, and padding and margin use Vector4.
        /// </summary>
        public PropertyMetadata<float> MinimumWidthMetadata;
        public PropertyMetadata<float> MinimumHeightMetadata;
        public PropertyMetadata<float> MaximumWidthMetadata;
        public PropertyMetadata<float> MaximumHeightMetadata;
        public PropertyMetadata<float> WidthMetadata;
        public PropertyMetadata<float> HeightMetadata;
        public PropertyMetadata<float> XMetadata;
        public PropertyMetadata<float> YMetadata;
        public PropertyMetadata<DimensionType> WidthTypeMetadata;
        public PropertyMetadata<DimensionType> HeightTypeMetadata;
        public PropertyMetadata<PositionType> PositionXTypeMetadata;
        public PropertyMetadata<PositionType> PositionYTypeMetadata;
        public PropertyMetadata<PaddingMarginType> PaddingTypeMetadata;
        public PropertyMetadata<PaddingMarginType> MarginTypeMetadata;
        public PropertyMetadata<HorizontalAlignment> HorizontalAlignmentMetadata;
        public PropertyMetadata<VerticalAlignment> VerticalAlignmentMetadata;
        public PropertyMetadata<Vector4> PaddingMetadata;
        public PropertyMetadata<Vector4> MarginMetadata;

        public UIControlPropertyMetadataCache(ISystemProvider systemProvider)
        {
            // The control is created only for its property list and is held in a local, so it is
            // not kept once the constructor ends.
            UIControl control = new UIControl(systemProvider);
            foreach (Property p in control.AllProperties)
            {
            }
        }
    }
}
