namespace CaldaTra.UI
{
    /// <summary>
    /// Named values for UIControl.UIStyleVariant, numbered as the default theme's designs: RectN is
    /// the builder's design N (variant N - 1: Rect2 the plain white panel tinted by
    /// BackgroundSkinColor, Rect3 the drop-shadow panel), RectTransparent the grey transparent panel.
    /// </summary>
    public enum ViewMode
    {
        Rect2 = 1,
        Rect3 = 2,
        RectTransparent = 7,
    }
}
