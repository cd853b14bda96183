/*
 * Lays out the asset-pack store as a vertical flow panel whose items come from the data context's
 * SpriteAssetPacks list. The screen passes itself as the panel's template selector, so the panel
 * calls ConstructForData to build one ImportableSpriteAssetPackButton per item.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Platform;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.Engine.Binding;
using CaldaTra.UI.Widgets.Complex;
using PocketGameDeveloper.Portable;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Threading;
using CaldaTra.Engine;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder;
using Microsoft.Xna.Framework.Input;

namespace PocketGameDeveloper.src.UI.Screens.AssetPacks
{
    public class ImportableSpriteAssetPackCollectionScreen : UIControl, IUITemplateSelector
    {
        public ImportableSpriteAssetPackCollectionScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            // OppositeSiblingsSize on both the screen and the panel makes each take whatever
            // height its siblings leave free.
            HeightType = DimensionType.OppositeSiblingsSize;
            
           FlowPanel scrollingVariationPanel = new FlowPanel(systemProvider);
            scrollingVariationPanel.Direction = StackPanelDirection.Vertical;
            scrollingVariationPanel.HeightType = DimensionType.OppositeSiblingsSize;
            scrollingVariationPanel.HorizontalFlowSpacing = 0.025f;
            scrollingVariationPanel.VerticalFlowSpacing = 0.015f;
            scrollingVariationPanel.AddBinding(new DataBinding("ItemsSource", "SpriteAssetPacks", systemProvider));
            // Setting the template to this makes the panel call ConstructForData once for each
            // item in the bound list.
            scrollingVariationPanel.ItemsSourceTemplate = this;
            AddChild(scrollingVariationPanel);
        }

        /// <summary>
        /// Ignores dataContext and parent, because the tile's content comes entirely from its
        /// bindings. A height of 0.3, with width measured against the parent's height, gives a
        /// square tile.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            ImportableSpriteAssetPackButton toReturn = new ImportableSpriteAssetPackButton(systemProvider);
            toReturn.Height = 0.3f;
            toReturn.Width = 0.3f;
            toReturn.WidthType = DimensionType.HeightParentRelative;
            return toReturn;
        }
    }    
}
