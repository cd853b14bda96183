namespace CaldaTra.Engine.Binding
{
    /// <summary>
    /// Names of the events a control raises; ToString() gives the event name a SimpleEventBinding
    /// subscribes to.
    /// </summary>
    public enum EntityEventType
    {
        ButtonPressed,
        ButtonClicked,
    }
}
