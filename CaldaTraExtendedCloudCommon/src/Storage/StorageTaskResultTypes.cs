namespace CaldaTra.Extended.Cloud.Common.Storage
{
    /// <summary>
    /// Different types of responses from platform API calls.
    /// </summary>
    public enum StorageTaskResultTypes
    {
        /// <summary>
        /// Success is zero, so a default value reads as success.
        /// </summary>
        Success,
        Failure,
    }
}
