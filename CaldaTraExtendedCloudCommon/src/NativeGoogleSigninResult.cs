namespace CaldaTra.Extended.Cloud.Common
{
    /// <summary>
    /// Outcome of a native Google sign-in: the server auth code the cloud service
    /// exchanges for the player's Google identity.
    /// </summary>
    public class NativeGoogleSigninResult
    {
        public string ServerToken { get; private set; }

        public NativeGoogleSigninResult(string serverToken)
        {
            ServerToken = serverToken;
        }
    }
}
