/*
 * Holds one string constant, "INL", named for the initial load backup scenario.
 */
using CaldaTra.Platform;

namespace PocketGameDeveloper
{
    public class BackupConstants
    {
        public const string InitialLoadBackupScenarioName = "INL";
    }
}
