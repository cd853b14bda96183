/*
 * Carries the outcome of a native file-open picker: a success flag and zero or more picked files,
 * each pairing a file name with a readable stream.
 */
using System.IO;

namespace CaldaTra.Platform
{
    public class NativeReadFilePickerResult
    {
        public bool WasSuccess { get; set; }
        public NativeReadFilePickerSingleResult[] Results { get; set; }

        public NativeReadFilePickerResult(bool wasSuccess)
        {
            WasSuccess = wasSuccess;
            // A failed or empty pick gets an empty array rather than null, so callers can iterate
            // Results directly.
            Results = new NativeReadFilePickerSingleResult[0];
        }
        public NativeReadFilePickerResult(bool wasSuccess, NativeReadFilePickerSingleResult pickedResult)
        {
            WasSuccess = wasSuccess;
            // A null single pick also becomes an empty array, while the array constructor below
            // stores the array it is given as is, null included.
            if (pickedResult != null)
            {
                Results = new NativeReadFilePickerSingleResult[]
                {
                    pickedResult
                };
            }
            else
            {
                Results = new NativeReadFilePickerSingleResult[0];
            }
        }
        public NativeReadFilePickerResult(bool wasSuccess, NativeReadFilePickerSingleResult[] pickedResults)
        {
            WasSuccess = wasSuccess;
            Results = pickedResults;
        }
    }

    public class NativeReadFilePickerSingleResult
    {
        public string FileName { get; set; }
        public Stream ReadStream { get; set; }

        public NativeReadFilePickerSingleResult(string fileName, Stream readStream)
        {
            FileName = fileName;
            ReadStream = readStream;
        }
    }
}
