/*
 * Carries one combat log entry: a message and a damage caption for display, plus a separate signed
 * damage number set through SetDamage.
 */
using PocketGameDeveloper.src.UI.Screens.TrashUILearning;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.CombatLog
{
    public class BaseCombatLog : BasePropertyChangeNotifier
    {
        private ISystemProvider SystemProvider;
        /// <summary>
        /// This is a plain public field, not a notifying property, so writing it raises no change
        /// notification for bindings.
        /// </summary>
        public int DamageUpdate;

        private string damage;
        public string Damage
        {
            get { return damage; }
            set { damage = value; NotifyPropertyChange("Damage"); }
        }

        private string logMessage;
        public string LogMessage
        {
            get { return logMessage; }
            set { logMessage = value; NotifyPropertyChange("LogMessage"); }
        }

        /// <summary>
        /// Returns a new instance of the BaseCombatLog
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="damage">The damage text to show.</param>
        /// <param name="systemProvider"></param>
        public BaseCombatLog(string message, string damage, ISystemProvider systemProvider)
        {
            LogMessage = message;
            SystemProvider = systemProvider;
            Damage = damage;
        }

        public void SetDamage(int total)
        {
            // Stores the total with its sign flipped, so a hit of 2 becomes -2 and a total of 0
            // stays 0. The constructor never sets this value, so an entry built without SetDamage
            // keeps 0.
            DamageUpdate = total * -1;
        }

    }
}
