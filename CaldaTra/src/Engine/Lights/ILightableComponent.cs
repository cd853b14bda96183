using CaldaTra.Engine.Entities;

namespace CaldaTra.Engine.Lights
{
    /// <summary>
    /// Implemented by components that pick which lights affect them.
    /// </summary>
    public interface ILightableComponent
    {
        /// <summary>
        /// Assigns the best light sources onto each sprite.
        /// </summary>
        void CalculateLightPriorities(CTransform Transform);
    }
}
