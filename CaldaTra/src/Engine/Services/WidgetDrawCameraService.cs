/*
 * Set up as an entity service for entities that carry both a CTransform and a CameraBase, but its
 * Service override is empty, so it draws nothing.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.Entities;

namespace CaldaTra.Engine.Services;

public class WidgetDrawCameraService : EntityBaseService<DoubleComponent<CTransform, CameraBase>>
{
    public WidgetDrawCameraService(int PassPriority, ISystemProvider systemProvider) : base("WidgetDrawCameraService", PassPriority, systemProvider)
    {
    }

    public override void Service(EngineInstance Engine, GameTime time)
    {
    }
}
