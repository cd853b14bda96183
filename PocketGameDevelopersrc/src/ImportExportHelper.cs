/*
 * Imports a packed game from a stream into the internal documents game storage. The public entry
 * copies the stream to a file named ImportedGame inside Downloads/Temp and hands that path to the
 * private worker. The worker reads the whole file into memory, wipes and recreates the same Temp
 * folder, and unzips the bytes there. It then moves the single top-level folder it finds into
 * Downloads, under a name that does not collide with an existing folder. The worker signals
 * failure by recording the exception and returning false, while the entry rethrows anything raised
 * by its own setup or copy steps.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace PocketGameDeveloper.src
{
    public static class ImportExportHelper
    {
        /// <summary>
        /// Copies the .pgd stream into the temp unzip folder under Downloads, then unpacks it into
        /// a new game folder beside it (ImportedGame, then ImportedGame(1), ...).
        /// </summary>
        public static void ImportPGDStreamToInternalDocumentsFolder(Stream pgdStream, ISystemProvider systemProvider)
        {
            // Fetched before the try so that the catch block can log through it.
            var analytics = systemProvider.GetSystem<IAnalyticsSystem>();
            var fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

            try
            {
                analytics.CrashLog("ImportPGDStreamToInternalDocumentsFolder: Starting game import from stream");

                // Setup the paths we need
                string defaultGameDirectory = fileSystem.DefaultGameLocation(FileDriveType.InternalDocuments);

                analytics.CrashLog("ImportPGDStreamToInternalDocumentsFolder: Default game directory = " + defaultGameDirectory);

                // Resulting layout: the default game location's Downloads folder receives imported
                // games, and its Temp subfolder is scratch space for both the copy and the unzip.
                string internalDocumentsDirectoryToUnzipTo = Path.Combine(defaultGameDirectory, "Downloads");

                analytics.CrashLog("ImportPGDStreamToInternalDocumentsFolder: Directory to unzip to = " + internalDocumentsDirectoryToUnzipTo);

                string temporaryInternalDocumentsDirectory = Path.Combine(internalDocumentsDirectoryToUnzipTo, "Temp");

                analytics.CrashLog("ImportPGDStreamToInternalDocumentsFolder: Temporary unzip directory = " + temporaryInternalDocumentsDirectory);

                // Clean up any existing temp directory
                if (fileSystem.DirectoryExists(temporaryInternalDocumentsDirectory))
                {
                    analytics.CrashLog("ImportPGDStreamToInternalDocumentsFolder: Cleaning up existing temp directory");
                    fileSystem.DeleteDirectory(temporaryInternalDocumentsDirectory);
                }

                analytics.CrashLog("ImportPGDStreamToInternalDocumentsFolder: Creating temp directory");
                // The folder must exist before FileWriteStream writes the copy into it.
                fileSystem.CreateDirectory(temporaryInternalDocumentsDirectory);
                analytics.CrashLog("ImportPGDStreamToInternalDocumentsFolder: Temp directory created successfully");

                string pgdCopyPath = Path.Combine(temporaryInternalDocumentsDirectory, "ImportedGame");
                // The incoming stream is written out in full, and the write stream is disposed,
                // before the worker opens the same path for reading.
                using (var copyStream = fileSystem.FileWriteStream(pgdCopyPath, new FileDriveTypeDefinition(FileDriveType.InternalDocuments)))
                {
                    pgdStream.CopyTo(copyStream);
                }

                // The worker's bool becomes a count of 1 or 0 that is only logged. A failure
                // handled inside the worker does not throw here, so callers of this method cannot
                // tell that kind of failure from success.
                int importCount = ImportGameFromPathToFolderDirectory(pgdCopyPath, temporaryInternalDocumentsDirectory, internalDocumentsDirectoryToUnzipTo, systemProvider) ? 1 : 0;
                analytics.CrashLog($"ImportPGDStreamToInternalDocumentsFolder: Import count = {importCount}");
            }
            catch (Exception e)
            {
                // Logs the exception's type, message and stack trace, records it, then rethrows,
                // so failures in path setup, folder creation or the copy reach the caller.
                analytics?.CrashLog("ImportPGDStreamToInternalDocumentsFolder: ERROR - " + e.GetType().Name + ": " + e.Message);
                analytics?.CrashLog("ImportPGDStreamToInternalDocumentsFolder: Stack trace: " + e.StackTrace);
                systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordException(e);
                throw;
            }
        }

        /// <summary>
        /// Returns true only when the unzip produced exactly one folder and that folder was moved
        /// into directoryToUnzipTo. Every exception, including those rethrown by the inner catch
        /// blocks, ends in the outer catch, which records it and returns false.
        /// </summary>
        private static bool ImportGameFromPathToFolderDirectory(string pathToFolderDirectory, string temporaryUnzipDir, string directoryToUnzipTo, ISystemProvider systemProvider)
        {
            var fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            var analytics = systemProvider.GetSystem<IAnalyticsSystem>();

            try
            {
                analytics.CrashLog("ImportGameFromPathToFolderDirectory: Starting import from " + pathToFolderDirectory);

                // We calculate these paths once, as we are moving from one storage type to another, and will potentially collide
                var readPath = pathToFolderDirectory;
                // The output folder is named after the file being read, so an import started by
                // the entry method lands under ImportedGame.
                string inputFileName = fileSystem.FileNameFromPath(readPath);

                analytics.CrashLog("ImportGameFromPathToFolderDirectory: Imported file name = " + inputFileName);

                string directoryOutputPath = Path.Combine(directoryToUnzipTo, inputFileName);

                analytics.CrashLog("ImportGameFromPathToFolderDirectory: Attempt output path = " + directoryOutputPath);

                string finalOutputPath = directoryOutputPath;
                int duplicateCounter = 1;

                // Probing appends a counter to the base name, not to the last candidate. With
                // ImportedGame and ImportedGame(1) already present, the tries go ImportedGame,
                // ImportedGame(1), ImportedGame(2), and the first missing one is used. The name is
                // fixed here, before the unzip or the move.
                while (fileSystem.DirectoryExists(finalOutputPath))
                {
                    finalOutputPath = directoryOutputPath + "(" + duplicateCounter.ToString() + ")";
                    analytics.CrashLog("ImportGameFromPathToFolderDirectory: Directory exists, trying duplicate path " + finalOutputPath);
                    duplicateCounter++;
                }

                analytics.CrashLog("ImportGameFromPathToFolderDirectory: Final output path = " + finalOutputPath);

                // Read binary info out of zip file
                try
                {
                    analytics.CrashLog("ImportGameFromPathToFolderDirectory: Opening read stream from " + readPath);
                    using (var readStream = fileSystem.FileReadStream(readPath, new FileDriveTypeDefinition(FileDriveType.InternalDocuments)))
                    {
                        var length = readStream.Length;
                        analytics.CrashLog($"ImportGameFromPathToFolderDirectory: Read stream opened, length = {length} bytes");

                        // The buffer is sized from the stream length, so the whole archive is held
                        // in memory. This must happen before the next steps delete the temporary
                        // folder that contains the file being read.
                        var readBytes = new byte[length];
                        var bytesRead = readStream.Read(readBytes, 0, (int)length);
                        analytics.CrashLog($"ImportGameFromPathToFolderDirectory: Read {bytesRead} bytes from stream");

                        // Now write to temp dir and unzip from memory
                        analytics.CrashLog("ImportGameFromPathToFolderDirectory: Deleting temporary directory " + temporaryUnzipDir);
                        // Clearing the folder removes the copied archive too, so from here on the
                        // bytes in memory are the only copy, and the folder holds only what the
                        // unzip writes.
                        fileSystem.DeleteDirectory(temporaryUnzipDir);
                        analytics.CrashLog("ImportGameFromPathToFolderDirectory: Creating temporary directory " + temporaryUnzipDir);
                        fileSystem.CreateDirectory(temporaryUnzipDir);

                        analytics.CrashLog($"ImportGameFromPathToFolderDirectory: Unzipping {bytesRead} bytes to {temporaryUnzipDir}");
                        fileSystem.UnzipToPath(temporaryUnzipDir, readBytes);
                        analytics.CrashLog("ImportGameFromPathToFolderDirectory: Unzip completed successfully");
                    }
                }
                catch (Exception e)
                {
                    analytics.CrashLog("ImportGameFromPathToFolderDirectory: ERROR during unzip - " + e.GetType().Name + ": " + e.Message);
                    analytics.CrashLog("ImportGameFromPathToFolderDirectory: Stack trace: " + e.StackTrace);
                    // Rethrown to the outer catch, which records the exception and turns it into a
                    // false return.
                    throw;
                }

                // Get the name of the directory we created
                analytics.CrashLog("ImportGameFromPathToFolderDirectory: Enumerating unzipped directories in " + temporaryUnzipDir);
                var unzippedDirs = fileSystem.EnumerateDirectory(temporaryUnzipDir, FileEnumerationType.DirectoriesOnly);
                analytics.CrashLog($"ImportGameFromPathToFolderDirectory: Found {unzippedDirs.Count} unzipped directories");

                // A valid package unzips to exactly one top-level folder. Zero or several folders
                // are logged by name and recorded as an InvalidDataException, and the extracted
                // files stay in Temp until the next import clears it.
                if (unzippedDirs.Count != 1)
                {
                    var message = $"Trying to import from temp unzip and it has contents of {unzippedDirs.Count}";
                    analytics.CrashLog("ImportGameFromPathToFolderDirectory: ERROR - " + message);
                    for (int i = 0; i < unzippedDirs.Count; i++)
                    {
                        analytics.CrashLog($"ImportGameFromPathToFolderDirectory: Unzipped item {i}: {unzippedDirs[i]}");
                    }
                    // At this point the zip was not exported properly
                    systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordException(new InvalidDataException(message));
                    return false;
                }

                // Move directory to an actual game directory
                var directoryMoveFrom = unzippedDirs[0];
                // The moved folder takes the collision-free name picked earlier, not the name it
                // had inside the archive.
                var directoryMoveTo = finalOutputPath;
                analytics.CrashLog("ImportGameFromPathToFolderDirectory: Moving directory from " + directoryMoveFrom + " to " + directoryMoveTo);
                try
                {
                    fileSystem.MoveDirectory(directoryMoveFrom, directoryMoveTo);
                    analytics.CrashLog("ImportGameFromPathToFolderDirectory: Move completed successfully");
                    return true;
                }
                catch (Exception e)
                {
                    analytics.CrashLog("ImportGameFromPathToFolderDirectory: ERROR during move - " + e.GetType().Name + ": " + e.Message);
                    analytics.CrashLog("ImportGameFromPathToFolderDirectory: Stack trace: " + e.StackTrace);
                    throw;
                }
            }
            catch (Exception e)
            {
                // Unlike the entry method, this catch does not rethrow, so the caller sees the
                // failure only through the false return.
                analytics.CrashLog("ImportGameFromPathToFolderDirectory: CRITICAL ERROR - " + e.GetType().Name + ": " + e.Message);
                systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordException(e);
                return false;
            }
        }
    }
}
