/*
 * Builds a vertical tool bar, 0.075 wide and 0.8 high at X 0.725, whose buttons are made from the
 * bound ListOfTools collection. The stack calls this class as its item template. ConstructForData
 * makes one button for each tool view model. It binds the button's click to ChangeTool, its
 * visibility to HideTool, its image to ToolImage, its image colour to ToolSelected and its caption
 * to ToolName.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder;
public class CommandToolStack:UIControl, IUITemplateSelector
{
  public CommandToolStack(ISystemProvider systemProvider) : base(systemProvider)
  {
    StackPanel commandStack = new StackPanel(systemProvider);
    commandStack.AddBinding(new DataBinding("ItemsSource", "ListOfTools", systemProvider));
    commandStack.ItemsSourceTemplate = this;
    commandStack.Direction = StackPanelDirection.TopToBottom;
    commandStack.Width = 0.075f;
    commandStack.Height = 0.8f;
    commandStack.X = 0.725f;
    commandStack.Y = 0;
    commandStack.UIStyleVariant = 1;
    commandStack.BackgroundSkinColor = new Color(230, 230, 230);

    AddChild(commandStack);
  }

  public UIControl ConstructForData(object dataContext, UIControl parent)
  {
    // The cast throws InvalidCastException if ListOfTools holds anything other than
    // IndividualToolVM.
    Models.IndividualToolVM itvm = (Models.IndividualToolVM)dataContext;

    Button button = new Button(systemProvider);
    button.AddEventBinding(new SimpleEventBinding("ChangeTool", "ButtonClicked", systemProvider));
    button.AddBinding(new DataBinding("UIIsVisible", "HideTool", systemProvider));
    // Index 0 is the UIIsVisible binding added just above, so it shows the button when HideTool is
    // false; adding another binding first would put this converter on the wrong binding.
    button.DataBindings[0].DataConverter = new CaldaTra.Engine.Binding.Converters.BoolNegateConverter();
    button.HeightType = DimensionType.Aspectratio;


    SpriteImagePanel panel = new SpriteImagePanel(systemProvider);
    panel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "ToolImage", systemProvider));
    panel.AddBinding(new DataBinding("SpriteImagePanelImageColor", "ToolSelected", systemProvider));
    // Index 1 is the ToolSelected binding, because the sprite binding was added before it.
    panel.DataBindings[1].DataConverter = new CaldaTra.Engine.Binding.Converters.BoolToColorConverter(Color.White, Color.White);
    panel.UIStyleVariant = 0;
    panel.Width = 0.7f;
    panel.Height = 0.6f;
    panel.X = 0.1f;
    panel.Y = 0.1f;
    panel.IsVisible = true;
    button.AddChild(panel);
    
    TextBlock textblock = new TextBlock(systemProvider);
    textblock.AddBinding(new DataBinding("UITextBlockText", "ToolName", systemProvider));
    // The caption sits below the image, in the band from 0.7 to 0.95 of the button's height.
    textblock.Y = 0.7f;
    textblock.TextHorizontalJustification = HorizontalAlignment.Center;
    textblock.Height = 0.25f;

    button.AddChild(textblock);

    return button;
  }
}
