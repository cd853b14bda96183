/*
 * Declares the authentication service. It reports which native platforms the device supports,
 * links the device to a recoverable account, gets the current user, logs in silently with the
 * device default, and updates the user's display name and icon URL.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common.Authentication;
using CaldaTra.UI.Widgets.Complex;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace CaldaTra.Extended.Cloud.Common
{
    public interface ICloudAuthentication
    {
        List<NativeAuthPlatforms> DeviceSupportedAuthPlatforms();
        Task<LinkAccountResult> TryToLinkDeviceToRecoverableAccount(NativeAuthPlatforms authPlatform, ITaskReportingContext reporting = null);

        bool IsAuthenticated { get; }

        void Initialize(ICloudServiceSystem cloudService, ISystemProvider systemProvider);

        /// <summary>
        /// By default the login is refreshed if it failed; the silent device login below takes only
        /// a reporting context.
        /// </summary>
        Task<CloudLoginResult> GetCurrentUser(LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null);
        Task<CloudLoginResult> LoginWithDeviceDefaultSilentAsync(ITaskReportingContext reporting = null);

        /// <summary>
        /// Both profile updates return a CloudOperationResult of string and use the same login
        /// default.
        /// </summary>
        Task<CloudOperationResult<string>> UpdateUserDisplayName(string proposedName, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null);
        Task<CloudOperationResult<string>> UpdateUserIconUrl(string iconUrl, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null);
    }
}
