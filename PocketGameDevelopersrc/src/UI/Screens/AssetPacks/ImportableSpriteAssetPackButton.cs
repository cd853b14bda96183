/*
 * Builds the visual template for one asset-pack tile in the store grid, as a tree of nested
 * controls that hold no logic of their own. All state comes in through data bindings whose source
 * names match properties of ImportableSpriteAssetPackModel: preview image, title, coin and gem
 * prices, rarity colour, a state icon and download progress. A click on the inner Button is routed
 * by an event binding to the data context's HandleClick. Positions and sizes are fractions of the
 * parent control, so each child's coordinates are relative to the control it is added to.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PocketGameDeveloper.src.UI.Screens.AssetPacks
{
    public class ImportableSpriteAssetPackButton : UIControl
    {
        public ImportableSpriteAssetPackButton(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Added before the button and offset by 0.05 with size 0.95, so it spans 0.05–1.0
            // while the button spans 0–0.95, leaving a strip visible along the right and bottom
            // edges.
            UIControl buttonBorder = new UIControl(systemProvider);
            buttonBorder.X = 0.05f;
            buttonBorder.Y = 0.05f;
            buttonBorder.Width = 0.95f;
            buttonBorder.Height = 0.95f;
            buttonBorder.UIStyleVariant = 2;
            buttonBorder.BackgroundSkinColor = new Color(51, 57, 65);
            AddChild(buttonBorder);

            Button buttonContainer = new Button(systemProvider);
            buttonContainer.UIStyleVariant = 1;
            buttonContainer.BackgroundSkinColor = new Color(200, 200, 200);
            buttonContainer.Width = 0.95f;
            buttonContainer.Height = 0.95f;
            // Routes the button's ButtonClicked event to a method named HandleClick on the bound
            // data context, which is where all click logic lives.
            buttonContainer.AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonClicked", systemProvider));
            AddChild(buttonContainer);            

            ImagePanel imagePreview = new ImagePanel(systemProvider);
            imagePreview.AddBinding(new DataBinding("UIImagePanelImage", "PreviewImage", systemProvider));
            imagePreview.AddBinding(new DataBinding("UIImageSource", "PreviewImageSource", systemProvider));
            imagePreview.Height = 0.7f;
            imagePreview.Y = 0.025f;                
            imagePreview.Width = 0.7f;
            imagePreview.X = 0.15f;
            buttonContainer.AddChild(imagePreview);

            // The strip image is fetched by special name from the asset cache; its tint comes from
            // RarityColor, so the strip changes colour with the price tier the model computes.
            ObjectHandle<SpriteImage> boarderImagePreview = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("UI_box");
            SpriteImagePanel boarderImageActual = new SpriteImagePanel(boarderImagePreview, systemProvider);
            boarderImageActual.Height = 0.15f;
            boarderImageActual.Y = 0.85f;
            boarderImageActual.ImageFillOptions = AspectRatioFillOptions.FillRectByHeightCropWidth;
            boarderImageActual.AddBinding(new DataBinding("SpriteImagePanelImageColor", "RarityColor", systemProvider));
            buttonContainer.AddChild(boarderImageActual);

            ImagePanel itemCost = new ImagePanel(systemProvider);
            // Bound to LocalStateTexture and LocalStateSource, so this icon shows whichever 16x16
            // cell of the status sheet the model selects for the pack's owned/local state.
            itemCost.AddBinding(new DataBinding("UIImagePanelImage", "LocalStateTexture", systemProvider));
            itemCost.AddBinding(new DataBinding("UIImageSource", "LocalStateSource", systemProvider));
            itemCost.X = 0.01f;
            itemCost.Y = 0.85f;
            // With HeightParentRelative the width of 0.15 is measured against the parent's height,
            // so the icon stays square at the same size as its 0.15 height.
            itemCost.WidthType = DimensionType.HeightParentRelative;
            itemCost.Width = 0.15f;                    
            itemCost.Height = 0.15f;
            buttonContainer.AddChild(itemCost);

            TextBlock itemCostAmount = new TextBlock(systemProvider);
            itemCostAmount.AllowWordWrap = true;
            itemCostAmount.X = 0.25f;
            itemCostAmount.TextVerticalJustfication = VerticalAlignment.Middle;
            itemCostAmount.AddBinding(new DataBinding("UITextBlockText", "ItemCost", systemProvider));
            // Added to the strip rather than the button, so X = 0.25 is a fraction of the strip's
            // width and the text sits inside the strip.
            boarderImageActual.AddChild(itemCostAmount);

            ImagePanel itemGemCost = new ImagePanel(systemProvider);
            itemGemCost.AddBinding(new DataBinding("UIImagePanelImage", "LocalStateTexture", systemProvider));
            // Uses the same texture as the state icon but a fixed 16x16 source cell at (16,16)
            // that never changes with state.
            itemGemCost.ImageSource = new Rectangle(16, 16, 16, 16);
            itemGemCost.X = 0.451f;
            itemGemCost.Y = 0.85f;
            itemGemCost.WidthType = DimensionType.HeightParentRelative;
            itemGemCost.Width = 0.15f;
            itemGemCost.Height = 0.15f;
            buttonContainer.AddChild(itemGemCost);

            TextBlock itemGemCostAmount = new TextBlock(systemProvider);
            itemGemCostAmount.AllowWordWrap = true;
            itemGemCostAmount.X = 0.65f;
            itemGemCostAmount.TextVerticalJustfication = VerticalAlignment.Middle;
            itemGemCostAmount.AddBinding(new DataBinding("UITextBlockText", "ItemGemCost", systemProvider));
            boarderImageActual.AddChild(itemGemCostAmount);

            TextBlock assetPackTitle = new TextBlock(systemProvider);
            assetPackTitle.Height = 0.2f;
            assetPackTitle.Y = 0.7f;
            assetPackTitle.AllowWordWrap = true;
            assetPackTitle.AddBinding(new DataBinding("UITextBlockText", "AssetPackTitle", systemProvider));
            buttonContainer.AddChild(assetPackTitle);                    

            UIControl downloadProgressBar = new UIControl(systemProvider);
            downloadProgressBar.UIStyleVariant = 6;
            downloadProgressBar.BackgroundSkinColor = new Color(0, 255, 0, 100);
            // Y is bound to 1 − progress and height to progress, so the overlay grows upward from
            // the bottom: at 0.3 progress it starts at 0.7 and is 0.3 tall.
            downloadProgressBar.AddBinding(new DataBinding("UIYPosition", "InverseDownloadProgressPercentageOfOne", systemProvider));
            downloadProgressBar.AddBinding(new DataBinding("UIHeight", "DownloadProgressPercentageOfOne", systemProvider));
            downloadProgressBar.AddBinding(new DataBinding("UIIsVisible", "IsDownloadingVisible", systemProvider));
            buttonContainer.AddChild(downloadProgressBar);
        }        
    }
}
