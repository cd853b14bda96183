/*
 * Defines an exception type with only the three standard Exception constructors, so code can catch
 * this failure separately by its type.
 */
namespace CaldaTra.Extended.GoogleIAP.Android.Exceptions
{
    using System;

    public class GGLIAPGetPurchaseBySKUException : Exception
    {
        public GGLIAPGetPurchaseBySKUException()
            : base()
        {
        }

        public GGLIAPGetPurchaseBySKUException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The wrapped exception becomes InnerException, preserving its details.
        /// </summary>
        public GGLIAPGetPurchaseBySKUException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
