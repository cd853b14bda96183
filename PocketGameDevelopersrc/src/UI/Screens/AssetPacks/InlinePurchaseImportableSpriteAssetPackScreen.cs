/*
 * Builds the widget tree of the sprite purchase screen and wires it to the model through data
 * bindings and event bindings given as property and method name strings. A header row shows the
 * asset type, a rarity strip coloured from RarityColor, and the user's coin and gem balances.
 * Below it, the preview image sits beside the name and description. The bottom area holds the
 * state message and two buy buttons that are visible only in LoadingDataSuccessAndNotOwned, plus a
 * close button hidden while Purchasing or in the default state. Binding strings must match the
 * model's member names exactly.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System.Linq;

namespace PocketGameDeveloper.src.UI.Screens.AssetPacks
{
    public class InlinePurchaseImportableSpriteAssetPackScreen : UIControl
    {
        /// <summary>
        /// Turns ScreenState into a visibility flag: true only for LoadingDataSuccessAndNotOwned,
        /// and false for every other state and for null. Both buy buttons use it.
        /// </summary>
        public class BoolToPurchaseConverter : IDataConverter
        {
            public object ConvertFromSourceToTarget(object source)
            {
                if (source == null)
                    return false;

                InlinePurchaseImportableSpriteAssetPackScreenState value = (InlinePurchaseImportableSpriteAssetPackScreenState)source;
                if (value == InlinePurchaseImportableSpriteAssetPackScreenState.LoadingDataSuccessAndNotOwned)
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// One-way binding: it returns null and never writes back to the source, though the
            /// cast still expects a boxed bool.
            /// </summary>
            public object ConvertFromTargetBackToSource(object target)
            {
                bool value = (bool)target;
                //does not convert back
                return null;
            }
        }
        /// <summary>
        /// Visibility flag for the close button: false while Purchasing and for the enum's default
        /// value, true otherwise. Example: PurchaseFailure gives true, so the user can close after
        /// a failed buy.
        /// </summary>
        public class BoolForExitConverter : IDataConverter
        {
            public object ConvertFromSourceToTarget(object source)
            {
                if (source == null)
                    return false;

                InlinePurchaseImportableSpriteAssetPackScreenState value = (InlinePurchaseImportableSpriteAssetPackScreenState)source;
                if (value == InlinePurchaseImportableSpriteAssetPackScreenState.Purchasing || value == default(InlinePurchaseImportableSpriteAssetPackScreenState))
                    return false;
                else
                    return true;
            }

            /// <summary>
            /// Also one-way; returns null and writes nothing back.
            /// </summary>
            public object ConvertFromTargetBackToSource(object target)
            {
                bool value = (bool)target;
                //does not convert back
                return null;
            }
        }

        /// <summary>
        /// Builds the whole tree in the constructor. No widget is kept in a field, so later changes
        /// reach the UI only through the bindings.
        /// </summary>
        public InlinePurchaseImportableSpriteAssetPackScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            UIStyleVariant = 1;

            #region first stack panel
            //stack panel starts the top so adding more controls to it will continue downwards towards SafeLocalLocal.Y + SafeLocalLocal.Height
            StackPanel topStackPanel = new StackPanel(systemProvider);
            // Stacks the header row and the preview section from top to bottom.
            topStackPanel.Direction = StackPanelDirection.UpToDown;
            AddChild(topStackPanel);

            //we're going to add the top box.
            StackPanel parentBox = new StackPanel(systemProvider);
            // Header row, laid out left to right: asset info first, balances second.
            parentBox.Direction = StackPanelDirection.LeftToRight;
            parentBox.UIStyleVariant = 1;
            parentBox.StackSpacing = 0.0025f;
            parentBox.BackgroundSkinColor = new Color(30, 30, 30);
            parentBox.Height = 0.2f;
            topStackPanel.AddChild(parentBox);

            UIControl iconPreviewPanel = new UIControl(systemProvider);
            iconPreviewPanel.Width = 0.6f;
            iconPreviewPanel.UIStyleVariant = 1;
            parentBox.AddChild(iconPreviewPanel);

            //title and stuff
            StackPanel titleAndPrice = new StackPanel(systemProvider);
            titleAndPrice.Direction = StackPanelDirection.UpToDown;
            iconPreviewPanel.AddChild(titleAndPrice);

            TextBlock textBlock1 = new TextBlock(systemProvider);
            textBlock1.Height = 0.3f;
            textBlock1.TextVerticalJustfication = VerticalAlignment.Middle;
            textBlock1.Text = $"Asset Type: Sprite";
            titleAndPrice.AddChild(textBlock1);

            StackPanel rarityPanel = new StackPanel(systemProvider);
            rarityPanel.Direction = StackPanelDirection.LeftToRight;
            rarityPanel.Height = 0.3f;
            rarityPanel.UIStyleVariant = 6;
            // The strip colour follows RarityColor, which the model recomputes whenever ItemPrice
            // is set.
            rarityPanel.AddBinding(new DataBinding("UIBackgroundSkinColor", "RarityColor", systemProvider));
            titleAndPrice.AddChild(rarityPanel);

            TextBlock rarityTextBlock = new TextBlock(systemProvider);
            rarityTextBlock.TextVerticalJustfication = VerticalAlignment.Middle;
            rarityTextBlock.Text = $"Asset Rarity:";
            rarityTextBlock.Width = 0.25f;
            rarityPanel.AddChild(rarityTextBlock);

            TextBlock rarityDescription = new TextBlock(systemProvider);
            rarityDescription.TextVerticalJustfication = VerticalAlignment.Middle;
            // Shows the model's rarity label, which stays a placeholder until the price is set.
            rarityDescription.AddBinding(new DataBinding("UITextBlockText", "RarityString", systemProvider));
            rarityDescription.Width = 0.25f;
            rarityPanel.AddChild(rarityDescription);


            //for displaying currency
            UIControl userPurchasingControls = new UIControl(systemProvider);
            userPurchasingControls.UIStyleVariant = 1;
            userPurchasingControls.Width = 0.41f;
            parentBox.AddChild(userPurchasingControls);

            TextBlock textBlock2 = new TextBlock(systemProvider);
            textBlock2.TextHorizontalJustification = HorizontalAlignment.Middle;
            textBlock2.TextVerticalJustfication = VerticalAlignment.Middle;
            textBlock2.Y = -0.2f;
            // Coin balance; the text block below binds the gem balance.
            textBlock2.AddBinding(new DataBinding("UITextBlockText", "UserCurrency", systemProvider));
            userPurchasingControls.AddChild(textBlock2);

            var coinSprite = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("coins");
            SpriteImagePanel coinImageControl = new SpriteImagePanel(coinSprite, systemProvider);
            coinImageControl.Width = 0.2f;
            coinImageControl.Height = 0.3f;
            coinImageControl.Y = 0.375f;
            coinImageControl.X = 0.275f;
            // The icon is a child of the coin text block, so its X and Y place it relative to that
            // block.
            textBlock2.AddChild(coinImageControl);

            TextBlock textBlock3 = new TextBlock(systemProvider);
            textBlock3.TextHorizontalJustification = HorizontalAlignment.Middle;
            textBlock3.TextVerticalJustfication = VerticalAlignment.Middle;
            textBlock3.Y = 0.2f;
            textBlock3.AddBinding(new DataBinding("UITextBlockText", "UserGems", systemProvider));
            userPurchasingControls.AddChild(textBlock3);

            var gemSprite = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("gem");
            SpriteImagePanel coinGemControl = new SpriteImagePanel(gemSprite, systemProvider);
            coinGemControl.Width = 0.2f;
            coinGemControl.Height = 0.3f;
            coinGemControl.Y = 0.7f;
            coinGemControl.X = 0.275f;
            // The gem icon is also added to the coin text block, at a larger Y (0.7 against
            // 0.375), so it sits below the coin icon.
            textBlock2.AddChild(coinGemControl);

            #endregion

            #region second nd stack panel abd

            StackPanel topBoxAndBgChildBox = new StackPanel(systemProvider);
            topBoxAndBgChildBox.Direction = StackPanelDirection.LeftToRight;
            topBoxAndBgChildBox.UIStyleVariant = 5;
            // A Width of 1.1 with an X of -0.05 makes this row overhang the parent by 0.05 on each
            // side.
            topBoxAndBgChildBox.Width = 1.1f;
            topBoxAndBgChildBox.X = -0.05f;
            topBoxAndBgChildBox.BackgroundSkinColor = new Color(30, 30, 30);
            topBoxAndBgChildBox.Height = 0.5f;
            topBoxAndBgChildBox.StackSpacing = 0.05f;
            // Padding keeps the preview and text off the row's edges, with more on the first
            // component (0.05) than the others (0.01).
            topBoxAndBgChildBox.Padding = new Vector4(0.05f, 0.01f, 0.01f, 0.01f);
            topStackPanel.AddChild(topBoxAndBgChildBox);


            // Frame behind the preview sprite.
            UIControl bitmapHolder = new UIControl(systemProvider);
            bitmapHolder.UIStyleVariant = 1;
            bitmapHolder.Width = 0.25f;
            bitmapHolder.Height = 1.0f;
            bitmapHolder.BackgroundSkinColor = new Color(230, 230, 230);
            topBoxAndBgChildBox.AddChild(bitmapHolder);

            ImagePanel spriteImagePanel = new ImagePanel(systemProvider);
            // The preview texture and its source rectangle come from the model; PreviewSoure is
            // spelled as the model property is.
            spriteImagePanel.AddBinding(new DataBinding("UIImagePanelImage", "PreviewImage", systemProvider));
            spriteImagePanel.AddBinding(new DataBinding("UIImageSource", "PreviewSoure", systemProvider));
            spriteImagePanel.Height = 0.9f;
            bitmapHolder.AddChild(spriteImagePanel);

            StackPanel stackPanelBigboiInfoContainer = new StackPanel(systemProvider);
            stackPanelBigboiInfoContainer.Direction = StackPanelDirection.UpToDown;
            stackPanelBigboiInfoContainer.Width = 0.7f;
            stackPanelBigboiInfoContainer.StackSpacing = 0.01f;
            topBoxAndBgChildBox.AddChild(stackPanelBigboiInfoContainer);

            TextBlock title = new TextBlock(systemProvider);
            title.Height = 0.2f;
            title.AddBinding(new DataBinding("UITextBlockText", "DisplayName", systemProvider));
            stackPanelBigboiInfoContainer.AddChild(title);

            TextBlock description = new TextBlock(systemProvider);
            description.Height = 0.65f;
            // Word wrap keeps long descriptions inside the 0.65 height.
            description.AllowWordWrap = true;
            description.AddBinding(new DataBinding("UITextBlockText", "DisplayDescription", systemProvider));
            stackPanelBigboiInfoContainer.AddChild(description);

            #endregion

            //add the button and bottom box
            TextBlock deviceNotLinkedText = new TextBlock(systemProvider);
            // Warning text shown only when the account is not linked.
            deviceNotLinkedText.X = 0.01f;
            deviceNotLinkedText.Y = 0.75f;
            deviceNotLinkedText.Width = 0.35f;
            deviceNotLinkedText.Height = 0.2f;
            deviceNotLinkedText.AllowWordWrap = true;
            deviceNotLinkedText.Text = $"Your account is not linked to Google Play! Any purchases you make will only be saved to this device. Link the device to Goolge Play on the profile page to save your purcahses.";
            deviceNotLinkedText.AddBinding(new DataBinding("UIIsVisible", "DeviceHasLinked", systemProvider));
            // The converter goes on the first binding, which is the UIIsVisible one added just
            // above, so the text shows when DeviceHasLinked is false.
            deviceNotLinkedText.DataBindings.First().DataConverter = new BoolNegateConverter();
            AddChild(deviceNotLinkedText);

            // The message and both buy buttons share this box; the buttons appear only in the
            // state whose message is empty.
            UIControl bottomBox = new UIControl(systemProvider);
            bottomBox.UIStyleVariant = 1;
            bottomBox.X = 0.3f;
            bottomBox.Y = 0.75f;
            bottomBox.Width = 0.35f;
            bottomBox.Height = 0.2f;
            AddChild(bottomBox);

            TextBlock messageBox = new TextBlock(systemProvider);
            messageBox.AllowWordWrap = true;
            messageBox.TextHorizontalJustification = HorizontalAlignment.Middle;
            messageBox.TextVerticalJustfication = VerticalAlignment.Middle;
            messageBox.AddBinding(new DataBinding("UITextBlockText", "PurchaseStateMessage", systemProvider));
            bottomBox.AddChild(messageBox);

            // Coin button on the right half (X 0.51, Width 0.49). Its click calls the model's
            // HandlePurchaseClickCoins by name.
            Button purchaseWithCoinsButton = new Button(systemProvider);
            purchaseWithCoinsButton.UIStyleVariant = 3;
            purchaseWithCoinsButton.Width = 0.49f;
            purchaseWithCoinsButton.X = 0.51f;
            purchaseWithCoinsButton.AddEventBinding(new SimpleEventBinding("HandlePurchaseClickCoins", "ButtonClicked", systemProvider));

            TextBlock purchaseButtonCoinsText = new TextBlock(systemProvider);
            purchaseButtonCoinsText.Text = "Buy";
            purchaseButtonCoinsText.TextVerticalJustfication = VerticalAlignment.Top;
            purchaseButtonCoinsText.TextHorizontalJustification = HorizontalAlignment.Middle;
            purchaseWithCoinsButton.AddChild(purchaseButtonCoinsText);

            var coinSprite2 = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("coins");
            SpriteImagePanel coinImageControl2 = new SpriteImagePanel(coinSprite, systemProvider);
            coinImageControl2.Width = 0.2f;
            coinImageControl2.Height = 0.3f;
            coinImageControl2.Y = 0.35f;
            coinImageControl2.X = 0.225f;
            purchaseWithCoinsButton.AddChild(coinImageControl2);

            TextBlock priceText = new TextBlock(systemProvider);
            priceText.TextHorizontalJustification = HorizontalAlignment.Middle;
            priceText.TextVerticalJustfication = VerticalAlignment.Middle;
            // Shows the coin price, which reads 0 once a gem purchase starts because the gem
            // handler clears ItemPrice.
            priceText.AddBinding(new DataBinding("UITextBlockText", "ItemPrice", systemProvider));
            purchaseWithCoinsButton.AddChild(priceText);

            // Visible only in LoadingDataSuccessAndNotOwned, through BoolToPurchaseConverter.
            purchaseWithCoinsButton.AddBinding(new DataBinding("UIIsVisible", "ScreenState", systemProvider) { DataConverter = new BoolToPurchaseConverter() });
            bottomBox.AddChild(purchaseWithCoinsButton);


            // Gem button on the left half (X 0.01), mirroring the coin button with
            // HandlePurchaseClickGems.
            Button purchaseButtonGems = new Button(systemProvider);
            purchaseButtonGems.UIStyleVariant = 3;
            purchaseButtonGems.Width = 0.49f;
            purchaseButtonGems.X = 0.01f;
            purchaseButtonGems.AddEventBinding(new SimpleEventBinding("HandlePurchaseClickGems", "ButtonClicked", systemProvider));

            TextBlock purchaseButtonGemsText = new TextBlock(systemProvider);
            purchaseButtonGemsText.Text = "Buy";
            purchaseButtonGemsText.TextVerticalJustfication = VerticalAlignment.Top;
            purchaseButtonGemsText.TextHorizontalJustification = HorizontalAlignment.Middle;
            purchaseButtonGems.AddChild(purchaseButtonGemsText);

            var gemSprite1 = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("gem");
            SpriteImagePanel gemImageControl1 = new SpriteImagePanel(gemSprite1, systemProvider);
            gemImageControl1.Width = 0.2f;
            gemImageControl1.Height = 0.3f;
            gemImageControl1.Y = 0.35f;
            gemImageControl1.X = 0.225f;
            purchaseButtonGems.AddChild(gemImageControl1);

            TextBlock priceText1 = new TextBlock(systemProvider);
            priceText1.TextHorizontalJustification = HorizontalAlignment.Middle;
            priceText1.TextVerticalJustfication = VerticalAlignment.Middle;
            // Gem price, cleared to 0 when a coin purchase starts.
            priceText1.AddBinding(new DataBinding("UITextBlockText", "ItemGemPrice", systemProvider));
            purchaseButtonGems.AddChild(priceText1);

            purchaseButtonGems.AddBinding(new DataBinding("UIIsVisible", "ScreenState", systemProvider) { DataConverter = new BoolToPurchaseConverter() });
            bottomBox.AddChild(purchaseButtonGems);


            //we need to add a back button
            Button exitButton = new Button(systemProvider);
            // Close button aligned to the right edge. Its click runs HandleXButtonClick, which
            // asks for confirmation before leaving.
            exitButton.X = 0.015f;
            exitButton.HorizontalAlignment = HorizontalAlignment.Right;
            exitButton.Y = 0.01f;
            exitButton.Height = 0.15f;
            exitButton.Width = 0.075f;
            exitButton.AddEventBinding(new SimpleEventBinding("HandleXButtonClick", "ButtonClicked", systemProvider));
            AddChild(exitButton);

            var xImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("navTool_exit");
            SpriteImagePanel xImagePanel = new SpriteImagePanel(xImage, systemProvider);
            xImagePanel.X = 0.2f;
            xImagePanel.Y = 0.2f;
            xImagePanel.Width = 0.6f;
            // The height type is set to relative so the 0.6 is taken against the button.
            xImagePanel.HeightType = DimensionType.Relative;
            xImagePanel.Height = 0.6f;
            exitButton.AddChild(xImagePanel);

            // Hidden while Purchasing and in the default state, so this button cannot be used to
            // leave mid-purchase.
            exitButton.AddBinding(new DataBinding("UIIsVisible", "ScreenState", systemProvider) { DataConverter = new BoolForExitConverter() });
            AddChild(exitButton);
        }
    }
}
