namespace CaldaTra.Engine.Binding;

/// <summary>
/// Picks which side overwrites the other during a two-way sync.
/// </summary>
public enum TwoWayBindingSyncMode
{
    SyncTargetToSource,
    SyncSourceToTarget
}
