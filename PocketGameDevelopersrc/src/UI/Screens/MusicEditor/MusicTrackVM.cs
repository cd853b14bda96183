/*
 * View model for one instrument track in the music editor; it mirrors an instrument entry of a
 * composed clip and keeps the note grid, the overlay notes and the volume in step with that clip.
 * The constructor reads the instrument, its available notes, its name and its icon, and for real
 * tracks builds a single section view and one overlay entry per stored note. Note edits go to the
 * clip first and then update the overlay list. Changes to scale type, starting note or octave
 * count go through the clip tool, resave the clip and rebuild the note rows and overlays. The
 * track options screen hands its result back through TransitionReturnedWithIntentResult, which
 * applies deletion, volume, instrument, octave and scale changes in that order.
 */
using Newtonsoft.Json.Linq;
using PocketGameDeveloper.src.UI.Screens.Components;
using CaldaTra.Engine;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Structures;
using CaldaTra.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    // This class REQUIRES that _isCollapsed be set by the time its anyone tries to look at what it is, through it's property accessors
    public class MusicTrackVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// Raised by HandleClick with this track as sender and the click args passed through
        /// unchanged.
        /// </summary>
        public event EventHandler OnClicked;

        public const int NumberOfNotesDisplayedVerticallyPerScreenSize = 12;
        public const int NumberOfBeatsPerSection = 8; // Track is designed to always show _this_ many beats. Should be an even number probably to allow halving

        private bool isSelected;
        public bool IsSelected { get { return this.isSelected; } set { this.isSelected = value; this.NotifyPropertyChange(nameof(IsSelected)); } }
        private ObjectHandle<SpriteImage> previewImage;
        public ObjectHandle<SpriteImage> PreviewImage { get { return this.previewImage; } set { this.previewImage = value; this.NotifyPropertyChange(nameof(PreviewImage)); } }
        private NotifyingList<MusicNoteWithDurationVM> overlayNotes;
        public NotifyingList<MusicNoteWithDurationVM> OverlayNotes { get { return this.overlayNotes; } set { this.overlayNotes = value; this.NotifyPropertyChange(nameof(OverlayNotes)); } }

        private float sectionXLocation;
        public float SectionXLocation { get { return this.sectionXLocation; } set { this.sectionXLocation = value; this.NotifyPropertyChange(nameof(SectionXLocation)); } }
        private string clipName;
        public string ClipName { get { return this.clipName; } set { this.clipName = value; this.NotifyPropertyChange(nameof(ClipName)); } }

        /// <summary>
        /// Created only for non-dummy tracks; on the "Add New" placeholder it stays null, so
        /// SetBeat and SetSection need a real track.
        /// </summary>
        private MusicSectionVM CurrentSection;
        private bool isCollapsed;
        public bool IsCollapsed
        {
            get { return this.isCollapsed; }
            set
            {
                this.isCollapsed = value;
                this.NotifyPropertyChange(nameof(IsCollapsed));
                UpdateHeightValue();
            }
        }
        /// <summary>
        /// Holds only CurrentSection, exposed as a list so it can be bound like a collection;
        /// RebuildOverlayNotesDueToNoteChange walks it to push new note rows to each section.
        /// </summary>
        private NotifyingList<MusicSectionVM> notifyingListOfJustOneSectionCauseRaisins;
        public NotifyingList<MusicSectionVM> NotifyingListOfJustOneSectionCauseRaisins { get { return this.notifyingListOfJustOneSectionCauseRaisins; } set { this.notifyingListOfJustOneSectionCauseRaisins = value; this.NotifyPropertyChange(nameof(NotifyingListOfJustOneSectionCauseRaisins)); } }
        private int numberOfNotesDisplayed;
        /// <summary>
        /// Setting this recomputes both heights straight away, so any change in row count also
        /// resizes the track.
        /// </summary>
        public int NumberOfNotesDisplayed { get { return this.numberOfNotesDisplayed; } set { this.numberOfNotesDisplayed = value; this.NotifyPropertyChange(nameof(NumberOfNotesDisplayed)); UpdateHeightValue(); } }
        private float uiHeightOfThisTrack; // Should only ever be set by UpdateHeightValue
        public float UIHeightOfThisTrack { get { return this.uiHeightOfThisTrack; } set { this.uiHeightOfThisTrack = value; this.NotifyPropertyChange(nameof(UIHeightOfThisTrack)); } }
        private float uiHeightOfNotesThisTrack;
        /// <summary>
        /// Pushes the new row height onto every display note already in the list; notes built later
        /// read this value in ConstructAvailableNotesDisplayList.
        /// </summary>
        public float UIHeightOfNotesThisTrack { get { return this.uiHeightOfNotesThisTrack; } set { this.uiHeightOfNotesThisTrack = value; foreach (MusicTrackDisplayNoteVM note in this.AvailableNotesDisplayList) { note.DisplayHeight = value; }  this.NotifyPropertyChange(nameof(UIHeightOfNotesThisTrack)); } }

        /// <summary>
        /// Rows in the reverse of the order the clip tool returns, as both the constructor and
        /// RebuildOverlayNotesDueToNoteChange reverse the tool's list before assigning it.
        /// </summary>
        private List<int> midiNoteIds;
        /// <summary>
        /// The order matters: the field is stored first, so UpdateHeightValue (run by the
        /// NumberOfNotesDisplayed setter) counts the new list and sets the new row height, and only
        /// then are the display rows built, so they pick up that height.
        /// </summary>
        public List<int> MidiNoteIds { get { return this.midiNoteIds; } set { this.midiNoteIds = value; this.NumberOfNotesDisplayed = midiNoteIds.Count; ConstructAvailableNotesDisplayList(value); this.NotifyPropertyChange(nameof(MidiNoteIds)); } }


        private NotifyingList<MusicTrackDisplayNoteVM> availableNotesDisplayList;
        public NotifyingList<MusicTrackDisplayNoteVM> AvailableNotesDisplayList { get { return this.availableNotesDisplayList; } set { this.availableNotesDisplayList = value; this.NotifyPropertyChange(nameof(AvailableNotesDisplayList)); } }

        /// <summary>
        /// Builds one display row per MIDI id, using the clip's note name and the current row
        /// height. An empty id list gives an empty row list without touching ParentClip, which is
        /// what lets the placeholder track be built with a null clip.
        /// </summary>
        private void ConstructAvailableNotesDisplayList(List<int> availableNotes)
        {
            NotifyingList<MusicTrackDisplayNoteVM> newList = new NotifyingList<MusicTrackDisplayNoteVM>();
            foreach(int noteId in availableNotes)
            {
                string noteName = ParentClip.GetNoteNameForMidiId(noteId);
                newList.Add(new MusicTrackDisplayNoteVM() { NoteString = noteName, DisplayHeight = this.UIHeightOfNotesThisTrack });
            }

            // The old list is emptied before it is replaced, so anything still holding the old
            // instance sees no rows.
            this.AvailableNotesDisplayList.Clear();
            this.AvailableNotesDisplayList = newList;
        }
        
        private float trackVolume;
        /// <summary>
        /// Every assignment writes the converted volume into the clip and plays a preview note,
        /// which means ParentClip must be set; the constructor writes the field directly to avoid
        /// both.
        /// </summary>
        public float TrackVolume { get { return this.trackVolume; } set { this.trackVolume = value; HandleInstrumentVolumeChange(trackVolume); this.NotifyPropertyChange(nameof(TrackVolume)); } }


        private int instrumentID;
        /// <summary>
        /// True for the placeholder used to add a track; such a track gets no section and no
        /// overlay notes, and option results are ignored for it.
        /// </summary>
        public bool IsDummyForAdd { get; private set; }
        public int InstrumentID { get { return this.instrumentID; } }
        public ISystemProvider LoadedGameEngine { get; private set; }
        /// <summary>
        /// Null when the track is the "Add New" placeholder, in which case no instrument, volume or
        /// available notes are read.
        /// </summary>
        public ComposedMusicAudioClip ParentClip;
        public ComposedMusicAudioClipInstrumentEntry rawInstrument { get; private set; }
        private MusicEditorModel RootVM;

        private ISystemProvider systemProvider;
        private ComposedMusicAudioClipTool composedClipTool;

        /// <summary>
        /// isDummyForAdd should go together with a null parentClip; a non-dummy track calls
        /// parentClip.GetNotesForInstrument and would fail on null.
        /// </summary>
        public MusicTrackVM(bool isSelected, ComposedMusicAudioClip parentClip, MusicEditorModel rootVM, int instrumentId, int startSectionIndex, ComposedMusicAudioClipTool composedClipTool, ISystemProvider systemProvider, ISystemProvider LoadedGameEngine, bool isDummyForAdd = false)
        {
            this.AvailableNotesDisplayList = new CaldaTra.Structures.NotifyingList<MusicTrackDisplayNoteVM>();
            this.isSelected = isSelected;
            this.ParentClip = parentClip;
            this.composedClipTool = composedClipTool;
            // ln 2 is the top of the exponent range, so the conversion functions map UI volume
            // 0..1 onto exp(0)-1 = 0 up to exp(ln 2)-1 = 1.
            float volumeScale = (float)Math.Log(2);
            this.topOfUIVolumeScale = volumeScale;
            if (this.ParentClip != null)
            {
                this.rawInstrument = parentClip.GetAllInstruments()[instrumentId];
                this.trackVolume = this.ConvertSFXRVolumeToUIVolume(this.rawInstrument.Volume);
                this.MidiNoteIds = this.composedClipTool.AvailableNotesForInstrument(instrumentId);
                // MidiNoteIds returns the same list instance, so Reverse flips it in place;
                // assigning it again runs the setter once more so the display rows are rebuilt in
                // the reversed order.
                List<int> reverse = this.MidiNoteIds;
                reverse.Reverse();
                this.MidiNoteIds = reverse;
            }
            else
            {
                this.MidiNoteIds = new List<int>();
            }
            this.RootVM = rootVM;
            this.instrumentID = instrumentId;
            this.LoadedGameEngine = LoadedGameEngine;
            this.systemProvider = systemProvider;
            string iconSpritePath = "soundwave";

            if (parentClip == null)
            {
                ClipName = "Add New";
            }
            else
            {
                // Name and icon come from the editor tool for the instrument's asset; when the
                // tool has no name yet, the asset's own name is written into it so later lookups
                // find it.
                AudioClipTool clipTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<AudioClipTool>(rawInstrument.InstrumentAsset.BaseRef);
                if (clipTool.HasName())
                {
                    ClipName = clipTool.GetName();
                }
                else
                {
                    IAudioClip specificRef = this.rawInstrument.InstrumentAsset.Ref;
                    this.ClipName = specificRef.Name;
                    clipTool.SetName(this.ClipName);
                }
                if (clipTool.HasIconPath())
                {
                    iconSpritePath = clipTool.GetIconPath();
                }
            }

            // Falls back to the "soundwave" icon when the clip is null or the tool has no icon
            // path.
            this.PreviewImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(iconSpritePath);

            IsDummyForAdd = isDummyForAdd;
            if (!IsDummyForAdd) // If we're not a dummy, instantiate those more meaty classes
            {
                // The section starts at the beat for startSectionIndex, e.g. index 3 gives beat 24
                // with 8 beats shown.
                this.CurrentSection = new MusicSectionVM(parentClip, rootVM, this, instrumentId, startSectionIndex * NumberOfBeatsPerSection, NumberOfBeatsPerSection, systemProvider, LoadedGameEngine);
                this.CurrentSection.IsSelected = true;
                this.NotifyingListOfJustOneSectionCauseRaisins = new CaldaTra.Structures.NotifyingList<MusicSectionVM>();
                this.NotifyingListOfJustOneSectionCauseRaisins.Add(CurrentSection);
                List<ComposedMusicAudioClipEntryKey> composedNotes = parentClip.GetNotesForInstrument(instrumentId);
                NotifyingList<MusicNoteWithDurationVM> newNotes = new NotifyingList<MusicNoteWithDurationVM>();
                foreach (ComposedMusicAudioClipEntryKey composedNote in composedNotes)
                {
                    newNotes.Add(new MusicNoteWithDurationVM(parentClip, composedNote, this, this.systemProvider));
                }
                this.OverlayNotes = newNotes;
            }
        }


        /// <summary>
        /// Must be assigned from outside before any scale or octave change, since
        /// RebuildOverlayNotesDueToNoteChange sets its row count.
        /// </summary>
        public Components.UILineDrawing.DrawGridForControl Grid { get; set; }

        private float topOfUIVolumeScale;

        /// <summary>
        /// Worked values when expanded: 12 notes give track height 0.0833 × 12 = 1.0 and row height
        /// 1/12; 24 notes give 2.0 and 1/24. A single note uses fixed heights 0.2 and 0.5 instead.
        /// When collapsed only the track height changes, to 0.1, and the row height keeps its last
        /// value.
        /// </summary>
        private void UpdateHeightValue()
        {
            if (!IsCollapsed) // Uncollapsed
            {
                if (this.midiNoteIds.Count == 1)
                {
                    this.UIHeightOfNotesThisTrack = 0.5f;
                    UIHeightOfThisTrack = 0.2f;
                }
                else
                {
                    UIHeightOfThisTrack = .083333333f * NumberOfNotesDisplayed; // We are trying to represent a ratio here. NumberOfNotesDisplayed should always be accurate
                    this.UIHeightOfNotesThisTrack = 1.0f / NumberOfNotesDisplayed;
                }

            }
            else // Collapsed
            {
                UIHeightOfThisTrack = .1f; // Fixed height
            }
        }

        /// <summary>
        /// A note that would overlap an existing one is dropped without any message. Otherwise it
        /// is stored in the clip, gets an overlay entry, and is played once at the instrument's
        /// stored volume, with a length built from noteLengthId and isDotted.
        /// </summary>
        public void AddNote(int instrumentId, int beatId, int midiNoteId, int subBeatStep, int noteLengthId, bool isDotted)
        {
            if (ParentClip.AddingNoteWouldOverlap(instrumentId, beatId, midiNoteId, subBeatStep, noteLengthId, isDotted))
            {
                return;
            }
            ComposedMusicAudioClipEntryKey newKey = ParentClip.AddNote(instrumentId, beatId, midiNoteId, subBeatStep, noteLengthId, isDotted);
            this.OverlayNotes.Add(new MusicNoteWithDurationVM(ParentClip, newKey, this, systemProvider));
            // Play The noe for preview purposes
            int lengthInSubBeats = ParentClip.GetStepDurationOfNote(noteLengthId, isDotted);
            float secondsDuration = ParentClip.GetSecondsDurationOfStep();
            AudioClip clip = ParentClip.GetNotedAudioClipFromCache(instrumentId, midiNoteId, lengthInSubBeats, secondsDuration, rawInstrument.Volume);
            LoadedGameEngine.GetSystem<IAudioManagerSystem>().PlayAudioClip(clip, false, false);
        }

        /// <summary>
        /// The clip finds the note by instrument, beat, MIDI number and sub-beat step; the overlay
        /// entry is then removed by reference.
        /// </summary>
        public void RemoveNote(MusicNoteWithDurationVM toRemove)
        {
            ParentClip.RemoveNote(toRemove.Note.InstrumentIndex, toRemove.Note.BeatIndex, toRemove.Note.MidiNoteNumber, toRemove.Note.SubBeatStep);
            this.OverlayNotes.Remove(toRemove);
        }

        public void SetBeat(int currentBeat)
        {
            this.CurrentSection.SetBeat(currentBeat);
        }

        /// <summary>
        /// Moves the single section to the new start beat and slides it left by 27.2 units per
        /// section, e.g. index 2 gives start beat 16 and X of -54.4.
        /// </summary>
        public void SetSection(int sectionIndex)
        {
            this.CurrentSection.SectionBeatIdStart = sectionIndex * NumberOfBeatsPerSection;
            this.CurrentSection.IsSelected = true;
            this.SectionXLocation = 0 - (sectionIndex * 27.2f);
        }

        /// <summary>
        /// Each overlay note gets the same step and works out its own playback state from it.
        /// </summary>
        public void SetPlaybackStepPosition(int playbackStep)
        {
            foreach (MusicNoteWithDurationVM note in this.OverlayNotes)
            {
                note.SetPlaybackStepPosition(playbackStep);
            }
        }


        // This event and these are regrettable. I think there is a better pattern.
        public void HandleClick(object src, ScreenLocationClickedArgs args)
        {
            if (OnClicked != null)
            {
                this.OnClicked(this, args);
            }
        }

        /// <summary>
        /// Stores the converted volume in the clip, then plays a short preview note so the change
        /// can be heard.
        /// </summary>
        private void HandleInstrumentVolumeChange(float newVal)
        {
            // newVal should be between 0 and 1 (hopefully we don't bother clamping this is a behind the scenes thing that doesn't make it to the user)
            float newVolume = ConvertUIVolumeToSFXRVolume(newVal);
            this.ParentClip.SetInstrumentVolume(this.InstrumentID, newVolume);

            // Play The beep
            int lengthInSubBeats = ParentClip.GetStepDurationOfNote(4, false); // 4 is a quarter note
            float secondsDuration = ParentClip.GetSecondsDurationOfStep();
            AudioClip clip = ParentClip.GetNotedAudioClipFromCache(InstrumentID, 60, lengthInSubBeats, secondsDuration, rawInstrument.Volume); // 60 is C5
            LoadedGameEngine.GetSystem<IAudioManagerSystem>().PlayAudioClip(clip, false, false);
        }
        /// <summary>
        /// Clamps to 0..1, then maps exponentially; e.g. UI 0.5 gives exp(0.3466) - 1 ≈ 0.414, so
        /// the lower half of the slider covers less than half of the stored range.
        /// </summary>
        private float ConvertUIVolumeToSFXRVolume(float uiVolume)
        {
            float clampedOriginalValue = Math.Min(1.0f, Math.Max(0.0f, uiVolume));
            float timeVolumeScale = topOfUIVolumeScale * clampedOriginalValue;
            return (float)(Math.Exp(timeVolumeScale) - 1);
        }
        /// <summary>
        /// Inverse of ConvertUIVolumeToSFXRVolume: clamps, takes ln(v + 1) and divides by ln 2, so
        /// a stored 0.414 comes back as about 0.5; the result is clamped to 0..1 again.
        /// </summary>
        private float ConvertSFXRVolumeToUIVolume(float sfxrVolume)
        {
            float clampedOriginalValue = Math.Min(1.0f, Math.Max(0.0f, sfxrVolume));
            float reverseInterior = (float)Math.Log(clampedOriginalValue + 1);
            float ratio = reverseInterior / topOfUIVolumeScale;
            float reverseAlmost = Math.Min(1.0f, Math.Max(0.0f, ratio));
            return reverseAlmost;
        }


        /// <summary>
        /// Hands the request to the root model, which decides how tracks are expanded.
        /// </summary>
        public void HandleUncollapseTrackButtonClicked(object src, ScreenLocationClickedArgs args)
        {
            this.RootVM.HandleUncollapseTrack(this);
        }


        /// <summary>
        /// A change of scale type removes every stored note of the instrument instead of moving
        /// them; a change of only the starting note shifts all notes by the difference, e.g. 60 to
        /// 62 shifts by +2. When neither changes, nothing is saved or rebuilt.
        /// </summary>
        public void HandleSetTrackType(ComposedMusicAudioClipToolAvailableNotesScaleType newType, int startingNoteId)
        {
            ComposedMusicAudioClipToolAvailableNotesScaleType existingType = this.composedClipTool.InstrumentAvailableNotesScaleType(this.InstrumentID);
            int existingStartingNote = this.composedClipTool.InstrumentAvailableNotesStartingNote(this.InstrumentID);
            // The octave value sent to the tool is 0 for diatonic and 1 for any other type; it
            // only takes effect when a rebuild happens.
            int octaveNumber = newType == ComposedMusicAudioClipToolAvailableNotesScaleType.Diatonic ? 0 : 1;
            bool needsFurtherRebuilding = false;
            if (newType != existingType)
            {
                List<ComposedMusicAudioClipEntryKey> keys = this.ParentClip.GetNotesForInstrument(this.InstrumentID);
                foreach (ComposedMusicAudioClipEntryKey key in keys)
                {
                    this.ParentClip.RemoveNote(key.InstrumentIndex, key.BeatIndex, key.MidiNoteNumber, key.SubBeatStep);
                }
                needsFurtherRebuilding = true;
            }
            else if (startingNoteId != existingStartingNote)
            {
                int shiftAmount = startingNoteId - existingStartingNote;
                this.ParentClip.ShiftAllNotesForInstrument(this.InstrumentID, shiftAmount);
                needsFurtherRebuilding = true;
            }

            if (needsFurtherRebuilding)
            {
                // Tool settings are changed before the resave and the rebuild, because the rebuild
                // reads the available notes back from the tool.
                this.composedClipTool.ChangeInstrumentAvailableValues(this.InstrumentID, startingNoteId, octaveNumber, newType);
                this.LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(this.ParentClip);
                this.RebuildOverlayNotesDueToNoteChange();
            }
        }

        /// <summary>
        /// Keeps the current scale type and octave count and only shifts the notes; the same start
        /// note as before does nothing.
        /// </summary>
        public void HandleSetNewStartingNote(int newStartingNoteId)
        {
            ComposedMusicAudioClipToolAvailableNotesScaleType existingType = this.composedClipTool.InstrumentAvailableNotesScaleType(this.InstrumentID);
            int existingStartingNote = this.composedClipTool.InstrumentAvailableNotesStartingNote(this.InstrumentID);
            int octaveCount = this.composedClipTool.InstrumentAvailableNotesOctaveCount(this.InstrumentID);
            bool needsFurtherRebuilding = false;
            if (newStartingNoteId != existingStartingNote)
            {
                int shiftAmount = newStartingNoteId - existingStartingNote;
                this.ParentClip.ShiftAllNotesForInstrument(this.InstrumentID, shiftAmount);
                needsFurtherRebuilding = true;
            }

            if (needsFurtherRebuilding)
            {
                this.composedClipTool.ChangeInstrumentAvailableValues(this.InstrumentID, newStartingNoteId, octaveCount, existingType);
                this.LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(this.ParentClip);
                this.RebuildOverlayNotesDueToNoteChange();
            }
        }
        /// <summary>
        /// Always saves and rebuilds, even when the count is unchanged, and leaves the stored notes
        /// where they are.
        /// </summary>
        public void HandleChangeOctaveNumber(int newNumOctaves)
        {
            ComposedMusicAudioClipToolAvailableNotesScaleType existingType = this.composedClipTool.InstrumentAvailableNotesScaleType(this.InstrumentID);
            int existingStartingNote = this.composedClipTool.InstrumentAvailableNotesStartingNote(this.InstrumentID);

            this.composedClipTool.ChangeInstrumentAvailableValues(this.InstrumentID, existingStartingNote, newNumOctaves, existingType);
            this.LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(this.ParentClip);
            this.RebuildOverlayNotesDueToNoteChange(); 
        }

        /// <summary>
        /// Reloads the rows from the tool, reversing them to match the constructor, sends them to
        /// each section, sizes the grid to the new row count, and then rebuilds every overlay entry
        /// from the clip, since shifted or removed notes make the old entries stale.
        /// </summary>
        private void RebuildOverlayNotesDueToNoteChange()
        {
            List<int> newNotesList = this.composedClipTool.AvailableNotesForInstrument(this.InstrumentID);
            newNotesList.Reverse();
            this.MidiNoteIds = newNotesList;
            foreach (MusicSectionVM section in this.NotifyingListOfJustOneSectionCauseRaisins)
            {
                section.SetAvailableNotes(this.MidiNoteIds);
            }
            this.Grid.NumRows = this.MidiNoteIds.Count;

            this.OverlayNotes.Clear();
            List<ComposedMusicAudioClipEntryKey> composedNotes = this.ParentClip.GetNotesForInstrument(this.InstrumentID);
            NotifyingList<MusicNoteWithDurationVM> newOverlayNotes = new NotifyingList<MusicNoteWithDurationVM>();
            foreach (ComposedMusicAudioClipEntryKey composedNote in composedNotes)
            {
                newOverlayNotes.Add(new MusicNoteWithDurationVM(this.ParentClip, composedNote, this, this.systemProvider));
            }
            this.OverlayNotes = newOverlayNotes;
        }

        /// <summary>
        /// src must be a UIControl with a screen manager. The options model gets a snapshot of the
        /// current scale type, starting note and octave count, and this track goes with the
        /// EditTrackOptions intent so the result can come back here.
        /// </summary>
        public void OpenTrackOptions(object src, ScreenLocationClickedArgs args)
        {
            ComposedMusicAudioClipToolAvailableNotesScaleType existingType = this.composedClipTool.InstrumentAvailableNotesScaleType(this.InstrumentID);
            int existingStartingNote = this.composedClipTool.InstrumentAvailableNotesStartingNote(this.InstrumentID);
            int octaveCount = this.composedClipTool.InstrumentAvailableNotesOctaveCount(this.InstrumentID);
            bool isDiatonic = (existingType == ComposedMusicAudioClipToolAvailableNotesScaleType.Diatonic);

            TrackOptionsScreen trackOptionsScreenScreen = new TrackOptionsScreen(systemProvider);
            TrackOptionsModel trackOptionsModel = new TrackOptionsModel(this.InstrumentID, isDiatonic, existingStartingNote, octaveCount, this, systemProvider, LoadedGameEngine);

            trackOptionsScreenScreen.DataContext = trackOptionsModel;

            ObjectHandle<UIScreen> startupScreenHandle = ((UIControl)src).ScreenManager.Ref.ActivateNewScreen();
            startupScreenHandle.Ref.AddChild(trackOptionsScreenScreen);

            TransitionIntent intent = new TransitionIntent((int)MusicEditorScreenTransitionIntentType.EditTrackOptions, this);
            ((UIControl)src).ScreenManager.Ref.TransitionToWithIntent(startupScreenHandle, null, null, intent);
        }

        /// <summary>
        /// A result is applied only when its code is EditTrackOptions, it succeeded, this is a real
        /// track and the instrument ID matches. Deletion returns at once and skips every other
        /// change. Otherwise the order is volume, instrument, octave count, then scale type or
        /// starting note.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if(intent != null)
            {
                if (intent.IntCode == (int)MusicEditorScreenTransitionIntentType.EditTrackOptions)
                {
                    if (intent.IntentResult == TransitionIntentResult.Success)
                    {
                        TrackOptionsReturnIntentData result = (TrackOptionsReturnIntentData)intent.ResultValue;
                        if (!this.IsDummyForAdd && result.InstrumentId == this.InstrumentID)
                        {
                            if(result.ShouldDelete)
                            {
                                this.RootVM.DeleteTrack(this);
                                return;
                            }
                            if(result.ShouldChangeVolume)
                            {
                                this.TrackVolume = result.NewVolumeValue;
                            }
                            if (result.ShouldChangeInstrument)
                            {
                                AudioClip newClip = result.NewInstrument;
                                if(newClip != null)
                                {
                                    // The clip switches to the new clip first; name and icon are
                                    // then looked up the same way as in the constructor.
                                    this.ParentClip.ChangeInstrumentClip(this.InstrumentID, newClip);
                                    string iconSpritePath = "soundwave";

                                    AudioClipTool clipTool = this.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<AudioClipTool>(newClip);
                                    if (clipTool.HasName())
                                    {
                                        this.ClipName = clipTool.GetName();
                                    }
                                    else
                                    {
                                        IAudioClip specificRef = newClip;
                                        this.ClipName = specificRef.Name;
                                        clipTool.SetName(this.ClipName);
                                    }
                                    if (clipTool.HasIconPath())
                                    {
                                        iconSpritePath = clipTool.GetIconPath();
                                    }

                                    this.PreviewImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(iconSpritePath);
                                }
                            }
                            if (result.ShouldChangeOctave)
                            {
                                // The octave count is clamped to 1..5 before use, e.g. 7 becomes 5
                                // and 0 becomes 1.
                                if(result.NewNumberOfOctaves > 5)
                                {
                                    result.NewNumberOfOctaves = 5;
                                }
                                if(result.NewNumberOfOctaves < 1)
                                {
                                    result.NewNumberOfOctaves = 1;
                                }
                                this.HandleChangeOctaveNumber(result.NewNumberOfOctaves);
                            }
                            // A type change comes first and also carries the new starting note;
                            // because it runs after the octave step, a type change then sets the
                            // octave value to 0 or 1 as HandleSetTrackType decides.
                            if (result.ShouldChangeTrackAvailableNoteType)
                            {
                                this.HandleSetTrackType(result.NewAvailableNoteScaleType, result.NewStartingAvailableNote);
                            }
                            else if (result.ShouldChangeStartingAvailableNote)
                            {
                                this.HandleSetNewStartingNote(result.NewStartingAvailableNote);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nothing needs to be done when this track becomes the target of a transition.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        { }
    }
}
