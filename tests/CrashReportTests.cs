using CaldaTra.AndroidImplementation;
using CaldaTra.Engine;
using CaldaTra.Extended.FirebaseCrashlytics.Android;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    public class CrashReportTests
    {
        [Fact]
        public void CrashLogReachesTheServiceOnlyAfterOptIn()
        {
            var log = new StringWriter();
            var previous = Console.Error;
            Console.SetError(log);
            try
            {
                int started = 0;
                var crashes = new FirebaseCrashlyticsSystem(Android.App.Application.Context, () => started++);
                crashes.CrashLog("before consent");
                crashes.InitializeForOptIn(false);
                crashes.CrashLog("after deny");
                crashes.InitializeForOptIn(true);
                crashes.InitializeForOptIn(true);
                crashes.CrashLog("after allow");

                Assert.Equal(1, started);
                Assert.DoesNotContain("before consent", log.ToString());
                Assert.DoesNotContain("after deny", log.ToString());
                Assert.Contains("after allow", log.ToString());
            }
            finally
            {
                Console.SetError(previous);
            }
        }

        [Fact]
        public void EngineErrorsReachTheDeviceLog()
        {
            var log = new StringWriter();
            var previous = Console.Error;
            Console.SetError(log);
            try
            {
                var engineLog = new Log();
                engineLog.AddLogWriter(new AndroidLogWriter());
                engineLog.LogInfo("an info line");
                engineLog.LogError("an error line");

                Assert.Contains("an info line", log.ToString());
                Assert.Contains("an error line", log.ToString());
            }
            finally
            {
                Console.SetError(previous);
            }
        }
    }
}
