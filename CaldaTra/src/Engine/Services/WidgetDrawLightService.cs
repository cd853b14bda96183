/*
 * For each entity pairing a CTransform with an SDirectionalLight, and only while DrawWidgets is
 * set, queues one line from the transform's Position along the light's direction, rotated by the
 * transform. The line is drawn in the light's diffuse color. Because the direction is normalized
 * after rotation, every line is 4 units long whatever the magnitude of LightDirection.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Lights;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.Services
{
    using ComponentCollection = CaldaTra.Engine.Services.DoubleComponent<CaldaTra.Engine.Entities.CTransform, CaldaTra.Engine.Lights.SDirectionalLight>.ComponentCollection;

    public class WidgetDrawLightService : EntityBaseService<DoubleComponent<CTransform, SDirectionalLight>>
    {
        public WidgetDrawLightService(int PassPriority, ISystemProvider systemProvider) : base("WidgetDrawLightService", PassPriority, systemProvider)
        { }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            if (Engine.DrawWidgets)
            {
                List<ComponentCollection> lightComponents = RegisteredComponents.RegisteredComponents;
                for (int i = 0; i < lightComponents.Count; i++)
                {
                    SDirectionalLight light = lightComponents[i].ComponentB;
                    Vector3 direction = light.LightDirection;
                    // LightDirection is stored relative to the transform, so it is rotated by the
                    // transform's Rotation before being drawn in world space.
                    direction = Vector3.Transform(direction, lightComponents[i].ComponentA.Rotation);
                    direction.Normalize();

                    Vector3 worldPos = lightComponents[i].ComponentA.Position;
                    Vector3 end = worldPos + (direction * 4);

                    Engine.Graphics.PrimitiveDraw.QueueLine(worldPos, end, light.DiffuseColor, false);
                }
            }
        }
    }
}
