/*
 * Exposes Android activity results to listeners as an event.
 */
using System;

namespace CaldaTra.AndroidImplementation
{
	public interface IAndroidActivityCallbacks
	{
		event EventHandler<OnActivityResultEventArgs> OnActivityResultReceived;
	}
}
