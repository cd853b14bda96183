/*
 * Declares the system that holds registered services and runs them through pre-update, update and
 * render paths, each given the frame's GameTime. Services are found by type or by an int pass
 * priority, and entities are registered and removed here too.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Services;

namespace CaldaTra.Engine.Systems
{
    public interface IServiceManagerSystem : ISystem
    {
        void RegisterService<T>(BaseService Service);

        void ServicePreUpdatePath(GameTime time);
        void ServiceUpdatePath(GameTime time);
        void ServiceRenderPath(GameTime time);

        void RegisterEntity(EntityBase Entity);
        void RemoveEntity(EntityBase Entity);
        BaseService GetService(int PassPriority);
        T GetService<T>() where T : BaseService;
        void RemoveEntity();

        string ServiceHierarchy();
        void EnableService(int servicePriority);
        void DisableService(int servicePriority);
    }
}
