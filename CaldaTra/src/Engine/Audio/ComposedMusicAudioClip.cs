using Microsoft.Xna.Framework.Audio;
using ProtoBuf;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CaldaTra.Engine.Audio
{
    /// <summary>
    /// A song made of tracks of SFXR instruments. Each placed note plays its track's sound at the
    /// note's pitch, stretched to the note's length; RecalculateBuffer mixes all notes into one
    /// 16-bit PCM buffer that plays like any clip and exports as a WAV file. Time is counted in
    /// beats of GetNumberOfStepsInABeat steps each (a step is a sixteenth note). Only the song data
    /// is saved; the buffer is rebuilt when first read.
    /// </summary>
    [ProtoContract]
    public class ComposedMusicAudioClip : IAudioClip, ISerializableReferenceAsset, ISerializableCallbacks
    {
        private const int StepsInABeat = 4;
        private const int StepsInAWholeNote = 4 * StepsInABeat;
        private static readonly string[] NoteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        [ProtoMember(1)] public string Name { get; set; }
        [ProtoMember(2)] public int BPM { get; set; }
        [ProtoMember(3)] public int SampleRate { get; private set; }
        [ProtoMember(4)] public AudioChannels AudioChannel { get; private set; }
        [ProtoMember(5)] private Dictionary<int, ComposedMusicAudioClipInstrumentEntry> instruments;
        [ProtoMember(6)] private List<ComposedMusicAudioClipEntryKey> notes;
        [ProtoMember(7)] private int nextInstrumentId;

        public ulong SerializedAssetId { get; set; }
        public ISystemProvider OriginSystemProvider { get; private set; }

        byte[] buffer;
        public bool BufferHasChanged { get; set; }

        /// <summary>
        /// The mixed song; built by RecalculateBuffer on the first read.
        /// </summary>
        public byte[] Buffer
        {
            get
            {
                if (buffer == null)
                {
                    RecalculateBuffer();
                }
                return buffer;
            }
        }

        public TimeSpan RawAudioStartTime { get { return TimeSpan.Zero; } }
        public TimeSpan RawAudioEndTime { get { return ClipDuration; } }
        public TimeSpan ClipDuration { get { return SoundEffect.GetSampleDuration(Buffer.Length, SampleRate, AudioChannel); } }
        public int BufferIndexStart { get { return 0; } }
        public int BufferIndexEnd { get { return Buffer.Length; } }
        public int BufferIndexLength { get { return Buffer.Length; } }

        /// <summary>
        /// Clips of single notes, by instrument, pitch, length and volume, so that replaying a note
        /// reuses the clip (and the audio manager's sound effect made from it) until the song is
        /// mixed again, which makes them anew from the instruments' sounds as they are then.
        /// </summary>
        private Dictionary<(int, int, int, float, float), AudioClip> notedClipCache = new Dictionary<(int, int, int, float, float), AudioClip>();

        public ComposedMusicAudioClip()
        {
            //no args for protobuf
            instruments = new Dictionary<int, ComposedMusicAudioClipInstrumentEntry>();
            notes = new List<ComposedMusicAudioClipEntryKey>();
        }

        /// <summary>
        /// An empty song. It takes an asset id at once, so it can be named and saved by that id.
        /// </summary>
        public ComposedMusicAudioClip(AudioChannels channels, int sampleRate, int bpm, ISystemProvider systemProvider)
            : this()
        {
            AudioChannel = channels;
            SampleRate = sampleRate;
            BPM = bpm;
            Name = "New Song";
            OriginSystemProvider = systemProvider;
            SerializedAssetId = systemProvider.GetSystem<IAssetCacheSystem>().RequestAssetId();
        }

        #region Instruments

        public Dictionary<int, ComposedMusicAudioClipInstrumentEntry> GetAllInstruments()
        {
            return instruments;
        }

        /// <summary>
        /// Adds a track playing the clip at the clip's own volume and returns its instrument id.
        /// </summary>
        public int AddInstrument(AudioClip instrument)
        {
            int instrumentId = nextInstrumentId;
            nextInstrumentId++;
            instruments[instrumentId] = new ComposedMusicAudioClipInstrumentEntry(instrument, instrument.parms.Volume, OriginSystemProvider);
            return instrumentId;
        }

        /// <summary>
        /// Removes the track and all of its notes.
        /// </summary>
        public void RemoveInstrument(int instrumentId)
        {
            instruments.Remove(instrumentId);
            notes.RemoveAll(a => a.InstrumentIndex == instrumentId);
            ForgetNotedClips(instrumentId);
        }

        public void ChangeInstrumentClip(int instrumentId, AudioClip newInstrument)
        {
            instruments[instrumentId].SetInstrument(newInstrument);
            ForgetNotedClips(instrumentId);
        }

        public void SetInstrumentVolume(int instrumentId, float volume)
        {
            instruments[instrumentId].Volume = volume;
        }

        #endregion

        #region Notes

        public List<ComposedMusicAudioClipEntryKey> GetNotesForInstrument(int instrumentId)
        {
            return notes.Where(a => a.InstrumentIndex == instrumentId).ToList();
        }

        /// <summary>
        /// True when the same instrument already has a note of the same pitch sounding at any step
        /// the new note would cover.
        /// </summary>
        public bool AddingNoteWouldOverlap(int instrumentId, int beatId, int midiNoteId, int subBeatStep, int noteLengthId, bool isDotted)
        {
            int start = (beatId * StepsInABeat) + subBeatStep;
            int end = start + GetStepDurationOfNote(noteLengthId, isDotted);
            foreach (ComposedMusicAudioClipEntryKey note in notes)
            {
                if (note.InstrumentIndex != instrumentId || note.MidiNoteNumber != midiNoteId)
                {
                    continue;
                }
                int noteStart = StartStepOf(note);
                int noteEnd = noteStart + GetStepDurationOfNote(note.NoteLengthId, note.IsDotted);
                if (start < noteEnd && noteStart < end)
                {
                    return true;
                }
            }
            return false;
        }

        public ComposedMusicAudioClipEntryKey AddNote(int instrumentId, int beatId, int midiNoteId, int subBeatStep, int noteLengthId, bool isDotted)
        {
            ComposedMusicAudioClipEntryKey note = new ComposedMusicAudioClipEntryKey(instrumentId, beatId, midiNoteId, subBeatStep, noteLengthId, isDotted);
            notes.Add(note);
            return note;
        }

        /// <summary>
        /// Removes the note that starts at this beat and step with this pitch on this instrument.
        /// </summary>
        public void RemoveNote(int instrumentId, int beatId, int midiNoteId, int subBeatStep)
        {
            notes.RemoveAll(a => a.InstrumentIndex == instrumentId && a.BeatIndex == beatId && a.MidiNoteNumber == midiNoteId && a.SubBeatStep == subBeatStep);
        }

        /// <summary>
        /// Moves every note of the instrument up (positive) or down (negative) by semitones.
        /// </summary>
        public void ShiftAllNotesForInstrument(int instrumentId, int shiftAmount)
        {
            foreach (ComposedMusicAudioClipEntryKey note in notes)
            {
                if (note.InstrumentIndex == instrumentId)
                {
                    note.MidiNoteNumber += shiftAmount;
                }
            }
        }

        #endregion

        #region Timing

        public int GetNumberOfStepsInABeat()
        {
            return StepsInABeat;
        }

        /// <summary>
        /// Steps a note of this written length lasts: a whole note (1) is 16, a quarter (4) is 4,
        /// a sixteenth (16) is 1; dotted adds half again. Never less than one step.
        /// </summary>
        public int GetStepDurationOfNote(int noteLengthId, bool isDotted)
        {
            int steps = StepsInAWholeNote / Math.Max(1, noteLengthId);
            if (isDotted)
            {
                steps += steps / 2;
            }
            return Math.Max(1, steps);
        }

        public float GetSecondsDurationOfStep()
        {
            return 60f / BPM / StepsInABeat;
        }

        /// <summary>
        /// Beats up to the end of the last note, counting a partly used beat as a whole one.
        /// </summary>
        public int GetLongestLengthInBeats()
        {
            int lastStep = 0;
            foreach (ComposedMusicAudioClipEntryKey note in notes)
            {
                lastStep = Math.Max(lastStep, StartStepOf(note) + GetStepDurationOfNote(note.NoteLengthId, note.IsDotted));
            }
            return (lastStep + StepsInABeat - 1) / StepsInABeat;
        }

        /// <summary>
        /// Letter name of a MIDI note, e.g. 61 is "C#"; with the octave 60 is "C5".
        /// </summary>
        public string GetNoteNameForMidiId(int midiNoteId, bool includeOctave = false)
        {
            string name = NoteNames[((midiNoteId % 12) + 12) % 12];
            if (includeOctave)
            {
                name += (midiNoteId / 12).ToString();
            }
            return name;
        }

        #endregion

        #region Sound

        /// <summary>
        /// The instrument's sound at the MIDI pitch, lasting lengthInSubBeats steps of
        /// secondsDurationOfStep as the instrument's DurationModificationMode allows, at the given
        /// volume. Made once per combination and kept.
        /// </summary>
        public AudioClip GetNotedAudioClipFromCache(int instrumentId, int midiNoteId, int lengthInSubBeats, float secondsDurationOfStep, float volume)
        {
            var key = (instrumentId, midiNoteId, lengthInSubBeats, secondsDurationOfStep, volume);
            AudioClip clip;
            if (notedClipCache.TryGetValue(key, out clip))
            {
                return clip;
            }

            ComposedMusicAudioClipInstrumentEntry instrument = instruments[instrumentId];
            SFXRSoundParams parms = instrument.InstrumentAsset.Ref.parms.Clone();
            parms.BaseFreq = (float)(440.0 * Math.Pow(2.0, (midiNoteId - 69) / 12.0));
            parms.Volume = volume;

            float noteSeconds = lengthInSubBeats * secondsDurationOfStep;
            switch (instrument.DurationModificationMode)
            {
                case InstrumentDurationModificationMode.None:
                    break;
                case InstrumentDurationModificationMode.EnvelopeSustainOnly:
                    // The sound holds until the note ends and then decays as it would anyway.
                    parms.EnvSustain = Math.Max(0f, noteSeconds - Math.Max(0f, parms.EnvAttack));
                    break;
                case InstrumentDurationModificationMode.EnvelopeAll:
                    float total = parms.TotalDuration;
                    if (total > 0f)
                    {
                        float scale = noteSeconds / total;
                        parms.EnvAttack = Math.Max(0f, parms.EnvAttack) * scale;
                        parms.EnvSustain = Math.Max(0f, parms.EnvSustain) * scale;
                        parms.EnvDecay = Math.Max(0f, parms.EnvDecay) * scale;
                    }
                    else
                    {
                        parms.EnvSustain = noteSeconds;
                    }
                    break;
                default:
                    throw new NotSupportedException($"Duration mode {instrument.DurationModificationMode} is not supported");
            }

            clip = new AudioClip(parms, $"{Name}_{instrumentId}_{GetNoteNameForMidiId(midiNoteId, true)}", OriginSystemProvider);
            notedClipCache[key] = clip;
            return clip;
        }

        /// <summary>
        /// Mixes every note into a new buffer (at least one beat long, and long enough for the last
        /// note's sound to end) and flags it as changed so the next play uses it.
        /// </summary>
        public void RecalculateBuffer()
        {
            notedClipCache.Clear();
            float secondsPerStep = GetSecondsDurationOfStep();
            int channels = AudioChannel == AudioChannels.Stereo ? 2 : 1;
            int frameCount = (int)Math.Ceiling(Math.Max(1, GetLongestLengthInBeats()) * StepsInABeat * secondsPerStep * SampleRate);

            List<(int startFrame, AudioClip clip)> renderedNotes = new List<(int, AudioClip)>();
            foreach (ComposedMusicAudioClipEntryKey note in notes)
            {
                ComposedMusicAudioClipInstrumentEntry instrument;
                if (!instruments.TryGetValue(note.InstrumentIndex, out instrument) || instrument.InstrumentAsset == null
                    || !instrument.InstrumentAsset.ReferenceIsValid || instrument.InstrumentAsset.Ref.parms == null)
                {
                    continue;
                }

                int lengthInSteps = GetStepDurationOfNote(note.NoteLengthId, note.IsDotted);
                AudioClip clip = GetNotedAudioClipFromCache(note.InstrumentIndex, note.MidiNoteNumber, lengthInSteps, secondsPerStep, instrument.Volume);
                int startFrame = (int)Math.Round(StartStepOf(note) * secondsPerStep * SampleRate);
                int clipFrames = (int)((long)(clip.Buffer.Length / 2) * SampleRate / clip.SampleRate);
                frameCount = Math.Max(frameCount, startFrame + clipFrames);
                renderedNotes.Add((startFrame, clip));
            }

            float[] mix = new float[frameCount];
            foreach ((int startFrame, AudioClip clip) in renderedNotes)
            {
                byte[] source = clip.Buffer;
                int sourceSamples = source.Length / 2;
                for (int frame = startFrame; frame < frameCount; frame++)
                {
                    // Nearest sample when the song's rate differs from the clip's.
                    long sourceIndex = (long)(frame - startFrame) * clip.SampleRate / SampleRate;
                    if (sourceIndex >= sourceSamples)
                    {
                        break;
                    }
                    short sample = (short)(source[sourceIndex * 2] | (source[sourceIndex * 2 + 1] << 8));
                    mix[frame] += sample / (float)short.MaxValue;
                }
            }

            byte[] newBuffer = new byte[frameCount * channels * 2];
            for (int frame = 0; frame < frameCount; frame++)
            {
                short pcm = (short)(Math.Clamp(mix[frame], -1f, 1f) * short.MaxValue);
                for (int channel = 0; channel < channels; channel++)
                {
                    int offset = ((frame * channels) + channel) * 2;
                    newBuffer[offset] = (byte)(pcm & 0xFF);
                    newBuffer[offset + 1] = (byte)((pcm >> 8) & 0xFF);
                }
            }

            buffer = newBuffer;
            BufferHasChanged = true;
        }

        /// <summary>
        /// The song as a complete WAV file: RIFF header, PCM 16-bit format chunk and the data.
        /// </summary>
        public byte[] ExportAsWAV()
        {
            byte[] data = Buffer;
            int channels = AudioChannel == AudioChannels.Stereo ? 2 : 1;
            int blockAlign = channels * 2;

            using (MemoryStream stream = new MemoryStream(44 + data.Length))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + data.Length);
                writer.Write(Encoding.ASCII.GetBytes("WAVE"));

                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short)1); // PCM
                writer.Write((short)channels);
                writer.Write(SampleRate);
                writer.Write(SampleRate * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write((short)16);

                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(data.Length);
                writer.Write(data);
                writer.Flush();
                return stream.ToArray();
            }
        }

        #endregion

        private int StartStepOf(ComposedMusicAudioClipEntryKey note)
        {
            return (note.BeatIndex * StepsInABeat) + note.SubBeatStep;
        }

        private void ForgetNotedClips(int instrumentId)
        {
            foreach (var key in notedClipCache.Keys.Where(a => a.Item1 == instrumentId).ToList())
            {
                notedClipCache.Remove(key);
            }
        }

        public void OnBeforeSerialize(StraySerializationContext context)
        {
        }

        /// <summary>
        /// Gives the song and its tracks the provider whose asset cache loads their instruments.
        /// </summary>
        public void OnAfterDeserialize(StraySerializationContext context)
        {
            OriginSystemProvider = context.SystemProvider;
            foreach (ComposedMusicAudioClipInstrumentEntry instrument in instruments.Values)
            {
                instrument.SystemProvider = context.SystemProvider;
            }
        }

        /// <summary>
        /// Instruments are separate assets referenced by id, so nothing else is unloaded with the
        /// song.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
        }

        public void HandleAssetUnloaded()
        {
        }
    }
}
