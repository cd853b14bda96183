/*
 * Exception type offering the usual three constructors, each forwarding its message and optional
 * inner exception unchanged to the System.Exception base.
 */
using System;

namespace CaldaTra.Extended.AdMob.Exceptions
{
    public class AdmobViewRewardedException : Exception
    {
        public AdmobViewRewardedException() : base()
        {
            
        }
        public AdmobViewRewardedException(string message) : base(message)
        {
            
        }
        public AdmobViewRewardedException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
