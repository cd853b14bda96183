using CaldaTra.Engine;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.AudioEditor;
using PocketGameDeveloper.src.UI.Screens.MusicEditor;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    [Collection("Device")]
    public class AudioTests
    {
        private readonly App app;

        public AudioTests(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// In a newly made game, the sound editor's generator makes and plays two SFXR sounds; the
        /// music editor takes them as two tracks, places a note on each, plays the song, places
        /// one more and exports it, with that note, as a WAV file as long as its tempo and notes
        /// make it.
        /// </summary>
        [Fact]
        public async Task SoundsAndTwoTrackSongPlayAndExportWav()
        {
            string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            AudioClip coin = null, jump = null;
            app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                game.GetSystem<IAssetCacheSystem>().LoadGame("AudioGame " + Guid.NewGuid().ToString("N"), true, new FileDriveTypeDefinition(FileDriveType.Base));

                var sounds = new List<AudioClip>();
                foreach (var type in new[] { SFXRParamsGenerator.SoundType.PickupCoin, SFXRParamsGenerator.SoundType.Jump })
                {
                    var soundEditor = new AudioEditorModel(game, app.Engine, null);
                    soundEditor.GenerateNewSound(type);
                    sounds.Add(App.Field<AudioClip>(soundEditor, "clip"));
                    Assert.Equal(PlayingAudioClip.ClipStatus.Playing, App.Field<PlayingAudioClip>(soundEditor, "playingClip").Status);
                }
                coin = sounds[0];
                jump = sounds[1];

                var musicEditor = new MusicEditorModel(game, app.Engine);
                foreach (AudioClip sound in sounds)
                {
                    musicEditor.TransitionReturnedWithIntentResult(new TransitionIntent(48, "") { IntentResult = TransitionIntentResult.OK, ResultValue = sound });
                }
                // A whole note (4 beats) of C5 on the first track from beat 0, a quarter note of
                // G5 on the second at beat 6.
                var tracks = musicEditor.MusicTracks.Where(t => !t.IsDummyForAdd).ToList();
                Assert.Equal(2, tracks.Count);
                tracks[0].AddNote(tracks[0].InstrumentID, 0, 72, 0, 1, false);
                tracks[1].AddNote(tracks[1].InstrumentID, 6, 79, 0, 4, false);
                musicEditor.TogglePlaySong();
                Assert.True(musicEditor.Playing);
                Assert.Equal(PlayingAudioClip.ClipStatus.Playing, App.Field<PlayingAudioClip>(musicEditor, "playingAudioClip").Status);
                musicEditor.TogglePlaySong();
                // A quarter note of C6 placed after playing, at beat 8.
                tracks[0].AddNote(tracks[0].InstrumentID, 8, 84, 0, 4, false);

                AndroidStandIn.Device.PickerFile = wav;
                musicEditor.HandleExportWavButton(null, EventArgs.Empty);
            });
            // The export runs on after the picker answers; the file is whole once it is as long as its RIFF size says.
            byte[] file = new byte[0];
            for (int i = 0; i < 100 && (file.Length < 44 || BitConverter.ToInt32(file, 4) + 8 != file.Length); i++)
            {
                await Task.Delay(100);
                file = File.Exists(wav) ? File.ReadAllBytes(wav) : file;
            }
            AndroidStandIn.Device.PickerFile = null;

            // Each clip is its synthesized envelope at 44100 Hz, 16-bit mono.
            Assert.Equal((int)Math.Ceiling(coin.parms.TotalDuration * 44100) * 2, coin.Buffer.Length);
            Assert.Contains(coin.Buffer, b => b != 0);

            // 120 beats a minute: the quarter notes at beats 6 and 8 end at 3.5 s and 4.5 s, and their sounds decay after.
            double seconds = Math.Max(3.5 + jump.parms.EnvDecay, 4.5 + coin.parms.EnvDecay);
            var reader = new BinaryReader(new MemoryStream(file));
            Assert.Equal("RIFF", new string(reader.ReadChars(4)));
            Assert.Equal(file.Length - 8, reader.ReadInt32());
            Assert.Equal("WAVEfmt ", new string(reader.ReadChars(8)));
            reader.ReadInt32();
            Assert.Equal(1, reader.ReadInt16());
            short channels = reader.ReadInt16();
            int rate = reader.ReadInt32();
            int byteRate = reader.ReadInt32();
            reader.ReadInt16();
            short bits = reader.ReadInt16();
            Assert.Equal("data", new string(reader.ReadChars(4)));
            int dataLength = reader.ReadInt32();
            Assert.Equal((1, 44100, 88200, 16), (channels, rate, byteRate, bits));
            Assert.Equal(file.Length - 44, dataLength);
            Assert.InRange(dataLength / 2, (int)(seconds * rate) - 2, (int)(seconds * rate) + 2);
            short SampleAt(double s) => BitConverter.ToInt16(file, 44 + 2 * (int)(s * rate));
            Assert.Contains(Enumerable.Range(0, 200), k => SampleAt(1.0 + k / 44100.0) != 0);
            Assert.Contains(Enumerable.Range(0, 200), k => SampleAt(3.2 + k / 44100.0) != 0);
            Assert.All(Enumerable.Range(0, 200), k => Assert.Equal(0, SampleAt(2.5 + k / 44100.0)));
            Assert.Contains(Enumerable.Range(0, 200), k => SampleAt(4.2 + k / 44100.0) != 0);
        }

        /// <summary>A new game's song with one track of a coin sound, added as the music editor's picker adds it.</summary>
        private MusicTrackVM NewTrack()
        {
            EngineInstance game = app.Engine.CreateNewInstance();
            game.GetSystem<IAssetCacheSystem>().LoadGame("AudioGame " + Guid.NewGuid().ToString("N"), true, new FileDriveTypeDefinition(FileDriveType.Base));
            var soundEditor = new AudioEditorModel(game, app.Engine, null);
            soundEditor.GenerateNewSound(SFXRParamsGenerator.SoundType.PickupCoin);
            var musicEditor = new MusicEditorModel(game, app.Engine);
            musicEditor.TransitionReturnedWithIntentResult(new TransitionIntent(48, "") { IntentResult = TransitionIntentResult.OK, ResultValue = App.Field<AudioClip>(soundEditor, "clip") });
            return musicEditor.MusicTracks.Single(t => !t.IsDummyForAdd);
        }

        /// <summary>
        /// A new track's rows show C B A G F E D C from the top; a tap on the fourth row places
        /// G (67), the note that row shows.
        /// </summary>
        [Fact]
        public void TapOnATrackRowPlacesThatRowsNote()
        {
            int placed = app.OnGameThread(() =>
            {
                MusicTrackVM track = NewTrack();
                var rows = new UIControl(app.Engine) { ActualWidth = 800, ActualHeight = 80 };
                IInputSystem input = app.Engine.GetSystem<IInputSystem>();
                input.Handled = false;
                track.NotifyingListOfJustOneSectionCauseRaisins[0].AddNoteByLocation(rows, new ScreenLocationClickedArgs(input, Vector2.Zero, new Vector2(10, 35)));
                return track.ParentClip.GetNotesForInstrument(track.InstrumentID).Single().MidiNoteNumber;
            });
            Assert.Equal(67, placed);
        }

        /// <summary>
        /// A song plays its track's sound as the sound editor last left it: the sound's Decay made
        /// a second longer after the song was played makes the song's one note ring a second longer.
        /// </summary>
        [Fact]
        public void SongPlaysItsSoundAsLastEdited()
        {
            var (before, after) = app.OnGameThread(() =>
            {
                MusicTrackVM track = NewTrack();
                var musicEditor = App.Field<MusicEditorModel>(track, "RootVM");
                track.AddNote(track.InstrumentID, 0, 72, 0, 4, false);
                musicEditor.TogglePlaySong();
                musicEditor.TogglePlaySong();
                int length = track.ParentClip.Buffer.Length;
                new AudioEditorModel(track.LoadedGameEngine, app.Engine, track.rawInstrument.InstrumentAsset).EnvDecay += 1;
                musicEditor.TogglePlaySong();
                musicEditor.TogglePlaySong();
                return (length, track.ParentClip.Buffer.Length);
            });
            Assert.InRange(after - before, 88200 - 4, 88200 + 4);
        }

        /// <summary>
        /// A new track is a scale of notes, so its options ("...") show Drum Track unchecked; the
        /// change confirmed there checks it and asks for a drum track.
        /// </summary>
        [Fact]
        public void NewTrackOptionsShowNoDrumTrack()
        {
            var (drumAtFirst, drumConfirmed, asked) = app.OnGameThread(() =>
            {
                MusicTrackVM track = NewTrack();
                track.OpenTrackOptions(new CaldaTra.UI.Widgets.Button(app.Engine) { ScreenManager = app.Screens.AllScreens[0].Ref.ScreenManager }, null);
                var options = (TrackOptionsModel)app.Screens.AllScreens.Last().Ref.Children[0].DataContext;
                bool atFirst = options.IsDrumTrack;
                options.TransitionReturnedWithIntentResult(new TransitionIntent((int)MainIntLoaderCodes.CHANGE_TO_DRUMTRACK, options) { IntentResult = TransitionIntentResult.Success });
                var result = (TrackOptionsReturnIntentData)App.Field<TransitionIntent>(options, "SourceIntent").ResultValue;
                app.Screens.TransitionBack(null, null, true);
                return (atFirst, options.IsDrumTrack, result.NewAvailableNoteScaleType);
            });
            Assert.False(drumAtFirst);
            Assert.True(drumConfirmed);
            Assert.Equal(CaldaTra.Engine.EditorTools.ComposedMusicAudioClipToolAvailableNotesScaleType.Drum, asked);
        }
    }
}
