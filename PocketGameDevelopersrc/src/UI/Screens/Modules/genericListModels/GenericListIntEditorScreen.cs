/*
 * Shows a labelled integer spinner as one row: label, minus button, value text and plus button.
 * The value and its step are engine properties registered in InitializeProperties with defaults 0
 * and 1, and the public accessors go through those Property objects. Plus adds TickCount and minus
 * subtracts it, and a one-way binding converts the stored int to text so each change appears in
 * the value box. The label text comes from PropertyFriendlyName on the data context.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.Modules.genericListModels
{
    public class GenericListIntEditorScreen : UIControl
    {
        /// <summary>
        /// Name the value is registered under; labelBinding also uses it as its source path.
        /// </summary>
        public const string PropertyNameIntSpinnerValue = "GenericIntEditorPanel_SpinnerValue";
        public int IntSpinnerValue
        {
            get { return IntSpinnerValueProperty.Value; }
            set { IntSpinnerValueProperty.Value = value; }
        }
        /// <summary>
        /// Null until InitializeProperties runs, so IntSpinnerValue cannot be read or set before
        /// then.
        /// </summary>
        PropertyMetadata<int> IntSpinnerValueMetadata;
        Property<int> IntSpinnerValueProperty;

        /// <summary>
        /// Step applied on each button click; its registered default is 1.
        /// </summary>
        public const string PropertyNameTickCount = "GenericIntEditorTickCount";
        public int TickCount
        {
            get { return TickCountProperty.Value; }
            set { TickCountProperty.Value = value; }
        }
        PropertyMetadata<int> TickCountMetadata;
        Property<int> TickCountProperty;

        /// <summary>
        /// One-way binding that copies the spinner value into the value TextBlock.
        /// </summary>
        DataBinding labelBinding;

        public GenericListIntEditorScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            var assetSystem = systemProvider.GetSystem<IAssetCacheSystem>();

            var root = new StackPanel(systemProvider)
            {
                Width = 1f,
                Height = 1,
                StackSpacing = 0.01f,
                Y = 0,
                UIStyleVariant = 2,
            };
            AddChild(root);

            //label
            var label = new TextBlock(systemProvider)
            {
                Width = 0.6f,
            };
            // The label's text comes from PropertyFriendlyName on the data context.
            label.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));
            label.UIStyleVariant = 0;
            label.TextVerticalJustfication = VerticalAlignment.middle;
            root.AddChild(label);

            //down button
            var downButton = new Button(systemProvider)
            {
                Width = 0.14f,
                UIStyleVariant = 0,
            };
            // Wired straight to the C# event rather than through a named event binding.
            downButton.ButtonClicked += DownButton_ButtonClicked;
            root.AddChild(downButton);

                //icons
                var plusImage = assetSystem.LoadAssetBySpecialName<SpriteImage>("icon_plus");
                var minusImage = assetSystem.LoadAssetBySpecialName<SpriteImage>("icon_minus");
                
                // A 0.7 size at a 0.15 offset centres the icon in its button, since 0.15 + 0.7 +
                // 0.15 = 1.
                var downIcon = new SpriteImagePanel(minusImage, systemProvider)
                {
                    Width = 0.7f,
                    Height = 0.7f,
                    X = 0.15f,
                    Y = 0.15f,
                    ImageColor = new Color(20, 60, 86)
                };
                downButton.AddChild(downIcon);

            //spinner value
            var spinnerValue = new TextBlock(systemProvider)
            {
                Width = 0.125f,
                TextVerticalJustfication = VerticalAlignment.middle,
                TextHorizontalJustification = HorizontalAlignment.right,
                UIStyleVariant = 0,
            };
            root.AddChild(spinnerValue);

            // Source is this control's spinner property, and the target is the value TextBlock's
            // text; the converter turns the int into text, so 5 shows as "5".
            labelBinding = new DataBinding(spinnerValue, "UITextBlockText", this, PropertyNameIntSpinnerValue, systemProvider)
            {
                BindMode = BindingMode.OneWay,
                TwoWaySyncMode = TwoWayBindingSyncMode.SourceToTarget,
                DataConverter = new SourceIntTargetStringConverter()
            };
            // Binding right away makes the box show the current value (0 by default) before any
            // click.
            labelBinding.Bind();

            //up button
            var upButton = new Button(systemProvider)
            {
                Width = 0.14f,
                UIStyleVariant = 0,
            };
            upButton.ButtonClicked += UpButton_ButtonClicked;
            root.AddChild(upButton);

                //icon
                var upIcon = new SpriteImagePanel(plusImage, systemProvider)
                {
                    Width = 0.7f,
                    Height = 0.7f,
                    X = 0.15f,
                    Y = 0.15f,
                    ImageColor = new Color(20, 60, 86)
                };
                upButton.AddChild(upIcon);
        }

        /// <summary>
        /// For example, with a value of 3 and a TickCount of 2, a click gives 5; no upper limit is
        /// applied.
        /// </summary>
        private void UpButton_ButtonClicked(object? sender, ScreenLocationClickedArgs e)
        {
            IntSpinnerValue += TickCount;
        }

        /// <summary>
        /// No lower limit is applied, so with the default step of 1, a click at 0 gives -1.
        /// </summary>
        private void DownButton_ButtonClicked(object? sender, ScreenLocationClickedArgs e)
        {
            IntSpinnerValue -= TickCount;
        }

        /// <summary>
        /// The base properties are set up first. Then both ints are registered, with defaults of 0
        /// for the value and 1 for the step, and their Property objects are kept for the accessors
        /// above.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            IntSpinnerValueMetadata = CreateProperty<int>(PropertyNameIntSpinnerValue, "category", "description", true, 0);
            IntSpinnerValueProperty = GetProperty(IntSpinnerValueMetadata, false);  //this adds it to the store - this is basically just a property store

            TickCountMetadata = CreateProperty<int>(PropertyNameTickCount, "category", "description", true, 1);
            TickCountProperty = GetProperty(TickCountMetadata, false);  //this adds it to the store - this is basically just a property store
        }
    }
}
