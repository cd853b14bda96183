/*
 * Builds a fixed, hard-coded layout in its constructor: a vertically scrolling panel holds a
 * horizontal stack, which contains a list of fifteen numbered boxes followed by an empty display
 * area. It uses no bindings, events or external data, so every size and label comes from literals.
 */
using Microsoft.Xna.Framework;
using CaldaTra;
using CaldaTra.UI;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Binding;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    public class testScreen : UIControl
    {
        public testScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            ScrollPanel panel = new ScrollPanel(systemProvider);
            panel.VerticalScrollEnabled = true;
            panel.Height = 1f;
            AddChild(panel);

            StackPanel displayStack = new StackPanel(systemProvider);
            displayStack.Direction = StackPanelDirection.Horizontal;
            displayStack.Width = 1f;
            // The stack's height follows its children rather than a set value, so adding boxes
            // grows it inside the scrolling panel.
            displayStack.HeightType = DimensionType.Content;

            panel.AddChild(displayStack);

            StackPanel itemsListStack = new StackPanel(systemProvider);

            // Although this stack holds the item list, its direction is also horizontal, so the
            // boxes are laid side by side with 0.01 spacing between them.
            itemsListStack.Direction = StackPanelDirection.Horizontal;
            itemsListStack.Width = 0.3f;
            itemsListStack.UIStyleVariant = 2;
            itemsListStack.Y = 0.2f;

            itemsListStack.HeightType = DimensionType.Content;
            itemsListStack.StackSpacing = 0.01f;

            displayStack.AddChild(itemsListStack);

            // The loop makes boxes labelled 0 through 14. Each box is 0.15 high and holds a single
            // TextBlock showing its index.
            for (int i = 0; i < 15; i++)
            {
                UIControl container = new UIControl(systemProvider);
                container.Height = 0.15f;
                container.UIStyleVariant = 2;

                itemsListStack.AddChild(container);

                TextBlock text = new TextBlock(systemProvider);
                text.Text = i.ToString();
                container.AddChild(text);
            }

            // This area is added to displayStack after the item list, so in that horizontal stack
            // it comes after the list.
            UIControl packDisplayArea = new UIControl(systemProvider);
            packDisplayArea.Height = 0.35f;
            packDisplayArea.Width = 0.3f;
            packDisplayArea.UIStyleVariant = 2;

            displayStack.AddChild(packDisplayArea);
        }
    }
}
