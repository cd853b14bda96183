using System.Reflection;
using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Threading;
using CaldaTra.UI;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    /// <summary>
    /// The program, started once for the tests of the "Device" collection as Program starts it, on a new
    /// device (ANDROID_STANDIN_ROOT). MonoGame binds its graphics to the first thread that runs a game,
    /// so every test of the collection shares this one run and acts on the game's own thread.
    /// </summary>
    public sealed class App : IDisposable
    {
        public readonly Activity1 Activity = new Activity1();
        public readonly Game1 Game;
        public readonly EngineInstance Engine;
        public readonly ScreenManager Screens;
        /// <summary>The controls of every screen shown once the first screen was up.</summary>
        public readonly List<UIControl> ShownAtStart;
        private readonly Thread run;

        public App()
        {
            AndroidStandIn.ActivityHost.Attach(Activity);
            run = new Thread(() => AndroidStandIn.ActivityHost.Create(Activity));
            run.Start();
            for (int i = 0; i < 600 && Screens == null; i++)
            {
                Thread.Sleep(100);
                Game1 game = Field<Game1>(Activity, "g");
                CUIManager ui = game == null ? null : Field<CUIManager>(game, "uiManager");
                if (ui != null && ui.ScreenManager.Ref.AllScreens.Count > 0)
                {
                    Thread.Sleep(500);
                    Game = game;
                    Engine = Field<EngineInstance>(game, "_engine");
                    Screens = ui.ScreenManager.Ref;
                }
            }
            if (Screens == null)
            {
                throw new TimeoutException("no screen");
            }
            ShownAtStart = Shown();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Runs the action on the game's own thread, as a tap would, waits for it and lets some frames pass.</summary>
        public void OnGameThread(Action action)
        {
            OnGameThread<object>(() => { action(); return null; });
        }

        public T OnGameThread<T>(Func<T> action)
        {
            T result = default;
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                Engine.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
                {
                    try
                    {
                        result = action();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    done.Set();
                }));
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the game thread did not run the action");
            }
            Thread.Sleep(300);
            if (failure != null)
            {
                throw new Exception("on the game thread", failure);
            }
            return result;
        }

        /// <summary>The controls of the screens shown now.</summary>
        public List<UIControl> Shown()
        {
            return Screens.AllScreens.SelectMany(s => s.Ref.Children).ToList();
        }

        public void Dispose()
        {
            Game.Exit();
            run.Join(TimeSpan.FromSeconds(30));
        }
    }

    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<App>
    {
    }
}
