namespace CaldaTra.Engine.Input;

using Microsoft.Xna.Framework.Input.Touch;

/// <summary>
/// Reads the touch panel. The constructor takes an initial snapshot and records whether a panel is
/// connected, and Update refreshes the snapshot.
/// </summary>
public class TouchObject : ITouchObject
{
    public TouchCollection CurrentState { get; private set; }
    public bool TouchSupported { get; private set; }

    public TouchObject()
    {
        CurrentState = TouchPanel.GetState();
        TouchPanelCapabilities capabilities = TouchPanel.GetCapabilities();
        // Connection is checked only once, here, so TouchSupported does not change after
        // construction.
        TouchSupported = capabilities.IsConnected;
    }

    public void Update()
    {
        CurrentState = TouchPanel.GetState();
    }
}
