// Stand-in for Android.Util.Log (Xamarin.Android): the device log (logcat). Lines go to standard
// error in logcat's brief form "P/tag(pid): message".
namespace Android.Util
{
    public static class Log
    {
        private static readonly object gate = new object();

        /// <summary>"What a terrible failure": logged at the assert level.</summary>
        public static int Wtf(string tag, string msg)
        {
            return Print('A', tag, msg);
        }

        /// <summary>Informational line from the stand-in device itself.</summary>
        internal static int Write(string tag, string msg)
        {
            return Print('I', tag, msg);
        }

        private static int Print(char priority, string tag, string msg)
        {
            string line = priority + "/" + tag + "(" + System.Environment.ProcessId + "): " + msg;
            lock (gate)
            {
                Console.Error.WriteLine(line);
            }
            return line.Length;
        }
    }
}
