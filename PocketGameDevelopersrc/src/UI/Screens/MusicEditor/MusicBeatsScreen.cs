/*
 * Builds the beat grid for one section of a music track. Each beat column's width is bound to the
 * share of the section that one beat takes, and it holds a vertical stack with one button per note
 * row of the instrument. MusicBeatsVM creates one MusicNotesVM per MIDI note id of its
 * MusicTrackVM, and the stack turns each into a MusicNoteButton through ConstructForData. A click
 * on a note button reaches MusicNotesVM.HandleClick, which picks a quarter-beat offset from the
 * click position and asks the track to add the note currently chosen in the editor model.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    public class MusicBeatsScreen : UIControl, IUITemplateSelector
    {
        public MusicBeatsScreen(ISystemProvider systemProvider) :base(systemProvider)
        {
            // Width is 1 / beats per section, so with 4 beats each beat column takes 0.25 of its
            // parent.
            DataBinding widthBind = new DataBinding("UIWidth", "NumberOfBeatsPerSection", systemProvider);
            widthBind.DataConverter = new NumberOfBeatsPerSectionToWidthConverter();
            AddBinding(widthBind);

            StackPanel instrumentBeatsStack = new(systemProvider);
            instrumentBeatsStack.Direction = StackPanelDirection.Vertical;
            instrumentBeatsStack.UIStyleVariant = 1;
            instrumentBeatsStack.AddBinding(new DataBinding("ItemsSource", "Notes", systemProvider));
            // The screen itself is the item template, so the stack calls ConstructForData once per
            // entry in the bound Notes list.
            instrumentBeatsStack.ItemsSourceTemplate = this;
            AddChild(instrumentBeatsStack);
        }

        /// <summary>
        /// Wraps one note's view model in a MusicNoteButton; setting DataContext lets that button's
        /// height binding and click binding resolve against the MusicNotesVM.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            MusicNoteButton noteButton = new(systemProvider);
            noteButton.DataContext = dataContext;
            var notesVM = (MusicNotesVM)dataContext;

            return noteButton;
        }

        /// <summary>
        /// One-way converter: the int count is divided into 1.0f as a float, so a count of 0 yields
        /// float infinity rather than an exception, and converting back throws
        /// NotSupportedException.
        /// </summary>
        private class NumberOfBeatsPerSectionToWidthConverter : IDataConverter
        {
            public object ConvertFromSourceToTarget(object source)
            {
                int numberOfBeats = (int)source;
                return 1.0f / numberOfBeats;
            }
            public object ConvertFromTargetBackToSource(object target)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// View model for one beat column of one instrument; it owns the per-note view models and hands
    /// each of them the clip, editor model, track and ids it needs to place notes.
    /// </summary>
    public class MusicBeatsVM : BasePropertyChangeNotifier
    {
        private NotifyingList<MusicNotesVM> notes;
        private bool isSelected;
        private int beatId;
        private MusicTrackVM instrumentVM;
        private MusicEditorModel rootVM;
        private ComposedMusicAudioClip parentClip;
        private int instrumentId;
        private ISystemProvider LoadedGameEngine;

        public NotifyingList<MusicNotesVM> Notes { get => notes; set { notes = value; NotifyPropertyChange(); } }
        public bool IsSelected { get => isSelected; set { isSelected = value; NotifyPropertyChange(); } }
        /// <summary>
        /// Setting BeatId pushes the new id into every existing note, so later clicks add notes at
        /// the new beat; this setter raises no change notification itself.
        /// </summary>
        public int BeatId { get => beatId; set { 
                beatId = value;
                for (int i = 0; i < notes.Count; i++)
                {
                    Notes[i].BeatId = beatId;
                }
            } 
        }
        /// <summary>
        /// Read from a static value on MusicTrackVM, so every beat column shares one
        /// beats-per-section setting.
        /// </summary>
        public int NumberOfBeatsPerSection => MusicTrackVM.NumberOfBeatsPerSection;

        public MusicBeatsVM(ComposedMusicAudioClip parentClip, MusicEditorModel rootVM, MusicTrackVM instrumentVM, int instrumentId, int beatId, ISystemProvider LoadedGameEngine)
        {
            this.instrumentVM = instrumentVM;
            this.rootVM = rootVM;
            this.parentClip = parentClip;
            this.instrumentId = instrumentId;
            this.LoadedGameEngine = LoadedGameEngine;
            this.beatId = beatId;
            Notes = new NotifyingList<MusicNotesVM>();
            foreach (var note in instrumentVM.MidiNoteIds)
            {
                MusicNotesVM nvm = new MusicNotesVM(parentClip, rootVM, instrumentVM, instrumentId, beatId, note, LoadedGameEngine);
                Notes.Add(nvm);
            }

        }

        /// <summary>
        /// Rebuilds the note rows after the instrument's MIDI note list changes: the old list is
        /// cleared first, then a fresh list is assigned through Notes so the property change makes
        /// the bound stack pick up the new items.
        /// </summary>
        public void UpdateForChangeAvailableNtoes()
        {
            Notes.Clear();
            NotifyingList<MusicNotesVM> newNotes = new NotifyingList<MusicNotesVM>();
            foreach (var note in instrumentVM.MidiNoteIds)
            {
                MusicNotesVM nvm = new MusicNotesVM(parentClip, rootVM, instrumentVM, instrumentId, beatId, note, LoadedGameEngine);
                newNotes.Add(nvm);
            }
            Notes = newNotes;
        }

    }

    public class MusicNoteButton : UIControl
    {
        public MusicNoteButton(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Height is 1 / number of displayed notes; for example, 12 notes give each row about
            // 0.083 of the column.
            var uiheightBinding = new DataBinding("UIHeight", "NumberOfNotesForThisInstrument", systemProvider);
            uiheightBinding.DataConverter = new NumberOfNotesToHeightConverter();
            AddBinding(uiheightBinding);
            UIStyleVariant = 5;
            BackgroundSkinColor = new Color(149, 165, 166);
            Button noteInsert = new(systemProvider);
            // The click is bound by name to HandleClick on the data context, which is the
            // MusicNotesVM set in ConstructForData.
            noteInsert.AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonClicked", systemProvider));
            AddChild(noteInsert);

        }
        public class NumberOfNotesToHeightConverter : IDataConverter
        {

            public object ConvertFromSourceToTarget(object source)
            {
                int numberOfNotes = (int)source;

                return 1.0f / (float)numberOfNotes;
            }
            public object ConvertFromTargetBackToSource(object target)
            {
                throw new NotSupportedException();
            }
        }

    }

    /// <summary>
    /// One cell of the grid: a single MIDI note at a single beat of one instrument, with its
    /// display name taken from the clip.
    /// </summary>
    public class MusicNotesVM : BasePropertyChangeNotifier
    {
        private bool isActive;
        private string noteName;
        private float oneOverBeatsPerSection;
        private int numberOfNotesForThisInstrument;
        private int beatId;
        private ComposedMusicAudioClip parentClip;
        private int instrumentId;
        private int midiNoteId;
        private MusicEditorModel rootVM;
        private MusicTrackVM instrumentVM;
        private ISystemProvider LoadedGameEngine;


        public bool IsActive { get => isActive; set { isActive = value; NotifyPropertyChange(); } }
        public string NoteName { get => noteName; set { noteName = value; NotifyPropertyChange(); } }
        public float OneOverBeatsPerSection { get => oneOverBeatsPerSection; set { oneOverBeatsPerSection = value; NotifyPropertyChange(); } }
        public int NumberOfNotesForThisInstrument { get => numberOfNotesForThisInstrument; set { numberOfNotesForThisInstrument = value; NotifyPropertyChange(); } }
        public int BeatId { get => beatId; set { beatId = value; } }

        public MusicNotesVM(ComposedMusicAudioClip parentClip, MusicEditorModel rootVM, MusicTrackVM instrumentVM, int instrumentId, int beatId, int midiNoteId, ISystemProvider LoadedGameEngine)
        {

            this.LoadedGameEngine = LoadedGameEngine;
            this.instrumentVM = instrumentVM;
            this.parentClip = parentClip;
            this.instrumentId = instrumentId;
            this.beatId = beatId;
            this.midiNoteId = midiNoteId;
            this.rootVM = rootVM;
            // Copied once at construction, so the row height does not follow later changes to the
            // track's displayed note count unless this property is set again.
            NumberOfNotesForThisInstrument = instrumentVM.NumberOfNotesDisplayed;

            NoteName = parentClip.GetNoteNameForMidiId(midiNoteId, true);
        }

        public void HandleClick(object src, ScreenLocationClickedArgs args)
        {
            // Overlapping controls can receive the same click; the first handler marks the input
            // as handled, so the note is added only once.
            if (args.InputSystem.Handled) return;
            //only process clicks once
            args.InputSystem.Handled = true;

            int currentNoteId = rootVM.CurrentNoteToPlaceDurationId;
            bool isDotted = rootVM.CurrentNoteToPlaceIsDotted;

            int totalDurationInSteps = parentClip.GetStepDurationOfNote(currentNoteId, isDotted);
            int stepsInABeat = parentClip.GetNumberOfStepsInABeat();
            float width = ((UIControl)src).ActualWidth;

            // Click position as a fraction of the button width, then bucketed into quarters. With
            // width 200 and release X 130, clickX is 0.65, which gives multiplier 2, the third
            // quarter of the beat.
            float clickX = args.RelativeToUIReleaseLocation.X/width;

            int durationMultiplier = 0;

            if (clickX >= 0.75f)
            {
                durationMultiplier = 3;
            }
            else if (clickX >= 0.5f)
            {
                durationMultiplier = 2;
            }
            else if (clickX >= 0.25f)
            {
                durationMultiplier = 1;
            }
            else
            {
                durationMultiplier = 0;
            }

            // The track receives the beat, the MIDI note, the quarter offset, and the duration and
            // dotted flag currently chosen in the editor model.
            instrumentVM.AddNote(instrumentId, beatId, midiNoteId, durationMultiplier, rootVM.CurrentNoteToPlaceDurationId, rootVM.CurrentNoteToPlaceIsDotted);
        }
    }
}
