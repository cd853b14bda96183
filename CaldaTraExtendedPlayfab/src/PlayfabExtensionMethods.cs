/*
 * Formats a PlayFab error as its code, message and generated report, joined by colons.
 */
using PlayFab;

namespace CaldaTra.Extended.Playfab
{
	public static class PlayfabExtensionMethods
	{
		public static string GetFormattedErrorMessage(this PlayFabError error)
		{
			return string.Format("{0}:{1}:{2}",
								 error.Error,
								 error.ErrorMessage,
								 error.GenerateErrorReport());
		}
	}
}
