namespace CaldaTra.Extended.Cloud.Common
{
    /// <summary>
    /// Specific to native V-Login features, this tells the service when to prompt login
    /// </summary>
    public enum LoginBehavior
    {
        /// <summary>
        /// Ordered from most to least eager to prompt the user for login.
        /// </summary>
        RefreshLoginAlways,
        RefreshLoginIfFailed,
        RefreshLoginIfNoLogin,
        RefreshLoginNever,

        // The same behaviours under the names the PlayFab service reads.
        RefreshAlways = RefreshLoginAlways,
        AlwaysLogin = RefreshLoginAlways,
        RefreshIfFailed = RefreshLoginIfFailed,
        RefreshIfNoLogin = RefreshLoginIfNoLogin,
        OnlyLoginIfNotLoggedIn = RefreshLoginIfNoLogin,
        RefreshForced = RefreshLoginNever,

        // The app's screens' names: all of them want a user, logging in only when none is.
        Standard = RefreshLoginIfNoLogin,
        RequireLoggedIn = RefreshLoginIfNoLogin,
        RequireLogin = RefreshLoginIfNoLogin,
        PromptForLoginIfUserNotSignedIn = RefreshLoginIfNoLogin,
        LoginLastUser = RefreshLoginIfNoLogin,
        LoginGuest = RefreshLoginIfNoLogin,
        RequestAnySavedOrAnonymousLogin = RefreshLoginIfNoLogin,
        OnlyIfExplicitlyNecessary = RefreshLoginIfFailed,
    }
}
