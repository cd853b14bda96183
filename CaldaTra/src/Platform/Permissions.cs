/*
 * Platform permissions as bit flags; each member is its own bit, so several can be combined in one
 * value.
 */
using System;

namespace CaldaTra.Platform
{
	[Flags]
	public enum Permissions
	{
		ReadWrite = 0x1,
		Internet = 0x2,
		NetworkState = 0x4
	}
}
