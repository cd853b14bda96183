namespace CaldaTra.UI
{
    /// <summary>
    /// Named values for UIControl.UIStyleVariant by the part of a screen a control is, numbered as
    /// the default theme's designs: backgrounds and headers the plain white panel tinted by
    /// BackgroundSkinColor, the hover frame the drop-shadow panel, buttons the rounded white panel,
    /// the screen border the inset grey panel.
    /// </summary>
    public enum ScreenElementVariant
    {
        NormalBackground = 1,
        Header = 1,
        Hover = 2,
        Standard = 3,
        GeneralBorder = 5,
    }
}
