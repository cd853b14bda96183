/*
 * Holds the list of stat rows shown on the stats screen. The constructor creates an empty
 * notifying list and then calls DoLoadingStuffAsync without awaiting it. That method appends six
 * StatsItemVM entries, each pairing a setting key with a display label. Replacing Stats raises a
 * "Stats" change notification, the path the panel's binding uses. On transition to the screen, the
 * screen manager passed in is stored.
 */
using Newtonsoft.Json;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using System;
using System.Threading.Tasks;
using CaldaTra.Threading;
using System.Net.Http;
using CaldaTra.Engine;
using PocketGameDeveloper.src.UI;
using PocketGameDeveloper.src.UI.Screens.Modules.Stats;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class StatsVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        NotifyingList<StatsItemVM> stats;
        ISystemProvider systemProvider;
        IThreadingSyncSystem threadSystem;
        ScreenManager ScreenManager;

        public NotifyingList<StatsItemVM> Stats
        {
            get { return stats; }
            // Only a new list assignment notifies here; the list itself handles notifications for
            // added items.
            set { stats = value; NotifyPropertyChange("Stats"); }
        }

        public StatsVM(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            this.Stats = new NotifyingList<StatsItemVM>();

            DoLoadingStuffAsync();
        }

        /// <summary>
        /// The calls run one after another, so the rows appear in this order; the labels keep their
        /// trailing spaces exactly as written.
        /// </summary>
        async Task DoLoadingStuffAsync()
        {
            await getLocalStat("stat_324iu1877fasfdad", "Games Made    ");
            await getLocalStat("stat_1234178234dfs6", "Games Played    ");
            await getLocalStat("stat_2395hrliekdujsafhsdaf", "Objects Made   ");
            await getLocalStat("stat_239234dfs81764982374", "Sprites Made    ");
            await getLocalStat("stat_23iu5hl3kit4erheskrltjh", "Animations Made   ");
            await getLocalStat("stat_23054jhoweifhdlifghalsdf", "Frames Made   ");
        }

        public async Task getLocalStat(string settingName, string statName)
        {

            // Each entry gets the system provider together with the setting key and the label it
            // will show.
            StatsItemVM statVm = new StatsItemVM(systemProvider, settingName, statName);
            
            this.Stats.Add(statVm);
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
        {
            this.ScreenManager = screenmanager;

        }
    }
}
