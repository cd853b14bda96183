/*
 * Holds engine systems keyed by the type they are registered under, and runs their initialization
 * at registration. Registering one system at a time initializes it before later ones exist.
 * RegisterSystems adds a whole batch first, then runs Initialize on each, then PostInitialize on
 * each, so systems in a batch can look each other up.
 */
using System;
using System.Collections.Generic;


namespace CaldaTra.Engine.Systems
{
  public class BasicSystemProvider : ISystemProvider
  {
    Dictionary<Type, ISystem> registeredSystems;

    public BasicSystemProvider()
    {
      registeredSystems = new Dictionary<Type, ISystem>();
    }

    public ulong RuntimeInstanceId { get; private set; }


    /// <summary>
    /// Lookup is by the type argument, not the object's class, so a system is only found under the
    /// exact type it was registered with. Unknown types give null.
    /// </summary>
    public T GetSystem<T>() where T : class, ISystem
    {
      ISystem system;
      if (registeredSystems.TryGetValue(typeof(T), out system))
      {
        return (T)system;
      }

      return null;
    }


    public void RegisterSystem<T>(T systemToRegister) where T : class, ISystem
    {
      // Registering again under the same type replaces the earlier system and initializes the new
      // one.
      registeredSystems[typeof(T)] = systemToRegister;
      systemToRegister.Initialize(this);
      systemToRegister.PostInitialize(this);
    }


    /// <summary>
    /// The two arrays are paired by index, and the types array sets how many entries are used.
    /// </summary>
    public void RegisterSystems(Type[] types, ISystem[] systems)
    {
      for (int i = 0; i < types.Length; ++i)
      {
        registeredSystems[types[i]] = systems[i];
      }

      for (int i = 0; i < types.Length; ++i)
      {
        systems[i].Initialize(this);
      }

      for (int i = 0; i < types.Length; ++i)
      {
        systems[i].PostInitialize(this);
      }
    }


    public bool TryGetSystem<T>(out T system) where T : class, ISystem
    {
      system = null;

      ISystem found;
      bool doesExist = registeredSystems.TryGetValue(typeof(T), out found);
      if (doesExist)
      {
        system = (T)found;
      }

      return doesExist;
    }
  }
}
