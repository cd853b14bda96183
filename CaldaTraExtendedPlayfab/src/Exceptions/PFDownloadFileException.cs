using System;

namespace CaldaTra.Extended.Playfab
{
    /// <summary>
    /// Reports a PlayFab failure while getting the download URL of a stored file. It is only
    /// recorded in the crash reports, never thrown.
    /// </summary>
    public class PFDownloadFileException : Exception
    {
        public PFDownloadFileException(string message)
            : base(message)
        {
        }
    }
}
