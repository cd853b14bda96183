/*
 * Event data for an email and password login: the failure exception, the email and a result type.
 * Exception and email are fixed at construction; ResultType has a public setter and can change
 * later.
 */
using System;

namespace CaldaTra.Extended.Cloud.Common.Authentication
{
    public class LoginUserEmailPasswordResult : EventArgs
    {
        public Exception FailureException { get; private set; }
        public string Email { get; private set; }
        public AuthTaskResultTypes ResultType { get; set; }

        public LoginUserEmailPasswordResult(Exception failureException, string email, AuthTaskResultTypes resultType)
        {
            FailureException = failureException;
            Email = email;
            ResultType = resultType;
        }
    }
}
