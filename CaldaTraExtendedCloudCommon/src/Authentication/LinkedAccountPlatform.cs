namespace CaldaTra.Extended.Cloud.Common.Authentication
{
    /// <summary>
    /// Where the current login is linked to, eg, Facebook, Twitter, Google, etc.
    /// On Google Play, almost all of the time, you'll be logging in with <see cref="LinkedAccountPlatform.AndroidDeviceId"/>,
    /// so anonymous accounts can really become Anonymous accounts for a very longer period of time...
    /// </summary>
    public enum LinkedAccountPlatform
    {
        /// <summary>
        /// Device-ID logins stay anonymous until the account is linked to another platform.
        /// </summary>
        AndroidDeviceId,
        GooglePlay,
        CustomId,
        /// <summary>
        /// None is last, not zero, so a default value means AndroidDeviceId.
        /// </summary>
        None,

        // The same platforms under the names the PlayFab service reads.
        Android = AndroidDeviceId,
        Google = GooglePlay,
        Custom = CustomId,
    }
}
