// Stand-in for AndroidX.Core.Content (FileProvider, PermissionChecker): content URIs for the app's
// own files and permission checks against the stand-in device's grants.
namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>content://authority/root/path; the authority must be the app's (package name + ".fileprovider").</summary>
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            if (authority != context.PackageName + ".fileprovider")
            {
                throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            }
            return Android.Net.Uri.ForProviderFile(authority, file.AbsolutePath);
        }
    }

    public static class PermissionChecker
    {
        public static int CheckSelfPermission(Android.Content.Context context, string permission)
        {
            return (int)context.PackageManager.CheckPermission(permission, context.PackageName);
        }
    }
}
