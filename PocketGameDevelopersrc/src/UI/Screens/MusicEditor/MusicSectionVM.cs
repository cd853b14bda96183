using System;
using System.Collections.Generic;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using System.Linq;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    /// <summary>
    /// One section of an instrument track. It holds the beats shown between two section markers,
    /// numbered from a global start beat.
    /// </summary>
    public class MusicSectionVM : BasePropertyChangeNotifier
    {
        private bool isSelected;

        /// <summary>
        /// Is this section currently being worked on?
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; NotifyPropertyChange("IsSelected"); }
        }

        public event EventHandler OnClicked;

        private NotifyingList<MusicBeatsVM> beats;
        /// <summary>
        /// This is for an entire section... so like the blue part to the blue part.
        /// </summary>
        public NotifyingList<MusicBeatsVM> Beats
        {
            get { return beats; }
            set { beats = value; NotifyPropertyChange("Beats"); }
        }

        private int sectionBeatIdStart;

        /// <summary>
        /// This is the global variable of where the section started.
        /// </summary>
        public int SectionBeatIdStart
        {
            get {
                return sectionBeatIdStart;
            }
            // Renumbers the beats so their ids run consecutively from the new start. For example,
            // a start of 16 with 8 beats gives ids 16–23. No property change is raised for this.
            set {
                sectionBeatIdStart = value;
                //And then shift all of the beats over to adapt.
                for (int i = 0; i < Beats.Count; i++)
                {
                    Beats[i].BeatId = sectionBeatIdStart + i;
                }
            }
        }

        private int sectionLength; //In SmallestNoteTypes
        private MusicTrackVM InstrumentVM;

        private ComposedMusicAudioClip parentClip;
        private int instrumentId;
        private int midiNoteId;

        private MusicEditorModel rootVM;
        private ISystemProvider systemProvider;

        //Playing Stuff
        private MusicBeatsVM CurrentBeat;

        public MusicSectionVM(ComposedMusicAudioClip parentClip, MusicEditorModel rootVM, MusicTrackVM instrumentVM, int instrumentId,  int sectionBeatIdStart, int sectionLength, ISystemProvider systemProvider, ISystemProvider LoadedGameEngine)
        {
            this.systemProvider = systemProvider;
            this.InstrumentVM = instrumentVM;
            this.parentClip = parentClip;
            this.instrumentId = instrumentId;
            this.rootVM = rootVM;
            // Beats must exist before SectionBeatIdStart is set through its property. The field is
            // assigned directly here, so no renumbering happens while the list is still empty.
            Beats = new NotifyingList<MusicBeatsVM>();
            this.sectionBeatIdStart = sectionBeatIdStart;
            this.sectionLength = sectionLength;
        }

        /// <summary>
        /// This will set the current beat + refreshes all note data
        /// </summary>
        /// <param name="currentBeat">The beat we are trying to set as current (zeroth based)</param>
        public void SetBeat(int currentBeat)
        {
            //We are no longer in range-
            if (currentBeat < 0 || currentBeat >= Beats.Count)
            {
                //Deselect the previous beat
                if (CurrentBeat != null)
                    CurrentBeat.IsSelected = false;
                // Any index outside the list, such as -1, leaves no beat selected. The index is
                // local to this section, not a global beat id.
                CurrentBeat = null;
                return;
            }

            //Deselect the previous beat
            if (CurrentBeat != null)
                CurrentBeat.IsSelected = false;

            // At most one beat in the section is selected at a time.
            CurrentBeat = Beats[currentBeat];
            CurrentBeat.IsSelected = true;
        }

        /// <summary>
        /// This is a call which can be used to refresh the UI states of notes when the available notes change
        /// </summary>
        public void SetAvailableNotes(List<int> availableNotes)
        {
            foreach (MusicBeatsVM beat in Beats)
            {
                beat.UpdateForChangeAvailableNtoes();
            }
        }

        public void AddNoteByLocation(object src, ScreenLocationClickedArgs args)
        {
            // Only the first handler to see a tap acts on it, so one tap places at most one note.
            if (args.InputSystem.Handled)
                return;
            else
                args.InputSystem.Handled = true;

            int selectedNoteLength = rootVM.CurrentNoteToPlaceDurationId;

            bool selectedNoteIsDotted = rootVM.CurrentNoteToPlaceIsDotted;

            int selectedNoteLengthOnTimeline = parentClip.GetStepDurationOfNote(selectedNoteLength, selectedNoteIsDotted);


            //Figure out what beat they clicked on, using the world matrix for the control
            int step = parentClip.GetNumberOfStepsInABeat();
            // The sender must be a UIControl that has been laid out. The tap position is divided
            // by its actual size.
            float sizeX = ((UIControl)src).ActualWidth;
            float sizeY = ((UIControl)src).ActualHeight;

            //Convert to screen space.
            float relativeX = args.RelativeToUIReleaseLocation.X / sizeX;
            float relativeY = args.RelativeToUIReleaseLocation.Y / sizeY;

            // Fixed at 8 beats per section grid, matching the eight header labels.
            int beatCount = MusicTrackVM.NumberOfBeatsPerSection;

            // The tap is not clamped, so a release at or beyond the right edge gives a beat index
            // of 8 or more. Example: relativeX 0.4 gives 3.2, which is beat 3 plus the start, with
            // sub-beat 0.2.
            int beatId = (int)(relativeX * beatCount) + sectionBeatIdStart;
            float subBeatId = (relativeX * beatCount) % 1;

            // The list must not be empty. Row 0 is MidiNoteIds[0], and each row below it is the
            // next note of the track's scale, as the note names beside the rows show.
            int maxNotes = InstrumentVM.MidiNoteIds.Count;

            int noteIdOff = (int)(relativeY * maxNotes);

            // Read from the list, since a scale's rows are not always one note id apart (C, B, A
            // of a major scale are 72, 71, 69). Example: relativeY 0.35 of 8 rows gives row 2.
            int midiNoteId = InstrumentVM.MidiNoteIds[Math.Min(noteIdOff, maxNotes - 1)];

            //figure out what step it is on.
            int stepsInBeat = parentClip.GetNumberOfStepsInABeat();

            //Then figure out what step is closest to that cursor location
            int stepsInMeasure = beatCount * stepsInBeat;

            int stepOffset = 0;
            // The step offset is always 0–3, one step per quarter of a beat, whatever stepsInBeat
            // is. Example: a sub-beat of 0.6 gives step 2.
            if (subBeatId >= 0.75)
            {
                stepOffset = 3;
            }
            else if (subBeatId >= 0.5)
            {
                stepOffset = 2;
            }
            else if (subBeatId >= 0.25)
            {
                stepOffset = 1;
            }
            else
            {
                stepOffset = 0;
            }

            //Create the note VM and add it to the MB track VM.
            InstrumentVM.AddNote(instrumentId, beatId, midiNoteId, stepOffset, rootVM.CurrentNoteToPlaceDurationId, rootVM.CurrentNoteToPlaceIsDotted);
        }
    }
}
