using AndroidStandIn;

namespace PocketGameDeveloper
{
    /// <summary>
    /// The start on this machine. It plays Android's part for the app's one activity: it creates
    /// Activity1 and makes the lifecycle calls Android makes when the app opens and closes. On the
    /// desktop Game.Run inside OnCreate blocks until the window closes, so the calls after
    /// OnCreate come once the window is gone.
    /// With "--build-package FOLDER" it makes the app's own package into FOLDER instead (see
    /// PackageBuildGame).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 2 && args[0] == PackageBuildGame.CommandLineSwitch)
            {
                PackageBuildGame.BuildPackage(args[1]);
                return;
            }

            Activity1 activity = new Activity1();
            ActivityHost.Attach(activity);
            ActivityHost.Create(activity);
            ActivityHost.Start(activity);
            ActivityHost.Resume(activity);

            ActivityHost.Pause(activity);
            ActivityHost.Stop(activity);
            ActivityHost.Destroy(activity);
        }
    }
}
