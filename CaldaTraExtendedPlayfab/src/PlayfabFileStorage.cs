/*
 * Downloads files and title data from PlayFab for the logged-in user. Both public methods first
 * call CheckUserLogin, which either returns a failed result to hand straight back or returns null
 * to go on. A file download first asks the PlayFab client API for a content URL. It then streams
 * the HTTP body in 1 KB chunks into the caller's stream and reports progress. Errors are logged
 * through analytics and returned as unsuccessful CloudOperationResult values instead of being
 * thrown. Initialize must run before any download, because analytics is only set there.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using PlayFab;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using CaldaTra;
using CaldaTra.Extended.Cloud.Common;
using System.Threading.Tasks;
using CaldaTra.Engine.Systems;
using System.IO;
using CaldaTra.UI.Widgets.Complex;

namespace CaldaTra.Extended.Playfab
{
	public class PlayfabFileStorage : ICloudFileStorage
	{
		PlayfabAuthentication auth;
		ISystemProvider systemProvider;

		IAnalyticsSystem analytics;

		/// <summary>
		/// Do we want the request to go through PF's CDN service
		/// </summary>
		public bool ThroughCDN { get; set; }

		string titleId;
		/// <summary>
		/// One client is shared by every download of this instance; its 30-second timeout is set in
		/// the constructor.
		/// </summary>
		HttpClient client;

		/// <summary>
		/// Initializes a new instance of the <see cref="PlayfabFileStorage"/> class.
		/// </summary>
		/// <param name="auth">Authentication used for the requests</param>
		/// <param name="titleId">Title id</param>
		/// <param name="throughCDN">Whether downloads go through the CDN</param>
		public PlayfabFileStorage(PlayfabAuthentication auth, string titleId, bool throughCDN = true)
		{
			this.auth = auth;
			this.titleId = titleId;
			this.ThroughCDN = throughCDN;

			client = new HttpClient();
			client.Timeout = TimeSpan.FromSeconds(30);
		}

		public void Initialize(ICloudServiceSystem cloudService, ISystemProvider systemProvider)
		{
			this.systemProvider = systemProvider;
			this.analytics = systemProvider.GetSystem<IAnalyticsSystem>();
		}

		/// <summary>
		/// Downloads a file from PF with progress into the given stream
		/// </summary>
		public async Task<CloudOperationResult<Stream>> DownloadFileWithProgressAsync(string pathToFile, Stream toDownloadTo, LoginBehavior loginBehavior = LoginBehavior.AlwaysLogin, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null)
		{
			// A non-null value here is already a failed result carrying default(Stream), not the
			// caller's stream.
			var loginCheck = await this.CheckUserLogin<Stream>(loginBehavior, taskReporting, nameof(DownloadFileWithProgressAsync));
			if (loginCheck != null)
			{
				return loginCheck;
			}

			string contentUrl = string.Empty;
			try
			{
				var content = await PlayFabClientAPI.GetContentDownloadUrlAsync(new GetContentDownloadUrlRequest()
				{
					AuthenticationContext = auth.AuthContext,
					ThruCDN = this.ThroughCDN,
					Key = pathToFile
				});

				// If content were null, reading content.Result.URL below would throw, and the
				// catch would return a failure.
				if(content != null && content.Error != null)
				{
					string errorMessage = string.Format("Error encountered while trying to get content url at {0}. Error was: {1}:{2}",
														 pathToFile,
														 content.Error.Error,
														 content.Error.ErrorMessage);
					analytics.CrashLog(errorMessage);
					analytics.CrashRecordUnthrownException(new PFDownloadFileException(errorMessage));
					// Failed results still carry the caller's stream, so the caller always gets
					// back the same object.
					return new CloudOperationResult<Stream>(toDownloadTo, CacheLocation.Cloud, false, errorMessage);
				}

				contentUrl = content.Result.URL;
			}
			catch(Exception e)
			{
				string errorMessage = "Exception encountered while trying to get content url at " + pathToFile + ".";
				analytics.CrashLog(errorMessage);
				analytics.CrashRecordException(e);
				return new CloudOperationResult<Stream>(toDownloadTo, CacheLocation.Cloud, false, errorMessage);
			}

			HttpResponseMessage response = null;
			long total = 0;
			long totalRead = 0;
			try
			{
				// ResponseHeadersRead returns once the headers arrive, so the body is streamed by
				// the loop below instead of buffered whole.
				response = await this.client.GetAsync(contentUrl, HttpCompletionOption.ResponseHeadersRead);
				if(response.IsSuccessStatusCode == false)
				{
					string errorMessage = "Got failure response code from http, code was " + response.StatusCode.ToString() + " unable to do download";
					analytics.CrashLog(errorMessage);
					return new CloudOperationResult<Stream>(toDownloadTo, CacheLocation.Cloud, false, errorMessage);
				}

				// A missing Content-Length leaves total at 0, so the progress handler sees 0 as
				// the total throughout.
				total = response.Content.Headers.ContentLength.HasValue ? response.Content.Headers.ContentLength.Value : 0;
			}
			catch(Exception e)
			{
				string errorMessage = "Exception encountered while trying to do actual content get at " + contentUrl + ".";
				analytics.CrashLog(errorMessage);
				analytics.CrashRecordException(e);
				return new CloudOperationResult<Stream>(toDownloadTo, CacheLocation.Cloud, false, errorMessage);
			}

			if (downloadProgress != null)
			{
				// Reached only after a successful status, so a handler never gets DownloadStart or
				// DownloadFinish when the URL or status step fails.
				downloadProgress.DownloadStart((int)total);
			}

			try
			{
				using (Stream stream = await response.Content.ReadAsStreamAsync())
				{
					int bufferSize = 1024;
					byte[] buffer = new byte[bufferSize];

					bool isMoreToRead = true;
					do
					{
						// The loop stops only when ReadAsync returns 0, and only amountRead bytes
						// are written. For example, a 2500-byte body is read as 1024, 1024 and 452
						// bytes, then 0, and reports progress 1024, 2048 and 2500.
						int amountRead = await stream.ReadAsync(buffer, 0, bufferSize);
						if (amountRead == 0)
						{
							isMoreToRead = false;
						}
						else
						{
							isMoreToRead = true;

							await toDownloadTo.WriteAsync(buffer, 0, amountRead);

							totalRead += amountRead;
							if (downloadProgress != null)
							{
								downloadProgress.DownloadProgress((int)totalRead, (int)total);
							}
						}
					} while (isMoreToRead == true);
				}
			}
			catch(Exception e)
			{
				string errorMessage = string.Format("Exception encountered while downloading from {0}. Size at the time was {1}/{2}", contentUrl, totalRead, total);
				analytics.CrashLog(errorMessage);
				analytics.CrashRecordException(e);

				if(downloadProgress != null)
				{
					downloadProgress.DownloadFinish(false);
				}

				return new CloudOperationResult<Stream>(toDownloadTo, CacheLocation.Cloud, false, errorMessage);
			}

			if (downloadProgress != null)
			{
				downloadProgress.DownloadFinish(true);
			}

			// The stream is returned without rewinding, so its position sits after the written
			// data when the stream tracks position.
			return new CloudOperationResult<Stream>(toDownloadTo, CacheLocation.Cloud, true, "");
		}

		/// <summary>
		/// Unlike file downloads, this defaults to logging in only when no user is logged in yet.
		/// </summary>
		public async Task<CloudOperationResult<Dictionary<string,string>>> DownloadTitleData(LoginBehavior loginBehavior = LoginBehavior.OnlyLoginIfNotLoggedIn, ITaskReportingContext taskReporting = null)
		{
			var loginCheck = await this.CheckUserLogin<Dictionary<string,string>>(loginBehavior, taskReporting, nameof(DownloadTitleData));
			if(loginCheck != null)
			{
				return loginCheck;
			}

			PlayFabResult<GetTitleDataResult> result = null;
			try
			{
				result = await PlayFabClientAPI.GetTitleDataAsync(new GetTitleDataRequest()
				{
					AuthenticationContext = auth.AuthContext
				});
			}
			catch(Exception e)
			{
				string errorMessage = "Failed to get title data";
				// The exception text is stored under the crash key "EX" instead of being recorded
				// as an exception.
				analytics.CrashSetString("EX", e.ToString());
				analytics.CrashLog(errorMessage);
				return new CloudOperationResult<Dictionary<string, string>>(null, CacheLocation.Cloud, false, errorMessage);
			}
			

			// Reached only if the call did not throw, so result is set here.
			if (result.Error != null)
			{
				string errorMessage = "Getting title data failed with error: " + result.Error.GetFormattedErrorMessage();


				analytics.CrashLog(errorMessage);
				analytics.CrashRecordUnthrownException(new PFDownloadTitleDataException(errorMessage));

				return new CloudOperationResult<Dictionary<string, string>>(null, CacheLocation.Cloud, false, errorMessage);
			}

			// Returns PlayFab's title key/value map as it comes; failure paths return null data.
			return new CloudOperationResult<Dictionary<string, string>>(result.Result.Data, CacheLocation.Cloud, true, "");
		}

		/// <summary>
		/// Returns null when login succeeds, so callers test for null. Being generic lets it build
		/// a failed result of each caller's type, with default(T) as data. If loginResult is null,
		/// the message ends with an empty login error.
		/// </summary>
		private async Task<CloudOperationResult<T>> CheckUserLogin<T>(LoginBehavior loginBehavior, ITaskReportingContext taskReporting, string sourceMethod)
		{
			var loginResult = await auth.GetCurrentUser(loginBehavior, taskReporting);
			if(loginResult == null || loginResult.WasSuccess == false)
			{
				string error = sourceMethod + " will fail due to failure to login. Login failure message was: " + loginResult?.Error;

				analytics.CrashLog(error);
				return new CloudOperationResult<T>(default(T), CacheLocation.Cloud, false, error);
			}

			return null;
		}
	}
}
