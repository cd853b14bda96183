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

    // The other version's names: the white-key scale is the major one; its track options call
    // the one-note drum track Diatonic (the Drum Track check box and the 0 octaves it is given).
    Diatonic = Drum,
    WhiteScale = Major,
    DrumTrack = Drum,
    Full = AllNotes,
}
