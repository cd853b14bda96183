/*
 * Bindable view model for one state node. It owns an MSAGL circle node added to the parent's graph
 * and registers a unique name in the parent's two name maps. After each layout it converts the
 * node's geometry into X, Y, Width and Height as fractions of the graph bounds. Each setter raises
 * a change notification for the bound widgets.
 */
namespace CaldaTra.TEMP_POCKET_STUFF;

using System;

using CaldaTra.Engine.Entities;

using CaldaTra.Structures;
using CaldaTra.UI;

using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;

public class TEMP_STATE_VM : BasePropertyChangeNotifier
{
    public State OriginState { get;set; }

    private float x;
    public float X {
        get {
            return x;
        }
        set {
            this.x = value;
            this.NotifyPropertyChange("X");
        }
    }
    private float y;
    public float Y {
        get {
            return y;
        }
        set {
            this.y = value;
            this.NotifyPropertyChange("Y");
        }
    }
    private float width;
    public float Width {
        get {
            return width;
        }
        set {
            this.width = value;
            this.NotifyPropertyChange("Width");
        }
    }
    private float height;
    public float Height {
        get {
            return height;
        }
        set {
            this.height = value;
            this.NotifyPropertyChange("Height");
        }
    }

    public Microsoft.Msagl.Core.Layout.Node GraphNode {get;set;}
    public String NodeName {get;set;}

    /// <summary>
    /// Reference, do not modify unless you know what you're doing :)
    /// </summary>
    private TEMP_STATEMACHINE_VM parentVM;
    private Microsoft.Msagl.Core.Layout.GeometryGraph graph;

    /// <summary>
    /// The parent's maps must already exist. A taken name gets a counter appended cumulatively: if
    /// IdleState and IdleState_0 are both taken, the result is IdleState_0_1. The node is a circle
    /// of radius 25 at the origin until the layout positions it.
    /// </summary>
    public TEMP_STATE_VM(State originState, Microsoft.Msagl.Core.Layout.GeometryGraph graph, TEMP_STATEMACHINE_VM parentVM)
    {
        this.parentVM = parentVM;
        this.graph = graph;
        this.OriginState = originState;
        this.NodeName = originState.GetType().Name;
        int counter = 0;

        while(parentVM.MappingOfStateNamesToInstances.ContainsKey(this.NodeName))
        {
            this.NodeName = this.NodeName + "_" + counter.ToString();
            counter++;
        }

        this.GraphNode = new Microsoft.Msagl.Core.Layout.Node(Microsoft.Msagl.Core.Geometry.Curves.CurveFactory.CreateCircle(25, new Microsoft.Msagl.Core.Geometry.Point()));
        this.graph.Nodes.Add(GraphNode);

        this.parentVM.MappingOfStateNamesToInstances[this.NodeName] = this;
        this.parentVM.MappingOfStateInstancesToName[this] = this.NodeName;
    }

    public void NodeClicked(object sender, ScreenLocationClickedArgs e)
    {
        this.parentVM.NodeClicked(this.NodeName,sender);
    }


    /// <summary>
    /// Uses the same box-fraction mapping as the widget's edge drawing, so the buttons line up with
    /// the edges. Example: with graph Left 0, Width 200, Bottom 0 and Height 100, a 50×50 node
    /// centred at (100, 50) gives Width 0.25 and Height 0.5. X is 0.5 − 0.125 = 0.375, and Y is 1 −
    /// 0.5 − 0.25 = 0.25, so X and Y mark the top-left corner.
    /// </summary>
    public void UpdateFromLayout()
    {
        float drawingWidth = ((float)this.graph.Width);
        float drawingHeight = ((float)this.graph.Height);

        float minX = ((float)this.graph.Left);
        float minY = ((float)this.graph.Bottom);

        this.Width = (float)(GraphNode.Width / drawingWidth);
        this.Height = (float)(GraphNode.Height / drawingHeight);

        this.X = (float)((GraphNode.Center.X - minX) / drawingWidth) - this.Width/2f;
        this.Y = ((float)((GraphNode.Center.Y - minY) / drawingHeight));

        //Flip Y
        Y = 1 - Y;
        Y -= this.Height/2f;
    }
}
