/*
 * Keeps a two-way registry that maps asset ids to a file id plus an offset in that file, and file
 * ids to locations on a drive. Alongside it sit an index of assets by type, a table of special
 * names, and a grouping of assets into asset groups. New ids come from three counters that start
 * at 1000; ids 1 to 3 are kept for the built-in files that CreatePredefinedTypes registers.
 * Callers take ids from RequestAssetId or TryRegisterFileId, record placement with
 * RegisterAssetLocation and grouping with RegisterToAssetGroup, then read
 * AllFilesWithTheirContents and AllAssetGroups to write files out. The state is saved and restored
 * as eleven atoms in a fixed order, and Merge overlays another manifest onto this one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ProtoBuf;
using CaldaTra.Platform;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using System.Linq;

namespace CaldaTra.Engine.Referencing
{
    /// <summary>
    /// A class that contains the means to resolve an assets location given it's id
    /// </summary>
    [ProtoContract]
    public class AssetManifest : ISerializableReferenceAsset, ISerializableAtom
    {
        /// <summary>
        /// Forward half of the file id/location pair; fileLocationsToId is meant to hold the
        /// inverse, and CheckSavedGameConsistency reports any pair where the two disagree.
        /// </summary>
        private Dictionary<ulong, SerializedFileLocation> fileIdsToLocation;
        /// <summary>
        /// Keyed by SerializedFileLocation, whose hash is built from its drive and path, so a key's
        /// path must not change while it sits in here unless the dictionary is rebuilt afterwards,
        /// as RemoveInstancesOfInvalidCharacter does.
        /// </summary>
        private Dictionary<SerializedFileLocation, ulong> fileLocationsToId;
        /// <summary>
        /// Asset id to the file id and offset where it is stored; fileToContainedAssetIdsMapping is
        /// the per-file view of the same data.
        /// </summary>
        private Dictionary<ulong, AssetInFileLocation> assetToFileLocationMapping;
        /// <summary>
        /// Sorting a file's offsets ascending gives the order of its assets, which
        /// AllFilesWithTheirContents relies on.
        /// </summary>
        private Dictionary<ulong, Dictionary<int, ulong>> fileToContainedAssetIdsMapping; //FileId -> Offset In File -> Id
        /// <summary>
        /// Ids are added per type by registerAssetToType and taken out of a set only by
        /// RemoveFromAssetDatabase; a type key stays even after its set is empty.
        /// </summary>
        private Dictionary<Type, HashSet<ulong>> allAssetsOfGivenType;
        /// <summary>
        /// One asset per name; registering a name again repoints it, and the reverse lookup has to
        /// scan every entry.
        /// </summary>
        private Dictionary<string, ulong> allAssetsBySpecialName;

        /// <summary>
        /// Asset to group, kept in step with assetGroupIdsToContainedAssets by RegisterToAssetGroup
        /// and RemoveFromAssetDatabase.
        /// </summary>
        private Dictionary<ulong, ulong> assetIdsToAssetGroup;
        private Dictionary<ulong, List<ulong>> assetGroupIdsToContainedAssets;

        /// <summary>
        /// Filled only by Merge and not among the atoms that RetrieveSerializableAtoms saves.
        /// </summary>
        private Dictionary<string, string> gameMetadata; //null if it doesn't exist

        /// <summary>
        /// Counters for the next dynamic file, asset and group id; each is read and then
        /// incremented, and Merge keeps the larger of two manifests' values.
        /// </summary>
        private ulong nextFileId;
        private ulong nextAssetId;
        private ulong nextAssetGroupId;

        /// <summary>
        /// Starts as PredefinedAssetCacheAssetId, the id under which CreatePredefinedTypes
        /// registers the manifest's own file.
        /// </summary>
        public ulong SerializedAssetId { get; set; }


        /// <summary>
        /// Zero is the not-found result of AssetIdForFileAndOffset and AssetGroupIdForAsset; the
        /// counters start at 1000, so none of them yields it.
        /// </summary>
        public const ulong AssetIdUnassigned = 0ul;
        public const ulong AssetGroupUnassigned = 0ul;

        /// <summary>
        /// Ids below 1000 are left for predefined entries, and the constructor starts all three
        /// counters here.
        /// </summary>
        public const ulong DynamicAssetIdStart = 1000ul;
        public const ulong DynamicFileIdStart = 1000ul;
        public const ulong DynamicAssetGroupIdStart = 1000ul;

        /// <summary>
        /// Each built-in file uses one number as its file, asset and group id, and holds its single
        /// asset at offset 0.
        /// </summary>
        public const ulong PredefinedAssetCacheFileId = 1;
        public const ulong PredefinedAssetCacheAssetId = 1;
        public const ulong PredefinedAssetCacheGroupId = 1;

        public const ulong PredefinedTypeManifestFileId = 2;
        public const ulong PredefinedTypeManifestAssetId = 2;
        public const ulong PredefinedTypeManifestGroupId = 2;

        public const ulong PredefinedPropertySystemFileId = 3;
        public const ulong PredefinedPropertySystemAssetId = 3;
        public const ulong PredefinedPropertySystemGroupId = 3;


        //Logging
        ILogSystem Log;

        /// <summary>
        /// Set by SetLogger; CheckSavedGameConsistency reads the engine through it.
        /// </summary>
        private ISystemProvider systemProvider;

        public ISystemProvider OriginSystemProvider
        {
            get { return systemProvider; }
        }


        /// <summary>
        /// Starts with empty maps and no predefined entries; the three built-in files are added
        /// only by CreatePredefinedTypes.
        /// </summary>
        public AssetManifest()
        {
            fileIdsToLocation = new Dictionary<ulong, SerializedFileLocation>();
            fileLocationsToId = new Dictionary<SerializedFileLocation, ulong>();
            assetToFileLocationMapping = new Dictionary<ulong, AssetInFileLocation>();
            fileToContainedAssetIdsMapping = new Dictionary<ulong, Dictionary<int, ulong>>();
            allAssetsOfGivenType = new Dictionary<Type, HashSet<ulong>>();
            allAssetsBySpecialName = new Dictionary<string, ulong>();

            assetIdsToAssetGroup = new Dictionary<ulong, ulong>();
            assetGroupIdsToContainedAssets = new Dictionary<ulong, List<ulong>>();

            nextFileId = DynamicFileIdStart;
            nextAssetId = DynamicAssetIdStart;
            nextAssetGroupId = DynamicAssetGroupIdStart;

            gameMetadata = null;

            SerializedAssetId = PredefinedAssetCacheAssetId;
        }

        /// <summary>
        /// Log is null until this is called; the group, removal and consistency methods call Log
        /// without a null check, so this has to run before them.
        /// </summary>
        public void SetLogger(ILogSystem log, ISystemProvider systemProvider)
        {
            this.Log = log;
            this.systemProvider = systemProvider;
        }

        /// <summary>
        /// Registers the three built-in files under ids 1, 2 and 3 on the given drive, replacing
        /// any entries already held under those ids.
        /// </summary>
        public void CreatePredefinedTypes(FileDriveTypeDefinition driveLocation)
        {
            SerializedFileLocation assetCache = new SerializedFileLocation(driveLocation, "AssetCache.asmnf");
            registerPredefinedAsset(assetCache, PredefinedAssetCacheFileId, PredefinedAssetCacheAssetId, PredefinedAssetCacheGroupId, typeof(AssetManifest));


            SerializedFileLocation typeManifest = new SerializedFileLocation(driveLocation, "TypeManifest.tpmnf");
            registerPredefinedAsset(typeManifest, PredefinedTypeManifestFileId, PredefinedTypeManifestAssetId, PredefinedTypeManifestGroupId, typeof(TypeManifest));

            SerializedFileLocation propertySystem = new SerializedFileLocation(driveLocation, "PropertySystem.propsys");
            registerPredefinedAsset(propertySystem, PredefinedPropertySystemFileId, PredefinedPropertySystemAssetId, PredefinedPropertySystemGroupId, typeof(PropertySystem));

            
        }

        /// <summary>
        /// Fills every map at once for a file that holds a single asset at offset 0, replacing any
        /// earlier offset map or group list for these ids rather than adding to them.
        /// </summary>
        private void registerPredefinedAsset(SerializedFileLocation fileLocation, ulong fileId, ulong assetId, ulong groupId, Type assetType)
        {
            fileIdsToLocation[fileId] = fileLocation;
            fileLocationsToId[fileLocation] = fileId;

            assetToFileLocationMapping[assetId] = new AssetInFileLocation(fileId, 0);
            fileToContainedAssetIdsMapping[fileId] = new Dictionary<int, ulong>() { { 0, assetId } };

            assetIdsToAssetGroup[assetId] = groupId;
            assetGroupIdsToContainedAssets[groupId] = new List<ulong>() { assetId };

            registerAssetToType(assetType, assetId);
        }

        /// <summary>
        /// Creates the type's set on first use; adding the same id twice leaves one entry.
        /// </summary>
        private void registerAssetToType(Type type, ulong assetId)
        {
            HashSet<ulong> assetsOfType;
            if( !allAssetsOfGivenType.TryGetValue(type, out assetsOfType))
            {
                assetsOfType = new HashSet<ulong>();
                allAssetsOfGivenType.Add(type, assetsOfType);
            }

            assetsOfType.Add(assetId);
        }

        /// <summary>
        /// Returns the stored id with isNew false for a known location; otherwise it takes the next
        /// file id and fills both directions. Example: on a fresh manifest the first new location
        /// gets 1000 and the counter moves to 1001.
        /// </summary>
        public ulong TryRegisterFileId(SerializedFileLocation fileLocation, out bool isNew)
        {
            ulong fileId;
            if (fileLocationsToId.TryGetValue(fileLocation, out fileId))
            {
                isNew = false;
                return fileId;
            }

            //Else, register it under a new id.
            fileId = nextFileId;
            nextFileId++;

            fileIdsToLocation.Add(fileId, fileLocation);
            fileLocationsToId.Add(fileLocation, fileId);

            isNew = true;
            return fileId;
        }

        /// <summary>
        /// Equality covers drive and path, so a separate instance with the same values counts as
        /// the same location.
        /// </summary>
        public bool FileExistsAt(SerializedFileLocation fileLocation)
        {
            return fileLocationsToId.ContainsKey(fileLocation);
        }

        /// <summary>
        /// Given a file id in an asset Manifest, get the path of the file on the disk
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public SerializedFileLocation FileLocationForId(ulong fileId)
        {
            // Throws KeyNotFoundException for an id that was never registered.
            return fileIdsToLocation[fileId];
        }

        /// <summary>
        /// Given a file path in an asset Manifest, get the ID corresponding to the file
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public ulong FileIdForLocation(SerializedFileLocation location)
        {
            // Throws KeyNotFoundException for a location that was never registered.
            return fileLocationsToId[location];
        }

        public bool TryGetAssetLocationForAssetId(ulong assetId, out AssetInFileLocation assetLocation)
        {
            return assetToFileLocationMapping.TryGetValue(assetId, out assetLocation);
        }


        /// <summary>
        /// A snapshot, so later registrations don't change the list returned.
        /// </summary>
        public List<ulong> AllFileIds()
        {
            return fileIdsToLocation.Keys.ToList();
        }

        /// <summary>
        /// Indexer assignment lets an asset be moved or re-registered without an exception, and its
        /// previous offset entry is cleared from the old file map.
        /// </summary>
        public void RegisterAssetLocation(ulong assetId, ulong fileId, int offsetInFile, Type assetType)
        {
            Dictionary<int, ulong> assetIdsForFile;
            if( !fileToContainedAssetIdsMapping.TryGetValue(fileId, out assetIdsForFile))
            {
                assetIdsForFile = new Dictionary<int, ulong>();
                fileToContainedAssetIdsMapping.Add(fileId, assetIdsForFile);
            }

            // The old offset is cleared only if it still holds this asset, so an offset that
            // another asset has since taken is left alone. Example: asset 1005 moved from (1000,
            // 0) to (1001, 4) removes key 0 from file 1000's map.
            if (assetToFileLocationMapping.TryGetValue(assetId, out AssetInFileLocation oldLocation)
                && fileToContainedAssetIdsMapping.TryGetValue(oldLocation.FileId, out Dictionary<int, ulong> oldAssetIds)
                && oldAssetIds.TryGetValue(oldLocation.OffsetInFile, out ulong oldAssetId)
                && oldAssetId == assetId)
            {
                oldAssetIds.Remove(oldLocation.OffsetInFile);
            }

            // Indexer assignment, so a second asset at the same offset replaces the first one in
            // this file's map.
            assetIdsForFile[offsetInFile] = assetId;
            assetToFileLocationMapping[assetId] = new AssetInFileLocation(fileId, offsetInFile);

            // Type sets are only added to, so registering an asset under a different type leaves
            // it in the old type's set as well.
            registerAssetToType(assetType, assetId);
        }

        /// <summary>
        /// Returns AssetIdUnassigned (0) and logs an error when the file or the offset is unknown.
        /// </summary>
        public ulong AssetIdForFileAndOffset(ulong fileId, int offset)
        {
            Dictionary<int, ulong> assetIdsForFile;
            if (!fileToContainedAssetIdsMapping.TryGetValue(fileId, out assetIdsForFile))
            {
                //Get the id by brute force
                assetIdsForFile = new Dictionary<int, ulong>();
                // With no offset map for the file, one is rebuilt by scanning every asset
                // location. It is cached only if something was found, so an unknown file is
                // scanned again on every call.
                foreach (var pair in assetToFileLocationMapping)
                {
                    var currentAssetFileLocation = pair.Value;
                    if (currentAssetFileLocation.FileId == fileId)
                        assetIdsForFile[currentAssetFileLocation.OffsetInFile] = pair.Key;
                }

                if (assetIdsForFile.Count > 0)
                {
                    fileToContainedAssetIdsMapping[fileId] = assetIdsForFile;
                }
                else
                {
                    // Log may still be null here, hence the null-conditional calls.
                    Log?.LogErrorSource("Failed to resolve asset id for file id {0} and offset {1}. File id not present in manifest map.", nameof(AssetManifest), fileId, offset);
                    return AssetIdUnassigned;
                }
            }

            ulong toRet;
            if(!assetIdsForFile.TryGetValue(offset, out toRet))
            {
                Log?.LogErrorSource("Failed to resolve asset id for file id {0} and offset {1}. Offset not present in manifest map.", nameof(AssetManifest), fileId, offset);
                return AssetIdUnassigned;
            }
            return toRet;
        }

        /// <summary>
        /// Hands out the manifest's own set, so changes made by the caller alter the index.
        /// </summary>
        public bool TryGetAllAssetsOfType(Type assetType, out HashSet<ulong> assetsOfType)
        {
            return allAssetsOfGivenType.TryGetValue(assetType, out assetsOfType);
        }

        public List<Type> GetAllTypesOfAssets()
        {
            return allAssetsOfGivenType.Keys.ToList();
        }

        /// <summary>
        /// Indexer assignment repoints a name that already exists; several names may point at one
        /// asset.
        /// </summary>
        public void RegisterSpecialName(string name, ulong assetId)
        {
            allAssetsBySpecialName[name] = assetId;
        }

        public bool TryGetAssetIdForSpecialName(string name, out ulong assetId)
        {
            return allAssetsBySpecialName.TryGetValue(name, out assetId);
        }

        /// <summary>
        /// Linear scan. When several names point at one asset, the first met in enumeration order
        /// is returned; when none match, name is left empty and the result is false.
        /// </summary>
        public bool TryGetSpecialNameForAssetId(ulong assetId, out string name)
        {
            name = string.Empty;
            foreach(var pair in allAssetsBySpecialName)
            {
                if(pair.Value == assetId)
                {
                    name = pair.Key;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds both file maps with new SerializedFileLocation instances on the given drive,
        /// keeping each path and id. Asset and group entries refer to file ids, so they need no
        /// change.
        /// </summary>
        public void ChangeFileLocations(FileDriveTypeDefinition location)
        {
            var newFileIdsToLocation = new Dictionary<ulong, SerializedFileLocation>();
            var newFileLocationsToId = new Dictionary<SerializedFileLocation, ulong>();

            foreach (var pair in fileIdsToLocation)
            {
                var oldLocation = pair.Value;
                var newLocation = new SerializedFileLocation(location, oldLocation.PlatformIndependentPath);
                newFileIdsToLocation[pair.Key] = newLocation;
            }
            // Rebuilt from its own pairs rather than inverted from the forward map, so each
            // location keeps exactly the id it had.
            foreach (var pair in fileLocationsToId)
            {
                var oldLocation = pair.Key;
                var newLocation = new SerializedFileLocation(location, oldLocation.PlatformIndependentPath);
                newFileLocationsToId[newLocation] = pair.Value;
            }

            // New dictionaries are swapped in instead of editing the keys in place, which would
            // leave them under stale hashes.
            fileIdsToLocation = newFileIdsToLocation;
            fileLocationsToId = newFileLocationsToId;
        }

        /// <summary>
        /// Mutates paths inside existing keys of fileLocationsToId, which changes their hash codes,
        /// then rebuilds that dictionary so the keys are rehashed.
        /// </summary>
        public void RemoveInstancesOfInvalidCharacter(string oldChar, string newChar)
        {
            foreach(var pair in fileIdsToLocation)
            {
                pair.Value.PlatformIndependentPath = pair.Value.PlatformIndependentPath.Replace(oldChar, newChar);
            }
            foreach (var pair in fileLocationsToId)
            {
                pair.Key.PlatformIndependentPath = pair.Key.PlatformIndependentPath.Replace(oldChar, newChar);
            }
            // ToDictionary adds every key again under the hash of its edited path, and throws if
            // two locations became equal after the edit; fileIdsToLocation is keyed by id and
            // needs no rebuild.
            fileLocationsToId = fileLocationsToId.ToDictionary(pair => pair.Key, pair => pair.Value);
        }


        /// <summary>
        /// Hands out the next asset id, starting at 1000; nothing records the id until
        /// RegisterAssetLocation or RegisterToAssetGroup uses it.
        /// </summary>
        public ulong RequestAssetId()
        {
            var toRet = nextAssetId;
            nextAssetId++;

            return toRet;
        }


        /// <summary>
        /// Works like RequestAssetId for groups; the group's asset list is created only by
        /// RegisterToAssetGroup.
        /// </summary>
        public ulong RequestNewAssetGroup()
        {
            var toRet = nextAssetGroupId;
            nextAssetGroupId++;

            return toRet;
        }

        public bool AssetHasGroup(ulong asset)
        {
            return assetIdsToAssetGroup.ContainsKey(asset);
        }

        /// <summary>
        /// Returns AssetGroupUnassigned (0) for an asset that has no group.
        /// </summary>
        public ulong AssetGroupIdForAsset(ulong asset)
        {
            if(assetIdsToAssetGroup.TryGetValue(asset, out ulong toRet))
            {
                Log.LogSuperVerboseSource("AssetId {0} belongs to group {1}", nameof(AssetManifest), asset, toRet);
                return toRet;
            }
            Log.LogSuperVerboseSource("AssetId {0} does not belong to a group", nameof(AssetManifest), asset);
            return AssetGroupUnassigned;
        }

        /// <summary>
        /// Used for figuring out which files need to be rewritten and where they go
        /// </summary>
        /// <returns></returns>
        public List<ulong> AllAssetGroups()
        {
            // Also lists groups that RemoveFromAssetDatabase has emptied, since their keys are
            // kept.
            return assetGroupIdsToContainedAssets.Keys.ToList();
        }

        /// <summary>
        /// Tuple item 1 = file id
        /// Tuple item 2 = location
        /// List<Tuple Item1> = all assets contained in that file
        /// Each asset in file must be in the same order as they are in that file
        /// </summary>
        /// <returns></returns>
        public Dictionary<Tuple<ulong, SerializedFileLocation>, List<ulong>> AllFilesWithTheirContents()
        {
            Dictionary<Tuple<ulong, SerializedFileLocation>, List<ulong>> toRet = new Dictionary<Tuple<ulong, SerializedFileLocation>, List<ulong>>();

            // One entry per location in the reverse map, so a file with no offset map still
            // appears, with an empty list.
            foreach (var location in fileLocationsToId.Keys)
            {
                var id = fileLocationsToId[location];

                if (!fileToContainedAssetIdsMapping.TryGetValue(id, out Dictionary<int, ulong> assetIdsInFiles))
                {
                    assetIdsInFiles = new Dictionary<int, ulong>();
                }
                var orderedList = new List<ulong>();
                // Sorting the offsets gives the order the summary requires. Example: offsets {40:
                // 1007, 0: 1003, 12: 1010} yield [1003, 1010, 1007].
                var keyList = assetIdsInFiles.Keys.ToList();
                keyList.Sort();
                foreach (var offset in keyList)
                {
                    orderedList.Add(assetIdsInFiles[offset]);
                }

                toRet.Add(new Tuple<ulong, SerializedFileLocation>(id, location), orderedList);
            }
            return toRet;
        }

        public List<ulong> AssetsInAssetGroup(ulong assetGroupId)
        {
            if(assetGroupIdsToContainedAssets.TryGetValue(assetGroupId, out List<ulong> toRet))
            {
                // Returns a copy, so the caller can change it without touching the group.
                return new List<ulong>(toRet);
            }
            Log.LogVerboseSource("AssetGroup {0} does not exist", nameof(AssetManifest), assetGroupId);
            return new List<ulong>();
        }

        /// <summary>
        /// Takes the asset out of its file's offset map, its type set and its group list; the type
        /// key, group id and file id stay registered even when emptied.
        /// </summary>
        public void RemoveFromAssetDatabase(ulong assetId, Type assetType)
        {
            if (assetToFileLocationMapping.ContainsKey(assetId))
            {
                AssetInFileLocation fileLocation = assetToFileLocationMapping[assetId];
                assetToFileLocationMapping.Remove(assetId);

                int currentOffset = -1;
                // The offset is found by searching the file's map for the id; if nothing matches,
                // Remove(-1) removes nothing.
                var mapForContainingFile = fileToContainedAssetIdsMapping[fileLocation.FileId];
                //Basically find this asset id in the dictionary
                foreach (var mapEntry in mapForContainingFile)
                {
                    if (mapEntry.Value == assetId)
                    {
                        currentOffset = mapEntry.Key;
                        break;
                    }
                }
                mapForContainingFile.Remove(currentOffset);

                assetToFileLocationMapping.Remove(assetId);
            }

            Log.LogCritical("REMOVING ASSET " + assetId + "OF TYPE " + assetType);
            if (allAssetsOfGivenType.ContainsKey(assetType))
            {
                Log.LogCritical("BEFORE: " + string.Join(",", allAssetsOfGivenType[assetType]));

                
                allAssetsOfGivenType[assetType].Remove(assetId);
                Log.LogCritical("AFTER: " + string.Join(",", allAssetsOfGivenType[assetType]));

            }
            ulong assetGroup = AssetGroupUnassigned;
            // The group stays in assetGroupIdsToContainedAssets even when this leaves its list
            // empty.
            if( assetIdsToAssetGroup.TryGetValue(assetId, out assetGroup))
            {
                assetIdsToAssetGroup.Remove(assetId);
                var existingAssets = assetGroupIdsToContainedAssets[assetGroup];
                existingAssets.Remove(assetId);
            }
        }


        /// <summary>
        /// Registers an asset group, returning the assigned asset group id.
        /// Any assets with existing assignments to groups are removed from existing groups and put in the new group.
        /// If all assets are previously unassigned, a new group id is assigned.
        /// </summary>
        /// <param name="assetsInGroup"></param>
        /// <returns></returns>
        public ulong RegisterToAssetGroup(List<ulong> assetsInGroup)
        {
            // First collects every distinct group already held by any listed asset; the number
            // found chooses among a new group, reuse of the single group, or an exception.
            HashSet<ulong> existingGroupIds = new HashSet<ulong>();

            for (int i = 0; i < assetsInGroup.Count; i++)
            {
                var assetId = assetsInGroup[i];
                //Collect any group this asset id already belongs to
                if (assetIdsToAssetGroup.TryGetValue(assetId, out ulong containingGroup))
                {
                    existingGroupIds.Add(containingGroup);
                }
            }

            if (existingGroupIds.Count == 0)
            {
                // Example: [1003, 1004] with neither grouped takes the next group id, say 1000,
                // and both map to it.
                var assetGroupId = RequestNewAssetGroup();
                Log.LogVerboseSource("Registering group of {0} assets to new group {1}", nameof(AssetManifest), assetsInGroup.Count, assetGroupId);

                //This group does not exist yet. Create a new one.
                for (int i = 0; i < assetsInGroup.Count; i++)
                {
                    assetIdsToAssetGroup[assetsInGroup[i]] = assetGroupId;
                }
                assetGroupIdsToContainedAssets[assetGroupId] = new List<ulong>(assetsInGroup);

                return assetGroupId;
            }
            //If these assets already have groups assigned
            else if (existingGroupIds.Count == 1)
            {
                // The single existing group is reused and its list replaced by the given one.
                // Example: group 1000 holding [1003, 1004] registered with [1004, 1005] becomes
                // [1004, 1005], while 1003 still maps to 1000 in assetIdsToAssetGroup.
                var assetGroupId = existingGroupIds.First();
                Log.LogVerboseSource("Registering group of {0} assets to existing group {1} which previously had {2} assets", nameof(AssetManifest), assetsInGroup.Count, assetGroupId, assetGroupIdsToContainedAssets[assetGroupId].Count);

                for (int i = 0; i < assetsInGroup.Count; i++)
                {
                    assetIdsToAssetGroup[assetsInGroup[i]] = assetGroupId;
                }
                assetGroupIdsToContainedAssets[assetGroupId] = new List<ulong>(assetsInGroup);
                return assetGroupId;
            }
            //If they have different groups assigned.
            Log.LogCriticalSource("Attempt to register AssetGroup of length {0}, but assets in that group already belong to {1} other groups!", nameof(AssetManifest), assetsInGroup.Count, existingGroupIds.Count);
            // Reached with two or more distinct existing groups; nothing has been changed before
            // the throw.
            throw new InvalidOperationException("How the heck are you trying to put things in different groups into one?! WHAT?!");
        }

        /// <summary>
        /// Builds a text report on whether the two file maps are inverses of each other and logs it
        /// at critical level; nothing is repaired. Needs systemProvider from SetLogger.
        /// </summary>
        public void CheckSavedGameConsistency(bool doVerboseLogging)
        {
            StringBuilder report = new StringBuilder();
            HashSet<ulong> visitedAssetIds = new HashSet<ulong>();
            HashSet<SerializedFileLocation> visitedLocations = new HashSet<SerializedFileLocation>();
            
            report.AppendLine("Checking consistency of game " + systemProvider.GetSystem<IEngineSystem>().Engine.ToString());

            report.AppendLine("Checking consistency of FileIds and Locations in Format FileId->Location,Location->FileId");
            // First pass walks the forward map and marks as visited each location that has a back
            // mapping.
            foreach (var pair in fileIdsToLocation)
            {
                var fileId = pair.Key;
                var fileLocation = pair.Value;

                if(!fileLocationsToId.ContainsKey(fileLocation))
                {
                    report.AppendLine(string.Format("[{0}]->[{1}],[?]->[?] has no back mapping for location {1} : ERROR", fileId, fileLocation));
                    continue;
                }

                var backwardsLocation = fileLocation;
                var backwardsFileId = fileLocationsToId[backwardsLocation];

                if(fileId == backwardsFileId)
                {
                    report.AppendLine(string.Format("[{0}]->[{1}],[{1}]->[{0}] : PASS", backwardsFileId, backwardsLocation));
                }
                else
                {
                    report.AppendLine(string.Format("[{0}]->[{1}],[{1}]->[{2}] : FAIL", fileId, fileLocation, backwardsFileId));
                }

                visitedLocations.Add(fileLocation);
            }
            //After visiting all the counterparts of the file -> Location dictionary, attempt to find problems in the reverse
            var unvisitedLocations = fileLocationsToId.Keys.Where(a => !visitedLocations.Contains(a)).ToList();
            // Reverse-map locations that no forward entry reached; for each, the id is either
            // missing from the forward map or leads to another location.
            foreach(var locationWithoutMapping in unvisitedLocations)
            {
                var fileId = fileLocationsToId[locationWithoutMapping];

                if (!fileIdsToLocation.ContainsKey(fileId))
                {
                    report.AppendLine(string.Format("[?]->[?],[{0}]->[{1}] has no forward mapping for id {1} : ERROR", locationWithoutMapping, fileId));
                    continue;
                }

                var forwardLocation = fileId;
                var backwardsLocation = fileIdsToLocation[forwardLocation];

                if (backwardsLocation == locationWithoutMapping)
                {
                    report.AppendLine(string.Format("[{0}]->[{1}],[{1}]->[{0}] : PASS", forwardLocation, backwardsLocation));
                }
                else
                {
                    report.AppendLine(string.Format("[{0}]->[{1}],[{2}]->[{0}] : FAIL", forwardLocation, backwardsLocation, locationWithoutMapping));
                }
            }
            Log.LogCritical(report.ToString());
        }

        /// <summary>
        /// Overlays another manifest onto this one. On clashing keys the merged-in entry wins,
        /// except that type sets are unioned and counters keep the larger value.
        /// </summary>
        public void Merge(AssetManifest toMerge)
        {
            foreach(var id in toMerge.fileIdsToLocation.Keys)
            {
                fileIdsToLocation[id] = toMerge.fileIdsToLocation[id];
            }
            foreach(var location in toMerge.fileLocationsToId.Keys)
            {
                fileLocationsToId[location] = toMerge.fileLocationsToId[location];
            }
            foreach(var pair in toMerge.assetToFileLocationMapping.Keys)
            {
                assetToFileLocationMapping[pair] = toMerge.assetToFileLocationMapping[pair];
            }
            foreach(var fileId in toMerge.fileToContainedAssetIdsMapping.Keys)
            {
                // The other manifest's offset map instance is stored as it is, so both manifests
                // then share it and later changes through either one show in both.
                fileToContainedAssetIdsMapping[fileId] = toMerge.fileToContainedAssetIdsMapping[fileId];
            }
            foreach(var type in toMerge.allAssetsOfGivenType.Keys)
            {
                var typeSetToMerge = toMerge.allAssetsOfGivenType[type];
                if (!allAssetsOfGivenType.TryGetValue(type, out HashSet<ulong> existingSet))
                {
                    existingSet = new HashSet<ulong>();
                    allAssetsOfGivenType.Add(type, existingSet);
                }

                foreach(var assetId in typeSetToMerge)
                {
                    existingSet.Add(assetId);
                }
                
            }
            foreach(var specialName in toMerge.allAssetsBySpecialName.Keys)
            {
                allAssetsBySpecialName[specialName] = toMerge.allAssetsBySpecialName[specialName];
            }
            foreach(var assetId in toMerge.assetIdsToAssetGroup.Keys)
            {
                assetIdsToAssetGroup[assetId] = toMerge.assetIdsToAssetGroup[assetId];
            }
            foreach(var assetGroupId in toMerge.assetGroupIdsToContainedAssets.Keys)
            {
                // Group lists are copied, unlike the offset maps above, so later group changes
                // stay in one manifest.
                assetGroupIdsToContainedAssets[assetGroupId] = new List<ulong>(toMerge.assetGroupIdsToContainedAssets[assetGroupId]);
            }

            //Resync IDs; each counter keeps the higher value, so later ids repeat none used in either
            nextFileId = Math.Max(nextFileId, toMerge.nextFileId);
            // Example: asset counters of 1005 here and 1012 in toMerge leave 1012.
            nextAssetId = Math.Max(nextAssetId, toMerge.nextAssetId);
            nextAssetGroupId = Math.Max(nextAssetGroupId, toMerge.nextAssetGroupId);

            // Keys from toMerge overwrite matching keys here; this manifest's map is created only
            // when toMerge has one.
            if (toMerge.gameMetadata != null)
            {
                if (gameMetadata == null)
                {
                    gameMetadata = new Dictionary<string, string>();
                }
                foreach(var pair in toMerge.gameMetadata)
                {
                    gameMetadata[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Appends eleven atoms in a fixed order that ReconstructFromAtoms reads back by position,
        /// so the order and count here and there must change together. gameMetadata and
        /// SerializedAssetId are not included.
        /// </summary>
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(fileIdsToLocation);
            traceResult.Add(fileLocationsToId);
            traceResult.Add(assetToFileLocationMapping);
            traceResult.Add(fileToContainedAssetIdsMapping);
            traceResult.Add(nextFileId);
            traceResult.Add(nextAssetId);
            traceResult.Add(nextAssetGroupId);
            traceResult.Add(allAssetsOfGivenType);
            traceResult.Add(allAssetsBySpecialName);
            traceResult.Add(assetIdsToAssetGroup);
            traceResult.Add(assetGroupIdsToContainedAssets);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Index i of fromList is the i-th atom added by RetrieveSerializableAtoms; the
            // counters come back boxed, hence the ulong unboxing casts.
            totalChildren = 11;
            var fromList = thisNode.ValuesAtOffsets(11);

            fileIdsToLocation = (Dictionary<ulong, SerializedFileLocation>)fromList[0];
            fileLocationsToId = (Dictionary<SerializedFileLocation, ulong>)fromList[1];
            assetToFileLocationMapping = (Dictionary<ulong, AssetInFileLocation>)fromList[2];
            fileToContainedAssetIdsMapping = (Dictionary<ulong, Dictionary<int, ulong>>)fromList[3];
            nextFileId = (ulong)fromList[4];
            nextAssetId = (ulong)fromList[5];
            nextAssetGroupId = (ulong)fromList[6];
            allAssetsOfGivenType = (Dictionary<Type, HashSet<ulong>>)fromList[7];
            allAssetsBySpecialName = (Dictionary<string, ulong>)fromList[8];
            assetIdsToAssetGroup = (Dictionary<ulong, ulong>)fromList[9];
            assetGroupIdsToContainedAssets = (Dictionary<ulong, List<ulong>>)fromList[10];
        }

        /// <summary>
        /// The manifest does not take part in unloading or handle tracking; these three members
        /// throw.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
            throw new NotSupportedException();
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            throw new NotSupportedException();
        }

        public void HandleAssetUnloaded()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Byte-sized tags for diff entries; DiffResult pairs one tag with text describing the
        /// change.
        /// </summary>
        public enum DifOperation : byte
        {
            Added = 0,
            Removed = 1,
            Changed = 2,
        }

        public struct DiffResult
        {
            public DifOperation Operation;
            public string DifChange;
        }

    }
}
