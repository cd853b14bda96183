/*
 * Keeps one asset factory per concrete factory class and hands each out by type. The constructor
 * only stores the content manager and graphics device. Initialize then caches the provider and
 * log, and PostInitialize builds the default factories, each of which receives that provider when
 * it is registered. Registration and lookup both use the log, so they only work after Initialize.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using Microsoft.Xna.Framework.Graphics;


namespace CaldaTra.Engine.Systems
{
  public class AssetFactorySystem : IAssetFactorySystem
  {
    /// <summary>
    /// Keyed by the factory's runtime class, so a lookup by a base class finds nothing.
    /// </summary>
    private Dictionary<Type, AssetFactoryBase> registeredAssetFactories;
    private ISystemProvider provider;
    private ControlledContentManager content;
    private GraphicsDevice graphics;
    private ILogSystem Log;

    public AssetFactorySystem(ControlledContentManager content, GraphicsDevice graphics)
    {
      registeredAssetFactories = new Dictionary<Type, AssetFactoryBase>();
      this.content = content;
      this.graphics = graphics;
    }

    public void Initialize(ISystemProvider provider)
    {
      this.Log = provider.GetSystem<ILogSystem>();
      this.provider = provider;
    }

    public void PostInitialize(ISystemProvider provider)
    {
      initializeDefaultFactories(content, graphics);
    }


    private void initializeDefaultFactories(ControlledContentManager content, GraphicsDevice graphics)
    {
      RegisterAssetFactory(new NativeAssetFactory(content, graphics));
      RegisterAssetFactory(new MaterialFactory());
      RegisterAssetFactory(new TextureFactory());
      RegisterAssetFactory(new SpriteAtlasFactory());
      RegisterAssetFactory(new SceneFactory());
      RegisterAssetFactory(new ModelFactory());
      RegisterAssetFactory(new ShaderFactory());
      RegisterAssetFactory(new TextureFontFactory());
    }


    /// <summary>
    /// Logs, then throws KeyNotFoundException, when no factory of exactly class T is registered.
    /// </summary>
    public T AssetFactory<T>() where T : AssetFactoryBase
    {
      if (!registeredAssetFactories.ContainsKey(typeof(T)))
      {
        Log.LogError("Could not find AssetFactory of Type {0}", typeof(T));
        throw new KeyNotFoundException();
      }

      return (T)registeredAssetFactories[typeof(T)];
    }


    public void RegisterAssetFactory(AssetFactoryBase Factory)
    {
      if (Factory == null)
      {
        throw new ArgumentNullException("Factory");
      }

      // A second factory of the same class is logged and dropped. The first one stays, and the
      // newcomer is never initialized.
      if (registeredAssetFactories.ContainsKey(Factory.GetType()))
      {
        Log.LogError("A registered AssetFactory of Type {0} already exists!", Factory.GetType());
      }
      else
      {
        registeredAssetFactories.Add(Factory.GetType(), Factory);
        Factory.Initialize(provider);
      }
    }
  }
}
