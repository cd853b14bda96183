/*
 * Signs a user in with Google Sign-In on Android and returns the server auth code inside a
 * CloudOperationResult. InitializeSystemProvider must run first: it stores the analytics system
 * and then builds the sign-in client, and until then the client is null and login returns a
 * failure. Login starts the sign-in intent with request code 9003 and awaits a listener tied to
 * the activity callbacks. It then maps a cancel, a null sign-in result or an exception to a failed
 * result. Every result is tagged CacheLocation.Web.
 */
using System.Threading.Tasks;
using CaldaTra.AndroidImplementation;
using CaldaTra.AndroidImplementation.Android;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Engine.Systems;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.App;
using Result = Android.App.Result;

namespace CaldaTra.Extended.Cloud.Android
{
    public class AndroidNativePlatformCloudAuthenticationSystem : INativePlatformGoogleCloudAuthenticationSystem
    {
        /// <summary>
        /// The same value is passed both as the server auth code client and as the ID token client.
        /// </summary>
        private string clientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com";

        private ISystemProvider systemProvider;
        private IAnalyticsSystem analytics;

        private Activity activity;
        private IAndroidActivityCallbacks activityCallbacks;

        private GoogleSignInClient mSignInClient;

        public AndroidNativePlatformCloudAuthenticationSystem(Activity activity, IAndroidActivityCallbacks activityCallbacks)
        {
            this.activity = activity;
            this.activityCallbacks = activityCallbacks;
        }

        /// <summary>
        /// Any failure here is logged, not thrown, so mSignInClient stays null and callers only
        /// find out when login reports a null client. It writes through this.analytics, so it must
        /// run after that field is set.
        /// </summary>
        private void ConstructAPIClient()
        {
            try
            {
                var gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
               .RequestServerAuthCode(this.clientId)
               .RequestIdToken(this.clientId)
               .Build();

                if(gso == null)
                {
                    this.analytics.CrashLog("Failed to construct GSO for google sign in client");
                    return;
                }

                this.mSignInClient = GoogleSignIn.GetClient(this.activity, gso);
            }
            catch(System.Exception ex)
            {
                var message = $"Failed to construct google sign in client";
                this.analytics.CrashLog(message);
                this.analytics.CrashRecordException(ex);
            }
        }

        public void InitializeSystemProvider(ISystemProvider provider)
        {
            // Analytics has to be set before ConstructAPIClient, since that method logs through it
            // on every failure path.
            this.systemProvider = provider;
            this.analytics = this.systemProvider.GetSystem<IAnalyticsSystem>();

            ConstructAPIClient();
        }

        public async Task<CloudOperationResult<NativeGoogleSigninResult>> PerformNativeGoogleLoginForServiceIdToken()
        {
            try
            {
                if(this.mSignInClient == null)
                {
                    var FailureError = "Can't perform native google login because sign in client is null";
                    this.analytics.CrashLog(FailureError);
                    return new CloudOperationResult<NativeGoogleSigninResult>(null, CacheLocation.Web, false, FailureError);
                }

                Intent signInIntent = this.mSignInClient.SignInIntent;

                this.analytics.CrashLog("Google signin intent is " + (signInIntent == null ? "NULL!" : signInIntent.ToString()));

                // The listener is set up for request code 9003 before StartActivityForResult is
                // called, so it is in place before the sign-in activity starts.
                var listener = new AndroidActivityResultListener(activity, this.activityCallbacks, 9003, this.systemProvider);

                activity.StartActivityForResult(signInIntent, 9003);

                var intentResult = await listener.Task;

                // Only Canceled is treated as a user cancel here; any other result code goes on to
                // parsing of the returned intent.
                if (intentResult.ResultCode == Result.Canceled)
                {
                    this.analytics.CrashLog("User cancelled Google sign in");
                    return new CloudOperationResult<NativeGoogleSigninResult>(null, CacheLocation.Web, false, "User Cancelled");
                }

                var signInResult = global::Android.Gms.Auth.Api.Auth.GoogleSignInApi.GetSignInResultFromIntent(intentResult.ReturnedIntent);
                if (signInResult == null)
                {
                    this.analytics.CrashLog("Google sign in intent result was cancelled! OH NO!");

                    return new CloudOperationResult<NativeGoogleSigninResult>(null, CacheLocation.Web, false, "SignInResult returned null");
                }

                // A success carries only the account's server auth code, not the ID token, and has
                // an empty message.
                return new CloudOperationResult<NativeGoogleSigninResult>(new NativeGoogleSigninResult(signInResult.SignInAccount.ServerAuthCode), CacheLocation.Web, true, "");
            }
            catch (System.Exception ex)
            {
                this.systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordException(ex);

                return new CloudOperationResult<NativeGoogleSigninResult>(null, CacheLocation.Web, false, "Native google signin failed with error " + ex.ToString());
            }
        }

        /// <summary>
        /// Always returns false, whatever sign-in has taken place.
        /// </summary>
        public bool LoginIsValid()
        {
            return false;
        }
    }
}
