/*
 * Defines an exception type carrying nothing beyond Exception's message and inner exception, so
 * catch blocks can target it by type.
 */
namespace CaldaTra.Extended.GoogleIAP.Android.Exceptions
{
    using System;

    public class GGLIAPPurchaseException : Exception
    {
        public GGLIAPPurchaseException()
            : base()
        {
        }

        public GGLIAPPurchaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Passes the originating exception through as InnerException.
        /// </summary>
        public GGLIAPPurchaseException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
