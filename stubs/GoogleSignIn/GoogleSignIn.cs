// Stand-in for Google Sign-In (Android.Gms.Auth.Api, Android.Gms.Auth.Api.SignIn), written from
// the app's caller in CaldaTraExtendedCloudAndroid (AndroidNativePlatformCloudAuthenticationSystem).
// Plain sign-in of the local player: the sign-in intent, started for a result, comes back through
// OnActivityResult with Result.Ok and the local account (the user logged in on this machine). When
// the options asked for a server auth code the account carries one that names that local account,
// "local-google-account:<user name>", the same on every sign-in.
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;

namespace Android.Gms.Auth.Api.SignIn
{
    public class GoogleSignInOptions
    {
        private GoogleSignInOptions(string serverAuthCodeClientId, string idTokenClientId)
        {
            ServerAuthCodeClientId = serverAuthCodeClientId;
            IdTokenClientId = idTokenClientId;
        }

        /// <summary>Sign-in with the account's id and basic profile only.</summary>
        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions(null, null);

        /// <summary>Server client id a server auth code was asked for; null if none was.</summary>
        internal string ServerAuthCodeClientId { get; }

        internal string IdTokenClientId { get; }

        public class Builder
        {
            private string serverAuthCodeClientId;
            private string idTokenClientId;

            public Builder(GoogleSignInOptions options)
            {
                if (options == null)
                {
                    throw new ArgumentNullException(nameof(options));
                }
                serverAuthCodeClientId = options.ServerAuthCodeClientId;
                idTokenClientId = options.IdTokenClientId;
            }

            public Builder RequestServerAuthCode(string serverClientId)
            {
                if (string.IsNullOrEmpty(serverClientId))
                {
                    throw new ArgumentException("A server client id is needed", nameof(serverClientId));
                }
                serverAuthCodeClientId = serverClientId;
                return this;
            }

            public Builder RequestIdToken(string serverClientId)
            {
                if (string.IsNullOrEmpty(serverClientId))
                {
                    throw new ArgumentException("A server client id is needed", nameof(serverClientId));
                }
                idTokenClientId = serverClientId;
                return this;
            }

            public GoogleSignInOptions Build()
            {
                return new GoogleSignInOptions(serverAuthCodeClientId, idTokenClientId);
            }
        }
    }

    public static class GoogleSignIn
    {
        /// <summary>Action of the sign-in intent; the stand-in device hands it to this file to answer.</summary>
        internal const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";

        private static readonly object gate = new object();
        private static readonly ConditionalWeakTable<Intent, GoogleSignInOptions> signInIntents = new ConditionalWeakTable<Intent, GoogleSignInOptions>();
        private static readonly ConditionalWeakTable<Intent, GoogleSignInAccount> resultIntents = new ConditionalWeakTable<Intent, GoogleSignInAccount>();
        private static bool answering;

        public static GoogleSignInClient GetClient(Activity activity, GoogleSignInOptions options)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            lock (gate)
            {
                if (!answering)
                {
                    AndroidStandIn.Device.SetActivityAnswer(SignInAction, SignInActivity);
                    answering = true;
                }
            }
            return new GoogleSignInClient(options);
        }

        internal static Intent NewSignInIntent(GoogleSignInOptions options)
        {
            Intent intent = new Intent(SignInAction);
            signInIntents.AddOrUpdate(intent, options);
            return intent;
        }

        /// <summary>
        /// Plays the sign-in activity: the local player is signed in and the account returns in
        /// the result intent.
        /// </summary>
        private static (Result, Intent) SignInActivity(Intent sent)
        {
            if (sent == null || !signInIntents.TryGetValue(sent, out GoogleSignInOptions options))
            {
                options = GoogleSignInOptions.DefaultSignIn;
            }
            string userName = System.Environment.UserName;
            if (string.IsNullOrEmpty(userName))
            {
                userName = "player";
            }
            string serverAuthCode = options.ServerAuthCodeClientId == null ? null : "local-google-account:" + userName;
            GoogleSignInAccount account = new GoogleSignInAccount(serverAuthCode);

            Intent data = new Intent((string)null);
            resultIntents.AddOrUpdate(data, account);
            return (Result.Ok, data);
        }

        /// <summary>The account a sign-in result intent carries; null for any other intent.</summary>
        internal static GoogleSignInAccount AccountIn(Intent data)
        {
            return data != null && resultIntents.TryGetValue(data, out GoogleSignInAccount account) ? account : null;
        }
    }

    public class GoogleSignInClient
    {
        private readonly GoogleSignInOptions options;

        internal GoogleSignInClient(GoogleSignInOptions options)
        {
            this.options = options;
        }

        /// <summary>A new intent that starts the sign-in activity when started for a result.</summary>
        public Intent SignInIntent
        {
            get { return GoogleSignIn.NewSignInIntent(options); }
        }
    }

    public class GoogleSignInAccount
    {
        internal GoogleSignInAccount(string serverAuthCode)
        {
            ServerAuthCode = serverAuthCode;
        }

        /// <summary>Code the game's server trades for the player's Google identity; null unless the options asked for it.</summary>
        public string ServerAuthCode { get; }
    }

    public class GoogleSignInResult
    {
        internal GoogleSignInResult(GoogleSignInAccount signInAccount)
        {
            SignInAccount = signInAccount;
        }

        /// <summary>The signed-in account; null when the intent held no sign-in.</summary>
        public GoogleSignInAccount SignInAccount { get; }
    }

    public interface IGoogleSignInApi
    {
        GoogleSignInResult GetSignInResultFromIntent(Intent data);
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static Android.Gms.Auth.Api.SignIn.IGoogleSignInApi GoogleSignInApi { get; } = new SignInApi();

        private class SignInApi : Android.Gms.Auth.Api.SignIn.IGoogleSignInApi
        {
            /// <summary>Null for a null intent; otherwise a result whose account is null if the intent held none.</summary>
            public Android.Gms.Auth.Api.SignIn.GoogleSignInResult GetSignInResultFromIntent(Intent data)
            {
                if (data == null)
                {
                    return null;
                }
                return new Android.Gms.Auth.Api.SignIn.GoogleSignInResult(Android.Gms.Auth.Api.SignIn.GoogleSignIn.AccountIn(data));
            }
        }
    }
}
