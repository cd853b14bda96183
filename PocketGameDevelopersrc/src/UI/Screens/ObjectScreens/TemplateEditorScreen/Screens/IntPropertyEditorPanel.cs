/*
 * Builds a one-row integer editor: a name button that opens a tooltip popup, a minus button, a
 * value button showing the number, and a plus button. The value and the step size are engine
 * properties created in InitializeProperties. The public accessors read and write them, and the
 * value label follows them through a one-way binding that converts int to string. Plus and minus
 * change the value by the tick count. Tapping the value opens the on-screen number keyboard, and
 * the parsed result is written back into the same property.
 */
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
     * Abstraction that provides a panel of controls with a label and two buttons to bind to some converted int values.
     * 
     * The label displays the numeric value, the minus and plus buttons decrease and increase it.
     */
    public class IntPropertyEditorPanel : UIControl
    {
        /// <summary>
        /// Name used by the label binding to find the spinner value.
        /// </summary>
        public const string PropertyNameIntSpinnerValue = "IntPropertyEditorPanel_SpinnerValue";
        /// <summary>
        /// Metadata and property for the displayed number; the label binding finds this property by
        /// its name constant.
        /// </summary>
        private PropertyMetadata<int> IntSpinnerValueMetadata;
        private Property<int> IntSpinnerValueProperty;
        public int IntSpinnerValue
        {
            // Reads and writes go through the property object rather than a plain field, which is
            // what lets the bound label see each change.
            get { return IntSpinnerValueProperty.Value; }
            set { IntSpinnerValueProperty.Value = value; }
        }

        /// <summary>
        /// Step size used by the plus and minus buttons; with a tick of 0 the buttons leave the
        /// value unchanged.
        /// </summary>
        public const string PropertyNameTickCount = "IntPropertyEditorTickCount";
        private PropertyMetadata<int> TickCountMetadata;
        private Property<int> TickCountProperty;
        public int TickCount
        {
            get { return TickCountProperty.Value; }
            set { TickCountProperty.Value = value; }
        }

        private DataBinding labelBinding;

        /// <summary>
        /// Set once in the constructor and read only by the two button handlers.
        /// </summary>
        private int MaxValue;
        private int MinValue;

        /// <summary>
        /// The limits default to -1000..1000. They only affect the buttons, since typed values are
        /// stored unchecked.
        /// </summary>
        public IntPropertyEditorPanel(ISystemProvider systemProvider, int minValue = -1000, int maxValue = 1000) : base(systemProvider)
        {
            var assetSys = systemProvider.GetSystem<IAssetCacheSystem>();

            MaxValue = maxValue;
            MinValue = minValue;

            // Children are added in order: name, minus, value, plus.
            var panel = new StackPanel(systemProvider);
            panel.Width = 1;
            panel.Height = 1;
            panel.Y = 0;
            AddChild(panel);

            Button toolTipButton = new Button(systemProvider);
            // Unlike the float panel, this handler does not mark the input as handled.
            toolTipButton.ButtonClicked += ToopTipButton_ButtonClicked;
            toolTipButton.Width = .6f;
            TextBlock toolTipTextblock = new TextBlock(systemProvider);
            // Takes no source object, unlike the value label binding below, so the friendly name
            // comes from whatever data context the control is given.
            toolTipTextblock.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));

            toolTipTextblock.UIStyleVariant = 0;
            toolTipTextblock.TextVerticalJustfication = VerticalAlignment.Center;
            toolTipButton.AddChild(toolTipTextblock);
            panel.AddChild(toolTipButton);


            Button downButton = new Button(systemProvider);
            downButton.Width = 0.14f;
            downButton.UIStyleVariant = 0;
            downButton.ButtonClicked += DownButton_ButtonClicked;
            panel.AddChild(downButton);

            ObjectHandle<SpriteImage> plusTexture = null;
            // Both icons come from the asset cache by special name and are placed inside the minus
            // and plus buttons further down.
            plusTexture = assetSys.LoadAssetBySpecialName<SpriteImage>("icon_plus");

            ObjectHandle<SpriteImage> minusTexture = null;
            minusTexture = assetSys.LoadAssetBySpecialName<SpriteImage>("icon_minus");

            SpriteImagePanel minusImagePanel = new SpriteImagePanel(minusTexture, systemProvider);
            minusImagePanel.Width = 0.7f;
            minusImagePanel.Height = 0.7f;
            minusImagePanel.X = 0.15f;
            minusImagePanel.Y = 0.15f;
            downButton.AddChild(minusImagePanel);

            TextBlock valueLabel = new TextBlock(systemProvider);
            valueLabel.TextVerticalJustfication = VerticalAlignment.Center;
            valueLabel.TextHorizontalJustification = HorizontalAlignment.Center;
            valueLabel.UIStyleVariant = 0;

            // Source is this control's spinner property, and the target is the label's text.
            labelBinding = new DataBinding(valueLabel, "UITextBlockText", this, PropertyNameIntSpinnerValue, systemProvider);

            // One-way, so the label text never writes back; typed edits arrive through the
            // keyboard handler instead.
            labelBinding.BindMode = BindingMode.OneWay;
            labelBinding.TwoWaySyncMode = TwoWayBindingSyncMode.WhenTargetChanges;


            // Turns the stored int into display text, for example 42 becomes "42".
            labelBinding.DataConverter = new CaldaTra.Engine.Binding.Converters.SourceIntTargetStringConverter();

            // Called after the mode and converter are set, so the binding is fully configured when
            // it starts.
            labelBinding.Bind();

            Button keyboardEntryButton = new Button(systemProvider);
            keyboardEntryButton.ButtonClicked += KeyboardEntryButton_ButtonClicked;
            keyboardEntryButton.UIStyleVariant = 2;
            keyboardEntryButton.AddChild(valueLabel);
            keyboardEntryButton.Width = 0.125f;
            keyboardEntryButton.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(51, 57, 65);
            panel.AddChild(keyboardEntryButton);



            Button upButton = new Button(systemProvider);
            upButton.Width = 0.14f;
            upButton.UIStyleVariant = 0;
            upButton.ButtonClicked += UpButton_ButtonClicked;
            panel.AddChild(upButton);


            SpriteImagePanel plusImagePanel = new SpriteImagePanel(plusTexture, systemProvider);
            plusImagePanel.Width = 0.7f;
            plusImagePanel.Height = 0.7f;
            plusImagePanel.X = 0.15f;
            plusImagePanel.Y = 0.15f;

            upButton.AddChild(plusImagePanel);
        }

        private void ToopTipButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button toolTipBtn = (Button)sender;

            // An exact type comparison, so a subclass of EditableIntPropertyModel in the data
            // context does not match and the click does nothing.
            if (toolTipBtn.DataContext.GetType() == typeof(EditableIntPropertyModel))
            {
                // The cast goes to the base model type, which is enough to read the tooltip text.
                EditablePropertyModel fprop = (EditablePropertyModel)toolTipBtn.DataContext;

                GenericPopupWindow window = new GenericPopupWindow(fprop.PropertyToolTip, "avery", this.systemProvider);

                this.ScreenManager.Ref.TransitionToNewScreenForControl(window);
            }
        }
        private void KeyboardEntryButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            // The result of the async input is not awaited, so exceptions thrown inside it are not
            // seen by the click handler.
            renameScene(IntSpinnerValue.ToString() ?? "");
        }

        /// <summary>
        /// Forwards to the async handler and drops the returned task, so the click handler returns
        /// before the keyboard closes.
        /// </summary>
        private void renameScene(string sceneName)
        {
            HandleRenameGame(sceneName);
        }

        private async Task HandleRenameGame(string currentNumber)
        {
            IScreenKeyboardSystem keyboardSystem = systemProvider.GetSystem<IScreenKeyboardSystem>();
            // Waits until the keyboard closes; if the input was not successful, the value is left
            // as it was.
            var result = await keyboardSystem.ShowScreenKeyboard("Enter a number", "Enter a number", currentNumber, ScreenInputType.Number);
            if (result.WasSuccess)
            {
                int number;
                // int.TryParse rejects decimals and values outside int's range, and both cases
                // show the popup.
                if (int.TryParse(result.Result, out number))
                {
                    // Stored as typed, so entering 5000 keeps 5000 even with the default limit of
                    // 1000.
                    IntSpinnerValue = number;
                }
                else
                {
                    // Shown only when the keyboard returned successfully but its text did not
                    // parse.
                    GenericPopupWindow window = new GenericPopupWindow("That's not a number you silly goose.", systemProvider);
                    this.ScreenManager.Ref.TransitionToNewScreenForControl(window);
                }
            }
        }

        private void UpButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // The check runs before the step, so the value can pass the limit. With max 1000, tick
            // 3 and a value of 999, the result is 1002. The down button works the same way.
            if (IntSpinnerValue < MaxValue)
            {
                // Writes through the property setter, so each click also refreshes the bound
                // label.
                IntSpinnerValue += TickCount;
            }
        }

        private void DownButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            if (IntSpinnerValue > MinValue)
            {
                // With min -1000, tick 5 and a value of -998, one click gives -1003, and later
                // clicks are ignored.
                IntSpinnerValue -= TickCount;
            }
        }



        public override void InitializeProperties()
        {
            // The base properties are set up first, then this control's two properties are added.
            base.InitializeProperties();
            // The value starts at 0 and the tick at 1. These must exist before the accessors are
            // used.
            IntSpinnerValueMetadata = CreateProperty<int>(PropertyNameIntSpinnerValue, "category", "description", true, 0);
            IntSpinnerValueProperty = GetProperty<int>(IntSpinnerValueMetadata, false);

            // The tick property has default 1, so the buttons change the value by one until
            // TickCount is set.
            TickCountMetadata = CreateProperty<int>(PropertyNameTickCount, "category", "description", true, 1);
            TickCountProperty = GetProperty<int>(TickCountMetadata, false);
        }
    }
}
