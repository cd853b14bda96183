/*
 * Defines an exception type with no state or behaviour beyond Exception, so callers can catch this
 * case by its type alone.
 */
namespace CaldaTra.Extended.GoogleIAP.Android.Exceptions
{
    using System;

    public class GGLIAPAckPurchaseException : Exception
    {
        public GGLIAPAckPurchaseException()
            : base()
        {
        }

        public GGLIAPAckPurchaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception reachable through InnerException.
        /// </summary>
        public GGLIAPAckPurchaseException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
