/*
 * Draws one graph edge from the geometry computed by the Microsoft Automatic Graph Layout (MSAGL)
 * library. Its DataContext must be a GraphPanelEdgeVM<T, U>, which provides the graph and the
 * edge. On each render-quad pass, the edge curve is broken into straight white segments in
 * LineSegmentsToDraw, an arrowhead triangle is added when the edge has a target arrowhead, and the
 * base class then draws them. Every point is normalized against the graph bounds with Y flipped,
 * so segments are in a 0–1 range. The constructor also adds a clickable button with a centered
 * image as this widget's child.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Graphics;
using CaldaTra.UI.Widgets;
using Microsoft.Xna.Framework;
using Microsoft.Msagl.Core.Layout;
using System.Drawing;
using Color = Microsoft.Xna.Framework.Color;
using Msagl = Microsoft.Msagl.Core.Geometry;
using MsaglC = Microsoft.Msagl.Core.Geometry.Curves;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using PointF = System.Drawing.PointF;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;

namespace CaldaTra.UI.Widgets.Containers
{
    public class GraphPanelEdgeWidget<T, U> : PrimitiveRenderWidget
    {
        /// <summary>
        /// Builds the child button and binds its X, Y, Width and Height to the paths WidgetX,
        /// WidgetY, WidgetWidth and WidgetHeight.
        /// </summary>
        public GraphPanelEdgeWidget(ISystemProvider systemProvider) : base(systemProvider)
        {
            Button b = new Button(systemProvider);

            b.AddBinding(new DataBinding(PropertyNameX, "WidgetX", systemProvider));
            b.AddBinding(new DataBinding(PropertyNameY, "WidgetY", systemProvider));
            b.AddBinding(new DataBinding(PropertyNameWidth, "WidgetWidth", systemProvider));
            b.AddBinding(new DataBinding(PropertyNameHeight, "WidgetHeight", systemProvider));

            // Links the button's ButtonClicked event to the EditTransition binding name.
            b.AddEventBinding(new SimpleEventBinding("EditTransition", nameof(b.ButtonClicked), systemProvider));

            AddChild(b);

            // The image is centered inside the button, its height follows its width, and its
            // sprite is bound to NodeImage.
            SpriteImagePanel spi = new SpriteImagePanel(systemProvider);

            spi.VerticalAlignment = CaldaTra.UI.VerticalAlignment.Center;
            spi.HorizontalAlignment = CaldaTra.UI.HorizontalAlignment.Center;

            spi.HeightType = DimensionType.RelativeToWidth;

            spi.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "NodeImage", systemProvider));

            b.AddChild(spi);
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
        }

        /// <summary>
        /// Rebuilds the segment list from the current edge geometry every time it is called, then
        /// lets the base class turn the list into draw commands.
        /// </summary>
        protected override void HandleCalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            SGraphics graphics = (SGraphics)systemProvider.GetSystem<IGraphicsSystem>();
            EngineInstance engine = systemProvider.GetSystem<IEngineSystem>().Engine;

            // Both casts throw if the DataContext is not a GraphPanelEdgeVM<T, U> with matching
            // type arguments.
            GeometryGraph gGraph = ((GraphPanelEdgeVM<T, U>)DataContext).GeoGraph;
            Edge gEdge = ((GraphPanelEdgeVM<T, U>)DataContext).GeoEdge;

            // The list is cleared so segments from the previous pass are not drawn again.
            LineSegmentsToDraw.Clear();

            MsaglC.ICurve curve = gEdge.Curve;

            // A single simple segment is drawn directly. A composite Curve or the curve inside a
            // RoundedRect is drawn piece by piece. Any other curve type draws no body, and only
            // the arrowhead is added.
            if (SimpleSeg(curve))
            {
                DrawSimpleSeg(curve, gGraph, graphics, engine);
            }
            else if (curve is MsaglC.Curve)
            {
                foreach (var segment in (curve as MsaglC.Curve).Segments)
                {
                    DrawSimpleSeg(segment, gGraph, graphics, engine);
                }
            }
            else if (curve is MsaglC.RoundedRect)
            {
                foreach (var segment in (curve as MsaglC.RoundedRect).Curve.Segments)
                {
                    DrawSimpleSeg(segment, gGraph, graphics, engine);
                }
            }

            //Arrow head.
            if (gEdge.EdgeGeometry.TargetArrowhead != null)
            {
                // The arrowhead runs from the end of the edge curve to the arrowhead tip.
                Msagl.Point targetPointMSAGL = gEdge.Curve.End;
                Msagl.Point pmsagl = gEdge.EdgeGeometry.TargetArrowhead.TipPosition;

                Vector2 targetPoint = ConvertThisPercToUISpace(GetPercFromGraphPoint(targetPointMSAGL, gGraph));
                Vector2 ptTarget = ConvertThisPercToUISpace(GetPercFromGraphPoint(pmsagl, gGraph));

                //1. Calculate direction
                Vector2 edge = ptTarget - targetPoint;

                // The length is taken before Normalize, which turns edge into a unit direction.
                float edgeLength = edge.Length();
                edge.Normalize();

                //Now arrow head.
                Vector2 perpend = new Vector2(edge.Y, -edge.X);
                float arrowDepth = edgeLength * 0.75f;
                // Stepping back the full length from the tip lands on the curve end, so the
                // arrowhead's base is centered there.
                Vector2 aCenter = ptTarget - edge * edgeLength;

                // The base corners sit at half the arrow depth on each side, so the base is 0.75
                // times the arrowhead length. For a length of 0.02, the corners are 0.0075 either
                // side of the curve end.
                Vector2 ptPerp = aCenter + perpend * arrowDepth * 0.5f;
                Vector2 nptPerp = aCenter - perpend * arrowDepth * 0.5f;

                // These three segments form a triangle: two sides meet at the tip, and the third
                // closes the base.
                LineSegmentsToDraw.Add(new PrimitiveRenderWidgetLineSegment(nptPerp, ptTarget, Color.White, Color.White));
                LineSegmentsToDraw.Add(new PrimitiveRenderWidgetLineSegment(ptPerp, ptTarget, Color.White, Color.White));
                LineSegmentsToDraw.Add(new PrimitiveRenderWidgetLineSegment(nptPerp, ptPerp, Color.White, Color.White));
            }

            // The base call comes last so that it sees the fully rebuilt segment list.
            base.HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);
        }

        /// <summary>
        /// Returns true for exactly the three types DrawSimpleSeg handles, so a single curve of
        /// these types never reaches its throw.
        /// </summary>
        private bool SimpleSeg(MsaglC.ICurve curve)
        {
            if (curve is MsaglC.LineSegment)
                return true;

            if (curve is MsaglC.Ellipse)
                return true;

            if (curve is MsaglC.CubicBezierSegment)
                return true;

            return false;
        }

        /// <summary>
        /// Converts one segment to straight pieces. A line gives one piece, a cubic Bezier is
        /// sampled in steps of 0.1, and an ellipse arc is split into 10 pieces.
        /// </summary>
        private void DrawSimpleSeg(MsaglC.ICurve c, GeometryGraph graph, SGraphics graphics, EngineInstance engine)
        {
            MsaglC.LineSegment lseg = c as MsaglC.LineSegment;

            if (lseg != null)
            {
                Vector2 pointFStartPerc = GetPercFromGraphPoint(lseg.Start, graph);
                Vector2 pointFEndPerc = GetPercFromGraphPoint(lseg.End, graph);

                Vector2 fromPoint = ConvertThisPercToUISpace(pointFStartPerc);
                Vector2 toPoint = ConvertThisPercToUISpace(pointFEndPerc);

                LineSegmentsToDraw.Add(new PrimitiveRenderWidgetLineSegment(fromPoint, toPoint, Color.White, Color.White));
                return;
            }

            MsaglC.CubicBezierSegment bezseg = c as MsaglC.CubicBezierSegment;

            if (bezseg != null)
            {
                // B(0) through B(3) are the four control points of the cubic segment.
                Msagl.Point pmsagl0 = bezseg.B(0);
                Msagl.Point pmsagl1 = bezseg.B(1);
                Msagl.Point pmsagl2 = bezseg.B(2);
                Msagl.Point pmsagl3 = bezseg.B(3);

                DrawBezier(graph, graphics, engine, 0.1f, new PointF((float)pmsagl0.X, (float)pmsagl0.Y), new PointF((float)pmsagl1.X, (float)pmsagl1.Y), new PointF((float)pmsagl2.X, (float)pmsagl2.Y), new PointF((float)pmsagl3.X, (float)pmsagl3.Y));
                return;
            }

            MsaglC.Ellipse el = c as MsaglC.Ellipse;

            if (el != null)
            {
                // Asking for 10 divisions gives 11 points and 10 connecting pieces.
                PointF[] ellipsePoints = EllipsePoints(10, el);
                List<Vector2> uiPoints = new List<Vector2>();

                foreach (PointF ellipsePoint in ellipsePoints)
                {
                    Vector2 uiPoint = ConvertThisPercToUISpace(GetPercFromGraphPoint(ellipsePoint, graph));
                    uiPoints.Add(uiPoint);
                }

                for (int i = 0; i < uiPoints.Count - 1; i ++)
                {
                    LineSegmentsToDraw.Add(new PrimitiveRenderWidgetLineSegment(uiPoints[i], uiPoints[i + 1], Color.White, Color.White));
                }

                return;
            }

            // A segment of any other type inside a composite curve stops drawing with
            // InvalidOperationException.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Returns n + 1 points at even parameter steps from ParStart to ParEnd, both ends
        /// included. For example, with n = 10, ParStart = 0 and ParEnd = π, the step is π/10.
        /// </summary>
        private static PointF[] EllipsePoints(int n, MsaglC.Ellipse el)
        {
            PointF[] points = new PointF[n + 1];
            double num = (el.ParEnd - el.ParStart) / (double)n;
            for (int index = 0; index <= n; ++index)
                points[index] = PP(el[el.ParStart + (double)index * num]);
            return points;
        }

        private static PointF PP(Msagl.Point point)
        {
            return new PointF((float)point.X, (float)point.Y);
        }

        /// <summary>
        /// Samples the curve at t = 0, dt, 2dt and so on while t is below 1. It then adds t = 1
        /// separately, so the last point is exactly pt3. Neighbouring samples are joined with white
        /// segments.
        /// </summary>
        private void DrawBezier(GeometryGraph graph, SGraphics graphics, EngineInstance engine, float dt, PointF pt0, PointF pt1, PointF pt2, PointF pt3)
        {
            List<PointF> curvePoints = new List<PointF>();

            for (float t = 0; t < 1; t += dt)
            {
                curvePoints.Add(new PointF(X(t, pt0.X, pt1.X, pt2.X, pt3.X), Y(t, pt0.Y, pt1.Y, pt2.Y, pt3.Y)));
            }

            curvePoints.Add(new PointF(X(1, pt0.X, pt1.X, pt2.X, pt3.X), Y(1, pt0.Y, pt1.Y, pt2.Y, pt3.Y)));

            List<Vector2> uiPoints = new List<Vector2>(curvePoints.Count);

            foreach (PointF curvePoint in curvePoints)
            {
                Vector2 uiPoint = ConvertThisPercToUISpace(GetPercFromGraphPoint(curvePoint, graph));
                uiPoints.Add(uiPoint);
            }

            for (int i = 0; i < uiPoints.Count - 1; i++)
            {
                LineSegmentsToDraw.Add(new PrimitiveRenderWidgetLineSegment(uiPoints[i], uiPoints[i + 1], Color.White, Color.White));
            }
        }

        /// <summary>
        /// Maps a graph point to the 0–1 range of the graph bounds, with Y inverted. For example,
        /// with Left 0, Width 200, Bottom 0 and Height 100, the point (50, 25) becomes (0.25,
        /// 0.75).
        /// </summary>
        private Vector2 GetPercFromGraphPoint(Msagl.Point a, GeometryGraph graph)
        {
            float x = (float)((a.X - graph.Left) / graph.Width);
            float y = (float)((a.Y - graph.Bottom) / graph.Height);
            y = 1 - y;

            return new Vector2(x, y);
        }

        private Vector2 GetPercFromGraphPoint(PointF a, GeometryGraph graph)
        {
            float x = (float)((a.X - graph.Left) / graph.Width);
            float y = (float)((a.Y - graph.Bottom) / graph.Height);
            y = 1 - y;

            return new Vector2(x, y);
        }

        /// <summary>
        /// Returns its input unchanged, so every segment point stays in the normalized 0–1 range.
        /// </summary>
        private Vector2 ConvertThisPercToUISpace(Vector2 a)
        {
            return a;
        }

        /// <summary>
        /// This is the cubic Bezier in Bernstein form. At t = 0 it gives x0, and at t = 1 it gives
        /// x3. At t = 0.5 it gives (x0 + 3x1 + 3x2 + x3) / 8.
        /// </summary>
        private static float X(float t, float x0, float x1, float x2, float x3)
        {
            return (float)(x0 * Math.Pow((1 - t), 3) + x1 * 3 * t * Math.Pow((1 - t), 2) + x2 * 3 * Math.Pow(t, 2) * (1 - t) + x3 * Math.Pow(t, 3));
        }

        private static float Y(float t, float y0, float y1, float y2, float y3)
        {
            return (float)(y0 * Math.Pow((1 - t), 3) + y1 * 3 * t * Math.Pow((1 - t), 2) + y2 * 3 * Math.Pow(t, 2) * (1 - t) + y3 * Math.Pow(t, 3));
        }
    }
}
