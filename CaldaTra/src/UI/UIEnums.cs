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

        // The screens were written against another version's names; each is the value its
        // callers' use and comments mean.
        // Sized by the content (stacks and flows that grow with their children so a scroller has
        // something to scroll).
        AUTO = Auto,
        AutoSize = Auto,
        Autosize = Auto,
        AutoGrow = Auto,
        Content = Auto,
        CONTENT = Auto,
        Contents = Auto,
        Children = Auto,
        Constrained = Auto,
        Dependent = Auto,
        Dynamic = Auto,
        FIT = Auto,
        FLEX = Auto,
        Stars = Auto,
        Infinity = Auto,
        INFINITY = Auto,
        INHERIT = Auto,
        FillContext = Auto,
        MatchLayoutContainer = Auto,
        OppositeSiblingsSize = Auto,
        Pixel = Auto,
        Static = Auto,
        Manual = Auto,
        FromFixed = Auto,
        // The state editor's lists (their only callers) grow with their items.
        ABSOLUTE = Auto,
        // Its callers are vertical stacks of rows sized in fractions of the space offered (the UI
        // editor's properties and the object overview's property lists), which grow with their rows.
        Percent = Auto,
        // A fixed size in UI units.
        Fixed = Absolute,
        // A height set against the parent's width, so the same number as the width keeps the
        // control's shape (square icons and tiles).
        Aspect = RelativeToWidth,
        ASPECT = RelativeToWidth,
        aspect = RelativeToWidth,
        AspectRatio = RelativeToWidth,
        Aspectratio = RelativeToWidth,
        AspectLocked = RelativeToWidth,
        AspectRatioBasedScalars = RelativeToWidth,
        IsAspectRatioBasedOnX = RelativeToWidth,
        Ratio = RelativeToWidth,
        Proportional = RelativeToWidth,
        PropToWidth = RelativeToWidth,
        Scaled = RelativeToWidth,
        ScaledToWidth = RelativeToWidth,
        Square = RelativeToWidth,
        Width = RelativeToWidth,
        RelativeToContainersWidth = RelativeToWidth,
        ManualSpecifiedAsPercent = RelativeToWidth,
        FillParentBasedOnGenericRatio = RelativeToWidth,
        GLOBAL = RelativeToWidth,
        // A width as a fraction of the parent's width.
        PercentageOfParent = RelativeToWidth,
        FillThird = RelativeToWidth,
        // A width set against the parent's height, the same shape-keeping rule on the other axis.
        AspectConstrained = RelativeToHeight,
        AspectParentHeight = RelativeToHeight,
        ControlHeight = RelativeToHeight,
        HeightParentRelative = RelativeToHeight,
        ReverseAspectratio = RelativeToHeight,
        ScaledToHeight = RelativeToHeight,
        SquarePeg = RelativeToHeight,
        // Its caller, the game picker's icon, gives the same fraction as its height: a square icon.
        AbsolutePixels = RelativeToHeight,
        // A height as a fraction of the parent's height; the few width callers say RelativeToWidth.
        Relative = RelativeToHeight,
        RelativeParent = RelativeToHeight,
        Percentage = RelativeToHeight,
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

        // The same alignments under the other version's names.
        LEFT = Left,
        left = Left,
        SnapLeft = Left,
        RIGHT = Right,
        right = Right,
        CENTER = Center,
        Centered = Center,
        Middle = Center,
        middle = Center,
        FromCenter = Center,
    }

    /// <summary>
    /// ENuum for how to treat rendering within the given bounds
    /// </summary>
    public enum VerticalAlignment
    {
        Top,
        Bottom,
        Center,
        Stretch,

        // The same alignments under the other version's names; Text centres a text line.
        TOP = Top,
        top = Top,
        Up = Top,
        SnapTop = Top,
        BOTTOM = Bottom,
        bottom = Bottom,
        CENTER = Center,
        Middle = Center,
        middle = Center,
        FromCenter = Center,
        Text = Center,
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

        // Percentage spacing is a fraction of the parent; Border padding is given in pixel units.
        Percentage = Relative,
        Border = Absolute,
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

        // An offset given as a fraction of the parent the control sits in.
        Relative = RelativeToParent,
    }
}
