/*
 * Contract for the input system: raw keyboard, mouse and touch objects, an InputMapping, and
 * settable Handled and isDragHandled flags.
 */
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Engine.Input;

namespace CaldaTra.Engine.Systems
{
    public interface IInputSystem : ISystem
    {
        KeyboardObject RawKeyboard { get; }
        MouseObject RawMouse { get; }

        ITouchObject RawTouch { get; }

        InputMapping Mapping { get; }

        bool Handled { get; set; }
        bool isDragHandled { get; set; }
    }
}
