/*
 * Backs the music editor screen by editing one composed song: the song is loaded, or created and
 * saved to disk, and then shown as one track per instrument, followed by a placeholder track whose
 * click opens an audio clip picker. Playback starts in TogglePlaySong. Each Update then feeds the
 * clip's position into CurrentSongTime, which turns seconds into a step index and pushes it to
 * every real track. ScreenManager and SourceIntent are set only in TransitionedToWithIntent, so
 * that call must come before AddTrack, the back button or the unsupported-clip popup. A picked
 * clip comes back through TransitionReturnedWithIntentResult and becomes a new instrument and
 * track.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    /// <summary>
    /// VM for the music editor screen
    /// </summary>
    public class MusicEditorModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// Tags the picker transition so TransitionReturnedWithIntentResult can match the returned
        /// intent to AddTrack.
        /// </summary>
        private const int GenericAudioClipPickerIntentCode = 48;

        #region Public Properties
        /// <summary>
        /// Song assets, editor tools and audio playback are fetched from this provider, while file
        /// dialogs and UI sprites come from systemProvider.
        /// </summary>
        public ISystemProvider LoadedGameEngine;

        private NotifyingList<MusicTrackVM> musicTracks;
        public NotifyingList<MusicTrackVM> MusicTracks
        {
            get => musicTracks;
            set { musicTracks = value; NotifyPropertyChange(); }
        }

        private float songLength;
        public float SongLength
        {
            get => songLength;
            set { songLength = value; NotifyPropertyChange(); }
        }

        /// <summary>
        /// The constructor assigns the backing field directly, so loading a song does not write its
        /// BPM back or raise a change notification.
        /// </summary>
        private int songSpeed;
        public int SongSpeed
        {
            get => songSpeed;
            set {
                songSpeed = value; 
                
                // The BPM is written through only when it differs, so a value equal to the song's
                // current BPM leaves the song untouched.
                if(composedSong != null && composedSong.BPM != value)
                {
                    composedSong.BPM = value;
                }

                NotifyPropertyChange(); 
            }
        }

        private float currentSongTime;
        public float CurrentSongTime
        {
            get => currentSongTime;
            set {

                // Converts seconds to a step index. For example, at 120 BPM with 4 steps per beat,
                // 1.5 seconds gives 2 × 4 × 1.5 = step 12.
                float perSecond = SongSpeed / 60f;
                // This dereferences composedSong, so the setter can only run once the song exists,
                // which is why the constructor sets it last.
                int numStepsInABeat = composedSong.GetNumberOfStepsInABeat();
                int longestLength = composedSong.GetLongestLengthInBeats() * numStepsInABeat;

                float currentSecond = value;

                int currentStep = (int)(perSecond * numStepsInABeat * currentSecond);

                // Once the position passes the song's total length in steps (beats × steps per
                // beat), playback state is cleared: the time goes to 0 and every track's step
                // marker is cleared with -1.
                if (currentStep > longestLength)
                {
                    Playing = false;
                    currentSongTime = 0;
                    SetCurrentPlaybackStep(-1);
                }
                else
                {
                    currentSongTime = currentSecond;

                    //Set each track to their current step
                    foreach (var t in MusicTracks)
                    {
                        // The placeholder add-track entry has no song, so it is never given a step
                        // position.
                        if (t.IsDummyForAdd)
                            continue;

                        t.SetPlaybackStepPosition(currentStep);
                    }
                }

                //Here we set the UI values
                UISongLocation = currentSecond;

                NotifyPropertyChange();
            }
        }

        private bool currentNoteToPlaceIsDotted;
        public bool CurrentNoteToPlaceIsDotted
        {
            get => currentNoteToPlaceIsDotted;
            set
            {
                currentNoteToPlaceIsDotted = value;
                NotifyPropertyChange();
            }
        }

        private int currentNoteToPlaceDurationId;
        public int CurrentNoteToPlaceDurationId
        {
            get => currentNoteToPlaceDurationId;
            set
            {
                currentNoteToPlaceDurationId = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// Stores the position as a fraction of SongLength rather than in seconds. With SongLength
        /// at 8000, a value of 4 is stored as 0.0005.
        /// </summary>
        public float UISongLocation { 
            get => uisonglocation; 
            set
            {
                uisonglocation = value / SongLength;
                NotifyPropertyChange();
            }
        }
        private float uisonglocation;

        public SFXRParamsGenerator SfxGenerator;

        private string currentSongName;
        public string CurrentSongName
        {
            get => currentSongName;
            set {
                currentSongName = value;
                NotifyPropertyChange();
            }
        }

        private string saveState;
        public string SaveState
        {
            get => saveState;
            set
            {
                saveState = value;
                NotifyPropertyChange();
            }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// The placeholder track that opens the picker; when a track is added it is removed and
        /// re-added so it stays last in MusicTracks.
        /// </summary>
        private MusicTrackVM dummyforaddclip;
        private ISystemProvider systemProvider;

        private bool playing;
        public bool Playing
        {
            get => playing;
            set { playing = value; NotifyPropertyChange(); }
        }
        #endregion

        #region TransitionEvent Properties
        private CaldaTra.UI.ScreenManager ScreenManager;
        private CaldaTra.UI.TransitionIntent SourceIntent;
        #endregion

        #region VM Properties
        public TrackSectionToolbarVM trackSectionToolsVM { get; set; }
        #endregion

        #region Private Properties
        private ComposedMusicAudioClip composedSong;
        /// <summary>
        /// Remembers the section last chosen in SetCurrentSection so newly added tracks open on the
        /// same section as the others.
        /// </summary>
        private int currentSection;
        private ComposedMusicAudioClipTool composedSongTool;
        private AudioClipTool audioTool;
        #endregion

        #region Ctor
        public MusicEditorModel(ISystemProvider loadedGameEngine, ISystemProvider systemProvider, ComposedMusicAudioClip songToLoad = null)
        {
            SfxGenerator = new SFXRParamsGenerator();
            LoadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;
            SaveState = "";
            MusicTracks = new NotifyingList<MusicTrackVM>();
            currentNoteToPlaceIsDotted = false;
            currentNoteToPlaceDurationId = 4;

            IFilePathSystem fileSys = loadedGameEngine.GetSystem<IFilePathSystem>();
            IAssetCacheSystem assSys = loadedGameEngine.GetSystem<IAssetCacheSystem>();
            if (songToLoad == null)
            {
                // With no song given, a new mono 44100 Hz, 120 BPM song is created and saved at
                // once under its asset id plus a suffix.
                composedSong = new ComposedMusicAudioClip(AudioChannels.Mono, 44100, 120, loadedGameEngine);
                assSys.SaveAssetToDisk(composedSong, fileSys.CreateAssetFileLocation<ComposedMusicAudioClip>(composedSong.SerializedAssetId.ToString() + "_ComposedAudio"));
            }
            else
            {
                composedSong = songToLoad;
            }

            composedSongTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<ComposedMusicAudioClipTool>(composedSong);
            audioTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<AudioClipTool>(composedSong);
            CurrentSongName = audioTool.GetName();
            // Falls back to a default display name when the tool reports no name.
            if(CurrentSongName == null)
                CurrentSongName = "New Song";

            int longestLength = composedSong.GetLongestLengthInBeats();
            // Counts eight-beat sections, always at least one. For example, 20 beats gives 20 / 8
            // + 1 = 3 sections and 0 beats gives 1.
            int numSections = (longestLength / 8) + 1;
            Dictionary<int, ComposedMusicAudioClipInstrumentEntry> songContents = composedSong.GetAllInstruments();
            foreach (var a in songContents)
            {
                MusicTracks.Add(new MusicTrackVM(false, composedSong, this, a.Key, 0, composedSongTool, systemProvider, loadedGameEngine));
            }
            // Only the first real track starts expanded; HandleUncollapseTrack collapses the rest.
            if(musicTracks.Count > 0)
            {
                HandleUncollapseTrack(musicTracks[0]);
            }

            // Built with no song, instrument id -1 and the final flag set, which marks it as the
            // placeholder that the loops over MusicTracks skip.
            dummyforaddclip = new MusicTrackVM(false, null, this, -1, 0, composedSongTool, systemProvider, LoadedGameEngine, true);
            dummyforaddclip.OnClicked += AddTrack;

            MusicTracks.Add(dummyforaddclip);

            //Here we also set our current BPM and song length
            songSpeed = composedSong.BPM;

            // SongLength is the divisor in UISongLocation, so it must be nonzero before
            // CurrentSongTime is first assigned.
            SongLength = 8000;

            //Need to do this after we set the total song length
            CurrentSongTime = 0;

            //Make the track section tools, from the ones added already, plus any for making the names bigger
            trackSectionToolsVM = new TrackSectionToolbarVM(this, numSections, systemProvider);
            currentSection = 0;
        }
        #endregion

        #region Ticking
        private PlayingAudioClip playingAudioClip;
        /// <summary>
        /// Does nothing unless playback was started. A clip that has stopped or finished is handled
        /// by TogglePlaySong's stop path, which resets the time and step markers.
        /// </summary>
        public void Update(GameTime time)
        {
            if (Playing && playingAudioClip != null)
            {
                //Going to scan through the notes for current playing note
                if (playingAudioClip.Status == PlayingAudioClip.ClipStatus.Stopped || playingAudioClip.Status == PlayingAudioClip.ClipStatus.Finished)
                {
                    TogglePlaySong();
                    return;
                }

                // Each tick the setter maps this time to a step and may end playback itself if the
                // step runs past the song.
                CurrentSongTime = (float)playingAudioClip.CurrentPosition.TotalSeconds;
            }
        } 
        #endregion

        #region Model Methods
        public void ChangeNoteTiming(int newTime)
        {
            CurrentNoteToPlaceDurationId = newTime;
        }
        
        /// <summary>
        /// Keeps at most one track expanded. Tracks whose note display list has exactly one entry,
        /// and the placeholder, keep their current state; if the target is one of these, every
        /// other eligible track collapses.
        /// </summary>
        public void HandleUncollapseTrack(MusicTrackVM toUncollapse)
        {
            foreach(var t in MusicTracks)
            {
                if (t.AvailableNotesDisplayList.Count == 1 || t.IsDummyForAdd)
                    continue;

                if(t == toUncollapse)
                {
                    t.IsCollapsed = false;
                }
                else
                {
                    t.IsCollapsed = true;
                }
            }
        }

        /// <summary>
        /// Opens the clip picker on a new screen, tagged with the picker intent code; the chosen
        /// clip arrives later in TransitionReturnedWithIntentResult, not here.
        /// </summary>
        public void AddTrack(object sender, EventArgs e)
        {
            //Pop a window up to select 
            GenericAudioClipPickerModel vm = new GenericAudioClipPickerModel("You can use sound effects to" + Environment.NewLine + "make songs with.", ScreenManager, LoadedGameEngine, systemProvider, false);
            GenericAudioClipPickerScreen newScreen = new GenericAudioClipPickerScreen(vm, systemProvider);
            newScreen.DataContext = vm;

            var screenHandle = ScreenManager.ActivateNewScreen();
            screenHandle.Ref.AddChild(newScreen);

            TransitionIntent intent = new TransitionIntent(GenericAudioClipPickerIntentCode, "");
            ScreenManager.TransitionToWithIntent(screenHandle, null, null, intent);
        }

        /// <summary>
        /// Applies the given section to every track
        /// </summary>
        /// <param name="sectionIndex"></param>
        public void SetCurrentSection(int sectionIndex)
        {
            foreach(var m in MusicTracks)
            {
                if(!m.IsDummyForAdd)
                {
                    m.SetSection(sectionIndex);
                }
            }

            // Stored after the tracks are updated so later additions use the same section.
            currentSection = sectionIndex;
        }

        /// <summary>
        /// Passing -1 clears the playback marker on every real track; the stop paths use this.
        /// </summary>
        public void SetCurrentPlaybackStep(int stepId)
        {
            foreach(var m in MusicTracks)
            {
                if(!m.IsDummyForAdd)
                {
                    m.SetPlaybackStepPosition(stepId);
                }
            }
        }

        /// <summary>
        /// Keeps the displayed name, the song asset and the clip tool in step with each other.
        /// </summary>
        public void RenameAudio(string newName)
        {
            CurrentSongName = newName;
            composedSong.Name = newName;
            audioTool.SetName(newName);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Stop path: clears Playing first, resets time and markers, then stops and drops the clip.
        /// If Playing is true with no clip, nothing changes.
        /// </summary>
        public void TogglePlaySong()
        {
            if (Playing)
            {
                //Clean up the clip
                if (playingAudioClip != null)
                {
                    Playing = false;

                    //set time to zero
                    CurrentSongTime = 0;
                    playingAudioClip.Stop();
                    playingAudioClip = null;
                    SetCurrentPlaybackStep(-1);
                }
            }
            else if (Playing == false)
            {
                // Rebuilds audio from the current notes and resaves the asset before the clip is
                // handed to the audio manager, so edits are heard.
                composedSong.RecalculateBuffer();

                LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(composedSong, true);

                Playing = !Playing;

                //Reset the number thing back to 0;
                SetCurrentPlaybackStep(-1);
                CurrentSongTime = 0;
                playingAudioClip = LoadedGameEngine.GetSystem<IAudioManagerSystem>().PlayAudioClip(composedSong, false, false);
            }
        }

        /// <summary>
        /// Swaps the arrow to its pressed sprite; this assumes the button's first child is a
        /// SpriteImagePanel. The clip is stopped and released, but Playing is left as it is.
        /// </summary>
        public void BackButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            var button = (Button)sender;
            var backArrowImage = (SpriteImagePanel)button.Children[0];
            var holder = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow_pressed");
            backArrowImage.SpriteImage = holder;

            //Stop Playing if I press the back button
            if(playingAudioClip != null)
            {
                playingAudioClip.Stop();
                playingAudioClip = null;
            }
        }

        public void BackButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var button = (Button)sender;
            var backArrowImage = (SpriteImagePanel)button.Children[0];
            backArrowImage.ImageColor = Microsoft.Xna.Framework.Color.White;

            //bring back up the actual editor for this now
            //Save this back to disk
            composedSong.RecalculateBuffer();
            LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(composedSong, true);

            // Returns the intent received in TransitionedToWithIntent to the screen that opened
            // the editor.
            ScreenManager.TransitionBackReturningIntent(null, null, SourceIntent, true);
        }

        //TESTING
        public void TogglePlayBadBufferExplosion(object sender, EventArgs e)
        {
            // Adapts an event signature to TogglePlaySong.
            TogglePlaySong();
        }

        #endregion

        #region WAV Export
        public void HandleExportWavButton(object sender, EventArgs e)
        {
            // Starts the export without awaiting it, so the handler returns while the save dialog
            // is still open.
            _ = HandleExportWavAsync();
        }

        private async Task HandleExportWavAsync()
        {
            var pickerResult = await systemProvider.GetSystem<IFileSystemAccessor>().FileWriteStreamWithWithDialogPicker("Save your song", "Cool song", default(CommonFileLocations), string.Empty, NativeFilePickerFileTypeFilter.Wav);
            // A cancelled or failed picker writes nothing. On success the finally block disposes
            // the stream even if building or exporting the WAV throws.
            if (pickerResult.WasSuccess)
            {
                try
                {
                    //Export wav file to the saveFile, rebuilt from the current notes as play and back do
                    composedSong.RecalculateBuffer();
                    var fileData = composedSong.ExportAsWAV();
                    pickerResult.FileStream.Write(fileData, 0, fileData.Length);
                }
                finally 
                { 
                    pickerResult.FileStream.Dispose();
                }
            }
        }
        #endregion

        #region Remove Track Handling
        /// <summary>
        /// Removes the instrument from the song as well as from the track list, so the two stay in
        /// step.
        /// </summary>
        public void DeleteTrack(MusicTrackVM toDelete)
        {
            composedSong.RemoveInstrument(toDelete.InstrumentID);
            MusicTracks.Remove(toDelete);
        }
        #endregion

        #region Transition Intent Handling
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // A null intent, or any code other than the picker's, is ignored.
            if (intent != null)
            {
                switch (intent.IntCode)
                {
                    case GenericAudioClipPickerIntentCode:
                        {
                            //Someething has been picked out, do a thing
                            if (intent.IntentResult == TransitionIntentResult.OK)
                            {
                                // An OK result with no value is treated as nothing picked.
                                if (intent.ResultValue == null)
                                    return;

                                var audioResult = ((AudioClip)intent.ResultValue);
                                // Only clips with non-null parms can become instruments; any other
                                // clip gets an explanatory popup instead.
                                if (audioResult.parms != null)
                                {
                                    //Add to the composed song
                                    var newId = composedSong.AddInstrument(audioResult);

                                    int longestLength = composedSong.GetLongestLengthInBeats();
                                    int bpm = 60;
                                    // Registers the new instrument with the tool before its track
                                    // is built, because the track is built from that tool.
                                    composedSongTool.AddInstrument(newId, bpm, 1, ComposedMusicAudioClipToolAvailableNotesScaleType.WhiteScale);

                                    int numSections = (longestLength / 8) + 1;
                                    MusicTrackVM newClip = new MusicTrackVM(false, composedSong, this, newId, currentSection, composedSongTool, systemProvider, LoadedGameEngine);

                                    // The placeholder is taken out and re-added after the new
                                    // track so that it stays last.
                                    MusicTracks.Remove(dummyforaddclip);
                                    MusicTracks.Add(newClip);
                                    // Puts the new track on the section the other tracks are
                                    // showing.
                                    newClip.SetSection(currentSection);
                                    MusicTracks.Add(dummyforaddclip);

                                    HandleUncollapseTrack(newClip);
                                }
                                else
                                {
                                    GenericPopupWindow window = new GenericPopupWindow("We can't use that kind of" + Environment.NewLine + "audio file. You have to make a new one.", systemProvider);
                                    ScreenManager.TransitionToNewScreenForControl(window, null, null, null);
                                }
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Called when the editor is shown; stores the screen manager and source intent that later
        /// navigation depends on.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, CaldaTra.UI.ScreenManager screenManager)
        {
            ScreenManager = screenManager;
            SourceIntent = intent;
        }
        #endregion
    }
}
