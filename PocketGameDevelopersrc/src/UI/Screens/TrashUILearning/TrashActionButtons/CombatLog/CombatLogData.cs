/*
 * Turns the name of a clicked option into a combat log entry. A switch picks the message and
 * damage for each known option, and SetLog builds a new BaseCombatLog with a damage caption and a
 * negated damage value. Option names must match the button names from OptionPanelData exactly,
 * including spaces and case. Any other name returns the starting entry, with the message "Oops",
 * an empty caption and no damage value set.
 */
using PocketGameDeveloper.src.UI.Screens.TrashUILearning;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.CombatLog
{
    static class CombatLogData
    {
        public static BaseCombatLog GetData(string buttonName, ISystemProvider systemProvider)
        {
            string message = "Oops";
            int damage = 0;
            // This is the fallback that the default case returns unchanged. The known cases
            // replace it rather than modify it.
            BaseCombatLog baseCombatLog = new BaseCombatLog(message, "", systemProvider);

            switch (buttonName)
            {
                case "Slice":
                    damage = 2;
                    message = "You slice the dev.";
                    baseCombatLog = SetLog(baseCombatLog, message, damage, systemProvider);
                    return baseCombatLog;
                // Options that deal no damage keep the initial 0, so SetLog leaves their caption
                // empty.
                case "Defend":
                    message = "Your rage makes you immune to damage.";
                    baseCombatLog = SetLog(baseCombatLog, message, damage, systemProvider);
                    return baseCombatLog;
                case "Charge Up":
                    message = "You channel your rage to deal double damage next round.";
                    baseCombatLog = SetLog(baseCombatLog, message, damage, systemProvider);
                    return baseCombatLog;
                case "Heavy Slice":
                    damage = 4;
                    message = "You explode in rage dealing double damage but are too tired to act next turn.";
                    baseCombatLog = SetLog(baseCombatLog, message, damage, systemProvider);
                    return baseCombatLog;
                case "Health Potion":
                    message = "You take a swig of your drink to regain the energy to be mad.";
                    baseCombatLog = SetLog(baseCombatLog, message, damage, systemProvider);
                    return baseCombatLog;
                case "Mana Potion":
                    message = "You get your special drink to use your special angry stuff.";
                    baseCombatLog = SetLog(baseCombatLog, message, damage, systemProvider);
                    return baseCombatLog;
                case "Fireball":
                    damage = 5;
                    message = "You produce rage so hot it creates a fire ball to burn them ALIVE.";
                    baseCombatLog = SetLog(baseCombatLog, message, damage, systemProvider);
                    return baseCombatLog;
                default:
                    return baseCombatLog;
            }
        }

        private static BaseCombatLog SetLog(BaseCombatLog combatLog, string message, int damage, ISystemProvider systemProvider)
        {
            string damagestring = "";
            // Only positive damage gets a caption. Damage 4 gives "Deals 4 damage to the dev",
            // while 0 gives an empty string.
            if(damage > 0)
            {
                damagestring = $"Deals {damage} damage to the dev";
            }
            // The entry passed in is discarded and a new one is returned, so callers must use the
            // return value.
            combatLog = new BaseCombatLog(message, damagestring, systemProvider);
            combatLog.SetDamage(damage);
            return combatLog;
        }
    }
}
