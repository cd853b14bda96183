/*
 * Implements ICloudAuthentication with no working backend. IsAuthenticated reports false, and
 * every other member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets.Complex;
using CaldaTra.Extended.Cloud.Common.Authentication;

namespace CaldaTra.Extended.Cloud.Common
{
    public class StubbedCloudAuthentication : ICloudAuthentication
    {
        /// <summary>
        /// A constant false that callers can read without reaching any of the throwing members
        /// below.
        /// </summary>
        public bool IsAuthenticated => false;

        public List<NativeAuthPlatforms> DeviceSupportedAuthPlatforms()
        {
            throw new NotSupportedException();
        }

        public Task<CloudLoginResult> GetCurrentUser(LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfNoLogin, ITaskReportingContext reporting = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Initialize throws too, so this stub cannot go through the usual setup call. Any use
        /// beyond reading IsAuthenticated fails at once.
        /// </summary>
        public void Initialize(ICloudServiceSystem cloudService, ISystemProvider systemProvider)
        {
            throw new NotSupportedException();
        }

        public Task<CloudLoginResult> LoginWithDeviceDefaultSilentAsync(ITaskReportingContext reporting = null)
        {
            throw new NotSupportedException();
        }

        public Task<LinkAccountResult> TryToLinkDeviceToRecoverableAccount(NativeAuthPlatforms authPlatform, ITaskReportingContext reporting = null)
        {
            throw new NotSupportedException();
        }

        public Task<CloudOperationResult<string>> UpdateUserDisplayName(string proposedName, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null)
        {
            throw new NotSupportedException();
        }

        public Task<CloudOperationResult<string>> UpdateUserIconUrl(string iconUrl, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null)
        {
            throw new NotSupportedException();
        }
    }
}
