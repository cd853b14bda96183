/*
 * Shows a flowing set of tool buttons, one for each item in the bound ListOfTools collection. The
 * panel acts as its own item template, so the FlowPanel calls ConstructForData for every item.
 * Each button binds its style, image, label and label colour to that item, and a click raises
 * ChangeTool.
 */
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.UI;
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets;
using CaldaTra.Engine.Binding;
using CaldaTra.Graphics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Binding.Converters;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    public class BrushToolPanel : UIControl, IUITemplateSelector
    {
        public BrushToolPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            FlowPanel toolPanel = new FlowPanel(systemProvider);
            toolPanel.AddBinding(new DataBinding("ItemsSource", "ListOfTools", systemProvider));
            // Passing this makes the FlowPanel build each item through ConstructForData below.
            toolPanel.ItemsSourceTemplate = this;
            toolPanel.Height = .8F;
            AddChild(toolPanel);
        }

        /// <summary>
        /// The returned button's bindings resolve against the tool item. The parent argument is not
        /// read.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            Button button = new Button(systemProvider);
            button.AddEventBinding(new SimpleEventBinding("ChangeTool", "ButtonClicked", systemProvider));
            button.Height = .21f;
            button.Width = .5f;
            button.AddBinding(new DataBinding("UIStyleVariant", "ToolSelected", systemProvider));
            // Index 0 is the UIStyleVariant binding added just above, because the click handler
            // went in through AddEventBinding. The converter turns the ToolSelected flag into
            // style 2 or 1.
            button.DataBindings[0].DataConverter = new BoolToIntConverter(2, 1);

            SpriteImagePanel spritePanel = new SpriteImagePanel(systemProvider);
            spritePanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "ToolImage", systemProvider));
            spritePanel.UIStyleVariant = 0;
            spritePanel.Width = .7f;
            spritePanel.Height = .6f;
            spritePanel.X = .1f;
            spritePanel.Y = .1f;
            spritePanel.IsVisible = true;

            button.AddChild(spritePanel);

            TextBlock text = new TextBlock(systemProvider);
            text.AddBinding(new DataBinding("UITextBlockText", "ToolName", systemProvider));
            text.Y = .7f;
            text.TextHorizontalJustification = HorizontalAlignment.Center;
            text.Height = .25f;
            text.AddBinding(new DataBinding("UITextBlockTextColor", "ToolSelected", systemProvider));
            // Index 1 is the ToolSelected colour binding. Index 0, the ToolName text binding,
            // keeps no converter.
            text.DataBindings[1].DataConverter = new BoolToColorConverter(Color.Black, Color.White);

            button.AddChild(text);

            return button;
        }
    }
}
