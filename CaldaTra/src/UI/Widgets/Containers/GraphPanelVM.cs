/*
 * Keeps an MSAGL geometry graph together with node and edge view-models for a panel that displays
 * the graph. Callers add, remove or retarget nodes and edges by their own values of type T and U,
 * which four dictionaries map to their MSAGL objects and their VMs. After each structural change,
 * UpdateVMSToGraphResize reruns the Sugiyama layout with rectilinear edge routing, refreshes node
 * VMs before edge VMs, and sets the panel's UI size to graph size times ScaleGraphSpaceToUISpace.
 * NodesAndEdges is the bound list, with nodes first and edges after. Selecting a node flags it,
 * raises selectionChangedEvent and attaches an animated popout to the clicked control.
 */
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout;
using Microsoft.Msagl.Layout.Layered;
using Microsoft.Msagl.Miscellaneous;
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using System;
using System.Collections.Generic;
using System.Linq;
using Edge = Microsoft.Msagl.Core.Layout.Edge;
using Node = Microsoft.Msagl.Core.Layout.Node;

namespace CaldaTra.UI.Widgets.Containers
{
    public class GraphPanelVM<T, U> : BasePropertyChangeNotifier
    {
        /// <summary>
        /// Bound collection of node and edge VMs, with the node VMs at the front and the edge VMs
        /// after them.
        /// </summary>
        private NotifyingList<object> nodesAndEdges;
        private float uiSpaceWidth;
        private float uiSpaceHeight;
        private float scaleGraphSpaceToUISpace;

        /// <summary>
        /// Lists walked by the layout refresh; they hold the same VMs as NodesAndEdges, split by
        /// kind.
        /// </summary>
        List<GraphPanelNodeVM<T, U>> allNodes;
        List<GraphPanelEdgeVM<T,U>> allEdges;

        //geograph backs this vm, as lhrest stuff doesnt do resignment well for resizing
        public NotifyingList<object> NodesAndEdges
        {
            get { return nodesAndEdges; }
            set { nodesAndEdges = value; NotifyPropertyChange("NodesAndEdges"); }
        }

        public float UISpaceWidth
        {
            get { return uiSpaceWidth; }
            set { uiSpaceWidth = value; NotifyPropertyChange("UISpaceWidth"); }
        }

        public float UISpaceHeight
        {
            get { return uiSpaceHeight; }
            set { uiSpaceHeight = value; NotifyPropertyChange("UISpaceHeight"); }
        }

        /// <summary>
        /// Setting the scale at once recomputes UISpaceWidth and UISpaceHeight from the current
        /// graph bounds.
        /// </summary>
        public float ScaleGraphSpaceToUISpace
        {
            get { return scaleGraphSpaceToUISpace; }
            set { scaleGraphSpaceToUISpace = value; RecalculateUISize(); NotifyPropertyChange("ScaleGraphSpaceToUISpace");}
        }

        private GraphPanelNodeVM<T, U> CurrentSelectedNode { get; set; } //this is used to highlight our current selection
        public GeometryGraph GeoGraph { get; set; }
        LayoutAlgorithmSettings layoutSettings;
        ISystemProvider systemProvider;
        public event EventHandler selectionChangedEvent; //this is for fsms in particular uh.
        public event EventHandler edgeSelectionEvent; //clicked an edge, usually we just try to edit it.
        Dictionary<T, Microsoft.Msagl.Core.Layout.Node> nodeValueToGeoNode;
        Dictionary<T, GraphPanelNodeVM<T,U>> nodeValueToVM;
        Dictionary<U, Edge> edgeValueToGeoEdge;
        Dictionary<U, GraphPanelEdgeVM<T,U>> edgeValueToVM;

        ILogSystem log;

        /// <summary>
        /// The node flagged IsInitial, set by AddNode or SetInitialNodeToCurrent.
        /// </summary>
        private GraphPanelNodeVM<T,U> InitialNode;

        /// <summary>
        /// Control that received the last popout, so that SelectNode can take the popout off it
        /// again.
        /// </summary>
        UIControl lastSelectedNodeControl;

