/*
 * Contract for game backups keyed by a full game path and, optionally, a scenario name: create,
 * check for, list, fetch the most recent, restore through TryLoadBackup, and rename or delete
 * backups when a game is renamed or removed.
 */
using System.Collections.Generic;

namespace CaldaTra.Engine.Systems
{
    public interface IBackupSystem : ISystem
    {
        bool HasBackupForScenario(string scenarioName, string fullPathToGame);
        /// <summary>
        /// overwriteBackupIfExists defaults to true, so a call that leaves it out asks for an
        /// existing backup to be replaced.
        /// </summary>
        void CreateBackup(string scenarioName, string fullPathToGame, bool overwriteBackupIfExists = true);

        bool TryLoadBackup(BackupInfo backup, string pathToRestoreLocation, bool overwriteExistingGame = true);

        void RenameBackupsForGameRename(string oldGameName, string newGameName);
        void DeleteBackupsForGame(string pathToGame);

        BackupInfo GetMostRecentBackup(string fullPathToGame);

        BackupInfo GetMostRecentBackupForScenario(string scenarioName, string fullPathToGame);

        List<BackupInfo> GetAllBackups(string fullPathToGame);
        List<BackupInfo> GetAllBackupsForScenario(string scenarioName, string fullPathToGame);
    }
}
