/*
 * Holds the outcome of a native save-file picker: a success flag and the stream to write into.
 */
using System.IO;

namespace CaldaTra.Platform
{
    public class NativeWriteFilePickerResult
    {
        public bool WasSuccess { get; set; }
        public Stream FileStream { get; set; }
        public NativeWriteFilePickerResult(bool wasSuccess, Stream fileStream)
        {
            WasSuccess = wasSuccess;
            FileStream = fileStream;
        }
    }
}
