/*
 * Builds an end-of-level UI screen. It shows the game-over text, a close button, and a score
 * breakdown of the collectables picked up. The constructor lays everything out inside an inset
 * panel. It sums each collectable's "Coin Value" times the number collected into a final score,
 * then adds one row per collectable showing its animation, the count and the subtotal. Clicking
 * the close button transitions the screen manager back and then invokes the caller's callback.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    /// <summary>
    /// Carries the text shown at the top of the ending screen.
    /// </summary>
    public class PlatformGameEndingModel
    {
        public string GameOverText { get; set; }

        public PlatformGameEndingModel(string gameOverText)
        {
            this.GameOverText = gameOverText;
        }
    }
    
    /// <summary>
    /// A UI control whose whole widget tree is built once, in the full constructor.
    /// </summary>
    public class PlatformGameEndingScreen : UIControl
    {
        PlatformGameEndingModel model;
        IAssetCacheSystem assetCache;

        Action transitionBackAction;
        /// <summary>
        /// Every key in numCollected must also be a key in collectables, and each collectable's
        /// entity must have a CPropertyBag holding "Coin Value" and "Coin Default Animation".
        /// Otherwise the lookups below throw. With an empty numCollected the screen shows "Final
        /// Score: 0" and no rows.
        /// </summary>
        public PlatformGameEndingScreen(PlatformGameEndingModel model, STexture xButtonTexture, Dictionary<ulong, ObjectHandle<CCollectable>> collectables, Dictionary<ulong, int> numCollected, Action transitionBackCallback, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            this.transitionBackAction = transitionBackCallback;
            var filePath = systemProvider.GetSystem<IFilePathSystem>();
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // The offsets and size add up as 0.025 + 0.95 + 0.025 = 1, so the panel sits centred
            // with equal margins on each side.
            UIControl control = new UIControl(systemProvider)
            {
                UIStyleVariant = 1,
                Width = 0.95f,
                X = .025f,
                Y = .025f,
                Height = 0.95f
            };
            this.AddChild(control);
            //exit button
            Button exitButton = new Button(systemProvider);
            // With X = .92 and Width = .075 the button ends at .995, near the right edge of the
            // inset panel.
            exitButton.X = .92f;
            exitButton.Y = .02f;
            exitButton.Height = .075f;
            exitButton.Width = .075f;
            exitButton.ButtonClicked += ExitButton_ButtonClicked;
            // Requests a cached handle for the supplied texture and shows it inside the button as
            // its icon.
            ImagePanel closeButton = new ImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<STexture>(xButtonTexture), systemProvider);
            exitButton.AddChild(closeButton);
            control.AddChild(exitButton);

            TextBlock gameOverText = new TextBlock(systemProvider);
            gameOverText.X = .4f;
            gameOverText.Y = .1f;
            gameOverText.Width = .6f;
            gameOverText.AllowWordWrap = true;
            gameOverText.Text = model.GameOverText;

            control.AddChild(gameOverText);

            // Both loops walk this one key list, so the score total and the rows cover the same
            // collectables in the same order.
            var collectableHandles = numCollected.Keys.ToList();


            int totalCoinValue = 0;

            //total up the value of everything collected
            foreach (var collectableHandle in collectableHandles)
            {
                int numberCollected = numCollected[collectableHandle];
                ObjectHandle<CCollectable> collectableObject = collectables[collectableHandle];
                // Reads the integer "Coin Value" from the collectable's own property bag.
                var coinValue = collectableObject.Ref.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<int>("Coin Value", false).Value;

                // For example, 10 of a value-1 coin and 3 of a value-5 coin give 10 + 15 = 25.
                totalCoinValue += coinValue * numberCollected;
            }

            // The vertical stack holds the final score line first, then one row per collectable,
            // in the order they are added.
            StackPanel collectedStack = new StackPanel(systemProvider);
            collectedStack.Direction = StackPanelDirection.Vertical;
            collectedStack.Width = .6f;
            collectedStack.X = 0;
            collectedStack.Y = .4f;
            collectedStack.HorizontalAlignment = HorizontalAlignment.Center;

            TextBlock finalScore = new TextBlock(systemProvider);

            finalScore.Height = .15f;
            finalScore.TextColor = new Color(102, 102, 102);
            finalScore.Text = "Final Score: " + totalCoinValue.ToString();

            collectedStack.AddChild(finalScore);


            foreach (var collectableHandle in collectableHandles)
            {
                int numberCollected = numCollected[collectableHandle];
                ObjectHandle<CCollectable> collectableObject = collectables[collectableHandle];
                // Each row plays the collectable's "Coin Default Animation", read from the same
                // bag as its value.
                var anim = collectableObject.Ref.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("Coin Default Animation", false).Value;
                var coinValue = collectableObject.Ref.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<int>("Coin Value", false).Value;

                //setup quick line
                StackPanel lineStack = new StackPanel(systemProvider);
                // Each row reads left to right as animation, "X", count, "=", subtotal.
                lineStack.Direction = StackPanelDirection.Horizontal;
                lineStack.StackSpacing = .1f;
                lineStack.Height = .15f;

                //animate anim
                var animPanel = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
                animPanel.SpriteAnimationToPlay = anim;
                animPanel.Width = .3f;
                animPanel.Height = .8f;
                animPanel.Y = .1f;
                animPanel.X = .1f;
                lineStack.AddChild(animPanel);

                //add text block with x
                TextBlock ex = new TextBlock(systemProvider);
                ex.Text = "X";
                ex.Width = .05f;
                ex.TextColor = new Color(102, 102, 102);
                ex.TextVerticalJustfication = VerticalAlignment.Center;
                lineStack.AddChild(ex);

                //add number of coins
                TextBlock numCollectedText = new TextBlock(systemProvider);
                numCollectedText.TextHorizontalJustification = HorizontalAlignment.Right;
                numCollectedText.Width = .1f;
                numCollectedText.Text = numberCollected.ToString();
                numCollectedText.TextVerticalJustfication = VerticalAlignment.Center;

                lineStack.AddChild(numCollectedText);



                //add equals symbl
                TextBlock equalsSymbol = new TextBlock(systemProvider);
                equalsSymbol.Text = "=";
                equalsSymbol.Width = .05f;
                equalsSymbol.TextColor = new Color(102, 102, 102);
                equalsSymbol.TextVerticalJustfication = VerticalAlignment.Center;

                lineStack.AddChild(equalsSymbol);

                //add number text
                TextBlock numText = new TextBlock(systemProvider);
                numText.TextHorizontalJustification = HorizontalAlignment.Right;
                numText.Width = .1f;
                // The subtotal repeats the per-key product summed above, so the row values add up
                // to the final score.
                numText.Text = (coinValue * numberCollected).ToString();
                numText.TextVerticalJustfication = VerticalAlignment.Center;

                lineStack.AddChild(numText);


                collectedStack.AddChild(lineStack);

            }


            // The stack is added after the loop, once every row is in place.
            control.AddChild(collectedStack);
        }

        /// <summary>
        /// Builds an empty screen with no children and no callback.
        /// </summary>
        public PlatformGameEndingScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// Adds nothing beyond the base layout.
        /// </summary>
        protected override void HandleLayout(Vector2 position, Vector2 size)
        {
            base.HandleLayout(position, size);
        }

        private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {

            // The sender is cast to UIControl to reach its screen manager.
            var screenManager = ((UIControl)sender).ScreenManager.Ref;

            screenManager.TransitionBack();



            // The callback runs after the screen manager's transition. It is invoked without a
            // null check, so a callback must be supplied.
            transitionBackAction();

        }
    }


}
