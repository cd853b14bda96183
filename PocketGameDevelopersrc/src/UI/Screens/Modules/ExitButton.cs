using System.Collections.Generic;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The close (X) button in the top right corner of a popup or screen: it goes back to the
    /// previous screen, handing it ReturnIntent (none unless the screen sets one).
    /// </summary>
    public class ExitButton : UIControl
    {
        private ObjectHandle<SpriteImage> exitTexture;

        private ObjectHandle<SpriteImage> exitTexturePressed;

        public Button exitButton;

        /// <summary>
        /// The intent handed back to the screen below on closing; null goes back without a result.
        /// </summary>
        public TransitionIntent ReturnIntent;

        public ExitButton(ISystemProvider systemProvider) : base(systemProvider)
        {
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            exitButton = new Button(systemProvider);
            exitButton.X = 0.02f;
            // Right alignment puts the button in the top right corner, 0.075 wide by 0.15 high.
            exitButton.HorizontalAlignment = HorizontalAlignment.Right;
            exitButton.Y = 0.02f;
            exitButton.Height = 0.15f;
            exitButton.Width = 0.075f;
            exitButton.ButtonClicked += ExitButton_ButtonClicked;
            exitButton.ButtonPressed += ExitButton_ButtonPressed;
            this.AddChild(exitButton);

            exitTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit");
            // Both icons are loaded once here and listed in RetrieveAllHandles, so a press only
            // swaps handles.
            exitTexturePressed = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit_pressed");

            SpriteImagePanel exitIcon = new SpriteImagePanel(exitTexture, systemProvider);
            exitIcon.X = 0.2f;
            exitIcon.Y = 0.2f;
            exitIcon.Width = 0.6f;
            exitIcon.Height = 0.6f;
            exitButton.AddChild(exitIcon);
        }

        /// <summary>
        /// Unhooks both handlers and drops the button, so no click reaches this control after its
        /// assets are unloaded.
        /// </summary>
        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();

            exitButton.ButtonClicked -= ExitButton_ButtonClicked;
            exitButton.ButtonPressed -= ExitButton_ButtonPressed;
            exitButton = null;
        }

        /// <summary>
        /// Both icon handles are reported as owned, including the pressed one that is only shown
        /// during a press.
        /// </summary>
        public override void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            base.RetrieveAllHandles(allHandlesOwned);

            allHandlesOwned.Add(this.exitTexture);
            allHandlesOwned.Add(this.exitTexturePressed);
        }

        private void ExitButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            // Marks the input as handled here so it stops with this button.
            e.InputSystem.Handled = true;
            // The icon is the button's only child, added in the constructor, so Children[0] is
            // always it.
            SpriteImagePanel icon = (SpriteImagePanel)((Button)sender).Children[0];
            icon.SpriteImage = exitTexturePressed;
        }

        private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            Button senderButton = (Button)sender;
            SpriteImagePanel icon = (SpriteImagePanel)senderButton.Children[0];
            // Restores the normal icon before leaving, so the button does not keep its pressed
            // look if the screen is shown again.
            icon.SpriteImage = exitTexture;

            senderButton.ScreenManager.Ref.TransitionBackReturningIntent(null, null, ReturnIntent);
        }
    }
}
