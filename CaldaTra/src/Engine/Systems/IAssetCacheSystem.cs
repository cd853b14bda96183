using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CaldaTra.Platform;

namespace CaldaTra.Engine.Systems
{
    //-----------
    // Summary
    //-----------
    // The Asset Cache coordinates management of engine assets. It keeps track
    // of which assets have been cached in memory, and which assets exist in pack files
    // on the operating system that can be loaded when requested.
    // 
    // Object Files
    // ------------
    // The Asset Cache is part of how Object Files work; we use it to handle dealing
    // with managing which assets are in memory and which assets are on disk and how many pointers
    // to the those assets the game knows about so that our memory management code knows
    // when an asset is no longer required in memory and can be safely unloaded.
    //
    // RequestHandleForAsset will create an object handle that can be passed around the game code
    // and which will be tracked by the asset cache.
    // 
    // Object File Components
    // ----------------------
    // The asset cache itself is split across multiple files. There is a main "AssetCacheSystem"
    // which performs all data modifications of the cache and which does all the heavy lifting
    // of deserialization and calls back to a factory system to convert serializable assets from
    // disk into runtime usable objects. It also handles serving out object handles through
    // "Object Files" to prevent duplicate instances of the same asset in memory at the same time.
    // 
    // There is also an editor tool system for editor tools. These systems are stored alongside their
    // assets in the memory cache, but to handle freeing memory correctly we also have a sort of
    // mini-AssetCache within the editor tools system with a set of "editor tool groups" which wrap
    // a series of editor tools with a set of assets that the tool individually references. "Lifetime
    // Dependencies" work well for this problem, as we only want the editor tools when the assets
    // they store data about are loaded in memory, but the editor tools themselves may also hold
    // references to other assets that actually do the editing.
    //
    // Offline Game Data
    // -----------------
    // The cache will also be able to handle dealing with loading assets from compiled pack files
    // and loading assets from disk containing a manifest of pack files and assets.
    //
    // Editor vs Game Packs
    // --------------------
    // THe cache will be able to work in two modes: as an editor for a game, and as an actual game playing that exported
    // data. In "editor" mode, it will move all pack data in RES files in the game folder into memory upfront
    // and continue to write and update those data locations. In this mode it cannot delete assets, just mark
    // them as being updated. In "game" mode, we expect the pack folder to be final and be immutable, and we
    // assume the cache has too to make it quicker to find all assets and load them.
    public interface IAssetCacheSystem : ISystem, IMergeableSystem<CaldaTra.Engine.Referencing.AssetManifest>
    {
        /// <summary>
        /// Maps a file ID to its location on disk. FileIdForFileLocation is the reverse mapping.
        /// </summary>
        SerializedFileLocation FileLocationForFileId(ulong resourceId);

        /// <summary>
        /// Inverse of FileLocationForFileId.
        /// </summary>
        ulong FileIdForFileLocation(SerializedFileLocation fileLocation);

        /// <summary>
        /// Reports whether a file is present at the given location.
        /// </summary>
        bool FileExistsAtLocation(SerializedFileLocation fileLocation);

        /// <summary>
        /// Returns the ID of every file known to the cache.
        /// </summary>
        List<ulong> AllFileIds(); // List<FileId>

        /// <summary>
        /// Returns false when the asset ID has no known location.
        /// </summary>
        bool TryGetAssetLocationForAssetId(ulong assetId, out AssetInFileLocation assetLocation);

        /// <summary>
        /// Gives a new asset its ID; the overload that takes forceRegister controls whether
        /// registration is forced.
        /// </summary>
        void AssignIdToAsset(ISerializableReferenceAsset asset);
        void AssignIdToAsset(ISerializableReferenceAsset asset, bool forceRegister);

        /// <summary>
        /// Looks up the constructor used to build instances of a type.
        /// </summary>
        System.Reflection.ConstructorInfo GetConstructorForType(Type t);

        /// <summary>
        /// Loads the native resources behind an asset handle.
        /// </summary>
        void LoadNativeResources<T>(ObjectHandle<T> asset) where T: ISerializableReferenceAsset;

        /// <summary>
        /// Registers a handle so the cache tracks references to its asset.
        /// </summary>
        void RegisterObjectHandleForManagement(ObjectHandle handle);

        /// <summary>
        /// By default the asset's group is removed too; pass false to keep the group.
        /// </summary>
        void RemoveFromAssetDatabase(ulong assetId, Type assetType, bool alsoRemoveGroup = true);

        /// <summary>
        /// Deletes the asset; unless told otherwise its group goes as well.
        /// </summary>
        void DeleteAsset(ulong assetId, Type assetType, bool alsoRemoveGroup = true);

        /// <summary>
        /// Sets the absolute location of this asset for every object file using this asset.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="assetLocation"></param>
        void SetAssetLocation(ulong assetId, AssetInFileLocation assetLocation, Type assetType);


        /// <summary>
        /// Loads an asset and returns a tracked handle to it.
        /// </summary>
        ObjectHandle<T> LoadObject<T>(ulong objectId) where T : ISerializableReferenceAsset;

