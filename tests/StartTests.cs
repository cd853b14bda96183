using System.Reflection;
using CaldaTra.Engine.Entities;
using CaldaTra.UI;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.Modules;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    public class StartTests
    {
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void StartShowsTheOpeningScreenAndThePrivacyPopupWhichKeepsTheAnswer()
        {
            var activity = new Activity1();
            AndroidStandIn.ActivityHost.Attach(activity);
            var run = new Thread(() => AndroidStandIn.ActivityHost.Create(activity));
            run.Start();

            List<UIScreen> screens = null;
            Game1 game = null;
            for (int i = 0; i < 600 && screens == null; i++)
            {
                Thread.Sleep(100);
                game = Field<Game1>(activity, "g");
                CUIManager ui = game == null ? null : Field<CUIManager>(game, "uiManager");
                if (ui != null && ui.ScreenManager.Ref.AllScreens.Count >= 2)
                {
                    screens = ui.ScreenManager.Ref.AllScreens.Select(a => a.Ref).ToList();
                }
            }
            Assert.NotNull(screens);
            Assert.Contains(screens, s => s.Children.Any(c => c is OpeningScreen));
            var popup = screens.SelectMany(s => s.Children).OfType<PrivacyInfoPopup>().Single();

            // Allow, pressed on the game's own thread as a tap would be.
            var engine = Field<CaldaTra.Engine.EngineInstance>(game, "_engine");
            engine.GetSystem<CaldaTra.Threading.IThreadingSyncSystem>().RegisterThreadedAction(new CaldaTra.Threading.ThreadedActionSimpleAction(
                () => ((PrivacyInfoVM)popup.DataContext).YesButton_ButtonClicked(null, null)));
            var screenManager = Field<CUIManager>(game, "uiManager").ScreenManager.Ref;
            for (int i = 0; i < 100 && screenManager.AllScreens.Count > 1; i++)
            {
                Thread.Sleep(100);
            }
            int left = screenManager.AllScreens.Count;
            game.Exit();
            run.Join(TimeSpan.FromSeconds(30));

            Assert.Equal(1, left);
            Assert.Equal("Allow", ((CaldaTra.Platform.IFileSystemAccessor)engine.GetSystem<CaldaTra.Platform.IFileSystemAccessor>()).GetLocalSetting("AllowFabricData"));
        }
    }
}
