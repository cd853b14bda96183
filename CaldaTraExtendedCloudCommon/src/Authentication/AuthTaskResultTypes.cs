namespace CaldaTra.Extended.Cloud.Common.Authentication
{
    /// <summary>
    /// Different types of results from an arbitrary login request
    /// </summary>
    public enum AuthTaskResultTypes
    {
        /// <summary>
        /// Success is zero, so a default value reads as success.
        /// </summary>
        Success,
        Failure,
    }
}
