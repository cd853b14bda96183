namespace CaldaTra.UI
{
    /// <summary>
    /// Named values for UIControl.UIStyleVariant, numbered as the default theme's designs: Window1
    /// the plain white panel, Window1Backing the drop-shadow frame behind it, Custom1 the rounded
    /// white tile, Other2 the grey look of a pressed tile and Other1 / Test1 the inset grey look of
    /// a picked one.
    /// </summary>
    public static class UIStyleVariant
    {
        public const int Window1 = 1;
        public const int Window1Backing = 2;
        public const int Custom1 = 3;
        public const int Other2 = 4;
        public const int Other1 = 5;
        public const int Test1 = 5;
    }
}
