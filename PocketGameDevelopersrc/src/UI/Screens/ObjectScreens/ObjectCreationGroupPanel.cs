/*
 * Shows a titled group of asset-pack tiles. The title text and the flow panel's items come from
 * bindings on the data context: PanelTitle and AvailableEntityTemplates. The panel is its own
 * template selector, so the flow panel calls ConstructForData for each item in the bound
 * collection. Each tile binds to one AssetPackVM for its icon, title, selection style and click.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.ObjectCreationFlowScreens;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using Microsoft.Xna.Framework;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens
{
    public class ObjectCreationGroupPanel : StackPanel, CaldaTra.UI.IUITemplateSelector
    {
        NewObjectSelectModel parentVM;

        IAssetCacheSystem assetCache;

        UIControl rootScreen;

        public ObjectCreationGroupPanel(ISystemProvider systemProvider) : base(systemProvider) { }
        public ObjectCreationGroupPanel(NewObjectSelectModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            parentVM = model;

            TextBlock typeTitle = new TextBlock(systemProvider);
            // Binds the title's text to PanelTitle on the data context.
            typeTitle.AddBinding(new DataBinding("UITextBlockText", "PanelTitle", systemProvider));
            typeTitle.Height = 0.1f;
            typeTitle.TextVerticalJustfication = VerticalAlignment.Top;
            this.AddChild(typeTitle);

            FlowPanel flowPanel = new FlowPanel(systemProvider);
            flowPanel.AddBinding(new DataBinding("ItemsSource", "AvailableEntityTemplates", systemProvider));
            flowPanel.HorizontalFlowSpacing = 0.01f;
            flowPanel.VerticalFlowSpacing = 0.01f;
            flowPanel.HeightType = DimensionType.Relative;
            flowPanel.UIStyleVariant = 2;
            flowPanel.Direction = StackPanelDirection.Right;
            flowPanel.BackgroundSkinColor = new Color(57, 65, 75);
            // Makes ConstructForData build each item that the AvailableEntityTemplates binding
            // supplies.
            flowPanel.ItemsSourceTemplate = this;
            flowPanel.Width = 0.55f;
            this.AddChild(flowPanel);
        }

        /// <summary>
        /// This selector is for populating from the containing items source collection, can also change dimesnion types
        /// for internals.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            // Each item must be an AssetPackVM; any other type makes the cast throw.
            AssetPackVM model = (AssetPackVM)dataContext;
            // A dummy item gets an empty control the same size as a real tile (0.19 by 0.2), so it
            // keeps a slot in the flow without showing anything.
            if(model.IsDummyForAdd == true)
            {
                UIControl invisie = new UIControl(systemProvider);
                invisie.Width = 0.19f;
                invisie.Height = 0.2f;
                return invisie;
            }

            Button button = new Button(systemProvider);
            button.Width = 0.19f;
            button.Height = 0.2f;
            button.UIStyleVariant = 1;
            // Forwards the button's click to the item's ButtonClicked.
            button.AddEventBinding(new SimpleEventBinding("ButtonClicked", "ButtonClicked", systemProvider));
            button.AddBinding(new DataBinding("UIStyleVariant", "IsSelected", systemProvider));
            // Turns the bound IsSelected bool into style variant 5 or 3, so selecting a pack
            // changes the tile's look. Index 0 points to the IsSelected binding because it is the
            // first data binding added to this button.
            button.DataBindings[0].DataConverter = new BoolToIntConverter(5, 3);

            SpriteImagePanel image = new SpriteImagePanel(systemProvider);
            image.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "Icon", systemProvider));
            image.X = 0.15f;
            image.Width = 0.7f;
            // The image's width is 0.7 of the tile with a 0.15 offset, which centres it
            // horizontally; its height is read as an absolute dimension.
            image.HeightType = DimensionType.Absolute;
            image.Height = 0.7f;
            button.AddChild(image);

            TextBlock label = new TextBlock(systemProvider);
            label.AddBinding(new DataBinding("UITextBlockText", "Title", systemProvider));
            label.TextHorizontalJustification = HorizontalAlignment.Right;
            label.TextVerticalJustfication = VerticalAlignment.Center;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Y = 0.05f;
            button.AddChild(label);

            return button;
        }
    }
}
