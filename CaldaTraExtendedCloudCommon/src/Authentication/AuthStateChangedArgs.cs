/*
 * Event data giving the current user after an authentication state change; it is set only by the
 * constructor.
 */
using System;

namespace CaldaTra.Extended.Cloud.Common.Authentication
{
    public class AuthStateChangedArgs : EventArgs
    {
        public UserInfo CurrentUser { get; private set; }

        public AuthStateChangedArgs(UserInfo currentUser)
        {
            CurrentUser = currentUser;
        }
    }
}
