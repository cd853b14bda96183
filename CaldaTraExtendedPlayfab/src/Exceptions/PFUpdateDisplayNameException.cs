using System;

namespace CaldaTra.Extended.Playfab
{
    /// <summary>
    /// Reports a PlayFab failure while updating the display name. It is only
    /// recorded in the crash reports, never thrown.
    /// </summary>
    public class PFUpdateDisplayNameException : Exception
    {
        public PFUpdateDisplayNameException(string message)
            : base(message)
        {
        }
    }
}
