/*
 * Setup contract for engine systems: both stages receive the system provider.
 */
namespace CaldaTra.Engine.Systems
{
    public interface ISystem
    {
        void Initialize(ISystemProvider provider);
        void PostInitialize(ISystemProvider provider);
    }
}
