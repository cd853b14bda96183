/*
 * Keeps, per instrument id, which notes that instrument may play: a scale type, a starting MIDI
 * note and an octave count, held in three parallel dictionaries in ComposedMusicAudioClipToolData.
 * The edit methods write all three entries together and raise OnPersistStateRequired. The read
 * methods store defaults for unknown ids (all notes, note 60, one octave) and persist them, so
 * reading can change the data. GetAvailableNotes turns the three values into MIDI note numbers by
 * walking the per-octave step pattern from GetSingleOctaveScaleOffsetsForScaleType. SetEditorData
 * must supply the data before any instrument method runs.
 */
using ProtoBuf;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.EditorTools
{
    public class ComposedMusicAudioClipTool : IEditorTool
    {
        #region Properties

        public string ToolName
        {
            get
            {
                return "ComposedMusicAudioClipTool";
            }
        }

        public int EditorToolTypeId
        {
            get
            {
                return 55;
            }
        }

        public Type EditorDataType
        {
            get
            {
                return typeof(ComposedMusicAudioClipToolData);
            }
        }

        public BaseEditorToolData ToolData
        {
            get
            {
                return composedData;
            }
        }

        /// <summary>
        /// Null until SetEditorData has run; every instrument method dereferences it.
        /// </summary>
        private ComposedMusicAudioClipToolData composedData;

        #endregion

        #region Event Handlers

        public event EventHandler<ToolDisposedEventArgs> OnToolDisposed;
        public event EventHandler<ToolPersistRequiredEventArgs> OnPersistStateRequired;

        #endregion

        ISystemProvider systemProvider;

        ILogSystem logSystem;

        #region Unique Methods

        /// <summary>
        /// Indexer assignment adds the instrument or overwrites it, so calling this for an existing
        /// id behaves like ChangeInstrumentAvailableValues; no value is range-checked.
        /// </summary>
        public void AddInstrument(int instrumentId, int availableStartNote, int availableOctaves, ComposedMusicAudioClipToolAvailableNotesScaleType availableScaleType)
        {
            composedData.InstrumentIdToAvailableNotesScaleType[instrumentId] = availableScaleType;
            composedData.InstrumentIdToAvailableStartingNote[instrumentId] = availableStartNote;
            composedData.InstrumentIdToNumberOfOctaves[instrumentId] = availableOctaves;
            PersistStateChanges();
        }

        /// <summary>
        /// Performs the same three writes as AddInstrument, so an id not yet present is added
        /// rather than rejected.
        /// </summary>
        public void ChangeInstrumentAvailableValues(int instrumentId, int availableStartNote, int availableOctaves, ComposedMusicAudioClipToolAvailableNotesScaleType availableScaleType)
        {
            composedData.InstrumentIdToAvailableNotesScaleType[instrumentId] = availableScaleType;
            composedData.InstrumentIdToAvailableStartingNote[instrumentId] = availableStartNote;
            composedData.InstrumentIdToNumberOfOctaves[instrumentId] = availableOctaves;
            PersistStateChanges();
        }

        /// <summary>
        /// Dictionary.Remove returns false for an absent id without throwing, and the persist event
        /// is raised either way.
        /// </summary>
        public void RemoveInstrument(int instrumentId)
        {
            composedData.InstrumentIdToAvailableNotesScaleType.Remove(instrumentId);
            composedData.InstrumentIdToAvailableStartingNote.Remove(instrumentId);
            composedData.InstrumentIdToNumberOfOctaves.Remove(instrumentId);
            PersistStateChanges();
        }

        /// <summary>
        /// The octaves argument is always replaced: the third lookup writes the stored count into
        /// it, and the fallback sets it to 1. If any one of the three entries is missing, all three
        /// are reset to the defaults and the other stored values are overwritten. For example, an
        /// id with a Major scale but no octave entry comes back as AllNotes from 60 over one
        /// octave, which gives 60 to 72.
        /// </summary>
        public List<int> AvailableNotesForInstrument(int instrumentId, int octaves = 1)
        {
            if(
                !composedData.InstrumentIdToAvailableNotesScaleType.TryGetValue(instrumentId, out ComposedMusicAudioClipToolAvailableNotesScaleType scaleType) ||
                !composedData.InstrumentIdToAvailableStartingNote.TryGetValue(instrumentId, out int startNote) ||
                !composedData.InstrumentIdToNumberOfOctaves.TryGetValue(instrumentId, out octaves))
            {
                scaleType = ComposedMusicAudioClipToolAvailableNotesScaleType.AllNotes;
                startNote = 60;
                octaves = 1;
                composedData.InstrumentIdToAvailableNotesScaleType[instrumentId] = scaleType;
                composedData.InstrumentIdToAvailableStartingNote[instrumentId] = startNote;
                composedData.InstrumentIdToNumberOfOctaves[instrumentId] = octaves;
                PersistStateChanges();
            }

            return GetAvailableNotes(scaleType, startNote, octaves);
        }

        /// <summary>
        /// Unlike AvailableNotesForInstrument, this writes a default only for the missing scale
        /// entry and leaves the other two untouched.
        /// </summary>
        public ComposedMusicAudioClipToolAvailableNotesScaleType InstrumentAvailableNotesScaleType(int instrumentId)
        {
            if (!composedData.InstrumentIdToAvailableNotesScaleType.TryGetValue(instrumentId, out ComposedMusicAudioClipToolAvailableNotesScaleType scaleType))
            {
                scaleType = ComposedMusicAudioClipToolAvailableNotesScaleType.AllNotes;
                composedData.InstrumentIdToAvailableNotesScaleType[instrumentId] = scaleType;
                PersistStateChanges();
            }

            return scaleType;
        }

        /// <summary>
        /// Defaults to MIDI note 60 and stores it, so the first read of an unknown id also raises
        /// the persist event.
        /// </summary>
        public int InstrumentAvailableNotesStartingNote(int instrumentId)
        {
            if (!composedData.InstrumentIdToAvailableStartingNote.TryGetValue(instrumentId, out int startNote))
            {
                startNote = 60;
                composedData.InstrumentIdToAvailableStartingNote[instrumentId] = startNote;
                PersistStateChanges();
            }

            return startNote;
        }

        /// <summary>
        /// Defaults to one octave, which is stored and persisted the same way.
        /// </summary>
        public int InstrumentAvailableNotesOctaveCount(int instrumentId)
        {
            if (!composedData.InstrumentIdToNumberOfOctaves.TryGetValue(instrumentId, out int octaves))
            {
                octaves = 1;
                composedData.InstrumentIdToNumberOfOctaves[instrumentId] = octaves;
                PersistStateChanges();
            }

            return octaves;
        }

        /// <summary>
        /// Each entry is the semitone step to the next note. Major, Minor and AllNotes each sum to
        /// 12, so one pass ends exactly one octave above where it started. Drum has no steps, and
        /// any other enum value throws NotSupportedException. A new list is returned on each call,
        /// so callers may change it.
        /// </summary>
        public static List<int> GetSingleOctaveScaleOffsetsForScaleType(ComposedMusicAudioClipToolAvailableNotesScaleType scaleType)
        {
            switch (scaleType)
            {
                case ComposedMusicAudioClipToolAvailableNotesScaleType.Major:
                    return new List<int>() { 2, 2, 1, 2, 2, 2, 1 };
                case ComposedMusicAudioClipToolAvailableNotesScaleType.Minor:
                    return new List<int>() { 2, 1, 2, 2, 1, 2, 2 };
                case ComposedMusicAudioClipToolAvailableNotesScaleType.Drum:
                    return new List<int>();
                case ComposedMusicAudioClipToolAvailableNotesScaleType.AllNotes:
                    return new List<int>() { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };

                default:
                    throw new NotSupportedException($"Type {scaleType} is Not Supported for scale offsets");
            }
        }

        /// <summary>
        /// Starts with midiStartNote and appends one note per step per octave. Major from 60 over
        /// one octave gives 60, 62, 64, 65, 67, 69, 71, 72, and AllNotes gives the 13 notes 60 to
        /// 72. Drum, or zero octaves, yields only the start note. Results are not clamped to the
        /// MIDI range.
        /// </summary>
        public static List<int> GetAvailableNotes(ComposedMusicAudioClipToolAvailableNotesScaleType scaleType, int midiStartNote, int numOctaves)
        {
            List<int> stepsUpPerNote = GetSingleOctaveScaleOffsetsForScaleType(scaleType);

            // The capacity is exact: the start note plus one entry per step in each octave. A
            // negative octave count with a non-empty step list makes it negative, and the List
            // constructor then throws ArgumentOutOfRangeException.
            List<int> midiNoteValues = new List<int>(1 + (stepsUpPerNote.Count * numOctaves));

            midiNoteValues.Add(midiStartNote);

            // val carries across octaves, so the second octave continues from the last note of the
            // first rather than restarting.
            int val = midiStartNote;
            for(int nOctave = 0; nOctave < numOctaves; nOctave++)
            {
                for(int nStep = 0; nStep < stepsUpPerNote.Count; nStep++)
                {
                    int nextSteps = stepsUpPerNote[nStep];

                    val += nextSteps;
                    midiNoteValues.Add(val);
                }
            }

            return midiNoteValues;
        }

        #endregion

        #region IEditorTool Interactions

        public void Register(IEditorToolsSystem editorTools, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            this.logSystem = this.systemProvider.GetSystem<ILogSystem>();
        }

        public BaseEditorToolData CreateEmptyData()
        {
            return new ComposedMusicAudioClipToolData();
        }

        /// <summary>
        /// Uses the same pause check and disposal notification as the other tools; Register must
        /// have run if saving may still be paused.
        /// </summary>
        public void DisposeTool()
        {
            if (assetSavingIsPaused)
            {
                logSystem.LogCriticalSource("WHY ARE YOU TRYING TO DISPOSE OF A TOOL FOR SCENES WHILE IT'S STILL PAUSED YOU IDIOT", "Tools_SpriteAtlas");
                this.UnPauseAssetSaving(true);
            }

            if (OnToolDisposed != null)
            {
                OnToolDisposed(this, new ToolDisposedEventArgs(this));
            }
        }

        /// <summary>
        /// The event carries the live data object, not a copy.
        /// </summary>
        public void PersistStateChanges()
        {
            if (OnPersistStateRequired != null)
            {
                OnPersistStateRequired(this, new ToolPersistRequiredEventArgs(this, this.composedData));
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for another data type; the asset id is not kept.
        /// </summary>
        public void SetEditorData(BaseEditorToolData data, ulong assetId)
        {
            composedData = (ComposedMusicAudioClipToolData)data;
        }

        public void SetEditorData(BaseEditorToolData data, ISerializableReferenceAsset asset)
        {
            composedData = (ComposedMusicAudioClipToolData)data;
        }

        /// <summary>
        /// Written only by PauseAssetSaving and UnPauseAssetSaving and read only by DisposeTool.
        /// </summary>
        bool assetSavingIsPaused;
        public void PauseAssetSaving()
        {
            this.assetSavingIsPaused = true;
        }

        public void UnPauseAssetSaving(bool saveGame)
        {
            this.assetSavingIsPaused = false;
        }

        #endregion
    }

    [ProtoContract]
    public class ComposedMusicAudioClipToolData : BaseEditorToolData
    {
        [ProtoMember(1)]
        public Dictionary<int, int> InstrumentIdToAvailableStartingNote { get; set; }
        [ProtoMember(2)]
        public Dictionary<int, int> InstrumentIdToNumberOfOctaves { get; set; }

        [ProtoMember(3)]
        public Dictionary<int, ComposedMusicAudioClipToolAvailableNotesScaleType> InstrumentIdToAvailableNotesScaleType{ get; set; }

        /// <summary>
        /// Starts with empty dictionaries so the tool's lookups and writes never meet a null map on
        /// freshly created data.
        /// </summary>
        public ComposedMusicAudioClipToolData()
        {
            this.InstrumentIdToAvailableStartingNote = new Dictionary<int, int>();
            this.InstrumentIdToNumberOfOctaves = new Dictionary<int, int>();
            this.InstrumentIdToAvailableNotesScaleType = new Dictionary<int, ComposedMusicAudioClipToolAvailableNotesScaleType>();
        }

        /// <summary>
        /// Copies each dictionary's entries into a new one; a null argument makes the Dictionary
        /// copy constructor throw ArgumentNullException.
        /// </summary>
        public ComposedMusicAudioClipToolData(
            Dictionary<int, int> availableStartingNote,
            Dictionary<int, int> octaves,
            Dictionary<int, ComposedMusicAudioClipToolAvailableNotesScaleType> scaleType)
        {
            InstrumentIdToAvailableStartingNote = new Dictionary<int, int>(availableStartingNote);
            InstrumentIdToNumberOfOctaves = new Dictionary<int, int>(octaves);
            InstrumentIdToAvailableNotesScaleType = new Dictionary<int, ComposedMusicAudioClipToolAvailableNotesScaleType>(scaleType);
        }

        /// <summary>
        /// Keys and values are ints and enum values, so copying the dictionaries yields data that
        /// shares nothing with this instance.
        /// </summary>
        public override BaseEditorToolData DeepCopy()
        {
            return new ComposedMusicAudioClipToolData(this.InstrumentIdToAvailableStartingNote, this.InstrumentIdToNumberOfOctaves, this.InstrumentIdToAvailableNotesScaleType);
        }

        /// <summary>
        /// Adds or overwrites each incoming entry per dictionary but never removes any. An
        /// instrument present here and missing from toMergeIn keeps its values, so a removal does
        /// not carry through a merge.
        /// </summary>
        public override void MergeState(BaseEditorToolData toMergeIn)
        {
            var castMergeIn = (ComposedMusicAudioClipToolData)toMergeIn;

            //Iterate over the instruments and overwrite values
            foreach (var kvp in castMergeIn.InstrumentIdToAvailableStartingNote)
            {
                InstrumentIdToAvailableStartingNote[kvp.Key] = kvp.Value;
            }
            foreach (var kvp in castMergeIn.InstrumentIdToNumberOfOctaves)
            {
                InstrumentIdToNumberOfOctaves[kvp.Key] = kvp.Value;
            }
            foreach (var kvp in castMergeIn.InstrumentIdToAvailableNotesScaleType)
            {
                InstrumentIdToAvailableNotesScaleType[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// The data holds only instrument ids and note settings, no asset ids.
        /// </summary>
        public override void RemapAssetIds(Dictionary<ulong, ulong> oldToNewAssetIds)
        {
            //nothing to do
        }
    }
}
