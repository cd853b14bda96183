/*
 * UI control that draws a state-machine graph. The node widgets come from item binding to the data
 * context's ChildStates, while this control draws the edges on each render pass straight from the
 * MSAGL GeometryGraph. Edge curves are split into lines, cubic Béziers and ellipse arcs, and the
 * curved ones are sampled into points. Every point takes the same path: fraction of the graph's
 * bounding box, then position inside this control, then screen pixels, then a negated Y at depth
 * 0.01 for the primitive drawer. The data context must be a TEMP_STATEMACHINE_VM whose Graph has
 * been laid out.
 */
namespace CaldaTra.TEMP_POCKET_STUFF;

using CaldaTra.Engine.Systems;


using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.Engine.Binding;

using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Msagl.Layout.MDS;
using Microsoft.Msagl.Miscellaneous;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Geometry.Curves;

using Microsoft.Msagl.Layout.Layered;

using CaldaTra.Graphics;
using CaldaTra.Structures;

using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;

public class TEMP_STATEMACHINE_WIDGET : UIControl
{
    private const double ToDegreesMultiplier = 57.29577951308232;

    public TEMP_STATEMACHINE_WIDGET(TEMP_STATEMACHINE_VM model, ISystemProvider systemProvider) : base(systemProvider)
    {
        this.UIStyleVariant = 1;

        // Each entry of ChildStates becomes a StateNodeWidget through StateNodeSelector, so the
        // node buttons follow the view model's list.
        this.AddBinding(new DataBinding(UIControl.PropertyNameItemsSource,"ChildStates",systemProvider));
        this.ItemsSourceTemplate = new StateNodeSelector();
    }

    /// <summary>
    /// True for the three curve kinds that DrawSimpleSeg renders directly.
    /// </summary>
    private bool SimpleSeg(Microsoft.Msagl.Core.Geometry.Curves.ICurve curve)
    {
        return curve is LineSegment || curve is Ellipse || curve is CubicBezierSegment;
    }

    /// <summary>
    /// Returns n+1 points spaced evenly in the ellipse parameter from ParStart to ParEnd, with both
    /// ends included. With n = 10 and a range of 0 to 2π, a point falls every π/5.
    /// </summary>
    static System.Drawing.PointF[] EllipsePoints(int n, Ellipse el) {
        var ret = new System.Drawing.PointF[n + 1];
        var del = (el.ParEnd - el.ParStart) / n;
        for (int i = 0; i <= n; i++)
        {
            ret[i] = PP(el[el.ParStart + i * del]);
        }
        return ret;
    }

    static System.Drawing.PointF PP(Microsoft.Msagl.Core.Geometry.Point point) {
        return new System.Drawing.PointF((float) point.X, (float) point.Y);
    }

    /// <summary>
    /// Cubic Bernstein form of one Bézier coordinate: t = 0 gives x0 and t = 1 gives x3. With t =
    /// 0.5 and controls 0, 0, 10, 10, it gives 0.125·0 + 0.375·0 + 0.375·10 + 0.125·10 = 5.
    /// </summary>
    static float X(float t, float x0, float x1, float x2, float x3) {
        return (float) (x0 * Math.Pow(1 - t, 3) + x1 * 3 * t * Math.Pow(1 - t, 2) + x2 * 3 * Math.Pow(t, 2) * (1 - t) +
                 x3 * Math.Pow(t, 3));
    }

    /// <summary>
    /// The same polynomial as X, applied to the Y coordinates.
    /// </summary>
    static float Y(float t, float y0, float y1, float y2, float y3) {
        return (float) (y0 * Math.Pow(1 - t, 3) + y1 * 3 * t * Math.Pow(1 - t, 2) + y2 * 3 * Math.Pow(t, 2) * (1 - t) +
                 y3 * Math.Pow(t, 3));
    }

