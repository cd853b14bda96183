/*
 * For each registered pair of a transform and a tile map layer, queues a closed four-line
 * rectangle built from the layer's two corner bounds, but only while the engine's DrawWidgets flag
 * is on.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using System.Collections.Generic;

namespace CaldaTra.Engine.Services
{
    using ComponentCollection = CaldaTra.Engine.Services.DoubleComponent<CaldaTra.Engine.Entities.CTransform, CaldaTra.Engine.Entities.CTileMapLayer>.ComponentCollection;

    /// <summary>
    /// Outlines each tile map layer's bounds in purple at z 0.01.
    /// </summary>
    public class WidgetDrawTiledMapGridService : EntityBaseService<DoubleComponent<CTransform, CTileMapLayer>>
    {
        public WidgetDrawTiledMapGridService(int PassPriority, ISystemProvider systemProvider) : base("WidgetDrawTiledMapGridService", PassPriority, systemProvider)
        { }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            // The base pass runs before the flag check, so it still runs each frame even when
            // widgets are off.
            base.Service(Engine, time);
            if (Engine.DrawWidgets)
            {
                List<ComponentCollection> mapLayerComponents = RegisteredComponents.RegisteredComponents;
                for (int i = 0; i < mapLayerComponents.Count; i++)
                {
                    ComponentCollection comp = mapLayerComponents[i];
                    // Corners come only from these two points; e.g. bounds (0,0) and (10,-5) with
                    // position (2,3,0) give tl (2,3,0.01) and br (12,-2,0.01).
                    Vector2 minBounds = comp.ComponentB.BoundsTopLeft;
                    Vector2 maxBounds = comp.ComponentB.BoundsBottomRight;
                    CTransform trans = comp.ComponentA;

                    // Only the position is added, so rotation and scale of the transform are not
                    // shown in the outline.
                    Vector3 tl = new Vector3(minBounds.X, minBounds.Y, 0.01f) + trans.Position;
                    // The position's z adds to the 0.01 lift, so a layer placed off z 0 has its
                    // outline moved along z too.
                    Vector3 tr = new Vector3(maxBounds.X, minBounds.Y, 0.01f) + trans.Position;
                    Vector3 bl = new Vector3(minBounds.X, maxBounds.Y, 0.01f) + trans.Position;
                    Vector3 br = new Vector3(maxBounds.X, maxBounds.Y, 0.01f) + trans.Position;

                    // The edges run tl, tr, br, bl and back to tl, closing the outline.
                    Engine.Graphics.PrimitiveDraw.QueueLine(tl, tr, Color.Purple, false);
                    Engine.Graphics.PrimitiveDraw.QueueLine(tr, br, Color.Purple, false);
                    Engine.Graphics.PrimitiveDraw.QueueLine(br, bl, Color.Purple, false);
                    Engine.Graphics.PrimitiveDraw.QueueLine(bl, tl, Color.Purple, false);
                }
            }
        }
    }
}
