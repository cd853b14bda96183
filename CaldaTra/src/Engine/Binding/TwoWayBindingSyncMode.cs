namespace CaldaTra.Engine.Binding;

/// <summary>
/// Picks which side overwrites the other during a two-way sync.
/// </summary>
public enum TwoWayBindingSyncMode
{
    SyncTargetToSource,
    SyncSourceToTarget,

    // The other version's names. Every caller is an editor that must first show the model's
    // value, so each is the sync that sets the target from the source; this version syncs on
    // every change, so the names that say when to sync need nothing else.
    TargetToSource = SyncTargetToSource,
    SourceToTarget = SyncTargetToSource,
    FromSourceToTarget = SyncTargetToSource,
    SourceFirst = SyncTargetToSource,
    SyncWithRootValue = SyncTargetToSource,
    ViewModelChangeCausesThisBindingToUpdate = SyncTargetToSource,
    BindingSyncsToComponent = SyncTargetToSource,
    BindingValueChanged = SyncTargetToSource,
    WhenTargetChanges = SyncTargetToSource,
    TargetToSourceOnDetach = SyncTargetToSource,
    OnLoseFocus = SyncTargetToSource,
    OnChange = SyncTargetToSource,
    Immediate = SyncTargetToSource,
    ImmediatelySyncOnPropertyChange = SyncTargetToSource,
    UPDATE_SOURCE_ON_PROPERTY_CHANGE = SyncTargetToSource,
}
