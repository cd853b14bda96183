namespace CaldaTra.Utility
{
    /// <summary>
    /// Debug console of the gameplay components: each line is formatted and written to the
    /// standard error stream as it comes.
    /// </summary>
    public static class ConsoleBuffer
    {
        public static void LogCritical(string format, params object[] args)
        {
            System.Console.Error.WriteLine(string.Format(format, args));
        }
    }
}
