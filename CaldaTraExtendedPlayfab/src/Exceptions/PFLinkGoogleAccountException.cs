using System;

namespace CaldaTra.Extended.Playfab
{
    /// <summary>
    /// Reports a PlayFab failure while linking the Google account to the PlayFab player. It is only
    /// recorded in the crash reports, never thrown.
    /// </summary>
    public class PFLinkGoogleAccountException : Exception
    {
        public PFLinkGoogleAccountException(string message)
            : base(message)
        {
        }
    }
}
