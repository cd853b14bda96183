/*
 * Declares a progress delegate, and a handler interface with start, progress and finish callbacks
 * for downloads.
 */
namespace CaldaTra.Extended.Cloud.Common
{
    public delegate void DownloadProgressHandler(int progress, int totalCount);
    public interface IDownloadProgressHandler
    {
        void DownloadStart(int size);
        void DownloadProgress(int curTotal, int maxTotal);
        void DownloadFinish(bool wasSuccess);
    }
}
