/*
 * Signs the player in to PlayFab silently with a device identifier: the Android device ID on
 * Android, or a custom ID on Windows. It caches the result of the latest attempt together with the
 * PlayFab session context. Later calls either reuse that cached result or log in again, depending
 * on the LoginBehavior passed in. Display name and avatar URL updates send requests using the
 * cached context and then patch the cached user in place. Google linking signs in natively to get
 * a server auth code, then links Google to the device account or moves the device ID onto the
 * Google account. A single-slot SemaphoreSlim serializes these flows: each entry point takes it
 * once and calls private helpers with doLock false, because SemaphoreSlim is not reentrant.
 * Initialize must run before any login path, since those paths write to analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PlayFab;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.Authentication;
using PlayFab.ClientModels;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets.Complex;
using CaldaTra.Engine;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using System.Threading;

namespace CaldaTra.Extended.Playfab
{
    /// <summary>
    /// The cached login state is mostRecentLoginAttempt, AuthContext, PlayfabId and
    /// IsAuthenticated. It is written only by UpdateCachedLogin, while the user object inside the
    /// cached result is mutated in place by the update and link methods.
    /// </summary>
    public class PlayfabAuthentication : ICloudAuthentication
    {
        /// <summary>
        /// Set only on a successful login. A later failed attempt leaves the previous id here.
        /// </summary>
        public string PlayfabId { get; private set; }

        /// <summary>
        /// Mirrors the isAuthenticated flag of the most recent attempt, so it is false after a
        /// failure and on a test device.
        /// </summary>
        public bool IsAuthenticated { get; private set; }

        /// <summary>
        /// Sent on every login request, and also written into the PlayFab SDK's global settings in
        /// the constructor.
        /// </summary>
        private string titleId;
        /// <summary>
        /// Chooses the device login API in LoginWithDeviceDefaultSilentAsync. Values other than
        /// Android and Windows reach the default branch there and end as a failed login.
        /// </summary>
        private AuthPlatform authPlatform;

        /// <summary>
        /// Session ticket, PlayFab id and entity token from the last successful login. Every
        /// per-user request in this class sends it.
        /// </summary>
        public PlayFabAuthenticationContext AuthContext { get; private set; }

        /// <summary>
        /// Supplies the unique device identifier, device model, OS string and the test-device check
        /// used during login and linking.
        /// </summary>
        private Platform.IFileSystemAccessor fileSystem;
        /// <summary>
        /// Null until the first login attempt. RefreshIfNoLogin and RefreshIfFailed test it for
        /// null to decide whether to log in.
        /// </summary>
        private CloudLoginResult mostRecentLoginAttempt;
        /// <summary>
        /// Assigned in Initialize. It is used for critical messages in the linking and refresh
        /// paths.
        /// </summary>
        private ILogSystem log;
        
        /// <summary>
        /// We use this lock object to prevent multiple threads from logging in at once which is terribly
        /// We also use this even when async so that we can await for the login to finish before trying to log in again
        /// </summary>
        private SemaphoreSlim lockLoginObject;
        /// <summary>
        /// Kept from Initialize. Analytics and log are pulled from it at that time.
        /// </summary>
        private ISystemProvider systemProvider;
        /// <summary>
        /// Used on almost every path, including the first lines of GetCurrentUserWithLock, so
        /// calling any login method before Initialize dereferences null.
        /// </summary>
        private IAnalyticsSystem analytics;
        /// <summary>
        /// TryToLinkDeviceToRecoverableAccount reads the Google entry and casts it to the
        /// Google-specific interface. A missing key or a failed cast throws, and that method's
        /// outer catch turns the exception into a None result.
        /// </summary>
        private Dictionary<NativeAuthPlatforms, INativePlatformAuthenticationBase> nativeAuthPlatforms;

        /// <summary>
        /// Platform the device login should use.
        /// </summary>
        public enum AuthPlatform
        {
            Android,
            iOS,
            Windows,
            /// <summary>
            /// Shares Android's underlying value, so the Android switch cases and comparisons also
            /// match it.
            /// </summary>
            LoginWithGooglePlayGamesServices = Android,
        }

        /// <summary>
        /// Stores its arguments and creates the login semaphore. It performs no network calls, and
        /// analytics and log stay null until Initialize.
        /// </summary>
        public PlayfabAuthentication(string titleId, AuthPlatform authPlatform, Dictionary<NativeAuthPlatforms, INativePlatformAuthenticationBase> nativeAuthPlatforms, Platform.IFileSystemAccessor fileSystem)
        {
            this.titleId = titleId;
            this.authPlatform = authPlatform;
            this.fileSystem = fileSystem;

            // This is process-wide SDK state, so every PlayFabClientAPI call in the process
            // targets this title, not just the calls made here.
            PlayFabSettings.staticSettings.TitleId = titleId;

            // An initial count of 1 lets one holder at a time into the login and update flows.
            this.lockLoginObject = new SemaphoreSlim(1);
            this.nativeAuthPlatforms = nativeAuthPlatforms;
        }

        /// <summary>
        /// Resolves the analytics and log systems from the provider. It must run before any method
        /// that logs or logs in.
        /// </summary>
        public void Initialize(ICloudServiceSystem cloudService, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.analytics = systemProvider.GetSystem<IAnalyticsSystem>();

            this.log = systemProvider.GetSystem<ILogSystem>();
        }

        /// <summary>
        /// Builds a new list on each call. On Android it holds Google only; on every other platform
        /// it is empty.
        /// </summary>
        public List<NativeAuthPlatforms> DeviceSupportedAuthPlatforms()
        {
            var r = new List<NativeAuthPlatforms>();

            if (this.authPlatform == AuthPlatform.Android)
            {
                r.Add(NativeAuthPlatforms.Google);
            }

            return r;
        }

        /// <inheritdoc />
        public async Task<CloudLoginResult> GetCurrentUser(LoginBehavior loginBehavior = LoginBehavior.RefreshIfFailed, ITaskReportingContext reporting = null)
        {
            // Takes the login lock for the duration of the cached-or-refresh decision.
            return await this.GetCurrentUserWithLock(true, loginBehavior, reporting);
        }

        /// <summary>
        /// Returns a login result according to loginBehavior, logging in again only where that
        /// behavior asks for it. Callers that already hold lockLoginObject must pass doLock false,
        /// or the second WaitAsync would wait forever on the single slot.
        /// </summary>
        private async Task<CloudLoginResult> GetCurrentUserWithLock(bool doLock, LoginBehavior loginBehavior, ITaskReportingContext reporting)
        {
            if (doLock)
            {
                await this.lockLoginObject.WaitAsync();
            }

            // Stays null for any LoginBehavior value that no case below handles.
            CloudLoginResult r = null;
            
            switch (loginBehavior)
            {
                // Returns the cache as-is with no network call. Before any attempt this returns
                // null, which is why the update methods check for null.
                case LoginBehavior.RefreshForced:
                    //don't do anything, just break at the end
                    r = this.mostRecentLoginAttempt;
                    break;
                // Logs in only when no attempt exists at all. A cached failure is returned
                // unchanged.
                case LoginBehavior.RefreshIfNoLogin:
                    //check if we have any login attempt, if we don't have any, force a login
                    if (this.mostRecentLoginAttempt == null)
                    {
                        this.analytics.CrashLog("RefreshLoginIfNoLogin was called, no memory cached so device silent is happening");
                        r = await this.LoginWithDeviceDefaultSilentAsync(false, reporting);
                    }
                    else
                    {
                        r = this.mostRecentLoginAttempt;
                    }
                    break;
                // Example: if the last attempt failed on the network, WasSuccess is false, so a
                // fresh device login runs. If it succeeded, the same cached object is returned.
                case LoginBehavior.RefreshIfFailed:
                    if (this.mostRecentLoginAttempt == null || this.mostRecentLoginAttempt.WasSuccess == false)
                    {
                        this.analytics.CrashLog("RefreshLoginIfFailed was called, retrying because failed or null");
                        r = await this.LoginWithDeviceDefaultSilentAsync(false, reporting);
                    }
                    else
                    {
                        r = this.mostRecentLoginAttempt;
                    }
                    break;
                // Always performs a new device login, which replaces the cache and AuthContext.
                case LoginBehavior.RefreshAlways:
                    this.analytics.CrashLog("RefreshLoginAlways was called with force login");
                    r = await this.LoginWithDeviceDefaultSilentAsync(false, reporting);
                    break;
            }


            // Releases only the lock this call took itself.
            if (doLock)
            {
                this.lockLoginObject.Release();
            }

            return r;
        }

        /// <summary>
        /// Makes a login request that is fully async and can send updates via a reporter
        /// </summary>
        public async Task<CloudLoginResult> LoginWithDeviceDefaultSilentAsync(ITaskReportingContext reporting = null)
        {
            // Passes doLock true, so this public overload serializes with the other flows.
            // Overload resolution picks the private bool overload here.
            return await this.LoginWithDeviceDefaultSilentAsync(true, reporting);
        }

        /// <summary>
        /// Updates the username for the logged in user
        /// </summary>
        /// <param name="proposedName"> the username to set</param>
        public async Task<CloudOperationResult<string>> UpdateUserDisplayName(string proposedName, LoginBehavior loginBehavior = LoginBehavior.RefreshIfFailed, ITaskReportingContext reporting = null)
        {
            // The lock is held across both the login check and the PlayFab call, and every return
            // path below releases it first.
            await this.lockLoginObject.WaitAsync();

            // Passes doLock false because the lock was taken above.
            var lastResponse = await this.GetCurrentUserWithLock(false, loginBehavior, reporting);
            // A null result is only possible with RefreshForced before any login attempt.
            if (lastResponse == null || lastResponse.WasSuccess == false)
            {
                string message = "Can't update user display name since login failed with " + (lastResponse == null ? "no cached login" : lastResponse.Error);
                this.analytics.CrashLog(message);
                this.lockLoginObject.Release();
                return new CloudOperationResult<string>(string.Empty, CacheLocation.Error, false, message);
            }

            // Uses the context of the last successful login, not anything carried in lastResponse.
            var updateRequest = new UpdateUserTitleDisplayNameRequest()
            {
                DisplayName = proposedName,
                AuthenticationContext = this.AuthContext
            };

            PlayFabResult<UpdateUserTitleDisplayNameResult> returnResult = null;

            try
            {
                // Exceptions from the call are caught here, while server-side errors come back in
                // returnResult.Error and are handled below.
                returnResult = await PlayFabClientAPI.UpdateUserTitleDisplayNameAsync(updateRequest);
            }
            catch (Exception e)
            {
                string m = string.Format("Failed to update display name due to exception {0}", e);
                this.analytics.CrashLog(m);
                this.analytics.CrashRecordException(e);
                this.lockLoginObject.Release();
                // On failure the value returned is the display name still held in the cache.
                return new CloudOperationResult<string>(lastResponse.User.DisplayName, CacheLocation.Error, false, m);
            }
            
            if (returnResult.Error != null)
            {
                string m = "Failed to update display name with error " + returnResult.Error.GetFormattedErrorMessage();
                this.analytics.CrashLog(m);
                this.analytics.CrashRecordUnthrownException(new PFUpdateDisplayNameException(m));

                this.lockLoginObject.Release();
                
                return new CloudOperationResult<string>(lastResponse.User.DisplayName, CacheLocation.Error, false, m);
            }

            // Uses the name echoed back by the server. An empty value falls back to the uid with
            // hasName false, the same rule ConstructUserFromResult applies.
            string displayName = returnResult.Result.DisplayName;
            bool hasName = true;
            if (string.IsNullOrEmpty(displayName))
            {
                //name is empty so playfab has no name set
                displayName = lastResponse.User.Uid;
                hasName = false;
            }

            // lastResponse is the object stored in mostRecentLoginAttempt, so this updates the
            // cached user seen by later GetCurrentUser calls.
            lastResponse.User.UpdateDisplayName(displayName, hasName);
            
            this.lockLoginObject.Release();
            return new CloudOperationResult<string>(displayName, CacheLocation.Error, true, "");
        }

        /// <summary>
        /// Follows the same lock, login-check and request pattern as UpdateUserDisplayName, but
        /// sets the avatar URL instead.
        /// </summary>
        public async Task<CloudOperationResult<string>> UpdateUserIconUrl(string iconUrl, LoginBehavior loginBehavior = LoginBehavior.RefreshIfFailed, ITaskReportingContext reporting = null)
        {
            await this.lockLoginObject.WaitAsync();

            var lastResponse = await this.GetCurrentUserWithLock(false, loginBehavior, reporting);
            if (lastResponse == null || lastResponse.WasSuccess == false)
            {
                string message = "Can't update user icon url since login failed with " + (lastResponse == null ? "no cached login" : lastResponse.Error);
                this.analytics.CrashLog(message);
                this.lockLoginObject.Release();
                return new CloudOperationResult<string>(string.Empty, CacheLocation.Error, false, message);
            }

            var updateRequest = new UpdateAvatarUrlRequest()
            {
                ImageUrl = iconUrl,
                AuthenticationContext = this.AuthContext
            };

            PlayFabResult<EmptyResponse> returnResult = null;

            try
            {
                returnResult = await PlayFabClientAPI.UpdateAvatarUrlAsync(updateRequest);
            }
            catch (Exception e)
            {
                string m = string.Format("Failed to update icon url due to exception {0}", e);
                this.analytics.CrashLog(m);
                this.analytics.CrashRecordException(e);
                this.lockLoginObject.Release();
                return new CloudOperationResult<string>(lastResponse.User.IconUrl, CacheLocation.Error, false, m);
            }

            if (returnResult.Error != null)
            {
                string m = "Failed to update icon url with error " + returnResult.Error.GetFormattedErrorMessage();
                this.analytics.CrashLog(m);
                this.analytics.CrashRecordUnthrownException(new PFUpdateUserIconURLException(m));

                this.lockLoginObject.Release();

                return new CloudOperationResult<string>(lastResponse.User.IconUrl, CacheLocation.Error, false, m);
            }

            // The response carries no data, so the cache stores the URL that was requested.
            lastResponse.User.UpdateIconUrl(iconUrl);

            this.lockLoginObject.Release();
            return new CloudOperationResult<string>(iconUrl, CacheLocation.Error, true, "");
        }

        /// <summary>
        /// Tries to make the Google account the recoverable owner of this device's progress. It
        /// returns None with a message on any failure, Link when a link succeeded, and
        /// OutdatedPlayfabId when the Google account already lists this device's Android id. The
        /// lock is taken before the try block, and every return inside it, as well as the outer
        /// catch, releases it exactly once.
        /// </summary>
        public async Task<LinkAccountResult> TryToLinkDeviceToRecoverableAccount(NativeAuthPlatforms authPlatform, ITaskReportingContext reporting = null)
        {
            CloudLoginResult loginResult;

            //our ultimate goal is to be able to login as the user with google native authentication
            //that will effectively make it the current logged in user, where any guest purchaes get cashed automatically

            //this lock is to prevent anything that would read the team state there
            await this.lockLoginObject.WaitAsync();

            // The outer catch handles anything not caught by the inner handlers, such as a missing
            // Google entry in nativeAuthPlatforms.
            try
            {
                //first we need to login to playfab using our android device
                loginResult = await this.GetCurrentUserWithLock(false, LoginBehavior.RefreshIfFailed, reporting);
                if (loginResult.WasSuccess == false)
                {
                    string m = "Link device with google failed due to failure to playfab login, error message was " + loginResult.Error;
                    this.log.LogCritical(m);
                    this.analytics.CrashLog(m);
                    this.analytics.CrashRecordException(new PFLinkGoogleAccountException("Failed to link recoverable due to failure to playfab login"));
                    this.lockLoginObject.Release();
                    return new LinkAccountResult(LinkAccountResultType.None, m);
                }

                /* For account linking, we could have multiple situations
                 * Before we talk about those, we first try to login with google.
                 * - We try this first because we prefer to not link the device in the case that we already have an active equivalent device profile (same username)
                 * - Just because we currently have our google acccount attached to this playfab id doesn't guarentee that we have the most recent one, hence try first
                 *  Linking process
                 * 1) Device as its own profile in the account, while the user has a Google profile, in which case we want to discard the device level profile INTO! the google account
                 * 2) Google account has some progression but current device profile also has some progression 
                 * 3) Google account doesn't have a profile, but does have a device associated with it.
                 * 4) Exception: Device Profile Has Received Outside Revenue : Google Account Has Received Outside Revenue 
                 */

                var nativeAndroid = (INativePlatformGoogleCloudAuthenticationSystem)this.nativeAuthPlatforms[NativeAuthPlatforms.Google];

                // loginResult.User is non-null here because a successful device login always
                // builds a user.
                this.analytics.CrashLog("Attempting native google login for playfab user " + loginResult.User.Uid);

                // The native Google sign-in supplies the server auth code that PlayFab exchanges
                // for the Google identity.
                var serverAuthCodeResult = (await nativeAndroid.PerformNativeGoogleLoginForServiceIdToken());
                if (!serverAuthCodeResult.WasSuccess)
                {
                    string m = "Failed to do native google auth with error " + serverAuthCodeResult.ErrorMessage;
                    this.analytics.CrashLog(m);
                    this.analytics.CrashRecordUnthrownException(new PFLinkGoogleAccountException("Failed to perform native google login"));
                    this.lockLoginObject.Release();

                    return new LinkAccountResult(LinkAccountResultType.None, m);
                }

                string token = serverAuthCodeResult.Result.ServerToken;

                var settings = new GetPlayerCombinedInfoRequestParams()
                {
                    GetPlayerProfile = true,
                    GetTitleData = true,
                    GetUserAccountInfo = true,
                    GetUserVirtualCurrency = true
                };

                // CreateAccount is false, so a Google id with no PlayFab account returns
                // AccountNotFound instead of creating a new account. The branch below relies on
                // that error.
                var loginRequest = new LoginWithGoogleAccountRequest()
                {
                    CreateAccount = false,
                    TitleId = this.titleId,
                    ServerAuthCode = token,
                    InfoRequestParameters = settings
                };

                PlayFabResult<LoginResult> loginGoogleRequest = null;
                try
                {
                    loginGoogleRequest = await PlayFabClientAPI.LoginWithGoogleAccountAsync(loginRequest);
                }
                catch (Exception e)
                {
                    string m = "Failed attempting to link google when logging in to google, exception was " + e.ToString();
                    this.analytics.CrashLog("Failed to link google account when logging in to google");
                    this.analytics.CrashRecordException(e);
                    this.lockLoginObject.Release();
                    return new LinkAccountResult(LinkAccountResultType.None, m);
                }

                // Set only when the Google id has no PlayFab account yet.
                bool needNativeLink = false;
                if (loginGoogleRequest.Error != null)
                {
                    // AccountNotFound selects the simple link path. Every other PlayFab error ends
                    // the method with None.
                    if (loginGoogleRequest.Error.Error == PlayFabErrorCode.AccountNotFound)
                    {
                        //no playfab account uses this google login yet, so link it to the current one
                        needNativeLink = true;
                    }
                    else
                    {
                        string m = "Failed to link account when loging in as Google with error " + loginGoogleRequest.Error.GetFormattedErrorMessage();
                        this.analytics.CrashLog(m);
                        this.analytics.CrashRecordUnthrownException(new PFLinkGoogleAccountException("Failed to do playfab login with weird error"));
                        this.lockLoginObject.Release();
                        return new LinkAccountResult(LinkAccountResultType.None, m);
                    }
                }

                // Links Google to the current device account. A fresh server auth code is
                // requested here instead of reusing the one already sent with the login request.
                if (needNativeLink)                    
                {
                    serverAuthCodeResult = (await nativeAndroid.PerformNativeGoogleLoginForServiceIdToken());
                    if (!serverAuthCodeResult.WasSuccess)
                    {
                        string m = "Failed to do simple link because obtaining the server auth code failed the second time with errror " + serverAuthCodeResult.ErrorMessage;
                        this.analytics.CrashLog(m);
                        this.analytics.CrashRecordUnthrownException(new PFLinkGoogleAccountException("Failed to perform native google login a second time"));
                        this.lockLoginObject.Release();
                        return new LinkAccountResult(LinkAccountResultType.None, m);
                    }

                    token = serverAuthCodeResult.Result.ServerToken;

                    //If that works out, then we should just link the google account and update our current playfab profile
                    var linkGoogleRequest = new LinkGoogleAccountRequest()
                    {
                        ForceLink = false,
                        ServerAuthCode = token,
                        AuthenticationContext = this.AuthContext
                    };

                    PlayFabResult<LinkGoogleAccountResult> linkGoogleResult = null;

                    try
                    {
                        linkGoogleResult = await PlayFabClientAPI.LinkGoogleAccountAsync(linkGoogleRequest);
                    }
                    catch (Exception e)
                    {
                        string m = "Failed to do simple link when calling Playfab with exception " + e.ToString();
                        this.analytics.CrashLog("FFailed to do sinmple link when calling Playfab");
                        this.analytics.CrashRecordException(e);
                        this.lockLoginObject.Release();
                        return new LinkAccountResult(LinkAccountResultType.None, m);
                    }
                    
                    if (linkGoogleResult.Error != null)
                    {
                        string m = "Failed to link google account with playfab error " + linkGoogleResult.Error.GetFormattedErrorMessage();
                        this.analytics.CrashLog(m);
                        this.analytics.CrashRecordUnthrownException(new PFLinkGoogleAccountException(m));
                        this.lockLoginObject.Release();
                        return new LinkAccountResult(LinkAccountResultType.None, m);
                    }

                    // Refreshes the cached user so its linked-platform map includes Google. The
                    // returned bool is not checked, so Link is reported even if this refresh
                    // fails.
                    await this.UpdateCurrentUserFromCloud(false, reporting);

                    this.lockLoginObject.Release();
                    return new LinkAccountResult(LinkAccountResultType.Link, "");
                }

                //If we got to this point, we're successfully logged in as google and disaster has been avoided --
                //We're concerned that at this point, the device level account might have been active before and is now also linked to this account
                //We want to know if this needs to be handled or not, if we uniquely ready -- in which case, we just want to move forward
                //  but if theres only one account, we want to move the correct limited profile on (e.g. if device level account is actually the good limited profile versus the goodies on the google account)
                //  so we do this by linking the device as well
                var deviceId = this.fileSystem.GetUniqueDeviceIdentifier();

                // Builds a user from the Google login's payload only to read which Android device
                // id that account has linked. The cache is not updated from it.
                var gotLoginIdentifier = this.ConstructUserFromResult(loginGoogleRequest.Result.InfoResultPayload);

                LinkedAccountInfo androidDeviceProfile;
                // The Android key exists only if the Google account's AccountInfo carried
                // AndroidDeviceInfo.
                if (gotLoginIdentifier.MostRecentLoginsPerPlatform.TryGetValue(LinkedAccountPlatform.Android, out androidDeviceProfile))
                {
                    // Example: if the Google account already lists this device's id, no request is
                    // made and OutdatedPlayfabId is returned with the cache left as the device
                    // login.
                    if (deviceId.Equals(androidDeviceProfile.Id))
                    {
                        //the device is already linked, don't try to link it because it will fail
                        this.lockLoginObject.Release();
                        return new LinkAccountResult(LinkAccountResultType.OutdatedPlayfabId, string.Empty);
                    }
                }

                //Else, we didn't already have a login profile, we're good to link the device -> we will need to use forcelink to move the current profile alongside the google one so there's no account duplication
                var linkDeviceRequest = new LinkAndroidDeviceIDRequest()
                {
                    AndroidDeviceId = deviceId,
                    ForceLink = false,
                    AuthenticationContext = loginGoogleRequest.Result.AuthenticationContext
                };

                PlayFabResult<LinkAndroidDeviceIDResult> linkResult;
                try
                {
                    linkResult = await PlayFabClientAPI.LinkAndroidDeviceIDAsync(linkDeviceRequest);
                }
                catch (Exception e)
                {
                    string m = "Linking this device to existing googleid failed with exception " + e.ToString();
                    this.analytics.CrashLog("Linking this device to existing googleid failed");
                    this.analytics.CrashSetString("PlayfabId", loginResult.User.Uid);
                    this.analytics.CrashRecordException(e);
                    this.log.LogCritical(m);
                    this.lockLoginObject.Release();
                    return new LinkAccountResult(LinkAccountResultType.None, m);
                }

                // LinkedDeviceAlreadyClaimed means another account, normally the device-level one,
                // holds this device id. That case is retried with force; every other error ends
                // the method.
                bool needsToForce = false;
                if (linkResult.Error != null)
                {
                    if (linkResult.Error.Error == PlayFabErrorCode.LinkedDeviceAlreadyClaimed)
                    {
                        needsToForce = true;
                    }
                    else
                    {
                        string m = "Failed to link android deviceid to google account with error " + linkResult.Error.GetFormattedErrorMessage();
                        this.analytics.CrashLog(m);
                        this.analytics.CrashRecordUnthrownException(new PFLinkGoogleAccountException(m));
                        this.log.LogCritical(m);
                        this.lockLoginObject.Release();
                        return new LinkAccountResult(LinkAccountResultType.None, m);
                    }
                }

                //we've already determined via testing that either
                //  a) our device-level-account doesn't have any of the good stuff that we want in our google profile (e.g it's another scenario and we simply want to become the google profile)
                //  b) our device level account does have a limited profile version of the same google profile we're trying to link and our google account is also coupled to this device level account
                if (needsToForce)
                {
                    // Reuses the same request with only ForceLink changed. With ForceLink set,
                    // PlayFab takes the device id over from the account that currently holds it.
                    linkDeviceRequest.ForceLink = true;

                    try
                    {
                        linkResult = await PlayFabClientAPI.LinkAndroidDeviceIDAsync(linkDeviceRequest);
                    }
                    catch (Exception e)
                    {
                        string m = "Linking this device to existing googleid with force link failed with exception " + e.ToString();
                        this.analytics.CrashLog("Linking this device to existing googleid with force link failed");
                        this.analytics.CrashSetString("PlayfabId", loginResult.User.Uid);
                        this.analytics.CrashRecordException(e);
                        this.log.LogCritical(m);
                        this.lockLoginObject.Release();
                        return new LinkAccountResult(LinkAccountResultType.None, m);
                    }

                    if (linkResult.Error != null)
                    {
                        string m = "Failed to link android deviceid to google account with force with error " + linkResult.Error.GetFormattedErrorMessage();
                        this.analytics.CrashLog(m);
                        this.analytics.CrashRecordUnthrownException(new PFLinkGoogleAccountException(m));
                        this.log.LogCritical(m);
                        this.lockLoginObject.Release();
                        return new LinkAccountResult(LinkAccountResultType.None, m);
                    }
                }

                // As in the simple link path, the refresh result is ignored before Link is
                // returned.
                await this.UpdateCurrentUserFromCloud(false, reporting);
                
                this.lockLoginObject.Release();
                return new LinkAccountResult(LinkAccountResultType.Link, string.Empty);
            }
            catch (Exception e)
            {
                string message = "Failed linking google account with generic exception";
                this.analytics.CrashLog(message);
                this.analytics.CrashRecordException(e);
                this.log.LogCritical(message + " " + e.ToString());

                this.lockLoginObject.Release();
                return new LinkAccountResult(LinkAccountResultType.None, message);
            }
        }

        //Must already have lock
        //run on main thread
        //Must run this method on any successful modification of our accounts linked data - makes sure we're synced with the server
        private async Task<bool> UpdateCurrentUserFromCloud(bool doLock, ITaskReportingContext reporting = null)
        {
            if (doLock)
            {
                await this.lockLoginObject.WaitAsync();
            }

            // RefreshIfFailed reuses a successful cached login, so this normally makes no new
            // login and targets the cached Uid.
            var loginResult = await this.GetCurrentUserWithLock(false, LoginBehavior.RefreshIfFailed, reporting);
            if (!loginResult.WasSuccess)
            {
                this.log.LogCritical("Failed to update current login because login failed with error " + loginResult.Error);
                if (doLock)
                {
                    this.lockLoginObject.Release();
                }
                return false;
            }

            // Requests the same four info groups as the login calls, so ConstructUserFromResult
            // sees the same fields in both paths.
            var request = new GetPlayerCombinedInfoRequest()
            {
                AuthenticationContext = this.AuthContext,
                PlayFabId = loginResult.User.Uid,
                //Make this restricted to just the info we want
                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
                {
                    GetPlayerProfile = true,
                    GetTitleData = true,
                    GetUserAccountInfo = true,
                    GetUserVirtualCurrency = true
                }
            };

            PlayFabResult<GetPlayerCombinedInfoResult> response;
            try
            {
                response = await PlayFabClientAPI.GetPlayerCombinedInfoAsync(request);
            }
            catch (Exception e)
            {
                //This shouldn't hurt the current->next login state cuz it should already get a valid profile on login, but we need to do more testing here to make sure
                this.analytics.CrashSetString("PlayfabId", loginResult.User.Uid);
                string message = "Failed to update player info after successful link, should be fine moving forward though";
                this.analytics.CrashLog(message);
                this.analytics.CrashRecordException(e);
                this.log.LogCritical(message + " Exception was " + e.ToString());
                if (doLock)
                {
                    this.lockLoginObject.Release();
                }
                return false;
            }

            // A PlayFab error is reported like an exception: the cache is left as it was and false
            // is returned.
            if (response.Error != null)
            {
                string message = "Encountered playfab error while updating user info after successful link, error was " + response.Error.GetFormattedErrorMessage();
                this.analytics.CrashSetString("PlayfabId", loginResult.User.Uid);
                this.analytics.CrashLog(message);
                this.analytics.CrashRecordUnthrownException(new PFLinkGoogleAccountException("Failed to get info after getting successful link"));
                this.log.LogCritical(message);
                if (doLock)
                {
                    this.lockLoginObject.Release();
                }
                return false;
            }
            
            //get other info
            //playfab profile data, googleidentitytoken (because our login "loginResult" might not have any of these as extra properties), inventory
            await this.UpdateLoggedUserWithProfileInfo(loginResult.User, response.Result, false, reporting);

            if (doLock)
            {
                this.lockLoginObject.Release();
            }

            return true;
        }

        /// <summary>
        /// Rebuilds a user from the payload and copies it field by field into the existing toUpdate
        /// object, so the cached login result keeps its identity. If the uids differ it reports the
        /// mismatch and changes nothing.
        /// </summary>
        private async Task UpdateLoggedUserWithProfileInfo(UserInfo toUpdate, GetPlayerCombinedInfoResult profileInfo, bool doLock, ITaskReportingContext reporting = null)
        {
            if (doLock)
            {
                await this.lockLoginObject.WaitAsync();
            }

            // Like ConstructUserFromResult itself, this needs profileInfo and its payload's
            // AccountInfo to be non-null.
            var newState = this.ConstructUserFromResult(profileInfo.InfoResultPayload);

            // Guards against merging another account's data into the cached user, for example if
            // the request returned a different PlayFab id.
            if (!toUpdate.Uid.Equals(newState.Uid))
            {
                string m = "Failed to update user because uids dont match! This should never happen! Existing: " + toUpdate.Uid + " New: " + newState.Uid;
                this.log.LogCritical(m);
                this.analytics.CrashRecordUnthrownException(new PFUpdateUserInfoCacheException(m));
                if (doLock)
                {
                    this.lockLoginObject.Release();
                }
                return;             
            }

            // Copies the display name first, then the inventory, avatar URL and linked logins from
            // the rebuilt user.
            toUpdate.UpdateDisplayName(newState.DisplayName, newState.HasDisplayName);
            toUpdate.PopulateInventory(newState.UserInventory);
            toUpdate.UpdateIconUrl(newState.IconUrl);

            toUpdate.SetMostRecentLoginsPerPlatform(newState.MostRecentLoginsPerPlatform);

            if (doLock)
            {
                this.lockLoginObject.Release();
            }
        }

        /// <summary>
        /// Performs the silent device login and always records the outcome through
        /// UpdateCachedLogin, so the cache reflects this attempt whether it succeeds or fails.
        /// Exceptions from the PlayFab call are caught and stored as a failed attempt rather than
        /// thrown.
        /// </summary>
        private async Task<CloudLoginResult> LoginWithDeviceDefaultSilentAsync(bool doLock, ITaskReportingContext reporting = null)
        {
            if (doLock)
            {
                await this.lockLoginObject.WaitAsync();
            }

            CloudLoginResult toReturn = null;
            // On a test device a placeholder user is cached as a failed, unauthenticated attempt.
            // Because of this, RefreshIfFailed logs in again on every call, and no AuthContext is
            // set.
            if (this.fileSystem.IsTestDevice())
            {
                toReturn = this.UpdateCachedLogin(null, new UserInfo("TEST", "TEST", "TEST", false, ""), false, false, "IsTestDevice");
            }
            else
            {
                PlayFabResult<LoginResult> result = null;
                bool catchException = false;
                try
                {
                    // These flags make PlayFab return the profile, account info and currencies
                    // with the login, which ConstructUserFromResult reads.
                    var settings = new GetPlayerCombinedInfoRequestParams()
                    {
                        GetPlayerProfile = true,
                        GetTitleData = true,
                        GetUserAccountInfo = true,
                        GetUserVirtualCurrency = true
                    };

                    // The NotSupportedException for other platforms is thrown inside the try
                    // block, so it ends up as a failed cached login that carries the exception
                    // text.
                    switch (this.authPlatform)
                    {
                        case AuthPlatform.Android:
                            // CreateAccount is true, so the first login from a new device id
                            // creates a PlayFab account instead of failing.
                            result = await PlayFabClientAPI.LoginWithAndroidDeviceIDAsync(new LoginWithAndroidDeviceIDRequest()
                            {
                                AndroidDevice = this.fileSystem.GetDeviceModel(),
                                OS = this.fileSystem.GetDeviceOS(),
                                AndroidDeviceId = this.fileSystem.GetUniqueDeviceIdentifier(),
                                TitleId = this.titleId,
                                CreateAccount = true,
                                InfoRequestParameters = settings,
                            });
                            break;
                        case AuthPlatform.Windows:
                            // On Windows, the unique device identifier is sent as the PlayFab
                            // custom id.
                            result = await PlayFabClientAPI.LoginWithCustomIDAsync(new LoginWithCustomIDRequest()
                            {
                                CustomId = this.fileSystem.GetUniqueDeviceIdentifier(),
                                CreateAccount = true,
                                TitleId = this.titleId,
                                InfoRequestParameters = settings
                            });
                            break;
                        default:
                            throw new NotSupportedException("Can't device specific auth with platform " + this.authPlatform.ToString());
                    }
                }
                catch (Exception e)
                {
                    // Marks this attempt as already recorded, so the result handling below is
                    // skipped.
                    catchException = true;
                    LoginResult responseResult = null;
                    // responseResult stays null unless result was assigned before the exception
                    // occurred.
                    if (result != null)
                    {
                        responseResult = result.Result;
                    }

                    toReturn = this.UpdateCachedLogin(responseResult, null, false, false, e.ToString());
                }

                //generic error? this shouldn't happen because we couldn't catch custid
                if (catchException == false)
                {
                    // Without an exception, result.Error decides between a failed attempt and a
                    // successful one.
                    if (result.Error != null)
                    {
                        //we couldn't login
                        toReturn = this.UpdateCachedLogin(result.Result, null, false, false, result.Error.GetFormattedErrorMessage());
                    }
                    else
                    {
                        //we're logged in
                        toReturn = this.UpdateCachedLogin(result.Result, this.ConstructUserFromResult(result.Result.InfoResultPayload), true, true, string.Empty);
                    }
                }
                result = null;
            }            

            if (doLock)
            {
                this.lockLoginObject.Release();
            }

            return toReturn;
        }
        
        /// <summary>
        /// This is the only writer of the login cache. Each call replaces mostRecentLoginAttempt
        /// with a new object and sets IsAuthenticated. On success, result must be non-null with an
        /// entity token. On failure, AuthContext and PlayfabId keep their previous values and the
        /// failure is sent to analytics.
        /// </summary>
        private CloudLoginResult UpdateCachedLogin(LoginResult result, UserInfo user, bool isAuthenticated, bool wasSuccess, string errorMessage)
        {
            this.IsAuthenticated = isAuthenticated;
            this.mostRecentLoginAttempt = new CloudLoginResult()
            {
                WasSuccess = wasSuccess,
                Error = errorMessage,
                User = user
            };

            if (wasSuccess)
            {
                // This context is what later display name, avatar, link and profile requests
                // authenticate with.
                this.AuthContext = new PlayFabAuthenticationContext()
                {
                    ClientSessionTicket = result.SessionTicket,
                    PlayFabId = result.PlayFabId,
                    EntityToken = result.EntityToken.EntityToken
                };
                this.PlayfabId = result.PlayFabId;
            }
            else
            {
                string message = "Failed to login, error message was " + errorMessage;
                this.analytics.CrashLog(message);
                this.analytics.CrashRecordUnthrownException(new PFUpdateUserInfoCacheException(message));
            }

            return this.mostRecentLoginAttempt;
        }

        /// <summary>
        /// Turns a PlayFab combined-info payload into a UserInfo with display name, avatar,
        /// inventory, currencies and linked logins. Precondition: payload and payload.AccountInfo
        /// must be non-null, because the PlayFab id is read from them before any null check.
        /// </summary>
        private UserInfo ConstructUserFromResult(GetPlayerCombinedInfoResultPayload payload)
        {
            bool hasDisplayName = false;

            string uid = payload.AccountInfo.PlayFabId;
            // The display name defaults to the uid. Example: if TitleInfo.DisplayName is empty,
            // displayName stays the uid and hasDisplayName stays false.
            string displayName = uid;
            string iconUrl = string.Empty;

            IAPUserInventory iapUserInventory = null;

            if (payload != null && payload.AccountInfo != null && payload.AccountInfo.TitleInfo != null)
            {
                if (!string.IsNullOrEmpty(payload.AccountInfo.TitleInfo.DisplayName))
                {
                    hasDisplayName = true;
                    displayName = payload.AccountInfo.TitleInfo.DisplayName;
                }
                if (!string.IsNullOrEmpty(payload.AccountInfo.TitleInfo.AvatarUrl))
                {
                    iconUrl = payload.AccountInfo.TitleInfo.AvatarUrl;
                }
            }

            // The player profile is present only if GetPlayerProfile was requested and returned.
            // Without it, the inventory is keyed by the lowercased text of an empty Guid instead
            // of a player id.
            if (payload == null || payload.PlayerProfile == null)
            {
                //if this happens, we didn't get profile boolean to be true
                var g = Guid.Empty;//the profile hasn't been made yet :( -- this is guid for player profile id/playfabid
                iapUserInventory = new IAPUserInventory(g.ToString().ToLower());
            }
            else
            {
                iapUserInventory = new IAPUserInventory(payload.PlayerProfile.PlayerId);
            }

            // Items and currency are copied independently, whenever each is present in the
            // payload.
            if (payload.UserInventory != null)
            {
                foreach (var item in payload.UserInventory)
                {
                    // Each PlayFab item instance becomes one inventory entry, carrying its catalog
                    // version, name, class, ids and remaining uses.
                    iapUserInventory.Items.Add(new IAPUserInventoryItem(item.CatalogVersion, item.DisplayName, item.ItemClass, item.ItemId, item.ItemInstanceId, item.RemainingUses));
                }
            }

            if (payload.UserVirtualCurrency != null)
            {
                foreach (var currency in payload.UserVirtualCurrency)
                {
                    // One entry per currency code, holding its amount from the payload.
                    iapUserInventory.Currency.Add(new IAPCurrencyValue(currency.Key, currency.Value, true));
                }
            }

            // The first constructor argument is empty here, whereas the test-device path passes a
            // non-empty value.
            var newState = new UserInfo(string.Empty, displayName, uid, hasDisplayName, iconUrl);
            newState.PopulateInventory(iapUserInventory);

            //populate the accounts this user has logged in (linked) to
            var loginIdentityToLink = new Dictionary<LinkedAccountPlatform, LinkedAccountInfo>();
            if (payload != null && payload.AccountInfo != null)
            {
                if(payload.AccountInfo.AndroidDeviceInfo != null)
                {
                    loginIdentityToLink[LinkedAccountPlatform.Android] = new LinkedAccountInfo(LinkedAccountPlatform.Android, payload.AccountInfo.AndroidDeviceInfo.AndroidDeviceId);
                }
                if(payload.AccountInfo.CustomIdInfo != null)
                {
                    loginIdentityToLink[LinkedAccountPlatform.Custom] = new LinkedAccountInfo(LinkedAccountPlatform.Custom, payload.AccountInfo.CustomIdInfo.CustomId);
                }
                if(payload.AccountInfo.GoogleInfo != null)
                {
                    loginIdentityToLink[LinkedAccountPlatform.Google] = new LinkedAccountInfo(LinkedAccountPlatform.Google, payload.AccountInfo.GoogleInfo.GoogleId);
                }
            }
            newState.SetMostRecentLoginsPerPlatform(loginIdentityToLink);
            
            return newState;
        }

        /// <summary>
        /// Maps the three supported PlayFab identity providers to LinkedAccountPlatform values and
        /// throws NotSupportedException for any other provider.
        /// </summary>
        private LinkedAccountPlatform GetLinkedAccountPlatformFromPlayfabVersion(LoginIdentityProvider playfabVersion)
        {
            if (playfabVersion == LoginIdentityProvider.GooglePlay) return LinkedAccountPlatform.Google;
            if (playfabVersion == LoginIdentityProvider.Custom) return LinkedAccountPlatform.Custom;
            if (playfabVersion == LoginIdentityProvider.AndroidDevice) return LinkedAccountPlatform.Android;
            throw new NotSupportedException(string.Format("IdentityProvider {0} not supported!", playfabVersion));
        }
    }
}
