/*
 * Holds the view-model for one directed graph edge. It turns the MSAGL-routed edge geometry into a
 * small arrow-shaped selection handle, placed in fractions of the whole graph's bounds. The parent
 * GraphPanelVM builds it in AddEdge, runs the layout, then calls UpdateFromLayout. That method
 * converts the curve end and the target arrowhead tip to top-left-based fractions, then sizes and
 * positions the handle from them. Each Widget* setter raises a property change so bound widgets
 * move, and clicks on the handle go back to the parent through EditTransition.
 */
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Core.Routing;
using Microsoft.Msagl.Layout.Layered;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using System.Linq;

namespace CaldaTra.UI.Widgets.Containers
{
    public class GraphPanelEdgeVM<T, U> : BasePropertyChangeNotifier
    {
        /// <summary>
        /// Endpoint node VMs; the parent's retargetEdge replaces To when the edge is moved to
        /// another node.
        /// </summary>
        public GraphPanelNodeVM<T,U> From { get; set; }
        public GraphPanelNodeVM<T, U> To { get; set; }
        /// <summary>
        /// Key under which the parent stores this edge in its edge dictionaries, so it stays fixed
        /// after construction.
        /// </summary>
        public U EdgeValue { get; private set; }
        Edge geoEdge;
        public Edge GeoEdge
        {
            get { return geoEdge; }
            set { geoEdge = value; NotifyPropertyChange("GeoEdge"); }
        }

        GeometryGraph geoGraph;
        public GeometryGraph GeoGraph
        {
            get { return geoGraph; }
            set { geoGraph = value; NotifyPropertyChange("GeoGraph"); }
        }

        float x;
        public float WidgetX
        {
            get { return x; }
            set { x = value; NotifyPropertyChange("WidgetX"); }
        }

        float y;
        public float WidgetY
        {
            get { return y; }
            set { y = value; NotifyPropertyChange("WidgetY"); }
        }

        float width;
        public float WidgetWidth
        {
            get { return width; }
            set { width = value; NotifyPropertyChange("WidgetWidth"); }
        }

        float height;
        public float WidgetHeight
        {
            get { return height; }
            set { height = value; NotifyPropertyChange("WidgetHeight"); }
        }

        private ObjectHandle<SpriteImage> nodeImage;

        public ObjectHandle<SpriteImage> NodeImage
        {
            get { return nodeImage; }
            set
            {
                nodeImage = value;
                NotifyPropertyChange("NodeImage");
            }
        }

        GraphPanelVM<T, U> parentVM
            ;
        ISystemProvider systemProvider;

        /// <summary>
        /// Only the icon is loaded here, through the asset cache by special name; the edge geometry
        /// is first read in UpdateFromLayout, after the parent has run a layout.
        /// </summary>
        public GraphPanelEdgeVM(U edgeValue, string iconName, Edge geoEdge, GeometryGraph graph, GraphPanelNodeVM<T, U> from, GraphPanelNodeVM<T, U> to, GraphPanelVM<T, U> parentVM, ISystemProvider systemProvider)
        {
            this.EdgeValue = edgeValue;
            this.GeoEdge = geoEdge;
            this.geoGraph = graph;

            this.From = from;
            this.To = to;
            
            this.parentVM = parentVM;

            this.systemProvider = systemProvider;

            this.NodeImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(iconName);
        }

        /// <summary>
        /// Ignores the click arguments and hands the sender to the parent, which raises
        /// edgeSelectionEvent with it.
        /// </summary>
        public void EditTransition(object sender, ScreenLocationClickedArgs e)
        {
            parentVM.SelectEdge(sender);
        }

        /// <summary>
        /// Needs a finished layout, so that both the curve and the target arrowhead set in AddEdge
        /// have positions. The handle's height is the distance from curve end to arrow tip, and its
        /// width is three quarters of that: a distance of 0.04 gives 0.03 wide by 0.04 high.
        /// </summary>
        public void UpdateFromLayout()
        {
            //end of line in percentage
            //selHandlePos = arrow position in percentage, pointing at arrows tip.
            Vector2 endofline = GetPercFromGraphPoint(geoEdge.Curve.End, geoGraph);
            Vector2 tipofArrow = GetPercFromGraphPoint(geoEdge.EdgeGeometry.TargetArrowhead.TipPosition, GeoGraph);

            //okay so now our selection handle is an arrow pointing at the tip of the edge
            float len = (tipofArrow - endofline).Length();
            
            float widthOfArrowhead = len * 0.75f;

            Vector2 finalPos = calculateArrowOffset(endofline, tipofArrow, widthOfArrowhead);
            
            WidgetWidth = widthOfArrowhead;
            WidgetHeight = len;
            WidgetX = finalPos.X;
            WidgetY = finalPos.Y;
        }

        /// <summary>
        /// Picks the handle's top-left corner according to the direction in which the rectilinear
        /// edge enters its target. A leftward arrow with line end (0.5, 0.3), tip (0.46, 0.3) and
        /// width 0.03 takes the first branch and gives (0.46, 0.285), which centers the handle
        /// vertically on the tip. When both points coincide, the line end is returned unchanged.
        /// </summary>
        private Vector2 calculateArrowOffset(Vector2 endofline, Vector2 tipofArrow, float arrowheadWidth)
        {
            //the arrows are still 90 degrees.
            //so if end of line x is > tip of arrow x, then x = borderpos.x and y = borderpos.y - (arrowwidth / 2.0f)
            if (endofline.X > tipofArrow.X)
            {
                return new Vector2(tipofArrow.X, tipofArrow.Y - arrowheadWidth / 2.0f);
            }
            else if (endofline.X < tipofArrow.X)
            {
                return new Vector2(endofline.X, tipofArrow.Y - arrowheadWidth / 2.0f);
            }
            else if (endofline.Y > tipofArrow.Y)
            {
                return new Vector2(endofline.X - (arrowheadWidth / 2.0f), tipofArrow.Y);
            }
            else if (endofline.Y < tipofArrow.Y)
            {
                return new Vector2(endofline.X - (arrowheadWidth / 2.0f), endofline.Y);
            }
            else
            {
                return new Vector2(endofline.X, endofline.Y);
            }
        }

        /// <summary>
        /// Maps a graph-space point to a fraction of the graph's bounding box. With Left 0, Bottom
        /// 0, Width 200 and Height 100, the point (50, 25) gives 0.25 and 0.25, and the flip turns
        /// y into 0.75.
        /// </summary>
        private Vector2 GetPercFromGraphPoint(Microsoft.Msagl.Core.Geometry.Point a, GeometryGraph graph)
        {
            float x = (float)((a.X - graph.Left) / graph.Width);
            float y = (float)((a.Y - graph.Bottom) / graph.Height);

            y = 1.0f - y; //invert because bottom = 0, but 0 is top

            return new Vector2(x, y);
        }
    }
}
