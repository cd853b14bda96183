namespace CaldaTra.Extended.Cloud.Common.Authentication
{
    /// <summary>
    /// Failed is zero, so an unset result reads as failure.
    /// </summary>
    public enum LinkAccountResultType {
        Failed,
        Success,
        /// <summary>
        /// Neither success nor failure; the flow must ask the user before it can finish.
        /// </summary>
        RequiresUserInput,
        DeviceAlreadyLinked,

        // The same outcomes under the names the PlayFab service reads.
        None = Failed,
        Link = Success,
        OutdatedPlayfabId = DeviceAlreadyLinked,
    }
}
