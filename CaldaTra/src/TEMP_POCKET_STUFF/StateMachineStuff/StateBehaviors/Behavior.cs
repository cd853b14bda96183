/*
 * Abstract base for per-frame state behaviors. It holds the entity being acted on and makes
 * subclasses implement DoBehavior, whose input system argument defaults to null.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    public abstract class Behavior
    {
        protected EntityBase EntityHandle { get; set; }

        public Behavior(EntityBase entityHandle)
        {
            EntityHandle = entityHandle;
        }

        public abstract void DoBehavior(float DeltaTime, Vector2 Direction, IInputSystem input = null);
    };
}
