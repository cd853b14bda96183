/*
 * Carries the outcome of a local cache read: the value, whether it succeeded, and an error message
 * that defaults to empty.
 */
namespace CaldaTra.Extended.Cloud.Common
{
    public class CloudLocalCacheResult<T>
    {
        public bool WasSuccess { get; set; }
        public T Result { get; set; }
        public string ErrorMessage { get; set; }

        public CloudLocalCacheResult(T result, bool wasSuccess, string errorMessage = "")
        {
            Result = result;
            WasSuccess = wasSuccess;
            ErrorMessage = errorMessage;
        }
    }
}
