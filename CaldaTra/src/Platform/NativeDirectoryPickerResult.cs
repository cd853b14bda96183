/*
 * Holds the outcome of a native directory picker: a success flag and the chosen directory path.
 */
namespace CaldaTra.Platform
{
    public class NativeDirectoryPickerResult
    {
        public bool WasSuccess { get; set; }
        public string DirectoryPath { get; set; }

        public NativeDirectoryPickerResult(bool wasSuccess, string directoryPath)
        {
            WasSuccess = wasSuccess;
            DirectoryPath = directoryPath;
        }
    }
}
