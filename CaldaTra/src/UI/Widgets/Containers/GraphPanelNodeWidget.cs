/*
 * Builds the button that draws one graph node and binds it by property name to a GraphPanelNodeVM.
 * Position and size come from the VM's fractional Widget* values, IsSelected picks the style
 * variant, IsInitial picks the background color, and press and click events go to the VM's
 * ButtonPress and ButtonClick handlers. An icon panel and a wrapping, vertically centered text
 * block show NodeImage and NodeName.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace CaldaTra.UI.Widgets.Containers
{
    public class GraphPanelNodeWidget : Button
    {
        public GraphPanelNodeWidget(ISystemProvider systemProvider) : base(systemProvider)
        {
            AddBinding(new DataBinding(PropertyNameX, "WidgetX", systemProvider));
            AddBinding(new DataBinding(PropertyNameY, "WidgetY", systemProvider));
            AddBinding(new DataBinding(PropertyNameWidth, "WidgetWidth", systemProvider));
            AddBinding(new DataBinding(PropertyNameHeight, "WidgetHeight", systemProvider));

            DataBinding selectedBinding = new DataBinding(PropertyNameUIStyleVariant, "IsSelected", systemProvider);
            // Maps the flag to one of the style variant numbers 6 or 2.
            selectedBinding.DataConverter = new BoolToIntConverter(6, 2);
            AddBinding(selectedBinding);

            DataBinding initialBinding = new DataBinding(PropertyNameBackgroundSkinColor, "IsInitial", systemProvider);
            initialBinding.DataConverter = new BoolToColorConverter(new Color(39, 174, 96), new Color(41, 128, 185));
            AddBinding(initialBinding);

            AddEventBinding(new SimpleEventBinding("ButtonPress", "ButtonPressed", systemProvider));
            AddEventBinding(new SimpleEventBinding("ButtonClick", "ButtonClicked", systemProvider));

            // The icon is 15% of the button's width and right-aligned, with its height given
            // relative to width.
            SpriteImagePanel iconPanel = new SpriteImagePanel(systemProvider);
            iconPanel.Width = 0.15f;
            iconPanel.HorizontalAlignment = HorizontalAlignment.Right;
            iconPanel.HeightType = DimensionType.RelativeToWidth;
            iconPanel.Height = 0.15f;
            iconPanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "NodeImage", systemProvider));
            AddChild(iconPanel);

            TextBlock textBlock = new TextBlock(systemProvider);
            textBlock.AllowWordWrap = true;
            textBlock.TextVerticalJustfication = VerticalAlignment.Center;
            // A width of 0.9 starting at 0.05 leaves equal 5% margins on both sides of the text.
            textBlock.Width = 0.9f;
            textBlock.X = 0.05f;

            textBlock.AddBinding(new DataBinding("UITextBlockText", "NodeName", systemProvider));
            AddChild(textBlock);
        }
    }
}
