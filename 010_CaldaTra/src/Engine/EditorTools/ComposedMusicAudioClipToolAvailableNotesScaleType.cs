namespace CaldaTra.Engine.EditorTools;

/// <summary>
/// Limits which notes the composer tool offers. Drum and AllNotes are not real musical scales.
/// </summary>
public enum ComposedMusicAudioClipToolAvailableNotesScaleType
{
    Major,
    Minor,
    Drum,
    AllNotes,

    // The other version's names: the white-key (diatonic) scale is the major one.
    Diatonic = Major,
    WhiteScale = Major,
    DrumTrack = Drum,
    Full = AllNotes,
}
