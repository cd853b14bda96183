/*
 * Turns one Android activity result into an awaitable task. The constructor subscribes to the
 * callbacks' result event. Each result that arrives is written to the analytics crash log. The
 * first result whose request code matches the filter completes the task and unsubscribes; when no
 * filter is given, any result does this. The listener must exist before the result event fires, or
 * that result is never seen.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using CaldaTra.AndroidImplementation;
using CaldaTra.Engine.Systems;

namespace CaldaTra.AndroidImplementation.Android
{
	public class AndroidActivityResultListener
	{
		private Activity activity;
		private IAndroidActivityCallbacks callbacks;
		private int filterCode;
		private bool hasFilterCode;
		private ISystemProvider systemProvider;

		public Task<AndroidActivityResultListenerResult> Task { get { return Complete.Task; } }

		/// <summary>
		/// Without a filter, the first result received completes the task, whatever its request
		/// code.
		/// </summary>
		public AndroidActivityResultListener(Activity activity, IAndroidActivityCallbacks callbacks, ISystemProvider systemProvider) : this(activity, callbacks, 0, false, systemProvider)
		{ }

		public AndroidActivityResultListener(Activity activity, IAndroidActivityCallbacks callbacks, int codeFilter, ISystemProvider systemProvider) : this(activity, callbacks, codeFilter, true, systemProvider)
		{ }

		/// <summary>
		/// The task completes at most once; TrySetResult returns false instead of throwing if
		/// another result arrives after completion.
		/// </summary>
		private TaskCompletionSource<AndroidActivityResultListenerResult> Complete = new TaskCompletionSource<AndroidActivityResultListenerResult>();

		private AndroidActivityResultListener(Activity activity, IAndroidActivityCallbacks callbacks, int codeFilter, bool hasFilterCode, ISystemProvider systemProvider)
		{
			this.activity = activity;
			this.callbacks = callbacks;
			callbacks.OnActivityResultReceived += OnActivityResult;
			filterCode = codeFilter;
			this.hasFilterCode = hasFilterCode;
			this.systemProvider = systemProvider;
		}

		private void OnActivityResult(object source, OnActivityResultEventArgs args)
		{
			// Unsubscribes only once a result completes the task, so non-matching results are skipped.

			if (args != null)
			{
				systemProvider.GetSystem<IAnalyticsSystem>().CrashLog("Received android activity result with code " + args.ReqeustCode + " and result " + args.ResultCode);
			}

			if (hasFilterCode)
			{
				// With filter 5, a result with request code 7 is logged but ignored, so the task
				// stays pending; a later code 5 completes it.
				if (args.ReqeustCode.Equals(filterCode))
				{
					callbacks.OnActivityResultReceived -= OnActivityResult;
					Complete.TrySetResult(new AndroidActivityResultListenerResult(args.Data, args.ReqeustCode, args.ResultCode));
				}
			}
			else
			{
				callbacks.OnActivityResultReceived -= OnActivityResult;
				Complete.TrySetResult(new AndroidActivityResultListenerResult(args.Data, args.ReqeustCode, args.ResultCode));
			}
		}
	}
}
