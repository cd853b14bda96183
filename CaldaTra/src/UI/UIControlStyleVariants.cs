namespace CaldaTra.UI
{
    /// <summary>
    /// Named values for UIControl.UIStyleVariant of a tertiary (subdued) toggle button in the
    /// default theme: the plain look is the grey transparent design, the look while pressed the
    /// grey design, and the look once toggled the inset grey design.
    /// </summary>
    public enum UIControlStyleVariants
    {
        ButtonTertiary = 7,
        ButtonTertiaryHighlighted = 4,
        ButtonTertiaryActive = 5,
    }
}
