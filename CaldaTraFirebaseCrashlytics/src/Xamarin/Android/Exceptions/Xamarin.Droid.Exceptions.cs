/*
 * Defines two Java Throwable subclasses named after .NET exceptions, so they can go wherever a
 * Java throwable is expected; each constructor only hands its message and optional cause to the
 * base.
 */
using System;

namespace Xamarin.Android.Exceptions
{
    public class NullReferenceException:Java.Lang.Throwable
    {
        public NullReferenceException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// The cause becomes this throwable's chained Java cause.
        /// </summary>
        public NullReferenceException(string message, Java.Lang.Throwable cause)
            : base(message, cause)
        {

        }
    }

    public class InvalidOperationException:Java.Lang.Throwable
    {
        public InvalidOperationException(string message)
            : base(message)
        {

        }

        public InvalidOperationException(string message, Java.Lang.Throwable cause)
            : base(message, cause)
        {
            
        }
    }
}
