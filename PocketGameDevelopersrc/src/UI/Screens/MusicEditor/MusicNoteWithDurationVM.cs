/*
 * Holds the layout and playback state of one note in a composed clip as fractions of an eight-beat
 * grid, which a bound button uses to place itself. The constructor turns the note's beat, sub-beat
 * step and length into step counts and then into X and width. It places the note vertically by the
 * index of its MIDI pitch in the owning track's MidiNoteIds. During playback,
 * SetPlaybackStepPosition toggles PlaybackNoteEnabled, and a handled click asks the owning track
 * to remove this note.
 */
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using System;
using System.Collections.Generic;
using CaldaTra.UI;
using CaldaTra;

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    public class MusicNoteWithDurationVM : BasePropertyChangeNotifier
    {
        float noteStartXPosition;
        float noteWidth;
        float noteHeight;
        float noteYPosition;
        bool playbackNoteEnabled;

        public float NoteStartXPosition
        {
            get
            {
                return noteStartXPosition;
            }
            set
            {
                noteStartXPosition = value;
                NotifyPropertyChange("NoteStartXPosition");
            }
        }

        public float NoteWidth
        {
            get
            {
                return noteWidth;
            }
            set
            {
                noteWidth = value;
                NotifyPropertyChange("NoteWidth");
            }
        }

        public float NoteHeight
        {
            get
            {
                return noteHeight;
            }
            set
            {
                noteHeight = value;
                NotifyPropertyChange("NoteHeight");
            }
        }

        public float NoteYPosition
        {
            get
            {
                return noteYPosition;
            }
            set
            {
                noteYPosition = value;
                NotifyPropertyChange("NoteYPosition");
            }
        }

        public bool PlaybackNoteEnabled
        {
            get
            {
                return playbackNoteEnabled;
            }
            set
            {
                playbackNoteEnabled = value;
                NotifyPropertyChange("PlaybackNoteEnabled");
            }
        }

        public ComposedMusicAudioClipEntryKey Note { get; private set; }

        ISystemProvider systemProvider;

        public MusicTrackVM instrumentVM;

        int noteStepStart;
        int durationInSteps;

        public MusicNoteWithDurationVM(ComposedMusicAudioClip parentClip, ComposedMusicAudioClipEntryKey note, MusicTrackVM instrumentVM, ISystemProvider systemProvider)
        {
            Note = note;
            this.systemProvider = systemProvider;
            this.instrumentVM = instrumentVM;
            int numberOfBeats = 8;
            int stepsPerBeat = parentClip.GetNumberOfStepsInABeat();
            int totalNumberOfSteps = numberOfBeats * stepsPerBeat;

            // Example: with 4 steps per beat the grid has 32 steps, and BeatIndex 2 with
            // SubBeatStep 1 gives step 9, so X is 9/32 = 0.28125. X and width are set through
            // their fields, so no change notification is raised for them here.
            noteStepStart = (note.BeatIndex * stepsPerBeat) + note.SubBeatStep;
            noteStartXPosition = (float)noteStepStart / (float)totalNumberOfSteps;

            durationInSteps = parentClip.GetStepDurationOfNote(note.NoteLengthId, note.IsDotted);

            // A note lasting 4 of 32 steps gets a width of 0.125.
            noteWidth = (float)durationInSteps / (float)totalNumberOfSteps;

            List<int> trackIds = instrumentVM.MidiNoteIds;
            int trackIndex = trackIds.IndexOf(note.MidiNoteNumber);

            // Each MIDI id gets an equal band: 8 ids give a height of 0.125, so index 3 sits at Y
            // 0.375. A pitch missing from the list gives index -1, which puts Y one band above 0.
            float heightInTracks = 1f / trackIds.Count;
            NoteHeight = heightInTracks;

            NoteYPosition = (float)trackIndex * heightInTracks;
        }

        /// <summary>
        /// A stepId of -1 turns the highlight off. Otherwise the note is lit for steps from its
        /// start up to, but not including, start plus duration, so a start of 9 and a duration of 4
        /// light steps 9 to 12. The property is assigned only when the state changes, which avoids
        /// a notification on every step.
        /// </summary>
        public void SetPlaybackStepPosition(int stepId)
        {
            if (stepId == -1)
            {
                PlaybackNoteEnabled = false;

                return;
            }

            if (stepId >= noteStepStart && stepId < (noteStepStart + durationInSteps))
            {
                if(PlaybackNoteEnabled == false)
                {
                    PlaybackNoteEnabled = true;
                }
            }
            else
            {
                if (PlaybackNoteEnabled)
                {
                    PlaybackNoteEnabled = false;
                }
            }
        }

        public void HandleClick(object src, ScreenLocationClickedArgs args)
        {
            // Returning on input that is already handled, and marking it handled otherwise, keeps
            // one click from removing more than one note or reaching other listeners.
            if (args.InputSystem.Handled) { return; }

            args.InputSystem.Handled = true;

            instrumentVM.RemoveNote(this);
        }
    }
}
