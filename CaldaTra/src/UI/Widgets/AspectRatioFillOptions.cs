namespace CaldaTra.UI.Widgets
{
    /// <summary>
    /// FillKeepRatio may leave empty space, while FillStretch may distort the image.
    /// </summary>
    public enum AspectRatioFillOptions
    {
        FillKeepRatio,      // Fill the entire space following aspect ratio
        FillStretch,        // Fill the entire space ignoring aspect ratio
        Absolute,           // Use the intrinisic source rect size
        FillHeight,         // Fill the height and squish/stretch the width with the new height
        FillWidth,          // Fill the width and squish/stretch the height with the new width

        // The other version's names for the same fills.
        Fit = FillKeepRatio,
        Uniform = FillKeepRatio,
        AspectFill = FillKeepRatio,
        AspectScaledToFit = FillKeepRatio,
        MaintainAspectRatioAndFill = FillKeepRatio,
        MinimumUntilAspectMatch = FillKeepRatio,
        Fill = FillStretch,
        Stretch = FillStretch,
        FillRectByHeightCropWidth = FillHeight,
    }
}
