/*
 * Provides the engine's file, dialog and device services on Android. Paths on the two on-disk
 * drive kinds go through System.IO, while resource drives are served from the manifest resources
 * of a loaded assembly. The document pickers and the email and share screens are started through
 * intents on the root activity, and picker results are awaited through a listener keyed by request
 * code. Directories are zipped and unzipped with the Java zip streams, and runtime permissions,
 * shared-preference settings and device details are read through the Android APIs. The constructor
 * stores the activity and callbacks, Initialize stores the provider, and only PostInitialize sets
 * the log and analytics fields that the error paths and IsTestDevice use.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using AndroidX.Core.Content;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using File = Java.IO.File;

namespace CaldaTra.AndroidImplementation
{
    /// <summary>
    /// One instance wraps one activity; every intent, content resolver call and permission request
    /// goes through that activity.
    /// </summary>
    public class AndroidFileSystemAccessor : IFileSystemAccessor
    {
        /// <summary>
        /// Starts pickers and choosers, resolves content URIs and receives permission requests; it
        /// is set only by the constructor.
        /// </summary>
        private Activity rootActivity;       

        private IFilePathSystem filePath;
        /// <summary>
        /// Null until PostInitialize runs; IsTestDevice writes to it unconditionally.
        /// </summary>
        private ILogSystem log;
        /// <summary>
        /// Set by both Initialize and PostInitialize; AbsolutePathFromRelative and
        /// GetTypeFromAssembly look systems up through it on each call.
        /// </summary>
        private ISystemProvider systemProvider;
        /// <summary>
        /// Null until PostInitialize; every catch block that reports a failure uses it.
        /// </summary>
        private IAnalyticsSystem analytics;
        /// <summary>
        /// Handed to each picker's result listener together with the request code so that the
        /// activity result can reach it.
        /// </summary>
        private IAndroidActivityCallbacks activityCallbacks;

        public AndroidFileSystemAccessor(Activity rootActivity, IAndroidActivityCallbacks activityCallbacks)
        {
            this.rootActivity = rootActivity;
            this.activityCallbacks = activityCallbacks;
        }        

        public void Initialize(ISystemProvider provider)
        {
            this.systemProvider = provider;  
        }

        public void PostInitialize(ISystemProvider provider)
        {
            this.log = provider.GetSystem<ILogSystem>();
            // Stored again here so that a provider given only to PostInitialize is still used by
            // later lookups.
            this.systemProvider = provider;
            this.analytics = provider.GetSystem<IAnalyticsSystem>();
        }
        public bool DirectoryExists(String path)
        {
            // DirectoryExists, CreateDirectory, DeleteDirectory and DeleteFile pass the path to
            // System.IO unchanged, so relative paths resolve against the process's current
            // directory.
            return Directory.Exists(path);
        }
        public void CreateDirectory(String path)
        {
            Directory.CreateDirectory(path);
        }

        public void DeleteDirectory(string path)
        {
            // Always recursive: the folder is removed together with everything inside it.
            Directory.Delete(path, true);
        }

        public void DeleteFile(string path)
        {
            System.IO.File.Delete(path);
        }

        /// <summary>
        /// On-disk drives are rooted in the game directory from the file path system, resource
        /// drives keep the relative name as the lookup key, and any other drive kind throws. For
        /// example, with a game directory of /g, "lv/a.json" on a Packaged drive becomes
        /// "/g/lv/a.json".
        /// </summary>
        public String AbsolutePathFromRelative(string relativePath, FileDriveTypeDefinition location)
        {
            if(IsOnDisk(location.DriveType))
            {
                // Fetched from the provider on every call, so whatever file path system the
                // provider holds at call time is the one used.
                var filePathSystem = this.systemProvider.GetSystem<IFilePathSystem>();
                return Path.Combine(filePathSystem.GameDirectory(), relativePath);
            } else if(location.DriveType == FileDriveType.Resources)
            {
                return relativePath;
            } else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Only Packaged and Asset paths are checked on storage; the two resource kinds are matched
        /// by file name, and any other drive kind gives false.
        /// </summary>
        public bool FileExists(string path, FileDriveTypeDefinition location)
        {            
            if (IsOnDisk(location.DriveType))
            {
                return System.IO.File.Exists(path);
            }
            else if (location.DriveType == FileDriveType.Resources || location.DriveType == FileDriveType.MonogameEmbeddedContent)
            {
                // Only the final file name is compared, so the folder part of the path is dropped.
                // For example, "Content/img/a.png" matches any resource name ending in "a.png".
                string fileName = Path.GetFileName(path);
                // An empty AssemblyName falls back to the fixed default assembly name;
                // Assembly.Load throws if the assembly cannot be found, so this method can throw
                // rather than return false.
                var assembly = string.IsNullOrEmpty(location.AssemblyName) ? Assembly.Load("PocketGameDeveloper.Android") : Assembly.Load(location.AssemblyName);
                var resources = assembly.GetManifestResourceNames();
                foreach (var resource in resources)
                {
                    // This overload of EndsWith is case-sensitive and culture-aware, while
                    // FileReadStream compares ignoring case, so a name differing only in case may
                    // fail here yet open there.
                    if (resource.EndsWith(fileName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resource drives return the manifest resource stream chosen by file name, on-disk drives
        /// open the file for reading, and other drive kinds throw NotSupportedException.
        /// </summary>
        public System.IO.Stream FileReadStream(string path, FileDriveTypeDefinition location)
        {
            if (location.DriveType == FileDriveType.Resources || location.DriveType == FileDriveType.MonogameEmbeddedContent)
            {
                // First, attempt to load the resource
                var fileName = Path.GetFileName(path);
                string[] resources = null;
                try
                {
                    // The same fallback assembly as FileExists, so the two methods look in the
                    // same assembly.
                    var assemblyName = string.IsNullOrEmpty(location.AssemblyName) ? "PocketGameDeveloper.Android" : location.AssemblyName;
                    var assembly = Assembly.Load(assemblyName);
                    if (assembly == null)
                    {
                        analytics.CrashLog("Failed to load assembly " + assemblyName + " for " + fileName);
                    }
                    resources = assembly.GetManifestResourceNames();
                    if(resources == null)
                    {
                        analytics.CrashLog("Failed to get resource names for " + assemblyName);
                    }
                    var encodedRequst = BitConverter.ToString(Encoding.Unicode.GetBytes(fileName));
                    // Narrows to the names containing the file name ignoring case, then takes the
                    // first that ends with it. For "a.png" with resources "X.a.png.bak" and
                    // "X.a.png", the first is dropped and "X.a.png" is returned; when more than
                    // one ends with the name, manifest order decides.
                    string[] whereContains = resources.Where(a => a.Contains(fileName, StringComparison.OrdinalIgnoreCase)).ToArray();
                    // First throws InvalidOperationException when nothing matches, which lands in
                    // the catch below.
                    string name = whereContains.First(a => a.EndsWith(fileName, StringComparison.OrdinalIgnoreCase));
                    return assembly.GetManifestResourceStream(name);
                }
                catch(Exception e)
                {
                    CultureInfo ci = CultureInfo.CurrentCulture;
                    // Logs the drive, assembly and requested name before the exception is
                    // recorded.
                    analytics.CrashLog(String.Format("Failed to open a read stream on Android to location {0} : {1} and path {2}. We were looking for filename {3}", new object[] { location.AssemblyName, location.DriveType, path, fileName }));
                    // Null only when Assembly.Load or GetManifestResourceNames threw, so the name
                    // listing runs only when the names were read.
                    if (resources != null)
                    {
                        analytics.CrashLog("Checkerboard check");
                        IEnumerable<string> whereContains = resources.Where(a => a.Contains("check", StringComparison.OrdinalIgnoreCase));
                        // Joins every resource name containing "check", ignoring case, into one
                        // comma-separated log entry.
                        analytics.CrashLog("Stuff with check: " + String.Join(",", whereContains));
                    }

                    analytics.CrashRecordException(e);
                    // Rethrows the original exception after logging, so callers still see the
                    // failure with its stack trace.
                    throw;
                }
            }
            else if (IsOnDisk(location.DriveType))
            {
                // FileMode.Open throws FileNotFoundException when the file is absent; the stream
                // is owned and disposed by the caller.
                return new FileStream(path, FileMode.Open);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Drive kinds whose files are opened by their path on the device's storage; the others are
        /// read from manifest resources.
        /// </summary>
        private static bool IsOnDisk(FileDriveType driveType)
        {
            // Packaged and Asset are the on-disk kinds; Resources and MonogameEmbeddedContent are
            // served from manifest resources.
            return driveType == FileDriveType.Packaged || driveType == FileDriveType.Asset;
        }

        /// <summary>
        /// Writing is only possible on the on-disk drives; resource drives throw
        /// NotSupportedException.
        /// </summary>
        public System.IO.Stream FileWriteStream(string path, FileDriveTypeDefinition location)
        {
            if(IsOnDisk(location.DriveType))
            {
                // The parent folder is created first because the FileStream constructor would fail
                // on a missing folder.
                var directory = DirectoryNameFromPath(path);
                if(!DirectoryExists(directory))
                {
                    CreateDirectory(directory);
                }
                // FileMode.Create truncates an existing file, so earlier contents are replaced
                // rather than appended to.
                return new FileStream(path, FileMode.Create);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Shows the system create-document screen and returns an output stream onto the document
        /// the user named. The start location arguments are not passed to the intent; a cancel or
        /// any exception gives a false result with a null stream.
        /// </summary>
        public async Task<NativeWriteFilePickerResult> FileWriteStreamWithWithDialogPicker(string pickerDisplayTitle, string defaultFileName, CommonFileLocations startLocationRoot, string pathAfterStartLocation, NativeFilePickerFileTypeFilter extensionType)
        {
            Intent intent = new Intent(Intent.ActionCreateDocument);

            // Request "openable" types
            intent.AddCategory(Intent.CategoryOpenable);

            // Set the file type.  "*/*" = any type.
            intent.SetType(MimeTypeForFilter(extensionType));

            // Set the suggested file name.
            intent.PutExtra(Intent.ExtraTitle, defaultFileName);

            try
            {
                // The listener is created with request code 3004, the same code
                // StartActivityForResult is given below, and its Task completes with that result
                // code and the returned intent.
                var listen = new Android.AndroidActivityResultListener(rootActivity, activityCallbacks, 3004, systemProvider);
                rootActivity.StartActivityForResult(Intent.CreateChooser(intent, pickerDisplayTitle), 3004);
                var result = await listen.Task;

                if(result.ResultCode == Result.Ok)
                {
                    // Opens the chosen content URI in write mode; the auto-close stream releases
                    // the descriptor when it is closed, so the caller must dispose the returned
                    // stream.
                    var parcelLoaded = rootActivity.ContentResolver.OpenFileDescriptor(result.ReturnedIntent.Data, "w");
                    var output = new ParcelFileDescriptor.AutoCloseOutputStream(parcelLoaded);
                    return new NativeWriteFilePickerResult(true, new AndroidAutoCloseOutputStream(output));
                }
            }
            catch (ActivityNotFoundException activityNotFoundException)
            {
                // No activity could handle the request; the failure is recorded and the false
                // result below is returned instead of throwing.
                analytics.CrashLog("Failed to open file save picker due to missing activity");
                analytics.CrashRecordException(activityNotFoundException);
            }
            catch (Exception exception)
            {
                analytics.CrashLog("Failed to open file save picker due to exception");
                analytics.CrashRecordException(exception);
            }

            // Reached on cancel, on a non-Ok result and after either catch.
            return new NativeWriteFilePickerResult(false, null);
        }

        /// <summary>
        /// The Storage Access Framework pickers exist from API 19.
        /// </summary>
        public bool PlatformSupportsNativeFilePicker()
        {
            // Compares the raw API level, so devices on API 19 and later report support.
            return (int)Build.VERSION.SdkInt >= 19;
        }

        /// <summary>
        /// Opens the system open-document screen and returns a read stream for each picked document.
        /// A cancel or any exception returns a false result with no files rather than throwing.
        /// </summary>
        public async Task<NativeReadFilePickerResult> FileReadStreamWithDialogPicker(string pickerDisplayTitle, CommonFileLocations startLocationRoot, NativeFilePickerFileTypeFilter extensionType, string pathAfterStartLocation = "", bool allowMultiple = false)
        {
            Intent intent = new Intent(Intent.ActionOpenDocument);
            intent.AddCategory(Intent.CategoryOpenable);
            intent.SetType(MimeTypeForFilter(extensionType));
            // The multiple-selection flag only affects the screen; below, only the single Data URI
            // is read.
            intent.PutExtra(Intent.ExtraAllowMultiple, allowMultiple);

            try
            {
                // Same listen-then-start order as the save picker, with its own request code.
                var listen = new Android.AndroidActivityResultListener(rootActivity, activityCallbacks, 3005, systemProvider);
                rootActivity.StartActivityForResult(Intent.CreateChooser(intent, pickerDisplayTitle), 3005);
                var result = await listen.Task;

                // A missing Data URI is treated the same as a cancel.
                if (result.ResultCode == Result.Ok && result.ReturnedIntent.Data != null)
                {
                    var picked = result.ReturnedIntent.Data;
                    // The caller owns the input stream, and LastPathSegment of the content URI is
                    // reported as the file name.
                    var stream = rootActivity.ContentResolver.OpenInputStream(picked);
                    return new NativeReadFilePickerResult(true, new NativeReadFilePickerSingleResult(picked.LastPathSegment, stream));
                }
            }
            catch (Exception exception)
            {
                analytics.CrashLog("Failed to open file read picker due to exception");
                analytics.CrashRecordException(exception);
            }

            return new NativeReadFilePickerResult(false);
        }

        /// <summary>
        /// Opens the system folder picker and returns the path of the folder the user picked. A
        /// cancel or any exception returns a false result with no path.
        /// </summary>
        public async Task<NativeDirectoryPickerResult> DirectoryPathWithDialogPicker(string pickerDisplayTitle, CommonFileLocations startLocationRoot, string pathAfterStartLocation = "")
        {
            // Requests a folder, not a file; no type or category is set, since folder selection
            // takes none.
            Intent intent = new Intent(Intent.ActionOpenDocumentTree);

            try
            {
                // Request code 3006 keeps this result apart from the save (3004) and open (3005)
                // pickers.
                var listen = new Android.AndroidActivityResultListener(rootActivity, activityCallbacks, 3006, systemProvider);
                rootActivity.StartActivityForResult(Intent.CreateChooser(intent, pickerDisplayTitle), 3006);
                var result = await listen.Task;

                if (result.ResultCode == Result.Ok && result.ReturnedIntent.Data != null)
                {
                    // Returns the Path part of the URI the picker handed back.
                    return new NativeDirectoryPickerResult(true, result.ReturnedIntent.Data.Path);
                }
            }
            catch (Exception exception)
            {
                analytics.CrashLog("Failed to open directory picker due to exception");
                analytics.CrashRecordException(exception);
            }

            return new NativeDirectoryPickerResult(false, null);
        }

        /// <summary>
        /// The document type the pickers offer for a filter; no filter offers any type.
        /// </summary>
        private static string MimeTypeForFilter(NativeFilePickerFileTypeFilter extensionType)
        {
            switch (extensionType)
            {
                case NativeFilePickerFileTypeFilter.AudioWav:
                    return "audio/wav";
                case NativeFilePickerFileTypeFilter.Zip:
                    return "application/zip";
                default:
                    return "*/*";
            }
        }

        /// <summary>
        /// Resolves an assembly-qualified type name against the assemblies already loaded, so a
        /// type from a byte-loaded assembly (see LoadAssembly) can be found. It throws instead of
        /// returning null.
        /// </summary>
        public Type GetTypeFromAssembly(string typeName)
        {
            Type typeOut = null;

            try
            {
                // The resolver matches the requested assembly by exact full name among loaded
                // assemblies; an unloaded assembly yields null, and with throwOnError true that
                // raises an exception.
                typeOut = Type.GetType(typeName, name => AppDomain.CurrentDomain.GetAssemblies()
                                            .Where(z => z.FullName == name.FullName)
                                            .FirstOrDefault(), null, true);
            }
            catch(Exception e)
            {
                // Looked up from the provider here rather than read from the field, so this works
                // after Initialize even if PostInitialize has not run.
                var analytics = systemProvider.GetSystem<IAnalyticsSystem>();
                // Lists the full name of every loaded assembly so the log shows which ones the
                // resolver could choose from.
                analytics.CrashLog(String.Format("Failed constructing type {0} with Assemblies {1}", typeName, String.Join(",", AppDomain.CurrentDomain.GetAssemblies().ToList().Select(a => a.FullName))));
                throw;
            }
            return typeOut;
        }

        public void LoadAssembly(byte[] assembly)
        {
            // Loads from raw bytes into the current AppDomain, which is where
            // GetTypeFromAssembly's resolver searches.
            Assembly.Load(assembly);
        }

        /// <summary>
        /// Lists direct children only, or with Recursive everything below, as full paths, with
        /// folders before files.
        /// </summary>
        public List<string> EnumerateDirectory(string path, FileEnumerationType enumerationType)
        {
            List<string> returnStrings = new List<string>();
            // Recursive switches both searches to every depth; without it only the top level is
            // listed.
            var searchOption = enumerationType.HasFlag(FileEnumerationType.Recursive) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            if(enumerationType.HasFlag(FileEnumerationType.SubDirectories))
            {
                // SubDirectories and Files are independent flags; with neither set the list comes
                // back empty.
                returnStrings.AddRange(Directory.EnumerateDirectories(path, "*", searchOption));
            }
            if(enumerationType.HasFlag(FileEnumerationType.Files))
            {
                returnStrings.AddRange(Directory.EnumerateFiles(path, "*", searchOption));
            }            
            return returnStrings;
        }

        /// <summary>
        /// The drive type is ignored: every drive gets the same fixed subfolder of the documents
        /// folder chosen by GetDocumentsFolder.
        /// </summary>
        public string DefaultGameLocation(FileDriveType driveType)
        {
            var storageFolder = GetDocumentsFolder().AbsolutePath;
            return Path.Combine(storageFolder, "PocketGames");
        }

        public bool IsFile(string path)
        {
            return System.IO.File.Exists(path);
        }

        public bool IsDirectory(string path)
        {
            return Directory.Exists(path);
        }

        public string DirectoryNameFromPath(string path)
        {
            // Gives the full path of the parent folder. For example, "/a/b/c.txt" gives "/a/b"; it
            // also serves ZipDirectory as the path's last segment.
            return new FileInfo(path).Directory.FullName;
        }

        public string DirectoryNameFromPathActual(string path)
        {
            // Gives only the last segment: "/a/b" gives "b".
            return new DirectoryInfo(path).Name;
        }


        public string FileNameFromPath(string path)
        {
            // Gives the last segment of the path, whether it names a file or a folder; the zip
            // code depends on this for folders.
            return new FileInfo(path).Name;
        }

        public string ConvertToPlatformSpecificPath(string path)
        {
            // Turns a backtick separator into a slash: "levels`one" becomes "levels/one".
            return path.Replace('`', '/');
        }


        public void NavigateToUrl(string url)
        {
            // Opens the URL with whatever activity handles a view intent for it; StartActivity
            // throws ActivityNotFoundException when none does.
            rootActivity.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url)));
        }

        public bool PlatformSupportsNavigateToEmail()
        {
            // Always reports support, without checking that any mail app is installed.
            return true;
        }

        public void ConvertFromJPGtoPNG(Stream input, Stream output)
        {
            // Sizes the buffer from Length and reads it with one Read call from the current
            // position, so the input must be seekable and positioned at the image start.
            byte[] data = new byte[input.Length];
            input.Read(data, 0, data.Length);

            // BitmapFactory detects the format from the bytes, so any format it can decode is
            // accepted, not just JPEG.
            global::Android.Graphics.Bitmap converted = global::Android.Graphics.BitmapFactory.DecodeByteArray(data, 0, data.Length);
            // PNG is lossless, so the quality value 100 has no effect on the output.
            converted.Compress(global::Android.Graphics.Bitmap.CompressFormat.Png, 100, output);
        }

        /// <summary>
        /// Decodes the image in input the same way, writes it as PNG into output and returns the
        /// PNG bytes.
        /// </summary>
        public byte[] ConvertFromImageToByteArray(Stream input, Stream output)
        {
            using (MemoryStream png = new MemoryStream())
            {
                // Converting into a memory stream first gives the bytes both for writing to output
                // and for the return value.
                ConvertFromJPGtoPNG(input, png);
                byte[] bytes = png.ToArray();
                output.Write(bytes, 0, bytes.Length);
                return bytes;
            }
        }

        /// <summary>
        /// Builds one labelled intent per app that handles a mailto send, so the chooser offers
        /// each mail app with its own label and icon. With an attachment, each entry becomes a
        /// send-multiple intent carrying the file as a content URI with read permission granted.
        /// </summary>
        public void NavigateToEmail(string emailAddress, string subjectLine, string messageBody, string contextDescription, string attachmentFilePath = "")
        {
            var emailIntent = new Intent(global::Android.Content.Intent.ActionSendto);
            emailIntent.SetData(global::Android.Net.Uri.Parse("mailto:"));
            emailIntent.PutExtra(Intent.ExtraSubject, subjectLine);
            emailIntent.PutExtra(Intent.ExtraText, messageBody);

            var pm = global::Android.App.Application.Context.PackageManager;
            // Apps are found with the plain mailto intent; the per-app intents built below are
            // then aimed at those components directly.
            IList<ResolveInfo> activities = pm.QueryIntentActivities(emailIntent, 0);
            List<LabeledIntent> intentList = new List<LabeledIntent>();
            if (!string.IsNullOrWhiteSpace(attachmentFilePath))
            {
                foreach (var app in activities)
                {
                    var sendingIntent = new Intent(global::Android.Content.Intent.ActionSendMultiple);
                    sendingIntent.SetComponent(new ComponentName(app.ActivityInfo.PackageName, app.ActivityInfo.Name));
                    sendingIntent.PutExtra(global::Android.Content.Intent.ExtraEmail, new[] { emailAddress });
                    sendingIntent.PutExtra(global::Android.Content.Intent.ExtraSubject, subjectLine);
                    sendingIntent.PutExtra(global::Android.Content.Intent.ExtraText, messageBody);
                    if(!string.IsNullOrEmpty(attachmentFilePath))
                    {
                        var file = new File(attachmentFilePath);
                        var documentsDir = GetDocumentsFolder();
                        var newFile = new File(documentsDir, file.Name);
                        var fileWithFilePath = global::Android.Net.Uri.FromFile(file);
                        // The URI comes from the app's file provider authority; FileProvider
                        // throws IllegalArgumentException if the file is not under a path that
                        // provider exposes.
                        var u = FileProvider.GetUriForFile(rootActivity, "com.pocketgamedev.fileprovider", file);

                        sendingIntent.PutParcelableArrayListExtra(global::Android.Content.Intent.ExtraStream, new List<IParcelable> { u });
                        // Lets the receiving app read the content URI without a storage permission
                        // of its own.
                        sendingIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    }
                    intentList.Add(new LabeledIntent(sendingIntent, app.ActivityInfo.PackageName, app.LoadLabel(pm), app.Icon));
                }
            } else
            {
                foreach (var app in activities)
                {
                    var sendingIntent = new Intent(global::Android.Content.Intent.ActionSendto);
                    sendingIntent.SetComponent(new ComponentName(app.ActivityInfo.PackageName, app.ActivityInfo.Name));
                    sendingIntent.PutExtra(global::Android.Content.Intent.ExtraEmail, new[] { emailAddress });
                    sendingIntent.PutExtra(global::Android.Content.Intent.ExtraSubject, subjectLine);
                    sendingIntent.PutExtra(global::Android.Content.Intent.ExtraText, messageBody);
                    intentList.Add(new LabeledIntent(sendingIntent, app.ActivityInfo.PackageName, app.LoadLabel(pm), app.Icon));
                }
            }


            // The last entry becomes the chooser's main intent and is removed from the list, so
            // each app is shown once: once as the main target, the rest as initial intents.
            LabeledIntent mainIntent = intentList[intentList.Count - 1];
            intentList.Remove(mainIntent);

            var intent = Intent.CreateChooser(mainIntent, contextDescription);
            intent.PutExtra(Intent.ExtraInitialIntents, intentList.ToArray());

            rootActivity.StartActivity(intent);            
        }

        /// <summary>
        /// Builds the chooser like NavigateToEmail, but finds apps with a send intent of the given
        /// MIME type and includes no recipient.
        /// </summary>
        public void NavigateToShare(string type, string subjectLine, string contextDescription, string attachmentFilePath = "")
        {
            var shareIntent = new Intent(global::Android.Content.Intent.ActionSend);
            shareIntent.SetType(type);
            shareIntent.PutExtra(Intent.ExtraSubject, subjectLine);

            var pm = global::Android.App.Application.Context.PackageManager;
            // MatchAll also returns activities that normal matching would filter out, such as
            // disabled components.
            IList<ResolveInfo> activities = pm.QueryIntentActivities(shareIntent, PackageInfoFlags.MatchAll);
            List<LabeledIntent> intentList = new List<LabeledIntent>();
            if(!string.IsNullOrWhiteSpace(attachmentFilePath))
            {
                foreach (var app in activities)
                {
                    var sendingIntent = new Intent(global::Android.Content.Intent.ActionSendMultiple);
                    sendingIntent.SetComponent(new ComponentName(app.ActivityInfo.PackageName, app.ActivityInfo.Name));
                    sendingIntent.PutExtra(global::Android.Content.Intent.ExtraSubject, subjectLine);
                    if (!string.IsNullOrEmpty(attachmentFilePath))
                    {
                        var file = new File(attachmentFilePath);                        
                        // The same provider authority as the email path, so the same rule holds:
                        // the file must be under a path the provider exposes.
                        var u = FileProvider.GetUriForFile(rootActivity, "com.pocketgamedev.fileprovider", file);                        

                        sendingIntent.PutParcelableArrayListExtra(global::Android.Content.Intent.ExtraStream, new List<IParcelable> { u });
                        sendingIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    }
                    intentList.Add(new LabeledIntent(sendingIntent, app.ActivityInfo.PackageName, app.LoadLabel(pm), app.Icon));
                }
            } else
            {
                foreach (var app in activities)
                {
                    var sendingIntent = new Intent(global::Android.Content.Intent.ActionSendto);
                    sendingIntent.SetComponent(new ComponentName(app.ActivityInfo.PackageName, app.ActivityInfo.Name));
                    sendingIntent.PutExtra(global::Android.Content.Intent.ExtraSubject, subjectLine);
                    sendingIntent.PutExtra(global::Android.Content.Intent.ExtraText, "What");
                    intentList.Add(new LabeledIntent(sendingIntent, app.ActivityInfo.PackageName, app.LoadLabel(pm), app.Icon));
                }
            }


            // Taken from the end of the list as in NavigateToEmail; here it stays in the list
            // passed as initial intents.
            LabeledIntent mainIntent = intentList[intentList.Count - 1];            

            var intent = Intent.CreateChooser(mainIntent, contextDescription);
            intent.PutExtra(Intent.ExtraInitialIntents, intentList.ToArray());
            rootActivity.StartActivity(intent);
        }

        /// <summary>
        /// Extracts every entry of an in-memory zip below rootPath, creating folders as needed and
        /// overwriting existing files. An entry resolving outside rootPath throws IOException
        /// partway through, and files already written remain.
        /// </summary>
        public void UnzipToPath(string rootPath, byte[] zippedFile)
        {
            using (MemoryStream stream = new MemoryStream(zippedFile))
            {
                using (Java.Util.Zip.ZipInputStream javaStream = new Java.Util.Zip.ZipInputStream(stream))
                {
                    Java.Util.Zip.ZipEntry entry = null;
                    while ((entry = javaStream.NextEntry) != null)
                    {
                        if (entry.IsDirectory)
                        {
                            // Directory entries only create the folder; some archives have none,
                            // which is why file entries create their parent below as well.
                            unzipCheckDir(resolveZipEntryPath(rootPath, entry.Name));
                        }
                        else
                        {                            
                            var outputPath = resolveZipEntryPath(rootPath, entry.Name);
                            // Files can be listed before, or without, a directory entry of their
                            // own, so the parent is created here.
                            var outputDirPath = new System.IO.FileInfo(outputPath).Directory.FullName;
                            if (!Directory.Exists(outputDirPath))
                            {
                                Directory.CreateDirectory(outputDirPath);
                            }

                            using (FileStream outputStream = new FileStream(outputPath, FileMode.Create))
                            {
                                byte[] data = new byte[1024];
                                int readBytes = -1;

                                // The Java stream's Read returns -1 at the end of the current
                                // entry, so the loop stops there; a 0 return writes nothing and
                                // reads again.
                                while ((readBytes = javaStream.Read(data, 0, 1024)) >= 0)
                                {
                                    outputStream.Write(data, 0, readBytes);
                                }
                            }
                        }
                        // Closes the current entry so that NextEntry moves on to the following
                        // one.
                        javaStream.CloseEntry();
                    }
                }
            }
        }

        /// <summary>
        /// Same extraction as the byte-array overload, reading straight from the caller's stream,
        /// which the using block disposes together with the zip reader.
        /// </summary>
        public void UnzipToPath(string rootPath, Stream zipped)
        {
            using (Java.Util.Zip.ZipInputStream javaStream = new Java.Util.Zip.ZipInputStream(zipped))
            {
                Java.Util.Zip.ZipEntry entry = null;
                while ((entry = javaStream.NextEntry) != null)
                {
                    if (entry.IsDirectory)
                    {
                        unzipCheckDir(resolveZipEntryPath(rootPath, entry.Name));
                    }
                    else
                    {
                        var outputPath = resolveZipEntryPath(rootPath, entry.Name);
                        var outputDirPath = new System.IO.FileInfo(outputPath).Directory.FullName;
                        if (!Directory.Exists(outputDirPath))
                        {
                            Directory.CreateDirectory(outputDirPath);
                        }

                        using (FileStream outputStream = new FileStream(outputPath, FileMode.Create))
                        {
                            byte[] data = new byte[1024];
                            int readBytes = -1;

                            while ((readBytes = javaStream.Read(data, 0, 1024)) >= 0)
                            {
                                outputStream.Write(data, 0, readBytes);
                            }
                        }
                    }
                    javaStream.CloseEntry();
                }
            }
        }

        /// <summary>
        /// Gives the full target path of an entry and refuses entries that resolve outside the
        /// root. For root "/out", "a/b.txt" gives "/out/a/b.txt", while "../x.txt" resolves to
        /// "/x.txt" and throws IOException.
        /// </summary>
        private static string resolveZipEntryPath(string rootPath, string entryName)
        {
            // An empty root means the current directory; GetFullPath removes "." and ".."
            // segments, so the check below tests the resolved location.
            var fullRoot = System.IO.Path.GetFullPath(string.IsNullOrEmpty(rootPath) ? "." : rootPath);
            var fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(fullRoot, entryName));
            var separator = System.IO.Path.DirectorySeparatorChar.ToString();
            // The trailing separator stops a sibling such as "/out2/x" from passing the prefix
            // test for "/out".
            var rootWithSeparator = fullRoot.EndsWith(separator) ? fullRoot : fullRoot + separator;
            // An entry resolving to the root itself is accepted, since it does not start with the
            // root plus separator.
            if (!fullPath.StartsWith(rootWithSeparator, StringComparison.Ordinal) && fullPath != fullRoot)
            {
                throw new IOException("Zip entry is outside of the target directory: " + entryName);
            }
            return fullPath;
        }

        private void unzipCheckDir(string path)
        {
            if(!DirectoryExists(path))
            {
                CreateDirectory(path);
            }
        }

        /// <summary>
        /// Builds the whole archive in memory and returns its bytes, so the size of the folder
        /// bounds the memory used. Entries are named from the zipped folder's own name, for example
        /// "MyGame/a.txt".
        /// </summary>
        public byte[] ZipDirectory(string pathOfDirectory)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (Java.Util.Zip.ZipOutputStream zipOutputStream = new Java.Util.Zip.ZipOutputStream(ms))
                {
                    bool doFolder = false;
                    // doFolder starts false so that the top folder gets no entry of its own; its
                    // name is used as the prefix instead.
                    addFileToZip(string.Empty, pathOfDirectory, zipOutputStream, ref doFolder);
                    // Make sure we write out the rest of the compressed stream
                    zipOutputStream.Finish();
                    // Read after Finish so that the final compressed data and central directory
                    // are already in the memory stream.
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds a file, or recursively a folder, under the entry prefix growingPath. doFolder is
        /// passed by reference so that once the top folder has been seen, every nested folder
        /// writes an entry ending in "/".
        /// </summary>
        private void addFileToZip(string growingPath, string filePathToAdd, Java.Util.Zip.ZipOutputStream zos, ref bool doFolder)
        {
            if(IsDirectory(filePathToAdd))
            {
                if(doFolder)
                {
                    var name = FileNameFromPath(filePathToAdd);
                    // For example, zipping "/s/MyGame" and reaching "/s/MyGame/sub" writes the
                    // folder entry "MyGame/sub/".
                    zos.PutNextEntry(new Java.Util.Zip.ZipEntry(growingPath + "/" + name + "/"));
                    zos.CloseEntry();
                } else
                {
                    doFolder = true;
                }
                // Folders recurse through addFolderToZip and never reach the file-copy code below.
                addFolderToZip(growingPath, filePathToAdd, zos, ref doFolder);
                return;
            }

            // A file passed directly as the top-level path gets the prefix "" and so the entry
            // name "/" plus its file name.
            string fileName = FileNameFromPath(filePathToAdd);
            var buffer = new byte[1024];
            int bytesRead = 0;

            using (System.IO.FileStream fs = new System.IO.FileStream(filePathToAdd, System.IO.FileMode.Open))
            {
                zos.PutNextEntry(new Java.Util.Zip.ZipEntry(growingPath + "/" + fileName));

                // Copies 1024 bytes at a time until Read returns 0 at end of file.
                while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    zos.Write(buffer, 0, bytesRead);
                }
                zos.CloseEntry();
            }
        }

        /// <summary>
        /// Adds each direct child of the folder, passing the prefix down. At the top, growingPath
        /// is empty, so the folder's own name becomes the prefix; deeper, it is appended to the
        /// prefix.
        /// </summary>
        private void addFolderToZip(string growingPath, string folderPathToAdd, Java.Util.Zip.ZipOutputStream zos, ref bool doFolder)
        {
            // Subfolders come before files, and each child is rebuilt from the folder path plus
            // its name joined with "/".
            var res = EnumerateDirectory(folderPathToAdd, FileEnumerationType.Files | FileEnumerationType.SubDirectories);
            string folderName = FileNameFromPath(folderPathToAdd);

            for(var i = 0; i < res.Count; ++i)
            {
                var filePath = res[i];
                var fileName = FileNameFromPath(filePath);
                
                // For example, "/s/MyGame/sub/b.txt" is reached with prefix "MyGame/sub" and
                // stored as "MyGame/sub/b.txt".
                if(string.IsNullOrEmpty(growingPath))
                    addFileToZip(folderName, folderPathToAdd + "/" + fileName, zos, ref doFolder);
                else
                    addFileToZip(growingPath + "/" + folderName, folderPathToAdd + "/" + fileName, zos, ref doFolder);
            }
        }

        /// <summary>
        /// Unlike the one-argument overload, a non-recursive delete throws IOException when the
        /// folder is not empty.
        /// </summary>
        public void DeleteDirectory(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        public string GetLocalSetting(string settingName)
        {
            // Every setting shares one private preference file named "Settings"; a missing key
            // returns null.
            var pref = Application.Context.GetSharedPreferences("Settings", FileCreationMode.Private);
            return pref.GetString(settingName, null);
        }

        public void SetLocalSetting(string settingName, string value)
        {
            var pref = Application.Context.GetSharedPreferences("Settings", FileCreationMode.Private);
            var edit = pref.Edit();                    
            edit.PutString(settingName, value);
            // Commit writes synchronously, so the value is stored by the time this method returns.
            edit.Commit();
        }

        /// <summary>
        /// Returns true only when every listed permission is granted; an empty list gives true.
        /// Below API 23 the support library checker is used, otherwise the package manager.
        /// </summary>
        private bool HasPermissions(List<string> permissionsToQuery)
        {
            if ((int)Build.VERSION.SdkInt < 23)
            {
                foreach(var querying in permissionsToQuery)
                {
                    if (PermissionChecker.CheckSelfPermission(rootActivity, querying) != (int)Permission.Granted)
                    {
                        return false;
                    }
                }
            } else
            {
                foreach (var querying in permissionsToQuery)
                {
                    if (rootActivity.PackageManager.CheckPermission(querying, rootActivity.PackageName) != Permission.Granted)
                    {
                        return false;
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Returns true when a request was sent, which needs API 23 or later and at least one
        /// permission. The result arrives later on the activity with request code 1.
        /// </summary>
        private bool RequestPermissions(List<string> permissionsToQuery)
        {
            if ((int)Build.VERSION.SdkInt >= 23 && permissionsToQuery.Count > 0)
            {
                rootActivity.RequestPermissions(permissionsToQuery.ToArray(), 1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runtime permission requests exist from API 23, so older devices report that nothing can
        /// be requested.
        /// </summary>
        private bool CanRequestPermissions()
        {
            if((int)Build.VERSION.SdkInt < 23)
            {
                return false;
            }
            return true;
        }

        public bool HasGeneralPermissions(GeneralPermissions permissions)
        {
            // For example, Internet | NetworkState checks both manifest permissions, and no flags
            // checks none and gives true.
            return HasPermissions(ConvertToAndroidPermissions(permissions));
        }

        public bool CanRequestGeneralPermissions(GeneralPermissions permissions)
        {
            // The requested permissions do not change the answer; only the API level decides.
            return CanRequestPermissions();
        }

        /// <summary>
        /// Returns whether the request was sent; the answer arrives later with request code 1.
        /// </summary>
        public bool RequestGeneralPermissions(GeneralPermissions permissions)
        {
            return RequestPermissions(ConvertToAndroidPermissions(permissions));
        }

        /// <summary>
        /// Games are kept under the shared Documents folder (see DefaultGameLocation).
        /// </summary>
        public FileSystemLocationType DefaultGamesDirectoryLocation
        {
            get { return FileSystemLocationType.GlobalExternalDocuments; }
        }

        public bool HasDirectoryPermissions(FileSystemLocationType fileLocationType)
        {
            // For example, AppExternal on API 19 or later maps to no permissions, so it always
            // reports them as held.
            return HasPermissions(ConvertToAndroidPermissions(fileLocationType));
        }

        public bool CanRequestDirectoryPermissions(FileSystemLocationType fileLocationType)
        {
            // As with general permissions, only the API level decides.
            return CanRequestPermissions();
        }

        /// <summary>
        /// Returns whether the request was sent; the answer arrives later with request code 1.
        /// </summary>
        public bool RequestDirectoryPermissions(FileSystemLocationType fileLocationType)
        {
            return RequestPermissions(ConvertToAndroidPermissions(fileLocationType));
        }

        /// <summary>
        /// Each flag is tested with a full-mask comparison, so a combined flag only matches when
        /// all its bits are set.
        /// </summary>
        private List<string> ConvertToAndroidPermissions(GeneralPermissions permission)
        {
            List<string> permissionsToQuery = new List<string>();
            // For example, Internet | NetworkState adds both permissions, in this order.
            if ((permission & GeneralPermissions.Internet) == GeneralPermissions.Internet)
            {
                permissionsToQuery.Add(global::Android.Manifest.Permission.Internet);
            }

            if ((permission & GeneralPermissions.NetworkState) == GeneralPermissions.NetworkState)
            {
                permissionsToQuery.Add(global::Android.Manifest.Permission.AccessNetworkState);
            }

            return permissionsToQuery;
        }

        /// <summary>
        /// The app's own folders need no permission (its external folder from API 19 on); the
        /// shared Documents and Downloads folders need reading and writing external storage.
        /// </summary>
        private List<string> ConvertToAndroidPermissions(FileSystemLocationType fileLocationType)
        {
            List<string> permissionsToQuery = new List<string>();
            // For example, GlobalExternalDocuments adds read and write storage, while any other
            // location on API 19 and later adds nothing.
            if (fileLocationType == FileSystemLocationType.GlobalExternalDocuments
                || fileLocationType == FileSystemLocationType.GlobalExternalDownloads
                || (fileLocationType == FileSystemLocationType.AppExternal && (int)Build.VERSION.SdkInt < 19))
            {
                permissionsToQuery.Add(global::Android.Manifest.Permission.ReadExternalStorage);
                permissionsToQuery.Add(global::Android.Manifest.Permission.WriteExternalStorage);
            }

            return permissionsToQuery;
        }

        /// <summary>
        /// From API 19 the public Documents folder is asked for by name; earlier it is built as
        /// "/Documents" under external storage.
        /// </summary>
        private Java.IO.File GetDocumentsFolder()
        {
            if((int)Build.VERSION.SdkInt >= 19)
            {
                return global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDocuments);
            }
            return new Java.IO.File(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/Documents");
        }

        public void RenameDirectory(string pathToDirectory, string newDirectoryName)
        {
            // The second argument is the whole destination path, not just a new name for the last
            // segment.
            Directory.Move(pathToDirectory, newDirectoryName);
        }

        public void RenameFile(string pathToFile, string pathToNewFile)
        {
            // File.Move throws IOException when a file already exists at the destination.
            System.IO.File.Move(pathToFile, pathToNewFile);
        }

        public void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs = true)
        {
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDirName);

            // Check if the source directory exists
            if (!dir.Exists)
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destDirName);

            // Get the files in the source directory and copy to the destination directory
            FileInfo[] files = dir.GetFiles();
            // Overwrite is false, so an existing file at the destination throws IOException and
            // stops the copy partway.
            foreach (FileInfo file in files)
            {
                string targetFilePath = Path.Combine(destDirName, file.Name);
                file.CopyTo(targetFilePath, false);
            }

            // If recursive and copying subdirectories, recursively call this method
            if (copySubDirs)
            {
                foreach (DirectoryInfo subDir in dirs)
                {
                    string newDestinationDir = Path.Combine(destDirName, subDir.Name);
                    // Recurses with the same flag, so a deep copy continues into every level
                    // below.
                    CopyDirectory(subDir.FullName, newDestinationDir, copySubDirs);
                }
            }
        }

        public void MoveDirectory(string curDirectory, string newLocation)
        {
            Directory.Move(curDirectory, newLocation);            
        }

        /// <summary>
        /// Gives the public Documents or Downloads folder path with true; any other location gives
        /// an empty path and false.
        /// </summary>
        public bool TryGetPathToCommonLocation(CommonFileLocations location, out string path)
        {
            switch(location)
            {
                case CommonFileLocations.Documents:
                {
                    path = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDocuments).AbsolutePath;
                    return true;                    
                }
                case CommonFileLocations.Downloads:
                {
                    path = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                    return true;
                }
                default:
                {
                    path = "";
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads a system setting that marks a test device; a lookup exception is logged and
        /// treated as absent. Only a value equal to "true" ignoring case, such as "TRUE", gives
        /// true.
        /// </summary>
        public bool IsTestDevice()
        {
            string testLabSetting = string.Empty;

            try
            {
                testLabSetting = Settings.System.GetString(rootActivity.ContentResolver, "firebase.test.lab");
            }
            catch (Exception e)
            {
                log.LogCritical("Exception {0} caught while trying to determine if test device", e.ToString());
            }

            if(string.IsNullOrEmpty(testLabSetting))
            {
                log.LogCritical("firebase.test.lab evaluated null or empty, not test device");
                return false;
            }
            log.LogCritical("firebase.test.lab evaluated as {0}", testLabSetting);
            // ToLowerInvariant makes the comparison independent of the device's culture.
            return testLabSetting.ToLowerInvariant().Equals("true");
        }

        public string GetUniqueDeviceIdentifier()
        {
            // Reads the Android ID setting through the application's content resolver.
            return global::Android.Provider.Settings.Secure.GetString(rootActivity.ApplicationContext.ContentResolver, global::Android.Provider.Settings.Secure.AndroidId);
        }

        public string GetDeviceModel()
        {
            return global::Android.OS.Build.Model;
        }

        public string GetDeviceOS()
        {
            return global::Android.OS.Build.VERSION.Release;
        }

        /// <summary>
        /// The clone gets the same activity and callbacks only; it has no provider, log or
        /// analytics until its own Initialize and PostInitialize run.
        /// </summary>
        public IFileSystemAccessor Clone()
        {
            return new AndroidFileSystemAccessor(rootActivity, activityCallbacks);
        }

        /// <summary>
        /// Creates the per-game folder under local application data on first use and returns its
        /// path each time.
        /// </summary>
        public string GetAppPrivateFolderPath(string gameName)
        {            
            var localAppDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string gameDirectory = System.IO.Path.Combine(localAppDataFolder, gameName);
            if(!DirectoryExists(gameDirectory))
           {
                CreateDirectory(gameDirectory);
           }                        
            return gameDirectory;
        }

        /// <summary>
        /// Empties a folder, or deletes it when alsoDeleteFolder is set; a missing folder is
        /// created unless it is to be deleted.
        /// </summary>
        public void SafeDeleteDirectoryContents(string directoryPath, bool alsoDeleteFolder = false)
        {
            if (Directory.Exists(directoryPath))
            {
                var otherDirectories = Directory.EnumerateDirectories(directoryPath);
                var otherFiles = Directory.EnumerateFiles(directoryPath);
                // An already empty folder is left untouched unless the folder itself is to be
                // deleted.
                if (otherDirectories.Count() == 0 && otherFiles.Count() == 0 && ! alsoDeleteFolder)
                {
                    return;
                }
                    string temp = directoryPath;
                    int number = 0;
                    const string deleting = "_deleting_";
                    // The folder is first renamed to a free name, for example "/g/lv" to
                    // "/g/lv_deleting_0", or "_deleting_1" if that exists, so the original path is
                    // freed before the recursive delete.
                    string deletePath = temp + deleting + number;

                    while (Directory.Exists(deletePath))
                    {
                        number++;
                        deletePath = temp + deleting + number;
                    }
                    Directory.Move(temp, deletePath);
                    Directory.Delete(deletePath, true);
                if (!alsoDeleteFolder)
                {
                    // Recreated empty under the original name, since the move took the old folder
                    // away.
                    Directory.CreateDirectory(temp);
                }
            }
            else if (!alsoDeleteFolder)
            {
                // The missing folder is created so that the caller ends with an empty folder
                // either way.
                Directory.CreateDirectory(directoryPath);
            }
        }

        public DateTime FileLastModified(string pathToFile)
        {
            // UTC, so results do not depend on the device's time zone.
            return System.IO.File.GetLastWriteTimeUtc(pathToFile);
        }

        /// <summary>
        /// Same archive layout as the byte-array overload, written to the caller's stream instead
        /// of memory.
        /// </summary>
        public void ZipDirectory(string pathToZip, Stream outputStream)
        {
            using (Java.Util.Zip.ZipOutputStream zipOutputStream = new Java.Util.Zip.ZipOutputStream(outputStream))
            {
                // False for the same reason as in the byte-array overload: the top folder gets no
                // entry of its own.
                bool doFolder = false;
                addFileToZip(string.Empty, pathToZip, zipOutputStream, ref doFolder);
                // Make sure we write out the rest of the compressed stream
                zipOutputStream.Finish();                
            }
        }
    }
}
