/*
 * Holds the editable settings of one music track and records each user change into a
 * TrackOptionsReturnIntentData object, which goes back to the calling screen as the result value
 * of its transition intent. Property setters update both the bound value and the matching
 * Should/New pair in that object, so the caller can apply only the settings that were touched.
 * Delete, instrument change and drum-track toggling each open a child screen under their own
 * intent code, and TransitionReturnedWithIntentResult applies the outcome when that child returns.
 * TransitionedToWithIntent must run before any child returns, because it stores the source intent
 * and screen manager that the return handler uses.
 */
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    /// <summary>
    /// Change set handed back to the caller: each Should flag says whether its paired New value is
    /// meaningful, so a false flag means that setting stays as it was.
    /// </summary>
    public class TrackOptionsReturnIntentData
    {
        public int InstrumentId { get; set; }

        public bool ShouldDelete { get; set; }

        public bool ShouldChangeStartingAvailableNote { get; set; }
        public int NewStartingAvailableNote { get; set; }

        public bool ShouldChangeOctave { get; set; }
        public int NewNumberOfOctaves { get; set; }

        public bool ShouldChangeTrackAvailableNoteType { get; set; }



        public bool ShouldChangeVolume { get; set; }
        public float NewVolumeValue { get; set; }


        public bool ShouldChangeInstrument { get; set; }
        public AudioClip NewInstrument { get; set; }

        /// <summary>
        /// Paired with ShouldChangeTrackAvailableNoteType; TrackOptionsModel.IsDrumTrack sets the
        /// two together.
        /// </summary>
        public ComposedMusicAudioClipToolAvailableNotesScaleType NewAvailableNoteScaleType { get; set; }

        /// <summary>
        /// Starts with every flag false, so a fresh instance describes no change; only InstrumentId
        /// is filled in.
        /// </summary>
        public TrackOptionsReturnIntentData(int instrumentId)
        {
            InstrumentId = instrumentId;
            ShouldDelete = false;
            ShouldChangeStartingAvailableNote = false;
            ShouldChangeTrackAvailableNoteType = false;
            ShouldChangeVolume = false;
            ShouldChangeInstrument = false;
            ShouldChangeOctave = false;
        }
    }

    /// <summary>
    /// View model bound by name from TrackOptionsScreen, and also the data context that receives
    /// child-screen results through ITransitionEventDataContext.
    /// </summary>
    public class TrackOptionsModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        ISystemProvider systemProvider;
        ScreenManager screenManager;

        /// <summary>
        /// Intent this screen was opened with; its ResultValue carries returnIntentData back, and
        /// its IntentResult becomes Success once any confirmed child action returns.
        /// </summary>
        TransitionIntent SourceIntent;

        TrackOptionsReturnIntentData returnIntentData;

        public MusicTrackVM TrackVM;
        /// <summary>
        /// Used to look up AudioClipTool state for the game's audio assets, while systemProvider
        /// serves asset loading and UI construction.
        /// </summary>
        ISystemProvider loadedGameEngine;

        /// <summary>
        /// Any set marks the note type as changed, even if the value is the same, mapping true to
        /// DrumTrack and false to Full. The constructor writes the field directly, so the initial
        /// value is not recorded as a change.
        /// </summary>
        public bool IsDrumTrack
        {
            get => isDrumTrack;
            set
            {
                isDrumTrack = value;
                returnIntentData.ShouldChangeTrackAvailableNoteType = true;
                returnIntentData.NewAvailableNoteScaleType = isDrumTrack ? ComposedMusicAudioClipToolAvailableNotesScaleType.DrumTrack : ComposedMusicAudioClipToolAvailableNotesScaleType.Full;
                
                NotifyPropertyChange("IsDrumTrack");
            }
        }
        private bool isDrumTrack;


        public string ClipName
        {
            get => clipName;
            set
            {
                clipName = value;
                NotifyPropertyChange("ClipName");
            }
        }

        private string clipName;

        public ObjectHandle<SpriteImage> PreviewImage
        {
            get => previewImage;
            set
            {
                previewImage = value;
                NotifyPropertyChange("PreviewImage");
            }
        }
        private ObjectHandle<SpriteImage> previewImage;


        /// <summary>
        /// Each assignment, including every step from the two-way spinner binding, flags the
        /// starting note as changed; the constructor bypasses this by writing the field.
        /// </summary>
        public int StartingNote
        {
            get => startingNote;
            set
            {
                startingNote = value;

                returnIntentData.ShouldChangeStartingAvailableNote = true;
                returnIntentData.NewStartingAvailableNote = value;

                NotifyPropertyChange("StartingNote");
            }
        }
        private int startingNote;

        /// <summary>
        /// Same pattern as StartingNote: each set flags the octave count as changed and stores the
        /// new value.
        /// </summary>
        public int NumOctaves
        {
            get => numOctaves;
            set
            {
                numOctaves = value;

                returnIntentData.ShouldChangeOctave = true;
                returnIntentData.NewNumberOfOctaves = value;


                NotifyPropertyChange("NumOctaves");
            }
        }
        private int numOctaves;


        /// <summary>
        /// Also pushes the value straight into TrackVM.TrackVolume, so the track's volume changes
        /// at once, while the other settings wait for the caller. Because the constructor assigns
        /// through this property, ShouldChangeVolume is already true after construction, holding
        /// the track's current volume.
        /// </summary>
        public float Volume
        {
            get => volume;
            set
            {
                volume = value;
                TrackVM.TrackVolume = value;

                returnIntentData.ShouldChangeVolume = true;
                returnIntentData.NewVolumeValue = value;

                NotifyPropertyChange("Volume");
            }
        }
        private float volume;



        /// <summary>
        /// Order matters: returnIntentData must exist before any property setter runs, since the
        /// Volume setter writes into it, and TrackVM must be set before Volume is assigned.
        /// </summary>
        public TrackOptionsModel(int instrumentId, bool isDrumTrack, int startingNote, int numberofOctaves, MusicTrackVM trackVM, ISystemProvider systemProvider, ISystemProvider LoadedGameEngine)
        {
            this.systemProvider = systemProvider;
            this.loadedGameEngine = LoadedGameEngine;
            this.isDrumTrack = isDrumTrack;
            this.TrackVM = trackVM;
            this.startingNote = startingNote;
            this.numOctaves = numberofOctaves;
            returnIntentData = new TrackOptionsReturnIntentData(instrumentId);


            string previewSprite = "soundwave";
            AudioClipTool tool = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<AudioClipTool>(trackVM.rawInstrument.InstrumentAsset.BaseRef);

            // The name comes from the tool state when one is stored; otherwise the asset's own
            // name is used and written back into the tool, so later lookups find it there.
            if (tool.HasName())
            {
                ClipName = tool.GetName();
            }
            else
            {
                var audioClip = (IAudioClip)trackVM.rawInstrument.InstrumentAsset.Ref;

                ClipName = audioClip.Name;
                tool.SetName(ClipName);
            }
            // Keeps the "soundwave" sprite when the tool has no icon path.
            if (tool.HasIconPath()) previewSprite = tool.GetIconPath();


            PreviewImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(previewSprite);


            Volume = trackVM.TrackVolume;


            // Puts the starting note in the result even though ShouldChangeStartingAvailableNote
            // stays false until the user edits it.
            returnIntentData.NewStartingAvailableNote = startingNote;
        }


        /// <summary>
        /// Opens a confirmation screen with this model attached to the intent; the answer returns
        /// through TransitionReturnedWithIntentResult under DELETE_CHECK.
        /// </summary>
        public void DeleteTrack(object src, ScreenLocationClickedArgs args)
        {
            ConfirmActionVM confirmActionVM = new ConfirmActionVM("Are you sure you want to delete this track?", "trash", systemProvider);

            ConfirmActionScreen confirmActionScreen = new ConfirmActionScreen(systemProvider);
            confirmActionScreen.DataContext = confirmActionVM;
            // Each child screen is built the same way: activate a new screen on the sender's
            // screen manager, add the content, then transition with an intent whose code
            // identifies the action.
            var ref1 = ((UIControl)src).ScreenManager.Ref.ActivateNewScreen();
            ref1.Ref.AddChild(confirmActionScreen);
            var newTransitionIntent = new TransitionIntent((int)MainIntLoaderCodes.DELETE_CHECK, this);
            ((UIControl)src).ScreenManager.Ref.TransitionToWithIntent(ref1, null, null, newTransitionIntent);
        }

        /// <summary>
        /// Opens the audio clip picker; the chosen clip comes back as the ResultValue of the
        /// INSTRUMENT_PICK intent, which carries the track's instrument id.
        /// </summary>
        public void ChangeInstrument(object src, ScreenLocationClickedArgs args)
        {

            GenericAudioClipPickerModel audioClipPickerModel = new GenericAudioClipPickerModel("You can use sound effects to" + Environment.NewLine + "make songs with.", ((UIControl)src).ScreenManager.Ref, TrackVM.LoadedGameEngine, systemProvider, false);

            GenericAudioClipPickerScreen audioClipPickerScreen = new GenericAudioClipPickerScreen(audioClipPickerModel, systemProvider);
            audioClipPickerScreen.DataContext = audioClipPickerModel;

            var ref1 = ((UIControl)src).ScreenManager.Ref.ActivateNewScreen();
            ref1.Ref.AddChild(audioClipPickerScreen);
            var newTransitionIntent = new TransitionIntent((int)MainIntLoaderCodes.INSTRUMENT_PICK, TrackVM.InstrumentID);
            ((UIControl)src).ScreenManager.Ref.TransitionToWithIntent(ref1, null, null, newTransitionIntent);
        }

        /// <summary>
        /// Only asks for confirmation; the drum-track value flips later, and only if
        /// CHANGE_TO_DRUMTRACK returns with Success.
        /// </summary>
        public void ToggleButtonClicked(object src, ScreenLocationClickedArgs arg2)
        {
            Button w = (Button)src;
            SpriteImagePanel dragModeSwitch = w.Children[0] as SpriteImagePanel;

            ConfirmActionVM confirmActionVM = new ConfirmActionVM("Changing this to a drum track will delete all the notes on it. Are you sure you want to?", "knock", systemProvider);

            ConfirmActionScreen confirmActionScreen = new ConfirmActionScreen(systemProvider);
            confirmActionScreen.DataContext = confirmActionVM;
            var ref1 = ((UIControl)src).ScreenManager.Ref.ActivateNewScreen();
            ref1.Ref.AddChild(confirmActionScreen);
            var newTransitionIntent = new TransitionIntent((int)MainIntLoaderCodes.CHANGE_TO_DRUMTRACK, this);
            ((UIControl)src).ScreenManager.Ref.TransitionToWithIntent(ref1, null, null, newTransitionIntent);
        }

        /// <summary>
        /// Dispatches on the returned intent's code; only Success results act, and a null intent is
        /// ignored. Relies on SourceIntent and screenManager stored by TransitionedToWithIntent.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if (intent != null)
            {
                if (intent.IntCode == (int)MainIntLoaderCodes.DELETE_CHECK && intent.IntentResult == TransitionIntentResult.Success)
                {
                    // Delete is the one branch that leaves this screen: it flags deletion and
                    // returns to the caller at once with SourceIntent, whose ResultValue is
                    // returnIntentData.
                    returnIntentData.ShouldDelete = true;
                    SourceIntent.IntentResult = TransitionIntentResult.Success;
                    screenManager.TransitionBackReturningIntent(null, null, SourceIntent, true);
                }


                if (intent.IntCode == (int)MainIntLoaderCodes.CHANGE_TO_DRUMTRACK && intent.IntentResult == TransitionIntentResult.Success)
                {
                    SourceIntent.IntentResult = TransitionIntentResult.Success;
                    // Toggles rather than sets, so each confirmed return flips the value; the
                    // IsDrumTrack setter records the matching scale type.
                    IsDrumTrack = !IsDrumTrack;
                }

                if (intent.IntCode == (int)MainIntLoaderCodes.INSTRUMENT_PICK && intent.IntentResult == TransitionIntentResult.Success)
                {
                    SourceIntent.IntentResult = TransitionIntentResult.Success;

                    // A null pick clears NewInstrument but leaves ShouldChangeInstrument as it
                    // was.
                    if (intent.ResultValue == null)
                    {
                        returnIntentData.NewInstrument = null;
                    }
                    else
                    {
                        AudioClip clip = (AudioClip)intent.ResultValue;
                        // Only a clip with parms is accepted; the name and preview then refresh
                        // the same way as in the constructor, but from the new clip.
                        if (clip.parms != null)
                        {
                            returnIntentData.NewInstrument = clip;
                            returnIntentData.ShouldChangeInstrument = true;

                            string previewSprite = "soundwave";
                            var tool = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<AudioClipTool>(returnIntentData.NewInstrument);

                            if (tool.HasName())
                            {
                                ClipName = tool.GetName();
                            }
                            else
                            {
                                IAudioClip newClip = returnIntentData.NewInstrument;
                                ClipName = newClip.Name;
                                tool.SetName(ClipName);
                            }
                            if (tool.HasIconPath()) previewSprite = tool.GetIconPath();

                            

                            PreviewImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(previewSprite);
                        }
                        else
                        {
                            // A rejected clip leaves the current instrument and the result
                            // untouched and shows this popup instead.
                            GenericPopupWindow failPopup = new GenericPopupWindow("We can't use that kind of" + Environment.NewLine + "audio file. You have to make a new one.", systemProvider);
                            screenManager.TransitionToNewScreenForControl(failPopup, null, null, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called on arrival. Attaching returnIntentData to the source intent here means each later
        /// setter change is seen by the caller through the same object reference.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            SourceIntent = intent;
            this.screenManager = screenManager;

            SourceIntent.ResultValue = returnIntentData;
        }
    }
}
