/*
 * Holds the view-model for one graph node: its display name, its icon, its selection and initial
 * flags, and a position and size given as fractions of the whole laid-out graph. The parent
 * GraphPanelVM creates it around a rectangular MSAGL node and calls UpdateFromLayout after every
 * layout, which turns the node's center and size into a top-left rectangle. Input handlers bound
 * by the node widget claim the press and the click, and a click reports this VM and the clicked
 * control to the parent's SelectNode. Every property setter raises a change notification, so bound
 * widgets update on each assignment.
 */
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace CaldaTra.UI.Widgets.Containers
{
    public class GraphPanelNodeVM<T, U> : BasePropertyChangeNotifier
    {
        private string nodeName;
        private bool isSelected;
        private bool isInitial;

        private float x;
        private float y;
        private float width;
        private float height;

        private ObjectHandle<SpriteImage> nodeImage;

        /// <summary>
        /// The parent is kept for the SelectNode callback, and the system provider for the timeline
        /// service used in AnimateGoButton.
        /// </summary>
        GraphPanelVM<T, U> ParentVM;
        ISystemProvider systemProvider;

        public string NodeName
        {
            get { return nodeName; }
            set { nodeName = value; NotifyPropertyChange("NodeName"); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; NotifyPropertyChange("IsSelected"); }
        }

        public bool IsInitial
        {
            get { return isInitial; }
            set { isInitial = value; NotifyPropertyChange("IsInitial"); }
        }

        public float WidgetX
        {
            get { return x; }
            set { x = value; NotifyPropertyChange("WidgetX"); }
        }

        public float WidgetY
        {
            get { return y; }
            set { y = value; NotifyPropertyChange("WidgetY"); }
        }

        public float WidgetWidth
        {
            get { return width; }
            set { width = value; NotifyPropertyChange("WidgetWidth"); }
        }

        public float WidgetHeight
        {
            get { return height; }
            set { height = value; NotifyPropertyChange("WidgetHeight"); }
        }

        public ObjectHandle<SpriteImage> NodeImage
        {
            get { return nodeImage; }
            set
            {
                nodeImage = value;
                NotifyPropertyChange("NodeImage");
            }
        }

        /// <summary>
        /// Key in the parent's node dictionaries; GeoGraphNode and Graph are the MSAGL node and
        /// graph that UpdateFromLayout reads.
        /// </summary>
        public T NodeValue { get; set; }
        public Microsoft.Msagl.Core.Layout.Node GeoGraphNode { get; set; }
        public GeometryGraph Graph { get; set; }

        public GraphPanelNodeVM(T nodeValue, string nodeName, string iconName, Microsoft.Msagl.Core.Layout.Node geoGraphNode, GeometryGraph graph, GraphPanelVM<T,U> parentVM, ISystemProvider systemProvider)
        {
            this.ParentVM = parentVM;
            this.NodeValue = nodeValue;

            this.NodeImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(iconName);

            this.NodeName = nodeName;
            this.systemProvider = systemProvider;

            GeoGraphNode = geoGraphNode;
            Graph = graph;
        }

        /// <summary>
        /// Divides by the graph's width and height, so the result means something only after a
        /// layout has given the graph an extent. Example: a graph with Left 0 and Bottom 0, 200 by
        /// 100, and a 50 by 20 node centered at (100, 50) give width 0.25 and height 0.2. X is then
        /// 0.5 - 0.125 = 0.375, and Y is 1 - 0.5 - 0.1 = 0.4.
        /// </summary>
        public void UpdateFromLayout()
        {
            float graphWidth = (float)Graph.Width;
            float graphHeight = (float)Graph.Height;
            float left = (float)Graph.Left;
            float bottom = (float)Graph.Bottom;

            //set width and height
            WidgetWidth = (float)(GeoGraphNode.Width / graphWidth);
            WidgetHeight = (float)(GeoGraphNode.Height / graphHeight);

            WidgetX = (float)((GeoGraphNode.Center.X - left) / graphWidth) - (WidgetWidth / 2.0f);
            WidgetY = (float)((GeoGraphNode.Center.Y - bottom) / graphHeight);
            WidgetY = 1.0f - WidgetY; //invert it
            WidgetY -= (WidgetHeight / 2.0f); //get back into top left corner schema
        }

        /// <summary>
        /// Only claims the press so that no other control handles it as well; it does nothing else.
        /// </summary>
        public void ButtonPress(object sender, ScreenLocationPressedArgs e)
        {
            if (e.InputSystem.Handled) return;

            e.InputSystem.Handled = true;
        }

        /// <summary>
        /// The Handled check keeps a click already taken by another control from changing the
        /// selection. The sender is the widget, which SelectNode casts to UIControl and decorates.
        /// </summary>
        public void ButtonClick(object sender, ScreenLocationClickedArgs e)
        {
            if (e.InputSystem.Handled) return;

            e.InputSystem.Handled = true;

            //pass ourself and the sender
            ParentVM.SelectNode(this, sender);
        }

        /// <summary>
        /// Over 0.3 seconds with bounce easing, moves the control's render offset from 0 to -0.075
        /// on x and y and scales it from 0.75 to 1.15; the third axis gets a zero-length linear
        /// track. Each timeline is registered with the TimelineService before it is reset and
        /// played.
        /// </summary>
        public void AnimateGoButton(UIControl b)
        {
            ITimeline pointScale = new PropertyAnimator<Vector3>(b.UIRenderTransform.GetProperty<Vector3>("RenderTransformPositionOffset", false), new Vector3Animator(new FloatAnimator(EasingFunctionTypes.BounceEaseOut, 0.00f, -0.075f, 0.3f), new FloatAnimator(EasingFunctionTypes.BounceEaseOut, 0.00f, -0.075f, 0.3f), new FloatAnimator(EasingFunctionTypes.Linear, 0.00f, 0f, 0.0f), 0.3f));
            systemProvider.GetSystem<IServiceManagerSystem>().GetService<TimelineService>().Register(pointScale);
            pointScale.Reset();
            pointScale.Play();

            ITimeline scale = new PropertyAnimator<Vector3>(b.UIRenderTransform.GetProperty<Vector3>("RenderTransformScale", false), new Vector3Animator(new FloatAnimator(EasingFunctionTypes.BounceEaseOut, 0.75f, 1.15f, 0.3f), new FloatAnimator(EasingFunctionTypes.BounceEaseOut, 0.75f, 1.15f, 0.3f), new FloatAnimator(EasingFunctionTypes.Linear, 0.00f, 0f, 0.0f), 0.3f));
            systemProvider.GetSystem<IServiceManagerSystem>().GetService<TimelineService>().Register(scale);
            scale.Reset();
            scale.Play();
        }
    }
}
