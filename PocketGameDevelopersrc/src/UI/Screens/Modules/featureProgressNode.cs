/*
 * Builds one clickable entry for a feature list: a button holding a horizontal row with a title
 * and a tinted image, which opens a stored link when tapped. The full constructor chooses between
 * a mini and a full layout. Both give the entry the same outer size and style and differ only in
 * how the title and image are sized. The click handler asks the file system accessor to open the
 * link and shows a popup if that throws. HandleAssetUnloaded detaches the handler and drops the
 * button.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class featureProgressNode : UIControl
    {
        /// <summary>
        /// Target passed to NavigateToUrl on click. An empty string makes the entry do nothing when
        /// tapped.
        /// </summary>
        string link;
        private Button linkButton;

        /// <summary>
        /// Creates no children and leaves link and linkButton null, which is why
        /// HandleAssetUnloaded checks for null.
        /// </summary>
        public featureProgressNode(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public featureProgressNode(ISystemProvider systemProvider, string featureTitle, string link, string texture, Color color, bool miniVersion) : base(systemProvider)
        {
            this.link = link;

            IAssetCacheSystem cache = systemProvider.GetSystem<IAssetCacheSystem>();
            IFilePathSystem pathSystem = systemProvider.GetSystem<IFilePathSystem>();

            // Mini layout: a single-line title with no height or wrap set, and a small 0.15 by 0.4
            // image at Y 0.3. Since 0.3 + 0.4 = 0.7, the image gets an equal 0.3 margin below.
            if (miniVersion)
            {
                Width = 0.8f;
                Height = 0.2f;
                UIStyleVariant = 3;

                linkButton = new Button(systemProvider);
                linkButton.ButtonClicked += LinkButton_ButtonClicked;
                AddChild(linkButton);

                StackPanel featurePannel = new StackPanel(systemProvider);
                featurePannel.Width = 1;
                featurePannel.Height = 1;
                featurePannel.StackSpacing = 0.1f;
                featurePannel.Direction = StackPanelDirection.Horizontal;
                linkButton.AddChild(featurePannel);

                var newTextBlock = new TextBlock(systemProvider);
                newTextBlock.Text = featureTitle;
                newTextBlock.Width = 0.6f;
                newTextBlock.X = 0.01f;
                newTextBlock.TextHorizontalJustification = HorizontalAlignment.Right;
                newTextBlock.TextVerticalJustfication = VerticalAlignment.Bottom;
                featurePannel.AddChild(newTextBlock);

                var textImageHandle = cache.LoadAssetBySpecialName<STexture>(texture);
                var newimageblock = new ImagePanel(textImageHandle, systemProvider);

                // The handle is released right after the ImagePanel is built from it and before
                // the panel's size and colour are set. Both branches keep this order.
                textImageHandle.DisposeHandle();
                newimageblock.Width = 0.15f;
                newimageblock.Height = 0.4f;
                newimageblock.Y = 0.3f;
                newimageblock.ImageColor = color;
                featurePannel.AddChild(newimageblock);
            }
            else
            {
                // Full layout: the title wraps inside a 0.8-tall box at Y 0.1, and the image grows
                // to 0.3 by 0.7 at Y 0.15. Both leave equal margins above and below (0.1 + 0.8 =
                // 0.9, 0.15 + 0.7 = 0.85).
                Width = 0.8f;
                Height = 0.2f;
                UIStyleVariant = 3;

                linkButton = new Button(systemProvider);
                linkButton.ButtonClicked += LinkButton_ButtonClicked;
                AddChild(linkButton);

                StackPanel featurePannel = new StackPanel(systemProvider);
                featurePannel.Width = 1;
                featurePannel.Height = 1;
                featurePannel.StackSpacing = 0.1f;
                featurePannel.Direction = StackPanelDirection.Horizontal;
                linkButton.AddChild(featurePannel);

                var newTextBlock = new TextBlock(systemProvider);
                newTextBlock.Text = featureTitle;
                newTextBlock.Width = 0.6f;
                newTextBlock.X = 0.01f;
                newTextBlock.Height = 0.8f;
                newTextBlock.Y = 0.1f;
                newTextBlock.AllowWordWrap = true;
                newTextBlock.TextHorizontalJustification = HorizontalAlignment.Right;
                newTextBlock.TextVerticalJustfication = VerticalAlignment.Bottom;
                featurePannel.AddChild(newTextBlock);

                var textImageHandle = cache.LoadAssetBySpecialName<STexture>(texture);
                var newimageblock = new ImagePanel(textImageHandle, systemProvider);
                textImageHandle.DisposeHandle();
                newimageblock.Width = 0.3f;
                newimageblock.Height = 0.7f;
                newimageblock.Y = 0.15f;
                newimageblock.ImageColor = color;
                featurePannel.AddChild(newimageblock);
            }
        }

        public override void HandleAssetUnloaded()
        {
            // Base cleanup runs first. The null check covers the one-argument constructor, which
            // never creates linkButton, and any repeat call after the field has been cleared.
            base.HandleAssetUnloaded();

            if (linkButton != null)
            {
                linkButton.ButtonClicked -= LinkButton_ButtonClicked;
            }
            linkButton = null;
        }

        private void LinkButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Only the empty string is skipped; any other value is passed on to the accessor.
            if (link != "")
            {
                try
                {
                    systemProvider.GetSystem<IFileSystemAccessor>().NavigateToUrl(link); ;
                }
                catch (Exception)
                {
                    // Any exception from NavigateToUrl is treated as the target app being missing.
                    // The popup is pushed through the screen manager of the control that raised
                    // the click.
                    GenericPopupWindow warningToolips = new GenericPopupWindow("It looks like you don't have that app installed on your device." +
                        System.Environment.NewLine + "You will need to download it before this will work.", systemProvider);
                    ((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
                }
            }
        }
    }
}
