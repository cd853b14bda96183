using System.Reflection;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.FirebaseCrashlytics.Android;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.Modules;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    /// <summary>
    /// The first start on a new device (a new ANDROID_STANDIN_ROOT for the test's time): the privacy popup
    /// answered No, then the next start; and Make games / Play games where the folder permission can't be asked.
    /// </summary>
    [Collection("Device")]
    public class ConsentTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly App app;

        public ConsentTests(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// No keeps "Deny" and leaves crash reports off; the policy link asks Android to view the privacy page;
        /// the next start (Game1 building its root UI again) shows no popup and applies the kept choice.
        /// </summary>
        [Fact]
        public void DenyPolicyLinkAndNextStart()
        {
            int started = 0;
            var analytics = App.Field<IAnalyticsSystem>(app.Game, "analyticsSystem");
            var ui = App.Field<CUIManager>(app.Game, "uiManager");
            string root = AndroidStandIn.Device.RootFolder;
            AndroidStandIn.Device.RootFolder = Directory.CreateTempSubdirectory().FullName;
            typeof(Game1).GetField("analyticsSystem", Private).SetValue(app.Game, new FirebaseCrashlyticsSystem(app.Activity, () => started++));
            try
            {
                var popup = Start().OfType<PrivacyInfoPopup>().Single();
                var vm = (PrivacyInfoVM)popup.DataContext;
                app.OnGameThread(() => vm.PrivacyInfoButton_ButtonClicked(null, null));
                var view = AndroidStandIn.Device.SentIntents.Last().Intent;
                app.OnGameThread(() => vm.NoButton_ButtonClicked(null, null));
                var files = app.Engine.GetSystem<IFileSystemAccessor>();
                string stored = files.GetLocalSetting("AllowFabricData");
                bool popupAfterDeny = Start().Any(c => c is PrivacyInfoPopup);
                int startedAfterDeny = started;
                files.SetLocalSetting("AllowFabricData", "Allow");
                bool popupAfterAllow = Start().Any(c => c is PrivacyInfoPopup);

                Assert.Contains("act=" + Android.Content.Intent.ActionView + " dat=https://www.gamestudio.example/privacy_policy.html", view.ToString());
                Assert.Equal("Deny", stored);
                Assert.False(popupAfterDeny);
                Assert.Equal(0, startedAfterDeny);
                Assert.False(popupAfterAllow);
                Assert.Equal(1, started);
            }
            finally
            {
                AndroidStandIn.Device.RootFolder = root;
                typeof(Game1).GetField("analyticsSystem", Private).SetValue(app.Game, analytics);
                typeof(Game1).GetField("uiManager", Private).SetValue(app.Game, ui);
            }
        }

        /// <summary>
        /// Below Android 6 (API 23) the folder permission can't be asked: Make games and Play games each show the
        /// popup that explains it; closing it leaves the opening screen as it was, its texts still drawn in the theme's font.
        /// </summary>
        [Fact]
        public void MakeAndPlayGamesWherePermissionCantBeAsked()
        {
            var engine = app.Engine;
            var openingScreen = app.ShownAtStart.OfType<OpeningScreen>().Single();
            var opening = (OpeningScreenModel)openingScreen.DataContext;
            string root = AndroidStandIn.Device.RootFolder;
            string sdk = Environment.GetEnvironmentVariable("ANDROID_STANDIN_SDK_INT");
            AndroidStandIn.Device.RootFolder = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("ANDROID_STANDIN_SDK_INT", "22");
            try
            {
                int screens = app.Screens.AllScreens.Count;
                var texts = new List<string>();
                foreach (Action<object, ScreenLocationClickedArgs> tap in new Action<object, ScreenLocationClickedArgs>[] { opening.CreateGame, opening.LoadArcade })
                {
                    app.OnGameThread(() => tap(new Button(engine), null));
                    var popup = app.Shown().OfType<GenericPopupWindow>().Single();
                    texts.Add(string.Join(" ", Descendants(popup).OfType<TextBlock>().Select(t => t.Text)));
                    app.OnGameThread(() => app.Screens.TransitionBack(null, null));
                }

                Assert.All(texts, t => Assert.Contains("We have to be able to access your files", t));
                Assert.False(engine.GetSystem<IFileSystemAccessor>().HasDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments));
                Assert.Equal(screens, app.Screens.AllScreens.Count);
                Assert.All(Descendants(openingScreen).OfType<TextBlock>(), t => Assert.True(t.TextBlockFont.ReferenceIsValid));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ANDROID_STANDIN_SDK_INT", sdk);
                AndroidStandIn.Device.RootFolder = root;
            }
        }

        /// <summary>Game1 builds its root UI as at a start, on the game thread; the controls of its screens.</summary>
        private List<UIControl> Start()
        {
            return app.OnGameThread(() =>
            {
                typeof(Game1).GetMethod("constructRootUIScene", Private).Invoke(app.Game, new object[] { app.Engine });
                return App.Field<CUIManager>(app.Game, "uiManager").ScreenManager.Ref.AllScreens.SelectMany(s => s.Ref.Children).ToList();
            });
        }

        private static IEnumerable<UIControl> Descendants(UIControl control)
        {
            return control.Children.SelectMany(c => Descendants(c).Prepend(c));
        }
    }
}
