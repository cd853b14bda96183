/*
 * View-model for one statistic row that pairs a display name with an integer read from
 * PocketDevStats, raising property-change notifications whenever either value is set.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules.Stats
{
    public class StatsItemVM : BasePropertyChangeNotifier
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChange("Name"); }
        }

        private int stat;
        public int Stat
        {
            get { return stat; }
            set { stat = value; NotifyPropertyChange("Stat"); }
        }

        public StatsItemVM(ISystemProvider systemProvider, string settingName, string statName)
        {
            // The stat is read once here; later changes to stored stats are not picked up unless
            // Stat is set again.
            Stat = PocketDevStats.GetStat(settingName, systemProvider);
            Name = statName;
        }
    }
}
