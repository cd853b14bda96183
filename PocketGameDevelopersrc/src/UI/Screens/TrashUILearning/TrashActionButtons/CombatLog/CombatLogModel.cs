/*
 * Keeps the ordered list of combat log entries shown by a bound log panel. The list starts with a
 * "Fight Started" entry and grows by one entry for each UpdateLog call.
 */
using PocketGameDeveloper.src.UI.Screens.TrashUILearning;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.CombatLog
{
    public class CombatLogModel : BasePropertyChangeNotifier
    {
        private ISystemProvider SystemProvider;

        private NotifyingList<BaseCombatLog> logString;
        public NotifyingList<BaseCombatLog> LogStrings
        {
            get { return logString; }
            set { logString = value; NotifyPropertyChange("LogStrings"); }
        }


        public CombatLogModel(ISystemProvider systemProvider)
        {
            LogStrings = new NotifyingList<BaseCombatLog>();
            BaseCombatLog model = new BaseCombatLog("Fight Started", " ", systemProvider);
            LogStrings.Add(model);
        }


        public void UpdateLog(BaseCombatLog messageToLog)
        {
            // Adds to the existing list without going through the LogStrings setter, so no
            // LogStrings property change is raised. Entries stay in call order.
            LogStrings.Add(messageToLog);
        }
    }
}
