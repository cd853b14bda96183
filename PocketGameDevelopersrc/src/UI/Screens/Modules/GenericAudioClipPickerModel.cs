/*
 * Lists the sound clips of a loaded game, and also its composed music clips when music is enabled.
 * The user picks one of them, the choice is played as a preview, and it is then returned to the
 * opening screen through a transition intent. The constructor loads every valid clip from the
 * game's asset cache and wraps each one in an IndividualAudioClipModel. Each wrapper's OnClicked
 * event leads to SetSelected. SourceIntent is shared state: TransitionedToWithIntent must store it
 * before SetSelected, HandleClipSelected or HandleClipNullSelected write a result into it. Update
 * must run every frame so that music previews stop after two seconds. The editor screens opened
 * from here lead back to refreshPickerLists, which reloads the list.
 */
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using PocketGameDeveloper.src.UI.Screens.AudioEditor;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.MusicEditor;

#nullable enable
#pragma warning disable CS8618
namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Every public property setter raises NotifyPropertyChange, so widgets bound to this model
    /// update whenever a property is assigned. Values written straight to a backing field raise no
    /// notification.
    /// </summary>
    public class GenericAudioClipPickerModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// The getter and setter pass the value through unchanged, so this field holds exactly the
        /// ListIsEmpty flag: true while there are no clip rows.
        /// </summary>
        private bool listNotEmpty;
        public bool ListIsEmpty
        {
            get { return listNotEmpty; }
            set
            {
                listNotEmpty = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// TransitionedToWithIntent sets this to false when the incoming intent has IntCode 42, and
        /// to true for any other code.
        /// </summary>
        private bool showAcceptButtons;
        public bool ShowAcceptButtons
        {
            get { return showAcceptButtons; }
            set
            {
                showAcceptButtons = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// The constructor sets this through the property. refreshPickerLists reads the backing
        /// field to decide whether to reload music rows.
        /// </summary>
        private bool showMusic;
        public bool ShowMusic
        {
            get { return showMusic; }
            set
            {
                showMusic = value;
                NotifyPropertyChange();
            }
        }

        private string titleBar;
        public string TitleBar
        {
            get { return titleBar; }
            set
            {
                titleBar = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// The constructor loads this image from systemProvider's asset cache, not from the loaded
        /// game's cache.
        /// </summary>
        private ObjectHandle<SpriteImage> newSoundImage;
        public ObjectHandle<SpriteImage> NewSoundImage
        {
            get { return newSoundImage; }
            set
            {
                newSoundImage = value;
                NotifyPropertyChange();
            }
        }

        private ObjectHandle<SpriteImage> newMusicImage;
        public ObjectHandle<SpriteImage> NewMusicImage
        {
            get { return newMusicImage; }
            set
            {
                newMusicImage = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// Holds rows for both plain sound clips and composed music clips. Sound rows come first
        /// and music rows follow.
        /// </summary>
        private NotifyingList<IndividualAudioClipModel> allAudioClips;
        public NotifyingList<IndividualAudioClipModel> AllAudioClips
        {
            get { return allAudioClips; }
            set
            {
                allAudioClips = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// The constructor creates this list empty, and the code here never adds any items to it.
        /// </summary>
        private NotifyingList<ComposedMusicAudioClip> allMusicClips;
        public NotifyingList<ComposedMusicAudioClip> AllMusicClips
        {
            get { return allMusicClips; }
            set
            {
                allMusicClips = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// SetSelected writes the backing field directly. A selection made by clicking therefore
        /// raises no property change for SelectedClip.
        /// </summary>
        private IndividualAudioClipModel selectedClip;
        public IndividualAudioClipModel SelectedClip
        {
            get { return selectedClip; }
            set
            {
                selectedClip = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// The game being edited. Its asset cache supplies the clips and its audio manager plays
        /// the previews. systemProvider supplies the icons and crash logging.
        /// </summary>
        public ISystemProvider loadedGame { get; private set; }


        private ScreenManager screenManager;
        private ISystemProvider systemProvider;
        /// <summary>
        /// The intent this picker was opened with. It remains unset until TransitionedToWithIntent
        /// runs, and the result handlers and SetSelected write into it.
        /// </summary>
        private TransitionIntent SourceIntent;

        /// <summary>
        /// Only music previews are kept here. A sound preview is started without a handle, so
        /// Update and the Stop calls never affect it.
        /// </summary>
        private PlayingAudioClip? currentSampledClip;
        private bool playing;

        public GenericAudioPropertyEditorModel? audiomodel { get; set; }

        /// <summary>
        /// Assigns titleBar to the backing field, so no notification is raised. showMusic goes
        /// through the property. At this point the list bindings are not yet in place.
        /// </summary>
        public GenericAudioClipPickerModel(string titleBar, ScreenManager screenManager, ISystemProvider loadedGame, ISystemProvider systemProvider, bool showMusic = true)
        {
            this.loadedGame = loadedGame;
            this.systemProvider = systemProvider;
            this.screenManager = screenManager;
            this.titleBar = titleBar;
            this.ShowMusic = showMusic;

            this.NewMusicImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("muteicon");
            this.NewSoundImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("audioCheckmark");

            allAudioClips = new NotifyingList<IndividualAudioClipModel>();
            // Starts as true and becomes false below once at least one row exists.
            ListIsEmpty = true;

            var assetSys = loadedGame.GetSystem<IAssetCacheSystem>();

            var loadedClips = loadAllAudioClips(loadedGame);
            foreach (var c in loadedClips)
            {
                if (c != null)
                {
                    // Every row is created with the same false flags. Hooking OnClicked sends each
                    // click on the row to SetSelected.
                    var model = new IndividualAudioClipModel(false, c, systemProvider, loadedGame, false);
                    model.OnClicked += ClipModel_OnClicked;
                    allAudioClips.Add(model);
                }
            }

            allMusicClips = new NotifyingList<ComposedMusicAudioClip>();
            var loadedMusicClips = loadAllMusicClips(loadedGame);
            // Music rows are added only when showMusic is true. They go into AllAudioClips after
            // all the sound rows.
            if(showMusic)
            {

                foreach (var c in loadedMusicClips)
                {
                    if (c != null)
                    {
                        var model = new IndividualAudioClipModel(false, c, systemProvider, loadedGame, false);
                        model.OnClicked += ClipModel_OnClicked;
                        allAudioClips.Add(model);
                    }
                }
            }

            // ListIsEmpty stays true unless a list holds at least one entry. A single clip sets
            // it false. Music models are added to AllAudioClips,
            // so AllMusicClips still has a count of 0 here.
            if (AllAudioClips.Count > 0 || AllMusicClips.Count > 0)
            {
                ListIsEmpty = false;
            }
        }

        /// <summary>
        /// Resets the intent to NoJudge with a null result, then stores the selected clip if its
        /// base reference has an exact runtime type of AudioClip or ComposedMusicAudioClip. The
        /// GetType() == typeof check does not match subclasses. For example, with no selection the
        /// result stays null, the same as in HandleClipNullSelected.
        /// </summary>
        public void HandleClipSelected(object sender, EventArgs e)
        {
            SourceIntent.IntentResult = TransitionIntentResult.NoJudge;
            SourceIntent.ResultValue = null;

            IAudioClip? aud = null;
            if (SelectedClip != null && SelectedClip.AvailableClip != null)
            {

                if (SelectedClip.AvailableClip.BaseRef.GetType() == typeof(AudioClip))
                {
                    aud = (IAudioClip)SelectedClip.AvailableClip.BaseRef;
                }

                if (SelectedClip.AvailableClip.BaseRef.GetType() == typeof(ComposedMusicAudioClip))
                {
                    aud = (ComposedMusicAudioClip)SelectedClip.AvailableClip.BaseRef;
                }

                if (aud != null)
                {
                    SourceIntent.ResultValue = aud;
                }
            }
            // Stops any running music preview before leaving, so it does not keep playing after
            // the picker closes.
            if(currentSampledClip != null)
            {
                currentSampledClip.Stop();
                currentSampledClip = null;
            }

            ((UIControl)sender).ScreenManager.Ref.TransitionBackReturningIntent(null, null, SourceIntent, true);
        }


        /// <summary>
        /// Only stops the music preview. It neither changes SourceIntent nor transitions.
        /// </summary>
        public void BackClicked(object sender, EventArgs e)
        {
            if (currentSampledClip != null)
            {
                currentSampledClip.Stop();
                currentSampledClip = null;
            }
        }

        /// <summary>
        /// Opens a blank audio editor (the clip argument is null) on a newly activated screen,
        /// using intent code 56. On return, TransitionReturnedWithIntentResult reloads the lists so
        /// the new clip appears.
        /// </summary>
        public void CreateNewAudio(object? sender, EventArgs e)
        {
            var audioEditor = new AudioEditorModel(loadedGame, systemProvider, null);
            var audioEditorView = new AudioEditorScreen(audioEditor, systemProvider);
            audioEditorView.DataContext = audioEditor;

            var newscreen = screenManager.ActivateNewScreen();
            newscreen.Ref.AddChild(audioEditorView);
            screenManager.TransitionToWithIntent(newscreen, null, null, new TransitionIntent(56, ""));
        }

        public void CreateNewMusicAudio(object? sender, EventArgs e)
        {
            var audioEditor = new MusicEditorModel(loadedGame, systemProvider, null);
            var audioEditorView = new MusicEditorScreen(audioEditor, systemProvider);
            audioEditorView.DataContext = audioEditor;

            // Activates the screen through the sender's ScreenManager, so sender must be a
            // non-null UIControl. The transition then uses the stored screenManager.
            var newscreen = ((UIControl)sender!).ScreenManager.Ref.ActivateNewScreen();
            newscreen.Ref.AddChild(audioEditorView);
            screenManager.TransitionToWithIntent(newscreen, null, null, new TransitionIntent(1000000, 42));
        }

        /// <summary>
        /// Reports "no clip" to the opener: NoJudge with a null ResultValue, returned through the
        /// stored screenManager.
        /// </summary>
        public void HandleClipNullSelected(object sender, EventArgs e)
        {
            SourceIntent.IntentResult = TransitionIntentResult.NoJudge;
            SourceIntent.ResultValue = null;

            screenManager.TransitionBackReturningIntent(null, null, SourceIntent, true);
        }

        /// <summary>
        /// Opens the editor that matches the selected clip's exact type: an AudioEditorScreen with
        /// intent 47 for an AudioClip, or a MusicEditorScreen with intent 41 for a
        /// ComposedMusicAudioClip. Nothing happens when no clip is selected.
        /// </summary>
        public void EditExistingAudio(object sender, EventArgs e)
        {
            var btn = (Button)sender;

            var t = ((BaseObject)btn).DataContext.GetType() == typeof(ComposedMusicAudioClip);

            if (SelectedClip != null)
            {
                var newscreen = screenManager.ActivateNewScreen();

                var intent = 47;

                if (SelectedClip.AvailableClip.BaseRef.GetType() == typeof(AudioClip))
                {
                    // The handle itself is cast, not BaseRef, because AudioEditorModel takes the
                    // clip handle. The music branch passes the dereferenced clip instead.
                    var clip = (ObjectHandle<AudioClip>)SelectedClip.AvailableClip;

                    if (clip.Ref.parms != null)
                    {
                        var audioEditor = new AudioEditorModel(loadedGame, systemProvider, clip);
                        var audioEditorView = new AudioEditorScreen(audioEditor, systemProvider);
                        audioEditorView.DataContext = audioEditor;

                        newscreen.Ref.AddChild(audioEditorView);
                    }
                    else
                    {
                        //Sound clips that were not composed cannot be edited.
                        return;
                    }
                }

                if (SelectedClip.AvailableClip.BaseRef.GetType() == typeof(ComposedMusicAudioClip))
                {
                    intent = 41;

                    var musicClip = (ComposedMusicAudioClip)SelectedClip.AvailableClip.BaseRef;

                    var audioEditor = new MusicEditorModel(loadedGame, systemProvider, musicClip);
                    var audioEditorView = new MusicEditorScreen(audioEditor, systemProvider);
                    audioEditorView.DataContext = audioEditor;

                    newscreen.Ref.AddChild(audioEditorView);
                }

                screenManager.TransitionToWithIntent(newscreen, null, null, new TransitionIntent(intent, ""));
            }
        }

        #region Audio Clip Handling

        /// <summary>
        /// The sender is the row model whose OnClicked fired, so the cast always refers to a row
        /// created by this class.
        /// </summary>
        private void ClipModel_OnClicked(object sender, EventArgs e)
        {
            SetSelected((IndividualAudioClipModel)sender);
        }

        /// <summary>
        /// When a different row is already selected, the old row is cleared and the new one marked.
        /// Otherwise the new row is simply marked. For example: click A, then B, then A again; A
        /// ends selected and B is cleared. Clicking the same row twice leaves it selected. Passing
        /// playSound = false updates the selection without starting a preview.
        /// </summary>
        public void SetSelected(IndividualAudioClipModel selected, bool playSound = true)
        {
            if (selectedClip != null && selectedClip != selected)
            {
                selectedClip.IsSelected = false;
                selected.IsSelected = true;
                selectedClip = selected;
            }
            else
            {
                if (selected != null)
                {
                    selected.IsSelected = true;
                }
                selectedClip = selected;
            }
            
            if (selectedClip != null & playSound)
            {
                IAudioClip? aud = null;
                if (SelectedClip.AvailableClip.BaseRef.GetType() == typeof(AudioClip))
                {
                    aud = (AudioClip)SelectedClip.AvailableClip.BaseRef;
                }

                // A music clip stops the previous music preview, stores itself as the intent
                // result, and keeps the returned handle. It sets playing so Update can stop it,
                // then returns early so the sound branch below is skipped.
                if (SelectedClip.AvailableClip.BaseRef.GetType() == typeof(ComposedMusicAudioClip))
                {
                    aud = (ComposedMusicAudioClip)SelectedClip.AvailableClip.BaseRef;

                    if (aud != null)
                    {
                        if (currentSampledClip != null)
                        {
                            currentSampledClip.Stop();
                            currentSampledClip = null;
                        }

                        SourceIntent.ResultValue = aud;

                        currentSampledClip = loadedGame.GetSystem<IAudioManagerSystem>().PlayAudioClip(aud, false);
                        playing = true;
                        return;
                    }
                }

                // A plain sound clip is stored and played, but no handle is kept, so it plays to
                // its end. This branch does not stop a music preview that is still running.
                if(aud != null)
                {
                    SourceIntent.ResultValue = aud;
                    loadedGame.GetSystem<IAudioManagerSystem>().PlayAudioClip(aud, false);
                    return;
                }

            }
        }

        /// <summary>
        /// Stops a music preview once its position passes 2.0 seconds. For example, at 2.1 seconds
        /// the preview is stopped, the handle is cleared, and playing becomes false. At 1.9 seconds
        /// it keeps playing.
        /// </summary>
        public void Update(GameTime time)
        {
            if (playing && currentSampledClip != null)
            {
                if ((float)currentSampledClip.CurrentPosition.TotalSeconds > 2.0f)
                {
                    currentSampledClip.Stop();
                    currentSampledClip = null;
                    playing = false;
                }
            }
        }

        /// <summary>
        /// Asks the given engine's cache for all AudioClip ids and silently skips any id for which
        /// AssetHasGroup is false. A null result, an invalid reference or any exception is logged
        /// through systemProvider's analytics and skipped, so one bad asset drops only that clip
        /// from the list.
        /// </summary>
        private List<ObjectHandle<AudioClip>> loadAllAudioClips(ISystemProvider LoadedGameEngine)
        {
            var assetSystem = LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            var allSoundIds = assetSystem.AllAssetIdsOfType<AudioClip>();

            var audioClips = new List<ObjectHandle<AudioClip>>();
            foreach (var p in allSoundIds)
            {
                try
                {
                    if (assetSystem.AssetHasGroup(p))
                    {
                        var loadedClip = assetSystem.LoadObject<AudioClip>(p);

                        if (loadedClip == null || loadedClip.ReferenceIsValid == false)
                        {
                            systemProvider.GetSystem<IAnalyticsSystem>().CrashLog($"Failed to load bad audio clip with id {p} which resulted in null will ignore");
                            continue;
                        }
                        else
                        {
                            audioClips.Add(loadedClip);
                        }

                    }
                }
                catch (Exception)
                {
                    systemProvider.GetSystem<IAnalyticsSystem>().CrashLog($"Failed to load bad audio clip with id {p} will ignore");
                    continue;
                }
            }
            
            return audioClips;
        }

        /// <summary>
        /// Follows the same steps as loadAllAudioClips but for ComposedMusicAudioClip ids. It uses
        /// the same skip and log rules and the same log text.
        /// </summary>
        private List<ObjectHandle<ComposedMusicAudioClip>> loadAllMusicClips(ISystemProvider LoadedGameEngine)
        {
            var assetSystem = LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            var allSoundIds = assetSystem.AllAssetIdsOfType<ComposedMusicAudioClip>();

            var audioClips = new List<ObjectHandle<ComposedMusicAudioClip>>();
            foreach (var p in allSoundIds)
            {
                try
                {
                    if (assetSystem.AssetHasGroup(p))
                    {
                        var loadedClip = assetSystem.LoadObject<ComposedMusicAudioClip>(p);

                        if (loadedClip == null || loadedClip.ReferenceIsValid == false)
                        {
                            systemProvider.GetSystem<IAnalyticsSystem>().CrashLog($"Failed to load bad audio clip with id {p} which resulted in null will ignore");
                            continue;
                        }
                        else
                        {
                            audioClips.Add(loadedClip);
                        }

                    }
                }
                catch (Exception)
                {
                    systemProvider.GetSystem<IAnalyticsSystem>().CrashLog($"Failed to load bad audio clip with id {p} will ignore");
                    continue;
                }
            }

            return audioClips;
        }

        /// <summary>
        /// Clears and refills the existing AllAudioClips instance in the same order as the
        /// constructor: sounds, then music if enabled. Because the list is not reassigned, no
        /// AllAudioClips property change is raised. selectedClip still points to an old row model
        /// that is no longer in the list.
        /// </summary>
        private void refreshPickerLists()
        {
            allAudioClips.Clear();

            var assetSys = loadedGame.GetSystem<IAssetCacheSystem>();

            var loadedClips = loadAllAudioClips(loadedGame);
            foreach(var c in loadedClips)
            {
                if(c != null)
                {
                    var model = new IndividualAudioClipModel(false, c, systemProvider, loadedGame, false);
                    model.OnClicked += ClipModel_OnClicked;
                    allAudioClips.Add(model);

                    // Here a single clip is enough to set ListIsEmpty to false, as in the
                    // constructor. Nothing sets it back to true on a
                    // refresh.
                    if(ListIsEmpty)
                    {
                        ListIsEmpty = false;
                    }
                }
            }

            if (showMusic)
            {
                var loadedMusicClips = loadAllMusicClips(loadedGame);
                foreach (var c in loadedMusicClips)
                {
                    if (c != null)
                    {
                        var model = new IndividualAudioClipModel(false, c, systemProvider, loadedGame, false);
                        model.OnClicked += ClipModel_OnClicked;
                        allAudioClips.Add(model);

                        if (ListIsEmpty)
                        {
                            ListIsEmpty = false;
                        }
                    }
                }
            }
        }

        #endregion


        #region Event callbacks
        /// <summary>
        /// Stores the incoming intent for later results. An IntCode of 42 hides the accept buttons
        /// and returns; any other code, for example 7, shows them.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
        {
            SourceIntent = intent;

            if (intent.IntCode == 42)
            {
                ShowAcceptButtons = false;
                return;
            }

            ShowAcceptButtons = true;
        }

        /// <summary>
        /// Reloads the lists after every return, whatever the returned intent holds.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {

            //When we edited an asset or created a new one we need to refresh the data in the model first.
            refreshPickerLists();
        }
        #endregion
    }
}
#pragma warning restore CS8618
