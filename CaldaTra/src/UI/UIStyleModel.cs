namespace CaldaTra.UI
{
    /// <summary>
    /// Named values for UIControl.UIStyleVariant, numbered as the default theme's designs:
    /// BLUE_WITH_BACKGROUND the plain white panel tinted by BackgroundSkinColor, DOUBLE_PRIMARY the
    /// drop-shadow panel, BLUE the rounded white panel.
    /// </summary>
    public static class UIStyleModel
    {
        public const int BLUE_WITH_BACKGROUND = 1;
        public const int DOUBLE_PRIMARY = 2;
        public const int BLUE = 3;
    }
}
