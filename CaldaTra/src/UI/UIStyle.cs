namespace CaldaTra.UI
{
    /// <summary>
    /// Named values for UIControl.UIStyleVariant picking the look of a panel or button in the
    /// default theme: Invisible is the empty design (variant 0), Square the plain white panel
    /// tinted by BackgroundSkinColor, RoundedCorners the rounded white panel.
    /// </summary>
    public enum UIStyle
    {
        Invisible = 0,
        Square = 1,
        RoundedCorners = 3,
    }
}
