using CaldaTra.Engine.ContentTypes;

namespace PocketGameDeveloper.src.Cloud
{
	/// <summary>
	/// Carries a downloaded texture; unlike the other results here it has no success flag or
	/// exception.
	/// </summary>
	public class DownloadImageEventArgs
	{
		/// <summary>
		/// The image that has been downloaded.
		/// </summary>
		public STexture Image { get; private set; }

		public DownloadImageEventArgs(STexture image)
		{
			Image = image;
		}
	}
}
