using CaldaTra.AndroidImplementation;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.FirebaseCrashlytics.Android;
using CaldaTra.Platform;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    [Collection("Device")]
    public class FileAccessTests
    {
        private static AndroidFileSystemAccessor NewAccessor(Activity1 activity)
        {
            var systems = new BasicSystemProvider();
            systems.RegisterSystem<ILogSystem>(new Log());
            systems.RegisterSystem<IAnalyticsSystem>(new FirebaseCrashlyticsSystem(Android.App.Application.Context, () => { }));
            // The activity serves both as the host and as the source of activity callbacks.
            var fileSystem = new AndroidFileSystemAccessor(activity, activity);
            fileSystem.Initialize(systems);
            fileSystem.PostInitialize(systems);
            return fileSystem;
        }

        [Fact]
        public async Task GameFilesZipSettingsPermissionsAndSavePicker()
        {
            var activity = new Activity1();
            AndroidStandIn.ActivityHost.Attach(activity);
            var files = NewAccessor(activity);
            var drive = new FileDriveTypeDefinition(FileDriveType.Packaged);

            // A GUID in the name keeps the folder unique across runs on the shared device storage.
            string game = Path.Combine(files.DefaultGameLocation(FileDriveType.Packaged), "Game " + Guid.NewGuid().ToString("N"));
            files.CreateDirectory(Path.Combine(game, "Scenes"));
            using (var writer = new StreamWriter(files.FileWriteStream(Path.Combine(game, "Scenes", "level.scn"), drive)))
            {
                writer.Write("tiles");
            }
            string imports = Path.Combine(files.DefaultGameLocation(FileDriveType.Packaged), "Imports " + Guid.NewGuid().ToString("N"));
            // The zip holds the game folder itself, so files land under "Imports <guid>/Game
            // <guid>/Scenes/level.scn".
            files.UnzipToPath(imports, files.ZipDirectory(game));
            using (var reader = new StreamReader(files.FileReadStream(Path.Combine(imports, Path.GetFileName(game), "Scenes", "level.scn"), drive)))
            {
                Assert.Equal("tiles", reader.ReadToEnd());
            }

            files.SetLocalSetting("communitylastseen", "42");
            // A second accessor on the same activity reads the value, so the setting must outlive
            // one instance.
            Assert.Equal("42", NewAccessor(activity).GetLocalSetting("communitylastseen"));

            Assert.True(files.RequestDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments));
            Assert.True(files.HasDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments));

            string exported = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pgd");
            // PickerFile decides what the picker returns; null below acts as the user cancelling.
            AndroidStandIn.Device.PickerFile = exported;
            var picked = await files.FileWriteStreamWithWithDialogPicker("Export", "game.pgd", CommonFileLocations.Documents, "", NativeFilePickerFileTypeFilter.PGD);
            Assert.True(picked.WasSuccess);
            // The stream is disposed before the file is read back, so the written bytes are on
            // disk.
            using (picked.FileStream)
            {
                picked.FileStream.Write(new byte[] { 1, 2, 3 });
            }
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(exported));

            AndroidStandIn.Device.PickerFile = null;
            var cancelled = await files.FileWriteStreamWithWithDialogPicker("Export", "game.pgd", CommonFileLocations.Documents, "", NativeFilePickerFileTypeFilter.PGD);
            // A cancelled picker reports failure.
            Assert.False(cancelled.WasSuccess);
        }
    }
}
