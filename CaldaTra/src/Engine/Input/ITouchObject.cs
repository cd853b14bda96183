/*
 * Exposes a TouchCollection state, an Update method, and whether touch is supported.
 */
using Microsoft.Xna.Framework.Input.Touch;

namespace CaldaTra.Engine.Input
{
    public interface ITouchObject
    {
        public TouchCollection CurrentState { get; }
        void Update();
        bool TouchSupported { get; }
    }
}
