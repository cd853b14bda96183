/*
 * Contract for registering AssetFactoryBase instances and fetching one back by its concrete type
 * T.
 */
using CaldaTra.Engine.AssetManagement;

namespace CaldaTra.Engine.Systems
{
    public interface IAssetFactorySystem : ISystem
    {
        void RegisterAssetFactory(AssetFactoryBase Factory);

        T AssetFactory<T>() where T : AssetFactoryBase;
    }
}
