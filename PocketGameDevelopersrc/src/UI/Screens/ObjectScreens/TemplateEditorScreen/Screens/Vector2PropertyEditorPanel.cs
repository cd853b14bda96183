/*
 * Edits a direction vector property as a row with two buttons. The tooltip button shows the
 * property's friendly name and opens its tooltip. The change button's label shows the current
 * vector, turned into text by a converter. Each click on the change button moves the direction one
 * step through a fixed cycle of four unit vectors. The direction is a registered property whose
 * name matches the binding TemplatePropertyListScreen attaches to the model's Direction.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class Vector2PropertyEditorPanel : UIControl
    {
        public enum CurrentDirection
        {
            up,
            down,
            left,
            right
        }
        public const string PropertyNameEditorDirection = "Vector2EditorPanel_currentDirection";
        private PropertyMetadata<Vector2> DirectionValueMetadata;
        private Property<Vector2> DirectionValueProperty;
        /// <summary>
        /// Kept as a field so the label binding stays reachable after the constructor ends.
        /// </summary>
        DataBinding labelBinding;
        public Vector2 DirectionValue { get { return DirectionValueProperty.Value; } set { DirectionValueProperty.Value = value; } }

        public Vector2PropertyEditorPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            var assetSystem = systemProvider.GetSystem<IAssetCacheSystem>();

            var stackPanel = new StackPanel(systemProvider);
            stackPanel.Width = 1;
            stackPanel.Height = 1;
            stackPanel.X = 0.01f;
            stackPanel.Y = 0f;
            this.AddChild(stackPanel);
            stackPanel.Direction = StackPanelDirection.Horizontal;


            TextBlock textBlock = new TextBlock(systemProvider);
            textBlock.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));
            textBlock.UIStyleVariant = 0;
            textBlock.TextVerticalJustfication = VerticalAlignment.Middle;


           

            var changeButton = new Button(systemProvider);
            changeButton.UIStyleVariant = 3;
            
            changeButton.ButtonClicked += ChangeButton_ButtonClicked;


            var tbb1 = new TextBlock(systemProvider);
            tbb1.UIStyleVariant = 0;
            tbb1.TextVerticalJustfication = VerticalAlignment.Middle;
            tbb1.TextHorizontalJustification = HorizontalAlignment.Middle;
            
            // Binds the change button's label to this panel's own direction property, with this
            // panel as the named source.
            this.labelBinding = new DataBinding(tbb1, "UITextBlockText", this, PropertyNameEditorDirection, systemProvider);
            this.labelBinding.BindMode = BindingMode.TargetToSourceOnly;
            this.labelBinding.TwoWaySyncMode = TwoWayBindingSyncMode.SourceToTarget;
            // Converts the Vector2 source into the string the text block shows.
            this.labelBinding.DataConverter = new SourceVector2TargetStringConverter();
            this.labelBinding.Bind();

            changeButton.AddChild(tbb1);


            var tooltipButton = new Button(systemProvider);
            tooltipButton.ButtonClicked += ToopTipButton_ButtonClicked;

            tooltipButton.Width = 0.6f;
            tooltipButton.AddChild(textBlock);


            stackPanel.AddChild(tooltipButton);
            stackPanel.AddChild(changeButton);
            changeButton.Width = 0.3f;


        }

        private void ToopTipButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var btn = (Button)sender;

            // The data context's PropertyToolTip supplies the popup's text.
            var cast = (EditablePropertyModel)btn.DataContext;
            var screen = new PocketGameDeveloper.src.UI.Screens.Modules.GenericPopupWindow(cast.PropertyToolTip, "morgan", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(screen);
        }

        private void ChangeButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Each click advances one step: (0,1) to (0,-1), then (1,0), then (-1,0), and back to
            // (0,1). Each branch returns, because otherwise a value just set would match the next
            // check and the chain would run back to (0,1). A value outside the four, such as
            // (0.5,0), matches nothing and stays unchanged.
            if(DirectionValue == new Vector2(0,1))
            {
                DirectionValue = new Vector2(0, -1);
                return;
            }
            if (DirectionValue == new Vector2(0, -1))
            {
                DirectionValue = new Vector2(1, 0);
                return;
            }
            if (DirectionValue == new Vector2(1, 0))
            {
                DirectionValue = new Vector2(-1, 0);
                return;
            }
            if (DirectionValue == new Vector2(-1, 0))
            {
                DirectionValue = new Vector2(0, 1);
                return;
            }

        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // The default of (0,1) is the first value in the click cycle.
            DirectionValueMetadata = CreateProperty(PropertyNameEditorDirection, "category", "description", true, string.Empty, new Vector2(0,1));
            DirectionValueProperty = GetProperty<Vector2>(DirectionValueMetadata);
        }
    }
}
