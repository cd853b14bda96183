/*
 * Adds a native Google sign-in to the shared authentication contract, returning its result inside
 * a cloud operation result.
 */
using System.Threading.Tasks;

namespace CaldaTra.Extended.Cloud.Common
{
    public interface INativePlatformGoogleCloudAuthenticationSystem : INativePlatformAuthenticationBase
    {
        Task<CloudOperationResult<NativeGoogleSigninResult>> PerformNativeGoogleLoginForServiceIdToken();
    }
}
