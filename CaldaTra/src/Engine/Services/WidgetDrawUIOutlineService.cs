/*
 * Draws debug outlines around UI controls when the engine's DrawUIWidgets flag is on. For each
 * entity that has both a transform and a UI manager, it picks a matrix into world or screen space.
 * It then recursively walks the control tree of the manager's last screen, queuing four lines per
 * control. The outline colour depends on tree depth and comes from a palette that grows with grey
 * entries for deeper trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace CaldaTra.Engine.Services
{
    public class WidgetDrawUIOutlineService : EntityBaseService<DoubleComponent<CTransform, CUIManager>>
    {
        /// <summary>
        /// Palette indexed by control depth: 21 preset entries, extended by ColorForDepth and kept
        /// across frames.
        /// </summary>
        private List<Color> colorList;

        public WidgetDrawUIOutlineService(int PassPriority, ISystemProvider systemProvider)
            : base("WidgetDrawUIOutlineService", PassPriority, systemProvider)
        {
            colorList = new List<Color>
            {
                Color.Red,
                Color.Orange,
                Color.Yellow,
                Color.Green,
                Color.Blue,
                Color.Teal,
                Color.Purple,
                Color.Red * 0.75f,
                Color.Orange * 0.75f,
                Color.Yellow * 0.75f,
                Color.Green * 0.75f,
                Color.Blue * 0.75f,
                Color.Teal * 0.75f,
                Color.Purple * 0.75f,
                Color.Red * 0.5f,
                Color.Orange * 0.5f,
                Color.Yellow * 0.5f,
                Color.Green * 0.5f,
                Color.Blue * 0.5f,
                Color.Teal * 0.5f,
                Color.Purple * 0.5f
            };
        }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            if (Engine.DrawUIWidgets)
            {
                List<DoubleComponent<CTransform, CUIManager>.ComponentCollection> components = RegisteredComponents.RegisteredComponents;
                for (int i = 0; i < components.Count; i++)
                {
                    CTransform transform = components[i].ComponentA;
                    CUIManager ui = components[i].ComponentB;

                    Matrix worldToScreen = Matrix.Identity;
                    // World-space UIs use the entity's world transformation. Screen-space UIs are
                    // scaled from the UI layout size to the engine's screen size; for example, a
                    // 960-wide layout on a 1920-wide screen gives scaleX 2.
                    if (ui.RenderLocation == CUIManager.UIRenderLocation.WorldSpace)
                    {
                        worldToScreen = transform.WorldTransformation;
                    }
                    else
                    {
                        float scaleX = Engine.ScreenWidth / ui.ScreenManager.Ref.Width;
                        float scaleY = Engine.ScreenHeight / ui.ScreenManager.Ref.Height;
                        worldToScreen = Matrix.CreateScale(scaleX, scaleY, 1);
                    }

                    ScreenManager screenManager = ui.ScreenManager.Ref;

                    Vector2 screenSize = new Vector2(screenManager.Width, screenManager.Height);

                    if (screenManager.AllScreens.Count > 0)
                    {
                        UIControl screen = screenManager.AllScreens.Last().Ref;

                        // Only the last screen in AllScreens is outlined; the flag tells the line
                        // drawer whether the points are in screen space.
                        DebugTraceControl(Engine, screenManager.AllScreens.Last().Ref, 0, worldToScreen, Matrix.Identity, ui.RenderLocation == CUIManager.UIRenderLocation.ScreenSpace);
                    }
                }
            }
        }

        private void DebugTraceControl(EngineInstance Engine, UIControl currentParent, int depth, Matrix world, Matrix childAnimatedStuff, bool screenSpace)
        {
            // Children are visited first, so their outlines are queued before their parent's.
            for (int i = 0; i < currentParent.Children.Count; i++)
            {
                // Each child's render transform is multiplied onto the accumulated matrix; the
                // root screen starts from identity, so its own render transform is not applied.
                DebugTraceControl(Engine, currentParent.Children[i], depth + 1, world, childAnimatedStuff * currentParent.Children[i].UIRenderTransform.RenderTransformMatrix, screenSpace);
            }

            // Both corners take negated Y values and a fixed Z of 0.01 before transforming.
            Vector3 topLeft = new Vector3(currentParent.ActualX, -currentParent.ActualY, 0.01f);
            Vector3 bottomRight = new Vector3(currentParent.ActualX + currentParent.ActualWidth, -(currentParent.ActualY + currentParent.ActualHeight), 0.01f);

            // Render transforms are applied before the world or screen matrix.
            topLeft = Vector3.Transform(topLeft, childAnimatedStuff);
            bottomRight = Vector3.Transform(bottomRight, childAnimatedStuff);

            topLeft = Vector3.Transform(topLeft, world);
            bottomRight = Vector3.Transform(bottomRight, world);

            // The other two corners are built from the transformed pair, so the box stays
            // axis-aligned even if the matrices rotate.
            Vector3 topRight = new Vector3(bottomRight.X, topLeft.Y, topLeft.Z);
            Vector3 bottomLeft = new Vector3(topLeft.X, bottomRight.Y, topLeft.Z);

            Color colorToUse = ColorForDepth(depth);

            Engine.Graphics.PrimitiveDraw.QueueLine(topLeft, topRight, colorToUse, screenSpace);
            Engine.Graphics.PrimitiveDraw.QueueLine(topRight, bottomRight, colorToUse, screenSpace);
            Engine.Graphics.PrimitiveDraw.QueueLine(bottomRight, bottomLeft, colorToUse, screenSpace);
            Engine.Graphics.PrimitiveDraw.QueueLine(bottomLeft, topLeft, colorToUse, screenSpace);
        }

        private Color ColorForDepth(int depth)
        {
            // Missing depths are filled with opaque grey built from the requested depth, not from
            // each new index. For example, asking for depth 22 with 21 entries adds two entries,
            // both (22, 22, 22).
            while (depth >= colorList.Count)
            {
                colorList.Add(new Color(depth, depth, depth, 255));
            }

            return colorList[depth];
        }
        
    }
}
