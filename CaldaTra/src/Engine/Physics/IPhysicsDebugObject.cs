namespace CaldaTra.Engine.Physics
{
    /// <summary>
    /// A debug drawing of a physics object, as IPhysicsDebugGenerator.GenerateDebug returns it.
    /// Nothing in the engine builds or reads one yet, so it declares no members.
    /// </summary>
    public interface IPhysicsDebugObject
    {
    }
}
