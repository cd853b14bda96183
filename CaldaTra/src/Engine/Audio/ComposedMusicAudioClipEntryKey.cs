using ProtoBuf;

namespace CaldaTra.Engine.Audio
{
    /// <summary>
    /// One placed note of a composed song: which instrument plays it, where it starts (beat plus
    /// step inside the beat), its MIDI pitch and its written length (1 whole, 2 half, 4 quarter,
    /// 8 eighth, 16 sixteenth; dotted adds half). Field numbers are the stored format.
    /// </summary>
    [ProtoContract]
    public class ComposedMusicAudioClipEntryKey
    {
        [ProtoMember(1)] public int InstrumentIndex { get; set; }
        [ProtoMember(2)] public int BeatIndex { get; set; }
        [ProtoMember(3)] public int MidiNoteNumber { get; set; }
        [ProtoMember(4)] public int SubBeatStep { get; set; }
        [ProtoMember(5)] public int NoteLengthId { get; set; }
        [ProtoMember(6)] public bool IsDotted { get; set; }

        public ComposedMusicAudioClipEntryKey()
        {
            //no args for protobuf
        }

        public ComposedMusicAudioClipEntryKey(int instrumentIndex, int beatIndex, int midiNoteNumber, int subBeatStep, int noteLengthId, bool isDotted)
        {
            InstrumentIndex = instrumentIndex;
            BeatIndex = beatIndex;
            MidiNoteNumber = midiNoteNumber;
            SubBeatStep = subBeatStep;
            NoteLengthId = noteLengthId;
            IsDotted = isDotted;
        }
    }
}
