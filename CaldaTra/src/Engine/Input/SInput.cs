namespace CaldaTra.Engine.Input;

using CaldaTra.Engine.Systems;

/// <summary>
/// Input system that owns the raw keyboard, mouse and touch devices plus the named input mapping.
/// Initialize creates them from the provider and must come before Update. Update clears the
/// per-frame handled flags and advances each device's snapshots.
/// </summary>
public class SInput : CaldaTra.Engine.Systems.IInputSystem
{
    private ILogSystem Log;
    private bool manageNativeInputUpdates;

    public KeyboardObject RawKeyboard { get; private set; }
    public MouseObject RawMouse { get; private set; }
    public ITouchObject RawTouch { get; private set; }
    public InputMapping Mapping { get; private set; }

    public bool Handled { get; set; }
    public bool isDragHandled { get; set; }

    internal SInput(ITouchObject touchObject, bool manageNativeInputUpdates)
    {
        RawTouch = touchObject;
        // When this flag is false, Update leaves the touch device's state untouched.
        this.manageNativeInputUpdates = manageNativeInputUpdates;
    }

    public void Initialize(ISystemProvider provider)
    {
        Log = provider.GetSystem<ILogSystem>();
        RawKeyboard = new KeyboardObject();
        RawMouse = new MouseObject(Log);
        // The mapping is given this system and the provider, after the raw devices exist.
        Mapping = new InputMapping(this, provider);
        Mapping.InitializeDefaultMappings(provider);
    }

    public void PostInitialize(ISystemProvider provider)
    {
    }

    internal void Update()
    {
        // Both flags are reset first, so consumers such as the camera mover see only claims made
        // during this frame.
        Handled = false;
        isDragHandled = false;

        RawKeyboard.Update();
        RawMouse.Update();
        if (manageNativeInputUpdates)
        {
            RawTouch.Update();
        }
    }
}
