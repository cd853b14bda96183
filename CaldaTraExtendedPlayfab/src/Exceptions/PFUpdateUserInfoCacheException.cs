using System;

namespace CaldaTra.Extended.Playfab
{
    /// <summary>
    /// Reports a PlayFab failure while refreshing the cached user info, or a failed login. It is only
    /// recorded in the crash reports, never thrown.
    /// </summary>
    public class PFUpdateUserInfoCacheException : Exception
    {
        public PFUpdateUserInfoCacheException(string message)
            : base(message)
        {
        }
    }
}
