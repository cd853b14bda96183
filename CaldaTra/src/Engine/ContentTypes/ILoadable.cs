/*
 * Content that loads and unloads through a system provider, reports HasLoaded, and raises an event
 * for each load and each unload.
 */
using System;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.ContentTypes;

public interface ILoadable
{
    bool HasLoaded { get; }

    void Load(ISystemProvider systemProvider);
    void Unload(ISystemProvider systemProvider);

    event EventHandler ObjectLoaded;
    event EventHandler ObjectUnloaded;
}
