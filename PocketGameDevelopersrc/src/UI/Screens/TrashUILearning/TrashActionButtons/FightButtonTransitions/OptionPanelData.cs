/*
 * Supplies the option buttons for the screen that opens when an action button is clicked, chosen
 * by that action's name. Each option model gets the shared parent model, so that clicking it can
 * pass the option name up through AddLog.
 */
using PocketGameDeveloper.src.UI.Screens.TrashUILearning;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.FightButtonTransitions
{
    public static class OptionPanelData
    {
        // Returns array of options for a screen based on a buttonName
        public static NotifyingList<OptionButtonModel> GetData(string buttonName, ISystemProvider systemProvider, TrashModel1 parentVM)
        {
            // A new list is built on every call, so two screens for the same action never share
            // option models.
            NotifyingList<OptionButtonModel> allOptions = new NotifyingList<OptionButtonModel>();

            // Matching is exact and case-sensitive. "Run" and any unknown name fall to the default
            // case and get an empty list, so their screen shows no option buttons.
            switch (buttonName)
            {
                case "Fight":
                    // These names are also the keys CombatLogData switches on, so renaming one
                    // here needs the same change there.
                    OptionButtonModel sliceOption = new OptionButtonModel("Slice", systemProvider, parentVM);
                    allOptions.Add(sliceOption);
                    OptionButtonModel defendOption = new OptionButtonModel("Defend", systemProvider, parentVM);
                    allOptions.Add(defendOption);
                    OptionButtonModel chargeUpOption = new OptionButtonModel("Charge Up", systemProvider, parentVM);
                    allOptions.Add(chargeUpOption);
                    OptionButtonModel heavySliceOption = new OptionButtonModel("Heavy Slice", systemProvider, parentVM);
                    allOptions.Add(heavySliceOption);
                    return allOptions;
                case "Items":
                    OptionButtonModel healthPotionOption = new OptionButtonModel("Health Potion", systemProvider, parentVM);
                    allOptions.Add(healthPotionOption);
                    OptionButtonModel manaPotionOption = new OptionButtonModel("Mana Potion", systemProvider, parentVM);
                    allOptions.Add(manaPotionOption);
                    return allOptions;
                case "Magic":
                    OptionButtonModel fireball = new OptionButtonModel("Fireball", systemProvider, parentVM);
                    allOptions.Add(fireball);
                    return allOptions;
                default:
                    return allOptions;
            }
        }
    }
}
