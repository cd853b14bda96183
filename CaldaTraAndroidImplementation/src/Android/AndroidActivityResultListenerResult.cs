using Android.App;
using Android.Content;

namespace CaldaTra.AndroidImplementation.Android
{
    /// <summary>
    /// The outcome of one activity result as AndroidActivityResultListener hands it on: the intent
    /// the started activity returned (null when it returned none), the request code and the result.
    /// </summary>
    public class AndroidActivityResultListenerResult
    {
        public Intent ReturnedIntent { get; private set; }

        public int RequestCode { get; private set; }

        public Result ResultCode { get; private set; }

        public AndroidActivityResultListenerResult(Intent data, int requestCode, Result resultCode)
        {
            ReturnedIntent = data;
            RequestCode = requestCode;
            ResultCode = resultCode;
        }
    }
}
