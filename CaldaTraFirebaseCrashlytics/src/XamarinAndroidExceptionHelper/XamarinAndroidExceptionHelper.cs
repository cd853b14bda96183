/*
 * Helpers for turning managed exceptions into Java throwables for Android crash reporting.
 * ParseFromSystemExceptionCaused hands back its argument unchanged. GetMoreSuitedThrowable maps a
 * managed exception type name to one of three Throwable subclasses defined here, named after the
 * .NET exceptions, or otherwise to a plain Throwable.
 */
using System;
using System.Text.RegularExpressions;

namespace XamarinAndroidExceptionHelper
{
    public static class AndroidExceptionHelper
    {
        /// <summary>
        /// Matches one managed stack frame line as printed in a Java dump. It captures the method,
        /// then either an IL offset or a native offset with an optional method index, then the
        /// module MVID and an optional AOT id.
        /// </summary>
        static readonly Regex ManagedStackTraceFromJavaDumpRegex = new Regex(@"\w*at (?<Method>.+) *(\[0x(?<IL>.+)\]|<0x.+ \+ 0x(?<NativeOffset>.+)>( (?<MethodIndex>\d+)|)) in <(?<MVID>[^>#]+)(#(?<AOTID>[^>]+)|)>:0");
        /// <summary>
        /// Splits a signature before its opening parenthesis into namespace, class and method. The
        /// greedy groups make the last two dots the separators.
        /// </summary>
        static readonly Regex SingleMethodSplitNamespaceClass = new Regex(@"(?<namespace>.*)\.(?<class>.*)\.(?<method>.*(.*)) \(");

        public static Java.Lang.Throwable ParseFromSystemExceptionCaused(Java.Lang.Throwable original)
        {
            return original;
        }

        public static Java.Lang.Throwable GetMoreSuitedThrowable(string managedExceptionName, string message, Java.Lang.Throwable cause)
        {
            // A null or empty name yields a plain Throwable that carries only the message.
            if (string.IsNullOrEmpty(managedExceptionName))
                return new Java.Lang.Throwable(message);

            // EndsWith matches both "System.NullReferenceException" and the bare name. Any
            // unmatched name, such as "System.ArgumentException" with message "bad", falls through
            // to a Throwable whose message is "System.ArgumentException: bad".
            if (managedExceptionName.EndsWith("NullReferenceException"))
            {
                if (cause is null)
                    return new NullReferenceException(message);
                else
                    return new NullReferenceException(message, cause);
            }
            if (managedExceptionName.EndsWith("InvalidOperationException"))
            {
                if (cause is null)
                    return new InvalidOperationException(message);
                else
                    return new InvalidOperationException(message, cause);
            }
            if (managedExceptionName.EndsWith("OutOfMemoryException"))
            {
                if (cause is null)
                    return new OutOfMemoryException(message);
                else
                    return new OutOfMemoryException(message, cause);
            }

            return new Java.Lang.Throwable(managedExceptionName + ": " + message);
        }

    }

    public class NullReferenceException : Java.Lang.Throwable
    {
        public NullReferenceException(string message) : base(message)
        {

        }

        public NullReferenceException(string message, Java.Lang.Throwable cause) : base(message, cause)
        {

        }
    }

    public class InvalidOperationException : Java.Lang.Throwable
    {
        public InvalidOperationException(string message) : base(message)
        {

        }

        public InvalidOperationException(string message, Java.Lang.Throwable cause) : base(message, cause)
        {

        }
    }

    public class OutOfMemoryException : Java.Lang.Throwable
    {
        public OutOfMemoryException(string message) : base(message)
        {

        }

        public OutOfMemoryException(string message, Java.Lang.Throwable cause) : base(message, cause)
        {

        }
    }
}
