/*
 * Exception type with the standard empty, message, and message-plus-inner constructors, each
 * passing its arguments straight to System.Exception.
 */
using System;

namespace CaldaTra.Extended.AdMob.Exceptions
{
    public class AdmobRequestRewardedException : Exception
    {
        public AdmobRequestRewardedException() : base()
        {

        }
        public AdmobRequestRewardedException(string message) : base(message)
        {

        }
        public AdmobRequestRewardedException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
