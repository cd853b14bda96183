/*
 * Caches content by asset name, so each name is read once and then served from memory, and tracks
 * what must be disposed when an entry leaves the cache. Load reads missing assets through the base
 * ReadAsset and records the asset and any nested disposables the reader reports.
 * RegisterNativeContent adds objects built elsewhere under a name. Unload() disposes and forgets
 * everything, and Unload(name) does the same for one entry; an entry stays until one of them
 * removes it.
 */
namespace CaldaTra.Engine.ContentTypes;

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;
using CaldaTra.Engine.Systems;

public class ControlledContentManager : ContentManager
{
    /// <summary>
    /// Every cached asset by name; NativeContentExists and NativeContentItemCount report on this
    /// map.
    /// </summary>
    private Dictionary<string, object> _cachedItems;
    private Dictionary<string, IDisposable> _cachedDisposables;
    /// <summary>
    /// Disposables reported while reading an asset, keyed by the asset's name; only Load fills it,
    /// so registered content has no entry.
    /// </summary>
    private Dictionary<string, List<IDisposable>> _nestedDisposables;

    private Microsoft.Xna.Framework.Graphics.GraphicsDevice Graphics;
    private ILogSystem Log;

    public ControlledContentManager(IServiceProvider serviceProvider, Microsoft.Xna.Framework.Graphics.GraphicsDevice Graphics, ILogSystem log)
        : base(serviceProvider)
    {
        Log = log;
        _cachedItems = new Dictionary<string, object>();
        _cachedDisposables = new Dictionary<string, IDisposable>();
        _nestedDisposables = new Dictionary<string, List<IDisposable>>();
        RootDirectory = "Content";
        this.Graphics = Graphics;
    }


    public override T Load<T>(string assetName)
    {
        // A name that is already cached returns the stored object even if it was cached as another
        // type, and then the cast at the end throws InvalidCastException.
        if (!_cachedItems.TryGetValue(assetName, out object asset))
        {
            // ReadAsset creates a fresh instance and does not use the base cache; the callback
            // collects the nested disposables of this asset.
            var nested = new List<IDisposable>();
            asset = ReadAsset<T>(assetName, nested.Add);
            // Entries are added only after ReadAsset returns, so a read that throws leaves nothing
            // cached under that name.
            _cachedItems.Add(assetName, asset);
            _nestedDisposables.Add(assetName, nested);
            if (asset is IDisposable)
            {
                _cachedDisposables.Add(assetName, (IDisposable)asset);
                Log.LogVerbose("Cached managed content {0}", assetName);
            }
        }

        return (T)asset;
    }


    public override void Unload()
    {
        _cachedItems.Clear();
        foreach (var disposable in _cachedDisposables.Values)
        {
            disposable.Dispose();
        }

        _cachedDisposables.Clear();
        // Nested disposables are disposed after all the top-level assets.
        foreach (var nestedList in _nestedDisposables.Values)
        {
            foreach (var nested in nestedList)
            {
                nested.Dispose();
            }
        }

        _nestedDisposables.Clear();
    }


    public void Unload(string assetName)
    {
        if (_cachedDisposables.ContainsKey(assetName))
        {
            Log.LogVerbose("Unloaded disposable managed content {0}", assetName);

            _cachedDisposables[assetName].Dispose();
            _cachedDisposables.Remove(assetName);
        }
        else
        {
            Log.LogVerbose("Unloaded nondisposable managed content {0}", assetName);
        }

        // Registered content and names that were never cached have no nested list, so for them
        // this lookup and the removals do nothing.
        if (_nestedDisposables.TryGetValue(assetName, out List<IDisposable> nestedList))
        {
            foreach (var nested in nestedList)
            {
                nested.Dispose();
            }

            _nestedDisposables.Remove(assetName);
        }

        _cachedItems.Remove(assetName);
    }


    private void recordDisposable(IDisposable disposable)
    {

    }


    public bool NativeContentExists(string name)
    {
        return _cachedItems.ContainsKey(name);
    }

    public int NativeContentItemCount()
    {
        return _cachedItems.Keys.Count;
    }

    public void RegisterNativeContent(string assetName, object asset)
    {
        // Dictionary.Add throws ArgumentException if the name is already cached, whether by Load
        // or by an earlier registration.
        _cachedItems.Add(assetName, asset);
        if (asset is IDisposable)
        {
            _cachedDisposables.Add(assetName, (IDisposable)asset);
            Log.LogVerbose("Cached disposable managed content {0}", assetName);
        }
        else
        {
            Log.LogVerbose("Cached nondisposable managed content {0}", assetName);
        }
    }

}
