using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.AssetManagement
{
    /// <summary>
    /// Base of every asset factory held by the <see cref="IAssetFactorySystem"/>. A factory is
    /// initialized once, when it is registered, with the system provider whose assets it creates.
    /// </summary>
    public abstract class AssetFactoryBase
    {
        /// <summary>
        /// The name shown for an asset of this factory's kind that was given no name.
        /// </summary>
        public abstract string EmptyAssetName { get; }

        /// <summary>
        /// The system provider the created assets belong to; it becomes their origin provider.
        /// </summary>
        protected ISystemProvider ContentExporter { get; private set; }

        protected ILogSystem LogSystem { get; private set; }

        /// <summary>
        /// Runs when the factory is registered. Factories registered earlier can already be looked
        /// up from here.
        /// </summary>
        public virtual void Initialize(ISystemProvider systemProvider)
        {
            ContentExporter = systemProvider;
            LogSystem = systemProvider.GetSystem<ILogSystem>();
        }
    }
}
