/*
 * Keeps current and previous mouse snapshots, which give the mouse position, movement, scroll and
 * button press or release edges. It also converts between pixel positions, centred homogeneous
 * screen coordinates and world space through a camera. Update must run once per frame before the
 * other queries.
 */
namespace CaldaTra.Engine.Input;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine.Cameras;

public class MouseObject
{
    public MouseState CurrentState;
    public MouseState PreviousState;
    private ILogSystem Log;

    public enum MouseButton { LeftButton, MiddleButton, RightButton, XButton1, XButton2 }

    internal MouseObject(ILogSystem log)
    {
        Log = log;
        CurrentState = new MouseState();
        // Both states start at their defaults. After the first Update, the previous position is
        // therefore the origin, and the first MouseDelta equals the full cursor position.
        PreviousState = new MouseState();
    }

    public void Update()
    {
        PreviousState = CurrentState;
        CurrentState = Mouse.GetState();
    }

    public Vector2 MousePosition()
    {
        return new Vector2((float)CurrentState.Position.X, (float)CurrentState.Position.Y);
    }

    public Vector2 PreviousMousePosition()
    {
        return new Vector2((float)PreviousState.Position.X, (float)PreviousState.Position.Y);
    }

    public Vector2 MouseDelta()
    {
        // The pixel coordinates are subtracted as integers and then stored as floats. Movement
        // right and down is positive.
        return new Vector2(CurrentState.Position.X - PreviousState.Position.X, CurrentState.Position.Y - PreviousState.Position.Y);
    }

    public float ScrollDelta()
    {
        // ScrollWheelValue is a running total, so the difference between snapshots is just this
        // frame's scroll.
        return CurrentState.ScrollWheelValue - PreviousState.ScrollWheelValue;
    }

    /// <summary>
    /// Converts a position in screen pixels into a homogenous screen coordinate where the top right corner of the screen is (1,1) and bottom left is (-1,-1)
    /// </summary>
    public static Vector2 MousePositionToHomogenousScreenPosition(Vector2 pos, EngineInstance engine)
    {
        Vector2 screenspace = new Vector2(engine.ScreenWidth, engine.ScreenHeight);
        Vector2 center = screenspace / 2;

        // The position is divided by the screen size to get 0 to 1, shifted to plus or minus 0.5,
        // doubled, and Y is flipped. On an 800 by 600 screen, (600, 150) becomes (0.75, 0.25),
        // then (0.25, -0.25), then (0.5, -0.5), then (0.5, 0.5).
        Vector2 screenPos = ((pos / screenspace) - new Vector2(0.5f, 0.5f)) * 2 * new Vector2(1, -1);
        // At this point, 0,0 should be in the center of the screen when using lerp/slerp etc.
        return screenPos;
    }

    /// <summary>
    /// Returns a vector3 that represents the position that the mouse is at in world space
    /// </summary>
    public Vector3 MousePositionInWorld(Vector2 pos, EngineInstance engine, CameraBase camera)
    {
        // This uses the pos argument, not the stored mouse state, so any pixel position can be
        // converted.
        return camera.ScreenToWorldSpace(MousePositionToHomogenousScreenPosition(pos, engine));
    }

    public Vector3 ScreenPositionFromWorld(Vector3 inp, EngineInstance Engine)
    {
        CameraBase camera = Engine.Camera;

        // This uses the engine's current camera, not a passed one, with an identity world matrix.
        // The result holds pixel X and Y plus a depth value in Z.
        return Engine.Graphics.Graphics.Viewport.Project(inp, camera.ProjectionMatrix, camera.ViewMatrix, Matrix.Identity);
    }

    public bool MouseButtonStatus(MouseButton button)
    {
        // This is true on every frame the button is held, unlike the pressed and released checks,
        // which are true for one frame only.
        return this.currentStateForButton(button) == ButtonState.Pressed;
    }

    public bool MouseButtonReleased(MouseButton button)
    {
        return this.currentStateForButton(button) == ButtonState.Released && this.previousStateForButton(button) == ButtonState.Pressed;
    }

    public bool MouseButtonPressed(MouseButton button)
    {
        return this.currentStateForButton(button) == ButtonState.Pressed && this.previousStateForButton(button) == ButtonState.Released;
    }

    private ButtonState currentStateForButton(MouseButton button)
    {
        switch (button)
        {
            case MouseButton.LeftButton: return this.CurrentState.LeftButton;
            case MouseButton.MiddleButton: return this.CurrentState.MiddleButton;
            case MouseButton.RightButton: return this.CurrentState.RightButton;
            case MouseButton.XButton1: return this.CurrentState.XButton1;
            case MouseButton.XButton2: return this.CurrentState.XButton2;
            default:
                // An unrecognised button is logged and treated as released, so the pressed and
                // released checks return false for it.
                this.Log.LogWarningSource("Failed getting current button state for unrecognized mouse button {0}", "Input", button);
                return ButtonState.Released;
        }
    }

    private ButtonState previousStateForButton(MouseButton button)
    {
        switch (button)
        {
            case MouseButton.LeftButton: return this.PreviousState.LeftButton;
            case MouseButton.MiddleButton: return this.PreviousState.MiddleButton;
            case MouseButton.RightButton: return this.PreviousState.RightButton;
            case MouseButton.XButton1: return this.PreviousState.XButton1;
            case MouseButton.XButton2: return this.PreviousState.XButton2;
            default:
                this.Log.LogWarning("Failed getting previous button state for unrecognized mouse button {0}", button);
                return ButtonState.Released;
        }
    }
}
