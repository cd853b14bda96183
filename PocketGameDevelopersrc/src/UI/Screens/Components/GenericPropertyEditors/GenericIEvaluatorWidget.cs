/*
 * Shows a nested set of evaluator editors. The widget binds its child list to the data context's
 * ChildEvaluators and serves as its own template selector, so each child gets a control chosen by
 * the child's data type. ConstructCorrectPanelForData matches each known editor data type to its
 * editor control. Any other object gets a new GenericIEvaluatorWidget, which in turn lists that
 * object's ChildEvaluators, so nesting continues to any depth.
 */
using Microsoft.Xna.Framework;
using CaldaTra.UI;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.UI.Widgets;
using CaldaTra.Engine;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
    public class GenericIEvaluatorWidget : UIControl, IUITemplateSelector
    {

        public GenericIEvaluatorWidget(ISystemProvider systemProvider) : base(systemProvider)
        {
            UIControl childrenItem = new UIControl(systemProvider);
            childrenItem.AddBinding(new DataBinding("ItemsSource", "ChildEvaluators", systemProvider));
            childrenItem.ItemsSourceTemplate = this;
            AddChild(childrenItem);
        }

        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            // The parent argument is not used; the new control is built with this widget's own
            // system provider.
            return ConstructCorrectPanelForData(dataContext, this.systemProvider);
        }

        public static UIControl ConstructCorrectPanelForData(object dataContext, ISystemProvider systemProvider)
        {
            if (dataContext is GenericFloatEditorVM)
            {
                return new GenericFloatEditor(systemProvider);
            }
            else if (dataContext is GenericVector2EditorVM)
            {
                return new GenericVector2Editor(systemProvider);
            }
            else if (dataContext is DirectionAnimationSelectionVM)
            {
                return new DirectionAnimationSelectionEditor(systemProvider);
            }
             else if (dataContext is EntitySelectionEditorVM)
            {
                return new EntitySelectionEditor(systemProvider);
            }
            else if (dataContext is EntityTagSelectionEditorVM)
            {
                return new EntityTagSelectionEditor(systemProvider);
            }
            else
            {
                // Unknown data types fall back to this widget, which expects a ChildEvaluators
                // collection on that data.
                return new GenericIEvaluatorWidget(systemProvider);
            }
        }
    }
}
