/*
 * A system that exposes an EngineInstance.
 */
namespace CaldaTra.Engine.Systems
{
    public interface IEngineSystem : ISystem
    {
        EngineInstance Engine { get; }
    }
}
