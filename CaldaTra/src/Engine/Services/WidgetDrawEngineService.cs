/*
 * When DrawWidgets is set, queues 5-unit lines from the world origin along X (red), Y (green) and
 * Z (blue), then walks the active scene's CUIManager components. For each manager it reads its
 * entity's world matrix and goes through the manager's screens. PURPLETHECHILDREN recursively
 * marks ImagePanel controls in a control tree with magenta circles, using a world matrix passed in
 * unchanged.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using System.Collections.Generic;


using Color = Microsoft.Xna.Framework.Color;

namespace CaldaTra.Engine.Services
{
    public class WidgetDrawEngineService : BaseService
    {
        public WidgetDrawEngineService(int PassPriority, ISystemProvider systemProvider) : base("WidgetDrawEngineService", PassPriority, systemProvider)
        { }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            // Runs the base service step before any widget drawing.
            base.Service(Engine, time);

            if(Engine.DrawWidgets)
            {
                Engine.Graphics.PrimitiveDraw.QueueLine(Vector3.Zero, new Vector3(5f, 0, 0), Color.Red, false);
                Engine.Graphics.PrimitiveDraw.QueueLine(Vector3.Zero, new Vector3(0, 5f, 0), Color.Green, false);
                Engine.Graphics.PrimitiveDraw.QueueLine(Vector3.Zero, new Vector3(0, 0, 5f), Color.Blue, false);

                List<ObjectHandle> UIManagers = Engine.SceneManager.ActiveScene.Ref.FindComponentsOfBaseType<CUIManager>();
                foreach(ObjectHandle uiManHandle in UIManagers)
                {
                    // The handles come from a base-type search, so each BaseRef is cast back to
                    // CUIManager.
                    CUIManager uiMan = uiManHandle.BaseRef as CUIManager;
                    Matrix mat = uiMan.EntityHandle.Ref.GetComponent<CTransform>().Ref.WorldTransformation;
                    foreach (ObjectHandle<UIScreen> uiScreenHandle in uiMan.ScreenManager.Ref.AllScreens)
                    {
                    }
                }
            }
        }

        private void PURPLETHECHILDREN(EngineInstance Engine, UIControl ctrl, Matrix world)
        {
            // Exact type match only: a subclass of ImagePanel fails GetType().Equals and gets no
            // circle, though its children are still visited.
            if (ctrl.GetType().Equals(typeof(ImagePanel)))
            {
                // ActualY is negated so that larger UI offsets map to lower world Y before the
                // world matrix is applied.
                Vector3 panelTopLeft = Vector3.Transform(new Vector3(ctrl.ActualX, -ctrl.ActualY, 0), world);
                Vector3 panelBottomRight = Vector3.Transform(new Vector3(ctrl.ActualX + ctrl.ActualWidth, -(ctrl.ActualY + ctrl.ActualHeight), 0), world);
                // The centre works out to panelBottomRight, and the radius is the length of the
                // panel's transformed diagonal.
                Engine.Graphics.PrimitiveDraw.QueueCircle(panelTopLeft + (panelBottomRight - panelTopLeft), (panelBottomRight - panelTopLeft).Length(), 10, Color.Magenta, false);
            }
            foreach (UIControl child in ctrl.Children)
            {
                PURPLETHECHILDREN(Engine, child, world);
            }
        }
    }
}
