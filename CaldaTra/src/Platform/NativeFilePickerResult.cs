/*
 * Pairs a success flag with the picked file's stream; the constructor sets both, and both stay
 * settable afterwards.
 */
using System.IO;

namespace CaldaTra.Platform
{
	public class NativeFilePickerResult
	{
		public bool WasSuccess { get; set; }

		public Stream FileStream { get; set; }

		public NativeFilePickerResult(bool wasSuccess, Stream fileStream)
		{
			this.WasSuccess = wasSuccess;
			this.FileStream = fileStream;
		}
	}
}
