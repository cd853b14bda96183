/*
 * Lays out direction buttons from the data context's Buttons collection, with a centred text
 * showing DirectionName. As its own template selector, it gives each item a quarter-size button
 * placed by the item's X and Y and showing the item's Image. The image is tinted lime green when
 * IsSelected is true and white otherwise. A click calls SetDirectionSelected on the item's data.
 */
using Microsoft.Xna.Framework;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
    public class GenericVector2Editor : UIControl, IUITemplateSelector
    {

        public GenericVector2Editor(ISystemProvider systemProvider) : base(systemProvider)
        {
            IAssetCacheSystem cache = systemProvider.GetSystem<IAssetCacheSystem>();

            UIControl items = new UIControl(systemProvider);
            items.AddBinding(new DataBinding("ItemsSource", "Buttons", systemProvider));
            items.ItemsSourceTemplate = this;
            AddChild(items);
           
            TextBlock selectedValue = new TextBlock(systemProvider);
            selectedValue.TextHorizontalJustification = HorizontalAlignment.Center;
            selectedValue.TextVerticalJustfication = VerticalAlignment.Center;
           
            selectedValue.AddBinding(new DataBinding("UITextBlockText", "DirectionName", systemProvider));
           
            AddChild(selectedValue);
        }

        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            Button button = new Button(systemProvider);
            button.UIStyleVariant = 0;
            button.Width = 0.25f;
            button.Height = 0.25f;

            button.AddBinding(new DataBinding("UIXPosition", "X", systemProvider));
            button.AddBinding(new DataBinding("UIYPosition", "Y", systemProvider));

            // Only the width is set as a share of the parent; the height keeps its default
            // dimension type.
            button.WidthType = DimensionType.PercentageOfParent;
            button.AddEventBinding(new SimpleEventBinding("SetDirectionSelected", "ButtonClicked", systemProvider));

            SpriteImagePanel image = new SpriteImagePanel(systemProvider);
            image.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "Image", systemProvider));
            image.AddBinding(new DataBinding("SpriteImagePanelImageColor", "IsSelected", systemProvider));
            // DataBindings[1] is the IsSelected binding only because it was added second; changing
            // the order of the AddBinding calls would attach the colour converter to the image
            // binding instead.
            image.DataBindings[1].DataConverter = new BoolToColorConverter(Color.LimeGreen, Color.White);

            button.AddChild(image);
            return button;
        }
    }
}
