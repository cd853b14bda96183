/*
 * Routes a chosen option name to a combat log and a resource bar. The log model and the resource
 * model are handed in through SetLog and SetResourceModel after construction. AddLog then fetches
 * log data for the option, appends it to the log and applies its damage value to the resource bar.
 * Both setters must run before AddLog, since only the log reference is checked for null.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using System.Numerics;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning
{
    public class TrashModel1 : BasePropertyChangeNotifier
    {
        private ISystemProvider SystemProvider { get; set; }

        private PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.CombatLog.CombatLogModel LogModel { get; set; }

        private PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.ResourceBar.ResourceBarViewModel ResourceModel { get; set; }



        public TrashModel1(ISystemProvider systemProvider)
        {
            SystemProvider = systemProvider;
        }

        public void SetLog(PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.CombatLog.CombatLogModel logModel)
        {
            LogModel = logModel;
        }
        public void SetResourceModel(PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.ResourceBar.ResourceBarViewModel resourceModel)
        {
            ResourceModel = resourceModel;
        }

        /// <summary>
        /// Does nothing when no log model has been set, so the resource bar is left untouched as
        /// well.
        /// </summary>
        public void AddLog(string OptionName)
        {
            if (LogModel != null)
            {
                PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.CombatLog.BaseCombatLog Log = PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.CombatLog.CombatLogData.GetData(OptionName, SystemProvider);

                LogModel.UpdateLog(Log);

                UpdateResource(Log);
            }
        }

        /// <summary>
        /// Passes DamageUpdate straight to the resource model; a null ResourceModel throws here.
        /// </summary>
        public void UpdateResource(PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.CombatLog.BaseCombatLog newLog)
        {
            int damageUpdate = newLog.DamageUpdate;

            ResourceModel.UpdateAmount(damageUpdate);
        }


    }
}
