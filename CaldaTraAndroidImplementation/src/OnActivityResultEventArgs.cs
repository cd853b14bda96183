/*
 * Carries one Android activity result: its request code, result code and returned intent data,
 * which are set only by the constructor.
 */
using Android.App;
using Android.Content;
using System;

namespace CaldaTra.AndroidImplementation
{
	public class OnActivityResultEventArgs : EventArgs
	{
		public int ReqeustCode { get; private set; }

		public Result ResultCode { get; private set; }

		public Intent Data { get; private set; }

		public OnActivityResultEventArgs(int requestCode, Result resultCode, Intent data)
		{
			ReqeustCode = requestCode;
			ResultCode = resultCode;
			Data = data;
		}
	}
}
