/*
 * Event data for creating a user from an email and password: the failure exception, the email and
 * a result type. Exception and email are fixed at construction; only ResultType can be changed
 * later.
 */
using System;

namespace CaldaTra.Extended.Cloud.Common.Authentication
{
    public class CreateUserFromEmailPasswordResult : EventArgs
    {
        public Exception FailureException { get; private set; }
        public string Email { get; private set; }
        public AuthTaskResultTypes ResultType { get; set; }

        public CreateUserFromEmailPasswordResult(Exception failureException, string email, AuthTaskResultTypes resultType)
        {
            FailureException = failureException;
            Email = email;
            ResultType = resultType;
        }
    }
}
