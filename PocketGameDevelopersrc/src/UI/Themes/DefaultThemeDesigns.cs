namespace PocketGameDeveloper.src.UI.Themes
{
    /// <summary>
    /// The style variants (UIControl.UIStyleVariant) of the default theme. Empty is variant 0,
    /// the one UITheme.GetStyle falls back to; design N of the builder is variant N - 1.
    /// </summary>
    public enum DefaultThemeDesigns
    {
        Empty = 0,
        PureWhite = 1,
        DropShadow = 2,
        RoundedWhite = 3,
        Grey = 4,
        InsetGrey = 5,
        GrayTransparent = 7,
    }
}
