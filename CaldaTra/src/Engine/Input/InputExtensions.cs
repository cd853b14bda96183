/*
 * Maps a MouseObject.MouseButton value to the matching button field of the current mouse state
 * held by the given SInput.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CaldaTra.Engine.Input
{
	public static class InputExtensions
	{
		public static ButtonState CurrentMouseState(this MouseObject.MouseButton button, SInput input)
		{
			switch (button)
			{
				case MouseObject.MouseButton.LeftButton: return input.RawMouse.CurrentState.LeftButton;
				case MouseObject.MouseButton.MiddleButton: return input.RawMouse.CurrentState.MiddleButton;
				case MouseObject.MouseButton.RightButton: return input.RawMouse.CurrentState.RightButton;
				case MouseObject.MouseButton.XButton1: return input.RawMouse.CurrentState.XButton1;
				case MouseObject.MouseButton.XButton2: return input.RawMouse.CurrentState.XButton2;
			}

			// Any enum value not handled above falls through to the default ButtonState, which is
			// Released.
			return new ButtonState();
		}
	}
}
