/*
 * Exposes one event, OnGameEnded, with the plain EventHandler signature.
 */
using System;

namespace CaldaTra.TEMP_POCKET_STUFF
{
	public interface IGameLifecycleReporting
	{
		event EventHandler OnGameEnded;
	}
}
