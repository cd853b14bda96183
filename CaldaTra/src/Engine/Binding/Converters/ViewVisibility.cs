namespace CaldaTra.Engine.Binding.Converters
{
    /// <summary>
    /// Whether a view is shown; converters give it to bindings as an int.
    /// </summary>
    public enum ViewVisibility
    {
        Visible = 0,
        Hidden = 1
    }
}
