/*
 * Builds an end-of-game screen: a bordered panel with a close button, the game-over text, a final
 * score, and one row per collected item type showing its animation, count and coin subtotal. The
 * score sums, for each key in numCollected, that item's "Coin Value" property times its count,
 * with the item found in collectables under the same key. Clicking the close button transitions
 * the screen manager back and then runs the callback handed to the constructor.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Referencing;

using CaldaTra.Engine.ContentTypes;

namespace CaldaTra.TEMP_POCKET_STUFF.TopDownObjects;

/// <summary>
/// Holds only the text shown at the top of the ending screen.
/// </summary>
public class TopDownGameEndingModel
{
    public String GameOverText { get; set; }

    public TopDownGameEndingModel(String gameOverText)
    {
        this.GameOverText = gameOverText;
    }
}

public class TopDownGameEndingScreen : UIControl
{
    private TopDownGameEndingModel model;
    private IAssetCacheSystem assetCache;

    private Action transitionBackAction;

    /// <summary>
    /// Every key in numCollected must also be a key in collectables, or the dictionary indexer
    /// throws. Each collectable's entity must carry a CPropertyBag with an int "Coin Value" and a
    /// "Coin Default Animation" handle. Keys present only in collectables are ignored.
    /// </summary>
    public TopDownGameEndingScreen(TopDownGameEndingModel model, STexture xButtonTexture, Dictionary<ulong, ObjectHandle<CCollectable>> collectables, Dictionary<ulong, Int32> numCollected, Action transitionBackCallback, ISystemProvider systemProvider) : base(systemProvider)
    {
        this.model = model;
        this.transitionBackAction = transitionBackCallback;

        var filePathSystem = systemProvider.GetSystem<IFilePathSystem>();
        this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

        var backPanel = new UIControl(systemProvider);
        backPanel.UIStyleVariant = 1;
        // Width 0.95 with an X of 0.025 leaves an equal 0.025 margin on both sides; Y and Height
        // do the same vertically.
        backPanel.Width = 0.95f;
        backPanel.X = 0.025f;
        backPanel.Y = 0.025f;
        backPanel.Height = 0.95f;
        this.AddChild(backPanel);

        var exitButton = new Button(systemProvider);
        exitButton.X = 0.92f;
        exitButton.Y = 0.02f;
        exitButton.Height = 0.075f;
        exitButton.Width = 0.075f;
        exitButton.ButtonClicked += ExitButton_ButtonClicked;
        
        // The button's picture is a cached handle for the given texture, requested from the asset
        // cache.
        var image = new ImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<STexture>(xButtonTexture), systemProvider);
        exitButton.AddChild(image);
        backPanel.AddChild(exitButton);

        var gameOverTextBlock = new TextBlock(systemProvider);
        gameOverTextBlock.X = 0.4f;
        gameOverTextBlock.Y = 0.1f;
        gameOverTextBlock.Width = 0.6f;
        gameOverTextBlock.AllowWordWrap = true;
        gameOverTextBlock.Text = model.GameOverText;
        backPanel.AddChild(gameOverTextBlock);

        // Both loops walk this one list, so the rows appear in the same order in which the score
        // was summed.
        List<ulong> keys = numCollected.Keys.ToList();
        int finalScore = 0;
        foreach(var key in keys)
        {
            int num = numCollected[key];
            ObjectHandle<CCollectable> collectable = collectables[key];
            // Worked example: 3 items worth 5 coins and 2 worth 10 give 3*5 + 2*10 = 35 as the
            // final score.
            int coinsPerUnit = collectable.Ref.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<int>("Coin Value", false).Value;
            finalScore += coinsPerUnit * num;
        }

        // Vertical stack: the score line first, then one row per item type added by the loop
        // below.
        var dataPanel = new StackPanel(systemProvider);
        dataPanel.Direction = StackPanelDirection.Vertical;
        dataPanel.Width = 0.6f;
        dataPanel.X = 0f;
        dataPanel.Y = 0.4f;
        dataPanel.HorizontalAlignment = HorizontalAlignment.Center;

        TextBlock totalScoreTextBlock = new TextBlock(systemProvider);
        totalScoreTextBlock.Height = 0.15f;
        totalScoreTextBlock.TextColor = new Color(102, 102, 102);
        totalScoreTextBlock.Text = "Final Score: " + finalScore;
        dataPanel.AddChild(totalScoreTextBlock);

        // Each pass builds a horizontal row reading "animation X count = subtotal".
        foreach (var key in keys)
        {
            int num = numCollected[key];
            ObjectHandle<CCollectable> collectable = collectables[key];
            ObjectHandle<SpriteAnimation> handle = collectable.Ref.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("Coin Default Animation", false).Value;
            // The same per-unit value as in the scoring loop, read again here to show the
            // subtotal.
            int coinsPerUnit = collectable.Ref.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<int>("Coin Value", false).Value;

            StackPanel panel = new StackPanel(systemProvider);
            panel.Direction = StackPanelDirection.Horizontal;
            // Spacing and all widths in this row are relative sizes like those above, not pixels.
            panel.StackSpacing = 0.1f;
            panel.Height = 0.15f;
            SpriteAnimationAnimatedImagePanel sprPanel = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            sprPanel.SpriteAnimationToPlay = handle;
            sprPanel.Width = 0.3f;
            sprPanel.Height = 0.8f;
            sprPanel.Y = 0.1f;
            sprPanel.X = 0.1f;
            panel.AddChild(sprPanel);
            TextBlock xTextBlock = new TextBlock(systemProvider);
            xTextBlock.Text = "X";
            xTextBlock.Width = 0.05f;
            xTextBlock.TextColor = new Color(102, 102, 102);
            xTextBlock.TextVerticalJustfication = VerticalAlignment.Center;
            panel.AddChild(xTextBlock);
            TextBlock numCollectedTextBlock = new TextBlock(systemProvider);
            numCollectedTextBlock.TextHorizontalJustification = HorizontalAlignment.Right;
            numCollectedTextBlock.Width = 0.1f;
            numCollectedTextBlock.Text = "" + num;
            numCollectedTextBlock.TextVerticalJustfication = VerticalAlignment.Center;
            panel.AddChild(numCollectedTextBlock);
            TextBlock equalTextBlock = new TextBlock(systemProvider);
            equalTextBlock.Text = "=";
            equalTextBlock.Width = 0.05f;
            equalTextBlock.TextColor = new Color(102, 102, 102);
            equalTextBlock.TextVerticalJustfication = VerticalAlignment.Center;
            panel.AddChild(equalTextBlock);
            TextBlock coinCollectedTextBlock = new TextBlock(systemProvider);
            coinCollectedTextBlock.TextHorizontalJustification = HorizontalAlignment.Right;
            coinCollectedTextBlock.Width = 0.1f;
            // Subtotal for this item type; with 3 items worth 5 coins each this shows "15".
            coinCollectedTextBlock.Text = "" + (coinsPerUnit*num);
            coinCollectedTextBlock.TextVerticalJustfication = VerticalAlignment.Center;
            panel.AddChild(coinCollectedTextBlock);

            dataPanel.AddChild(panel);
        }

        backPanel.AddChild(dataPanel);
    }

    /// <summary>
    /// Builds an empty control with no children; model, assetCache and the callback remain unset.
    /// </summary>
    public TopDownGameEndingScreen(ISystemProvider systemProvider) : base(systemProvider)
    {
    }

    /// <summary>
    /// Adds nothing to the base layout; child placement comes from the sizes set in the
    /// constructor.
    /// </summary>
    protected override void HandleLayout(Vector2 position, Vector2 size)
    {
        base.HandleLayout(position, size);
    }

    private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
    {
        // The sender is the exit button, so the cast to UIControl holds, and its screen manager is
        // the one this screen belongs to.
        var manager = ((UIControl)sender).ScreenManager.Ref;
        manager.TransitionBack(null, null, true);

        // Runs after the screen manager has transitioned back, so the callback sees the screen
        // already dismissed.
        transitionBackAction.Invoke();
    }
}
