/*
 * Contract for objects that can produce an IPhysicsDebugObject for physics debugging.
 */
namespace CaldaTra.Engine.Physics
{
    public interface IPhysicsDebugGenerator
    {
        public IPhysicsDebugObject GenerateDebug();
    }
}
