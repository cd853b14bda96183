/*
 * Backs up a game folder by zipping it into one file per scenario, inside a per-game folder in the
 * app's private storage. It lists those backups by parsing their file names, and restores one by
 * unzipping it beside the target and moving it into place. Every method fetches the file-system
 * accessor from the provider on each call. The log is only fetched in PostInitialize, so nothing
 * else works before that. Backups are grouped by the game folder's name alone, so renaming a game
 * also renames both its backup folder and the name prefix of every file in it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using CaldaTra.Platform;


namespace CaldaTra.Engine.Systems
{
  /// <summary>
  /// Describes one backup file. GameName, ScenarioName and BackupNumber come from the file name,
  /// while LastModified is the file's timestamp.
  /// </summary>
  public class BackupInfo
  {
    public string GameName { get; private set; }
    public string FullPathToBackup { get; private set; }

    public string ScenarioName { get; private set; }
    public DateTime LastModified { get; private set; }
    public int BackupNumber { get; private set; }

    public BackupInfo(string gameName, string fullPathToBackup, string scenarioName, DateTime lastModified, int backupNumber)
    {
      GameName = gameName;
      FullPathToBackup = fullPathToBackup;
      ScenarioName = scenarioName;
      LastModified = lastModified;
      BackupNumber = backupNumber;
    }


    /// <summary>
    /// For game MyGame, scenario Level1 and number 0 this gives "MyGame.Level1.0:" followed by the
    /// timestamp's default string form.
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0}.{1}.{2}:{3}", GameName, ScenarioName, BackupNumber, LastModified.ToString());
    }
  }


  public class BackupSystem : IBackupSystem
  {
    public const string BackupExtension = "BAK";
    public const string BackupsFolderName = "GameBackups";

    private ISystemProvider systemProvider;
    private ILogSystem log;

    public void Initialize(ISystemProvider provider)
    {
      systemProvider = provider;
    }

    public void PostInitialize(ISystemProvider provider)
    {
      log = systemProvider.GetSystem<ILogSystem>();
    }


    /// <summary>
    /// The backup number is always 0 here, so each scenario has a single backup path. A new backup
    /// replaces the old one, unless overwrite is off, in which case the method logs and returns
    /// without writing.
    /// </summary>
    public void CreateBackup(string scenarioName, string fullPathToGame, bool overwriteBackupIfExists = true)
    {
      IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

      string gameName = fileSystem.DirectoryNameFromPathActual(fullPathToGame);
      // For a game at .../MyGame and scenario Level1 this is "MyGame.Level1.0.BAK".
      string fileName = BuildBackupFileName(gameName, scenarioName, 0);

      string directoryForBackups = PathToBackupsForGame(fileSystem, fullPathToGame);
      if (!fileSystem.DirectoryExists(directoryForBackups))
      {
        fileSystem.CreateDirectory(directoryForBackups);
      }

      string pathToBackup = Path.Combine(directoryForBackups, fileName);
      log.LogInfoSource("Creating backup for game {0} at {1}", "BackupManager", fullPathToGame, pathToBackup);

      if (fileSystem.FileExists(pathToBackup, new FileDriveTypeDefinition()))
      {
        if (overwriteBackupIfExists)
        {
          log.LogInfoSource("File already exists at location but overwrite enabled, deleting old backup", "BackupManager");
          fileSystem.DeleteFile(pathToBackup);
        }
        else
        {
          log.LogCriticalSource("Can't do backup to {0} since a file already exists there!", "BackupManager", pathToBackup);
          return;
        }
      }

      // The zip is written straight into the backup file, and the using block closes the stream
      // before "Finished backup" is logged.
      using (Stream newZipStream = fileSystem.FileWriteStream(pathToBackup, new FileDriveTypeDefinition()))
      {
        fileSystem.ZipDirectory(fullPathToGame, newZipStream);
      }

      log.LogInfoSource("Finished backup", "BackupManager");
    }


    /// <summary>
    /// Returns true when the game's backup folder exists and holds at least one file of any name.
    /// The scenario name plays no part in the check.
    /// </summary>
    public bool HasBackupForScenario(string scenarioName, string fullPathToGame)
    {
      IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

      string directoryForBackups = PathToBackupsForGame(fileSystem, fullPathToGame);

      if (!fileSystem.DirectoryExists(directoryForBackups))
      {
        return false;
      }

      List<string> filesInDirectory = fileSystem.EnumerateDirectory(directoryForBackups, FileEnumerationType.File);
      if (filesInDirectory != null && filesInDirectory.Count > 0)
      {
        return true;
      }

      return false;
    }


    /// <summary>
    /// Returns false without changing anything when the backup file is missing, or when the restore
    /// folder exists and overwrite is off.
    /// </summary>
    public bool TryLoadBackup(BackupInfo backup, string pathToRestoreLocation, bool overwriteExistingGame = true)
    {
      IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

      string pathToBackup = backup.FullPathToBackup;
      log.LogCriticalSource("Attempting restore of backup {0} to location {1} with overwrite:{2}", "BackupManager", backup.ToString(), pathToRestoreLocation, overwriteExistingGame);

      if (!fileSystem.FileExists(pathToBackup, new FileDriveTypeDefinition()))
      {
        log.LogCriticalSource("Load backup of {0} failed because the file doesn't exist", "BackupManager", pathToBackup);
        return false;
      }

      // With overwrite on the existing game's folder is removed before the unzip, so the restored
      // folder can be moved into its place; a restore that then fails leaves the game missing.
      if (fileSystem.DirectoryExists(pathToRestoreLocation))
      {
        if (overwriteExistingGame == false)
        {
          log.LogCriticalSource("A game already exists in that location and overwrite is turned off, unable to restore", "BackupManager");
          return false;
        }
        else
        {
          fileSystem.SafeDeleteDirectoryContents(pathToRestoreLocation, true);
        }
      }



      //Unzip
      string temporaryGameName = pathToRestoreLocation + "_restoring";
      // Clears leftovers from an earlier restore so the single-directory check below only sees
      // this unzip.
      fileSystem.SafeDeleteDirectoryContents(temporaryGameName, false);

      // The whole backup is read into memory before unzipping, since UnzipToPath takes a byte
      // array.
      using (Stream stream = fileSystem.FileReadStream(pathToBackup, new FileDriveTypeDefinition()))
      {
        long length = stream.Length;
        byte[] fileData = new byte[length];
        stream.Read(fileData, 0, (int)length);

        fileSystem.UnzipToPath(temporaryGameName, fileData);
      }

      List<string> unzippedDirectoryContents = fileSystem.EnumerateDirectory(temporaryGameName, FileEnumerationType.Directory);
      // The unzipped temp folder must hold exactly one directory. Anything else is recorded, the
      // temp folder is removed, and false is returned.
      if (unzippedDirectoryContents.Count != 1)
      {
        log.LogCritical("Why are there multiple things here?!");
        systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordUnthrownException(new InvalidDataException("Trying to restore backup from temp unzip and it has contents of " + unzippedDirectoryContents.Count));
        fileSystem.DeleteDirectory(temporaryGameName, true);
        return false;
      }

      string directoryToMove = unzippedDirectoryContents[0];
      string moveLocation = pathToRestoreLocation;
      // The directory is moved to the restore path itself, so the restored game takes that path's
      // name whatever the folder was called inside the zip.
      fileSystem.MoveDirectory(directoryToMove, moveLocation);
      fileSystem.DeleteDirectory(temporaryGameName, true);

      return true;
    }


    /// <summary>
    /// Returns null when the game has no backup folder. Files whose names don't parse are skipped,
    /// and on equal timestamps the first one listed is kept.
    /// </summary>
    public BackupInfo GetMostRecentBackup(string fullPathToGame)
    {
      IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

      string directoryForBackups = PathToBackupsForGame(fileSystem, fullPathToGame);
      if (!fileSystem.DirectoryExists(directoryForBackups))
      {
        return null;
      }

      List<string> files = fileSystem.EnumerateDirectory(directoryForBackups, FileEnumerationType.File);
      BackupInfo mostRecentBackup = null;

      foreach (string filePath in files)
      {
        BackupInfo nextInfo;
        if (TryParseBackupInfoFromFullPath(fileSystem, filePath, out nextInfo))
        {
          if (mostRecentBackup == null || mostRecentBackup.LastModified < nextInfo.LastModified)
          {
            mostRecentBackup = nextInfo;
          }
        }
      }

      return mostRecentBackup;
    }


    public BackupInfo GetMostRecentBackupForScenario(string scenarioName, string fullPathToGame)
    {
      IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

      // Returns null when no parsed backup has this scenario name, including when the backup
      // folder is missing.
      List<BackupInfo> backupsForScenario = GetAllBackupsForScenario(scenarioName, fullPathToGame);
      BackupInfo mostRecent = null;

      foreach (BackupInfo backup in backupsForScenario)
      {
        if (mostRecent == null || backup.LastModified > mostRecent.LastModified)
        {
          mostRecent = backup;
        }
      }

      return mostRecent;
    }


    /// <summary>
    /// A missing backup folder is logged and gives an empty list, not null.
    /// </summary>
    public List<BackupInfo> GetAllBackups(string fullPathToGame)
    {
      var results = new List<BackupInfo>();

      IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

      string directoryForBackups = PathToBackupsForGame(fileSystem, fullPathToGame);
      if (!fileSystem.DirectoryExists(directoryForBackups))
      {
        log.LogCriticalSource("Tried to get all backups but directory {0} does not exist", "BackupManager", directoryForBackups);
        return results;
      }


      List<string> files = fileSystem.EnumerateDirectory(directoryForBackups, FileEnumerationType.File);
      foreach (string filePath in files)
      {
        BackupInfo parsedInfo;
        if (TryParseBackupInfoFromFullPath(fileSystem, filePath, out parsedInfo))
        {
          results.Add(parsedInfo);
        }
      }

      return results;
    }


    public List<BackupInfo> GetAllBackupsForScenario(string scenarioName, string fullPathToGame)
    {
      var results = new List<BackupInfo>();

      IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

      string directoryForBackups = PathToBackupsForGame(fileSystem, fullPathToGame);
      if (!fileSystem.DirectoryExists(directoryForBackups))
      {
        log.LogCriticalSource("Tried to get all backups but directory {0} does not exist", "BackupManager", directoryForBackups);
        return results;
      }


      List<string> files = fileSystem.EnumerateDirectory(directoryForBackups, FileEnumerationType.File);
      foreach (string filePath in files)
      {
        BackupInfo parsedInfo;
        if (TryParseBackupInfoFromFullPath(fileSystem, filePath, out parsedInfo))
        {
          // string.Equals here is an ordinal, case-sensitive comparison, so the scenario name must
          // match exactly.
          if (parsedInfo.ScenarioName.Equals(scenarioName))
          {
            results.Add(parsedInfo);
          }
        }
      }

      return results;
    }



    /// <summary>
    /// Removes everything under the game's backup folder through the accessor's safe delete.
    /// </summary>
    public void DeleteBackupsForGame(string pathToGame)
    {
      IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

      string pathToBackupsForGame = PathToBackupsForGame(fileSystem, pathToGame);
      fileSystem.SafeDeleteDirectoryContents(pathToBackupsForGame);
    }


    /// <summary>
    /// Moves a game's backups to the folder for its new name and renames each file's game prefix:
    /// "Old.Level1.0.BAK" becomes "New.Level1.0.BAK".
    /// </summary>
    public void RenameBackupsForGameRename(string oldGamePath, string newGamePath)
    {
      IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

      string pathToBackupsForOldGame = PathToBackupsForGame(fileSystem, oldGamePath);
      string pathToBackupsForNewGame = PathToBackupsForGame(fileSystem, newGamePath);
      string oldName = fileSystem.DirectoryNameFromPathActual(oldGamePath);
      string newName = fileSystem.DirectoryNameFromPathActual(newGamePath);

      log.LogInfoSource("Renaming backups from {0} to {1}", "BackupManager", oldName, newName);

      if (fileSystem.DirectoryExists(pathToBackupsForNewGame))
      {
        List<string> contentsOfNewGameBackupDir = fileSystem.EnumerateDirectory(pathToBackupsForNewGame, FileEnumerationType.File);
        // If the new name already has backups, those are kept and the old game's backups are
        // deleted rather than merged.
        if (contentsOfNewGameBackupDir.Count > 0)
        {
          string error = string.Format("Failed to rename backups from old name {0} to new name {1} since there were already backups for the new name {1}. HOW DOES THIS EVEN HAPPEN?!", oldName, newName);
          systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordUnthrownException(new InvalidOperationException(error));
          log.LogCriticalSource(error, "BackupManager");
          DeleteBackupsForGame(oldGamePath);
          return;
        }
        else
        {
          // An empty folder for the new name is removed first so the old folder can be renamed
          // onto that path.
          fileSystem.DeleteDirectory(pathToBackupsForNewGame);
        }
      }

      if (fileSystem.DirectoryExists(pathToBackupsForOldGame))
      {
        fileSystem.RenameDirectory(pathToBackupsForOldGame, pathToBackupsForNewGame);
      }
      else
      {
        //Even though nothing is there, it seems to be expected to have a directory created
        fileSystem.CreateDirectory(pathToBackupsForNewGame);
      }

      //Now since the full game name is the same for all games, backups have to rename their reference to the game name too... yikes
      List<string> newGameBackups = fileSystem.EnumerateDirectory(pathToBackupsForNewGame, FileEnumerationType.File);
      foreach (string fullPath in newGameBackups)
      {
        string fileName = fileSystem.FileNameFromPath(fullPath);
        // Only files starting with the old name are renamed. Everything after that prefix is kept
        // as it is.
        if (fileName.StartsWith(oldName, StringComparison.InvariantCulture))
        {
          string newFileName = newName + fileName.Substring(oldName.Length);
          string newFullPath = Path.Combine(pathToBackupsForNewGame, newFileName);

          fileSystem.RenameFile(fullPath, newFullPath);
        }
      }
    }


    private string PathToBackupsDirectory(IFileSystemAccessor fileSystem)
    {
      string privateFolderPath = fileSystem.GetAppPrivateFolderPath("Pocket Game Developer");
      return Path.Combine(privateFolderPath, BackupsFolderName);
    }


    /// <summary>
    /// Games in different locations that share a folder name therefore share one backup folder.
    /// </summary>
    private string PathToBackupsForGame(IFileSystemAccessor fileSystem, string fullPathToGame)
    {
      string initialPath = PathToBackupsDirectory(fileSystem);

      string gameName = fileSystem.DirectoryNameFromPathActual(fullPathToGame);
      return Path.Combine(initialPath, gameName);
    }


    /// <summary>
    /// Reads the last four dot-separated parts from the end, so a game name with dots keeps only
    /// its last part: "My.Game.Level1.0.BAK" gives game "Game". The extension is not checked.
    /// </summary>
    private bool TryParseBackupInfoFromFullPath(IFileSystemAccessor fileSystem, string fullBackupPath, out BackupInfo parsedInfo)
    {
      string fileName = fileSystem.FileNameFromPath(fullBackupPath);

      //File is expected in format  GameName.ScenarioName.BackupNumber.BAK
      string[] split = fileName.Split('.');

      // Fewer than four parts, or a non-numeric backup number, throws here. The catch logs and
      // records the error and returns false instead of rethrowing.
      try
      {
        int length = split.Length;

        string extension = split[length - 1];
        string backupNumber = split[length - 2];
        string scenarioName = split[length - 3];
        string gameName = split[length - 4];
        DateTime timestamp = fileSystem.FileLastModified(fullBackupPath);

        parsedInfo = new BackupInfo(gameName, fullBackupPath, scenarioName, timestamp, int.Parse(backupNumber));
        return true;
      }
      catch (Exception e)
      {
        string error = string.Format("Failed to parse backup info from file {0}", fileName);
        IAnalyticsSystem analytics = systemProvider.GetSystem<IAnalyticsSystem>();
        analytics.CrashLog(error);
        analytics.CrashRecordException(e);

        log.LogCriticalSource(error, "BackupManager");
        parsedInfo = null;
        return false;
      }
    }


    /// <summary>
    /// Builds GameName.ScenarioName.Number.BAK, the same layout TryParseBackupInfoFromFullPath
    /// splits apart from the end.
    /// </summary>
    private string BuildBackupFileName(string gameName, string scenarioName, int backupNumber)
    {
      return gameName + "." + scenarioName + "." + backupNumber.ToString() + "." + BackupExtension;
    }
  }
}
