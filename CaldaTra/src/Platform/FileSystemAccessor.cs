/*
 * Declares the platform layer for files and device services, and the enums that steer it. Paths
 * pass through IFileSystemAccessor as strings. Single-file reads, writes and existence checks also
 * take a FileDriveTypeDefinition for the kind of storage, while directory and zip members take
 * plain paths. Native pickers are asynchronous and return result objects, and permissions come as
 * has, can-request and request members for general and directory permissions. Several enums carry
 * alias members that share an earlier member's value, so a switch over them sees only that value.
 */
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CaldaTra.Platform
{
    public enum CommonFileLocations
    {
        Documents,
        Downloads
    }

    /// <summary>
    /// Only four distinct values, 0 to 3, exist; every later member is an alias of one of them. For
    /// example HardDrive == Game == Packaged == 0, so a switch can have just one case for them all.
    /// Enum.ToString on an aliased value may print any of the names that share it.
    /// </summary>
    public enum FileDriveType
    {
        Packaged,
        EmbeddedInAssembly,
        Asset,
        ActuallyEmbededInAssemblySinceEmbeddedInAssemblyIsDumbOnWindowsWtfGarvedexWhy,

        // The Android accessor and the app name the same kinds differently. Files on the device's
        // storage, opened by their full path:
        Game = Packaged,
        HardDrive = Packaged,
        User = Packaged,
        Temp = Packaged,
        Internal = Packaged,
        InternalDocuments = Packaged,
        InternalStorage = Packaged,
        AppData = Packaged,
        Local = Packaged,
        Base = Packaged,
        /// <summary>
        /// AssetContent is Asset, value 2.
        /// </summary>
        AssetContent = Asset,
        // Files read from an assembly's manifest resources:
        Resources = EmbeddedInAssembly,
        /// <summary>
        /// The only alias of the fourth member, value 3.
        /// </summary>
        MonogameEmbeddedContent = ActuallyEmbededInAssemblySinceEmbeddedInAssemblyIsDumbOnWindowsWtfGarvedexWhy
    }

    /// <summary>
    /// Read is 1 and Write is 2, so read-and-write is 3. There is no named zero member, so an empty
    /// set is just (FileLocationPermissions)0.
    /// </summary>
    [Flags]
    public enum FileLocationPermissions
    {
        Read = 1 << 0,
        Write = 1 << 1,
    }

    /// <summary>
    /// Plain enum from 0 to 3; AppInternal, being 0, is also the default of an unset field.
    /// </summary>
    public enum FileSystemLocationType
    {
        AppInternal,
        AppExternal,
        GlobalExternalDocuments,
        GlobalExternalDownloads
    }

    /// <summary>
    /// Internet is 1 and NetworkState is 2, so a caller can pass both as Internet | NetworkState,
    /// value 3.
    /// </summary>
    [Flags]
    public enum GeneralPermissions
    {
        Internet = 1 << 0,
        NetworkState = 1 << 1
    }

    /// <summary>
    /// None is 0, with one bit per type: AudioWav 1, Zip 2, PGD 4. Wav and Binary reuse 1 and 4, so
    /// for example Zip | PGD is 6.
    /// </summary>
    [Flags]
    public enum NativeFilePickerFileTypeFilter
    {
        None = 0,
        AudioWav = 1 << 0,
        Zip = 1 << 1,
        PGD = 1 << 2,

        // The other version's names: a game export is a PGD file.
        Wav = AudioWav,
        Binary = PGD,
    }

    /// <summary>
    /// Directory 1 and File 2 make All 3, and Recursive is bit 4, so File | Recursive is 6 and All
    /// | Recursive is 7. Every later name is an alias of 1, 2 or 3, so none of them carries the
    /// Recursive bit.
    /// </summary>
    [Flags]
    public enum FileEnumerationType
    {
        Directory = 1 << 0,
        File = 1 << 1,
        All = Directory | File,
        /// <summary>
        /// Added to the others to list everything below the folder, not only its direct children.
        /// </summary>
        Recursive = 1 << 2,

        // The same kinds under the names the Android accessor and the app use; paths are full paths.
        SubDirectories = Directory,
        DirectoriesOnly = Directory,
        DirectoriesAbsolute = Directory,
        Files = File,
        FilesOnly = File,
        FilesAbsolute = File,
        FilesAndDirectories = All,
        FilesRelative = File
    }

    /// <summary>
    /// As an ISystem, the accessor gets the same Initialize and PostInitialize setup as the other
    /// systems.
    /// </summary>
    public interface IFileSystemAccessor : ISystem
    {
        FileSystemLocationType DefaultGamesDirectoryLocation { get; }

        Stream FileReadStream(string path, FileDriveTypeDefinition location);
        Stream FileWriteStream(string path, FileDriveTypeDefinition location);

        bool PlatformSupportsNativeFilePicker();
        /// <summary>
        /// Returns a Task, so callers await the result object. pathAfterStartLocation defaults to
        /// empty and allowMultiple to false, so by default a single file is picked.
        /// </summary>
        Task<NativeReadFilePickerResult> FileReadStreamWithDialogPicker(string pickerDisplayTitle, CommonFileLocations startLocationRoot, NativeFilePickerFileTypeFilter extensionType, string pathAfterStartLocation = "", bool allowMultiple = false);

        Task<NativeDirectoryPickerResult> DirectoryPathWithDialogPicker(string pickerDisplayTitle, CommonFileLocations startLocationRoot, string pathAfterStartLocation = "");
        /// <summary>
        /// Unlike the read picker, pathAfterStartLocation has no default here, so every call must
        /// pass it.
        /// </summary>
        Task<NativeWriteFilePickerResult> FileWriteStreamWithWithDialogPicker(string pickerDisplayTitle, string defaultFileName, CommonFileLocations startLocationRoot, string pathAfterStartLocation, NativeFilePickerFileTypeFilter extensionType);

        bool FileExists(string path, FileDriveTypeDefinition location);
        /// <summary>
        /// Takes FileEnumerationType flags, for example Files | Recursive, value 6.
        /// </summary>
        List<string> EnumerateDirectory(string path, FileEnumerationType enumerationType);

        /// <summary>
        /// Takes the FileDriveType enum rather than a definition, so all aliases of a value give
        /// the same answer; HardDrive and User both arrive as Packaged.
        /// </summary>
        string DefaultGameLocation(FileDriveType driveType);
        string AbsolutePathFromRelative(string relativePath, FileDriveTypeDefinition location);

        bool IsFile(string path);
        bool IsDirectory(string path);

        bool DirectoryExists(string path);
        /// <summary>
        /// DeleteDirectory is overloaded: this form takes an explicit recursive flag, and the
        /// one-argument form below takes none.
        /// </summary>
        void DeleteDirectory(string path, bool recursive);

        string DirectoryNameFromPath(string path);
        string DirectoryNameFromPathActual(string path);
        string FileNameFromPath(string path);

        void CreateDirectory(string path);
        void DeleteDirectory(string path);
        /// <summary>
        /// copySubDirs defaults to true, so two-argument calls pass true.
        /// </summary>
        void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs = true);
        void SafeDeleteDirectoryContents(string directoryPath, bool alsoDeleteFolder = false);

        void DeleteFile(string path);

        DateTime FileLastModified(string pathToFile);

        void RenameDirectory(string pathToDirectory, string newDirectoryName);
        void RenameFile(string pathToFile, string pathToNewFile);

        void MoveDirectory(string curDirectory, string newLocation);

        /// <summary>
        /// The assembly arrives as raw bytes, not a path, and GetTypeFromAssembly looks a type up
        /// by a name string.
        /// </summary>
        void LoadAssembly(byte[] assembly);
        Type GetTypeFromAssembly(string typeName);

        string ConvertToPlatformSpecificPath(string path);

        /// <summary>
        /// Zipping and unzipping each have a byte-array form and a Stream form. The byte-array
        /// ZipDirectory returns the archive, while the Stream form writes into outputStream.
        /// </summary>
        byte[] ZipDirectory(string pathOfDirectory);
        void ZipDirectory(string pathToZip, Stream outputStream);

        void UnzipToPath(string rootPath, byte[] zipped);
        void UnzipToPath(string rootPath, Stream zipped);
        void NavigateToUrl(string url);

        bool PlatformSupportsNavigateToEmail();

        void ConvertFromJPGtoPNG(Stream input, Stream output);
        byte[] ConvertFromImageToByteArray(Stream input, Stream output);

        void NavigateToEmail(string emailAddress, string subjectLine, string messageBody, string contextDescription, string attachmentFilePath = "");
        void NavigateToShare(string type, string subjectLine, string contextDescription, string attachmentFilePath = "");

        string GetLocalSetting(string settingName);
        void SetLocalSetting(string settingName, string value);

        bool HasGeneralPermissions(GeneralPermissions permissions);
        bool RequestGeneralPermissions(GeneralPermissions permissions);
        bool CanRequestGeneralPermissions(GeneralPermissions permissions);
        bool HasDirectoryPermissions(FileSystemLocationType fileLocationType);
        bool CanRequestDirectoryPermissions(FileSystemLocationType fileLocationType);
        bool RequestDirectoryPermissions(FileSystemLocationType fileLocationType);

        /// <summary>
        /// Try pattern: path is an out string paired with the bool result.
        /// </summary>
        bool TryGetPathToCommonLocation(CommonFileLocations location, out string path);

        bool IsTestDevice();

        string GetAppPrivateFolderPath(string gameName);

        string GetUniqueDeviceIdentifier();

        string GetDeviceModel();

        string GetDeviceOS();

        IFileSystemAccessor Clone();
    }
}
