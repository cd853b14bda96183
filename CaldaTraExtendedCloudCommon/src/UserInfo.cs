using System.Collections.Generic;
using CaldaTra.Extended.Cloud.Common.Authentication;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;

namespace CaldaTra.Extended.Cloud.Common
{
    /// <summary>
    /// The signed-in player as the cloud service last reported it. The sign-in service updates
    /// the same instance after profile changes and links, so holders see the new values.
    /// </summary>
    public class UserInfo
    {
        public string Email { get; private set; }
        /// <summary>
        /// The id when the player has set no name; HasDisplayName tells the two apart.
        /// </summary>
        public string DisplayName { get; private set; }
        public string Uid { get; private set; }
        public bool HasDisplayName { get; private set; }
        /// <summary>
        /// Empty, not null, when the player has no icon.
        /// </summary>
        public string IconUrl { get; private set; }
        public IAPUserInventory UserInventory { get; private set; }
        public Dictionary<LinkedAccountPlatform, LinkedAccountInfo> MostRecentLoginsPerPlatform { get; private set; }

        public UserInfo(string email, string displayName, string uid, bool hasDisplayName, string iconUrl)
        {
            Email = email;
            DisplayName = displayName;
            Uid = uid;
            HasDisplayName = hasDisplayName;
            IconUrl = iconUrl ?? string.Empty;
            UserInventory = new IAPUserInventory(uid);
            MostRecentLoginsPerPlatform = new Dictionary<LinkedAccountPlatform, LinkedAccountInfo>();
        }

        public void UpdateDisplayName(string displayName, bool hasDisplayName)
        {
            DisplayName = displayName;
            HasDisplayName = hasDisplayName;
        }

        public void UpdateIconUrl(string iconUrl)
        {
            IconUrl = iconUrl ?? string.Empty;
        }

        public void PopulateInventory(IAPUserInventory inventory)
        {
            UserInventory = inventory;
        }

        /// <summary>
        /// Copies the map, so later changes to the caller's dictionary do not reach this user.
        /// </summary>
        public void SetMostRecentLoginsPerPlatform(Dictionary<LinkedAccountPlatform, LinkedAccountInfo> loginsPerPlatform)
        {
            MostRecentLoginsPerPlatform = new Dictionary<LinkedAccountPlatform, LinkedAccountInfo>(loginsPerPlatform);
        }
    }
}
