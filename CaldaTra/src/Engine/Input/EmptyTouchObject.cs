/*
 * Implements the touch interface with no input. Touch is reported as unsupported, the state is an
 * empty collection, and Update does nothing, so callers can still poll it.
 */
namespace CaldaTra.Engine.Input;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

public class EmptyTouchObject : ITouchObject
{
    public TouchCollection CurrentState { get; private set; }
    public bool TouchSupported { get; private set; }

    public EmptyTouchObject()
    {
        CurrentState = new TouchCollection();
        TouchSupported = false;
    }

    public void Update()
    {
        return;
    }
}
