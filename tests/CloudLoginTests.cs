using CaldaTra.AndroidImplementation;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.FirebaseCrashlytics.Android;
using CaldaTra.Extended.Playfab;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    public class CloudLoginTests : IAndroidActivityCallbacks
    {
        /// <summary>
        /// Required by IAndroidActivityCallbacks; this test never raises it and only hands this
        /// instance to the file accessor.
        /// </summary>
        public event EventHandler<OnActivityResultEventArgs> OnActivityResultReceived;

        private PlayfabAuthentication NewRun()
        {
            var systems = new BasicSystemProvider();
            systems.RegisterSystem<ILogSystem>(new Log());
            systems.RegisterSystem<IAnalyticsSystem>(new FirebaseCrashlyticsSystem(Android.App.Application.Context, () => { }));
            var activity = new Android.App.Activity();
            // The activity is attached to the host before the file accessor is built on it.
            AndroidStandIn.ActivityHost.Attach(activity);
            var fileSystem = new AndroidFileSystemAccessor(activity, this);
            fileSystem.Initialize(systems);
            fileSystem.PostInitialize(systems);
            // An empty platform map means no native authenticators, so only the device login path
            // runs.
            var auth = new PlayfabAuthentication("YOUR_PLAYFAB_TITLE_ID", PlayfabAuthentication.AuthPlatform.Android, new Dictionary<NativeAuthPlatforms, INativePlatformAuthenticationBase>(), fileSystem);
            auth.Initialize(null, systems);
            return auth;
        }

        [Fact]
        public async Task DeviceLoginFindsTheSamePlayerOnTheNextRun()
        {
            // The stand-in keeps the folder it first found, so a folder the run already named stays.
            if (System.Environment.GetEnvironmentVariable("PLAYFAB_STANDIN_DIR") == null)
            {
                // Both runs below share this folder, which is what lets the second login find the
                // player the first one made.
                System.Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_DIR", Directory.CreateTempSubdirectory().FullName);
            }

            var first = await NewRun().LoginWithDeviceDefaultSilentAsync();
            Assert.True(first.WasSuccess, first.Error);
            Assert.False(string.IsNullOrEmpty(first.User.Uid));

            // A second, separately built authentication must resolve the same Uid from what the
            // first run left behind.
            var second = await NewRun().LoginWithDeviceDefaultSilentAsync();
            Assert.True(second.WasSuccess, second.Error);
            Assert.Equal(first.User.Uid, second.User.Uid);
        }
    }
}
