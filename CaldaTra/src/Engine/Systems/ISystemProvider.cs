/*
 * Registry where systems are stored and fetched by type, with a bool-returning Try form and batch
 * registration.
 */
using System;

namespace CaldaTra.Engine.Systems
{
    public interface ISystemProvider
    {
        ulong RuntimeInstanceId { get; }

        bool TryGetSystem<T>(out T system) where T : class, ISystem;

        T GetSystem<T>() where T : class, ISystem;
        void RegisterSystem<T>(T systemToRegister) where T : class, ISystem;
        void RegisterSystems(Type[] types, ISystem[] systems);
    }

}
