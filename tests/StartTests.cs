using System.Reflection;
using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Platform;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.Modules;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    [Collection("Device")]
    public class StartTests
    {
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Starts the program as Program does and waits for the opening screen.</summary>
        private static (Game1 game, Thread run, ScreenManager screens) Start()
        {
            var activity = new Activity1();
            AndroidStandIn.ActivityHost.Attach(activity);
            var run = new Thread(() => AndroidStandIn.ActivityHost.Create(activity));
            run.Start();
            for (int i = 0; i < 600; i++)
            {
                Thread.Sleep(100);
                Game1 game = Field<Game1>(activity, "g");
                CUIManager ui = game == null ? null : Field<CUIManager>(game, "uiManager");
                if (ui != null && ui.ScreenManager.Ref.AllScreens.Count > 0)
                {
                    Thread.Sleep(500);
                    return (game, run, ui.ScreenManager.Ref);
                }
            }
            throw new TimeoutException("no screen");
        }

        /// <summary>Runs the action on the game's own thread, as a tap would, and lets a few frames pass.</summary>
        private static void OnGameThread(Game1 game, Action action)
        {
            Field<EngineInstance>(game, "_engine").GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(action));
            Thread.Sleep(1000);
        }

        private static List<UIControl> Shown(ScreenManager screens)
        {
            return screens.AllScreens.SelectMany(s => s.Ref.Children).ToList();
        }

        private static void Stop((Game1 game, Thread run, ScreenManager screens) started)
        {
            started.game.Exit();
            started.run.Join(TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// One start, as a new user: the privacy popup over the opening screen keeps the answer,
        /// then Make games asks for the games folder and, once granted, opens the game picker.
        /// (MonoGame binds its graphics to the first thread that runs a game, so one run.)
        /// </summary>
        [Fact]
        public void StartConsentAndMakeGames()
        {
            var started = Start();
            var engine = Field<EngineInstance>(started.game, "_engine");
            var shown = Shown(started.screens);
            var opening = (OpeningScreenModel)shown.OfType<OpeningScreen>().Single().DataContext;
            var popup = shown.OfType<PrivacyInfoPopup>().Single();

            OnGameThread(started.game, () => ((PrivacyInfoVM)popup.DataContext).YesButton_ButtonClicked(null, null));
            int left = started.screens.AllScreens.Count;
            string stored = engine.GetSystem<IFileSystemAccessor>().GetLocalSetting("AllowFabricData");

            // Another test on this device may have granted the folder already.
            bool grantedBefore = engine.GetSystem<IFileSystemAccessor>().HasDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments);
            OnGameThread(started.game, () => opening.CreateGame(new Button(engine), null));
            bool pickerAfterFirstTap = Shown(started.screens).Any(c => c is ExistingGamePickerScreen);
            bool granted = engine.GetSystem<IFileSystemAccessor>().HasDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments);
            OnGameThread(started.game, () => opening.CreateGame(new Button(engine), null));
            bool pickerAfterSecondTap = Shown(started.screens).Any(c => c is ExistingGamePickerScreen);
            Stop(started);

            Assert.Equal(1, left);
            Assert.Equal("Allow", stored);
            Assert.Equal(grantedBefore, pickerAfterFirstTap);
            Assert.True(granted);
            Assert.True(pickerAfterSecondTap);
        }
    }
}
