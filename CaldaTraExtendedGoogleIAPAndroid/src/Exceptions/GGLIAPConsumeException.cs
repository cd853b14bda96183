/*
 * Defines an exception type that adds nothing to Exception, so handlers can tell this failure
 * apart from others by type.
 */
namespace CaldaTra.Extended.GoogleIAP.Android.Exceptions
{
    using System;

    public class GGLIAPConsumeException : Exception
    {
        public GGLIAPConsumeException()
            : base()
        {
        }

        public GGLIAPConsumeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Stores the underlying error as InnerException for later inspection.
        /// </summary>
        public GGLIAPConsumeException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
