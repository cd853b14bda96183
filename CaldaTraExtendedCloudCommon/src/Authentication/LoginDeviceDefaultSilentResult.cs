/*
 * Event data for a default silent device login: the failure exception, the device id and a result
 * type. Exception and device id are fixed at construction; ResultType has a public setter and can
 * change later.
 */
using System;

namespace CaldaTra.Extended.Cloud.Common.Authentication
{
    public class LoginDeviceDefaultSilentResult : EventArgs
    {
        public Exception FailureException { get; private set; }
        public string DeviceId { get; private set; }
        public AuthTaskResultTypes ResultType { get; set; }

        public LoginDeviceDefaultSilentResult(Exception failureException, string deviceId, AuthTaskResultTypes resultType)
        {
            FailureException = failureException;
            DeviceId = deviceId;
            ResultType = resultType;
        }
    }
}
