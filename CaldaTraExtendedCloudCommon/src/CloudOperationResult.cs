/*
 * Wraps the outcome of a cloud operation with its value, success flag, error text and the
 * CacheLocation it came from.
 */
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;

namespace CaldaTra.Extended.Cloud.Common
{
    public class CloudOperationResult<T>
    {
        public T Result { get; set; }
        public CacheLocation Origin { get; set; }
        public bool WasSuccess { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The error message defaults to empty, so a success result carries an empty message rather
        /// than null.
        /// </summary>
        public CloudOperationResult(T result, CacheLocation origin, bool wasSuccess, string errorMessage = "")
        {
            Result = result;
            Origin = origin;
            WasSuccess = wasSuccess;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// A successful result straight from a native store.
        /// </summary>
        public CloudOperationResult(T result) : this(result, CacheLocation.NoCache, true)
        {
        }
    }
}
