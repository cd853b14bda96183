/*
 * Declares cloud file storage. It streams a file at a path into a stream the caller supplies, with
 * progress reporting, and downloads title data as string key and value pairs.
 */
using CaldaTra.UI.Widgets.Complex;

using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CaldaTra.Extended.Cloud.Common
{
    public interface ICloudFileStorage
    {
        void Initialize(ICloudServiceSystem cloudService, Engine.Systems.ISystemProvider systemProvider);
        Task<CloudOperationResult<Stream>> DownloadFileWithProgressAsync(string pathToFile, Stream toDownloadTo, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null);
        /// <summary>
        /// Unlike the file download, its login default is RefreshLoginIfNoLogin rather than
        /// RefreshLoginIfFailed.
        /// </summary>
        Task<CloudOperationResult<Dictionary<string, string>>> DownloadTitleData(LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfNoLogin, ITaskReportingContext taskReporting = null);
    }
}
