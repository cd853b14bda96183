/*
 * A fixed-height property row for IndividualPropertyVMV2. The left half shows the text bound to
 * NodeName, and the right half is a container whose items come from OnlyEverOneEvaluator. The
 * panel is itself the container's item template, so each evaluator view model in that list becomes
 * a widget through GenericIEvaluatorWidget.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2.PropertyPanelV2
{
    public class PropertyEvaluatorPanelV2 : UIControl, IUITemplateSelector
    {
        public PropertyEvaluatorPanelV2(ISystemProvider systemProvider) : base(systemProvider)
        {
            this.Height = 0.275f;

            var backingControl = new UIControl(systemProvider);
            backingControl.UIStyleVariant = 5;
            backingControl.Height = 1f;
            backingControl.Padding = new Vector4(0.01f);

            var textBlock = new TextBlock(systemProvider);
            textBlock.Width = 0.5f;
            textBlock.X = 0.025f;
            textBlock.TextVerticalJustfication = VerticalAlignment.Top;

            textBlock.AddBinding(new DataBinding("UITextBlockText", "NodeName", systemProvider));

            var panelCont = new UIControl(systemProvider);
            panelCont.AddBinding(new DataBinding("ItemsSource", "OnlyEverOneEvaluator", systemProvider));
            // Setting this panel as the template routes every item of OnlyEverOneEvaluator through
            // ConstructForData below.
            panelCont.ItemsSourceTemplate = this;
            panelCont.Width = 0.5f;
            panelCont.X = 0.5f;

            backingControl.AddChild(textBlock);
            backingControl.AddChild(panelCont);

            this.AddChild(backingControl);
        }

        /// <summary>
        /// The parent control is not used. The widget type is picked only from the item's data.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            return GenericIEvaluatorWidget.ConstructCorrectPanelForData(dataContext, systemProvider);
        }
    }
}
