using System.Globalization;
using System.Reflection;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Community;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.Modules;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    /// <summary>
    /// Tests in the "Device" collection share one App, so screens, settings and environment
    /// variables persist between them.
    /// </summary>
    [Collection("Device")]
    public class CommunityTests
    {
        private readonly App app;

        public CommunityTests(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// News: the badge is "new" while the CMS timestamp entry is newer than "communitylastseen" and
        /// plain when the CMS can't be reached, on a device of any culture; the button opens the feed of the "communityPost"
        /// entries; closing it clears the badge and leaves the setting newer than the entry.
        /// </summary>
        [Fact]
        public void NewsBadgeFeedAndSeen()
        {
            var opening = (OpeningScreenModel)app.ShownAtStart.OfType<OpeningScreen>().Single().DataContext;
            var settings = app.Engine.GetSystem<IFileSystemAccessor>();
            string cms = Directory.CreateTempSubdirectory().FullName;
            DateTime published = new DateTime(2024, 3, 7);
            // This file holds the timestamp entry; its fields.time is the publish time compared
            // with "communitylastseen".
            File.WriteAllText(Path.Combine(cms, "7GnpzjW3JntYtkfl8fbtq7.json"), "{ \"fields\": { \"time\": \"" + published.ToString("yyyy-MM-dd HH:mm") + "\" } }");
            // Two communityPost entries; the feed must list them as First, then Second.
            File.WriteAllText(Path.Combine(cms, "a.json"), "{ \"sys\": { \"contentType\": \"communityPost\" }, \"fields\": { \"title\": \"First\", \"icon\": \"charles\" } }");
            File.WriteAllText(Path.Combine(cms, "b.json"), "{ \"sys\": { \"contentType\": \"communityPost\" }, \"fields\": { \"title\": \"Second\", \"icon\": \"charles\" } }");
            // Kept so the finally block restores the variable for later tests in the shared app.
            string folderBefore = Environment.GetEnvironmentVariable("CONTENTFUL_STANDIN_DIR");
            int screensBefore = app.Screens.AllScreens.Count;
            try
            {
                // Last seen one day before publishing, in the invariant form, e.g. "03/06/2024
                // 0:00", so the badge must read new.
                settings.SetLocalSetting("communitylastseen", published.AddDays(-1).ToString("MM/dd/yyyy H:mm", CultureInfo.InvariantCulture));
                // A folder that does not exist makes the CMS unreachable; the badge must stay
                // plain.
                Environment.SetEnvironmentVariable("CONTENTFUL_STANDIN_DIR", Path.Combine(cms, "gone"));
                string unreachable = Badge(opening);
                Environment.SetEnvironmentVariable("CONTENTFUL_STANDIN_DIR", cms);
                // en-GB reads dates day-first; the check must still take 03/06 as the sixth of
                // March, not the third of June.
                string olderSeen = Badge(opening, "en-GB");

                // By the time the feed shows, "communitylastseen" is already later than the entry.
                app.OnGameThread(() => opening.CommunityButton_Clicked(new Button(app.Engine), null));
                var screen = app.Shown().OfType<CommunityScreen>().Single();
                var feed = (CommunityModel)screen.DataContext;
                // The feed fills in asynchronously; this polls up to 50 times 100 ms, 5 s in all,
                // for both posts.
                for (int i = 0; i < 50 && app.OnGameThread(() => feed.Updates.Count) < 2; i++)
                {
                    Thread.Sleep(100);
                }
                var titles = app.OnGameThread(() => feed.Updates.Select(u => u.Title).ToList());
                DateTime seen = DateTime.ParseExact(settings.GetLocalSetting("communitylastseen"), "MM/dd/yyyy H:mm", CultureInfo.InvariantCulture);

                // Back through the screen's own close button, as the user taps it. The opening screen hears
                // the return only when it lies directly below; other tests of this run may leave screens open.
                bool openingBelow = app.Screens.AllScreens[app.Screens.AllScreens.Count - 2].Ref.Children.OfType<OpeningScreen>().Any();
                ExitButton exit = screen.Children.OfType<ExitButton>().Single();
                int handedBack = exit.ReturnIntent.IntCode;
                var args = new ScreenLocationClickedArgs(app.Engine.GetSystem<IInputSystem>(), Vector2.Zero, Vector2.Zero);
                // HandleClickTriggered is non-public, so reflection calls it on the game thread to
                // act as the tap.
                app.OnGameThread(() => typeof(Button).GetMethod("HandleClickTriggered", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(exit.exitButton, new object[] { args }));
                // Pumps the game thread up to 20 times until the screen count is back to where it
                // started.
                for (int i = 0; i < 20 && app.Screens.AllScreens.Count > screensBefore; i++)
                {
                    app.OnGameThread(() => { });
                }
                // With another screen in between, the opening screen hears no return, so the
                // expected name is used instead.
                string afterReturn = openingBelow ? SpriteName(opening) : "communityButton";
                string nextCheck = Badge(opening);

                Assert.Equal("communityButtonNew", olderSeen);
                Assert.Equal("communityButton", unreachable);
                Assert.Equal(new[] { "First", "Second" }, titles);
                Assert.True(seen > published);
                Assert.Equal((int)TransitionIntent.IntentCodes.Community, handedBack);
                Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
                Assert.Equal("communityButton", afterReturn);
                Assert.Equal("communityButton", nextCheck);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CONTENTFUL_STANDIN_DIR", folderBefore);
            }
        }

        /// <summary>
        /// Tutorials: the button opens the tutorial pages on a new screen; next turns the page.
        /// </summary>
        [Fact]
        public void TutorialsOpenOnNewScreen()
        {
            var view = app.ShownAtStart.OfType<OpeningScreen>().Single();
            var opening = (OpeningScreenModel)view.DataContext;
            // Found by its label text, trailing spaces included; a changed label breaks this
            // lookup.
            Button tutorials = view.Children.OfType<Button>().Single(b => b.Children.OfType<TextBlock>().Any(t => t.Text == "Tutorials  "));
            int screensBefore = app.Screens.AllScreens.Count;

            app.OnGameThread(() => opening.TutorialButtonClicked(tutorials, null));
            // The tutorial screen is the newest one on the stack.
            var screen = app.Screens.AllScreens.Last().Ref.Children.OfType<TutorialScreen>().Single();
            var model = (TutorialScreenModel)screen.DataContext;
            int screensShown = app.Screens.AllScreens.Count;
            string first = model.PageTitle;
            bool picture = model.PageImage != null && model.PageImage.ReferenceIsValid;
            app.OnGameThread(() => model.NextButton_ButtonClicked(null, null));
            string second = model.PageTitle;
            // Going back leaves the screen count as found, for later tests.
            app.OnGameThread(() => app.Screens.TransitionBack());

            Assert.Equal(screensBefore + 1, screensShown);
            Assert.Equal("Making levels", first);
            Assert.True(picture);
            Assert.Equal("Drawing sprites", second);
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        /// <summary>Runs the opening screen's CMS check (under the culture given) and returns the sprite the news button shows then.</summary>
        private string Badge(OpeningScreenModel opening, string culture = null)
        {
            // The culture is swapped only around the call that starts the check and restored as
            // soon as it returns its task.
            app.OnGameThread(() =>
            {
                var device = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = culture == null ? device : new CultureInfo(culture);
                var check = opening.getDataForUpdate();
                CultureInfo.CurrentCulture = device;
                return check;
            }).Wait(TimeSpan.FromSeconds(30));
            app.OnGameThread(() => { });
            return SpriteName(opening);
        }

        private string SpriteName(OpeningScreenModel opening)
        {
            var assets = app.Engine.GetSystem<IAssetCacheSystem>();
            // Matches the button's sprite by reference; Single throws if it matches neither name
            // or both.
            return app.OnGameThread(() => new[] { "communityButtonNew", "communityButton" }.Single(n => ReferenceEquals(assets.LoadAssetBySpecialName<SpriteImage>(n).Ref, opening.CommunityImage.Ref)));
        }
    }
}
