namespace CaldaTra.UI
{
    /// <summary>
    /// Named values for UIControl.UIStyleVariant: VariantN picks the theme's style variant N of the
    /// control's style type.
    /// </summary>
    public static class UIStyles
    {
        public const int Variant1 = 1;
        public const int Variant3 = 3;
        public const int Variant4 = 4;
    }
}
