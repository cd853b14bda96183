namespace CaldaTra.Engine.Binding;

/// <summary>
/// Sets the direction in which bound values flow. TwoWay uses TwoWayBindingSyncMode to pick the
/// direction of the first sync.
/// </summary>
public enum BindingMode
{
    SourceToTarget,
    TargetToSource,
    TwoWay,

    // The other version's names. Its one-way names all name bindings whose model value is shown
    // by the control (the flow SourceToTarget has here), but OneWayToTarget: the UI editor's
    // property editors, which show the model's value and carry the user's change to the model.
    OneWay = SourceToTarget,
    OneWayToTarget = TwoWay,
    OneWayToSource = SourceToTarget,
    TargetToSourceOnly = SourceToTarget,
    OneTime = SourceToTarget,
    BiDirectional = TwoWay,
    TWOWAY = TwoWay,
}
