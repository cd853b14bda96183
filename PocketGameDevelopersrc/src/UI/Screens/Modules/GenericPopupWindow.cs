using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// A message popup over the current screen: the text, an optional picture (a sprite special
    /// name, tinted with imageColor) beside it, and the close button.
    /// </summary>
    public class GenericPopupWindow : UIControl
    {
        /// <summary>
        /// No image name means no picture is added and the text keeps its full width.
        /// </summary>
        public GenericPopupWindow(string text, ISystemProvider systemProvider) : this(text, null, Color.White, systemProvider)
        {
        }

        public GenericPopupWindow(string text, string imageName, ISystemProvider systemProvider) : this(text, imageName, Color.White, systemProvider)
        {
        }

        /// <summary>
        /// A fade layer sits under a box 0.8 by 0.6 at (0.1, 0.2), which centres it: 0.1 + 0.8 +
        /// 0.1 = 1 and 0.2 + 0.6 + 0.2 = 1.
        /// </summary>
        public GenericPopupWindow(string text, string imageName, Color imageColor, ISystemProvider systemProvider) : base(systemProvider)
        {
            UIControl fade = new UIControl(systemProvider);
            fade.UIStyleVariant = 4;
            this.AddChild(fade);

            UIControl container = new UIControl(systemProvider);
            container.Width = 0.8f;
            container.Height = 0.6f;
            container.X = 0.1f;
            container.Y = 0.2f;
            container.UIStyleVariant = 1;
            this.AddChild(container);

            TextBlock message = new TextBlock(systemProvider);
            message.Text = text;
            message.X = 0.05f;
            message.Y = 0.2f;
            message.Width = 0.9f;
            message.Height = 0.7f;
            message.AllowWordWrap = true;
            message.TextHorizontalJustification = HorizontalAlignment.Center;
            message.TextVerticalJustfication = VerticalAlignment.Center;
            container.AddChild(message);

            // Only null skips the picture; any other name, empty or not, goes to the asset cache.
            if (imageName != null)
            {
                SpriteImagePanel image = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(imageName), systemProvider);
                image.X = 0.02f;
                image.Y = 0.3f;
                image.Width = 0.2f;
                image.Height = 0.4f;
                image.ImageColor = imageColor;
                container.AddChild(image);

                // The picture spans X 0.02 to 0.22, so the text moves to 0.25 and narrows to 0.7,
                // still ending at 0.95 as without a picture (0.05 + 0.9).
                message.X = 0.25f;
                message.Width = 0.7f;
            }

            // No ReturnIntent is set, so closing returns to the screen below without a result.
            container.AddChild(new ExitButton(systemProvider));
        }
    }
}
