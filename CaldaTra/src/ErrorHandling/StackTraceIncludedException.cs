using System;

namespace CaldaTra.ErrorHandling
{
    /// <summary>
    /// The supplied stack trace is stored separately and returned by the overridden
    /// StackTrace property.
    /// </summary>
    public class StackTraceIncludedException : Exception
    {
        private string actualStackTrace;
        public StackTraceIncludedException(string message, string stackTrace)
            : base(message)
        {
            this.actualStackTrace = stackTrace;
        }

        public override string StackTrace
        {
            get { return this.actualStackTrace; }
        }
    }
}