    /// <summary>
    /// Samples the curve at t = 0, dt, 2dt and so on while t stays below 1. It then appends t = 1
    /// explicitly, so the strip always ends on pt3 even when the float steps overshoot. With dt =
    /// 0.1 that gives about ten samples plus the endpoint.
    /// </summary>
    private void DrawBezier(Microsoft.Msagl.Core.Layout.GeometryGraph graph, SGraphics graphics, CaldaTra.Engine.EngineInstance engine, float dt, System.Drawing.PointF pt0, System.Drawing.PointF pt1, System.Drawing.PointF pt2, System.Drawing.PointF pt3)
    {
        

        List<System.Drawing.PointF> pts = new List<System.Drawing.PointF>();

        for (float t = 0; t < 1; t += dt) {
            pts.Add(
                new System.Drawing.PointF(
                    X(t, pt0.X, pt1.X, pt2.X, pt3.X),
                    Y(t, pt0.Y, pt1.Y, pt2.Y, pt3.Y)
                )
            );
        }

        pts.Add(
            new System.Drawing.PointF(
                X(1, pt0.X, pt1.X, pt2.X, pt3.X),
                Y(1, pt0.Y, pt1.Y, pt2.Y, pt3.Y)
            )
        );

        List<Vector3> OurPoints = new List<Vector3>(pts.Count);
        foreach(System.Drawing.PointF P in pts)
        {
            // Graph point to control fractions, then to UI coordinates, then to screen pixels. Y
            // is negated for the primitive drawer, as in every other draw here.
            Vector2 thepoint = this.ConvertUISpaceToScreenSpace(this.ConvertThisPercToUISpace(GetPercFromGraphPoint(P,graph)),ScreenManager.Ref.Width,ScreenManager.Ref.Height,engine.ScreenWidth,engine.ScreenHeight);
            OurPoints.Add(new Vector3(thepoint.X,-thepoint.Y,0.01f));
        }

        graphics.PrimitiveDraw.QueueLineStrip(OurPoints,Microsoft.Xna.Framework.Color.Yellow,true);
    }


    /// <summary>
    /// Renders one simple segment. Straight lines become red lines, Béziers a yellow strip sampled
    /// at dt = 0.1, and ellipse arcs a red strip of 11 points. Any other curve type throws
    /// InvalidOperationException.
    /// </summary>
    private void DrawSimpleSeg(Microsoft.Msagl.Core.Geometry.Curves.ICurve c, Microsoft.Msagl.Core.Layout.GeometryGraph graph, SGraphics graphics, CaldaTra.Engine.EngineInstance engine)
    {
        if(c is LineSegment linesegment)
        {
            Vector2 TheStart = GetPercFromGraphPoint(linesegment.Start,graph);
            Vector2 TheEnd = GetPercFromGraphPoint(linesegment.End,graph);

            Vector2 Start = this.ConvertUISpaceToScreenSpace(this.ConvertThisPercToUISpace(TheStart),ScreenManager.Ref.Width,ScreenManager.Ref.Height,engine.ScreenWidth,engine.ScreenHeight);
            Vector2 End = this.ConvertUISpaceToScreenSpace(this.ConvertThisPercToUISpace(TheEnd),ScreenManager.Ref.Width,ScreenManager.Ref.Height,engine.ScreenWidth,engine.ScreenHeight);
            graphics.PrimitiveDraw.QueueLine(new Vector3(Start.X,-Start.Y,0.01f),new Vector3(End.X,-End.Y,0.01f),Microsoft.Xna.Framework.Color.Red,true);
        }
        else if(c is CubicBezierSegment bezierSegment)
        {
            // B(0) through B(3) are the segment's four control points; B(0) and B(3) are its
            // endpoints.
            Microsoft.Msagl.Core.Geometry.Point pt0 = bezierSegment.B(0);
            Microsoft.Msagl.Core.Geometry.Point pt1 = bezierSegment.B(1);
            Microsoft.Msagl.Core.Geometry.Point pt2 = bezierSegment.B(2);
            Microsoft.Msagl.Core.Geometry.Point pt3 = bezierSegment.B(3);

            this.DrawBezier(graph, graphics, engine,0.1f, new System.Drawing.PointF((float)pt0.X, (float)pt0.Y), new System.Drawing.PointF((float)pt1.X, (float)pt1.Y), new System.Drawing.PointF((float)pt2.X, (float)pt2.Y), new System.Drawing.PointF((float)pt3.X, (float)pt3.Y));
        }
        else if (c is Ellipse ellipse) {
            System.Drawing.PointF[] EllPoints = EllipsePoints(10, ellipse);
            List<Vector3> OurPoints = new List<Vector3>();
            foreach(System.Drawing.PointF ellipsePoint in EllPoints)
            {
                Vector2 thepoint = this.ConvertUISpaceToScreenSpace(this.ConvertThisPercToUISpace(GetPercFromGraphPoint(ellipsePoint,graph)),ScreenManager.Ref.Width,ScreenManager.Ref.Height,engine.ScreenWidth,engine.ScreenHeight);
                OurPoints.Add(new Vector3(thepoint.X,-thepoint.Y,0.01f));
            }
            graphics.PrimitiveDraw.QueueLineStrip(OurPoints,Microsoft.Xna.Framework.Color.Red,true);
        }
        else{
            throw new System.InvalidOperationException();
        }
    }


    


