using CaldaTra.Engine;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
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
            return new[] { control }.Concat(control.Children.Where(c => c != null).SelectMany(All));
        }

        /// <summary>The data context of the top screen's first control.</summary>
        private T Top<T>()
        {
            return (T)app.Screens.AllScreens.Last().Ref.Children[0].DataContext;
        }

        /// <summary>The sound editor's setting at this place: frequency 0, slide 1, attack 2, decay 3.</summary>
        private FloatPropertyEditorPanel Setting(int index)
        {
            return All(app.Screens.AllScreens.Last().Ref).OfType<FloatPropertyEditorPanel>().ElementAt(index);
        }

        /// <summary>Raises a button's click as a tap does.</summary>
        private void Tap(Button button)
        {
            var clicked = App.Field<EventHandler<ScreenLocationClickedArgs>>(button, "ButtonClicked");
            app.OnGameThread(() => clicked(button, new ScreenLocationClickedArgs(app.Engine.GetSystem<IInputSystem>(), Vector2.Zero, Vector2.Zero)));
        }

        /// <summary>Make games, New Game, Platformer: the level editor of the new game.</summary>
        private LevelEditorVM CreateGame()
        {
            var engine = app.Engine;
            var opening = (OpeningScreenModel)app.ShownAtStart.OfType<OpeningScreen>().Single().DataContext;
            app.OnGameThread(() => engine.GetSystem<IFileSystemAccessor>().RequestDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments));
            app.OnGameThread(() => opening.CreateGame(new Button(engine), null));
            var picker = (ExistingGamePickerModel)app.Shown().OfType<ExistingGamePickerScreen>().Last().DataContext;
            var owned = picker.GamesInDirectory.OfType<GamePickerOwnedGameContextModel>().Single();
            app.OnGameThread(() => owned.NewGameButton_ButtonClicked(new Button(engine), null));
            var templates = (GameTemplatePickerModel)app.Shown().OfType<GameTemplatePickerScreen>().Single().DataContext;
            app.OnGameThread(() =>
            {
                templates.AllGameTemplates.Single(t => t.TemplateName == "Platformer").HandleGameTemplateSelected(null, null);
                templates.HandleSelectionConfirmed(null, null);
            });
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
            return (Button)((StackPanel)bar.Children[0]).Children[index];
        }

        /// <summary>The editor's back button, "save and quit" confirmed: back at the opening screen.</summary>
        private void LeaveEditor(int screensBefore)
        {
            Tap(NavButton(0));
            var confirm = app.Shown().Select(c => c.DataContext).OfType<ConfirmActionVM>().Single();
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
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
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame();
            string folder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            Button music = NavButton(3);
            Tap(music);
            var picker = Top<GenericAudioClipPickerModel>();

            foreach (int generator in new[] { 0, 1 })
            {
                app.OnGameThread(() => picker.CreateNewAudio(music, null));
                var sound = Top<AudioEditorModel>();
                app.OnGameThread(() =>
                {
                    sound.GenButtons[generator].HandleClick(null, null);
                    if (generator == 0)
                    {
                        Setting(3).FloatSpinnerValue = 0;
                        sound.RenameAudio("Coin Chime");
                    }
                    sound.CallSaveOrBack(null, null);
                });
            }
            var laser = picker.AllAudioClips.Single(c => c.ClipName == "New Sound");
            float laserFreq = ((AudioClip)laser.AvailableClip.BaseRef).parms.BaseFreq;
            app.OnGameThread(() =>
            {
                picker.SetSelected(laser, false);
                picker.EditExistingAudio(new Button(app.Engine) { DataContext = picker }, null);
            });
            var edit = Top<AudioEditorModel>();
            app.OnGameThread(() =>
            {
                Setting(0).FloatSpinnerValue += 2;
                edit.CallSaveOrBack(null, null);
            });

            app.OnGameThread(() => picker.CreateNewMusicAudio(music, null));
            var song = Top<MusicEditorModel>();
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
            var tracks = song.MusicTracks.Where(t => !t.IsDummyForAdd).ToList();
            // A quarter-note laser from beat 0; a whole-note coin from beat 4 sounds shorter than
            // its note, so the song ends with beat 8, at 4 s.
            app.OnGameThread(() =>
            {
                tracks[1].AddNote(tracks[1].InstrumentID, 0, 72, 0, 4, false);
                tracks[0].AddNote(tracks[0].InstrumentID, 4, 79, 0, 1, false);
                song.TogglePlaySong();
            });
            bool playing = song.Playing;
            for (int i = 0; i < 40 && song.Playing; i++)
            {
                Thread.Sleep(250);
            }
            bool playingAfterEnd = song.Playing;
            var songBack = All(app.Screens.AllScreens.Last().Ref).OfType<Button>().First();
            app.OnGameThread(() => song.RenameAudio("Two Tracks"));
            Tap(songBack);

            var listed = picker.AllAudioClips.Select(c => c.ClipName).ToList();
            var exit = All(app.Screens.AllScreens.Last().Ref).OfType<ExitButton>().Single();
            Tap(exit.exitButton);
            LeaveEditor(screensBefore);

            var kept = app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                game.GetSystem<IAssetCacheSystem>().LoadGame(folder, false, new FileDriveTypeDefinition(FileDriveType.Base));
                var reopened = new GenericAudioClipPickerModel("", app.Screens, game, app.Engine);
                return reopened.AllAudioClips.ToDictionary(c => c.ClipName, c => c.AvailableClip.BaseRef);
            });

            Assert.Equal(2, tracks.Count);
            Assert.True(playing);
            Assert.False(playingAfterEnd);
            Assert.Equal(new[] { "Coin Chime", "New Sound", "Two Tracks" }, listed.OrderBy(n => n));
            Assert.Equal(new[] { "Coin Chime", "New Sound", "Two Tracks" }, kept.Keys.OrderBy(n => n));
            Assert.Equal(0, ((AudioClip)kept["Coin Chime"]).parms.EnvDecay);
            Assert.Equal(laserFreq + 100, ((AudioClip)kept["New Sound"]).parms.BaseFreq, 1);
            Assert.Equal(2, ((ComposedMusicAudioClip)kept["Two Tracks"]).GetAllInstruments().Count);
        }
    }
}
