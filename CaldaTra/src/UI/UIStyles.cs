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

        // The other version's style names, by the variant numbers the screens use for the same
        // looks: 0 draws no background (and is the plain text style), 1 the panel, 2 the plain
        // skin that BackgroundSkinColor tints, 3 the button.
        public const int Void = 0;
        public const int TitleTextStyle = 0;
        public const int PanelStyle = Variant1;
        public const int Flat = 2;
        public const int Button = Variant3;
        public const int ButtonStyle3 = Variant3;
    }
}