    /// <summary>
    /// Runs the base pass first, then queues primitives for every edge in the graph. Composite
    /// Curve and RoundedRect shapes are drawn segment by segment. A curve of any other kind is not
    /// drawn, though its arrowhead still is.
    /// </summary>
    protected override void HandleCalculateTextureRenderQuads(Microsoft.Xna.Framework.Matrix world, Microsoft.Xna.Framework.GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
    {
        base.HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);

        SGraphics graphics = (SGraphics)this.systemProvider.GetSystem<IGraphicsSystem>();
        CaldaTra.Engine.EngineInstance engine = this.systemProvider.GetSystem<CaldaTra.Engine.Systems.IEngineSystem>().Engine;

        TEMP_STATEMACHINE_VM context = (TEMP_STATEMACHINE_VM)this.DataContext;

        Microsoft.Msagl.Core.Layout.GeometryGraph graph = context.Graph;

        foreach (Microsoft.Msagl.Core.Layout.Edge edge in graph.Edges)
        {
            Microsoft.Msagl.Core.Geometry.Curves.ICurve c = edge.Curve;
            if(SimpleSeg(c))
            {
                DrawSimpleSeg(c,graph,graphics,engine);
            }
            else if(c is Microsoft.Msagl.Core.Geometry.Curves.Curve curve)
            {
                foreach(ICurve simpleCurve in curve.Segments)
                {
                    DrawSimpleSeg(simpleCurve,graph,graphics,engine);
                }
            }
            else if(c is RoundedRect rr)
            {
                foreach(ICurve simpleCurve in rr.Curve.Segments)
                {
                    DrawSimpleSeg(simpleCurve,graph,graphics,engine);
                }
            }
            

            // The arrow runs from where the edge curve stops to the arrowhead tip, so it fills the
            // gap left for the arrowhead.
            if(edge.EdgeGeometry.TargetArrowhead != null)
            {
                Microsoft.Msagl.Core.Geometry.Point OutsideArrow = edge.Curve.End;
                Microsoft.Msagl.Core.Geometry.Point InsideArrow = edge.EdgeGeometry.TargetArrowhead.TipPosition;

                Vector2 OutsideArrowScreenSpace = this.ConvertUISpaceToScreenSpace(this.ConvertThisPercToUISpace(GetPercFromGraphPoint(OutsideArrow,graph)),ScreenManager.Ref.Width,ScreenManager.Ref.Height,engine.ScreenWidth,engine.ScreenHeight);
                Vector2 InsideArrowScreenSpace = this.ConvertUISpaceToScreenSpace(this.ConvertThisPercToUISpace(GetPercFromGraphPoint(InsideArrow,graph)),ScreenManager.Ref.Width,ScreenManager.Ref.Height,engine.ScreenWidth,engine.ScreenHeight);
                

                Vector3 outside = new Vector3(OutsideArrowScreenSpace.X,-OutsideArrowScreenSpace.Y,0.01f);
                Vector3 inside = new Vector3(InsideArrowScreenSpace.X,-InsideArrowScreenSpace.Y,0.01f);

                graphics.PrimitiveDraw.QueueArrow(outside,inside,5,5,Microsoft.Xna.Framework.Color.Black,true);
            }
        }
    }

