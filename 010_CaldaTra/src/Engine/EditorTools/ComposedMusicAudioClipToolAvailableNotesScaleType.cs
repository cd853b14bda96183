namespace CaldaTra.Engine.EditorTools;

/// <summary>
/// Limits which notes the composer tool offers. Drum and AllNotes are not real musical scales.
/// </summary>
public enum ComposedMusicAudioClipToolAvailableNotesScaleType
{
    Major,
    Minor,
    Drum,
    AllNotes
}
