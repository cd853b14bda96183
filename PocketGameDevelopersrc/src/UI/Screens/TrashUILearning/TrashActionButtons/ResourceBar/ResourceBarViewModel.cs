/*
 * Tracks one resource, such as health, against a fixed maximum. It derives the fill fraction and a
 * "current / max" caption, which ResourceBarView binds to. UpdateAmount moves the current amount
 * and recomputes both derived values. Setting CurrentResourceAmount directly leaves them
 * unchanged.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.ResourceBar
{
    // this is data like health and mana
    public class ResourceBarViewModel : BasePropertyChangeNotifier
    {
        private ISystemProvider SystemProvider;
        private float healthPercentage;
        private float currentResourceAmount;
        private string resourceCurrentcomparedToMax;
        private float resourceInt;
        private string resourceName;
        
        public float HealthPercentage
        {
            get { return healthPercentage; }
            set { healthPercentage = value; NotifyPropertyChange("HealthPercentage"); }
        }

        public float CurrentResourceAmount
        {
            get { return currentResourceAmount; }
            set { currentResourceAmount = value; NotifyPropertyChange("CurrentResourceAmount"); }
        }

        public string ResourceCurrentcomparedToMax {
            get { return resourceCurrentcomparedToMax; }
            set { resourceCurrentcomparedToMax = value; NotifyPropertyChange("ResourceCurrentcomparedToMax"); }
        }

        /// <summary>
        /// Holds the maximum. Neither this setter nor the ResourceName setter raises a change
        /// notification.
        /// </summary>
        public float ResourceInt
        {
            get { return resourceInt; }
            set { resourceInt = value; }
        }

        public string ResourceName
        {
            get { return resourceName; }
            set { resourceName = value; }
        }

        public ResourceBarViewModel(float resourceint, string name, ISystemProvider systemProvider)
        {
            ResourceInt = resourceint;
            CurrentResourceAmount = ResourceInt;
            // With a maximum of 10 this gives "10 / 10". HealthPercentage then starts at 1, a full
            // bar.
            ResourceCurrentcomparedToMax = $"{CurrentResourceAmount} / {ResourceInt}";

            SystemProvider = systemProvider;
            ResourceName = name;
            HealthPercentage = 1;           
        }

        public void UpdateAmount(float difference)
        {
            // Nothing is clamped. A difference of -3 from 10 gives 7, a fraction of 0.7 and "7 /
            // 10", and the amount can go below 0 or above the maximum. A maximum of 0 makes the
            // float division yield infinity or NaN.
            CurrentResourceAmount += difference;
            HealthPercentage = CurrentResourceAmount / ResourceInt;
            ResourceCurrentcomparedToMax = $"{CurrentResourceAmount} / {ResourceInt}";
        }

    }
}