        /// <summary>
        /// GeoGraph must exist before the scale is assigned last, because the scale setter reads
        /// the graph's size.
        /// </summary>
        public GraphPanelVM(float graphToUIScale, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            log = systemProvider.GetSystem<ILogSystem>();
            allNodes = new List<GraphPanelNodeVM<T,U>>();
            allEdges = new List<GraphPanelEdgeVM<T, U>>();

            NodesAndEdges = new NotifyingList<object>();

            GeoGraph = new GeometryGraph();

            layoutSettings = new SugiyamaLayoutSettings
            {
                AspectRatio = 2,
            };

            nodeValueToGeoNode = new Dictionary<T, Node>();
            nodeValueToVM = new Dictionary<T, GraphPanelNodeVM<T, U>>();

            //this settings makes it so edges are routed orthogonally - this looks so awesome ;;_;;;;
            layoutSettings.EdgeRoutingSettings.EdgeRoutingMode = Microsoft.Msagl.Core.Routing.EdgeRoutingMode.Rectilinear;

            edgeValueToGeoEdge = new Dictionary<U, Edge>();
            edgeValueToVM = new Dictionary<U, GraphPanelEdgeVM<T, U>>();

            ScaleGraphSpaceToUISpace = graphToUIScale; //baby's first triggers
        }

        /// <summary>
        /// Overridable factory called by AddNode, so a subclass can supply its own node VM type for
        /// the new MSAGL node.
        /// </summary>
        public virtual GraphPanelNodeVM<T,U> CreateNodeVM(T nodeValue, string nodeName, string iconName, Node newGraphNode)
        {

            return new GraphPanelNodeVM<T, U>(nodeValue, nodeName, iconName, newGraphNode, GeoGraph, this, systemProvider);
        }

        /// <summary>
        /// Each node starts as a 50 by 20 rectangle at the origin, which the layout then moves. A
        /// repeated nodeValue throws from Dictionary.Add. The initial node changes only when
        /// isInitialNode is true.
        /// </summary>
        public void AddNode(string nodeName, string iconName, T nodeValue, bool isInitialNode = false)
        {
            Node newGraphNode = new Node(Microsoft.Msagl.Core.Geometry.Curves.CurveFactory.CreateRectangle(50, 20, new Microsoft.Msagl.Core.Geometry.Point()));

            GeoGraph.Nodes.Add(newGraphNode);
            nodeValueToGeoNode.Add(nodeValue, newGraphNode);

            GraphPanelNodeVM<T,U> vm = CreateNodeVM(nodeValue, nodeName, iconName, newGraphNode);
            nodeValueToVM.Add(nodeValue, vm);
            AddNodeVMInternal(vm);

            if (isInitialNode)
            {
                vm.IsInitial = isInitialNode;
                InitialNode = vm;
            }
        }

        /// <summary>
        /// All four lookups must succeed; if either endpoint is unknown as a geometry node or as a
        /// VM, the problem is logged and nothing is added. The target arrowhead is set before
        /// AddEdgeVMInternal runs the layout, so the router produces the arrow tip that the edge VM
        /// reads. A repeated edgeValue throws from Dictionary.Add.
        /// </summary>
        public void AddEdge(U edgeValue, T from, T to, string iconName = "block")
        {
            Node fromGeo = null;
            Node toGeo = null;

            if (!nodeValueToGeoNode.TryGetValue(from, out fromGeo))
            {
                log.LogCritical($"FFS IDGET THAT FROM NODE DOESNT EXIST {from}");
                return;
            }

            if (!nodeValueToGeoNode.TryGetValue(to, out toGeo))
            {
                log.LogCritical($"FFS IDGET THAT TO NODE DOESNT EXIST {to}");
                return; 
            }

            GraphPanelNodeVM<T, U> fromVM;
            if (!nodeValueToVM.TryGetValue(from, out fromVM))
            {
                log.LogCritical($"FFS IDGET THAT FROM NODE VM DOESNT EEXIST {from}");
                return;
            }

            GraphPanelNodeVM<T, U> toVM;
            if (!nodeValueToVM.TryGetValue(to, out toVM))
            {
                log.LogCritical($"FFS IDGET THAT TO NODE VM DOESNT EEXIST {to}");
                return;
            }

            Edge newGraphEdge = new Edge(fromGeo, toGeo);

            GeoGraph.Edges.Add(newGraphEdge);
            //so we should really throw an exception when it doesnt exist aka idget when they aren't actually nodes
            //but for the sake of achieving it (as i kinda already have) we just dont add an edge if no nodes exist in state machine

            edgeValueToGeoEdge.Add(edgeValue, newGraphEdge);

            newGraphEdge.EdgeGeometry.TargetArrowhead = new Microsoft.Msagl.Core.Layout.Arrowhead();

            //wiring for edge VM
            GraphPanelEdgeVM<T, U> newEdgeVM = new GraphPanelEdgeVM<T, U>(edgeValue, iconName, newGraphEdge, GeoGraph, fromVM, toVM, this, systemProvider);
            AddEdgeVMInternal(newEdgeVM);
            edgeValueToVM.Add(edgeValue, newEdgeVM);
        }

