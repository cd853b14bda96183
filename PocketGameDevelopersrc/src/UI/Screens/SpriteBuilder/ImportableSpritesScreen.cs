/*
 * Lays out the bound ImportableSprites collection in a wrapping FlowPanel, with this class acting
 * as the item template. Each item becomes a square-ish button that shows a preview image and
 * raises ImportThisClicked when clicked. Pressing a button darkens its background to dark gray.
 */
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

using Color = Microsoft.Xna.Framework.Color;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder;
public class ImportableSpritesScreen : UIControl, IUITemplateSelector
{
  public ImportableSpritesScreen(ISystemProvider systemProvider) : base(systemProvider) {
    CreateUI();
  }

  private void CreateUI()
  {
    FlowPanel fP = new FlowPanel(systemProvider);
    AddChild(fP);
    fP.HorizontalFlowSpacing = 0.01f;
    fP.VerticalFlowSpacing = 0.01f;
    fP.HeightType = DimensionType.Pixel; //for our purposes 0 is scrollable on int bounds rather than float [0,1]
    fP.AddBinding(new DataBinding("ItemsSource", "ImportableSprites", systemProvider));
    // The panel calls ConstructForData once for each entry in ImportableSprites.
    fP.ItemsSourceTemplate = this;
  }

  public UIControl ConstructForData(object dataContext, UIControl parent)
  {
    Button button = new Button(systemProvider);
    button.AddEventBinding(new SimpleEventBinding("ImportThisClicked", "ButtonClicked", systemProvider));

    ImagePanel imagePanel = new ImagePanel(systemProvider);
    imagePanel.Width = 0.9f;
    imagePanel.Height = 0.9f;
    imagePanel.X = 0.05f;
    imagePanel.Y = 0.05f;
    imagePanel.AddBinding(new DataBinding("UIImagePanelImage", "PreviewImage", systemProvider));
    // Both the image and its source region come from the item, so a preview can show just part of
    // a larger image.
    imagePanel.AddBinding(new DataBinding("UIImageSource", "PreviewImageSource", systemProvider));

    button.AddChild(imagePanel);
    // The width is taken from the height through the aspect ratio, so the 0.25 height sets the
    // button's size.
    button.WidthType = DimensionType.ReverseAspectratio;
    button.Width = 0.25f;
    button.Height = 0.25f;
    button.UIStyleVariant = 3;
    button.ButtonPressed += Button_ButtonPressed;
    
    return button;
  }

  private void Button_ButtonPressed(object sender, ScreenLocationPressedArgs e)
  {
    Button b = (Button)sender;
    // Only the pressed look is set here; the click itself reaches the item through the
    // ImportThisClicked binding.
    b.BackgroundSkinColor = Color.DarkGray;
  }
}
