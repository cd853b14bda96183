/*
 * Presents a color picker screen with several parts: a left column of palette buttons, a scrolling
 * grid of color swatches built from the model's ColorPalette by ConstructForData, an opacity
 * stepper with a preview drawn over a checkerboard, and confirm and exit buttons. Picking a swatch
 * or stepping the opacity goes through SetSelectedColor, which moves the marker sprite between
 * swatches and retints the preview. The chosen palette index is stored as a local setting and read
 * back when the UI is built. Confirm and exit write their outcome into the TransitionIntent held
 * in sourceIntent and return to the previous screen, so that intent must be set before either
 * button is used.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Binding;
using CaldaTra.Graphics;
using CaldaTra.UI.Widgets;
using CaldaTra.UI;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using PocketGameDeveloper.src.GameObjects;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Structures;
using CaldaTra.Platform;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class GenericColorPickerScreen : UIControl, IUITemplateSelector
    {
        /// <summary>
        /// Filled by TransitionedToWithIntent or by the public setter below, whichever runs last;
        /// the check and exit handlers write IntentResult and ResultValue into it.
        /// </summary>
        private TransitionIntent sourceIntent;

        private ObjectHandle<SpriteImage> exitTexturePressed;
        private ObjectHandle<SpriteImage> exitTexture;
        private ObjectHandle<STexture> checkTexturePressed;
        private ObjectHandle<SpriteImage> checkTexture;
        private IAssetCacheSystem assetCache;

        // Single white pixel texture
        private ObjectHandle<STexture> singleWhitePixelTexture;

        // The currently selected color
        public Button SelectedColorButton { get; private set; }
        
        /// <summary>
        /// Compared against each swatch in ConstructForData to decide which one is marked; the
        /// opacity handlers overwrite its alpha. It starts as the constructor's default color.
        /// </summary>
        Color SelectedColor = Color.Black;

        private TextBlock OpacityPercentageDisplay;

        private Button ResultingColor;
        /// <summary>
        /// The preview panel over the checkerboard; SetSelectedColor tints it with the current
        /// color, alpha included.
        /// </summary>
        private ImagePanel ResultingColorImage;

        private Button opacityColorButton;

        /// <summary>
        /// Index into ColorListConstants.ColorPalettes of the highlighted palette; it is restored
        /// from the local setting and updated when a palette button is clicked.
        /// </summary>
        private int currentColorIndex;
        /// <summary>
        /// The palette button drawn with style 1; the other palette buttons use style 3.
        /// </summary>
        private Button currentSelectedPaletteButton;

        private GenericColorPickerModel model;

        public StackPanel closingButtonStack;

        private ObjectHandle<SpriteImage> plusTextureDown;
        private ObjectHandle<SpriteImage> minusTextureDown;
        private ObjectHandle<SpriteImage> upButtonTexture;
        private ObjectHandle<SpriteImage> downButtonTexture;

        /// <summary>
        /// Ranges from 0 to 100 in steps of 10, starting at 100. It becomes alpha as percent / 100
        /// * 255, truncated to a byte: 100 gives 255, 50 gives 127, 0 gives 0.
        /// </summary>
        public int OpacityPercentage { get; private set; }

        private StackPanel opacityToolBar;


        UIControl topToolbar;
        ScrollPanel paletteHolder;

        /// <summary>
        /// Delegates with black as the initially selected color.
        /// </summary>
        public GenericColorPickerScreen(ISystemProvider systemProvider) : this(Color.Black, systemProvider)
        {
        }

        public GenericColorPickerScreen(Color defaultSelectedColor, ISystemProvider systemProvider) : base(systemProvider)
        { 
            // Opacity, the starting color and assetCache are set before ConstructUI, which reads
            // assetCache when loading icons.
            OpacityPercentage = 100;
            SelectedColor = defaultSelectedColor;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            model = (GenericColorPickerModel)DataContext;
            ConstructUI();
        }

        /// <summary>
        /// Lets a caller supply the intent directly instead of relying on TransitionedToWithIntent.
        /// </summary>
        public void setSourceIntentHackBeacuseDarrenisConfused(TransitionIntent parentIntent)
        {
            sourceIntent = parentIntent;
        }

        private void ConstructUI()
        {
            UIStyleVariant = 1;

            BackgroundSkinColor = new Color(100, 100, 100);

            // A single 1×1 texture shared by every swatch and the preview; each panel tints it
            // through ImageColor, so one texture draws any color.
            singleWhitePixelTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<CaldaTra.Engine.AssetManagement.TextureFactory>().CreateTexture(1, 1);

            #region Title Bar
            
            // Same key that SwitchButton_ButtonClicked writes. A missing or empty setting leaves
            // currentColorIndex at 0; a non-numeric value makes int.Parse throw FormatException.
            string localPaletteIndexSavePath = "localPaletteIndex";
            var fileSystem = systemProvider.GetSystem<CaldaTra.Platform.IFileSystemAccessor>();
            string cIndex = fileSystem.GetLocalSetting(localPaletteIndexSavePath);
            if (!string.IsNullOrEmpty(cIndex))
            {
                currentColorIndex = int.Parse(cIndex);
            }

            #region Header Text
            TextBlock textBox = new TextBlock(systemProvider);
            textBox.X = 0.25f;
            textBox.Y = 0f;
            textBox.AddBinding(new DataBinding("UITextBlockText", "TitleBarText", systemProvider));
            textBox.Width = 0.5f;
            textBox.Height = 0.1f;
            textBox.TextColor = new Color(102, 102, 102);
#endregion
            
            // Holds the opacity stepper and preview; disableOpacity hides the whole toolbar.
            topToolbar = new UIControl(systemProvider);
            topToolbar.UIStyleVariant = 1;
            topToolbar.Width = 0.9f;
            topToolbar.Height = 0.2f;
            topToolbar.X = 0.126f;
            topToolbar.BackgroundSkinColor = new Color(230, 230, 230);
            AddChild(topToolbar);

          

             TextBlock opacityText = new TextBlock(systemProvider);
            opacityText.Text = "Opacity";
            opacityText.Width = 0.125f;
            opacityText.X = 0.05f;
            opacityText.Y = 0.1f;
            opacityText.TextHorizontalJustification = HorizontalAlignment.Right;
            opacityText.TextVerticalJustfication = VerticalAlignment.Top;
            topToolbar.AddChild(opacityText);





            // Minus button, percentage text and plus button each take a third (0.33) of this
            // stack.
            opacityToolBar = new StackPanel(systemProvider);
            opacityToolBar.Width = 0.35f;
            opacityToolBar.Height = 0.6f;
            opacityToolBar.Y = 0.275f;
            opacityToolBar.X = 0.2f;
            opacityToolBar.UIStyleVariant = 1;


            topToolbar.AddChild(opacityToolBar);
            downButtonTexture = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("icon_minus");
            Button opacityDownButton = new Button(systemProvider);
            opacityDownButton.Width = 0.33f;
            // Pressing swaps in the down icon; the click handler restores the normal icon and
            // changes the opacity.
            opacityDownButton.ButtonClicked += OpacityDownButton_ButtonClicked;
            opacityDownButton.ButtonPressed += OpacityDownButton_ButtonPressed;
            SpriteImagePanel downButtonImage = new SpriteImagePanel(downButtonTexture, systemProvider);
            downButtonImage.Width = 0.8f;
            downButtonImage.Height = 0.8f;
            downButtonImage.Y = 0.1f;
            downButtonImage.X = 0.1f;
            opacityDownButton.AddChild(downButtonImage);
            opacityToolBar.AddChild(opacityDownButton);



            OpacityPercentageDisplay = new TextBlock(systemProvider);
            // Starts as "100 %" to match the initial OpacityPercentage; only the opacity click
            // handlers update it afterwards.
            OpacityPercentageDisplay.Text = "100 %";
            OpacityPercentageDisplay.Width = 0.33f;
            OpacityPercentageDisplay.TextHorizontalJustification = HorizontalAlignment.Right;
            OpacityPercentageDisplay.TextVerticalJustfication = VerticalAlignment.Bottom;
            opacityToolBar.AddChild(OpacityPercentageDisplay);


            Button opacityUpButton = new Button(systemProvider);
            opacityUpButton.Width = 0.33f;
            opacityUpButton.ButtonClicked += OpacityUpButton_ButtonClicked;
            opacityUpButton.ButtonPressed += OpacityUpButton_ButtonPressed;
            upButtonTexture = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("icon_plus");
            SpriteImagePanel upButtonImage = new SpriteImagePanel(upButtonTexture, systemProvider);
            upButtonImage.Width = 0.8f;
            upButtonImage.Height = 0.8f;
            upButtonImage.Y = 0.1f;
            upButtonImage.X = 0.1f;
            opacityUpButton.AddChild(upButtonImage);
            opacityToolBar.AddChild(opacityUpButton);


            #region Opacity Color Preview

            opacityColorButton = new Button(systemProvider);
            opacityColorButton.Width = 0.75f;
            opacityColorButton.WidthType = DimensionType.ScaledToHeight;
            opacityColorButton.Height = 0.75f;
            opacityColorButton.X = 0.6f;
            opacityColorButton.Y = 0.125f;

            topToolbar.AddChild(opacityColorButton);

            // The checkerboard is added before the tinted pixel, so the pixel draws on top and any
            // transparency in the selected color lets the checkerboard show through.
            ObjectHandle<STexture> checkboardTexture = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<STexture>("checkboard_bg");

            plusTextureDown = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_plus_down");
            minusTextureDown = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_minus_down");

            ImagePanel checkboardPanel = new ImagePanel(checkboardTexture, systemProvider);
            opacityColorButton.AddChild(checkboardPanel);

            ImagePanel previewColorOpacity = new ImagePanel(singleWhitePixelTexture, systemProvider);
            previewColorOpacity.ImageColor = SelectedColor;
            // NonPremultiplied blending uses the color's A as straight alpha; at 50% opacity (A
            // 127) the preview is about half covered.
            previewColorOpacity.BlendState = DrawCommandBase.BlendState.NonPremultiplied;

            ResultingColorImage = previewColorOpacity;
            opacityColorButton.AddChild(previewColorOpacity);
            #endregion
            #endregion


            #region Palette Selector

            FlowPanel paletteFlowPanel = new FlowPanel(systemProvider);
            paletteFlowPanel.Width = 0.9f;
            paletteFlowPanel.Height = 0.9f;
            paletteFlowPanel.X = 0.05f;
            paletteFlowPanel.Y = 0.3f;

            ScrollPanel paletteSelectScrollPanel = new ScrollPanel(systemProvider);
            paletteSelectScrollPanel.X = 0f;
            paletteSelectScrollPanel.Y = 0f;
            paletteSelectScrollPanel.Width = 0.125f;
            paletteSelectScrollPanel.VerticalScrollEnabled = true;
            paletteSelectScrollPanel.Height = 1f;

            paletteSelectScrollPanel.UIStyleVariant = 1;
            paletteSelectScrollPanel.BackgroundSkinColor = new Color(230, 230, 230);

            AddChild(paletteSelectScrollPanel);

            var paletteSelector = new StackPanel(systemProvider);
            paletteSelector.X = 0f;
            paletteSelector.Y = 0f;
            paletteSelector.Width = 0.7f;
            paletteSelector.HeightType = DimensionType.Relative;
            paletteSelector.Direction = StackPanelDirection.Vertical;

            paletteSelector.BackgroundSkinColor = new Color(230, 230, 230);
            paletteSelectScrollPanel.AddChild(paletteSelector);

            int index = 0;
            // Adds one button per palette in ColorListConstants.ColorPalettes. Its label carries
            // the palette index, and the button whose index equals the restored currentColorIndex
            // starts highlighted with style 1.
            foreach (NotifyingList<Color> map in ColorListConstants.ColorPalettes)
            {
                Button colorMapSelection = new Button(systemProvider);
                colorMapSelection.UIStyleVariant = 3;
                colorMapSelection.Width = 0.9f;
                colorMapSelection.Height = 0.15f;
                colorMapSelection.ButtonClicked += SwitchButton_ButtonClicked;
                colorMapSelection.ButtonPressed += SwitchButton_ButtonPressed;

                paletteSelector.AddChild(colorMapSelection);

                // Used for lookup in SwitchButton_ButtonClicked
                TextBlock textBlockLabel = new TextBlock(systemProvider);
                textBlockLabel.Text = index.ToString() ?? "";
                textBlockLabel.TextHorizontalJustification = HorizontalAlignment.Right;
                textBlockLabel.TextVerticalJustfication = VerticalAlignment.Bottom;

                // The label must stay the button's first child with numeric text, because the
                // click handler reads Children[0] as a TextBlock and parses it.
                colorMapSelection.AddChild(textBlockLabel);


                if (index == currentColorIndex)
                {
                    currentSelectedPaletteButton = colorMapSelection;
                    colorMapSelection.UIStyleVariant = 1;

                }

                index++;
            }



            // The swatch grid starts at Y 0.205, just below the 0.2-high toolbar; disableOpacity
            // moves it up to 0.01.
            paletteHolder = new ScrollPanel(systemProvider);
            paletteHolder.X = 0.126f;
            paletteHolder.Y = 0.205f;
            paletteHolder.Width = 0.9f;
            paletteHolder.Height = 0.8f;
            paletteHolder.VerticalScrollEnabled = true;
            paletteHolder.UIStyleVariant = 1;
            paletteHolder.BackgroundSkinColor = new Color(230, 230, 230);
            AddChild(paletteHolder);


            // Bound to the model's ColorPalette, with this screen building each swatch; zero
            // spacing places the swatches edge to edge.
            paletteFlowPanel.AddBinding(new DataBinding("ItemsSource", "ColorPalette", systemProvider));
            paletteFlowPanel.ItemsSourceTemplate = this;
            paletteFlowPanel.HorizontalFlowSpacing = 0f;
            paletteFlowPanel.VerticalFlowSpacing = 0f;
            paletteHolder.AddChild(paletteFlowPanel);

            #endregion

            #region Close Buttons

            // Check and exit sit side by side at the top left, each 0.49 of this 0.15-wide stack.
            closingButtonStack = new StackPanel(systemProvider);
            closingButtonStack.X = 0f;
            closingButtonStack.Y = 0f;
            closingButtonStack.HorizontalAlignment = HorizontalAlignment.Left;
            closingButtonStack.Height = 0.1f;
            closingButtonStack.Width = 0.15f;
            closingButtonStack.Direction = StackPanelDirection.Horizontal;
            closingButtonStack.StackSpacing = 0f;
            AddChild(closingButtonStack);

            Button checkButton = new Button(systemProvider);
            checkButton.Width = 0.49f;
            checkButton.ButtonClicked += CheckButton_ButtonClicked;
            checkButton.ButtonPressed += CheckButton_ButtonPressed;
            closingButtonStack.AddChild(checkButton);

            checkTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("default_checkmark");
            SpriteImagePanel checkTexturePanel = new SpriteImagePanel(checkTexture, systemProvider);
            checkTexturePanel.X = 0.25f;
            checkTexturePanel.Y = 0.25f;
            checkTexturePanel.Width = 0.5f;
            checkTexturePanel.HeightType = DimensionType.ScaledToWidth;
            checkTexturePanel.Height = 0.5f;
            checkButton.AddChild(checkTexturePanel);


            Button exitButton = new Button(systemProvider);
            exitButton.Width = 0.49f;
            exitButton.ButtonClicked += ExitButton_ButtonClicked;
            exitButton.ButtonPressed += ExitButton_ButtonPressed;
            closingButtonStack.AddChild(exitButton);
            exitTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit");
            exitTexturePressed = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit_pressed");
            SpriteImagePanel exitTexturePanel = new SpriteImagePanel(exitTexture, systemProvider);
            exitTexturePanel.X = 0.2f;
            exitTexturePanel.Y = 0.2f;
            exitTexturePanel.Width = 0.6f;
            exitTexturePanel.HeightType = DimensionType.ScaledToWidth;
            exitTexturePanel.Height = 0.6f;
            exitButton.AddChild(exitTexturePanel);


            #endregion
        }

        /// <summary>
        /// Press tints the check icon grey; the click handler turns it green.
        /// </summary>
        private void CheckButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button checkButton = (Button)sender;

            SpriteImagePanel buttonImage = (SpriteImagePanel)checkButton.Children[0];
            buttonImage.ImageColor = new Color(180, 180, 180);
        }

        /// <summary>
        /// Success is set first and replaced by Canceled when no swatch is selected. The result is
        /// the swatch's own DataContext color with its alpha replaced by the opacity; at 50% it
        /// gets A 127. The preview is refreshed through SetSelectedColor before returning the
        /// intent. A null sourceIntent throws NullReferenceException.
        /// </summary>
        private void CheckButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
           

            Button checkButton = (Button)sender;
            SpriteImagePanel buttonImage = (SpriteImagePanel)checkButton.Children[0];
            buttonImage.ImageColor = Color.Green;

            sourceIntent.IntentResult = TransitionIntentResult.Success;

            if (SelectedColorButton != null)
            {
                Button resultButton = SelectedColorButton;
                Color resultingColor = (Color)SelectedColorButton.DataContext;
                byte alpha = (byte)((float)OpacityPercentage / 100f * 255f);
                resultingColor.A = alpha;
                sourceIntent.ResultValue = resultingColor;
                SetSelectedColor(resultingColor, resultButton);
            }
            else
            {
                sourceIntent.IntentResult = TransitionIntentResult.Canceled;
            }
           
            ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);

        }

        /// <summary>
        /// Highlights the pressed palette button at once; the click handler restores the style of
        /// the previous one.
        /// </summary>
        private void SwitchButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button colorMapSelection = (Button)sender;
            colorMapSelection.UIStyleVariant = 1;
        }

        /// <summary>
        /// Reads the model from DataContext at click time. Clicking the already-current palette
        /// does nothing. Otherwise it swaps the highlight, parses the index from the label, saves
        /// it under the same key ConstructUI reads, and assigns that palette to the model, whose
        /// ColorPalette setter raises the change the swatch grid is bound to.
        /// </summary>
        private void SwitchButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            model = (GenericColorPickerModel)DataContext;

            Button colorListButton = (Button)sender;

            if (currentSelectedPaletteButton == colorListButton)
            {
                return;
            }

            colorListButton.UIStyleVariant = 1;

            if(currentSelectedPaletteButton != null)
            {
                currentSelectedPaletteButton.UIStyleVariant = 3;
            }

            currentSelectedPaletteButton = colorListButton;

            TextBlock listIndexText = (TextBlock)colorListButton.Children[0];
            currentColorIndex = int.Parse(listIndexText.Text);

            // Save last color map the user use
            systemProvider.GetSystem<IFileSystemAccessor>().SetLocalSetting("localPaletteIndex", listIndexText.Text);
            model.ColorPalette = ColorListConstants.ColorPalettes[currentColorIndex];
        }
        /// <summary>
        /// Hides the opacity toolbar and moves the grid up. OpacityPercentage keeps its current
        /// value, so colors picked afterwards still use that alpha.
        /// </summary>
        public void disableOpacity()
        {
            topToolbar.IsVisible = false;
            paletteHolder.Y = 0.01f;
        }

        /// <summary>
        /// Shows the pressed exit icon; the click handler restores the normal one.
        /// </summary>
        private void ExitButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button exitButton = (Button)sender;
            SpriteImagePanel buttonImage = (SpriteImagePanel)exitButton.Children[0];
            buttonImage.SpriteImage = exitTexturePressed;
        }

        /// <summary>
        /// Restores the exit icon, marks the input as handled, and returns the intent as Canceled
        /// without setting ResultValue.
        /// </summary>
        private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {

            Button exitButton = (Button)sender;
            SpriteImagePanel buttonImage = (SpriteImagePanel)exitButton.Children[0];
            buttonImage.SpriteImage = exitTexture;

            e.InputSystem.Handled = true;

            sourceIntent.IntentResult = TransitionIntentResult.Canceled;
            ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

        /// <summary>
        /// Template callback that builds one swatch per palette color; a non-Color item throws
        /// NotSupportedException. The swatch is square, with width scaled to its 0.136 height, and
        /// its nesting of button, then ImagePanel, then marker sprite is the path SetSelectedColor
        /// follows with Children.First().
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            if(!(dataContext is Color))
            {
                throw new NotSupportedException("WAHT YOU DO " + dataContext.GetType());
            }

            Color cast = (Color)dataContext;

            Button colorButton = new Button(systemProvider);
            colorButton.ButtonClicked += ColorButton_ButtonClicked;
            colorButton.Width = 0.136f;
            colorButton.Height = 0.136f;

            colorButton.WidthType = DimensionType.ScaledToHeight;

            ImagePanel previewColor = new ImagePanel(singleWhitePixelTexture, systemProvider);
            previewColor.ImageColor = cast;
            colorButton.AddChild(previewColor);

            ObjectHandle<SpriteImage> selectedHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_dragHandle");

            SpriteImagePanel selectedSprite = new SpriteImagePanel(selectedHandle, systemProvider);
            // The integer average of R, G and B picks a marker tint that contrasts with the
            // swatch: (255,255,0) averages 170 and gets dark grey, while (0,0,128) averages 42 and
            // gets light grey.
            int avg = (cast.R + cast.G + cast.B) / 3;
            selectedSprite.ImageColor = avg > 100 ? new Color(50, 50, 50) : new Color(200, 200, 200);
            selectedSprite.IsVisible = false;

            previewColor.AddChild(selectedSprite);

            // Color equality compares R, G, B and A, so a swatch is marked only when all four
            // channels match SelectedColor.
            if (cast == SelectedColor)
            {
                selectedSprite.IsVisible = true;
                SelectedColorButton = colorButton;
            }

            return colorButton;
        }

        /// <summary>
        /// The base handler runs first, then the incoming intent is kept for the check and exit
        /// handlers.
        /// </summary>
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            sourceIntent = intent;
        }
        /// <summary>
        /// Hides the old swatch's marker, stores the new color and button, retints the preview,
        /// then shows the new marker. With a null newButton, only the color and preview change.
        /// </summary>
        public void SetSelectedColor(Color newColor, Button newButton)
        {
                if(SelectedColorButton != null)
                {
                    SpriteImagePanel oldSelectedSprite = (SpriteImagePanel)SelectedColorButton.Children.First().Children.First();
                    oldSelectedSprite.IsVisible = false;
                }

                SelectedColor = newColor;
                SelectedColorButton = newButton;
                ResultingColorImage.ImageColor = SelectedColor;
           if(newButton != null)
            {
                SpriteImagePanel newSelectedSprite = (SpriteImagePanel)SelectedColorButton.Children.First().Children.First();
                newSelectedSprite.IsVisible = true;
            }
        }

        /// <summary>
        /// Takes the swatch's palette color from its DataContext and replaces the alpha with the
        /// current opacity (for example 70% gives A 178) before selecting it.
        /// </summary>
        private void ColorButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button parent = (Button)sender;
            Color dataContext = (Color)((UIControl)sender).DataContext;
            byte alpha = (byte)((float)OpacityPercentage / 100f * 255f);
            dataContext.A = alpha;
            SetSelectedColor(dataContext, parent);
        }
       

        /// <summary>
        /// Shows the pressed minus icon until the click handler restores it.
        /// </summary>
        private void OpacityDownButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button colorButton = (Button)sender;
            SpriteImagePanel buttonImage = (SpriteImagePanel)colorButton.Children[0];
            buttonImage.SpriteImage = minusTextureDown;
        }

        /// <summary>
        /// Shows the pressed plus icon until the click handler restores it.
        /// </summary>
        private void OpacityUpButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button colorButton = (Button)sender;
            SpriteImagePanel buttonImage = (SpriteImagePanel)colorButton.Children[0];
            buttonImage.SpriteImage = plusTextureDown;
        }

        /// <summary>
        /// Adds 10 and clamps at 100, so clicking at 100 leaves it at 100. The alpha is then
        /// recomputed on SelectedColor and passed with the current button, so the marker stays put
        /// and only the preview changes.
        /// </summary>
        private void OpacityUpButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button colorButton = (Button)sender;

            SpriteImagePanel buttonImage = (SpriteImagePanel)colorButton.Children[0];
            buttonImage.SpriteImage = upButtonTexture;
            OpacityPercentage += 10;
            if (OpacityPercentage > 100)
            {
                OpacityPercentage = 100;
            }
            OpacityPercentageDisplay.Text = OpacityPercentage.ToString() + " %";
            byte alpha = (byte)((float)OpacityPercentage / 100f * 255f);
            SelectedColor.A = alpha;
            SetSelectedColor(SelectedColor, SelectedColorButton);
        }

        /// <summary>
        /// Subtracts 10 and clamps at 0; at 0 the alpha is 0 and the preview shows only the
        /// checkerboard.
        /// </summary>
        private void OpacityDownButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button colorButton = (Button)sender;

            SpriteImagePanel buttonImage = (SpriteImagePanel)colorButton.Children[0];
            buttonImage.SpriteImage = downButtonTexture;
            OpacityPercentage -= 10;
            if (OpacityPercentage < 0)
            {
                OpacityPercentage = 0;
            }
            OpacityPercentageDisplay.Text = OpacityPercentage.ToString() + " %";
            byte alpha = (byte)((float)OpacityPercentage / 100f * 255f);
            SelectedColor.A = alpha;

            SetSelectedColor(SelectedColor, SelectedColorButton);
        }
    }
}