        /// <summary>
        /// Throws KeyNotFoundException if the value was never added. The layout is rerun without
        /// the edge before its VM leaves NodesAndEdges.
        /// </summary>
        public void removeEdge(U toRemove)
        {
            GraphPanelEdgeVM<T, U> vm = edgeValueToVM[toRemove];
            allEdges.Remove(vm);
            GeoGraph.Edges.Remove(edgeValueToGeoEdge[vm.EdgeValue]);
            edgeValueToGeoEdge.Remove(vm.EdgeValue);
            edgeValueToVM.Remove(vm.EdgeValue);
            UpdateVMSToGraphResize();
            NodesAndEdges.Remove(vm);
        }

        /// <summary>
        /// Both values must already be known. Only To changes on the VM; the edge keeps its value
        /// and its source.
        /// </summary>
        public void retargetEdge(U edge, T newTarget)
        {
            GraphPanelEdgeVM<T, U> edgevm = edgeValueToVM[edge];
            GraphPanelNodeVM<T, U> newTargetVm = nodeValueToVM[newTarget];
            // The MSAGL edge is taken out, given the new target and added again, so the layout
            // routes it to the new node.
            Edge geoEdge = edgeValueToGeoEdge[edge];
            GeoGraph.Edges.Remove(geoEdge);
            geoEdge.Target = nodeValueToGeoNode[newTarget];
            GeoGraph.Edges.Add(geoEdge);
            edgevm.To = newTargetVm;

            UpdateVMSToGraphResize();
        }

        /// <summary>
        /// Removes the currently selected node rather than one named by argument, so a node must be
        /// selected. The caller supplies the values of the edges attached to it, and each one is
        /// dropped from every list, every dictionary and the geometry graph before the layout is
        /// rerun.
        /// </summary>
        public void RemoveNodeAndOwnedEdges(List<U> ownedEdges)
        {
            GraphPanelNodeVM<T, U> vm = CurrentSelectedNode;

            nodeValueToGeoNode.Remove(vm.NodeValue);
            GeoGraph.Nodes.Remove(vm.GeoGraphNode);

            nodeValueToVM.Remove(vm.NodeValue);
            allNodes.Remove(vm);
            // Picks the first remaining node, or none when no node is left.
            CurrentSelectedNode = allNodes.Count > 0 ? allNodes[0] : null;

            foreach (U a in ownedEdges)
            {
                allEdges.Remove(edgeValueToVM[a]);
                NodesAndEdges.Remove(edgeValueToVM[a]);
                GeoGraph.Edges.Remove(edgeValueToGeoEdge[a]);

                edgeValueToGeoEdge.Remove(a);
                edgeValueToVM.Remove(a);
            }

            UpdateVMSToGraphResize();
            NodesAndEdges.Remove(vm);
        }

        /// <summary>
        /// Only sets the node's flag; CurrentSelectedNode and the popout are left as they are, and
        /// an unknown value throws.
        /// </summary>
        public void selectNodeByValue(T nodeValue)
        {
            GraphPanelNodeVM<T, U> selected = nodeValueToVM[nodeValue];
            selected.IsSelected = true;
        }

        /// <summary>
        /// The node argument is the clicked widget and must be a UIControl. Deselecting the
        /// previous node removes the last child of its control, which is the popout added here on
        /// the previous call. The new popout is 20 wider and 30 taller than the control, shifted by
        /// half of each so it overhangs evenly, and is then animated.
        /// </summary>
        public void SelectNode(GraphPanelNodeVM<T,U> newNode, object node)
        {
            UIControl control = (UIControl)node;

            if (CurrentSelectedNode != null)
            {
                CurrentSelectedNode.IsSelected = false; //we are already selected, deselect ourselves.

                lastSelectedNodeControl.RemoveChildAt(lastSelectedNodeControl.Children.Count - 1);
            }

            CurrentSelectedNode = newNode;
            CurrentSelectedNode.IsSelected = true;

            if (selectionChangedEvent != null)
            {
                selectionChangedEvent(CurrentSelectedNode, null);
            }

            lastSelectedNodeControl = control;

            //okay display a temporary button on the node for editing.
            UIControl testPopout = new UIControl(systemProvider);
            control.AddChild(testPopout);

            testPopout.ActualWidth = control.ActualWidth + 20;
            testPopout.ActualHeight = control.ActualHeight + 30;
            testPopout.ActualX = control.ActualX - 10;
            testPopout.ActualY = control.ActualY - 15;
            testPopout.UIStyleVariant = 5;
            testPopout.BackgroundSkinColor = Color.White;
            AnimateGoButton(testPopout);
        }

        /// <summary>
        /// Forwards the clicked edge handle as the sender of edgeSelectionEvent.
        /// </summary>
        public void SelectEdge(object sender)
        {
            if (edgeSelectionEvent != null)
            {
                edgeSelectionEvent(sender, null);
            }
        }

