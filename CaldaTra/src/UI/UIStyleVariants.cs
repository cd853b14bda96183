namespace CaldaTra.UI
{
    /// <summary>
    /// Named values for UIControl.UIStyleVariant: FullScreenControl, for a control filling the
    /// screen, is the default theme's plain white panel.
    /// </summary>
    public static class UIStyleVariants
    {
        public const int FullScreenControl = 1;
    }
}
