/*
 * Shows a graph whose items come from the NodesAndEdges binding, with its width bound to
 * UISpaceWidth. For each item, the template selector builds a node widget or an edge widget,
 * depending on the item's view-model type.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.UI.Widgets.Containers
{
    public class GraphPanelWidget<T, U> : UIControl
    {
        public GraphPanelWidget(ISystemProvider systemProvider) : base(systemProvider)
        {
            AddBinding(new DataBinding(PropertyNameItemsSource, "NodesAndEdges", systemProvider));

            WidthType = DimensionType.Absolute;
            HeightType = DimensionType.Auto;

            AddBinding(new DataBinding(PropertyNameWidth, "UISpaceWidth", systemProvider));
            AddBinding(new DataBinding(PropertyNameHeight, "UISpaceHeight", systemProvider));

            ItemsSourceTemplate = new GraphPanelDefaultNodeEdgeTemplateSelector<T, U>(systemProvider);
        }
    }

    public class GraphPanelDefaultNodeEdgeTemplateSelector<T, U> : IUITemplateSelector
    {
        private ISystemProvider systemProvider;
        public GraphPanelDefaultNodeEdgeTemplateSelector(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
        }

        /// <summary>
        /// Returns a node widget for a GraphPanelNodeVM&lt;T, U&gt;, or an edge widget for a
        /// GraphPanelEdgeVM&lt;T, U&gt;, using the same type arguments.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            GraphPanelNodeVM<T,U> gpn = dataContext as GraphPanelNodeVM<T, U>;

            if (gpn != null)
                return new GraphPanelNodeWidget(systemProvider);

            GraphPanelEdgeVM<T, U> gpe = dataContext as GraphPanelEdgeVM<T, U>;

            if (gpe != null)
                return new GraphPanelEdgeWidget<T, U>(systemProvider);

            // Any other data type, including null, throws NotSupportedException.
            throw new System.NotSupportedException("YA DUN GOOFED SON");
        }
    }
}
