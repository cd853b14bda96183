using ProtoBuf;

namespace CaldaTra.Extended.Cloud.Common.InAppPurchasing
{
    /// <summary>
    /// How a consumable item is used up: a number of uses, a lifetime in seconds, or both.
    /// Items of one usage period group share a single expiry.
    /// </summary>
    [ProtoContract]
    public class IAPConsumableItemData
    {
        [ProtoMember(1)]
        public uint? UsageCount { get; set; }
        [ProtoMember(2)]
        public uint? UsagePeriodSeconds { get; set; }
        [ProtoMember(3)]
        public string UsagePeriodGroup { get; set; }

        public IAPConsumableItemData()
        {

        }

        public IAPConsumableItemData(uint? usageCount, uint? usagePeriodSeconds, string usagePeriodGroup)
        {
            UsageCount = usageCount;
            UsagePeriodSeconds = usagePeriodSeconds;
            UsagePeriodGroup = usagePeriodGroup;
        }
    }
}
