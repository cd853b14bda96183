/*
 * Builds the gem store screen in its constructor. A light background holds a centered header, a
 * dark panel that shows the player's gem total beside a gem sprite, a horizontally scrollable
 * panel whose vertical stack lists the purchase options, a footer hint and an exit button. The gem
 * total and the option list are bound by the property names "PlayerGems" and "PurchaseOptions",
 * the names GemPurchasesVM notifies under. The screen registers itself as the stack's item
 * template, so each option's control is built by ConstructForData. That control is a button whose
 * image, price and name bind to the option's GemPurchaseOptionButtonVM and whose click runs that
 * view model's HandlePurchaseClick.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.StorePages;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.StorePages
{
    public class GemPurchasesScreen : UIControl, IUITemplateSelector
    {
        public GemPurchasesScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            IFilePathSystem filePathSystem;
            
            filePathSystem = systemProvider.GetSystem<IFilePathSystem>();

            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            UIControl background;

            background = new UIControl(systemProvider);
            background.UIStyleVariant = 1;
            background.BackgroundSkinColor = new Color(230, 230, 230);
            AddChild(background);


            TextBlock header;

            header = new TextBlock(systemProvider);
            header.HeightType = DimensionType.FIT;
            header.Text = "Gem Store";
            header.Y = 0.01f;
            header.TextHorizontalJustification = HorizontalAlignment.CENTER;
            header.TextVerticalJustfication = VerticalAlignment.TOP;
            background.AddChild(header);

            UIControl gemTotalDisplay;

            gemTotalDisplay = new UIControl(systemProvider);
            gemTotalDisplay.Width = 0.2f;
            gemTotalDisplay.Height = 0.15f;
            gemTotalDisplay.X = 0.1f;
            gemTotalDisplay.Y = 0.01f;
            gemTotalDisplay.UIStyleVariant = 2;
            // This uses the same dark color and style variant 2 as the scroll panel below, so the
            // gem total and the option list match visually.
            gemTotalDisplay.BackgroundSkinColor = new Color(57, 65, 75);
            background.AddChild(gemTotalDisplay);

            UIControl numberAndText;

            numberAndText = new UIControl(systemProvider);
            numberAndText.Width = 0.6f;
            // numberAndText holds only the gem image. The count text is added to gemTotalDisplay
            // directly, at X 0.5 with width 0.4, next to the 0.6-wide image holder.
            gemTotalDisplay.AddChild(numberAndText);

            ObjectHandle<SpriteImage> image = assetCache.LoadAssetBySpecialName<SpriteImage>("gem");
            SpriteImagePanel gemImg = new SpriteImagePanel(image, systemProvider);
            gemImg.Height = 0.7f;
            gemImg.Y = 0.15f;
            gemImg.X = 0.05f;
            numberAndText.AddChild(gemImg);

            TextBlock playerTotalGems;

            playerTotalGems = new TextBlock(systemProvider);
            playerTotalGems.Width = 0.4f;
            playerTotalGems.X = 0.5f;
            playerTotalGems.TextVerticalJustfication = VerticalAlignment.CENTER;
            playerTotalGems.TextHorizontalJustification = HorizontalAlignment.CENTER;
            // The source name "PlayerGems" has to match the data context's property.
            // GemPurchasesVM raises NotifyPropertyChange with exactly that string, so the text
            // follows changes to the gem count.
            playerTotalGems.AddBinding(new DataBinding("UITextBlockText", "PlayerGems", systemProvider));

            gemTotalDisplay.AddChild(playerTotalGems);

            ScrollPanel scrollPanel;

            scrollPanel = new ScrollPanel(systemProvider);
            scrollPanel.HorizontalScrollEnabled = true;
            scrollPanel.Width = 0.9f;
            scrollPanel.Height = 0.6f;
            scrollPanel.Y = 0.2f;
            scrollPanel.X = 0.05f;
            scrollPanel.UIStyleVariant = 2;
            scrollPanel.BackgroundSkinColor = new Color(57, 65, 75);

            background.AddChild(scrollPanel);

            StackPanel stackPanel;

            stackPanel = new StackPanel(systemProvider);
            stackPanel.HeightType = DimensionType.FLEX;
            stackPanel.Direction = StackPanelDirection.VERTICAL;
            stackPanel.StackSpacing = 0.015f;

            stackPanel.X = 0.05f;

            // The stack's items come from the bound PurchaseOptions list. Setting
            // ItemsSourceTemplate to this screen makes the stack build each entry through
            // ConstructForData below.
            stackPanel.AddBinding(new DataBinding("ItemsSource", "PurchaseOptions", systemProvider));
            stackPanel.ItemsSourceTemplate = this;

            scrollPanel.AddChild(stackPanel);

            TextBlock tapToPurchase;

            tapToPurchase = new TextBlock(systemProvider);
            tapToPurchase.HeightType = DimensionType.FIT;
            tapToPurchase.Text = "Tap an item to purchase it.";
            tapToPurchase.Y = -0.01f;
            tapToPurchase.TextHorizontalJustification = HorizontalAlignment.CENTER;
            tapToPurchase.TextVerticalJustfication = VerticalAlignment.BOTTOM;
            background.AddChild(tapToPurchase);

            ExitButton exitButton;

            exitButton = new ExitButton(systemProvider);
            // The exit button is added last, after the hint text, as a child of the background.
            background.AddChild(exitButton);
        }


        #region Security Check

        IAssetCacheSystem assetCache;

        #endregion



        /// <summary>
        /// This builds one option button. The dataContext argument is not read: every child pulls
        /// its value through a named binding instead. The systemProvider used here is the one held
        /// by the UIControl base, because this class declares none.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            Button template;

            template = new Button(systemProvider);
            template.Width = 0.2f;
            template.UIStyleVariant = 3;
            template.Height = 0.8f;
            template.Y = 0.1f;

            // This binds the button's ButtonClicked event to the method named HandlePurchaseClick
            // on the item's data context. The string has to stay in step with the method name on
            // GemPurchaseOptionButtonVM.
            template.AddEventBinding(new SimpleEventBinding("HandlePurchaseClick", "ButtonClicked", systemProvider));

            SpriteImagePanel image;

            image = new SpriteImagePanel(systemProvider);
            image.Width = 0.6f;
            image.X = 0.2f;
            // The source names Image, ItemRealCost and ItemName match GemPurchaseOptionButtonVM's
            // notifying properties, all of which its constructor sets.
            image.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "Image", systemProvider));
            template.AddChild(image);

            TextBlock cost;

            cost = new TextBlock(systemProvider);
            cost.TextHorizontalJustification = HorizontalAlignment.CENTER;
            cost.TextVerticalJustfication = VerticalAlignment.BOTTOM;
            cost.AddBinding(new DataBinding("UITextBlockText", "ItemRealCost", systemProvider));
            template.AddChild(cost);

            TextBlock name;

            name = new TextBlock(systemProvider);
            name.AllowWordWrap = true;
            name.Y = -0.1f;
            name.TextVerticalJustfication = VerticalAlignment.BOTTOM;
            // The name text word-wraps and sits at the bottom, just above the bottom-justified
            // cost text, so long pack names stay inside the 0.2-wide button.
            name.AddBinding(new DataBinding("UITextBlockText","ItemName",systemProvider));
            template.AddChild(name);

            return template;
        }
    }
}
