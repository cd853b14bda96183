/*
 * Runs the end-of-run results screen for the runner game. GameOver builds a RunnerGameEndingScreen
 * from a message model, adds it to a newly activated screen in the UI manager's screen manager and
 * transitions to it; endGameScreenIsOpen blocks a second screen. The X button on the screen
 * transitions back and calls GameEndScreenClosed, which clears the flag and raises OnGameEnded.
 * LevelEnd can also close the screen, but without raising the event. The screen shows a final
 * score equal to the sum of coin value times count for each collectable type, plus one row per
 * type.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Animation;
using System.Collections.Generic;
using System;
using System.Linq;

namespace CaldaTra.TEMP_POCKET_STUFF.RunnerObjects
{
    public class CRunnerGameLifecycle : ComponentBase, IGameLifecycleReporting, IGameStateMessageHandler
    {

        #region Property Constants
        /// <summary>
        /// Key for the engine property that holds the UI manager handle.
        /// </summary>
        public const string PropertyNameCRunnerLifecycleUIManager = "CRunnerGameLifecycle_UIManager";
        #endregion


        #region Property Metadata
        PropertyMetadata<ObjectHandle<CUIManager>> CRunnerLifecycleUIManagerMetadata;
        /// <summary>
        /// Value holder behind the CRunnerLifecycleUIManager accessor; it is assigned in
        /// InitializeProperties.
        /// </summary>
        Property<ObjectHandle<CUIManager>> CRunnerLifecycleUIManagerProperty;

        
        #endregion
        #region Properties
        public ObjectHandle<CUIManager> CRunnerLifecycleUIManager
        {
            get { return CRunnerLifecycleUIManagerProperty.Value; }
            set { CRunnerLifecycleUIManagerProperty.Value = value; }
        }

        #endregion

        #region Events
        
        /// <summary>
        /// Raised only from GameEndScreenClosed, with null event args.
        /// </summary>
        public event EventHandler OnGameEnded;

        #endregion
        
        #region Property Constants
        /// <summary>
        /// Key for the engine property that holds the texture shown on the results screen's close
        /// button.
        /// </summary>
        public const string PropertyNameXButtonTexture = "CRunnerGameLifecycle_XButtonTexture";

        #endregion

        #region Property Metadata
        PropertyMetadata<ObjectHandle<STexture>> XButtonTextureMetadata;
        Property<ObjectHandle<STexture>> XButtonTextureProperty;

        #endregion

        #region Properties
        public ObjectHandle<STexture> XButtonTexture
        {
            get { return XButtonTextureProperty.Value; }
            set { XButtonTextureProperty.Value = value; }
        }

        #endregion
        public CRunnerGameLifecycle(ISystemProvider systemProvider) : base(systemProvider)
        {
        }
        public CRunnerGameLifecycle(CUIManager uiManager, STexture xButtonTexture, ISystemProvider systemProvider) : base(systemProvider)
        {
            // These setters write through property holders that InitializeProperties assigns, so
            // those holders must exist before this constructor body runs. Raw assets are turned
            // into handles through the asset cache.
            CRunnerLifecycleUIManager = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(uiManager);
            XButtonTexture = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(xButtonTexture);

        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Registers both handle properties; the holders fetched right after back the public
            // accessors.
            CRunnerLifecycleUIManagerMetadata = CreateProperty<ObjectHandle<CUIManager>>(PropertyNameCRunnerLifecycleUIManager, "category", "description", true, string.Empty, null);
            CRunnerLifecycleUIManagerProperty = GetProperty(CRunnerLifecycleUIManagerMetadata, false);
            XButtonTextureMetadata = CreateProperty<ObjectHandle<STexture>>(PropertyNameXButtonTexture, "category", "description", true, string.Empty, null);
            XButtonTextureProperty = GetProperty(XButtonTextureMetadata, false);
        }
        /// <summary>
        /// Set by GameOver and cleared by GameEndScreenClosed or LevelEnd, so only one results
        /// screen is open at a time.
        /// </summary>
        bool endGameScreenIsOpen = false;
        public void GameOver(string gameOverMessage, Dictionary<ulong, ObjectHandle<CCollectable>> collectables, Dictionary<ulong, int> numCollected)
        {
            // A repeated GameOver while the screen is open is ignored, including its message and
            // counts.
            if (endGameScreenIsOpen)
                return;
            endGameScreenIsOpen = true;
            //Gameending screen
            RunningGameEndingModel model = new RunningGameEndingModel(gameOverMessage);
            // The callback lets the screen report its own closing back to this component.
            RunnerGameEndingScreen screen = new RunnerGameEndingScreen(model, XButtonTexture.Ref,collectables, numCollected, () => GameEndScreenClosed(), systemProvider);
            var manager = CRunnerLifecycleUIManager.Ref.ScreenManager.Ref;
            // A fresh screen is activated and the results control is added to it before the
            // transition, so it is populated when it becomes current.
            var screenRef = manager.ActivateNewScreen();
            screenRef.Ref.AddChild(screen);
            manager.TransitionTo(screenRef);
        }
        /// <summary>
        /// Called by the screen after it has already transitioned back; this method only resets
        /// state and notifies.
        /// </summary>
        public void GameEndScreenClosed()
        {
            //RunningGameEnding screen was closed.
            endGameScreenIsOpen = false;
            // Subscribers receive this component as sender and null args.
            if (OnGameEnded != null)
                OnGameEnded.Invoke(this, null);
        }
        #region IGameLifecycleReporting Implementation
        public void LevelStart()
        {
        }

        public void LevelEnd()
        {
            // Closes the results screen if it is open, without raising OnGameEnded.
            if(endGameScreenIsOpen)
            {
                endGameScreenIsOpen = false;
                CRunnerLifecycleUIManagerProperty.Value.Ref.ScreenManager.Ref.TransitionBack();
            }
        }
        #endregion
    }
    /// <summary>
    /// Results screen built entirely in its constructor; HandleLayout only delegates to the base.
    /// </summary>
    public class RunnerGameEndingScreen : UIControl
    {
        RunningGameEndingModel model;
        IAssetCacheSystem assetCache;
        Action transitionBackAction;
        /// <summary>
        /// Every key in numCollected must exist in collectables, or the dictionary indexer throws.
        /// Each collectable's entity also needs a CPropertyBag with "Coin Value" (int) and "Coin
        /// Default Animation" (sprite animation handle).
        /// </summary>
        public RunnerGameEndingScreen(RunningGameEndingModel model, STexture xButtonTexture, Dictionary<ulong,ObjectHandle<CCollectable>> collectables, Dictionary<ulong,int> numCollected, Action transitionBackCallback, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            this.transitionBackAction = transitionBackCallback;
            IFilePathSystem filePathSystem = systemProvider.GetSystem<IFilePathSystem>();
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            ///Screen
            UIControl controlMain = new UIControl(systemProvider);
            controlMain.UIStyleVariant = 1;
            // 0.025 + 0.95 + 0.025 = 1, so the main panel is inset equally on both sides in the
            // parent's units; the same holds vertically.
            controlMain.Width = 0.95f;
            controlMain.X = 0.025f;
            controlMain.Y = 0.025f;
            controlMain.Height = 0.95f;
            AddChild(controlMain);

            //Exit screen Button
            Button exitButton = new Button(systemProvider);
            // 0.92 + 0.075 = 0.995, which keeps the close button just inside the right edge of the
            // main panel.
            exitButton.X = 0.92f;
            exitButton.Y = 0.02f;
            exitButton.Height = 0.075f;
            exitButton.Width = 0.075f;
            exitButton.ButtonClicked += ExitButton_ButtonClicked;
            // This image panel is shown on the button, and the button is added to the screen.
            ImagePanel panel = new ImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(xButtonTexture), systemProvider);
            exitButton.AddChild(panel);
            controlMain.AddChild(exitButton);
            
            //TITLE
            TextBlock title = new TextBlock(systemProvider);
            title.X = 0.40f;
            title.Y = 0.1f;
            title.Width = 0.6f;
            title.AllowWordWrap = true;
            title.TextColor = Color.Blue;
            title.Text = model.GameOverText;
            controlMain.AddChild(title);

            // The keys come from numCollected, so only types with a recorded count are scored and
            // listed; extra entries in collectables are ignored.
            List<ulong> keys = numCollected.Keys.ToList();
            //Calculate Final Score.
            int score = 0;
            // Example: two types worth 10 and 50 with counts 3 and 1 give 10 × 3 + 50 × 1 = 80.
            foreach (var key in keys)
            {
                int numCollectedThisType = numCollected[key];
                ObjectHandle<CCollectable> collectableHandle = collectables[key];
                // The value is read from the collectable's entity property bag on each pass, not
                // cached with the collectable.
                int coinScore = collectableHandle.Ref.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<int>("Coin Value").Value;
                score += coinScore * numCollectedThisType;
            }

            //Display Score
            StackPanel finalScorePanel = new StackPanel(systemProvider);
            finalScorePanel.Direction = StackPanelDirection.Vertical;
            finalScorePanel.Width = 0.6f;
            finalScorePanel.X = 0;
            finalScorePanel.Y = 0.4f;
            finalScorePanel.HorizontalAlignment = CaldaTra.UI.HorizontalAlignment.Center;
            //ScoreText
            TextBlock finalScore = new TextBlock(systemProvider);
            finalScore.Height = 0.15f;
            finalScore.TextColor = new Color(102, 102, 102);
            finalScore.Text = "Final Score: " + score.ToString();
            finalScorePanel.AddChild(finalScore);
            // Builds one horizontal row per type in the same key order as the score loop:
            // animation, "X", count, "=", subtotal.
            foreach(var key in keys)
            {
                int numCollectedThisType = numCollected[key];
                ObjectHandle<CCollectable> collectableHandle = collectables[key];
                ObjectHandle<SpriteAnimation> animation = collectableHandle.Ref.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("Coin Default Animation").Value;
                int coinScore = collectableHandle.Ref.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<int>("Coin Value").Value;
                StackPanel coinPanel = new StackPanel(systemProvider);
                coinPanel.Direction = StackPanelDirection.Horizontal;
                coinPanel.StackSpacing = 0.1f;
                coinPanel.Height = 0.15f;
                //Adding an item
                SpriteAnimationAnimatedImagePanel coinPanelImage = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
                coinPanelImage.SpriteAnimationToPlay = animation;
                coinPanelImage.Width = 0.3f;
                coinPanelImage.Height = 0.8f;
                coinPanelImage.Y = 0.1f;
                coinPanelImage.X = 0.1f;
                coinPanel.AddChild(coinPanelImage);
                TextBlock multiply = new TextBlock(systemProvider);
                multiply.Text = "X";
                multiply.Width = 0.05f;
                multiply.TextColor = new Color(102, 102, 102);
                multiply.TextVerticalJustfication =CaldaTra.UI.VerticalAlignment.Center;
                coinPanel.AddChild(multiply);
                TextBlock amountText = new TextBlock(systemProvider);
                amountText.TextHorizontalJustification = HorizontalAlignment.Right;
                amountText.Width = 0.1f;
                amountText.Text = numCollectedThisType.ToString();
                amountText.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
                coinPanel.AddChild(amountText);
                TextBlock equals = new TextBlock(systemProvider);
                equals.Width = 0.05f;
                equals.Text = "=";
                equals.TextColor = new Color(102, 102, 102);
                equals.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
                coinPanel.AddChild(equals);

                TextBlock multipliedText = new TextBlock(systemProvider);
                multipliedText.TextHorizontalJustification = HorizontalAlignment.Right;
                multipliedText.Width = 0.1f;
                // The subtotal is the same product that was added to score above, so the rows sum
                // to the final score.
                multipliedText.Text = (coinScore*numCollectedThisType).ToString();
                multipliedText.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
                coinPanel.AddChild(multipliedText);


                finalScorePanel.AddChild(coinPanel);
            }
            controlMain.AddChild(finalScorePanel);

            
            
        }

        /// <summary>
        /// Builds no children; only the full constructor produces the results layout.
        /// </summary>
        public RunnerGameEndingScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        protected override void HandleLayout(Vector2 position, Vector2 size)
        {
            base.HandleLayout(position, size);
        }
        /// <summary>
        /// Transitions back through the sender's own screen manager first, then invokes the
        /// callback, which clears the open flag and raises OnGameEnded.
        /// </summary>
        private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var screenman = ((UIControl)sender).ScreenManager.Ref;
            screenman.TransitionBack();
            transitionBackAction.Invoke();
        }
    }
    /// <summary>
    /// Holds the text shown as the results title.
    /// </summary>
    public class RunningGameEndingModel
    {
        public string GameOverText { get; set; }

        public RunningGameEndingModel(string gameOverText)
        {
            GameOverText = gameOverText;
        }
    }
}
