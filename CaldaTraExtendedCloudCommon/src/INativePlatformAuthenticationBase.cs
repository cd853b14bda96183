/*
 * Declares the native sign-in platforms and the base contract every native authentication system
 * shares: receiving a system provider and checking the login.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.Extended.Cloud.Common
{
    public enum NativeAuthPlatforms
    {
        Google,
        GooglePlayServices = Google,
    }

    public interface INativePlatformAuthenticationBase
    {
        void InitializeSystemProvider(ISystemProvider provider);

        bool LoginIsValid();
    }
}
