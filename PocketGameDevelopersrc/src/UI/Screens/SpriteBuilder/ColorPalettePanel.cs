/*
 * Shows a full-screen modal grid of colour swatches and sends the colour the user picks to a
 * ClickableImagePanelModel. The constructor wires the panel and model both ways: the model's
 * ColorPaletteChanged rebuilds the swatches, and this panel's UI_ColorPaletteColorChangedEvent
 * calls the model's handler. Each swatch is a Button holding one ImagePanel that tints a shared
 * 1x1 white texture. Picking a swatch or clicking the exit button hides the panel, and HandleInput
 * keeps every input from reaching controls behind it while the panel is shown.
 */
using System;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.GameObjects;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder;


public class ColorPalettePanel : UIControl
{

  /// <summary>
  /// Raised with the chosen colour when a swatch is clicked; the model's handler is subscribed to
  /// it in the constructor.
  /// </summary>
  public EventHandler<ColorPaletteColorChangedArgs> UI_ColorPaletteColorChangedEvent;

  ClickableImagePanelModel model;

  /// <summary>
  /// Created once, then shared by every swatch on each rebuild, with each swatch's ImagePanel
  /// tinting it to its own colour.
  /// </summary>
  ObjectHandle<STexture> singleWhitePixelTexture;

  FlowPanel palettePanel;

  IAssetCacheSystem assetCache;
  ObjectHandle<SpriteImage> exitTexturePressed;
  ObjectHandle<SpriteImage> exitTexture;

  public ColorPalettePanel(ISystemProvider systemProvider) : base(systemProvider)
  {
  }

  public ColorPalettePanel(ClickableImagePanelModel model, ISystemProvider systemProvider) : base(systemProvider) {
    this.model = model;
    this.model.ColorPaletteChanged += Model_ColorPaletteChanged;

    UI_ColorPaletteColorChangedEvent += model.UIResponse_ColorPaletteColorChanged;

    UIControl screenBurn = new UIControl(systemProvider);
    // Full-size child added first so it draws behind the palette, covering the screen around the
    // 0.9 by 0.9 palette area.
    screenBurn.UIStyleVariant = 4;
    AddChild(screenBurn);

    palettePanel = new FlowPanel(systemProvider);
    palettePanel.Width = 0.9f;
    palettePanel.Height = 0.9f;
    // Offsets of 0.05 plus the 0.9 size leave a 0.05 margin on each side, which centres the
    // palette.
    palettePanel.X = 0.05f;
    palettePanel.Y = 0.05f;
    palettePanel.UIStyleVariant = 2;
    AddChild(palettePanel);

    // Must be assigned before updateUIForAllColors runs, because every swatch is built from this
    // texture.
    singleWhitePixelTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(1, 1);
    updateUIForAllColors();

 

    //exit button
    assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
    Button exitButton = new Button(systemProvider);
    exitButton.X = 0.0f;
    exitButton.HorizontalAlignment = HorizontalAlignment.Right;
    exitButton.Y = 0.0f;
    exitButton.Height = 0.15f;
    exitButton.Width = 0.075f;
    exitButton.ButtonClicked += ExitButton_ButtonClicked;
    exitButton.ButtonPressed += ExitButton_ButtonPressed;
    // Added after the palette so it sits over its top-right corner, 0.075 wide and 0.15 high.
    AddChild(exitButton);

    exitTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit");
    exitTexturePressed = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit_pressed");
    SpriteImagePanel exitImage = new SpriteImagePanel(exitTexture, systemProvider);
    exitImage.X = 0.2f;
    exitImage.Y = 0.2f;
    exitImage.Width = 0.6f;
    exitImage.HeightType = CaldaTra.UI.DimensionType.Aspectratio;
    exitImage.Height = 0.6f;
    exitImage.ImageColor = Color.Black;
    // Must remain the button's first child, because both exit handlers find it at Children[0].
    exitButton.AddChild(exitImage);
  }

  private void Model_ColorPaletteChanged(object sender, System.EventArgs e)
  {
    updateUIForAllColors();
  }

  private void ExitButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
  {
    // On press, the icon grows from the 0.2 inset with 0.6 size to fill the whole button and
    // switches to the pressed image.
    Button b = (Button)sender;
    SpriteImagePanel siP = (SpriteImagePanel)b.Children[0];
    siP.X = 0;
    siP.Y = 0;
    siP.Width = 1;
    siP.HeightType = CaldaTra.UI.DimensionType.Aspectratio;
    siP.Height = 1;
    siP.SpriteImage = exitTexturePressed;
  }

  private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
  {
    // On click, the press changes are undone so the button looks right the next time the panel is
    // shown, and then the panel hides itself.
    Button b = (Button)sender;
    SpriteImagePanel siP = (SpriteImagePanel)b.Children[0];
    siP.X = 0.2f;
    siP.Y = 0.2f;
    siP.Width = 0.6f;
    siP.HeightType = CaldaTra.UI.DimensionType.Aspectratio;
    siP.Height = 0.6f;
    siP.SpriteImage = exitTexture;
    IsVisible = false;
    e.InputSystem.Handled = true;
  }

  public override void HandleInput(IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, float deltaSeconds, RectangleFloat clippedInputRegion, ref Dictionary<int, bool> directlyOverFound)
  {
    base.HandleInput(input, gatheredPresses, deltaSeconds, clippedInputRegion, ref directlyOverFound);
    // Set after the base call, so child buttons still get the input first and nothing under the
    // overlay sees it.
    input.Handled = true;
  }

  private void updateUIForAllColors()
  {
    // Clears the old swatches first, so each palette change replaces the buttons instead of adding
    // more.
    palettePanel.Children.Clear();

    float width = 0.065f;

    // Always reads the first palette, ColorPalettes[0], whatever the model raised.
    foreach (var color in ColorListConstants.ColorPalettes[0])
    {
      Button colorButton = new Button(systemProvider);
      colorButton.Width = width;
      colorButton.Height = 0.115f;
      colorButton.ButtonClicked += ColorButton_ButtonClicked;

      ImagePanel imagePanel = new ImagePanel(singleWhitePixelTexture, new Rectangle(0,0,1,1), systemProvider);
      imagePanel.ImageFillOptions = AspectRatioFillOptions.Fill;
      imagePanel.ImageColor = color;
      imagePanel.Height = 1;
      imagePanel.Width = 1;
      colorButton.AddChild(imagePanel);

      palettePanel.AddChild(colorButton);
    }
  }

  private void ColorButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
  {
    Button b = sender as Button;
    // Reads the colour back from the swatch's tint, so no separate map from button to colour is
    // needed; this depends on the ImagePanel being the button's first child.
    ImagePanel imagePanel = b.Children[0] as ImagePanel;
    Color c = imagePanel.ImageColor;

    if (UI_ColorPaletteColorChangedEvent != null)
    {
      UI_ColorPaletteColorChangedEvent(this, new ColorPaletteColorChangedArgs(c));
    }

    IsVisible = false;
    e.InputSystem.Handled = true;
  }
}
