using CaldaTra.Engine;
using CaldaTra.Platform;
using CaldaTra.UI.Widgets;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.Modules;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another on the same App, so settings,
    /// permissions and screens left by one test are what the next one starts from.
    /// </summary>
    [Collection("Device")]
    public class StartTests
    {
        private readonly App app;

        public StartTests(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// The first start, as a new user: the privacy popup over the opening screen keeps the answer,
        /// then Make games asks for the games folder and, once granted, opens the game picker.
        /// </summary>
        [Fact]
        public void StartConsentAndMakeGames()
        {
            var engine = app.Engine;
            var shown = app.ShownAtStart;
            var opening = (OpeningScreenModel)shown.OfType<OpeningScreen>().Single().DataContext;
            var popup = shown.OfType<PrivacyInfoPopup>().Single();

            // Taking Yes should close only the privacy popup, leaving one screen fewer.
            int before = app.Screens.AllScreens.Count;
            app.OnGameThread(() => ((PrivacyInfoVM)popup.DataContext).YesButton_ButtonClicked(null, null));
            int left = app.Screens.AllScreens.Count;
            string stored = engine.GetSystem<IFileSystemAccessor>().GetLocalSetting("AllowFabricData");

            // Another test on this device may have granted the folder already.
            bool grantedBefore = engine.GetSystem<IFileSystemAccessor>().HasDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments);
            // Without the folder permission this tap only asks for it; the picker opens on this
            // tap only if it was granted already.
            app.OnGameThread(() => opening.CreateGame(new Button(engine), null));
            bool pickerAfterFirstTap = app.Shown().Any(c => c is ExistingGamePickerScreen);
            bool granted = engine.GetSystem<IFileSystemAccessor>().HasDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments);
            app.OnGameThread(() => opening.CreateGame(new Button(engine), null));
            bool pickerAfterSecondTap = app.Shown().Any(c => c is ExistingGamePickerScreen);
            // Reverse closes the topmost picker first, so the stack drops back to the count left
            // after the popup closed.
            foreach (var picker in app.Shown().OfType<ExistingGamePickerScreen>().Reverse())
            {
                app.OnGameThread(() => ((ExistingGamePickerModel)picker.DataContext).ExitButton_ButtonClicked(new Button(engine), null));
            }

            Assert.Equal(before - 1, left);
            Assert.Equal("Allow", stored);
            Assert.Equal(grantedBefore, pickerAfterFirstTap);
            Assert.True(granted);
            Assert.True(pickerAfterSecondTap);
            Assert.Equal(left, app.Screens.AllScreens.Count);
        }
    }
}
