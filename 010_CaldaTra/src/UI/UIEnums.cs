using System;

namespace CaldaTra.UI
{
    /// <summary>
    /// Type of dimension to apply to the dimension value
    /// </summary>
    public enum DimensionType
    {
        /// <summary>
        /// Auto means the size comes from the content rather than from a value.
        /// </summary>
        Auto,
        Absolute,
        RelativeToWidth,
        RelativeToHeight,
    }

    /// <summary>
    /// Enum for how to treat rendering within the given bounds
    /// </summary>
    public enum HorizontalAlignment
    {
        Left,
        Right,
        Center,
        Stretch,
    }

    /// <summary>
    /// ENuum for how to treat rendering within the given bounds
    /// </summary>
    public enum VerticalAlignment
    {
        Top,
        Bottom,
        Center,
        Stretch
    }

    /// <summary>
    /// Type of position value to apply to the dimension value
    /// </summary>
    public enum PositionType
    {
        /// <summary>
        /// Relative types scale the value by the parent's width or height.
        /// </summary>
        Absolute,
        RelativeToWidth,
        RelativeToHeight,
    }

    /// <summary>
    /// RelativeMin and RelativeMax scale by the smaller or the larger axis.
    /// </summary>
    public enum PaddingMarginType
    {
        Absolute,
        Relative,

        RelativeX,
        RelativeY,

        RelativeMin,
        RelativeMax,
    }

    /// <summary>
    /// Says what size a render transform's values are relative to.
    /// </summary>
    public enum RenderTransformSizingTypes
    {
        Absolute,
        RelativeToControl,
        RelativeToParent,
        RelativeToScreen,
    }
}
