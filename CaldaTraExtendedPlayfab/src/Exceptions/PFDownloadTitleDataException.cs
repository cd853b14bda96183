using System;

namespace CaldaTra.Extended.Playfab
{
    /// <summary>
    /// Reports a PlayFab failure while downloading the title data. It is only
    /// recorded in the crash reports, never thrown.
    /// </summary>
    public class PFDownloadTitleDataException : Exception
    {
        public PFDownloadTitleDataException(string message)
            : base(message)
        {
        }
    }
}
