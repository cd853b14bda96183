/*
 * Builds a spinner-style editor for one float value: a caption button, a minus button, a button
 * showing the value, and a plus button laid out in a stack panel. The value lives in a registered
 * float property, and a one-way binding formats it into the label text. Plus and minus clicks step
 * it by TickCount within the MaxValue and minValue limits. Pressing a button swaps in a "down"
 * icon and the click restores the normal one. Clicking the value opens the on-screen number
 * keyboard and stores the parsed result. The public accessors read properties that
 * InitializeProperties creates, so they need it to have run first.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    /*
     * Abstraction that provides a panel of controls with a label and two buttons to bind to some converted float values.
     * 
     * The label displays the numeric value, the minus and plus buttons decrease and increase it.
     */
    public class FloatPropertyEditorPanel : UIControl
    {

        /// <summary>
        /// Name under which the spinner value is registered; the label binding looks the property
        /// up by this same string, so the two must stay equal.
        /// </summary>
        public const string PropertyNameFloatSpinnerValue = "FloatPropertyEditorPanel_SpinnerValue";
        private PropertyMetadata<float> FloatSpinnerValueMetadata;
        private Property<float> FloatSpinnerValueProperty;
        public float FloatSpinnerValue
        {
            get { return FloatSpinnerValueProperty.Value; }
            set { FloatSpinnerValueProperty.Value = value; }
        }

        /// <summary>
        /// Step size for the plus and minus buttons, registered as a float property with a default
        /// of 0.1.
        /// </summary>
        public const string PropertyNameTickCount = "FloatPropertyEditorTickCount";
        private PropertyMetadata<float> TickCountMetadata;
        private Property<float> TickCountProperty;
        public float TickCount
        {
            get { return TickCountProperty.Value; }
            set { TickCountProperty.Value = value; }
        }

        private DataBinding labelBinding;
        /// <summary>
        /// Kept as a field so disableTextEntry can hide the value button after construction.
        /// </summary>
        private Button keyboardEntryButton;

        /// <summary>
        /// Normal and pressed icons; the Pressed handlers swap in the "Down" ones and the Clicked
        /// handlers swap the normal ones back.
        /// </summary>
        private ObjectHandle<SpriteImage> plusTexture;
        private ObjectHandle<SpriteImage> minusTexture;
        private ObjectHandle<SpriteImage> plusTextureDown;
        private ObjectHandle<SpriteImage> minusTextureDown;

       

        /// <summary>
        /// Set only by setOutsideTooltip; when true, the caption button also shows
        /// outsideToolipText in a popup.
        /// </summary>
        private bool outsideTooltip = false;
        private string outsideToolipText;

        /// <summary>
        /// Defaults to a horizontal layout with the constructor's default format string.
        /// </summary>
        public FloatPropertyEditorPanel(ISystemProvider systemProvider) : this(systemProvider, spinnerDirection.horizontal)
        {
        }
        public enum spinnerDirection
        {
            horizontal,
            vertical
        }
        /// <summary>
        /// Limits used only by the plus and minus handlers, both as strict comparisons; keyboard
        /// entry does not check them.
        /// </summary>
        public float MaxValue = 60;
        public float minValue = -60;
        /// <summary>
        /// format is passed to the label's converter, so the default "{0:0.0}" shows one decimal
        /// place, e.g. 2.35 appears as "2.4".
        /// </summary>
        public FloatPropertyEditorPanel(ISystemProvider systemProvider, spinnerDirection direction, string format = "{0:0.0}") : base(systemProvider)
        {
            var assetSys = systemProvider.GetSystem<IAssetCacheSystem>();

            // The panel fills the control (Width and Height 1) with a small 0.01 horizontal
            // offset; child sizes below are fractions of it.
            var panel = new StackPanel(systemProvider);
            panel.Width = 1;
            panel.Height = 1;
            panel.X = .01f;
            panel.Y = 0;
            AddChild(panel);

            if (direction == spinnerDirection.horizontal)
            {
                panel.Direction = StackPanelDirection.Horizontal;
            }
            else if (direction == spinnerDirection.vertical)
            {
                panel.Direction = StackPanelDirection.Vertical;
            }

            // The caption shows the data context's PropertyFriendlyName through a binding, and
            // clicking it opens the tooltip popup.
            Button toolTipButton = new Button(systemProvider);
            toolTipButton.ButtonClicked += ToolTipButton_ButtonClicked;
            TextBlock toolTipTextblock = new TextBlock(systemProvider);
            
            toolTipTextblock.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));
            toolTipTextblock.UIStyleVariant = 0;
            toolTipTextblock.TextVerticalJustfication = VerticalAlignment.Center;
            toolTipButton.AddChild(toolTipTextblock);

            // Both Pressed and Clicked are handled: Pressed shows the pressed icon, Clicked
            // restores it and changes the value.
            Button downButton = new Button(systemProvider);
            downButton.UIStyleVariant = 0;
            downButton.ButtonPressed += DownButton_ButtonPressed;
            downButton.ButtonClicked += DownButton_ButtonClicked;

            plusTexture = assetSys.LoadAssetBySpecialName<SpriteImage>("icon_plus");
            minusTexture = assetSys.LoadAssetBySpecialName<SpriteImage>("icon_minus");

            plusTextureDown = assetSys.LoadAssetBySpecialName<SpriteImage>("icon_plus_down");
            minusTextureDown = assetSys.LoadAssetBySpecialName<SpriteImage>("icon_minus_down");

            // The icon takes 70% of the button and is offset by 0.15 on each axis, which centres
            // it with a 15% margin all round.
            SpriteImagePanel minusImagePanel = new SpriteImagePanel(minusTexture, systemProvider);
            minusImagePanel.Width = 0.7f;
            minusImagePanel.Height = 0.7f;
            minusImagePanel.X = 0.15f;
            minusImagePanel.Y = 0.15f;
            downButton.AddChild(minusImagePanel);

            



            Button upButton = new Button(systemProvider);
            upButton.UIStyleVariant = 0;
            upButton.ButtonPressed += UpButton_ButtonPressed;
            upButton.ButtonClicked += UpButton_ButtonClicked;
            
            SpriteImagePanel plusImagePanel = new SpriteImagePanel(plusTexture, systemProvider);

            plusImagePanel.Width = 0.7f;
            plusImagePanel.Height = 0.7f;
            plusImagePanel.X = 0.15f;
            plusImagePanel.Y = 0.15f;

            upButton.AddChild(plusImagePanel);

            TextBlock valueLabel = new TextBlock(systemProvider);
            valueLabel.UIStyleVariant = 0;
            valueLabel.TextVerticalJustfication = VerticalAlignment.Center;
            valueLabel.TextHorizontalJustification = HorizontalAlignment.Center;

            // Binds the label's text to this control's spinner property, so every change of
            // FloatSpinnerValue, from buttons or keyboard, updates the label.
            labelBinding = new DataBinding(valueLabel, "UITextBlockText", this, PropertyNameFloatSpinnerValue, systemProvider);

            labelBinding.BindMode = BindingMode.OneWay;
            labelBinding.TwoWaySyncMode = TwoWayBindingSyncMode.WhenTargetChanges;

            // The converter turns the float source into the label's string using the format given
            // to the constructor.
            labelBinding.DataConverter = new CaldaTra.Engine.Binding.Converters.SourceFloatTargetStringConverter(format);

            labelBinding.Bind();

            keyboardEntryButton = new Button(systemProvider);
            keyboardEntryButton.ButtonClicked += KeyboardEntryButton_ButtonClicked;
            keyboardEntryButton.UIStyleVariant = 2;
            keyboardEntryButton.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(51,57,65);
            keyboardEntryButton.AddChild(valueLabel);

            // Horizontal widths sum to 0.6 + 0.14 + 0.125 + 0.14 = 1.005 of the panel.
            if (direction == spinnerDirection.horizontal)
            {
                panel.AddChild(toolTipButton);
                toolTipButton.Width = 0.6f;
                panel.AddChild(downButton);
                downButton.Width = 0.14f;


                panel.AddChild(keyboardEntryButton);
                keyboardEntryButton.Width = 0.125f;
                panel.AddChild(upButton);
                upButton.Width = 0.14f;
            }
            else if (direction == spinnerDirection.vertical)
            {

                // The vertical layout adds only minus, value and plus, with heights 0.3, 0.35 and
                // 0.3; the caption button is not placed in this mode.
                panel.AddChild(downButton);
                upButton.Height = 0.3f;

                panel.AddChild(keyboardEntryButton);
                keyboardEntryButton.Height = 0.35f;
                downButton.Height = 0.3f;

                panel.AddChild(upButton);

            }
            
            
        }

        /// <summary>
        /// Marks the input handled so the click is not also processed by controls beneath.
        /// </summary>
        private void ToolTipButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            Button toolTipBtn = (Button)sender;

            // The exact-type check skips the popup when the data context is any other type,
            // including a subclass of EditableFloatPropertyModel.
            if (toolTipBtn.DataContext.GetType() == typeof(EditableFloatPropertyModel))
            {
                EditableFloatPropertyModel fprop = (EditableFloatPropertyModel)toolTipBtn.DataContext;

                GenericPopupWindow window = new GenericPopupWindow(fprop.PropertyToolTip, "avery", this.systemProvider);

                this.ScreenManager.Ref.TransitionToNewScreenForControl(window);
            }

            // This check runs independently of the one above, so a single click can open both
            // popups.
            if (this.outsideTooltip)
            {
                GenericPopupWindow window = new GenericPopupWindow(this.outsideToolipText, "avery", this.systemProvider);
                this.ScreenManager.Ref.TransitionToNewScreenForControl(window);
            }
        }

        /// <summary>
        /// Supplies tooltip text for use when the data context does not provide one.
        /// </summary>
        public void setOutsideTooltip(string tooltip)
        {
            this.outsideTooltip = true;
            this.outsideToolipText = tooltip;
        }

        private void DownButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            e.InputSystem.Handled = true;
            Button downBtn = (Button)sender;
            // Relies on the icon panel being the button's first child, as the constructor adds it
            // before anything else.
            SpriteImagePanel imagePanel = (SpriteImagePanel)downBtn.Children[0];
            imagePanel.SpriteImage = minusTextureDown;
        }

        private void UpButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            e.InputSystem.Handled = true;
            Button upBtn = (Button)sender;
            SpriteImagePanel imagePanel = (SpriteImagePanel)upBtn.Children[0];
            imagePanel.SpriteImage = plusTextureDown;
        }

        /// <summary>
        /// Hides the value button so the number can be changed only with plus and minus.
        /// </summary>
        public void disableTextEntry()
        {
            keyboardEntryButton.IsVisible = false;
        }

        private void KeyboardEntryButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            // The current value, formatted with float.ToString rather than the label's format,
            // seeds the keyboard's text.
            renameScene(FloatSpinnerValue.ToString() ?? "");
        }

        private void renameScene(string sceneName)
        {
            HandleNumberInput(sceneName);
        }

        /// <summary>
        /// Awaits the on-screen keyboard; a cancelled entry (WasSuccess false) leaves the value
        /// unchanged.
        /// </summary>
        private async Task HandleNumberInput(string currentNumber)
        {
            IScreenKeyboardSystem keyboardSystem = systemProvider.GetSystem<IScreenKeyboardSystem>();
            var result = await keyboardSystem.ShowScreenKeyboard("Enter a number", "Enter a number", currentNumber, ScreenInputType.Number);
            if (result.WasSuccess)
            {
                float number;
                // Only text that float.TryParse accepts is stored; anything else shows an error
                // popup and keeps the old value.
                if (float.TryParse(result.Result, out number))
                {
                    FloatSpinnerValue = number;
                }
                else
                {
                    GenericPopupWindow window = new GenericPopupWindow("That's not a number you silly goose.", systemProvider);
                    this.ScreenManager.Ref.TransitionToNewScreenForControl(window);
                }
            }
        }

        private void UpButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            Button upBtn = (Button)sender;
            // Restores the normal plus icon that UpButton_ButtonPressed replaced.
            SpriteImagePanel imagePanel = (SpriteImagePanel)upBtn.Children[0];
            imagePanel.SpriteImage = plusTexture;

            // The strict comparison means stepping never reaches MaxValue: with a tick of 0.1,
            // 59.8 becomes 59.9, but from 59.9 the sum 60.0 is not below 60, so the value stays
            // put.
            if (FloatSpinnerValue + TickCount < MaxValue)
            {
                FloatSpinnerValue += TickCount;
            }
        }

        private void DownButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            Button downBtn = (Button)sender;
            SpriteImagePanel imagePanel = (SpriteImagePanel)downBtn.Children[0];
            imagePanel.SpriteImage = minusTexture;

            // Mirror of the plus check: with a tick of 0.1, -59.8 becomes -59.9, and from -59.9
            // the value stays, since -60.0 is not above -60.
            if (FloatSpinnerValue - TickCount > minValue)
            {
                FloatSpinnerValue -= TickCount;
            }
        }

      

        /// <summary>
        /// Registers both properties with their names and defaults (0 for the value, 0.1 for the
        /// tick); the accessors and the label binding depend on these registrations.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            FloatSpinnerValueMetadata = CreateProperty<float>(PropertyNameFloatSpinnerValue, "category", "description", true, string.Empty, 0f);
            FloatSpinnerValueProperty = GetProperty<float>(FloatSpinnerValueMetadata, false);

            TickCountMetadata = CreateProperty<float>(PropertyNameTickCount, "category", "description", true, string.Empty, 0.1f);
            TickCountProperty = GetProperty<float>(TickCountMetadata,false);
        }
    }
}
