/*
 * Game-over screen for tower defense. The model carries the message. The screen builds a
 * background panel holding a close button, drawn with the given X texture, and a word-wrapped text
 * block showing that message. Clicking the close button steps the screen manager back and then
 * runs the callback handed to the constructor.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF.TopDownObjects
{
    public class TowerDefenseGameEndingModel
    {
        public string GameOverText { get; set; }
        public TowerDefenseGameEndingModel(string gameOverText)
        {
            this.GameOverText = gameOverText;
        }
    }

    public class TowerDefenseGameEndingScreen : UIControl
    {
        private TowerDefenseGameEndingModel model;
        private IAssetCacheSystem assetCache;

        private Action transitionBackAction;

        public TowerDefenseGameEndingScreen(TowerDefenseGameEndingModel model, STexture xButtonTexture, Action transitionBackCallback, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            this.transitionBackAction = transitionBackCallback;
            IFilePathSystem filePath = systemProvider.GetSystem<IFilePathSystem>();
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();


            UIControl backgroundPanel = new UIControl(systemProvider); //I could have this be a 9-slice if I wanted to
            backgroundPanel.UIStyleVariant = 1;
            // X 0.025 with width 0.95 leaves the same 0.025 margin on the right, since 0.025 +
            // 0.95 + 0.025 = 1; Y and height do the same vertically.
            backgroundPanel.Width = 0.95f;
            backgroundPanel.X = 0.025f;
            backgroundPanel.Y = 0.025f;
            backgroundPanel.Height = 0.95f;
            this.AddChild(backgroundPanel);

            Button exitGameButton = new Button(systemProvider);
            // X 0.92 plus width 0.075 puts the button's right edge at 0.995, near the top-right
            // corner of the background panel.
            exitGameButton.X = 0.92f;
            exitGameButton.Y = 0.02f;
            exitGameButton.Height = 0.075f;
            exitGameButton.Width = 0.075f;
            exitGameButton.ButtonClicked += ExitButton_ButtonClicked;


            ImagePanel panel = new ImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<STexture>(xButtonTexture), systemProvider);
            exitGameButton.AddChild(panel);
            backgroundPanel.AddChild(exitGameButton);

            TextBlock goText = new TextBlock(systemProvider);

            // X 0.4 plus width 0.6 reaches 1.0, so the text fills the right part of the panel.
            goText.X = 0.4f;
            goText.Y = 0.1f;
            goText.Width = 0.6f;
            goText.AllowWordWrap = true;

            goText.Text = model.GameOverText;
            backgroundPanel.AddChild(goText);
        }

        /// <summary>
        /// Builds no children and leaves the model and callback null.
        /// </summary>
        public TowerDefenseGameEndingScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        protected override void HandleLayout(Vector2 position, Vector2 size)
        {
            base.HandleLayout(position, size);

        }

        private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            UIControl screen = (UIControl)sender;
            ScreenManager screenManager = screen.ScreenManager.Ref;

            // The screen manager is stepped back before the callback runs. The callback is invoked
            // without a null check, so the constructor that sets up this button must receive a
            // non-null one.
            screenManager.TransitionBack();
            transitionBackAction.Invoke();
        }
    }
}
