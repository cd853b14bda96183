/*
 * Builds a game detail card: a background, an inset panel holding a thumbnail, a title, a
 * description, two mode icons with counts, a styled label reading "Tower Defense" and an exit
 * button. All text and images are literals and named assets set here, not values read from the
 * model. Placement uses X, Y, Width and Height fractions inside each parent.
 */
using Newtonsoft.Json;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;

namespace PocketGameDeveloper.src.UI.Screens.Arcade
{
    public class PlayGameScreen : UIControl
    {
        private ArcadeModel model;

        private IAssetCacheSystem assetCache;

        /// <summary>
        /// Builds no children; only the model constructor creates the layout.
        /// </summary>
        public PlayGameScreen(ISystemProvider systemProvider) : base(systemProvider) { }
        public PlayGameScreen(ArcadeModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            //Background
            UIControl background = new UIControl(systemProvider);
            background.UIStyleVariant = 4;
            this.AddChild(background);

            //All centralized here for quick simple base values
            UIControl panel = new UIControl(systemProvider);
            // A 0.025 offset on each side plus a 0.95 size makes the panel fill its parent
            // exactly, with an even margin.
            panel.Width = 0.95f;
            panel.Height = 0.95f;
            panel.X = 0.025f;
            panel.Y = 0.025f;
            panel.UIStyleVariant = 2;
            background.AddChild(panel);

            // Assets are looked up by special name through the asset cache: "slime" for the
            // thumbnail, and "question" and "gamepad" for the icons.
            ObjectHandle<STexture> gameIcon = assetCache.LoadAssetBySpecialName<STexture>("slime");
            ImagePanel thumbnail_1 = new ImagePanel(gameIcon, systemProvider);
            thumbnail_1.Width = 0.4f;
            thumbnail_1.X = 0.05f;
            thumbnail_1.Height = 0.7f;
            thumbnail_1.Y = 0.05f;
            panel.AddChild(thumbnail_1);

            TextBlock title = new TextBlock(systemProvider);
            title.Text = "Game Name";
            title.Width = 0.3f;
            title.X = 0.1f;
            title.Y = 0.75f;
            // The same gray (102, 102, 102) is used for every text block on the card.
            title.TextColor = new Microsoft.Xna.Framework.Color(102, 102, 102);
            panel.AddChild(title);

            TextBlock gameDescription = new TextBlock(systemProvider);
            gameDescription.Text = "This is a description" + Environment.NewLine + "of the game that you are " + Environment.NewLine + "looking at.";
            gameDescription.Width = 0.45f;
            gameDescription.Height = 0.4f;
            gameDescription.X = 0.5f;
            gameDescription.Y = 0.2f;
            gameDescription.TextColor = new Microsoft.Xna.Framework.Color(102, 102, 102);
            panel.AddChild(gameDescription);

            //Icons to signal supported modes
            ObjectHandle<SpriteImage> exclamation = assetCache.LoadAssetBySpecialName<SpriteImage>("question");
            ObjectHandle<SpriteImage> gamepad = assetCache.LoadAssetBySpecialName<SpriteImage>("gamepad");

            // leftIcon displays the "question" sprite that is held in exclamation.
            SpriteImagePanel leftIcon = new SpriteImagePanel(exclamation, systemProvider);
            leftIcon.X = 0.3f;
            leftIcon.Y = 0.9f;
            leftIcon.Width = 0.1f;
            leftIcon.Height = 0.1f;
            panel.AddChild(leftIcon);
            SpriteImagePanel rightIcon = new SpriteImagePanel(gamepad, systemProvider);
            rightIcon.X = 0.45f;
            rightIcon.Y = 0.9f;
            rightIcon.Width = 0.1f;
            rightIcon.Height = 0.1f;
            panel.AddChild(rightIcon);
            // Each count sits just right of an icon. leftText at X 0.55 follows rightIcon (0.45 +
            // 0.1), so "50" appears beside the gamepad. rightText at X 0.4 follows leftIcon (0.3 +
            // 0.1), so "30" appears beside the question icon.
            TextBlock leftText = new TextBlock(systemProvider);
            leftText.Text = "50";
            leftText.Width = 0.3f;
            leftText.X = 0.55f;
            leftText.Y = 0.9f;
            leftText.TextColor = new Microsoft.Xna.Framework.Color(102, 102, 102);
            panel.AddChild(leftText);
            TextBlock rightText = new TextBlock(systemProvider);
            rightText.Text = "30";
            rightText.Width = 0.3f;
            rightText.X = 0.4f;
            rightText.Y = 0.9f;
            rightText.TextColor = new Microsoft.Xna.Framework.Color(102, 102, 102);
            panel.AddChild(rightText);

            //Play
            TextBlock playButton = new TextBlock(systemProvider);
            playButton.Text = "Tower Defense";
            playButton.Width = 0.35f;
            playButton.Height = 0.1f;
            playButton.X = 0.654f;
            playButton.Y = 0.906f;
            playButton.TextHorizontalJustification = HorizontalAlignment.Right;
            playButton.TextVerticalJustfication = VerticalAlignment.Top;
            playButton.UIStyleVariant = 1; //Hover - Button Style
            playButton.BackgroundSkinColor = Microsoft.Xna.Framework.Color.LightGray;
            panel.AddChild(playButton);

            //Exit
            PocketGameDeveloper.src.UI.Screens.Modules.ExitButton exit = new ExitButton(systemProvider);
            panel.AddChild(exit);
        }
    }
}
