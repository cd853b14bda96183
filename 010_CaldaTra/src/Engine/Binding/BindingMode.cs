namespace CaldaTra.Engine.Binding;

/// <summary>
/// Sets the direction in which bound values flow. TwoWay uses TwoWayBindingSyncMode to pick the
/// direction of the first sync.
/// </summary>
public enum BindingMode
{
    SourceToTarget,
    TargetToSource,
    TwoWay
}
