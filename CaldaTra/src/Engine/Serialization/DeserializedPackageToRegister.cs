/*
 * Gathers deserialized assets grouped by group ID, flattens them into parallel asset and ID lists,
 * and can give every asset a fresh ID. The constructor starts with identity old-to-new maps for
 * asset and group IDs and builds AllAssets and AllAssetIds in ascending group order. Remap then
 * draws new IDs from the asset cache and writes them into the group ID lists, the assets, each
 * handle and safe reference that points into this package, and AllAssetIds. It finally sets
 * IsRemapped.
 */
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Serialization
{
    public class DeserializedPackageToRegister
    {
        public Dictionary<ulong, List<ulong>> AssetIdsForGroupMembersByGroup { get; private set; }
        public Dictionary<ulong, List<ISerializableReferenceAsset>> AssetsPerGroup { get; private set; }
        public List<ObjectHandle> AllObjectHandlesToRectify { get; private set; }
        public List<SafeLoadAssetReference> AllSafeReferencesToRectify { get; private set; }

        public Dictionary<ulong, ulong> OldToNewAssetIdRemapping { get; private set; }
        public Dictionary<ulong, ulong> OldToNewGroupIdRemapping { get; private set; }
        public bool IsRemapped { get; private set; }

        public List<ISerializableReferenceAsset> AllAssets { get; private set; }
        public List<ulong> AllAssetIds { get; private set; }

        /// <summary>
        /// Number of leading entries in each group's ID list that have no matching asset; the ID at
        /// index i belongs to the asset at index i minus this offset.
        /// </summary>
        private readonly int originalObjectOffset;

        public DeserializedPackageToRegister(Dictionary<ulong, List<ulong>> assetIdsForGroupMembersByGroup, Dictionary<ulong, List<ISerializableReferenceAsset>> assetsPerGroup, List<ObjectHandle> handlesToRectify, List<SafeLoadAssetReference> safeHandlesToRectify, int originalObjectOffset)
        {
            this.originalObjectOffset = originalObjectOffset;
            AllObjectHandlesToRectify = handlesToRectify;
            AllSafeReferencesToRectify = safeHandlesToRectify;
            AssetIdsForGroupMembersByGroup = assetIdsForGroupMembersByGroup;
            AssetsPerGroup = assetsPerGroup;

            // Identity entries let lookups succeed even before Remap runs; an ID that appears in
            // more than one group just overwrites the same key.
            OldToNewAssetIdRemapping = new Dictionary<ulong, ulong>();
            foreach (List<ulong> idList in AssetIdsForGroupMembersByGroup.Values)
            {
                for (int i = 0; i < idList.Count; i++)
                {
                    ulong originalId = idList[i];
                    OldToNewAssetIdRemapping[originalId] = originalId;
                }
            }

            OldToNewGroupIdRemapping = new Dictionary<ulong, ulong>();
            foreach (ulong originalGroupId in AssetIdsForGroupMembersByGroup.Keys)
            {
                OldToNewGroupIdRemapping[originalGroupId] = originalGroupId;
            }

            AllAssets = new List<ISerializableReferenceAsset>();
            AllAssetIds = new List<ulong>();

            // Sorting makes the flattened order depend only on the group IDs, not on dictionary
            // enumeration order.
            List<ulong> idsForGroups = AssetIdsForGroupMembersByGroup.Keys.ToList();
            idsForGroups.Sort();

            for (int groupIdx = 0; groupIdx < idsForGroups.Count; groupIdx++)
            {
                ulong originalGroupId = idsForGroups[groupIdx];

                List<ISerializableReferenceAsset> assetsForGroup = assetsPerGroup[originalGroupId];
                List<ulong> assetIdsForGroup = assetIdsForGroupMembersByGroup[originalGroupId];

                for (int assetIdx = 0; assetIdx < assetsForGroup.Count; assetIdx++)
                {
                    AllAssets.Add(assetsForGroup[assetIdx]);
                    // Each group's ID list must hold at least offset plus asset count entries, or
                    // this indexer throws. Example: offset 1, IDs [10, 20, 30] and assets [A, B]
                    // add A with 20 and B with 30.
                    AllAssetIds.Add(assetIdsForGroup[originalObjectOffset + assetIdx]);
                }
            }
        }

        public void Remap(IAssetCacheSystem assetCache)
        {
            Dictionary<ulong, List<ulong>> remappedIds = new Dictionary<ulong, List<ulong>>();
            Dictionary<ulong, List<ISerializableReferenceAsset>> remappedAssets = new Dictionary<ulong, List<ISerializableReferenceAsset>>();

            foreach (ulong originalGroupId in AssetIdsForGroupMembersByGroup.Keys)
            {
                List<ulong> idsForGroup = AssetIdsForGroupMembersByGroup[originalGroupId];
                List<ISerializableReferenceAsset> assetsForGroup = AssetsPerGroup[originalGroupId];

                for (int i = 0; i < idsForGroup.Count; i++)
                {
                    ulong oldProxyId = idsForGroup[i];
                    // Every entry gets a new ID, including leading ones that have no asset.
                    ulong newProxyId = assetCache.RequestAssetId();
                    OldToNewAssetIdRemapping[oldProxyId] = newProxyId;
                    // The ID list and asset list are edited in place, so any other holder of these
                    // lists sees the new IDs too. The asset for an ID sits originalObjectOffset
                    // entries earlier in the asset list.
                    idsForGroup[i] = newProxyId;
                    int assetIdx = i - originalObjectOffset;
                    if (assetIdx >= 0 && assetIdx < assetsForGroup.Count)
                    {
                        assetsForGroup[assetIdx].SerializedAssetId = newProxyId;
                    }
                }

                // The group ID map still holds the identity entries from the constructor, so the
                // rebuilt dictionaries keep the original group keys unless that map is edited
                // first.
                remappedIds[OldToNewGroupIdRemapping[originalGroupId]] = idsForGroup;
                remappedAssets[OldToNewGroupIdRemapping[originalGroupId]] = assetsForGroup;
            }

            AssetIdsForGroupMembersByGroup = remappedIds;
            AssetsPerGroup = remappedAssets;

            for (int i = 0; i < AllObjectHandlesToRectify.Count; i++)
            {
                ObjectHandle handle = AllObjectHandlesToRectify[i];
                // Handles whose ID is not in the map point outside this package and keep their ID.
                if (OldToNewAssetIdRemapping.TryGetValue(handle.SerializedReferenceId, out ulong newProxyId))
                {
                    handle.SerializedReferenceId = newProxyId;
                }
            }

            for (int i = 0; i < AllSafeReferencesToRectify.Count; i++)
            {
                SafeLoadAssetReference handle = AllSafeReferencesToRectify[i];
                if (OldToNewAssetIdRemapping.TryGetValue(handle.ReferencedAssetId, out ulong newProxyId))
                {
                    handle.ReferencedAssetId = newProxyId;
                }
            }

            List<ulong> idsForGroups = AssetIdsForGroupMembersByGroup.Keys.ToList();
            idsForGroups.Sort();

            for (int i = 0; i < AllAssetIds.Count; i++)
            {
                // AllAssetIds still holds the original IDs captured in the constructor, so each
                // one is translated through the map; every one came from a group ID list, so the
                // lookup finds it.
                AllAssetIds[i] = OldToNewAssetIdRemapping[AllAssetIds[i]];
            }

            IsRemapped = true;
        }
    }
}
