/*
 * While DrawWidgets is set, draws each registered transform's basis as three lines from its
 * Position: Forward in blue, Right in red, Up in green.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System.Collections.Generic;

namespace CaldaTra.Engine.Services
{
    using ComponentCollection = CaldaTra.Engine.Services.SingleComponent<CaldaTra.Engine.Entities.CTransform>.ComponentCollection;

    public class WidgetDrawTransformService : EntityBaseService<SingleComponent<CTransform>>
    {
        public WidgetDrawTransformService(int PassPriority, ISystemProvider systemProvider) : base("WidgetDrawTransformService", PassPriority, systemProvider)
        { }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            if (Engine.DrawWidgets)
            {
                List<ComponentCollection> transformComponents = RegisteredComponents.RegisteredComponents;
                for (int i = 0; i < transformComponents.Count; i++)
                {
                    CTransform CT = transformComponents[i].ComponentA;
                    Vector3 loc = CT.Position;
                    // The vectors are added as returned, so each line's length equals that
                    // vector's length rather than a fixed size.
                    Engine.Graphics.PrimitiveDraw.QueueLine(loc, loc + CT.Forward, Color.Blue, false);
                    Engine.Graphics.PrimitiveDraw.QueueLine(loc, loc + CT.Right, Color.Red, false);
                    Engine.Graphics.PrimitiveDraw.QueueLine(loc, loc + CT.Up, Color.Green, false);
                }
            }
        }
    }
}