        /// <summary>
        /// The caller attributes let reference tracing report where each handle was requested.
        /// </summary>
        ObjectHandle<T> LoadObject<T>(ulong objectId, ulong ownerId, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
            where T: ISerializableReferenceAsset;

        /// <summary>
        /// Attempts to load an object, but immediately fails and returns false if the object is not currently loaded in the asset cache.
        /// This indicates that the requested asset will not be loaded by this function, but may be loaded normally by other APIs, such as
        /// the prefab and scenario systems that place lots of objects into the game and resolve their references together.
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="retVal"></param>
        /// <returns></returns>
        bool TryLoadObject(ulong objectId, out ObjectHandle retVal);

        /// <summary>
        /// Attempts to load an object, but immediately fails and returns false if the object is not currently loaded in the asset cache.
        /// This indicates that the requested asset will not be loaded by this function, but may be loaded normally by other APIs, such as
        /// the prefab and scenario systems that place lots of objects into the game and resolve their references together.
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="retVal"></param>
        /// <returns></returns>
        bool TryLoadObject(ulong objectId, ulong ownerId, out ObjectHandle retVal, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        /// <summary>
        /// Loads an asset off the calling thread.
        /// </summary>
        Task<ObjectHandle<T>> LoadObjectAsync<T> (ulong objectId) where T: ISerializableReferenceAsset;

        /// <summary>
        /// Gives a separate copy instead of the shared cached instance.
        /// </summary>
        bool TryLoadCopyOfObject(ulong objectId, out ObjectHandle retVal);

        /// <summary>
        /// Creates a local instance of a prefab.
        /// </summary>
        PrefabWrapper CreateLocalPrefabInstance(PrefabWrapper toInstantiate);

        /// <summary>
        /// Creates an instance of a project-level prefab.
        /// </summary>
        PrefabWrapper InstantiatePrefabFromProjectPrefab(PrefabWrapper globalPrefab);


        /// <summary>
        /// Writes an asset to a given file location.
        /// </summary>
        void SaveAssetToDisk(ObjectHandle asset, SerializedFileLocation fileLocation);

        /// <summary>
        /// Same as the handle overload, but takes the asset directly.
        /// </summary>
        void SaveAssetToDisk(ISerializableReferenceAsset asset, SerializedFileLocation fileLocation);

        /// <summary>
        /// Saves an asset again in place; by default the game manifest is saved as well.
        /// </summary>
        void ResaveAsset(ObjectHandle asset, bool alsoResaveGameManifest = true);

        /// <summary>
        /// Same as the handle overload, but takes the asset directly.
        /// </summary>
        void ResaveAsset(ISerializableReferenceAsset asset, bool alsoResaveGameManifest = true);

        /// <summary>
        /// Returns the file name that holds an asset.
        /// </summary>
        string FileNameOfAsset(ObjectHandle asset);

        string FileNameOfAsset(ulong assetId);

        /// <summary>
        /// Returns the IDs of every asset of type T.
        /// </summary>
        HashSet<ulong> AllAssetIdsOfType<T>() where T : ISerializableReferenceAsset; // Set<ulong>

        /// <summary>
        /// Special names are string aliases for assets.
        /// </summary>
        ObjectHandle<T> LoadAssetBySpecialName<T>(string name) where T : ISerializableReferenceAsset;

        /// <summary>
        /// Registers a string alias for an asset.
        /// </summary>
        void RegisterSpecialNameForAsset(string name, ObjectHandle asset);

        /// <summary>
        /// Returns false when the asset has no alias.
        /// </summary>
        bool TryFindAssetSpecialName(ulong assetId, out string specialName);

        /// <summary>
        /// True when the asset is loaded and held in memory.
        /// </summary>
        bool IsLoadedAndCachedInMemory(ulong id);


        /// <summary>
        /// Takes in the individual results of ExportAssetAsPack and returns a function that will load an asset pack into memory and
        /// provide references to it.
        /// 
        /// Takes up a fair bit of memory by design, since we do not want many assets exported at one time to be able to be loaded at
        /// once to prevent memory exhaustion (could also just be a bug).
        /// </summary>
        /// <param name="AllBlobs"></param>
        /// <param name="allGroups"></param>
        /// <param name="allAssetIds"></param>
        /// <param name="manifest"></param>
        /// <returns></returns>
        DeserializedPackageToRegister ImportAssetPackageItem(List<byte[]> AllBlobs, List<ulong> allGroups, List<List<ulong>> allAssetIds, ITypeManifestSystem typeProvider);

        /// <summary>
        /// The output lists line up by index: blobs[i] belongs to groupIds[i] and assetIds[i].
        /// ImportAssetPackageItem expects the same layout.
        /// </summary>
        void ExportAssetAsPack(List<ObjectHandle> objects,
            out List<byte[]> blobs,
            out List<ulong> groupIds,
            out List<List<ulong>> assetIds,
            out Dictionary<ulong, EditorToolDataCollectionForAsset> assetEditorData
            );

        /// <summary>
        /// Reports whether the asset is currently in the cache.
        /// </summary>
        bool AssetIsCurrentlyCached(ulong assetId);

        /// <summary>
        /// Returns every live handle to an asset.
        /// </summary>
        List<ObjectHandle> AllHandlesForAsset(ulong assetId);

        /// <summary>
        /// Unloads assets that no longer have handles pointing to them.
        /// </summary>
        void PerformGarbageCollection();

        /// <summary>
        /// Unloads a single asset even if it is still referenced.
        /// </summary>
        void ForceUnload(ISerializableReferenceAsset asset);

        /// <summary>
        /// Unloads the asset together with the rest of its group.
        /// </summary>
        void ForceUnloadAssetAndGroup(ulong assetId);

        void ForceUnloadAssetAndGroup(ISerializableReferenceAsset asset);

        /// <summary>
        /// Another way of forcing an unload.
        /// </summary>
        void GentlyForceUnloadHenryGetBetterNamesForThingsFFS(ISerializableReferenceAsset asset);

        /// <summary>
        /// Reports whether an asset belongs to a group.
        /// </summary>
        bool AssetHasGroup(ulong asset);

        /// <summary>
        /// Returns the ID of the group that contains an asset.
        /// </summary>
        ulong AssetGroupIdForAsset(ulong asset);

        /// <summary>
        /// Lists the assets in a group.
        /// </summary>
        List<ulong> AssetsInAssetGroup(ulong assetGroupId);

        /// <summary>
        /// Creates a group from the given assets and returns its new ID.
        /// </summary>
        ulong RegisterToAssetGroup(List<ulong> assetsInGroup);

        //-------
        // Internal methods used by object handles and object files to
        // ask the asset cache to actually allow the engine to load and manage
        // assets. Generally these should not be used directly by engine code unless
        // you are making a system to manage assets of some kind.

        ObjectHandle<T> RequestHandleForAsset<T>(T asset) where T : ISerializableReferenceAsset;

        /// <summary>
        /// Returns a tracked handle for an asset.
        /// </summary>
        ObjectHandle RequestHandleForAsset(ISerializableReferenceAsset asset);

        /// <summary>
        /// Returns a handle for an asset by ID and type.
        /// </summary>
        ObjectHandle RequestHandleForAsset(ulong assetId, Type assetType);

        /// <summary>
        /// Returns another handle to the same asset, tracked on its own.
        /// </summary>
        ObjectHandle<T> RequestNewInstanceOfHandleForAsset<T>(ObjectHandle<T> handle) where T : ISerializableReferenceAsset;

        /// <summary>
        /// Untyped form of the new-handle request.
        /// </summary>
        ObjectHandle RequestNewInstanceOfHandleForAsset(ObjectHandle handle);

        /// <summary>
        /// The placeholder handle is not registered with the cache.
        /// </summary>
        ObjectHandle RequestUnregisteredPlaceholderHandle(ulong assetId, Type assetType);

        /// <summary>
        /// Releases a handle so the cache stops counting it as a reference.
        /// </summary>
        void DestroyObjectHandle(ObjectHandle handle);

        /// <summary>
        /// Hands out a new asset ID.
        /// </summary>
        ulong RequestAssetId();

        /// <summary>
        /// Hands out a new group ID.
        /// </summary>
        ulong RequestGroupId();


        /// <summary>
        /// Returns the file an asset is stored in.
        /// </summary>
        SerializedFileLocation FileLocationOfAsset(ulong assetId);

        /// <summary>
        /// Identifies an asset by its file ID and its offset in that file.
        /// </summary>
        ulong AssetIdForFileAndOffset(ulong fileId, int offset);


        //----------------------
        // Loaded Game Lifecycle
        //----------------------

        void InitializeBuiltinAssets();

        /// <summary>
        /// asNew starts a fresh game; overrideConvert controls data conversion on load.
        /// </summary>
        void LoadGame(string gameName, bool asNew, bool overrideConvert = false);

        /// <summary>
        /// Same as the other overload, but loads from the given drive location.
        /// </summary>
        void LoadGame(string gameName, bool asNew, FileDriveTypeDefinition driveLocation, bool overrideConvert = false);

        /// <summary>
        /// Checks whether a game exists at a drive location.
        /// </summary>
        bool GameExistsAt(string gameName, FileDriveTypeDefinition driveLocation);

        /// <summary>
        /// Saves the loaded game.
        /// </summary>
        void SaveGame();

        /// <summary>
        /// Saves the game to another drive location.
        /// </summary>
        void SaveGameToNewDriveLocation(FileDriveTypeDefinition newLocation);

        /// <summary>
        /// Debug dumps of the cache state.
        /// </summary>
        string DumpLoadedMemory();

        /// <summary>
        /// Debug dump of one saved asset.
        /// </summary>
        string DumpSavedAsset(ulong assetId);


        /// <summary>
        /// Lists the live handle counts, for debugging.
        /// </summary>
        string TraceAliveCount();


        /// <summary>
        /// Checks that the loaded game data is consistent.
        /// </summary>
        void ConsistencyCheckGame();
    }
}
