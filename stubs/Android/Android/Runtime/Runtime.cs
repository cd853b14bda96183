// Stand-in for Android.Runtime (Xamarin.Android): the [GeneratedEnum] marker and the event args of
// the runtime's unhandled-exception event.
namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        internal RaiseThrowableEventArgs(System.Exception exception)
        {
            Exception = exception;
        }

        public System.Exception Exception { get; }
    }
}
