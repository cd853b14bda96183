/*
 * Exposes the EngineInstance passed at construction through the system provider; both
 * initialization hooks do nothing.
 */
namespace CaldaTra.Engine.Systems
{
  public class EngineSystem : IEngineSystem
  {
    public EngineInstance Engine { get; private set; }


    public EngineSystem(EngineInstance engine)
    {
      Engine = engine;
    }

    public void Initialize(ISystemProvider provider) { }
    public void PostInitialize(ISystemProvider provider) { }
  }
}
