using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.AudioEditor;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.MusicEditor;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.ObjectCreationFlowScreens;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.PlayScreen;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    /// <summary>
    /// The sound jobs from the level editor of a newly made game: the nav bar's music button opens
    /// the sound picker, where sounds and songs are made and kept.
    /// </summary>
    [Collection("Device")]
    public class AudioJobTests
    {
        private readonly App app;

        public AudioJobTests(App app)
        {
            this.app = app;
        }

        private static IEnumerable<UIControl> All(UIControl control)
        {
            // Walks the tree depth-first, the control before its children, skipping null children.
            // The indexes and First() lookups in this file depend on that order.
            return new[] { control }.Concat(control.Children.Where(c => c != null).SelectMany(All));
        }

        /// <summary>The data context of the top screen's first control.</summary>
        private T Top<T>()
        {
            // The last entry in AllScreens is the top screen. The cast throws if its first control
            // holds some other data context.
            return (T)app.Screens.AllScreens.Last().Ref.Children[0].DataContext;
        }

        /// <summary>The sound editor's setting at this place: frequency 0, slide 1, attack 2, decay 3.</summary>
        private FloatPropertyEditorPanel Setting(int index)
        {
            // The index counts setting panels in walk order on the top screen, so it depends on
            // that screen's layout.
            return All(app.Screens.AllScreens.Last().Ref).OfType<FloatPropertyEditorPanel>().ElementAt(index);
        }

        private ScreenLocationClickedArgs Click()
        {
            // Both positions are zero. Only the input system is taken from the engine.
            return new ScreenLocationClickedArgs(app.Engine.GetSystem<IInputSystem>(), Vector2.Zero, Vector2.Zero);
        }

        /// <summary>Raises a button's click as a tap does.</summary>
        private void Tap(Button button)
        {
            // The event field is read and invoked directly, so every handler attached to the
            // button runs, on the game thread, as on a real tap.
            var clicked = App.Field<EventHandler<ScreenLocationClickedArgs>>(button, "ButtonClicked");
            app.OnGameThread(() => clicked(button, Click()));
        }

        /// <summary>Make games, New Game, the template (Platformer): the level editor of the new game.</summary>
        private LevelEditorVM CreateGame(string template = "Platformer")
        {
            var engine = app.Engine;
            var opening = (OpeningScreenModel)app.ShownAtStart.OfType<OpeningScreen>().Single().DataContext;
            // Permission for the documents location is asked first, before the game picker lists
            // and creates games there.
            app.OnGameThread(() => engine.GetSystem<IFileSystemAccessor>().RequestDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments));
            app.OnGameThread(() => opening.CreateGame(new Button(engine), null));
            var picker = (ExistingGamePickerModel)app.Shown().OfType<ExistingGamePickerScreen>().Last().DataContext;
            var owned = picker.GamesInDirectory.OfType<GamePickerOwnedGameContextModel>().Single();
            app.OnGameThread(() => owned.NewGameButton_ButtonClicked(new Button(engine), null));
            var templates = (GameTemplatePickerModel)app.Shown().OfType<GameTemplatePickerScreen>().Single().DataContext;
            app.OnGameThread(() =>
            {
                // The template is selected before the selection is confirmed.
                templates.AllGameTemplates.Single(t => t.TemplateName == template).HandleGameTemplateSelected(null, null);
                templates.HandleSelectionConfirmed(null, null);
            });
            // Waits at most 200 × 300 ms = 60 s for the progress popup to close. If it stays open,
            // the test goes on and the editor lookup below fails.
            for (int i = 0; i < 200 && app.Shown().Any(c => c is NotifyingRecursiveProgressBarPopup); i++)
            {
                Thread.Sleep(300);
            }
            return ((GameEditorModel)app.Shown().OfType<GameEditorScreen>().Last().DataContext).LevelEditorModel;
        }

        /// <summary>The nav bar button at this place: back 0, levels 1, background 2, music 3.</summary>
        private Button NavButton(int index)
        {
            var bar = app.Shown().SelectMany(All).OfType<EditorNavigationBar>().Last();
            // The index relies on the bar's first child being the StackPanel of its buttons.
            return (Button)((StackPanel)bar.Children[0]).Children[index];
        }

        /// <summary>The editor's back button, "save and quit" confirmed: back at the opening screen.</summary>
        private void LeaveEditor(int screensBefore)
        {
            Tap(NavButton(0));
            var confirm = app.Shown().Select(c => c.DataContext).OfType<ConfirmActionVM>().Single();
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
            // Waits at most 100 × 300 ms = 30 s for the screen stack to shrink back to its size
            // from before the game was made.
            for (int i = 0; i < 100 && app.Screens.AllScreens.Count != screensBefore; i++)
            {
                Thread.Sleep(300);
            }
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        /// <summary>
        /// Music button, New Sound twice: a coin made shorter with the Decay setting and renamed,
        /// and a laser, each saved. Edit on the laser raises its frequency. New Song: Clear on the
        /// track picker (a mistake) adds no track; the two sounds become two tracks with a note
        /// each; played, the song stops by itself at its end; renamed and left with back. The
        /// picker lists all three, and the game folder, opened anew, holds them with their names.
        /// </summary>
        [Fact]
        public void MakeSoundsAndSongKeptInTheGame()
        {
            // The count is taken before the game is made, so leaving the editor can be checked to
            // close every screen it opened.
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame();
            string folder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            Button music = NavButton(3);
            Tap(music);
            var picker = Top<GenericAudioClipPickerModel>();

            // Only generator 0 is renamed. Generator 1 keeps the default name "New Sound", which
            // the lookup below relies on.
            foreach (int generator in new[] { 0, 1 })
            {
                app.OnGameThread(() => picker.CreateNewAudio(music, null));
                var sound = Top<AudioEditorModel>();
                app.OnGameThread(() =>
                {
                    sound.GenButtons[generator].HandleClick(null, null);
                    if (generator == 0)
                    {
                        // Setting 3 is Decay. Its 0 is checked on the reloaded coin.
                        Setting(3).FloatSpinnerValue = 0;
                        sound.RenameAudio("Coin Chime");
                    }
                    sound.CallSaveOrBack(null, null);
                });
            }
            var laser = picker.AllAudioClips.Single(c => c.ClipName == "New Sound");
            // The frequency is read before the edit so the reloaded value can be compared against
            // it.
            float laserFreq = ((AudioClip)laser.AvailableClip.BaseRef).parms.BaseFreq;
            app.OnGameThread(() =>
            {
                // The laser must be selected before Edit, which acts on the picker given as the
                // button's data context.
                picker.SetSelected(laser, false);
                picker.EditExistingAudio(new Button(app.Engine) { DataContext = picker }, null);
            });
            var edit = Top<AudioEditorModel>();
            app.OnGameThread(() =>
            {
                // Two spinner steps show up as +100 in BaseFreq, compared to one decimal place at
                // the end.
                Setting(0).FloatSpinnerValue += 2;
                edit.CallSaveOrBack(null, null);
            });

            app.OnGameThread(() => picker.CreateNewMusicAudio(music, null));
            var song = Top<MusicEditorModel>();
            // The null pass takes the Clear path and must add no track, so only the two named
            // sounds become tracks: coin first, then laser.
            foreach (string instrument in new[] { null, "Coin Chime", "New Sound" })
            {
                app.OnGameThread(() => song.AddTrack(null, null));
                var trackPicker = Top<GenericAudioClipPickerModel>();
                app.OnGameThread(() =>
                {
                    if (instrument == null)
                    {
                        trackPicker.HandleClipNullSelected(music, null);
                        return;
                    }
                    trackPicker.SetSelected(trackPicker.AllAudioClips.Single(c => c.ClipName == instrument), false);
                    trackPicker.HandleClipSelected(music, null);
                });
            }
            // The placeholder row used to add a track is not counted.
            var tracks = song.MusicTracks.Where(t => !t.IsDummyForAdd).ToList();
            // A quarter-note laser from beat 0; a whole-note coin from beat 4 sounds shorter than
            // its note, so the song ends with beat 8, at 4 s.
            app.OnGameThread(() =>
            {
                tracks[1].AddNote(tracks[1].InstrumentID, 0, 72, 0, 4, false);
                tracks[0].AddNote(tracks[0].InstrumentID, 4, 79, 0, 1, false);
                song.TogglePlaySong();
            });
            // Read right after the toggle, to show that playback started.
            bool playing = song.Playing;
            // Waits at most 40 × 250 ms = 10 s, well past the 4 s song. If it still plays, the
            // check on playingAfterEnd fails.
            for (int i = 0; i < 40 && song.Playing; i++)
            {
                Thread.Sleep(250);
            }
            bool playingAfterEnd = song.Playing;
            // The first button on the song screen is its back button. It is found before the
            // rename.
            var songBack = All(app.Screens.AllScreens.Last().Ref).OfType<Button>().First();
            // The name is set before back, so the song is saved under it.
            app.OnGameThread(() => song.RenameAudio("Two Tracks"));
            Tap(songBack);

            // The names are read from the open picker before it is closed.
            var listed = picker.AllAudioClips.Select(c => c.ClipName).ToList();
            var exit = All(app.Screens.AllScreens.Last().Ref).OfType<ExitButton>().Single();
            Tap(exit.exitButton);
            LeaveEditor(screensBefore);

            bool reopenedListIsEmpty = true;
            var kept = app.OnGameThread(() =>
            {
                // A fresh engine instance loads the folder, so the names and values come from the
                // saved files, not from the editor in memory.
                EngineInstance game = app.Engine.CreateNewInstance();
                game.GetSystem<IAssetCacheSystem>().LoadGame(folder, false, new FileDriveTypeDefinition(FileDriveType.Base));
                var reopened = new GenericAudioClipPickerModel("", app.Screens, game, app.Engine);
                reopenedListIsEmpty = reopened.ListIsEmpty;
                return reopened.AllAudioClips.ToDictionary(c => c.ClipName, c => c.AvailableClip.BaseRef);
            });

            // All checks come after the editor is left, so a failing check still leaves the shared
            // device back at the opening screen.
            Assert.Equal(2, tracks.Count);
            Assert.True(playing);
            Assert.False(playingAfterEnd);
            Assert.Equal(new[] { "Coin Chime", "New Sound", "Two Tracks" }, listed.OrderBy(n => n));
            Assert.Equal(new[] { "Coin Chime", "New Sound", "Two Tracks" }, kept.Keys.OrderBy(n => n));
            // the picker opened on the three clips does not report an empty list
            Assert.False(reopenedListIsEmpty);
            Assert.Equal(0, ((AudioClip)kept["Coin Chime"]).parms.EnvDecay);
            Assert.Equal(laserFreq + 100, ((AudioClip)kept["New Sound"]).parms.BaseFreq, 1);
            Assert.Equal(2, ((ComposedMusicAudioClip)kept["Two Tracks"]).GetAllInstruments().Count);
        }

        /// <summary>The clips the game's audio system plays now.</summary>
        private List<IAudioClip> Playing(EngineInstance game)
        {
            var audio = game.GetSystem<IAudioManagerSystem>();
            // The non-public map of native instances is read by reflection. Its keys are the clips
            // started by the audio system.
            var map = (System.Collections.IDictionary)audio.GetType().GetProperty("MapToNativeSoundEffectInstances", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(audio);
            // Clips with any status other than Playing are left out.
            return map.Keys.Cast<PlayingAudioClip>().Where(c => c.Status == PlayingAudioClip.ClipStatus.Playing).Select(c => c.ClipBeingPlayed).ToList();
        }

        /// <summary>
        /// In an Endless Runner: a sound "Hop" and a song "Theme" made in the picker. The Running
        /// Player made with "+" and Create!: on its overview, the Jump sound's picker Select sets
        /// Hop, Clear empties it, Select sets it again; the background screen's Level Music the
        /// same with Theme. Play saves them with the prefab and level: the level plays Theme from
        /// its start, and the player's jump on Space plays Hop. The game loaded anew holds both.
        /// </summary>
        [Fact]
        public void AttachSoundAndLevelMusic()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Endless Runner");
            var game = editor.LoadedGameEngine;
            string folder = game.GetSystem<IFilePathSystem>().GameDirectory();
            // The scene id is kept to load the same level from the saved game.
            ulong sceneId = editor.CurrentScene.Ref.SerializedAssetId;
            Button music = NavButton(3);
            Tap(music);
            var picker = Top<GenericAudioClipPickerModel>();
            app.OnGameThread(() => picker.CreateNewAudio(music, null));
            var sound = Top<AudioEditorModel>();
            app.OnGameThread(() =>
            {
                sound.GenButtons[2].HandleClick(null, null);
                sound.RenameAudio("Hop");
                sound.CallSaveOrBack(null, null);
            });
            app.OnGameThread(() => picker.CreateNewMusicAudio(music, null));
            var song = Top<MusicEditorModel>();
            app.OnGameThread(() => song.AddTrack(null, null));
            var trackPicker = Top<GenericAudioClipPickerModel>();
            app.OnGameThread(() =>
            {
                // Single holds because Hop is the only sound made so far.
                trackPicker.SetSelected(trackPicker.AllAudioClips.Single(), false);
                trackPicker.HandleClipSelected(music, null);
            });
            var track = song.MusicTracks.Single(t => !t.IsDummyForAdd);
            app.OnGameThread(() =>
            {
                track.AddNote(track.InstrumentID, 0, 72, 0, 1, false);
                track.AddNote(track.InstrumentID, 12, 79, 0, 1, false);
                song.RenameAudio("Theme");
            });
            // First the song screen's back button, then the picker's exit.
            Tap(All(app.Screens.AllScreens.Last().Ref).OfType<Button>().First());
            Tap(All(app.Screens.AllScreens.Last().Ref).OfType<ExitButton>().Single().exitButton);

            // The picker opened from a property panel's button: Select on the named clip, or Clear.
            void Pick(Button launch, Action<object, ScreenLocationClickedArgs> launchPicker, string clip)
            {
                app.OnGameThread(() => launchPicker(launch, Click()));
                var opened = Top<GenericAudioClipPickerModel>();
                // The picker's first button is Select. It is passed as the sender of both
                // handlers.
                var select = All(app.Screens.AllScreens.Last().Ref).OfType<Button>().First();
                app.OnGameThread(() =>
                {
                    if (clip == null)
                    {
                        opened.HandleClipNullSelected(select, null);
                        return;
                    }
                    opened.SetSelected(opened.AllAudioClips.Single(c => c.ClipName == clip), false);
                    opened.HandleClipSelected(select, null);
                });
            }

            // The "+" button is found by its sprite, the asset loaded under the special name
            // "lvlTool_newButton".
            var plus = All(app.Shown().OfType<GameEditorScreen>().Last()).OfType<Button>().First(b => b.Children.Count > 0 && b.Children[0] is SpriteImagePanel p && p.SpriteImage?.Ref == app.Engine.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton").Ref);
            app.OnGameThread(() => editor.NewButton_ButtonClicked(plus, Click()));
            var create = (NewObjectSelectModel)app.Shown().OfType<NewObjectSelectScreen>().Single().DataContext;
            app.OnGameThread(() => create.UseObjectButton_ButtonClicked(new Button(app.Engine), Click()));
            // The entity just made by Create! is the selected one.
            EntityBase player = editor.SelectedAvailableEntity.Entity.Ref;
            // its look as the sprite editor makes one: an animation of one frame, in every state
            app.OnGameThread(() =>
            {
                var sprites = game.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(player);
                SpriteAnimation look = sprites.CreateAnimation("Look");
                sprites.AddNewFrameToAnimation(look.SerializedAssetId, 0.1f);
                sprites.DisposeTool();
                var bag = player.GetComponent<CPropertyBag>().Ref;
                foreach (string name in bag.FriendlyNameMapping.Keys.Where(n => n.Contains("Animation")).ToList())
                {
                    // Every property whose name contains "Animation" gets a handle to the
                    // one-frame look, so no state is left without one.
                    bag.GetProperty<ObjectHandle<SpriteAnimation>>(name).Value = game.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(look);
                }
            });
            // Create! has opened its object overview
            var jumpPanel = app.Shown().SelectMany(All).OfType<AudioClipPropertyEditorPanel>().Single();
            var jump = (AudioClipPropertyEditorModel)jumpPanel.DataContext;
            var jumpNames = new List<string>();
            foreach (string clip in new[] { "Hop", null, "Hop" })
            {
                // The panel's second child is its picker button. A cleared sound is recorded as
                // null.
                Pick((Button)jumpPanel.Children[1], jump.HandleLaunchPicker, clip);
                jumpNames.Add(jump.AudioClipIsNull ? null : jump.AudioClipName);
            }
            var overview = app.Shown().OfType<ObjectOverviewScreen>().Single();
            var backArrow = All(overview).OfType<Button>().First(b => b.DataContext is ObjectOverviewModel);
            app.OnGameThread(() => ((ObjectOverviewModel)overview.DataContext).BackArrowButton_ButtonClicked(backArrow, Click()));

            Tap(NavButton(2));
            var musicPanel = app.Shown().SelectMany(All).OfType<ComposedMusicPropEditorPanel>().Single();
            var levelMusic = (GenericAudioPropertyEditorModel)musicPanel.DataContext;
            var musicNames = new List<string>();
            foreach (string clip in new[] { "Theme", null, "Theme" })
            {
                // The music panel's picker button is its third child.
                Pick((Button)musicPanel.Children[2], levelMusic.HandleLaunchPicker, clip);
                musicNames.Add(levelMusic.AudioClipIsNull ? null : levelMusic.ClipName);
            }
            // The tabbed screen is matched by its type name. The last one is the one on top.
            var tabs = app.Shown().SelectMany(All).Last(c => c.GetType().Name == "LevelEditorTabbedEditorsScreen");
            // The check button is found by the handler attached to it, not by its position.
            Tap(All(tabs).OfType<Button>().Single(b => App.Field<Delegate>(b, "ButtonClicked")?.GetInvocationList().Any(d => d.Method.DeclaringType == tabs.GetType() && d.Method.Name == "CheckButton_ButtonClicked") == true));

            // The player painted into the level at the origin, then Play.
            app.OnGameThread(() =>
            {
                var loaded = game.GetSystem<IEngineSystem>().Engine;
                // The world origin is turned into a screen point, and a click there paints the
                // selected player into the level.
                Vector3 pixel = loaded.Input.RawMouse.ScreenPositionFromWorld(Vector3.Zero, loaded);
                editor.Behavior.LevelInteractionClick(new Vector2(pixel.X, pixel.Y));
                editor.HandleGoToPlayMode((int)LevelEditorPageConstants.PLAY_MODE_RETURN_ID);
            });
            // Same 60 s limit as when the game is made.
            for (int i = 0; i < 200 && app.Shown().Any(c => c is NotifyingRecursiveProgressBarPopup); i++)
            {
                Thread.Sleep(300);
            }
            var play = app.Shown().OfType<PlayGameScreen>().Single();
            // Read right as play begins: only the level music should sound.
            var atStart = app.OnGameThread(() => Playing(game.GetSystem<IEngineSystem>().Engine).Select(c => c.Name).ToList());
            // Space pressed on the device's keyboard for a moment.
            var keys = (List<Microsoft.Xna.Framework.Input.Keys>)typeof(Microsoft.Xna.Framework.Input.Keyboard).GetField("_keys", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            app.OnGameThread(() => keys.Add(Microsoft.Xna.Framework.Input.Keys.Space));
            var afterJump = app.OnGameThread(() =>
            {
                keys.Remove(Microsoft.Xna.Framework.Input.Keys.Space);
                return Playing(game.GetSystem<IEngineSystem>().Engine).Select(c => c.Name).ToList();
            });
            // The play screen's back handler is non-public, so it is invoked by reflection.
            app.OnGameThread(() => typeof(PlayGameScreen).GetMethod("BackButton_ButtonClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(play, new object[] { null, null }));

            var (keptJump, keptMusic) = app.OnGameThread(() =>
            {
                EngineInstance reloaded = app.Engine.CreateNewInstance();
                var cache = reloaded.GetSystem<IAssetCacheSystem>();
                cache.LoadGame(folder, false, new FileDriveTypeDefinition(FileDriveType.Base));
                var bag = cache.LoadObject<EntityBase>(player.SerializedAssetId).Ref.GetComponent<CPropertyBag>().Ref;
                var scene = cache.LoadObject<Scene>(sceneId).Ref;
                var overlay = (CGameOverlayStateManager)scene.FindComponentsOfBaseType(typeof(CGameOverlayStateManager)).Single().BaseRef;
                // If a property was never set, its name comes back as null.
                return (bag.GetProperty<ObjectHandle<AudioClip>>("CRunningPlayerJumpSoundProperty").Value?.Ref.Name, overlay.BackgroundAudio.ClipToPlay?.ReferencedAsset.Name);
            });
            // Returns from the editor to the stack size taken at the start, which is checked last.
            app.OnGameThread(() => app.Screens.TransitionBack(null, null, true));

            Assert.Equal(new[] { "Hop", null, "Hop" }, jumpNames);
            Assert.Equal(new[] { "Theme", null, "Theme" }, musicNames);
            Assert.Equal(new[] { "Theme" }, atStart);
            Assert.Contains("Hop", afterJump);
            Assert.Equal(("Hop", "Theme"), (keptJump, keptMusic));
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }
    }
}
