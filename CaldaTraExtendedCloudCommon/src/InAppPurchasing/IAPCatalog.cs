using ProtoBuf;
using System.Collections.Generic;

namespace CaldaTra.Extended.Cloud.Common.InAppPurchasing
{
    /// <summary>
    /// Every item the title sells or grants, keyed by item id. Cached to disk as protobuf, so
    /// the field numbers must not change.
    /// </summary>
    [ProtoContract]
    public class IAPCatalog
    {
        [ProtoMember(1)]
        public string CatalogVersion { get; set; }
        [ProtoMember(2)]
        public Dictionary<string, IAPCatalogItem> IAPItemsById { get; set; }

        public IAPCatalog()
        {
            IAPItemsById = new Dictionary<string, IAPCatalogItem>();
        }

        public IAPCatalog(string catalogVersion, Dictionary<string, IAPCatalogItem> itemsById)
        {
            CatalogVersion = catalogVersion;
            IAPItemsById = itemsById;
        }
    }
}
