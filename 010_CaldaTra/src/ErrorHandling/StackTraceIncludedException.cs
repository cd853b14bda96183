using System;

namespace CaldaTra.ErrorHandling
{
    /// <summary>
    /// The supplied stack trace is stored separately; the base StackTrace property is not
    /// overridden.
    /// </summary>
    public class StackTraceIncludedException : Exception
    {
        private string actualStackTrace;
        public StackTraceIncludedException(string message, string stackTrace)
            : base(message)
        {
            this.actualStackTrace = stackTrace;
        }
    }
}
