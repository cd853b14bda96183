/*
 * Queues debug lines, circles and arrows for physics: each registered collider's outline in world
 * space, the collision quad tree with the boxes of what it holds, and per-axis diagrams of
 * separating-axis results from PhysicsCollisionResolutionService. Service is the entry point on
 * each pass. Its three sections run independently, each gated by its own engine flag. The tree and
 * SAT sections also set EnableDebugCollisions on the physics service. Service calls
 * DoWidgetDrawSATCollision and TraceTree, and the SAT helper clears and refills
 * satDebugNormalOffsets on every call, so axis stacking never carries over between frames.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Physics.Partitioning;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.MathHelpers;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.Services
{
    using ComponentCollection = CaldaTra.Engine.Services.DoubleComponent<CaldaTra.Engine.Entities.CTransform, CaldaTra.Engine.Physics.IComponentCollider>.ComponentCollection;

    /// <summary>
    /// Each registered entry pairs an entity's CTransform (ComponentA) with its IComponentCollider
    /// (ComponentB); the collider section draws these pairs.
    /// </summary>
    public class WidgetDrawColliderService : EntityBaseService<DoubleComponent<Entities.CTransform, IComponentCollider>>
    {
        /// <summary>
        /// Key into the physics service's per-iteration contact dictionary; Service resets it to 0
        /// whenever the dictionary has no entry for the current value.
        /// </summary>
        int lastRenderedIteration = 0;
        float currentTimeThisIteration = 0;
        float timePerIteration = 4;

        public WidgetDrawColliderService(int PassPriority, ISystemProvider systemProvider) : base("WidgetDrawColliderService", PassPriority,systemProvider)
        {
            // The two schemes are handed out by position in DebugSATCollisionInfo (see
            // AllSATLinesColorSchemes).
            SATLinesColorsColission1 = new SATArrowsColorScheme(
                new Color(170, 57, 57),
                Color.White,
                new Color(212, 106, 106),
                new Color(52, 52, 119),
                new Color(170, 142, 57),
                new Color(45, 136, 45),
                new Color(85, 170, 85)
            );
            SATLinesColorsColission2 = new SATArrowsColorScheme(
                new Color(101, 22, 148),
                Color.White,
                new Color(59, 4, 92),
                new Color(13, 133, 133),
                new Color(222, 113, 22),
                new Color(222, 219, 22),
                new Color(176, 175, 9)
            );
            // Order matters: entry 0 of the SAT debug list uses the first scheme and every later
            // entry uses the last one, because the index stops growing at Length - 1.
            AllSATLinesColorSchemes = new SATArrowsColorScheme[]{
                SATLinesColorsColission1,
                SATLinesColorsColission2,
            };
            satDebugNormalOffsets = new Dictionary<Vector3, float>();
        }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            if (Engine.DrawColliderWidgets)
            {
                List<ComponentCollection> collisionComponents = RegisteredComponents.RegisteredComponents;
                for (int i = 0; i < collisionComponents.Count; i++)
                {
                    Entities.CTransform componentA = collisionComponents[i].ComponentA;
                    IComponentCollider componentB = collisionComponents[i].ComponentB;

                    // The as-casts plus the if/else chain pick the first matching type; a collider
                    // of any other type draws nothing.
                    CRectangleCollider rectColl = componentB as CRectangleCollider;
                    CSphereCollider sphereColl = componentB as CSphereCollider;
                    Entities.CTileMapCompositeCollider tileMapColl = componentB as Entities.CTileMapCompositeCollider;

                    if (rectColl != null)
                    {
                        // The corners are built in local space from TopLeft/BottomRight at z 0.01
                        // and then pushed through the full world matrix, so the outline follows
                        // the entity's position, rotation and scale.
                        Matrix mat = componentA.WorldTransformation;
                        Vector3 tl = Vector3.Transform(new Vector3(rectColl.TopLeft.X, rectColl.TopLeft.Y, 0.01f), mat);
                        Vector3 tr = Vector3.Transform(new Vector3(rectColl.BottomRight.X, rectColl.TopLeft.Y, 0.01f), mat);
                        Vector3 bl = Vector3.Transform(new Vector3(rectColl.TopLeft.X, rectColl.BottomRight.Y, 0.01f), mat);
                        Vector3 br = Vector3.Transform(new Vector3(rectColl.BottomRight.X, rectColl.BottomRight.Y, 0.01f), mat);

                        Engine.Graphics.PrimitiveDraw.QueueLine(tl, tr, Color.Green, false);
                        Engine.Graphics.PrimitiveDraw.QueueLine(tr, br, Color.Green, false);
                        Engine.Graphics.PrimitiveDraw.QueueLine(br, bl, Color.Green, false);
                        Engine.Graphics.PrimitiveDraw.QueueLine(bl, tl, Color.Green, false);
                    }
                    else if (sphereColl != null)
                    {
                        // Unlike the rectangle, the circle is centred on Position without the
                        // world matrix, and the radius is scaled by Scale.X only; a radius of 0.5
                        // at Scale (2, 3, 1) draws a circle of radius 1 with 30 segments.
                        Engine.Graphics.PrimitiveDraw.QueueCircle(componentA.Position, sphereColl.SphereColliderData.Radius * componentA.Scale.X, 30, Color.Green, false);
                    }
                    else if (tileMapColl != null)
                    {
                        // Added after the world transform, so every tile edge sits 0.2 higher in
                        // world z regardless of rotation.
                        Vector3 zOffsetter = new Vector3(0, 0, 0.2f);
                        foreach (Line3D edge in tileMapColl.CompositeColliderData.CompositeColliderEdges)
                        {
                            Vector3 worldSpaceStart = Vector3.Transform(edge.Start, componentA.WorldTransformation) + zOffsetter;
                            Vector3 worldSpaceEnd = Vector3.Transform(edge.End, componentA.WorldTransformation) + zOffsetter;

                            // Only the XY part is kept, so the tick direction ignores any slope of
                            // the edge in z.
                            Vector3 dist = new Vector3(worldSpaceEnd.X - worldSpaceStart.X, worldSpaceEnd.Y - worldSpaceStart.Y, 0);
                            float distLength = dist.Length();
                            dist.Normalize();
                            // Rotates the edge direction clockwise in XY: an edge running along +X
                            // (1, 0) gives (0, -1).
                            Vector3 perpDistNormalized = new Vector3(dist.Y, -dist.X, 0);

                            // The tick sits 90% of the way from Start to End, marking which end is
                            // End. Because dist has no z, the point already carries the start's z,
                            // and adding worldSpaceStart.Z again doubles it: a start at z 0.2 puts
                            // the tick at z 0.4.
                            Vector3 arrowStart = (worldSpaceStart + (dist * distLength) * .9f) + new Vector3(0, 0, worldSpaceStart.Z);
                            // These two segments form a 0.2-long tick across the edge, 0.1 on each
                            // side.
                            Engine.Graphics.PrimitiveDraw.QueueLine(arrowStart, arrowStart + (perpDistNormalized * .1f), Color.Red, false);
                            Engine.Graphics.PrimitiveDraw.QueueLine(arrowStart, arrowStart - (perpDistNormalized * .1f), Color.Red, false);

                            Engine.Graphics.PrimitiveDraw.QueueLine(worldSpaceStart, worldSpaceEnd, Color.Red, false);
                        }
                    }
                }
            }

            if (Engine.DrawPhysicsTreeWidgets)
            {
                PhysicsCollisionResolutionService physServ = systemProvider.GetSystem<Systems.IServiceManagerSystem>().GetService<PhysicsCollisionResolutionService>();
                QuadTreeNode<CollidingPrimitive> rootNode = physServ.PhysicsTree.RootNode;

                // The root is drawn in white at layer 0; TraceTree then recurses into the
                // children.
                TraceTree(Engine, rootNode, Color.White, 0);

                List<CollidingPrimitive> allNodes = new List<CollidingPrimitive>();
                // Fills allNodes with the primitives stored in the tree; each one's bounding box
                // is then outlined in orange at z 0.4.
                physServ.PhysicsTree.GetAllThingsEverTheEnd(allNodes);

                foreach(CollidingPrimitive node in allNodes)
                {
                    QuadTrees.RectangleF bbox = node.BoundingBox;

                    Vector3 nodeTL = new Vector3(bbox.Left, bbox.Top, 0.4f);
                    Vector3 nodeTR = new Vector3(bbox.Right, bbox.Top, 0.4f);
                    Vector3 nodeBL = new Vector3(bbox.Left, bbox.Bottom, 0.4f);
                    Vector3 nodeBR = new Vector3(bbox.Right, bbox.Bottom, 0.4f);

                    Engine.Graphics.PrimitiveDraw.QueueLine(nodeTL, nodeTR, Color.MonoGameOrange, false);
                    Engine.Graphics.PrimitiveDraw.QueueLine(nodeTR, nodeBR, Color.MonoGameOrange, false);
                    Engine.Graphics.PrimitiveDraw.QueueLine(nodeBR, nodeBL, Color.MonoGameOrange, false);
                    Engine.Graphics.PrimitiveDraw.QueueLine(nodeBL, nodeTL, Color.MonoGameOrange, false);
                }
                // Set after drawing on every frame the flag is on, so the physics service keeps
                // the debug flag enabled while tree widgets are shown.
                physServ.EnableDebugCollisions = true;
            }

            if (Engine.DrawPhysicsDebugInfo)
            {
                PhysicsCollisionResolutionService physServ = systemProvider.GetSystem<Systems.IServiceManagerSystem>().GetService<PhysicsCollisionResolutionService>();
                physServ.EnableDebugCollisions = true;
                // Drawn from the SAT info the physics service already holds, before this frame's
                // ghost-pair list is read.
                DoWidgetDrawSATCollision(Engine);
                List<Tuple<CollidingPrimitive, CollidingPrimitive>> allGhostVectors = physServ.AllDebugZeroIterationPossibleCollisions;
                foreach (Tuple<CollidingPrimitive, CollidingPrimitive> tup in allGhostVectors)
                {
                    Vector3 pos1 = tup.Item1.Position;
                    Vector3 pos2 = tup.Item2.Position;

                    if (tup.Item1.Collider is ColliderDataLine3D)
                    {
                        Vector3 line1Start = ((ColliderDataLine3D)tup.Item1.Collider).CollisionLine.Start;
                        Vector3 line1End = ((ColliderDataLine3D)tup.Item1.Collider).CollisionLine.End;
                        pos1 = ((line1End - line1Start) / 2f) + line1Start;
                    }
                    if (tup.Item2.Collider is ColliderDataLine3D)
                    {
                        Vector3 line1Start = ((ColliderDataLine3D)tup.Item2.Collider).CollisionLine.Start;
                        Vector3 line1End = ((ColliderDataLine3D)tup.Item2.Collider).CollisionLine.End;
                        pos2 = ((line1End - line1Start) / 2f) + line1Start;
                    }

                    pos1 += new Vector3(0, 0, 4f);
                    pos2 += new Vector3(0, 0, 4f);
                }

                // Falls back to iteration 0 when the stored key no longer exists in the
                // per-iteration contact dictionary.
                if (!physServ.AllDebugCollisionContactsPerIteration.ContainsKey(lastRenderedIteration))
                {
                    lastRenderedIteration = 0;
                }
            }
        }

        /// <summary>
        /// Counts uses of each axis vector within one DoWidgetDrawSATCollision call, so arrows on
        /// the same axis are pushed further sideways instead of overlapping. Keys match only on
        /// exact Vector3 equality. The map is cleared once per call rather than per collision, so
        /// two collisions that share an axis also stack.
        /// </summary>
        Dictionary<Vector3, float> satDebugNormalOffsets;

        /// <summary>
        /// Colors for one collision's SAT diagram: the axis arrow (plain, chosen or invalidated),
        /// A's and B's projection bars, and the overlap arrow in normal or reversed direction.
        /// </summary>
        public struct SATArrowsColorScheme
        {
            public Color AxisColor;
            public Color ChosenAxisColor;
            public Color InvalidatedAxisColor;
            public Color EdgeAColor;
            public Color EdgeBColor;
            public Color OverlappedColor;
            public Color ReversedColor;

            public SATArrowsColorScheme(Color axisColor, Color chosenAxisColor, Color invalidatedAxisColor, Color edgeAColor,
                Color edgeBColor, Color overlappedColor, Color reversedColor)
            {
                AxisColor = axisColor;
                ChosenAxisColor = chosenAxisColor;
                InvalidatedAxisColor = invalidatedAxisColor;
                EdgeAColor = edgeAColor;
                EdgeBColor = edgeBColor;
                OverlappedColor = overlappedColor;
                ReversedColor = reversedColor;
            }
        }
        SATArrowsColorScheme SATLinesColorsColission1;
        SATArrowsColorScheme SATLinesColorsColission2;
        SATArrowsColorScheme[] AllSATLinesColorSchemes;
        /// <summary>
        /// For each entry in DebugSATCollisionInfo that found a collision, draws a pink marker at
        /// the collision centre and one diagram per projected axis. Each diagram is an arrow along
        /// the axis, offset sideways from the centre, with three parallel tracks beside it showing
        /// A's projection, B's projection and the overlap.
        /// </summary>
        private void DoWidgetDrawSATCollision(EngineInstance engine)
        {
            PhysicsCollisionResolutionService phys = systemProvider.GetSystem<Systems.IServiceManagerSystem>().GetService<PhysicsCollisionResolutionService>();
            int colorSchemeIndex = 0;

            satDebugNormalOffsets.Clear();
            for(int i = 0; i < phys.DebugSATCollisionInfo.Count; i++)
            {
                DebugSATCollisionResolution satInfo = phys.DebugSATCollisionInfo[i];
                // Entries without a collision draw nothing but still advance colorSchemeIndex
                // below, so the scheme depends on list position, not on the count of found
                // collisions.
                if (satInfo.CollisionFound)
                {
                    SATArrowsColorScheme colorLinesColor = AllSATLinesColorSchemes[colorSchemeIndex];

                    engine.Graphics.PrimitiveDraw.QueueCircle(satInfo.CollisionCenter, .15f, 10, Color.Pink, false);
                    for (int axisIndex = 0; axisIndex < satInfo.ProjectedAxes.Length; axisIndex++)
                    {
                        DebugSATAxisCalculation axisInfo = satInfo.ProjectedAxes[axisIndex];

                        // Invalidated wins over chosen, which wins over the plain color, because
                        // the checks assign in that order.
                        Color axisColor = colorLinesColor.AxisColor;
                        if (axisInfo.IsChosenAxis)
                        {
                            axisColor = colorLinesColor.ChosenAxisColor;
                        }
                        if (axisInfo.IsInvalidated)
                        {
                            axisColor = colorLinesColor.InvalidatedAxisColor;
                        }

                        //Render the axes that were considered!
                        float offsetDistance = 1f;
                        // TryGetValue leaves offsetDistance at 0 on a miss, so it is set back to
                        // 1. The first use of an axis is drawn 1 unit from the centre and stores
                        // 2; the second use is drawn at 2, and so on.
                        if (!satDebugNormalOffsets.TryGetValue(axisInfo.Axis, out offsetDistance))
                        {
                            offsetDistance = 1;
                        }
                        satDebugNormalOffsets[axisInfo.Axis] = offsetDistance + 1;

                        Vector3 offsetAxis = axisInfo.Axis;
                        // Counterclockwise perpendicular of the axis in XY, normalized, so the
                        // sideways offset is in world units whatever the axis length.
                        Vector3 offsetPerp = new Vector3(-offsetAxis.Y, offsetAxis.X, 0);
                        offsetPerp.Normalize();
                        Vector3 axisStart = satInfo.CollisionCenter + (offsetPerp * offsetDistance);
                        // offsetDistance is reused as half the span. With AbsoluteSpan 3 the arrow
                        // runs from -1.5 to +1.5 times the axis vector around axisStart, so its
                        // length also scales with the axis vector's own length.
                        offsetDistance = axisInfo.AbsoluteSpan * .5f;
                        Vector3 auxAxisStart = axisStart - (offsetAxis * offsetDistance);
                        Vector3 auxAxisEnd = axisStart + (offsetAxis * offsetDistance);

                        engine.Graphics.PrimitiveDraw.QueueArrow(auxAxisStart, auxAxisEnd, .2f, .2f, axisColor, false);

                        // Three tracks 0.1, 0.2 and 0.3 beside the arrow: A's projection, B's
                        // projection, then the overlap.
                        const float toEdgeDistance = .1f;
                        Vector3 toEdgeStartA = auxAxisStart + (offsetPerp * toEdgeDistance);
                        Vector3 toEdgeStartB = auxAxisStart + (offsetPerp * toEdgeDistance * 2);
                        Vector3 toEdgeStartOverlap = auxAxisStart + (offsetPerp * toEdgeDistance * 3);

                        float fullSpan = axisInfo.AbsoluteSpan;
                        Color edgeAColor = colorLinesColor.EdgeAColor;
                        Color edgeBColor = colorLinesColor.EdgeBColor;
                        Color edgeOverlapColor = colorLinesColor.OverlappedColor;

                        // When FloatInRange treats MaxA - MinA as within float.Epsilon, A projects
                        // to a point and gets a small circle. Otherwise a bar runs from PercMinA
                        // to PercMaxA of the span, measured from auxAxisStart. With span 3,
                        // PercMinA 0.2 and PercMaxA 0.6, the bar covers 0.6 to 1.8 along the axis.
                        if (MathHelpers.VectorHelper.FloatInRange(axisInfo.MaxA - axisInfo.MinA, float.Epsilon))
                        {
                            engine.Graphics.PrimitiveDraw.QueueCircle(toEdgeStartA + (offsetAxis * fullSpan * axisInfo.PercMaxA), .1f, 10, edgeAColor, false);
                        }
                        else
                        {
                            engine.Graphics.PrimitiveDraw.QueueLine(toEdgeStartA + (offsetAxis * fullSpan * axisInfo.PercMinA), toEdgeStartA + (offsetAxis * fullSpan * axisInfo.PercMaxA), edgeAColor, false);
                        }

                        // Same point-or-bar choice for B, drawn on the second track.
                        if (MathHelpers.VectorHelper.FloatInRange(axisInfo.MaxB - axisInfo.MinB, float.Epsilon))
                        {
                            engine.Graphics.PrimitiveDraw.QueueCircle(toEdgeStartB + (offsetAxis * fullSpan * axisInfo.PercMaxB), .1f, 10, edgeBColor, false);
                        }
                        else
                        {
                            engine.Graphics.PrimitiveDraw.QueueLine(toEdgeStartB + (offsetAxis * fullSpan * axisInfo.PercMinB), toEdgeStartB + (offsetAxis * fullSpan * axisInfo.PercMaxB), edgeBColor, false);
                        }

                        // The overlap arrow starts at A's minimum on the third track and runs
                        // OverlapAmount / fullSpan along the axis; an overlap of 1.5 with span 3
                        // gives a length of 0.5 times the axis vector.
                        if (axisInfo.OverlapAmount > 0)
                        {
                            Vector3 actualToEdgeStart = toEdgeStartOverlap + (offsetAxis * fullSpan * axisInfo.PercMinA);
                            Vector3 actualToEdgeEnd = actualToEdgeStart + (offsetAxis * (axisInfo.OverlapAmount / fullSpan));
                            // A direction of -1 swaps the endpoints so the arrow points back
                            // toward A's minimum, and switches it to the reversed color.
                            if (axisInfo.OverlapDirection == -1)
                            {
                                edgeOverlapColor = colorLinesColor.ReversedColor;
                                //Invert direction of arrow!
                                Vector3 tempHolder = actualToEdgeStart;
                                actualToEdgeStart = actualToEdgeEnd;
                                actualToEdgeEnd = tempHolder;
                            }
                            engine.Graphics.PrimitiveDraw.QueueArrow(actualToEdgeStart, actualToEdgeEnd, .2f, .2f, edgeOverlapColor, false);
                        }
                    }
                }

                // Advances once per list entry and stays at the last scheme after that.
                if(colorSchemeIndex < AllSATLinesColorSchemes.Length - 1)
                {
                    colorSchemeIndex++;
                }
            }
        }

        /// <summary>
        /// Depth-first walk that outlines each node's box, links each stored primitive to the node
        /// centre, and outlines that primitive's bounding box; a null child ends that branch.
        /// </summary>
        private void TraceTree(EngineInstance Engine, QuadTreeNode<CollidingPrimitive> curNode, Color col, int layer)
        {
            if (curNode == null)
                return;

            // Shrinks each deeper layer by 0.1 per side so nested node boxes don't draw on top of
            // each other. At layer 2, a box with X 0, Y 10, W 8, H 8 becomes X 0.2, Y 9.8, W 7.6,
            // H 7.6; Y moves down because it is treated as the top edge.
            Vector3 layerNudge = new Vector3(0.1f * layer, 0.1f * layer, 0);
            QuadTrees.RectangleF bbox = curNode.NodeBoundingBox;
            bbox.X = bbox.X + layerNudge.X;
            bbox.Y = bbox.Y - layerNudge.Y;
            bbox.Width = bbox.Width - (layerNudge.X * 2);
            bbox.Height = bbox.Height - (layerNudge.Y * 2);
            // All tree lines are drawn at world z 4.
            float hardcodedOffset = 4f;
            Vector3 zOffsetter = new Vector3(0, 0, hardcodedOffset);

            Vector3 nodeTL = new Vector3(bbox.X, bbox.Y, 0) + zOffsetter;
            Vector3 nodeBR = new Vector3(bbox.Right, bbox.Bottom, 0) + zOffsetter;
            Vector3 nodeTR = new Vector3(nodeBR.X, nodeTL.Y, nodeTL.Z);
            Vector3 nodeBL = new Vector3(nodeTL.X, nodeBR.Y, nodeTL.Z);
            // The centre uses Y - Height / 2, treating Y as the top with the box extending toward
            // lower Y.
            Vector3 nodeCenter = new Vector3(bbox.X + (bbox.Width / 2), bbox.Y - (bbox.Height / 2), 0) + zOffsetter;
            Engine.Graphics.PrimitiveDraw.QueueLine(nodeTL, nodeTR, col, false);
            Engine.Graphics.PrimitiveDraw.QueueLine(nodeTR, nodeBR, col, false);
            Engine.Graphics.PrimitiveDraw.QueueLine(nodeBR, nodeBL, col, false);
            Engine.Graphics.PrimitiveDraw.QueueLine(nodeBL, nodeTL, col, false);

            foreach (QuadTreeNodeContent<CollidingPrimitive> collider in curNode.Content)
            {
                Vector3 pos1 = collider.Content.Position;
                CollidingPrimitive content = collider.Content;
                IColliderData resultCollider = content.Collider;
                // Line colliders are linked from their midpoint, which also gets the z offset;
                // other primitives are linked from their Position as is.
                Vector3 linePos1 = pos1;
                if (resultCollider is ColliderDataLine3D)
                {
                    Vector3 line1Start = ((ColliderDataLine3D)resultCollider).CollisionLine.Start;
                    Vector3 line1End = ((ColliderDataLine3D)resultCollider).CollisionLine.End;
                    linePos1 = ((line1End - line1Start) / 2f) + line1Start + zOffsetter;
                }
                Engine.Graphics.PrimitiveDraw.QueueLine(linePos1, nodeCenter, col, false);

                QuadTrees.RectangleF colliderBBox = collider.Content.BoundingBox;

                Vector3 colliderTL = new Vector3(colliderBBox.X, colliderBBox.Y, 0) + zOffsetter;
                Vector3 colliderBR = new Vector3(colliderBBox.Right, colliderBBox.Bottom, 0) + zOffsetter;
                Vector3 colliderTR = new Vector3(colliderBR.X, colliderTL.Y, colliderTL.Z);
                Vector3 colliderBL = new Vector3(colliderTL.X, colliderBR.Y, colliderTL.Z);
                Engine.Graphics.PrimitiveDraw.QueueLine(colliderTL, colliderTR, col, false);
                Engine.Graphics.PrimitiveDraw.QueueLine(colliderTR, colliderBR, col, false);
                Engine.Graphics.PrimitiveDraw.QueueLine(colliderBR, colliderBL, col, false);
                Engine.Graphics.PrimitiveDraw.QueueLine(colliderBL, colliderTL, col, false);
            }

            // Only the root is white. Every deeper node takes its color from its quadrant (BL red,
            // TL purple, TR green, BR yellow), whatever its depth.
            TraceTree(Engine, curNode.ChildBL, Color.Red, layer + 1);
            TraceTree(Engine, curNode.ChildTL, Color.Purple, layer + 1);
            TraceTree(Engine, curNode.ChildTR, Color.Green, layer + 1);
            TraceTree(Engine, curNode.ChildBR, Color.Yellow, layer + 1);
        }
    }
}