    /// <summary>
    /// Maps a graph point to fractions of the graph bounds, with Y flipped so that 0 is the top.
    /// Example: with Left 0, Width 200, Bottom 0 and Height 100, the point (50, 25) gives x 0.25
    /// and y 1 − 0.25 = 0.75. A zero width or height gives infinite or NaN values.
    /// </summary>
    private Vector2 GetPercFromGraphPoint(Microsoft.Msagl.Core.Geometry.Point a, Microsoft.Msagl.Core.Layout.GeometryGraph graph)
    {
        float x0 = (float)((a.X - graph.Left) / graph.Width);
        float y0 = (float)((a.Y - graph.Bottom) / graph.Height);
        
        y0 = 1- y0;

        return new Vector2(x0,y0);
    }

    /// <summary>
    /// The same mapping, for the System.Drawing points produced by Bézier and ellipse sampling.
    /// </summary>
    private Vector2 GetPercFromGraphPoint(System.Drawing.PointF a, Microsoft.Msagl.Core.Layout.GeometryGraph graph)
    {
        float x0 = (float)((a.X - graph.Left) / graph.Width);
        float y0 = (float)((a.Y - graph.Bottom) / graph.Height);
        
        y0 = 1- y0;

        return new Vector2(x0,y0);
    }

    /// <summary>
    /// Scales fractions by this control's actual size and offsets them by its position. With
    /// ActualX 100 and ActualWidth 400, x 0.25 becomes 200.
    /// </summary>
    private Vector2 ConvertThisPercToUISpace(Vector2 a)
    {
        return a * new Vector2(this.ActualWidth,this.ActualHeight) + new Vector2(this.ActualX,this.ActualY);
    }

    /// <summary>
    /// Rescales UI units to screen pixels by the ratio of engine screen size to screen-manager size
    /// on each axis. With a UI width of 800 on a 1600-pixel screen, 200 becomes 400.
    /// </summary>
    private Vector2 ConvertUISpaceToScreenSpace(Vector2 a, float uiWidth, float uiHeight, float ScreenWidth, float ScreenHeight)
    {
        return a * (new Vector2(ScreenWidth,ScreenHeight) / new Vector2(uiWidth,uiHeight));
    }
}

/// <summary>
/// Button for one state node. Its position, size and label are bound to the properties of the same
/// names on its data context.
/// </summary>
public class StateNodeWidget : CaldaTra.UI.Widgets.Button {
    public StateNodeWidget(CaldaTra.Engine.Systems.ISystemProvider systemProvider) : base(systemProvider)
    {
        this.UIStyleVariant = 5;

        AddBinding(new CaldaTra.Engine.Binding.DataBinding(UIControl.PropertyNameX, "X", systemProvider));
        AddBinding(new CaldaTra.Engine.Binding.DataBinding(UIControl.PropertyNameY, "Y", systemProvider));
        AddBinding(new CaldaTra.Engine.Binding.DataBinding(UIControl.PropertyNameWidth, "Width", systemProvider));
        AddBinding(new CaldaTra.Engine.Binding.DataBinding(UIControl.PropertyNameHeight, "Height", systemProvider));
        // Ties the button's ButtonClicked event to NodeClicked on the data context.
        AddEventBinding(new CaldaTra.Engine.Binding.SimpleEventBinding("NodeClicked","ButtonClicked",systemProvider));

        TextBlock textblock = new TextBlock(systemProvider);

        textblock.AddBinding(new CaldaTra.Engine.Binding.DataBinding("UITextBlockText", "NodeName" , systemProvider));

        this.AddChild(textblock);
    }
    
}

/// <summary>
/// Returns a new StateNodeWidget for every item, whatever its data, using the parent's system
/// provider.
/// </summary>
public class StateNodeSelector : CaldaTra.UI.IUITemplateSelector {
	public CaldaTra.UI.UIControl ConstructForData(object dataContext, CaldaTra.UI.UIControl parent) {
        return new StateNodeWidget(parent.OriginSystemProvider);
    }
}
