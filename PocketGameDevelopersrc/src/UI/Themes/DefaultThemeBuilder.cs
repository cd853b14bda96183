/*
 * Builds the default UI theme by registering one style per pair of control kind and design, each
 * stored in the asset cache and filed under two integer keys. BuildTheme is the single entry
 * point: it creates the fonts and texture skins first, sets the padding unit, then runs the
 * per-control builders, which only read the fonts, skins and unit. Every style is a UIControlStyle
 * filled with SetValue calls, wrapped in a handle by RequestHandleForAsset and added to the theme
 * with AddStyle. The skin builder is handed back to the caller through an out parameter.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json.Serialization;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.UI;
using CaldaTra.UI.UIRendering;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Themes
{
    public class DefaultThemeBuilder 
    {
        private ISystemProvider systemProvider;

        private IAssetFactorySystem assetFactorySystem;
        private ISerializationSystem serializationSystem;
        private IAssetCacheSystem assetCacheSystem;

        /// <summary>
        /// Base unit for window padding. It stays 0 until BuildTheme assigns it, so the padding
        /// styles depend on that assignment running first.
        /// </summary>
        private float unitPixelScale;
         
        public DefaultThemeBuilder(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            assetFactorySystem = systemProvider.GetSystem<IAssetFactorySystem>();
            serializationSystem = systemProvider.GetSystem<ISerializationSystem>();
            assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();
        }

        /// <summary>
        /// Returns the filled theme and passes the skin builder out. Styles are added in a fixed
        /// order: plain controls, text blocks, buttons, windows, then progress bars.
        /// </summary>
        public UITheme BuildTheme(out DefaultTextureSkinBuilder skins)
        {
            UITheme uiTheme = new UITheme(systemProvider);
            DefaultFontBuilder fonts = new DefaultFontBuilder(systemProvider);
            // The fonts are generated before any builder reads fonts.UIFont for the text block and
            // window title styles.
            fonts.GenerateFonts();
            skins = new DefaultTextureSkinBuilder(systemProvider);
            // Textures are built before the skins, and the skins are applied to this theme before
            // the styles below reference properties such as DefaultWhitePanel.
            skins.BuildJustTextures();
            skins.BuildTextureSkins(uiTheme);

            // This assignment must come before BuildWindowThemes. Moved after it, both window
            // paddings would be built from 0 and come out as zero vectors.
            unitPixelScale = 0.0625f;
            BuildUIControlThemes(uiTheme, fonts, skins);
            BuildTextBlockThemes(uiTheme, fonts, skins);
            BuildButtonThemes(uiTheme, fonts, skins);
            BuildWindowThemes(uiTheme, fonts, skins);
            BuildProgressBarThemes(uiTheme, fonts, skins);
             
            return uiTheme;
        }

        /// <summary>
        /// Registers seven designs for the plain control kind. Each design other than Empty differs
        /// only in its background skin, and PureWhite also sets a padding type.
        /// </summary>
        private void BuildUIControlThemes(UITheme theme, DefaultFontBuilder fonts, DefaultTextureSkinBuilder skins)
        {
            UIControlStyle emptyStyle = new UIControlStyle(systemProvider);

            // The Empty design has no values set, so it is registered as a style with nothing in
            // it.
            theme.AddStyle((int)DefaultControlThemes.UIControl, (int)DefaultThemeDesigns.Empty, assetCacheSystem.RequestHandleForAsset(emptyStyle));

            UIControlStyle pureWhitePanelReference = new UIControlStyle(systemProvider);
            pureWhitePanelReference.SetValue(UIControl.PropertyNameBackgroundSkin, skins.DefaultWhitePanel);
            // Among this method's designs, only PureWhite sets PaddingType to Border. The matching
            // button design below does not.
            pureWhitePanelReference.SetValue(UIControl.PropertyNamePaddingType, PaddingMarginType.Border);
            theme.AddStyle((int)DefaultControlThemes.UIControl, (int)DefaultThemeDesigns.PureWhite, assetCacheSystem.RequestHandleForAsset(pureWhitePanelReference));

            UIControlStyle dropShadow = new UIControlStyle(systemProvider);
            dropShadow.SetValue(UIControl.PropertyNameBackgroundSkin, skins.WhiteDropShadow);
            theme.AddStyle((int)DefaultControlThemes.UIControl, (int)DefaultThemeDesigns.DropShadow, assetCacheSystem.RequestHandleForAsset(dropShadow));
             
            UIControlStyle skinDesign4 = new UIControlStyle(systemProvider);
            skinDesign4.SetValue(UIControl.PropertyNameBackgroundSkin, skins.RoundEdgeWhitePanel);
            theme.AddStyle((int)DefaultControlThemes.UIControl, (int)DefaultThemeDesigns.RoundedWhite, assetCacheSystem.RequestHandleForAsset(skinDesign4));
             

            UIControlStyle skinDesign8 = new UIControlStyle(systemProvider);
            skinDesign8.SetValue(UIControl.PropertyNameBackgroundSkin, skins.GrayTransparentPanel);
            theme.AddStyle((int)DefaultControlThemes.UIControl, (int)DefaultThemeDesigns.GrayTransparent, assetCacheSystem.RequestHandleForAsset(skinDesign8));

            UIControlStyle skinDesign5 = new UIControlStyle(systemProvider);
            skinDesign5.SetValue(UIControl.PropertyNameBackgroundSkin, skins.GreyRoundedPanel);
            theme.AddStyle((int)DefaultControlThemes.UIControl, (int)DefaultThemeDesigns.Grey, assetCacheSystem.RequestHandleForAsset(skinDesign5));

            UIControlStyle skinDesign6 = new UIControlStyle(systemProvider);
            skinDesign6.SetValue(UIControl.PropertyNameBackgroundSkin, skins.GrayInsetPanel);
            theme.AddStyle((int)DefaultControlThemes.UIControl, (int)DefaultThemeDesigns.InsetGrey, assetCacheSystem.RequestHandleForAsset(skinDesign6));
        }

        /// <summary>
        /// Registers three text block designs. The base (Empty) style sets only the font. The other
        /// two point back to it through the Template key and add a background skin.
        /// </summary>
        private void BuildTextBlockThemes(UITheme theme, DefaultFontBuilder fonts, DefaultTextureSkinBuilder skins)
        {
            TextBlock defaultTextBlock = new TextBlock(systemProvider);
            defaultTextBlock.TextColor = new Color(102, 102, 102);

            UIControlStyle defaultTextBlockUIControlTheme = new UIControlStyle(systemProvider);
            // Keyed by TextBlock's font property name, but stored in a plain UIControlStyle like
            // every other style here.
            defaultTextBlockUIControlTheme.SetValue(TextBlock.PropertyNameTextBlockFont, fonts.UIFont);

            theme.AddStyle((int)DefaultControlThemes.UITextBlock, (int)DefaultThemeDesigns.Empty, assetCacheSystem.RequestHandleForAsset(defaultTextBlockUIControlTheme));

            UIControlStyle textBlockDesign2 = new UIControlStyle(systemProvider);
            // Stores a cache handle to the Empty-design text block style under the name of
            // UIControlStyle.Template, so this design refers to that style instead of copying its
            // font value.
            textBlockDesign2.SetValue<ObjectHandle>(nameof(UIControlStyle.Template), assetCacheSystem.RequestHandleForAsset(defaultTextBlockUIControlTheme));
            textBlockDesign2.SetValue(UIControl.PropertyNameBackgroundSkin, skins.DefaultWhitePanel);
            theme.AddStyle((int)DefaultControlThemes.UITextBlock, (int)DefaultThemeDesigns.PureWhite, assetCacheSystem.RequestHandleForAsset(textBlockDesign2));

            UIControlStyle textBlockDesign3 = new UIControlStyle(systemProvider);
            textBlockDesign3.SetValue<ObjectHandle>(nameof(UIControlStyle.Template), assetCacheSystem.RequestHandleForAsset(defaultTextBlockUIControlTheme));
            // This design takes the same DefaultWhitePanel skin as PureWhite, not WhiteDropShadow,
            // so the two text block designs currently look the same apart from their keys.
            textBlockDesign3.SetValue(UIControl.PropertyNameBackgroundSkin, skins.DefaultWhitePanel);
            theme.AddStyle((int)DefaultControlThemes.UITextBlock, (int)DefaultThemeDesigns.DropShadow, assetCacheSystem.RequestHandleForAsset(textBlockDesign3));
        }

        /// <summary>
        /// Registers the button designs. They mirror the plain-control set design for design, with
        /// the same skins, the same empty Empty style and no padding type on PureWhite.
        /// </summary>
        private void BuildButtonThemes(UITheme theme, DefaultFontBuilder fonts, DefaultTextureSkinBuilder skins)
        {
            Button defaultButton = new Button(systemProvider);
            UIControlStyle defaultButtonReferenceTheme = new UIControlStyle(systemProvider);
            theme.AddStyle((int)DefaultControlThemes.UIButton, (int)DefaultThemeDesigns.Empty, assetCacheSystem.RequestHandleForAsset(defaultButtonReferenceTheme));

            UIControlStyle button1Design2 = new UIControlStyle(systemProvider);
            button1Design2.SetValue(UIControl.PropertyNameBackgroundSkin, skins.DefaultWhitePanel);
            theme.AddStyle((int)DefaultControlThemes.UIButton, (int)DefaultThemeDesigns.PureWhite, assetCacheSystem.RequestHandleForAsset(button1Design2));

            UIControlStyle button1Design3 = new UIControlStyle(systemProvider);
            button1Design3.SetValue(UIControl.PropertyNameBackgroundSkin, skins.WhiteDropShadow);
            theme.AddStyle((int)DefaultControlThemes.UIButton, (int)DefaultThemeDesigns.DropShadow, assetCacheSystem.RequestHandleForAsset(button1Design3));

            UIControlStyle skinDesign4 = new UIControlStyle(systemProvider);
            skinDesign4.SetValue(UIControl.PropertyNameBackgroundSkin, skins.RoundEdgeWhitePanel);
            theme.AddStyle((int)DefaultControlThemes.UIButton, (int)DefaultThemeDesigns.RoundedWhite, assetCacheSystem.RequestHandleForAsset(skinDesign4));

            UIControlStyle skinDesign8 = new UIControlStyle(systemProvider);
            skinDesign8.SetValue(UIControl.PropertyNameBackgroundSkin, skins.GrayTransparentPanel);
            theme.AddStyle((int)DefaultControlThemes.UIButton, (int)DefaultThemeDesigns.GrayTransparent, assetCacheSystem.RequestHandleForAsset(skinDesign8));

            UIControlStyle skinDesign5 = new UIControlStyle(systemProvider);
            skinDesign5.SetValue(UIControl.PropertyNameBackgroundSkin, skins.GreyRoundedPanel);
            theme.AddStyle((int)DefaultControlThemes.UIButton, (int)DefaultThemeDesigns.Grey, assetCacheSystem.RequestHandleForAsset(skinDesign5));

            UIControlStyle skinDesign6 = new UIControlStyle(systemProvider);
            skinDesign6.SetValue(UIControl.PropertyNameBackgroundSkin, skins.GrayInsetPanel);
            theme.AddStyle((int)DefaultControlThemes.UIButton, (int)DefaultThemeDesigns.InsetGrey, assetCacheSystem.RequestHandleForAsset(skinDesign6));
        }

        /// <summary>
        /// Builds the window styles. The Empty style covers the whole window, and separate control
        /// keys hold the top band, bottom band, title and exit button, each registered only under
        /// the Empty design.
        /// </summary>
        private void BuildWindowThemes(UITheme theme, DefaultFontBuilder fonts, DefaultTextureSkinBuilder skins)
        {
            UIControlStyle pureWhite1 = new UIControlStyle(systemProvider);
            pureWhite1.SetValue(UIControl.PropertyNameBackgroundSkin, skins.WhiteDropShadow);
            theme.AddStyle((int)DefaultControlThemes.UIWindow, (int)DefaultThemeDesigns.Empty, assetCacheSystem.RequestHandleForAsset(pureWhite1));

            UIControlStyle windowDesign2WindowStyle = new UIControlStyle(systemProvider);
            // The top band height of 0.20 pairs with the bottom band's Y of 0.20 and height of 0.8
            // (0.20 + 0.8 = 1.0). A change to one needs the matching change in the other.
            windowDesign2WindowStyle.SetValue(UIControl.PropertyNameHeight, 0.20f);
            windowDesign2WindowStyle.SetValue(UIControl.PropertyNameBackgroundSkin, skins.WhiteDropShadow);
            // Padding is the unit times 2 on all four sides. With the unit set by BuildTheme that
            // is 0.0625 × 2 = 0.125 per side.
            windowDesign2WindowStyle.SetValue(UIControl.PropertyNamePadding, new Vector4(unitPixelScale, unitPixelScale, unitPixelScale, unitPixelScale) * 2.0f);
            windowDesign2WindowStyle.SetValue(UIControl.PropertyNamePaddingType, PaddingMarginType.Border);

            theme.AddStyle((int)DefaultControlThemes.UIWindowTop, (int)DefaultThemeDesigns.Empty, assetCacheSystem.RequestHandleForAsset(windowDesign2WindowStyle));

            UIControlStyle windowDesign2BottomStyle = new UIControlStyle(systemProvider);
            // The bottom band sets no background skin, unlike the top band.
            windowDesign2BottomStyle.SetValue(UIControl.PropertyNameHeight, 0.8f);
            windowDesign2BottomStyle.SetValue(UIControl.PropertyNameY, 0.20f);
            windowDesign2BottomStyle.SetValue(UIControl.PropertyNamePadding, new Vector4(unitPixelScale, unitPixelScale, unitPixelScale, unitPixelScale) * 2.0f);
            windowDesign2BottomStyle.SetValue(UIControl.PropertyNamePaddingType, PaddingMarginType.Border);

            theme.AddStyle((int)DefaultControlThemes.UIWindowBottom, (int)DefaultThemeDesigns.Empty, assetCacheSystem.RequestHandleForAsset(windowDesign2BottomStyle));

            UIControlStyle windowDesign2TopContentStyle = new UIControlStyle(systemProvider);
            windowDesign2TopContentStyle.SetValue(TextBlock.PropertyNameTextBlockFont, fonts.UIFont);
            // The title's width of 0.8 leaves room beside it in the top band for the right-aligned
            // exit button.
            windowDesign2TopContentStyle.SetValue(UIControl.PropertyNameWidth, 0.8f);

            theme.AddStyle((int)DefaultControlThemes.UIWindowTitle, (int)DefaultThemeDesigns.Empty, assetCacheSystem.RequestHandleForAsset(windowDesign2TopContentStyle));

            UIControlStyle windowDesign2ExitButton = new UIControlStyle(systemProvider);
            windowDesign2ExitButton.SetValue(UIControl.PropertyNameBackgroundSkin, skins.XButtonDarkBrown);
            // The button sits at the right edge, centred vertically, with X at 0.
            windowDesign2ExitButton.SetValue(UIControl.PropertyNameHorizontalAlignment, HorizontalAlignment.Right);
            windowDesign2ExitButton.SetValue(UIControl.PropertyNameX, 0.0f);
            windowDesign2ExitButton.SetValue(UIControl.PropertyNameVerticalAlignment, VerticalAlignment.Center);
            // No height or width value is set here. Only the dimension types are given: height
            // relative to the parent, and width derived from width.
            windowDesign2ExitButton.SetValue(UIControl.PropertyNameHeightType, DimensionType.RelativeParent);
            windowDesign2ExitButton.SetValue(UIControl.PropertyNameWidthType, DimensionType.RelativeToWidth);

            theme.AddStyle((int)DefaultControlThemes.UIWindowExitButton, (int)DefaultThemeDesigns.Empty, assetCacheSystem.RequestHandleForAsset(windowDesign2ExitButton));

        }
        /// <summary>
        /// Registers two progress bar styles under separate control keys: the bar with the
        /// drop-shadow skin and its backing with the grey rounded skin. Both are registered only
        /// under the Empty design.
        /// </summary>
        private void BuildProgressBarThemes(UITheme theme, DefaultFontBuilder fonts, DefaultTextureSkinBuilder skins)
        { 
            ProgressBar defaultProgressBar = new ProgressBar(systemProvider);
            UIControlStyle theme1Design1 = new UIControlStyle(systemProvider); 
            theme1Design1.SetValue(UIControl.PropertyNameBackgroundSkin, skins.WhiteDropShadow);
            theme.AddStyle((int)DefaultControlThemes.UIProgressBar, (int)DefaultThemeDesigns.Empty, assetCacheSystem.RequestHandleForAsset(theme1Design1));

            UIControlStyle theme1Design1Backing = new UIControlStyle(systemProvider);
            theme1Design1Backing.SetValue(UIControl.PropertyNameBackgroundSkin, skins.GreyRoundedPanel);
            theme.AddStyle((int)DefaultControlThemes.UIProgressBarBacking, (int)DefaultThemeDesigns.Empty, assetCacheSystem.RequestHandleForAsset(theme1Design1Backing));
        }
    }
}
