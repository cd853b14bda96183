using System;

namespace CaldaTra.Extended.Playfab
{
    /// <summary>
    /// Reports a PlayFab failure while updating the avatar URL. It is only
    /// recorded in the crash reports, never thrown.
    /// </summary>
    public class PFUpdateUserIconURLException : Exception
    {
        public PFUpdateUserIconURLException(string message)
            : base(message)
        {
        }
    }
}
