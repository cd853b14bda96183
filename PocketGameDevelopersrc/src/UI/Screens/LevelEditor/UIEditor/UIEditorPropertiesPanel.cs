/*
 * Builds a properties side panel for a UI editor, with one row per editable property of the
 * selected component: type, position, size, color, text, visibility, images, actions, joystick
 * options, fill and style. Each row binds by property name to a UIEditorComponentViewModel. The
 * panel's DataContext follows SelectedControl, and on each change
 * DataContextProperty_PropertyChanged collapses all optional rows, re-expands only those that suit
 * the exact runtime type of the selected in-game control, and gives the model to every row in the
 * stack. The connect buttons and the color button open picker screens through the ScreenManager,
 * and the cancel buttons open an explanatory popup.
 */
using System;
using CaldaTra;
using CaldaTra.Graphics;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.TEMP_POCKET_STUFF.UIModules;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.GameObjects;
using CaldaTra.Engine.AssetManagement;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using CaldaTra.Engine.ContentTypes;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor
{
    /// <summary>
    /// All rows are created once in the constructor and are never rebuilt. Later changes only
    /// resize, hide, show and rebind the rows held in the fields below.
    /// </summary>
    internal class UIEditorPropertiesPanel : UIControl
    {
        #region member variables
        /// <summary>
        /// Vertical stack inside propertiesScroll. Its direct children are the rows, and only these
        /// receive the selected model as DataContext in DataContextProperty_PropertyChanged.
        /// </summary>
        StackPanel propertyStack;
        /// <summary>
        /// Public with a setter, so outside code can reach or replace the scroll container. The
        /// constructor places it at Y 0.09, just under the 0.09-high title.
        /// </summary>
        public ScrollPanel propertiesScroll { get; set; }


        /// <summary>
        /// The optional rows are kept as fields so the DataContext handler can collapse and expand
        /// them. The type, spacer, position, width and height rows are locals and keep their built
        /// size.
        /// </summary>
        UIControl propertyImageBox;
        UIControl propertyButtonActionBox;

        /// <summary>
        /// Child order matters: the checkerboard is child 0 and colorButtonImage is child 1, which
        /// ColorButton_ButtonClicked reads by index.
        /// </summary>
        Button colorButton;
        ImagePanel colorButtonImage;

        /// <summary>
        /// Assigned each time the color button opens a picker, so it holds the handle of the most
        /// recent picker screen.
        /// </summary>
        ObjectHandle<UIScreen> pickerScreen;

        UIControl propertyBoxColor;
        InputRoutingButtonEditorPanel inputButtonActions;
        /// <summary>
        /// Supplies levelEditorModel to the connect pickers and loadedGame to the scene editor in
        /// the button action row.
        /// </summary>
        UIEditorModel  uimodel;
        UIControl stringPropertyBox;


        TextJustificationOptionsPanel justificationPanel;
        UIControl joystickOptionPanel;
        ImageFillOptionsEditorPanel fillOptionsPanel;
        UIStyleVariantOptionsPanel uistylePanel;
        ButtonActionTypeEditorPanel buttonActionType;
        /// <summary>
        /// Kept as a field, but DataContextProperty_PropertyChanged never collapses it, so the
        /// visibility row shows for every control type.
        /// </summary>
        UIControl visiblePropertyBox;


        UIControl joyStickPropertyImagesBox;
        UIControl backgroundjoyStickPropertyImagesBox;

        UIControl routingImageBox;
        JoystickNameOptionsPanel joystickNamePanel;

        #endregion

        /// <summary>
        /// Builds the whole row tree in the order the rows appear in propertyStack. The DataContext
        /// binding and its change handler are set up before any row exists, and the rows only get a
        /// model on the first change of SelectedControl.
        /// </summary>
        public UIEditorPropertiesPanel(UIEditorModel uimodel, ISystemProvider systemProvider) : base(systemProvider)
        {
            /* panel positioning */
            X = (0.72f);
            Y = (0.01f);

            Height = (0.85f);
            Width = (0.275f);
            UIStyleVariant = 1;
            BackgroundSkinColor = new Color(200, 200, 200);

            this.uimodel = uimodel;
            
            UIEditorComponentViewModel model = uimodel.SelectedControl;
            // Makes this panel's DataContext follow the SelectedControl property, so picking
            // another control in the editor changes it.
            AddBinding(new DataBinding("DataContext", "SelectedControl", systemProvider));
            // Each time the DataContext changes, the subscribed handler reshapes the rows, so the
            // row layout always matches the newly selected control.
            this.DataContextProperty.PropertyChanged += DataContextProperty_PropertyChanged;


            // Title bar 0.09 high. It is added before propertiesScroll, which starts at the same
            // 0.09 offset.
            TextBlock title = new TextBlock(systemProvider);
            title.Text = ("Properties");
            title.Height = (0.09f);
            title.UIStyleVariant = 1;
            title.BackgroundSkinColor = (new Color(150, 150, 150));
            AddChild(title);
            /* all-in-one container that changes to add/remove properties of all sorts */
            propertiesScroll = new ScrollPanel(systemProvider);
            propertiesScroll.VerticalScrollEnabled = true;
            propertiesScroll.Y = 0.09f;
            propertiesScroll.X = 0.01f;
            this.propertiesScroll.Height = 0.6f;
            this.propertiesScroll.IsVisible = true;
            AddChild(propertiesScroll);
            #region Header Panel
            // Row container. Each row's Height is its share in the stack, and the handler changes
            // these heights to show or collapse rows.
            propertyStack = new StackPanel(systemProvider);
            propertyStack.Direction = StackPanelDirection.Vertical;
            propertyStack.HeightType = DimensionType.Percent;
            propertyStack.UIStyleVariant = 1;
            
            propertyStack.StackSpacing = 0.01f;
            propertyStack.BackgroundSkinColor = new Color(200, 200, 200);
            propertiesScroll.AddChild(propertyStack);
            #region type label
            /* type panel */
            UIControl typePanel = new UIControl(systemProvider);
            typePanel.Height = (0.135f);

            propertyStack.AddChild(typePanel);
            TextBlock typeName = new TextBlock(systemProvider);
            typeName.Text = "Type: ";

            typePanel.AddChild(typeName);

            TextBlock controlType = new TextBlock(systemProvider);
            controlType.X = (0.4f);
            controlType.AddBinding(new DataBinding("UITextBlockText", "ControlName", systemProvider));
            
            typePanel.AddChild(controlType);
            #endregion
            #region empty name panel
            // Spacer row of height 0.12 with no content. The DataContext handler never touches it,
            // so it always keeps this gap.
            UIControl unused = new UIControl(systemProvider);
            unused.Height = (0.12f);

            propertyStack.AddChild(unused);
            #endregion
            #region position panel
            /* position panel */
            UIControl positionPanel = new UIControl(systemProvider);
            positionPanel.Height = (0.2f);

            propertyStack.AddChild(positionPanel);
            TextBlock positionLabel = new TextBlock(systemProvider);
            positionLabel.Text = "Position:";
         
            positionPanel.AddChild(positionLabel);
            // X spinner. It uses the default constructor, unlike the vertical Y spinner, and is
            // nudged to X -0.05 inside positionPanel.
            FloatPropertyEditorPanel positionxProperty = new FloatPropertyEditorPanel(systemProvider);
            DataBinding floatTickBindx = new DataBinding("FloatPropertyEditorTickCount", "TickAmount", systemProvider);
            // Same binding pattern as every editor row below: the editor first shows the model's
            // value, and the user's change flows back to the model.
            floatTickBindx.BindMode = BindingMode.OneWayToTarget;
            floatTickBindx.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            positionxProperty.X = -0.05f;
            positionxProperty.AddBinding(floatTickBindx);
            // X and Y can change only through the spinner arrows. The width and height rows do not
            // call disableTextEntry, so they keep text entry.
            positionxProperty.disableTextEntry();
            DataBinding bindx = new DataBinding("FloatPropertyEditorPanel_SpinnerValue", "XPosition", systemProvider);
            bindx.BindMode = BindingMode.OneWayToTarget;
            bindx.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            positionxProperty.AddBinding(bindx);
     


            // Extra 0.15 row placed in the stack right after positionPanel. It gives room for the
            // Y spinner and backing sprite, which are taller than positionPanel (heights 2.25 and
            // 2.5) and are shifted up by negative Y offsets.
            UIControl spacingUI = new UIControl(systemProvider);
            spacingUI.Height = (0.15f);
            propertyStack.AddChild(spacingUI);

            // Vertical spinner with format "{0:0.0}", which shows one decimal place; for example,
            // 2.46 displays as "2.5". Its Y -0.55 and Height 2.25 are relative to positionPanel.
            FloatPropertyEditorPanel positionyProperty = new FloatPropertyEditorPanel(systemProvider, FloatPropertyEditorPanel.spinnerDirection.vertical, "{0:0.0}");
            positionyProperty.Y = -0.55f;
            positionyProperty.X = 0.6f;
            positionyProperty.Width = 0.35f;
            positionyProperty.Height = 2.25f;
            positionyProperty.disableTextEntry();
            DataBinding floatTickBindy = new DataBinding("FloatPropertyEditorTickCount", "TickAmount", systemProvider);
            floatTickBindy.BindMode = BindingMode.OneWayToTarget;
            floatTickBindy.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            positionyProperty.AddBinding(floatTickBindy);
            DataBinding bindy = new DataBinding("FloatPropertyEditorPanel_SpinnerValue", "YPosition", systemProvider);
            bindy.BindMode = BindingMode.OneWayToTarget;
            bindy.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            positionyProperty.AddBinding(bindy);
       
            // The backing sprite is fetched from the asset cache by special name, and the same
            // call style loads the connect icons further down.
            ObjectHandle<SpriteImage> spinnerTex = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_quadButton");

            // Background sprite drawn behind the X and Y spinners. It is added before both, so it
            // comes before them in positionPanel's children.
            SpriteImagePanel spinner = new SpriteImagePanel(spinnerTex, systemProvider);
            spinner.Y = -0.75f;
            spinner.X = 0.4f;
            spinner.Width = 0.7f;
            spinner.Height = 2.5f;
            positionPanel.AddChild(spinner);
            positionPanel.AddChild(positionxProperty);
            positionPanel.AddChild(positionyProperty);




            #endregion
            #region width panel
            UIControl widthPanel = new UIControl(systemProvider);
            widthPanel.Height = (0.15f);
            propertyStack.AddChild(widthPanel);
            TextBlock widthLabel = new TextBlock(systemProvider);
            widthLabel.Text = "Width:";
            widthPanel.AddChild(widthLabel);
            // Width row, bound to WidthPosition. It uses the same tick binding as the position
            // spinners, so one TickAmount step size drives all four spinners.
            FloatPropertyEditorPanel widthProperty = new FloatPropertyEditorPanel(systemProvider);
            DataBinding floatTickBindw = new DataBinding("FloatPropertyEditorTickCount", "TickAmount", systemProvider);
            floatTickBindw.BindMode = BindingMode.OneWayToTarget;
            floatTickBindw.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            widthProperty.AddBinding(floatTickBindw);
            DataBinding bindw = new DataBinding("FloatPropertyEditorPanel_SpinnerValue", "WidthPosition", systemProvider);
            bindw.BindMode = BindingMode.OneWayToTarget;
            bindy.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            widthProperty.AddBinding(bindw);
        
            widthPanel.AddChild(widthProperty);
            #endregion
            #region height panel
            UIControl heightPanel = new UIControl(systemProvider);
            heightPanel.Height = (0.15f);
            propertyStack.AddChild(heightPanel);
            TextBlock heightLabel = new TextBlock(systemProvider);
            heightLabel.Text = "Height:";
            heightPanel.AddChild(heightLabel);
            // Height row, bound to HeightPosition. Its structure mirrors the width row.
            FloatPropertyEditorPanel heightProperty = new FloatPropertyEditorPanel(systemProvider);
            DataBinding floatTickBindh = new DataBinding("FloatPropertyEditorTickCount", "TickAmount", systemProvider);
            floatTickBindh.BindMode = BindingMode.OneWayToTarget;
            floatTickBindh.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            heightProperty.AddBinding(floatTickBindh);
            DataBinding bindh = new DataBinding("FloatPropertyEditorPanel_SpinnerValue", "HeightPosition", systemProvider);
            bindh.BindMode = BindingMode.OneWayToTarget;
            bindh.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            heightProperty.AddBinding(bindh);

            heightPanel.AddChild(heightProperty);
            #endregion
            #region color panel

            // Built at height 0.2, but the DataContext handler shows it at 0.15. So after the
            // first selection the color row is always 0.15 when visible.
            propertyBoxColor = new UIControl(systemProvider);
            propertyBoxColor.Height = (0.2f);
            propertyStack.AddChild(propertyBoxColor);
            TextBlock colorTextBlock = new TextBlock(systemProvider);
            colorTextBlock.Text = "Color:";
            propertyBoxColor.AddChild(colorTextBlock);

            // The button sits at X 0.6 with Width 0.3. Its own children (checkerboard, then
            // swatch) make up the visible face.
            colorButton = new Button(systemProvider);
            colorButton.Width = 0.3f;
            colorButton.X = 0.6f;
            colorButton.ButtonClicked += this.ColorButton_ButtonClicked;

            propertyBoxColor.AddChild(colorButton);


            // Added first, so it is Children[0] of colorButton, beneath the color swatch.
            ObjectHandle<STexture> checkbackgroundTex = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<STexture>("checkboard_bg");
            ImagePanel checkBackground = new ImagePanel(checkbackgroundTex, systemProvider);
            colorButton.AddChild(checkBackground);

            // Creates a 1×1 texture. Drawing it through the (0,0,1,1) source rectangle stretches
            // that single texel over the button, and the UIImageColor binding to ColorProperty
            // tints it to the model's color.
            ObjectHandle<STexture> whiteTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(1, 1);
            colorButtonImage = new ImagePanel(whiteTexture, new Rectangle(0, 0, 1, 1), systemProvider);
            colorButtonImage.AddBinding(new DataBinding("UIImageColor", "ColorProperty", systemProvider));
            // Non-premultiplied blending treats the bound color's alpha as straight alpha, so a
            // translucent color lets the checkerboard show through.
            colorButtonImage.BlendState = DrawCommandBase.BlendState.NonPremultiplied;
            colorButton.AddChild(colorButtonImage);
            #endregion
            #region text editing panel

            // Text row. The editor takes the right 70% (X 0.3, Width 0.7), and the connect button
            // takes the left quarter.
            stringPropertyBox = new UIControl(systemProvider);
            stringPropertyBox.Width = (1);
            stringPropertyBox.Height = (0.275f);
            stringPropertyBox.UIStyleVariant = 5;
            stringPropertyBox.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            propertyStack.AddChild(stringPropertyBox);

            // Edits the model's TextPropertyValue. The value is pushed back to the model on lose
            // focus, like the other editor rows.
            StringPropertyEditorButton textEdit = new StringPropertyEditorButton(systemProvider);
            DataBinding bindText = new DataBinding("StringPropertyEditorPanel_TextValue", "TextPropertyValue", systemProvider);
            bindText.BindMode = BindingMode.OneWayToTarget;
            bindText.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            textEdit.Width = 0.7f;
            textEdit.X = 0.3f;
            textEdit.AddBinding(bindText);
            textEdit.Padding = new Vector4(0.02f, 0.02f, 0.02f, 0.02f);
        
            stringPropertyBox.AddChild(textEdit);



            // A child of textEdit covering its right three quarters, so while it shows it takes
            // clicks meant for the editor. The visibility row's cancel button shares the same
            // click handler.
            Button cancleButton = new Button(systemProvider);
            cancleButton.AddBinding(new DataBinding("UIIsVisible", "TextPropertyBound", systemProvider)); // only appears to cancel connection when there's a connection
            cancleButton.UIStyleVariant = 4;
            cancleButton.Width = 0.75f;
            cancleButton.X = 0.25f;
            cancleButton.ButtonClicked += this.CancleButton_ButtonClicked;
            textEdit.AddChild(cancleButton);



            // Opens the property picker screen through ConnectTextTempButton_ButtonClicked.
            Button connectTextTemplateType = new Button(systemProvider);
            connectTextTemplateType.UIStyleVariant = 0;
            connectTextTemplateType.X = 0.01f;
            connectTextTemplateType.Width = 0.25f;
            connectTextTemplateType.ButtonClicked += this.ConnectTextTempButton_ButtonClicked;
            stringPropertyBox.AddChild(connectTextTemplateType);

            ObjectHandle<SpriteImage> emptyTex = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("connect_empty");

            SpriteImagePanel connectEmptyPanel = new SpriteImagePanel(emptyTex, systemProvider);
            connectTextTemplateType.AddChild(connectEmptyPanel);
            ObjectHandle<SpriteImage> fullTex = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("connect_full");

            // The empty icon is always shown. This full icon is bound to TextPropertyBound, is
            // added after the empty one, and appears only while the text is connected.
            SpriteImagePanel connectFullPanel = new SpriteImagePanel(fullTex, systemProvider);
            connectFullPanel.AddBinding(new DataBinding("UIIsVisible", "TextPropertyBound", systemProvider));

            connectTextTemplateType.AddChild(connectFullPanel);

            #endregion
            #region visible panel

            // Visibility row, with the same layout as the text row: editor on the right, connect
            // button on the left and a cancel overlay on the editor.
            visiblePropertyBox = new UIControl(systemProvider);
            visiblePropertyBox.Width = (1);
            visiblePropertyBox.Height = (0.275f);
            visiblePropertyBox.UIStyleVariant = 5;
            visiblePropertyBox.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            propertyStack.AddChild(visiblePropertyBox);

            BoolPropertyEditorPanel visibleEdit = new BoolPropertyEditorPanel(systemProvider);
            // Binds to IsVisbleProperty, spelled as it stands, since the binding resolves the
            // property by this exact name.
            DataBinding visibleBind = new DataBinding("BoolEditorPanel_bool", "IsVisbleProperty", systemProvider);
            visibleBind.BindMode = BindingMode.OneWayToTarget;
            visibleBind.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            visibleEdit.Width = 0.7f;
            visibleEdit.X = 0.3f;
            visibleEdit.AddBinding(visibleBind);
            visibleEdit.Padding = new Vector4(0.02f, 0.02f, 0.02f, 0.02f);
            visiblePropertyBox.AddChild(visibleEdit);



            TextBlock visibleLabel = new TextBlock(systemProvider);
            visibleLabel.Text = "Is Visible";
            visibleLabel.Width = 0.6f;
            visibleLabel.X = 0.25f;
            visibleLabel.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
            visiblePropertyBox.AddChild(visibleLabel);

            // Its visibility follows VisiblePropertyBound, but clicking it runs the same
            // CancleButton_ButtonClicked as the text row's cancel button.
            Button cancleVisibleButton = new Button(systemProvider);
            cancleVisibleButton.AddBinding(new DataBinding("UIIsVisible", "VisiblePropertyBound", systemProvider));
            cancleVisibleButton.UIStyleVariant = 4;
            cancleVisibleButton.Width = 0.75f;
            cancleVisibleButton.X = 0.25f;
            cancleVisibleButton.ButtonClicked += this.CancleButton_ButtonClicked;
            visibleEdit.AddChild(cancleVisibleButton);


            // Opens the property picker screen through ConnectVisibleButton_ButtonClicked, which
            // differs from the text version only in its transition intent.
            Button visibleConnect = new Button(systemProvider);
            visibleConnect.UIStyleVariant = 0;
            visibleConnect.X = 0.01f;
            visibleConnect.Width = 0.25f;
            visibleConnect.ButtonClicked += this.ConnectVisibleButton_ButtonClicked;
            visiblePropertyBox.AddChild(visibleConnect);

            ObjectHandle<SpriteImage> visibleEmptyTex = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("connect_empty");

            SpriteImagePanel visibleConnectEmptyPanel = new SpriteImagePanel(visibleEmptyTex, systemProvider);
            visibleConnect.AddChild(visibleConnectEmptyPanel);
            ObjectHandle<SpriteImage> visibleFullTex = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("connect_full");

            SpriteImagePanel visibleConnectFullPanel = new SpriteImagePanel(visibleFullTex, systemProvider);
            visibleConnectFullPanel.AddBinding(new DataBinding("UIIsVisible", "VisiblePropertyBound", systemProvider));

            visibleConnect.AddChild(visibleConnectFullPanel);




            #endregion
            #region image choosing panel
            // Image row. The animation picker fills the box, with the label and a right-hand
            // connect button over it.
            propertyImageBox = new UIControl(systemProvider);
            propertyImageBox.Height = (0.275f);
            propertyImageBox.Padding = new Vector4(0.02f,0.05f,0.02f,0.05f);
            propertyImageBox.UIStyleVariant = 5;
            propertyStack.AddChild(propertyImageBox);

            SpriteAnimationPropertyEditorPanel imagePropertyValue = new SpriteAnimationPropertyEditorPanel(systemProvider);
            imagePropertyValue.AddBinding(new DataBinding("SpriteAnimationEditorPanel_Animation", "ImagePropertyValue", systemProvider));
            // The four image-picking rows (image, joystick foreground, joystick background,
            // routing image) all bind to the same AnimationPropertyClicked name, each with its own
            // first argument.
            imagePropertyValue.AddEventBinding(new SimpleEventBinding("normalImageClick", "AnimationPropertyClicked", systemProvider));

            propertyImageBox.AddChild(imagePropertyValue);



            TextBlock imageLabel = new TextBlock(systemProvider);
            imageLabel.Text = "Image  ";
            imageLabel.Width = 0.6f;
            imageLabel.X = 0.35f;
            imageLabel.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
            propertyImageBox.AddChild(imageLabel);

            // Placed on the right (X 0.75), unlike the text and visibility connect buttons at X
            // 0.01. It handles both the press and the click.
            Button connectImageType = new Button(systemProvider);
            connectImageType.UIStyleVariant = 0;
            connectImageType.X = 0.75f;
            connectImageType.Width = 0.25f;
            connectImageType.ButtonPressed += this.ConnectImageButton_ButtonPressed;
            connectImageType.ButtonClicked += this.ConnectImageButton_ButtonClicked;
            propertyImageBox.AddChild(connectImageType);

            ObjectHandle<SpriteImage> imageEmptyTex = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("connect_empty");
            SpriteImagePanel imageEmptyPanel = new SpriteImagePanel(imageEmptyTex, systemProvider);
            connectImageType.AddChild(imageEmptyPanel);
            ObjectHandle<SpriteImage> imageFilledTex = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("connect_full");
            SpriteImagePanel imageFilledPanel = new SpriteImagePanel(imageFilledTex, systemProvider);
            imageFilledPanel.AddBinding(new DataBinding("UIIsVisible", "ImagePropertyBound", systemProvider));

            connectImageType.AddChild(imageFilledPanel);


            #endregion
            #region joystick image choosing panel
            // Joystick foreground image row. It is shown only for InputJoystickWidget and is bound
            // to FrontJoyStickPropertyValue.
            joyStickPropertyImagesBox = new UIControl(systemProvider);
            joyStickPropertyImagesBox.Height = (0.275f);
            joyStickPropertyImagesBox.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            joyStickPropertyImagesBox.UIStyleVariant = 5;
            propertyStack.AddChild(joyStickPropertyImagesBox);

            SpriteAnimationPropertyEditorPanel joyStickForegroundPicker = new SpriteAnimationPropertyEditorPanel(systemProvider);
            joyStickForegroundPicker.AddBinding(new DataBinding("SpriteAnimationEditorPanel_Animation", "FrontJoyStickPropertyValue", systemProvider));
            joyStickForegroundPicker.AddEventBinding(new SimpleEventBinding("foregroundstickclick", "AnimationPropertyClicked", systemProvider));

            joyStickPropertyImagesBox.AddChild(joyStickForegroundPicker);



            TextBlock joyStickForegroundLabel = new TextBlock(systemProvider);
            joyStickForegroundLabel.Text = "Foreground  ";
            joyStickForegroundLabel.Width = 0.6f;
            joyStickForegroundLabel.X = 0.35f;
            joyStickForegroundLabel.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
            joyStickPropertyImagesBox.AddChild(joyStickForegroundLabel);
            #endregion
            #region joystick background image choosing panel

            // Joystick background image row. It is shown together with the foreground row and is
            // bound to BackJoyStickPropertyValue.
            backgroundjoyStickPropertyImagesBox = new UIControl(systemProvider);
            backgroundjoyStickPropertyImagesBox.Height = (0.275f);
            backgroundjoyStickPropertyImagesBox.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            backgroundjoyStickPropertyImagesBox.UIStyleVariant = 5;
            propertyStack.AddChild(backgroundjoyStickPropertyImagesBox);

            SpriteAnimationPropertyEditorPanel backgroundJoyStickPicker = new SpriteAnimationPropertyEditorPanel(systemProvider);
            backgroundJoyStickPicker.AddBinding(new DataBinding("SpriteAnimationEditorPanel_Animation", "BackJoyStickPropertyValue", systemProvider));
            backgroundJoyStickPicker.AddEventBinding(new SimpleEventBinding("backgroundStickClick", "AnimationPropertyClicked", systemProvider));

            backgroundjoyStickPropertyImagesBox.AddChild(backgroundJoyStickPicker);



            TextBlock backgroundJoyStickForegroundLabel = new TextBlock(systemProvider);
            backgroundJoyStickForegroundLabel.Text = "Background  ";
            backgroundJoyStickForegroundLabel.Width = 0.6f;
            backgroundJoyStickForegroundLabel.X = 0.35f;
            backgroundJoyStickForegroundLabel.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
            backgroundjoyStickPropertyImagesBox.AddChild(backgroundJoyStickForegroundLabel);


            #endregion
            #region routing button image choosing panel
            // Image row for input routing buttons, bound to RoutingButtonImage. It has no connect
            // button.
            routingImageBox = new UIControl(systemProvider);
            routingImageBox.Height = (0.275f);
            routingImageBox.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            routingImageBox.UIStyleVariant = 5;
            propertyStack.AddChild(routingImageBox);

            SpriteAnimationPropertyEditorPanel routingInputButtonPicker = new SpriteAnimationPropertyEditorPanel(systemProvider);
            routingInputButtonPicker.AddBinding(new DataBinding("SpriteAnimationEditorPanel_Animation", "RoutingButtonImage", systemProvider));
            routingInputButtonPicker.AddEventBinding(new SimpleEventBinding("routingButtonImageClick", "AnimationPropertyClicked", systemProvider));

            routingImageBox.AddChild(routingInputButtonPicker);

            TextBlock routingInputButtonLabel = new TextBlock(systemProvider);
            routingInputButtonLabel.Text = "Image  ";
            routingInputButtonLabel.Width = 0.6f;
            routingInputButtonLabel.X = 0.35f;
            routingInputButtonLabel.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
            routingImageBox.AddChild(routingInputButtonLabel);

            #endregion
            #region button action box
            // Scene transition row for Button controls. Unlike the other boxed rows, its right
            // padding is 0.
            propertyButtonActionBox = new UIControl(systemProvider);
            propertyButtonActionBox.Height = (0.275f);
            propertyButtonActionBox.UIStyleVariant = 5;
            propertyButtonActionBox.Padding = new Vector4(0.02f, 0.05f, 0, 0.05f);
            propertyStack.AddChild(propertyButtonActionBox);
            // Built with the loaded game, presumably so the ulong editor can offer that game's
            // scenes. It is bound to FriendlySceneName through UlongEditorPanel_friendly.
            UlongPropertyEditorPanel buttonUlongEditor = new UlongPropertyEditorPanel(uimodel.levelEditorModel.loadedGame, systemProvider);
            DataBinding friendlyBinding = new DataBinding("UlongEditorPanel_friendly", "FriendlySceneName", systemProvider);
            friendlyBinding.BindMode = BindingMode.OneWayToTarget;
            friendlyBinding.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            buttonUlongEditor.AddBinding(friendlyBinding);

            propertyButtonActionBox.AddChild(buttonUlongEditor);


            TextBlock buttonActionLabel = new TextBlock(systemProvider);
            buttonActionLabel.Text = " Transition To";
            buttonActionLabel.TextHorizontalJustification = HorizontalAlignment.Left;
            buttonActionLabel.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
            buttonActionLabel.Width = 0.8f;
            propertyButtonActionBox.AddChild(buttonActionLabel);
            #endregion
            #region panel for routing input actions
            // Action editor for input routing buttons. Its binding name ActionEditorPanel_action
            // is also used by the button action type and joystick name panels, each mapped to a
            // different model property.
            inputButtonActions = new InputRoutingButtonEditorPanel(systemProvider);
            inputButtonActions.Height = (0.275f);
            inputButtonActions.UIStyleVariant = 5;
            inputButtonActions.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            DataBinding inputRoutingBinding = new DataBinding("ActionEditorPanel_action", "InputroutingAction", systemProvider);
            inputRoutingBinding.BindMode = BindingMode.OneWayToTarget;
            inputRoutingBinding.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            inputButtonActions.AddBinding(inputRoutingBinding);

            propertyStack.AddChild(inputButtonActions);
            #endregion
            #region panel for button action Type
            // Action type row for Button controls, bound to the model's ButtonAction.
            buttonActionType = new ButtonActionTypeEditorPanel(systemProvider);
            buttonActionType.Height = (0.275f);
            buttonActionType.UIStyleVariant = 5;
            buttonActionType.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            DataBinding buttonActionTypeBinding = new DataBinding("ActionEditorPanel_action", "ButtonAction", systemProvider);
            buttonActionTypeBinding.BindMode = BindingMode.OneWayToTarget;
            buttonActionTypeBinding.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            buttonActionType.AddBinding(buttonActionTypeBinding);

            propertyStack.AddChild(buttonActionType);
            #endregion
            #region alignment chart
            // Text alignment row, shown only for TextBlock controls. The local binding name
            // mentions a joystick, but the binding targets TextJustificationOption.
            justificationPanel = new TextJustificationOptionsPanel(systemProvider);
            justificationPanel.Height = (0.275f);
            justificationPanel.UIStyleVariant = 5;
            justificationPanel.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            DataBinding joyStickAlignmentBinding = new DataBinding("ActionEditorPanel_Alignment", "TextJustificationOption", systemProvider);
            joyStickAlignmentBinding.BindMode = BindingMode.OneWayToTarget;
            joyStickAlignmentBinding.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            justificationPanel.AddBinding(joyStickAlignmentBinding);

            propertyStack.AddChild(justificationPanel);
            #endregion
            #region joystick panel
            // Joystick direction restriction row. The bool editor is on the right and a
            // word-wrapped label is over the left part.
            joystickOptionPanel = new UIControl(systemProvider);
            joystickOptionPanel.Width = (1);
            joystickOptionPanel.Height = (0.275f);
            joystickOptionPanel.UIStyleVariant = 5;
            joystickOptionPanel.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            propertyStack.AddChild(joystickOptionPanel);

            BoolPropertyEditorPanel joystickRestrictToEdit = new BoolPropertyEditorPanel(systemProvider);
            DataBinding joyStickRestrictBind = new DataBinding("BoolEditorPanel_bool", "JoyStickRestricted", systemProvider);
            joyStickRestrictBind.BindMode = BindingMode.OneWayToTarget;
            joyStickRestrictBind.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            joystickRestrictToEdit.Width = 0.7f;
            joystickRestrictToEdit.X = 0.3f;
            joystickRestrictToEdit.AddBinding(joyStickRestrictBind);
            joystickRestrictToEdit.Padding = new Vector4(0.02f, 0.02f, 0.02f, 0.02f);

            joystickOptionPanel.AddChild(joystickRestrictToEdit);



            TextBlock joystickRestrictLabel = new TextBlock(systemProvider);
            joystickRestrictLabel.Text = "Limit to 4 directions";
            joystickRestrictLabel.Width = 0.8f;
            joystickRestrictLabel.X = 0.1f;

            joystickRestrictLabel.AllowWordWrap = true;
            joystickRestrictLabel.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
            joystickOptionPanel.AddChild(joystickRestrictLabel);

            #endregion
            #region joystick name panel
            // Joystick name row, bound to JoystickName through the shared ActionEditorPanel_action
            // name.
            joystickNamePanel = new JoystickNameOptionsPanel(systemProvider);
            joystickNamePanel.Height = (0.275f);
            joystickNamePanel.UIStyleVariant = 5;
            joystickNamePanel.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            DataBinding joyStickTypeBinding = new DataBinding("ActionEditorPanel_action", "JoystickName", systemProvider);
            joyStickTypeBinding.BindMode = BindingMode.OneWayToTarget;
            joyStickTypeBinding.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            joystickNamePanel.AddBinding(joyStickTypeBinding);
            propertyStack.AddChild(joystickNamePanel);
            #endregion
            #region image fill option panel
            // Image fill row, shown only for SpriteAnimationAnimatedImagePanel controls. It is
            // bound to ImageFillOption.
            fillOptionsPanel = new ImageFillOptionsEditorPanel(systemProvider);
            fillOptionsPanel.Height = (0.275f);
            fillOptionsPanel.UIStyleVariant = 5;
            fillOptionsPanel.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            DataBinding fillOptionBinding = new DataBinding("ActionEditorPanel_FillType", "ImageFillOption", systemProvider);
            fillOptionBinding.BindMode = BindingMode.OneWayToTarget;
            fillOptionBinding.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            fillOptionsPanel.AddBinding(fillOptionBinding);

            propertyStack.AddChild(fillOptionsPanel);
            #endregion
            #region style variant panel
            // The style row takes its binding name from the panel's PropertyNameActionValue
            // constant instead of a literal string.
            uistylePanel = new UIStyleVariantOptionsPanel(systemProvider);
            uistylePanel.Height = (0.275f);
            uistylePanel.UIStyleVariant = 5;
            uistylePanel.Padding = new Vector4(0.02f, 0.05f, 0.02f, 0.05f);
            DataBinding styleVariantBinding = new DataBinding(UIStyleVariantOptionsPanel.PropertyNameActionValue, "StyleVariant", systemProvider);
            styleVariantBinding.BindMode = BindingMode.OneWayToTarget;
            styleVariantBinding.TwoWaySyncMode = TwoWayBindingSyncMode.OnLoseFocus;
            uistylePanel.AddBinding(styleVariantBinding);
            propertyStack.AddChild(uistylePanel);
            #endregion
            #endregion



        }
        /// <summary>
        /// Marks the press as consumed, so any handler that checks InputSystem.Handled, like the
        /// color button's, skips it.
        /// </summary>
        private void ConnectImageButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            e.InputSystem.Handled = true;
        }


        /// <summary>
        /// Shared by the text and visibility cancel overlays. It shows a popup naming the property
        /// the value is connected to, rather than editing anything.
        /// </summary>
        private void CancleButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button b = (Button)sender;

            // The button's DataContext must be a UIEditorComponentViewModel, otherwise the cast
            // throws.
            UIEditorComponentViewModel model = (UIEditorComponentViewModel)b.DataContext;

            e.InputSystem.Handled = true;
            string sure = model.TextBoundToPropertyName;
            // The message always uses TextBoundToPropertyName, and the popup shows the
            // connect_full icon.
            GenericPopupWindow confirmationPopup = new GenericPopupWindow("This property is connected to " + Environment.NewLine + sure + Environment.NewLine + "so you can't set it. Clear the connection if you want to set it.", "connect_full", systemProvider);

            // The popup opens through TransitionToNewScreenForControl, unlike the pickers below,
            // which build a screen and transition with an intent.
            this.ScreenManager.Ref.TransitionToNewScreenForControl(confirmationPopup);
        }

        /// <summary>
        /// Opens a fresh property picker screen. A new UIMagicPropertyViewModel is made on every
        /// click, so no picker state carries over between openings.
        /// </summary>
        private void ConnectTextTempButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            UIMagicPropertyViewModel model = new UIMagicPropertyViewModel(uimodel.levelEditorModel, systemProvider);
            UIMagicPropertyPicker magicPicker = new UIMagicPropertyPicker(systemProvider);
            magicPicker.DataContext = model;
            // The screen is activated first, the picker is added to it, and only then is the
            // transition started.
            ObjectHandle<UIScreen> magicScreen = ScreenManager.Ref.ActivateNewScreen();
            magicScreen.Ref.AddChild(magicPicker);
            // Each connect handler passes its own intent number. This is the only difference
            // between the three handlers.
            TransitionIntent intent = new TransitionIntent(66);
            ScreenManager.Ref.TransitionToWithIntent(magicScreen, intent);
        }
        /// <summary>
        /// Same flow as the text connect handler, with its own transition intent.
        /// </summary>
        private void ConnectVisibleButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            UIMagicPropertyViewModel model = new UIMagicPropertyViewModel(uimodel.levelEditorModel, systemProvider);
            UIMagicPropertyPicker magicPicker = new UIMagicPropertyPicker(systemProvider);
            magicPicker.DataContext = model;
            ObjectHandle<UIScreen> magicScreen = ScreenManager.Ref.ActivateNewScreen();
            magicScreen.Ref.AddChild(magicPicker);
            TransitionIntent intent = new TransitionIntent(59);
            ScreenManager.Ref.TransitionToWithIntent(magicScreen, intent);
        }

        /// <summary>
        /// Same flow as the other connect handlers. The press on this button is already marked
        /// handled in ConnectImageButton_ButtonPressed.
        /// </summary>
        private  void ConnectImageButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            UIMagicPropertyViewModel model = new UIMagicPropertyViewModel(uimodel.levelEditorModel, systemProvider);
            UIMagicPropertyPicker magicPicker = new UIMagicPropertyPicker(systemProvider);
            magicPicker.DataContext = model;
            ObjectHandle<UIScreen> magicScreen = ScreenManager.Ref.ActivateNewScreen();
            magicScreen.Ref.AddChild(magicPicker);
            TransitionIntent intent = new TransitionIntent(58);
            ScreenManager.Ref.TransitionToWithIntent(magicScreen, intent);
        }
        #region method overrides

        public override void Update(GameTime time)
        {
            base.Update(time);
        }
        #endregion
        /// <summary>
        /// Reshapes the stack for the newly selected control. It first collapses all optional rows,
        /// then expands the set that fits the control's type, and finally hands the model to each
        /// row.
        /// </summary>
        void DataContextProperty_PropertyChanged(object sender, PropertyChangedEventArgs<object> e)
        {
            // Expects a non-null UIEditorComponentViewModel. A null or other value makes the cast
            // or the InGameUIControl access below throw.
            UIEditorComponentViewModel model = (UIEditorComponentViewModel)e.NewValue;

            // Each optional row is both hidden and given height 0, so a collapsed row takes no
            // share of the stack. Rows never listed here keep their built size.
            stringPropertyBox.IsVisible = false;
            stringPropertyBox.Height = 0;
            propertyImageBox.IsVisible = false;
            propertyImageBox.Height = 0;
            propertyButtonActionBox.IsVisible = false;
            propertyButtonActionBox.Height = 0;
            propertyBoxColor.Height = 0;
            propertyBoxColor.IsVisible = false;
            inputButtonActions.Height = 0;
            inputButtonActions.IsVisible = false;
            fillOptionsPanel.Height = 0;
            fillOptionsPanel.IsVisible = false;
            justificationPanel.Height = 0;
            justificationPanel.IsVisible = false;
            uistylePanel.Height = 0;
            uistylePanel.IsVisible = false;
            buttonActionType.Height = 0;
            buttonActionType.IsVisible = false;
            joyStickPropertyImagesBox.Height = 0;
            joyStickPropertyImagesBox.IsVisible = false;
            backgroundjoyStickPropertyImagesBox.Height = 0;
            backgroundjoyStickPropertyImagesBox.IsVisible = false;
            routingImageBox.Height = 0;
            routingImageBox.IsVisible = false;
            joystickOptionPanel.Height = 0;
            joystickOptionPanel.IsVisible = false;
            joystickNamePanel.Height = 0;
            joystickNamePanel.IsVisible = false;
          


            // The checks compare exact runtime types, so a subclass matches none of them. Since
            // GetType returns one type, at most one branch below runs. A type not listed ends with
            // only the always-shown rows. For example, a TextBlock gets text 0.275, color 0.15 and
            // justification 0.275.
            if (model.InGameUIControl.GetType() == typeof(TextBlock))
            {

 
                stringPropertyBox.IsVisible = true;
                stringPropertyBox.Height = 0.275f;
                // The color row reopens at 0.15, not the 0.2 it was built with.
                propertyBoxColor.Height = 0.15f;
                propertyBoxColor.IsVisible = true;
                justificationPanel.Height = 0.275f;
                justificationPanel.IsVisible = true;
            }
            // Animated image controls get the image picker and fill options, and no color row.
            if (model.InGameUIControl.GetType() == typeof(SpriteAnimationAnimatedImagePanel))
            {

  
                propertyImageBox.IsVisible = true;
                propertyImageBox.Height = 0.275f;
                fillOptionsPanel.Height = 0.275f;
                fillOptionsPanel.IsVisible = true;
            }
            // A Button gets the scene transition, color, style and action type rows.
            if (model.InGameUIControl.GetType() == typeof(Button))
            {

  
                propertyButtonActionBox.IsVisible = true;
                propertyButtonActionBox.Height = 0.275f;
                propertyBoxColor.Height = 0.15f;
                propertyBoxColor.IsVisible = true;
                uistylePanel.Height = 0.275f;
                uistylePanel.IsVisible = true;
                
                buttonActionType.Height = 0.275f;
                buttonActionType.IsVisible = true;
            }
            // Matches only a plain UIControl, not TextBlock, Button or other subclasses. A plain
            // UIControl gets only color and style.
            if (model.InGameUIControl.GetType() == typeof(UIControl))
            {

  


                propertyBoxColor.Height = 0.15f;
                propertyBoxColor.IsVisible = true;

                uistylePanel.Height = 0.275f;
                uistylePanel.IsVisible = true;
            }
            // Because the comparison is exact, an InputRoutingButton gets only this set: actions,
            // style, color and routing image.
            if (model.InGameUIControl.GetType() == typeof(InputRoutingButton))
            {
                inputButtonActions.IsVisible = true;
                inputButtonActions.Height = 0.275f;
                uistylePanel.Height = 0.275f;
                uistylePanel.IsVisible = true;
                propertyBoxColor.Height = 0.15f;
                propertyBoxColor.IsVisible = true;

                routingImageBox.Height = 0.275f;
                routingImageBox.IsVisible = true;
            }
            // Joystick widgets get the two image rows, the restriction option and the name row,
            // but no color or style row.
            if (model.InGameUIControl.GetType() == typeof(InputJoystickWidget))
            {
      
                joyStickPropertyImagesBox.IsVisible = true;
                joyStickPropertyImagesBox.Height = 0.275f;

                backgroundjoyStickPropertyImagesBox.Height = 0.275f;
                backgroundjoyStickPropertyImagesBox.IsVisible = true;

                joystickOptionPanel.Height = 0.275f;
                joystickOptionPanel.IsVisible = true;

                joystickNamePanel.Height = 0.275f;
                joystickNamePanel.IsVisible = true;
                
            }
            // Setting the model on each direct child of propertyStack lets each row's bindings
            // read and write that model. The rows hidden above are updated too.
            foreach (UIControl child in propertyStack.Children)
            {
                child.DataContext = model;
            }
        }

        /// <summary>
        /// Opens a color picker seeded with the button's current swatch color, using the palette
        /// chosen in local settings.
        /// </summary>
        private void ColorButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Returns early when another handler has already consumed this input.
            if (e.InputSystem.Handled)
            {
                return;
            }
            // The palette index is read from the local setting "localPaletteIndex".
            const string propertyKey = "localPaletteIndex";

            IFileSystemAccessor fileAccess = systemProvider.GetSystem<IFileSystemAccessor>();
            string localSetting = fileAccess.GetLocalSetting(propertyKey);
            int localPaletteIndex = 0;
            // A missing or empty setting leaves the index at 0. Any other text goes through
            // int.Parse, which throws on a non-numeric value.
            if (!String.IsNullOrEmpty(localSetting))
            {
                localPaletteIndex = int.Parse(localSetting);
            }
            Button buttonThatWasClicked = (Button)sender;
            // Index 1 is colorButtonImage, because the constructor adds the checkerboard first.
            // Reordering those AddChild calls breaks this cast.
            ImagePanel colorPanel = (ImagePanel)buttonThatWasClicked.Children[1];
            Color pcolor = colorPanel.ImageColor;
            // The index selects a palette from ColorListConstants.ColorPalettes. An index outside
            // that list throws here.
            GenericColorPickerModel colorPickerModel = new GenericColorPickerModel(ColorListConstants.ColorPalettes[localPaletteIndex],"Choose a color");
            GenericColorPickerScreen picker = new GenericColorPickerScreen(pcolor, systemProvider);
            picker.DataContext = colorPickerModel;
            // The new screen's handle is stored in pickerScreen before the picker is added and the
            // transition starts.
            pickerScreen = ScreenManager.Ref.ActivateNewScreen();
            pickerScreen.Ref.AddChild(picker);
            TransitionIntent pickerIntent = new TransitionIntent(86);
            ScreenManager.Ref.TransitionToWithIntent(pickerScreen, pickerIntent);
        }
    }
}
