/*
 * Shows an execution graph as a panel whose items are nodes and edges taken from a bound
 * NodesAndEdges collection, and a template selector turns each item into a widget.
 * ExecutionGraphPanelVM creates ExecutionGraphPanelNodeVM instances, which convert a laid-out
 * geometry node into fractional position and size values. ExecutionGraphPanelNodeWidget binds to
 * those values, to the selection and initial state, and to an image and a name.
 */
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Core.Geometry.Curves;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using Microsoft.Msagl.Miscellaneous;
using CaldaTra.Engine;
using Color = Microsoft.Xna.Framework.Color;

namespace CaldaTra.UI.Widgets.Containers.ExecutionGraphWidget
{
    public class ExecutionGraphPanelWidget<T,U> : UIControl
    {

        public ExecutionGraphPanelWidget(ISystemProvider systemProvider) : base(systemProvider)
        {
            UIStyleVariant = 1;
            var textItem = new TextBlock(systemProvider);
            textItem.Text = "heeloo";
            AddChild(textItem);

            // The panel's items come from NodesAndEdges, and its width and height follow
            // UISpaceWidth and UISpaceHeight on the data context.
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
        /// Chooses the widget by the data's runtime type: node view models get a
        /// GraphPanelNodeWidget and edge view models get a GraphPanelEdgeWidget. Anything else,
        /// including null, fails both checks and throws NotSupportedException.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            var asNode = dataContext as GraphPanelNodeVM<T, U>;
            if(asNode != null)
            {
                return new GraphPanelNodeWidget(systemProvider);
            }
            var asEdge = dataContext as GraphPanelEdgeVM<T, U>;
            if(asEdge != null)
            {
                return new GraphPanelEdgeWidget<T, U>(systemProvider);
            }
            throw new NotSupportedException("YA DUN GOOFED SON");
        }
    }

    /// <summary>
    /// A node view model whose widget values are fractions of the whole graph's bounds.
    /// </summary>
    public class ExecutionGraphPanelNodeVM<T, U> : GraphPanelNodeVM<T,U>
    {
        private ISystemProvider systemProvider;
        public ExecutionGraphPanelNodeVM(T nodeValue, string nodeName, Node geoGraphNode, GeometryGraph graph,
            GraphPanelVM<T,U> parentVM, ISystemProvider systemProvider)
            : base(nodeValue, nodeName, "", geoGraphNode, graph, parentVM, systemProvider)
        {
            NodeName = nodeName;
            this.systemProvider = systemProvider;
            GeoGraphNode = geoGraphNode;
            Graph = graph;
        }

        /// <summary>
        /// Turns the node's layout geometry into fractions of the graph, from 0 to 1. Take a graph
        /// with Left 0, Bottom 0, Width 200 and Height 100, and a node centred at (50, 25) sized 40
        /// by 20. Width and height become 0.2 and 0.2, and X becomes 0.25 - 0.1 = 0.15. Y goes from
        /// 0.25, is flipped to 0.75, and ends at 0.65. X and Y end up as the node's left and top
        /// edges. A graph with zero width or height gives non-finite values.
        /// </summary>
        public void UpdateFromLayout()
        {
            float uiWidth = (float)Graph.Width;
            float uiHeight = (float)Graph.Height;
            float uiLeft = (float)Graph.Left;
            float uiBottom = (float)Graph.Bottom;

            WidgetWidth = (float)((GeoGraphNode.Width) / uiWidth);
            WidgetHeight = (float)((GeoGraphNode.Height) / uiHeight);

            WidgetX = (float)((GeoGraphNode.Center.X - uiLeft) / uiWidth) - (WidgetWidth / 2f);
            WidgetY = (float)((GeoGraphNode.Center.Y - uiBottom) / uiHeight);
            // The graph's Y grows upward from Bottom, so it is flipped to measure from the top
            // before half the height is subtracted.
            WidgetY = 1f - WidgetY;
            WidgetY -= (WidgetHeight / 2f);
        }
    }

    public class ExecutionGraphPanelNodeWidget : Button
    {
        public ExecutionGraphPanelNodeWidget(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Position and size are bound to the fractions that UpdateFromLayout computes.
            AddBinding(new DataBinding(PropertyNameX, "WidgetX", systemProvider));
            AddBinding(new DataBinding(PropertyNameY, "WidgetY", systemProvider));
            AddBinding(new DataBinding(PropertyNameWidth, "WidgetWidth", systemProvider));
            AddBinding(new DataBinding(PropertyNameHeight, "WidgetHeight", systemProvider));

            // IsSelected switches the style variant between 5 and 2, and IsInitial picks one of
            // two background colours.
            var getStyle = new DataBinding(PropertyNameUIStyleVariant, "IsSelected", systemProvider);
            getStyle.DataConverter = new BoolToIntConverter(5, 2);
            AddBinding(getStyle);

            var backColor = new DataBinding(PropertyNameBackgroundSkinColor, "IsInitial", systemProvider);
            backColor.DataConverter = new BoolToColorConverter(new Color(39, 174, 96), new Color(41, 128, 185));
            AddBinding(backColor);

            AddEventBinding(new CaldaTra.Engine.Binding.SimpleEventBinding("ButtonPress", "ButtonPressed", systemProvider));
            AddEventBinding(new CaldaTra.Engine.Binding.SimpleEventBinding("ButtonClick", "ButtonClicked", systemProvider));

            // A small image takes 15% of the width at the right edge, with its height given
            // relative to the width.
            var newImageWidget = new SpriteImagePanel(systemProvider);
            newImageWidget.Width = .15f;
            newImageWidget.HorizontalAlignment = CaldaTra.UI.HorizontalAlignment.Right;
            newImageWidget.HeightType = DimensionType.RelativeToWidth;
            newImageWidget.Height = .15f;


            newImageWidget.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "NodeImage", systemProvider));
            AddChild(newImageWidget);

            // The node name wraps within 90% of the width, inset 5% from the left.
            var newText = new TextBlock(systemProvider);
            newText.AllowWordWrap = true;
            newText.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
            newText.Width = .9f;
            newText.X = .05f;
            newText.AddBinding(new DataBinding("UITextBlockText", "NodeName", systemProvider));
            AddChild(newText);
        }
    }



    public class ExecutionGraphPanelVM<T, U> : GraphPanelVM<T,U>
    {
        private ISystemProvider systemProvider;
        public ExecutionGraphPanelVM(float graphToUIScale, ISystemProvider systemProvider) : base(graphToUIScale, systemProvider)
        {
            this.systemProvider = systemProvider;
        }

        /// <summary>
        /// Builds the execution-specific node view model against this panel's GeoGraph; the
        /// iconName argument is not passed on.
        /// </summary>
        public override GraphPanelNodeVM<T, U> CreateNodeVM(T nodeValue, string nodeName, string iconName, Node newGraphNode)
        {
            ExecutionGraphPanelNodeVM<T,U> nodeVM = new ExecutionGraphPanelNodeVM<T, U>(nodeValue, nodeName, newGraphNode, GeoGraph,
                this, systemProvider);
            return nodeVM;
        }
    }
}
