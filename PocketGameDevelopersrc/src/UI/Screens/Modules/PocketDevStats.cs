using CaldaTra.Engine.Systems;
using CaldaTra.Platform;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Local usage stats (games made, sprites made, ...) and profile values, kept as local
    /// settings of the file system accessor under the given key.
    /// </summary>
    public static class PocketDevStats
    {
        /// <summary>
        /// The stored count, or 0 when the stat was never set or is not a number.
        /// </summary>
        public static int GetStat(string statName, ISystemProvider systemProvider)
        {
            int.TryParse(GetStatString(statName, systemProvider), out int value);
            return value;
        }

        /// <summary>
        /// The stored text, or null when the stat was never set.
        /// </summary>
        public static string GetStatString(string statName, ISystemProvider systemProvider)
        {
            return systemProvider.GetSystem<IFileSystemAccessor>().GetLocalSetting(statName);
        }

        public static void SetStat(string statName, string value, ISystemProvider systemProvider)
        {
            systemProvider.GetSystem<IFileSystemAccessor>().SetLocalSetting(statName, value);
        }

        /// <summary>
        /// Adds one to the stored count.
        /// </summary>
        public static void IncrementStat(string statName, ISystemProvider systemProvider)
        {
            SetStat(statName, (GetStat(statName, systemProvider) + 1).ToString(), systemProvider);
        }
    }
}