        /// <summary>
        /// Follows the same pattern as the node VM's animation, with different targets per axis:
        /// the offset goes to -0.07 and -0.08 and the scale to 1.135 and 1.16, over 0.3 seconds.
        /// </summary>
        public void AnimateGoButton(UIControl b)
        {
            ITimeline pointScale = new PropertyAnimator<Vector3>(b.UIRenderTransform.GetProperty<Vector3>("RenderTransformPositionOffset", false), new Vector3Animator(new FloatAnimator(EasingFunctionTypes.BounceEaseOut, 0.00f, -0.07f, 0.3f), new FloatAnimator(EasingFunctionTypes.BounceEaseOut, 0.00f, -0.08f, 0.3f), new FloatAnimator(EasingFunctionTypes.Linear, 0.00f, 0f, 0.0f), 0.3f));
            systemProvider.GetSystem<IServiceManagerSystem>().GetService<TimelineService>().Register(pointScale);
            pointScale.Reset();
            pointScale.Play();

            ITimeline scale = new PropertyAnimator<Vector3>(b.UIRenderTransform.GetProperty<Vector3>("RenderTransformScale", false), new Vector3Animator(new FloatAnimator(EasingFunctionTypes.BounceEaseOut, 0.75f, 1.135f, 0.3f), new FloatAnimator(EasingFunctionTypes.BounceEaseOut, 0.75f, 1.16f, 0.3f), new FloatAnimator(EasingFunctionTypes.Linear, 0.00f, 0f, 0.0f), 0.3f));
            systemProvider.GetSystem<IServiceManagerSystem>().GetService<TimelineService>().Register(scale);
            scale.Reset();
            scale.Play();
        }

        /// <summary>
        /// With setToFirst false, moves the initial flag from the old initial node to the selected
        /// node, which must exist. With true, marks the first node in allNodes, which must not be
        /// empty.
        /// </summary>
        public void SetInitialNodeToCurrent(bool setToFirst)
        {
            //change initial state
            if (!setToFirst)
            {
                if(InitialNode != null)
                {
                    InitialNode.IsInitial = false;
                }

                InitialNode = CurrentSelectedNode;
                InitialNode.IsInitial = true;
            }
            else
            {
                InitialNode = allNodes[0];
                InitialNode.IsInitial = true;
            }
        }

        //okay, so i want to start with vms for the nodes and edges
        void UpdateVMSToGraphResize()
        {
            LayoutHelpers.CalculateLayout(GeoGraph, layoutSettings, null);

            //do nodes first
            foreach (GraphPanelNodeVM<T, U> node in allNodes)
            {
                node.UpdateFromLayout();
            }

            //do edges second
            foreach (GraphPanelEdgeVM<T, U> edge in allEdges)
            {
                edge.UpdateFromLayout();
            }

            //this is a lazy and hacky fix to get Panel to trigger layout so everything gets resized properly lol
            UISpaceWidth = 0;
            UISpaceHeight = 0;
            // The setters notify on every assignment, so dropping to zero before recomputing gives
            // listeners a change even when the graph size is the same.
            RecalculateUISize();
        }

        /// <summary>
        /// startIndex is the node count before the add, so inserting there keeps every node ahead
        /// of the edges in NodesAndEdges. The layout runs first so the VM already has its position
        /// when it appears in the list.
        /// </summary>
        private void AddNodeVMInternal(GraphPanelNodeVM<T, U> toAdd)
        {
            int startIndex = allNodes.Count;
            allNodes.Add(toAdd); //add to our node list

            //recalculate all vms
            UpdateVMSToGraphResize();

            //this fixes our stupid problem i love wpf but the observable things it does are really annyoing some times
            NodesAndEdges.Insert(startIndex, toAdd);
        }

        private void AddEdgeVMInternal(GraphPanelEdgeVM<T, U> toAdd)
        {
            //insert edges always after our nodes
            allEdges.Add(toAdd);

            //recalculate all vms
            UpdateVMSToGraphResize();

            NodesAndEdges.Add(toAdd);
        }

        /// <summary>
        /// Example: a laid-out graph 400 by 200 with a scale of 2 gives a UI space of 800 by 400.
        /// </summary>
        private void RecalculateUISize()
        {
            float graphWidth = (float)GeoGraph.Width;
            float graphHeight = (float)GeoGraph.Height;
            float left = (float)GeoGraph.Left;
            float bottom = (float)GeoGraph.Bottom;

            UISpaceWidth = graphWidth * ScaleGraphSpaceToUISpace;
            UISpaceHeight = graphHeight * ScaleGraphSpaceToUISpace;
        }
    }
}
