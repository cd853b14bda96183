using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Platform;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaldaTra.Engine.AssetManagement;
using System.Text;
using System.Threading.Tasks;
using CaldaTra.Threading;
using CaldaTra.Engine.Entities;
using System.Reflection;
using System.Runtime.CompilerServices;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.ContentTypes;

namespace CaldaTra.Engine.Systems
{
    /// <summary>
    /// Handles the caching of assets in memory, as well as the saving/loading of assets to disk
    /// </summary>
    public class AssetCacheSystem : IAssetCacheSystem
    {
        //------------------------------------------------
        // Public Constants 
        //------------------------------------------------
        public const string BackupFileExtension = ".PGDBAK";

        //------------------------------------------------
        // Private Member Variables
        //------------------------------------------------
        /// <summary>
        /// Uncached AssetManifest, read from disk
        /// </summary>
        private AssetManifest assetManifest;
        private ISystemProvider systemProvider;
        private ITypeManifestSystem typeManifestSystem;
        private ISerializationSystem serializationSystem;
        private IAssetFactorySystem assetFactorySystem;

        private Dictionary<ulong, CaldaTra.Engine.Serialization.ISerializableReferenceAsset> assetIdToLoadedRuntimeCache;

        /// <summary>
        /// Previously loaded
        /// </summary>
        private List<object> registeredMemoryRoots;
        /// <summary>
        /// The live, cached versions of the assets which are currently loaded into memory
        /// </summary>
        private Dictionary<ulong, List<ObjectHandle>> assetIdToActiveHandlesMapping;
        /// <summary>
        /// Lookup for every asset of a given type, even those which aren't instantiated this run
        /// </summary>
        private Dictionary<Type, HashSet<ulong>> allAssetsOfGivenType;
        private HashSet<ulong> uniqueAssetsToLoad; //This is to prevent circular references from creating crazy amounts of asset calls
        private List<ulong> orderAssetsToLoad; //This is to preserve order
        private HashSet<ulong> preloadedAssetIds; //These assets will be loaded - preloaded assets don't need to read their contents from disk as they're created externally

        private Dictionary<Type, ConstructorInfo> cachedConstructors; //Store constructor per type for a little performance boost

        /// <summary>
        /// True when we're in the process of loading something to sidestep some checks
        /// </summary>
        private bool isloading;

        private ILogSystem Log;

        //------------------------------------------------
        // Constructors
        //------------------------------------------------
        /// <summary>
        /// The public constructor, which takes the unloaded, uncached manifest for the system to load
        /// </summary>
        /// <param name="manifest"></param>
        public AssetCacheSystem(AssetManifest manifest)
        {
            this.assetManifest = manifest;

            assetIdToLoadedRuntimeCache = new Dictionary<ulong, CaldaTra.Engine.Serialization.ISerializableReferenceAsset>();
            registeredMemoryRoots = new List<object>();
            assetIdToActiveHandlesMapping = new Dictionary<ulong, List<ObjectHandle>>();
            allAssetsOfGivenType = new Dictionary<Type, HashSet<ulong>>();
            preloadedAssetIds = new HashSet<ulong>();
            uniqueAssetsToLoad = new HashSet<ulong>();
            orderAssetsToLoad = new List<ulong>();
            cachedConstructors = new Dictionary<Type, ConstructorInfo>();

            isloading = false;
        }

        //------------------------------------------------
        // Public Methods
        //------------------------------------------------    
        /// <summary>
        /// This will be called BEFORE plugins have actually done their merging and initializing
        /// At this point basic asset caching is set up and can be done, but plugin specific things have not been merged yet
        /// </summary>
        /// <param name="provoider"></param>
        public void Initialize(ISystemProvider provider)
        {
            this.systemProvider = provider;
            this.Log = provider.GetSystem<ILogSystem>();

            provider.TryGetSystem<ITypeManifestSystem>(out typeManifestSystem);
            provider.TryGetSystem<ISerializationSystem>(out serializationSystem);
            assetFactorySystem = provider.GetSystem<IAssetFactorySystem>();
        }

        /// <summary>
        /// After plugins are fully setup this will get called, so we can initialize assets which cannot be loaded at basic startup
        /// </summary>
        /// <param name="provider"></param>
        public void PostInitialize(ISystemProvider provider)
        {
            InitializeBuiltinAssets();
        }

        /// <summary>
        /// A non-rigorous constructor 
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public ConstructorInfo GetConstructorForType(Type t)
        {
            // A constructor is cached only when one taking a single ISystemProvider exists. Types
            // without one return null and are scanned again on every call.
            if (!cachedConstructors.TryGetValue(t, out var constructor))
            {
                constructor = null;
                // Only declared constructors of the type itself are searched, including non-public
                // ones. Constructors defined on base types are not considered.
                IEnumerable<ConstructorInfo> constructors = t.GetTypeInfo().DeclaredConstructors; //This will blow up if someone defines two constructors taking in different combinations of the same type
                foreach (ConstructorInfo ci in constructors)
                {
                    ParameterInfo[] cp = ci.GetParameters();
                    if (cp.Length == 1 && cp[0].ParameterType == typeof(ISystemProvider))
                    {
                        constructor = ci;
                        // Dictionary.Add is safe here, because this branch runs only after
                        // TryGetValue missed.
                        cachedConstructors.Add(t, ci);
                        break;
                    }
                }
            }
            
            return constructor;
        }

        public SerializedFileLocation FileLocationForFileId(UInt64 resourceId)
        {
            return this.assetManifest.FileLocationForId(resourceId);
        }

        public UInt64 FileIdForFileLocation(SerializedFileLocation fileLocation)
        {
            return this.assetManifest.TryRegisterFileId(fileLocation, out var wasNewFile);
        }

        public bool FileExistsAtLocation(SerializedFileLocation fileLocation)
        {
            return this.assetManifest.FileExistsAt(fileLocation);
        }

        public bool TryGetAssetLocationForAssetId(ulong assetId, out AssetInFileLocation assetLocation)
        {
            return this.assetManifest.TryGetAssetLocationForAssetId(assetId, out assetLocation);
        }

        /// <summary>
        /// This does not delete the asset FILE, only removes it from the system
        /// </summary>
        /// <param name="id"></param>
        public void DeleteAsset(UInt64 id, Type type, bool deleteWholeGroup = true)
        {
            // The removal is saved straight away by rewriting the game manifests. The asset's own
            // file stays on disk.
            this.RemoveFromAssetDatabase(id, type, deleteWholeGroup);
            this.SaveGame();
        }

        public ulong AssetIdForFileAndOffset(ulong fileId, int offset)
        {
            return assetManifest.AssetIdForFileAndOffset(fileId, offset);
        }

        public List<UInt64> AllFileIds()
        {
            return assetManifest.AllFileIds();
        }

        /// <summary>
        /// Lacking a handle, we'll manually register the id and fill in a handle later if one appears
        /// </summary>
        /// <param name="asset"></param>
        public void AssignIdToAsset(ISerializableReferenceAsset asset)
        {
            this.AssignIdToAsset(asset, false);
        }

        /// <summary>
        /// Lacking a handle, assign an id to an asset, and note if you need to register it in the management system
        /// </summary>
        public void AssignIdToAsset(ISerializableReferenceAsset asset, bool forceRegister)
        {
            // Requesting registration always throws, so only the plain id assignment path is
            // usable.
            if (forceRegister)
            {
                throw new NotImplementedException();
            }

            var assetId = asset.SerializedAssetId;
            // Zero marks an unassigned id. Any non-zero id is kept as is, so an asset keeps its id
            // across saves and re-registration.
            if (assetId == 0)
            {
                var newId = this.assetManifest.RequestAssetId();
                asset.SerializedAssetId = newId;
            }
        }

        /// <summary>
        /// The asset cache system now handles any incoming objecthandle under its care
        /// If its a new handle with a reference attached, we'll get the id and handle any cache registration for that asset, as well as registering the handle into the management pool
        /// If its a new handle WITHOUT a reference but with an Id, we'll assess if the asset is currently live, and if so assign it, or else we find it 
        /// If its an old handle that we have a reference for, we make sure its saved in our management system (future changes detected by asset probably)
        /// </summary>
        public void RegisterObjectHandleForManagement(ObjectHandle handle)
        {
            //Have the asset register its id if it doesn't have one yet
            if (handle.BaseRef != null)
            {
                // A reference that has no id yet gets one before it is used as the key into the
                // handle and cache dictionaries.
                AssignIdToAsset(handle.BaseRef);
            }

            this.Log.LogSuperVerboseSource("Registering handle with ID {0} and Type {1} for management", "Assets", handle.SerializedReferenceId, handle.GetHandleType());

            var referenceId = handle.SerializedReferenceId;
            // Each id keeps a list of all its registered handles. The list's length is what
            // decides when the asset unloads.
            if (!assetIdToActiveHandlesMapping.TryGetValue(referenceId, out List<ObjectHandle> referenceHandles))
            {
                referenceHandles = new List<ObjectHandle>();
                assetIdToActiveHandlesMapping.Add(referenceId, referenceHandles);
            }
            referenceHandles.Add(handle);

            // The dispose subscription lets the last released handle trigger an unload, much as a
            // collector drops objects with no references.
            handle.HandleDisposed += Handle_HandleDisposed; //this is done to emulate an auto-removax from 'alive' that a tracking garbage collector would use

            //They gave us a new handle for an active object, so we'll go ahead and save it
            if (handle.BaseRef != null)
            {
                // The first live reference registered under an id stays the cached one. A later
                // handle carrying a different object with the same id does not replace it, so
                // handles can point at an object other than the cached instance.
                if (!assetIdToLoadedRuntimeCache.ContainsKey(referenceId))
                {
                    assetIdToLoadedRuntimeCache[referenceId] = handle.BaseRef;
                }

                // The type index is keyed by the handle's generic type argument, so an asset is
                // listed under the type it was requested as.
                if (!allAssetsOfGivenType.TryGetValue(handle.GetHandleType(), out HashSet<ulong> assetsOfGivenType))
                {
                    assetsOfGivenType = new HashSet<ulong>();
                    allAssetsOfGivenType.Add(handle.GetHandleType(), assetsOfGivenType);
                }

                assetsOfGivenType.Add(referenceId);

                // A handle that arrives with its reference already set never starts a load. It
                // only records the asset as live and known for its type.
                return; //dunno what the fuck else to do in this situation
            }

            //We don't have a valid reference, we just have an Id
            //Do we already have that asset loaded?
            if (assetIdToLoadedRuntimeCache.TryGetValue(referenceId, out ISerializableReferenceAsset reference))
            {
                this.Log.LogSuperVerboseSource("Asset {0} for Handle is loaded, assigning to handle", "AssetManifest", referenceId);
                handle.SetReference(assetIdToLoadedRuntimeCache[referenceId]);
            }
            //Maybe its a preloaded asset?
            else if (preloadedAssetIds.Contains(referenceId))
            {
                this.Log.LogSuperVerboseSource("Asset {0} is preloaded and is being loaded, handle will resolve later", "AssetManifest", referenceId);
            }
            //We don't have it loaded or it isn't preloaded, are we loading?
            else if (isloading)
            {
                this.Log.LogSuperVerboseSource("We're currently loading so Asset Handle {0} will have to be loaded later", "AssetManifest", referenceId);
                //This is a second-tier asset being loaded as part of the first asset load, we'll just register it instead of loading it to prevent infinite recursion
                //They'll all get loaded at the same time anyway
                this.RegisterAssetForToLoadQueue(referenceId);
            }
            //We don't have it, it isn't preloaded, and we're not loading so we'll start a load, loading the current asset and anything registered in the meantime
            else
            {
                this.Log.LogSuperVerboseSource("We're not currently loading, so we'll load Asset {0} for this handle", "AssetManifest", referenceId);
                this.RegisterAssetForToLoadQueue(referenceId);
                LoadEverythingInLoadQueue();
            }
        }

        public void DestroyObjectHandle(ObjectHandle handle)
        {
            this.Log.LogCriticalSource("YOU NEED TO ACTUALLY IMPLEMENT DESTROYING OBJECT HANDLES YOU MORON", "Assets");
        }

        /// <summary>
        /// Force unload this asset and group if we have a Garbage Collection goal in mind but know that no-one else will need this asset
        /// We don't check serialization for the contained assets unless explicitly wanted for more safety, so the main asset must have a valid Unloaded handler to pick up its own references
        /// If you need to force unload something that would normally be self GC'ing through normal handle release, call this on any part of that asset group
        /// </summary>
        public void ForceUnloadAssetAndGroup(ulong assetId)
        {
            // The whole group goes, not just the asset that was named. Passing any member id
            // unloads every loaded sibling.
            var group = AssetGroupIdForAsset(assetId);
            var allAssetsInGroup = AssetsInAssetGroup(group);

            // Capacity is sized to the group, but only cached members are actually added.
            var allAssetsToUnload = new List<ISerializableReferenceAsset>(allAssetsInGroup.Count);
            //We only add it if its loaded, if its in the manifest but not loaded it'll be picked up on next load
            if (this.assetIdToLoadedRuntimeCache.ContainsKey(assetId))
            {
                allAssetsToUnload.Add(assetIdToLoadedRuntimeCache[assetId]);
            }
            for(int i = 0; i < allAssetsInGroup.Count; i++)
            {
                var currentId = allAssetsInGroup[i];
                if (currentId != assetId && assetIdToLoadedRuntimeCache.ContainsKey(currentId))
                {
                    allAssetsToUnload.Add(assetIdToLoadedRuntimeCache[currentId]);
                }
            }

            for (int i = 0; i < allAssetsToUnload.Count; i++)
            {
                UnloadAsset(allAssetsToUnload[i]);
            }
        }

        public void ForceUnloadAssetAndGroup(ISerializableReferenceAsset asset)
        {
            ForceUnloadAssetAndGroup(asset.SerializedAssetId);
        }

        /// <summary>
        /// Do a damage unload of this asset, it will immediately be unloaded from memory and any child objects of this asset will be forcibly unloaded as well
        /// These forced unloads will be kind of reckless (they won't do any GC from the complex object structure) so use carefully
        /// Only use this if you know this object will not be handed off to anyone else as a dependency.
        /// </summary>
        public void ForceUnload(ISerializableReferenceAsset asset)
        {
            DoForceUnload(asset, new HashSet<ulong>());
        }

        private void DoForceUnload(ISerializableReferenceAsset asset, HashSet<ulong> assetsCurrentlyUnloading)
        {
            var assetid = asset.SerializedAssetId;
            // The shared set stops cycles. An asset reached again through a child's handle returns
            // at once instead of recursing forever.
            if (assetsCurrentlyUnloading.Contains(assetid)) return;

            assetsCurrentlyUnloading.Add(assetid);

            List<CaldaTra.Engine.Referencing.ObjectHandle> allHandlesInAsset;
            // Only an IGarbageContainer exposes children. Any other asset is unloaded alone, with
            // no recursion.
            if(asset is IGarbageContainer gc)
            {
                allHandlesInAsset = gc.ReferencesInThisGarbageContainer();
            }
            else
            {
                allHandlesInAsset = new List<ObjectHandle>();
            }
            
            //we don't have an api to get the asset from a handle, so we'll just keep track of the reference directly
            //A handle not resolved to an asset has nothing loaded to unload, so it is skipped
            List<CaldaTra.Engine.Serialization.ISerializableReferenceAsset> assetsInThisAsset = new List<ISerializableReferenceAsset>(allHandlesInAsset.Count);
            for (int handleIndex = 0; handleIndex < allHandlesInAsset.Count; handleIndex++)
            {
                if (allHandlesInAsset[handleIndex].BaseRef != null)
                {
                    assetsInThisAsset.Add(allHandlesInAsset[handleIndex].BaseRef);
                }
            }

            // The trailing count is the number of assets already visited minus this one, not what
            // is left to do.
            this.Log.LogVerboseSource("Forcing unload of asset {0} of type {1} which contains {2} garbage assets. {3} other assets to unload remaining", "Assets", asset.SerializedAssetId, asset.GetType(), assetsInThisAsset.Count, assetsCurrentlyUnloading.Count - 1);

            //We'll unload the current asset first to free up any references to these loaded handles, then will recurse to clean up those
            UnloadAsset(asset);

            for (int childAssetIndex = 0; childAssetIndex < assetsInThisAsset.Count; childAssetIndex++)
            {
                DoForceUnload(assetsInThisAsset[childAssetIndex], assetsCurrentlyUnloading);
            }
        }

        public void GentlyForceUnloadHenryGetBetterNamesForThingsFFS(ISerializableReferenceAsset asset)
        {
            // This is a breadth-first walk over the unload groups. allAssetsToUnload holds the
            // assets already visited and allAssetsQueued holds those waiting in the queue. An
            // asset is queued at most once, even when unload groups reference each other in a
            // cycle.
            HashSet<ISerializableReferenceAsset> allAssetsToUnload = new HashSet<ISerializableReferenceAsset>();
            Queue<ISerializableReferenceAsset> assetsToTest = new Queue<ISerializableReferenceAsset>();
            HashSet<ISerializableReferenceAsset> allAssetsQueued = new HashSet<ISerializableReferenceAsset>();
            HashSet<ISerializableReferenceAsset> unloadGroup = new HashSet<ISerializableReferenceAsset>();

            assetsToTest.Enqueue(asset);
            allAssetsQueued.Add(asset);
            while (assetsToTest.Count > 0)
            {
                var testee = assetsToTest.Dequeue();
                allAssetsQueued.Remove(testee);
                allAssetsToUnload.Add(testee);

                unloadGroup.Clear();
                testee.AssembleUnloadGroup(unloadGroup);
                foreach (var a in unloadGroup)
                {
                    if (!allAssetsToUnload.Contains(a) && allAssetsQueued.Add(a))
                    {
                        assetsToTest.Enqueue(a);
                    }
                }
            }

            // Handles are gathered from every asset before any of them is unloaded, because Unload
            // may clear the members those handles are read from.
            var allLiveHandles = new List<ObjectHandle>();
            foreach (var g in allAssetsToUnload)
            {
                g.RetrieveAllHandles(allLiveHandles);
            }

            //When all assets know they are about to be unloaded, we let them correct their handles, just in case they are DUMB and are evaluating these handles in unload AND have unloaded/nulled out some of their own members
            foreach (var g in allAssetsToUnload)
            {
                if (g is ILoadable li)
                {
                    li.Unload(this.systemProvider);
                }
            }

            //When all assets know they are unloaded to avoid any sneaky partial unloading, we let them know they are actually unloaded
            foreach (var a in allAssetsToUnload)
            {
                a.HandleAssetUnloaded();
            }

            foreach(var a in allAssetsToUnload)
            {
                assetIdToLoadedRuntimeCache.Remove(a.SerializedAssetId); //Remove assets from the cached live assets
            }

            //Remove all handles - we don't even need to send disposed events for these, we can just dispose the handles since we know we're actually disposing and they don't need to bother with that nonsense
            foreach (var h in allLiveHandles)
            {
                h.DisposeHandle();
            }

            // Registered handles that point at an unloaded asset are disposed and their list is
            // dropped, so IsLoadedAndCachedInMemory reports false for each unloaded id. A copy is
            // walked, as each dispose takes its handle out of the live list.
            foreach (var a in allAssetsToUnload)
            {
                var assetId = a.SerializedAssetId;
                if (this.assetIdToActiveHandlesMapping.TryGetValue(assetId, out var existingHandles))
                {
                    foreach (var handle in new List<ObjectHandle>(existingHandles))
                    {
                        handle.DisposeHandle();
                    }
                    this.assetIdToActiveHandlesMapping.Remove(assetId);
                }
            }
        }

        public bool IsLoadedAndCachedInMemory(ulong id)
        {
            // The answer counts registered handles. An asset that is cached but has no handles
            // reports false.
            if (this.assetIdToActiveHandlesMapping.TryGetValue(id, out var handles))
            {
                if (handles.Count > 0)
                {
                    return true;
                }
            }


            return false;
        }

        private void Handle_HandleDisposed(object sender, ObjectHandleDisposedArgs e)
        {
            var disposedAsset = e.AssetDisposed;
            var disposedHandle = sender as ObjectHandle;

            // A disposed handle that never resolved its reference has no asset to account for.
            // Only handles carrying a live asset count toward keeping that asset cached.
            if(disposedAsset == null)
            {
                // We're not containing an actual asset, we're just pointing to a cached one.
                return;
            }

            ulong disposedReferenceId = disposedAsset.SerializedAssetId;

            //Take this handle out of the list of active handles pointing to this asset
                if (this.assetIdToActiveHandlesMapping.TryGetValue(disposedReferenceId, out var handles))
            {
                handles.Remove(disposedHandle);

                //This was disposing the handle that kept our last reference to this asset, so we unload the asset
                if(handles.Count == 0)
                {
                    UnloadAsset(disposedAsset);
                    //The handle below this line is handled by unloading, so we don't want to double-unsubscribe
                }

                //Handles should only get disposed once, so we can remove that, since it will never properly call this event again
                disposedHandle.HandleDisposed -= Handle_HandleDisposed;
            }
        }

        /// <summary>
        /// Gets rid of the reference to this asset and releases all the handles it contains
        /// I do NOT think this system actively seeks out live assets and checks to see if it needs to ask them to release their memory before unloading like a garbage collector
        /// That is what Forced unloads are for and should not need to be called from here
        /// </summary>
        /// <param name="asset"></param>
        private void UnloadAsset(ISerializableReferenceAsset asset)
        {
            var assetId = asset.SerializedAssetId;

            // Sub-handles are read before Unload runs, because Unload may clear the fields the
            // serialization system walks to find them.
            var allSubHandles = this.serializationSystem.AllHandlesInSingleObject(asset);

            //We go ahead and unload the asset itself
            if (asset is ILoadable loadable)
            {
                loadable.Unload(this.systemProvider);
            }

            //Remove it from our index
            this.assetIdToLoadedRuntimeCache.Remove(asset.SerializedAssetId);

            //Don't mind that we're zeroing alive references until we flip over handles, its all getting flipped to actual def. handles here shortly
            for (int handleId = 0; handleId < allSubHandles.Count; handleId++)
            {
                allSubHandles[handleId].DisposeHandle();
            }

            //We don't care how many handles it has, but we go ahead and flip them all over to the unloaded status by Invoking the Asset Disposed event
            //Handle_HandleDisposed will act out on them, taking each out of the live list, so a copy is walked.
            if (this.assetIdToActiveHandlesMapping.TryGetValue(assetId, out var activeHandles))
            {
                foreach (var handle in new List<ObjectHandle>(activeHandles))
                {
                    handle.DisposeHandle();
                }
                this.assetIdToActiveHandlesMapping.Remove(assetId);
            }

        }

        public PrefabWrapper CreateLocalPrefabInstance(PrefabWrapper toInstantiate)
        {
            this.TryLoadCopyOfObject(toInstantiate.SerializedAssetId, out ObjectHandle asNewCopy);
            var uncastedEntityAsPrefab = asNewCopy.BaseRef as PrefabWrapper;
            // The temporary handle from the copy load is released right away. The prefab object is
            // still reachable through the local variable, and a handle back to the source is
            // attached below.
            asNewCopy.DisposeHandle(); //We just need this handle to get the prefab above cast to a copy

            uncastedEntityAsPrefab.ParentPrefab = toInstantiate.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(toInstantiate);

            return uncastedEntityAsPrefab;
        }

        public PrefabWrapper InstantiatePrefabFromProjectPrefab(PrefabWrapper globalPrefab)
        {
            //First we load copies of everything in the prefab
            var projectPrefabGroup = this.AssetsInAssetGroup(this.AssetGroupIdForAsset(globalPrefab.SerializedAssetId));
            ObjectHandle mainHandle;
            DeserializedPackageToRegister package;
            var success = DoActualLoad(projectPrefabGroup[0], true, out mainHandle, out package);
            LoadEverythingInLoadQueue();

            //We then go through the new copy, 'instantiate it' into a new prefab, and register all the objects as prefabbed components
            List<ISerializableReferenceAsset> loadedAssetsInPrefab = package.AssetsPerGroup[package.OldToNewGroupIdRemapping.Values.First()];
            PrefabWrapper mainPrefab = loadedAssetsInPrefab[0] as PrefabWrapper;
            IAssetCacheSystem assetCacheSystemOfPrefabInstantiator = mainPrefab.OriginSystemProvider.GetSystem<IAssetCacheSystem>();

            for (int i = 0; i < loadedAssetsInPrefab.Count; i++)
            {
                var newLoadedAsset = loadedAssetsInPrefab[i];
                // Each original is read straight from the cache, so every member of the source
                // prefab group must already be loaded, or this indexer throws
                // KeyNotFoundException.
                var originalAsset = this.assetIdToLoadedRuntimeCache[projectPrefabGroup[i]];


                //If its a prefabbable type we do additional registration, otherwise any old asset just gets along with us for the ride
                if (newLoadedAsset is PrefabEligibleObject prefabF && originalAsset is PrefabEligibleObject prefab)
                {
                    prefabF.PrefabRoot = mainPrefab.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(mainPrefab);
                    prefabF.ParentTwinPrefabInstance = prefab.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset((ISerializableReferenceAsset)prefab);
                    mainPrefab.AllContainedPrefabbedObjects.Add(assetCacheSystemOfPrefabInstantiator.RequestHandleForAsset((ISerializableReferenceAsset)prefabF));
                }
            }

            mainPrefab.ParentPrefab =  assetCacheSystemOfPrefabInstantiator.RequestHandleForAsset(globalPrefab);

            return mainPrefab;
        }

        /// <summary>
        /// If we need to load a new entity, we'll add it to this queue so the objects which will inevitably be created when things are loading afterwards don't
        /// dead-lock asset loading while waiting for assets to be loaded that don't exist yet
        /// </summary>
        private void RegisterAssetForToLoadQueue(ulong assetId)
        {
            // HashSet.Add returns false for an id that is already queued. Each pending asset
            // therefore appears once in the ordered list however many handles ask for it, which
            // bounds circular references to a single load.
            if (this.uniqueAssetsToLoad.Add(assetId))
            {
                this.Log.LogSuperVerboseSource("Registering future load of Asset {0} which was requested but isn't currently loaded", "AssetManifest", assetId);
                this.orderAssetsToLoad.Add(assetId);
            }
        }

        private void LoadEverythingInLoadQueue()
        {
            // Each load registers the handles its deserialized assets contain, and that can queue
            // more ids. The loop therefore keeps draining until no new ids arrive, taking them
            // first-in, first-out in request order.
            while (this.orderAssetsToLoad.Count > 0)
            {
                this.Log.LogSuperVerboseSource("Loading asset {0} from load queue", "AssetManifest", this.orderAssetsToLoad[0]);
                var assetId = this.orderAssetsToLoad[0];
                this.orderAssetsToLoad.RemoveAt(0);

                // The id leaves the de-duplication set before its load, not after, so a request
                // made during or after this load can queue it again.
                this.uniqueAssetsToLoad.Remove(assetId);
                this.DoActualLoad(assetId, false, out _, out _);
            }
        }



        public void RemoveFromAssetDatabase(UInt64 assetId, Type assetType, bool alsoDeleteGroup = true)
        {
            // Group unloading happens only for an asset that currently has handles. The id leaves
            // the live-type index and the manifest either way, as the index keeps released assets.
            if (this.IsLoadedAndCachedInMemory(assetId))
            {
                if (alsoDeleteGroup)
                {
                    this.ForceUnloadAssetAndGroup(assetId);
                }
            }

            if (this.allAssetsOfGivenType.TryGetValue(assetType, out HashSet<ulong> assetsOfGivenType))
            {
                assetsOfGivenType.Remove(assetId);
            }

            assetManifest.RemoveFromAssetDatabase(assetId, assetType);
        }


        public void SetAssetLocation(UInt64 assetId, AssetInFileLocation assetLocation, Type assetType)
        {
            this.Log.LogSuperVerboseSource("Setting location for asset {0} to {1}", "Assets", assetId, assetLocation);
            this.assetManifest.RegisterAssetLocation(assetId, assetLocation.FileId, assetLocation.OffsetInFile, assetType);
        }

        public bool TryLoadObject(UInt64 objectId, out ObjectHandle retVal)
        {
            var success = this.DoActualLoad(objectId, false, out retVal, out _);
            LoadEverythingInLoadQueue();
            return success;
        }

        public bool TryLoadObject(UInt64 objectId, UInt64 ownerId, out ObjectHandle retVal, [CallerMemberName]string memberName = "", [CallerFilePath]string sourceFilePath = "", [CallerLineNumber]int sourceLineNumber = 0)
        {
            var success = this.DoActualLoad(objectId, ownerId, false, out retVal, out _);
            LoadEverythingInLoadQueue();
            return success;
        }

        public bool TryLoadCopyOfObject(UInt64 objectId, out ObjectHandle retVal)
        {
            var success = this.DoActualLoad(objectId, true, out retVal, out var package);
            LoadEverythingInLoadQueue();
            // This replaces the handle from DoActualLoad with one for the first asset in the
            // package, which is the group's first member, not necessarily objectId. A failed load
            // has no package and keeps the null handle.
            retVal = success ? RequestHandleForAsset(package.AllAssets[0]) : null;

            return success;
        }

        /// <summary>
        /// Asset package items are allowed to consist of multiple blobs and groups since the assembly for assembly-level packages is outside of the sphere of asset knowledge
        /// As such we have a special Import call for incoming asset bundles which loads all the contents into one contiguous package to register
        /// </summary>
        public DeserializedPackageToRegister ImportAssetPackageItem(List<byte[]> AllBlobs, List<ulong> allGroups, List<List<ulong>> allAssetIds, ITypeManifestSystem typeProvider)
        {
            //We let the serialization know to load explicit blobs instead of the blobs the file asset package calls for
            var retv = DoActualLoadFromMultipleBlobs(AllBlobs, allGroups, allAssetIds, typeProvider);
            // Imported assets get fresh ids before they are grouped and registered, so a pack
            // cannot overwrite ids already used in this game.
            retv.Remap(this);

            //We register the groups and then all the assets which also triggers asset loading and stuff
            foreach(var assetIdList in retv.AssetIdsForGroupMembersByGroup.Values)
            {
                RegisterToAssetGroup(assetIdList);
            }

            RegisterLoadedAssets(retv);
            return retv;
        }

        /// <summary>
        /// Asset package items are allowed to consist of multiple blobs and groups since the assembly could be of multiple assets in a playable entity context
        /// These asset groups could also not be in perfect order, but will work to collect all the information necessary for one account of an asset assembly
        /// Use this when wanting to turn a collection of game-space objects into an exportable asset with all its knowledge
        /// </summary>
        public void ExportAssetAsPack(List<ObjectHandle> objects, out List<byte[]> blobs, out List<ulong> groupIds, out List<List<ulong>> assetIds, out Dictionary<ulong, EditorToolDataCollectionForAsset> assetEditorData)
        {
            blobs = new List<byte[]>();
            groupIds = new List<ulong>();
            assetIds = new List<List<ulong>>();
            assetEditorData = new Dictionary<ulong, EditorToolDataCollectionForAsset>();
            var editorToolsSystem = this.systemProvider.GetSystem<IEditorToolsSystem>();

            // blobs, groupIds and assetIds are filled in parallel, one entry per object at the
            // same index. ImportAssetPackageItem reads them back in that shared order.
            for (int handleIndex = 0; handleIndex < objects.Count; handleIndex++)
            {
                var handle = objects[handleIndex];
                // A single object without a location aborts the whole export, and every output is
                // set to null rather than returned half filled.
                if (!this.TryGetAssetLocationForAssetId(handle.SerializedReferenceId, out var loadLoc))
                {
                    this.Log.LogErrorSource("Cannot create package for asset {0} since it has no location!", "Assets", handle.SerializedReferenceId);
                    blobs = null;
                    groupIds = null;
                    assetIds = null; 
                    assetEditorData = null;
                    return;
                }

                var assetGroup = this.AssetGroupIdForAsset(handle.SerializedReferenceId);
                var assetsInGroup = this.AssetsInAssetGroup(assetGroup);
                var blobForGroup = this.serializationSystem.ReadBlobForSerializedAssetTreeFromLocation(loadLoc, assetsInGroup.Count);
                blobs.Add(blobForGroup);
                groupIds.Add(assetGroup);
                assetIds.Add(assetsInGroup);

                var editorToolDatas = editorToolsSystem.GetAllToolDatasForAssets(assetsInGroup);
                foreach(var toolEntityAndDatas in editorToolDatas)
                {
                    // Assets shared between exported groups keep the editor data from the last
                    // group processed. A copy is handed out, as the importer remaps its ids and
                    // keeps it, which must not change this system's own data.
                    assetEditorData[toolEntityAndDatas.Key] = ProtoBuf.Serializer.DeepClone(toolEntityAndDatas.Value);
                }
            }
        }

        /// <summary>
        /// Within a DeserializedPackageToRegister are a number of assets grouped together in a set of assets, which when natually deseiralized are independantly unserialized based on the assetManifest
        /// We need the asset to be combined, recieve a special ID, and all non-serialized handles need to be repointed to assets now that we know those connections.
        /// </summary>
        private void RegisterLoadedAssets(DeserializedPackageToRegister toRegister)
        {
            //Give them ids
            for (int assetIndex = 0; assetIndex < toRegister.AllAssets.Count; assetIndex++)
            {
                var asset = toRegister.AllAssets[assetIndex];

                // Load runs before the id is written and before the asset becomes visible in the
                // cache. Code inside Load cannot rely on SerializedAssetId being final.
                if(asset is ILoadable li)
                {
                    li.Load(this.systemProvider);
                }

                var newId = toRegister.AllAssetIds[assetIndex];
                asset.SerializedAssetId = newId;
                this.assetIdToLoadedRuntimeCache[newId] = asset;
                //Go through any preexisting handles and give them the new entity
                if (assetIdToActiveHandlesMapping.TryGetValue(newId, out List<ObjectHandle> preexistingHandles))
                {
                    for (int i = 0; i < preexistingHandles.Count; i++)
                    {
                        preexistingHandles[i].SetReference(asset); 
                    }
                }
            }

            //Register their handles
            for (int handleIndex = 0; handleIndex < toRegister.AllObjectHandlesToRectify.Count; handleIndex++)
            {
                // Handles are rectified only after every asset in the package is cached under its
                // final id. References between members of the same package therefore resolve from
                // the cache instead of starting new loads.
                var handle = toRegister.AllObjectHandlesToRectify[handleIndex];
                RegisterObjectHandleForManagement(handle);
            }
        }

        //Exactly the same as above, but async for your parallel fun
        private async Task RegisterLoadedAssetsAsync(DeserializedPackageToRegister toRegister)
        {
            var threadingSystem = systemProvider.GetSystem<IThreadingSyncSystem>();
            await threadingSystem.AwaitSynchronizedAction(new ThreadedActionParameters<DeserializedPackageToRegister>((param) => RegisterLoadedAssets(param), toRegister));
        }

        private bool DoActualLoad(ulong objectId, ulong ownerId, bool asNew, out ObjectHandle retVal, out DeserializedPackageToRegister finalPackage)
        {
            return DoActualLoad(objectId, asNew, out retVal, out finalPackage);
        }

        private bool DoActualLoad(ulong objectId, bool asNew, out ObjectHandle retVal, out DeserializedPackageToRegister finalPackage)
        {
            // A copy load skips the cache on purpose, so asNew always deserializes fresh objects
            // even when the original is live.
            if (assetIdToLoadedRuntimeCache.TryGetValue(objectId, out var cachedObject) && !asNew)
            {
                this.Log.LogSuperVerboseSource("Attempting to load object with id {0} but found it cached, returning cached asset", "AssetManifest", objectId);
                retVal = this.RequestHandleForAsset(cachedObject);
                finalPackage = null;
                return true;
            }

            // isloading is set before the read and cleared by DoActualLoadFromBlob or the
            // no-location branch. That means it is already false when RegisterLoadedAssets
            // registers the package's handles further down.
            isloading = true;
            this.Log.LogSuperVerboseSource("Attempting to load object with id {0} from scratch since no cached version found", "AssetManifest", objectId);

            // Without a manifest location nothing is read. The caller gets false with a null
            // handle and a null package, and the loading flag is cleared so later handles are not
            // parked in the queue.
            if (!this.assetManifest.TryGetAssetLocationForAssetId(objectId, out var location))
            {
                retVal = null;
                this.Log.LogWarningSource("Loading object with id {0} failed, no location found for that ID in assetCache", "AssetManifest", objectId);
                isloading = false;
                finalPackage = null;
                return false;
            }
            // The whole group is read as one blob, and it is sized by the group's member count.
            // Requesting any member therefore loads and registers every sibling along with it.
            var assetGroup = this.AssetGroupIdForAsset(objectId);
            var allAssetIds = this.AssetsInAssetGroup(assetGroup);

            var blob = serializationSystem.ReadBlobForSerializedAssetTreeFromLocation(location, allAssetIds.Count);
            var success = DoActualLoadFromBlob(blob, assetGroup, allAssetIds, allAssetIds.IndexOf(objectId), out finalPackage);

            //Remap to new Ids if we're a new copy
            if (asNew)
            {
                finalPackage.Remap(this);
            }

            // Registering sets every asset's id, caches it and binds any handles that were waiting
            // on those ids. This must run before RequestHandleForAsset, so the new handle finds
            // the asset cached.
            RegisterLoadedAssets(finalPackage); //We register every asset loaded, due to load balancing potentially being different

            //Just get the new id of the old object and try to fetch that; get the new id from the deserialized package
            //If we just used our id here it would be the wrong one if we've remapped above
            var reGetId = finalPackage.OldToNewAssetIdRemapping[objectId];
            int indexOfRequested = finalPackage.AllAssetIds.IndexOf(reGetId);
            retVal = this.RequestHandleForAsset(finalPackage.AllAssets[indexOfRequested]);
            return success;
        }

        private async Task<DoActualLoadAsyncRetval> DoActualLoadAsync(ulong objectId, bool asNew)
        {
            if (assetIdToLoadedRuntimeCache.TryGetValue(objectId, out var cachedObject) && !asNew)
            {
                this.Log.LogSuperVerboseSource("Attempting to load object with id {0} but found it cached, returning cached asset", "AssetManifest", objectId);
                return new DoActualLoadAsyncRetval() { RetVal = this.RequestHandleForAsset(cachedObject), FinalPackage = null, Success = true };
            }

            isloading = true;
            this.Log.LogSuperVerboseSource("Attempting to load object with id {0} from scratch since no cached version found", "AssetManifest", objectId);

            if (!this.assetManifest.TryGetAssetLocationForAssetId(objectId, out var location))
            {
                
                this.Log.LogWarningSource("Loading object with id {0} failed, no location found for that ID in assetCache", "AssetManifest", objectId);
                isloading = false;
                return new DoActualLoadAsyncRetval() { FinalPackage = null, RetVal = null, Success = false };
            }
            var assetGroup = this.AssetGroupIdForAsset(objectId);
            var allAssetIds = this.AssetsInAssetGroup(assetGroup);

            var blob = serializationSystem.ReadBlobForSerializedAssetTreeFromLocation(location, allAssetIds.Count);
            var success = DoActualLoadFromBlob(blob, assetGroup, allAssetIds, allAssetIds.IndexOf(objectId), out var deserializedPackage);

            //Remap to new Ids if we're a new copy
            if (asNew)
            {
                deserializedPackage.Remap(this);
            }

            await RegisterLoadedAssetsAsync(deserializedPackage); //We register every asset loaded, due to load balancing potentially being different

            //Just get the new id of the old object and try to fetch that
            var reGetId = deserializedPackage.OldToNewAssetIdRemapping[objectId];
            int indexOfRequested = deserializedPackage.AllAssetIds.IndexOf(reGetId);
            var retVal = this.RequestHandleForAsset(deserializedPackage.AllAssets[indexOfRequested]);

            return new DoActualLoadAsyncRetval() { FinalPackage = deserializedPackage, Success = success, RetVal = retVal};
        }

        private class DoActualLoadAsyncRetval
        {
            public ObjectHandle RetVal;
            public DeserializedPackageToRegister FinalPackage;
            public bool Success;
        }

        //Differs from the single-blob version where that one is assuming the files being fed to it are exactly the ones you want, no strays at all
        //Groups and IDs and blobs have parallel orders
        private DeserializedPackageToRegister DoActualLoadFromMultipleBlobs(List<byte[]> blobs, List<ulong> groupIds, List<List<ulong>> assetIds, ITypeManifestSystem typeResolver = null)
        {
            //We start a new 'packaged load'
            var idsPerGroup = new Dictionary<ulong, List<ulong>>();
            var assetsPerGroup = new Dictionary<ulong, List<ISerializableReferenceAsset>>();
            var handlesToReplace = new List<ObjectHandle>();
            var refsToReplace = new List<SafeLoadAssetReference>();

            // Imports may supply their own type manifest. Otherwise blobs resolve types against
            // this system's manifest.
            if(typeResolver == null)
            {
                typeResolver = this.typeManifestSystem;
            }
            //Deserialize all the blobs, storing them by their group and tabulating their handles
            for (int i = 0; i < blobs.Count; i++)
            {
                var blob = blobs[i];
                var group = groupIds[i];
                var currentAssetIds = assetIds[i];

                var package = this.serializationSystem.DeserializeAssetTreeFromBlob(new PackageToDeserialize(blob, typeResolver));

                // Dictionary.Add throws when the same group id appears twice, so every group must
                // occur once in the inputs.
                idsPerGroup.Add(group, currentAssetIds);
                assetsPerGroup.Add(group, package.LoadedObjects);
                handlesToReplace.AddRange(package.HandlesToRectify);
                refsToReplace.AddRange(package.SafeHandlesToRectify);
            }

            //We return one big loaded object for all the collated assets since the enduser isn't interested in the specifics of the package import, just wants the contents
            return new DeserializedPackageToRegister(idsPerGroup, assetsPerGroup, handlesToReplace, refsToReplace, 0);
        }

        private bool DoActualLoadFromBlob(byte[] blob, ulong groupId, List<ulong> assetIdsPerGroup, int blobPositionInGroup, out DeserializedPackageToRegister retVal)
        {
            var fetchedPackage = this.serializationSystem.DeserializeAssetTreeFromBlob(new PackageToDeserialize(blob, typeManifestSystem));

            //We aren't loaded until we finish loading everything currently loading, so we'll not register it here; Just prepare a new copy which can be registered whenever
            retVal = new DeserializedPackageToRegister(new Dictionary<ulong, List<ulong>> { { groupId, assetIdsPerGroup } }, new Dictionary<ulong, List<ISerializableReferenceAsset>>() { { groupId, fetchedPackage.LoadedObjects} }, fetchedPackage.HandlesToRectify, fetchedPackage.SafeHandlesToRectify, blobPositionInGroup);

            // The single-blob path clears the loading flag itself and always reports success, so
            // success from DoActualLoad never reflects deserialization problems.
            isloading = false;
            return true;
        }

        /// <summary>
        /// Tells the asset to load natively loadable properties, these are those which require the INativeload interfacing
        /// Not all resources are natively loaded, not sure what types might need this but its here if you need it
        /// </summary>
        public void LoadNativeResources<T>(ObjectHandle<T> asset) where T : ISerializableReferenceAsset
        {
            asset.Load(this.systemProvider);
        }

        /// <summary>
        /// Requests a new instance of an asset handle for an asset, following usage of the serialized reference asset with the copies of the simple objecthandle behavior
        /// </summary>
        public ObjectHandle<T> RequestNewInstanceOfHandleForAsset<T>(ObjectHandle<T> handle) where T : ISerializableReferenceAsset
        {
            return (ObjectHandle<T>)RequestHandleForAsset(handle.SerializedReferenceId, typeof(T));
        }

        /// <summary>
        /// Requests a new instance of an asset handle for the asset, but by Uncast object handle, which can be contextually useful sometimes
        /// </summary>
        public ObjectHandle RequestNewInstanceOfHandleForAsset(ObjectHandle handle)
        {
            return RequestHandleForAsset(handle.SerializedReferenceId, handle.GetHandleType());
        }

        //Return an asset's handle, registering it if necessary
        public ObjectHandle<T> RequestHandleForAsset<T>(T asset) where T : CaldaTra.Engine.Serialization.ISerializableReferenceAsset
        {
            // An asset that belongs to another system provider is rejected. Handles must be
            // registered with the cache that owns the asset, so each cache's counts stay
            // consistent.
            if(asset.OriginSystemProvider != null && asset.OriginSystemProvider != this.systemProvider)
            {
                throw new System.InvalidOperationException($"Origin of {asset.SerializedAssetId}:{asset.GetType()} has systemProvider {asset.OriginSystemProvider} which doesn't match RequestedAssetCache {this}");
            }

            // A null origin is allowed, and only logged.
            if(asset.OriginSystemProvider == null)
            {
                this.Log.LogCritical("HOPEFULLY ITS OKAY THAT IM GETTING A HANDLE FOR ASSET OF TYPE {0} WITH UNKNOWN ORIGIN!", typeof(T));
            }

            // The handle is closed over T, not the asset's runtime type, so an asset asked for by
            // a base type gets a handle of that base type.
            var handle = new ObjectHandle<T>(asset);
            RegisterObjectHandleForManagement(handle);

            return handle;
        }

        public ObjectHandle RequestHandleForAsset(ISerializableReferenceAsset asset)
        {
            if (asset.OriginSystemProvider != null && asset.OriginSystemProvider != this.systemProvider)
            {
                throw new System.InvalidOperationException($"Origin of {asset.SerializedAssetId}:{asset.GetType()} has systemProvider {asset.OriginSystemProvider} which doesn't match RequestedAssetCache {this}");
            }

            if (asset.OriginSystemProvider == null)
            {
                this.Log.LogCritical("HOPEFULLY ITS OKAY THAT IM GETTING A HANDLE FOR ASSET OF TYPE {0} WITH UNKNOWN ORIGIN!", asset.GetType());
            }

            var handle = ConstructTypeCorrectHandle(asset);
            RegisterObjectHandleForManagement(handle);

            return handle;
        }

        public ObjectHandle RequestHandleForAsset(ulong assetId, Type handleType)
        {
            var handle = ConstructTypeCorrectHandle(assetId, handleType);
            RegisterObjectHandleForManagement(handle);

            return handle;
        }

        /// <summary>
        /// Unlike RequestHandleForAsset, this handle is never registered. It does not keep an asset
        /// alive, does not start a load and is not disposed on unload.
        /// </summary>
        public ObjectHandle RequestUnregisteredPlaceholderHandle(ulong assetId, Type assetType)
        {
            this.Log.LogSuperVerboseSource("Requesting unregistered placeholder for asset {0} of type {1}", "Assets", assetId, assetType.Name);
            return ConstructTypeCorrectHandle(assetId, assetType);
        }

        public UInt64 RequestAssetId()
        {
            return assetManifest.RequestAssetId();
        }

        public UInt64 RequestGroupId()
        {
            return assetManifest.RequestNewAssetGroup();
        }

        private ObjectHandle ConstructTypeCorrectHandle(ISerializableReferenceAsset asset)
        {
            try 
            {
                Type openGenericType = typeof(ObjectHandle<>);
                // The handle is closed over asset.GetType(). A handle requested for a derived
                // object is therefore an ObjectHandle of the derived type.
                Type closedGenericType = openGenericType.MakeGenericType(asset.GetType());
                return (ObjectHandle)Activator.CreateInstance(closedGenericType, asset);
            }
            catch(Exception ex)
            {
                // The failure is logged for analytics and the original exception is rethrown
                // unchanged.
                systemProvider.GetSystem<IAnalyticsSystem>().CrashLog("Exception when creating ObjectHandle for type " + asset.GetType());
                throw;
            }
        }

        private ObjectHandle ConstructTypeCorrectHandle(ulong assetId, Type handleType)
        {
            try
            {
                Type openGenericType = typeof(ObjectHandle<>);
                // The type passed in must satisfy ObjectHandle's generic constraints, or
                // MakeGenericType throws before the log is written.
                Type closedGenericType = openGenericType.MakeGenericType(handleType);
                return (ObjectHandle)Activator.CreateInstance(closedGenericType, assetId);
            }
            catch (Exception ex)
            {
                systemProvider.GetSystem<IAnalyticsSystem>().CrashLog($"Exception when creating ObjectHandle for assetId {assetId} and type {handleType}");
                throw;
            }
        }

        public void SaveAssetToDisk(ObjectHandle asset, SerializedFileLocation fileLocation)
        {
            this.Log.LogInfoSource("Saving asset {0} of type {1} to disk at {2}", "Assets", asset.SerializedReferenceId, asset.GetHandleType(), fileLocation.PlatformIndependentPath);

            // The id is assigned before serializing, so the written tree carries a non-zero id.
            this.AssignIdToAsset(asset.BaseRef);
            this.serializationSystem.SerializeAssetTree(asset.BaseRef, fileLocation);

            //We want to cache the current system version of the asset, and make sure its probably got a handle
            this.assetIdToLoadedRuntimeCache[asset.SerializedReferenceId] = asset.BaseRef;
            this.RegisterObjectHandleForManagement(asset);
        }

        public void SaveAssetToDisk(ISerializableReferenceAsset asset, SerializedFileLocation fileLocation)
        {
            this.Log.LogInfoSource("Saving asset {0} of type {1} to disk at {2} without handle good for you!", "Assets", asset.SerializedAssetId, asset.GetType(), fileLocation.PlatformIndependentPath);

            this.AssignIdToAsset(asset);
            // This overload caches the asset without registering any handle. Nothing counts
            // references to it, so a dispose event will not unload it.
            this.serializationSystem.SerializeAssetTree(asset, fileLocation);

            //We want to cache the current system version of the asset, and make sure its probably got a handle
            this.assetIdToLoadedRuntimeCache[asset.SerializedAssetId] = asset;
        }

        public void ResaveAsset(ISerializableReferenceAsset asset, bool alsoResaveGameManifest = true)
        {
            var assetGroup = AssetGroupIdForAsset(asset.SerializedAssetId);
            var assetsInGroup = AssetsInAssetGroup(assetGroup);
            // The group's first member is taken as its main object, and the whole group is
            // reserialized through it. That member must be cached, or the indexer throws.
            var groupMain = assetsInGroup[0];
            var mainObject = this.assetIdToLoadedRuntimeCache[groupMain];

            // The group is written back to the file that holds its main asset, replacing what was
            // there.
            var fileLocation = FileLocationOfAsset(mainObject.SerializedAssetId);
            this.serializationSystem.SerializeAssetTree(mainObject, fileLocation);

            if (alsoResaveGameManifest)
            {
                this.SaveGame();
            }

        }

        public void ResaveAsset(ObjectHandle asset, bool alsoResaveGameManifest = true)
        {
            ResaveAsset(asset.BaseRef, alsoResaveGameManifest);
        }

        public SerializedFileLocation FileLocationOfAsset(ulong assetId)
        {
            if (this.assetManifest.TryGetAssetLocationForAssetId(assetId, out AssetInFileLocation assetLocation))
            {
                return this.FileLocationForFileId(assetLocation.FileId);
            }

            return null;
        }

        public string FileNameOfAsset(ObjectHandle asset)
        {
            // Id zero means the asset was never assigned, so it has no file and an empty name is
            // returned.
            if(asset.SerializedReferenceId == 0)
            {
                return String.Empty;
            }
            return FileNameOfAsset(asset.SerializedReferenceId);
        }

        public string FileNameOfAsset(ulong assetId)
        {
            if (!this.TryGetAssetLocationForAssetId(assetId, out var assetLoc))
            {
                return String.Empty;
            }
            
            var fileId = assetLoc.FileId;
            var fileLoc = this.FileLocationForFileId(fileId);
            return fileLoc.PlatformIndependentPath;
        }

        public HashSet<ulong> AllAssetIdsOfType<T>() where T : ISerializableReferenceAsset
        {
            if(!this.assetManifest.TryGetAllAssetsOfType(typeof(T), out HashSet<ulong> allIdsOfType))
            {
                allIdsOfType = new HashSet<ulong>();
            }

            if(allAssetsOfGivenType.TryGetValue(typeof(T), out HashSet<ulong> assetsCurrentlyAlive))
            {
                foreach(var id in assetsCurrentlyAlive)
                {
                    allIdsOfType.Add(id);
                }
            }
            
            return allIdsOfType;
        }

        public bool AssetIsCurrentlyCached(ulong assetId)
        {
            return this.assetIdToLoadedRuntimeCache.ContainsKey(assetId);
        }

        public List<ObjectHandle> AllHandlesForAsset(ulong assetId)
        {
            if(!this.assetIdToActiveHandlesMapping.TryGetValue(assetId, out List<ObjectHandle> handles))
            {
                return new List<ObjectHandle>();
            }

            // The list is copied, so callers may enumerate it while handles are disposed and
            // removed from the live list.
            return new List<ObjectHandle>(handles);
        }

        public void PerformGarbageCollection()
        {
            throw new NotImplementedException();
        }

        public ObjectHandle<T> LoadAssetBySpecialName<T>(string name) where T : ISerializableReferenceAsset
        {
            if(!this.assetManifest.TryGetAssetIdForSpecialName(name, out var refId))
            {
                this.Log.LogErrorSource("Failed to find assetId for name {0} and type {1}", "AssetManifest", name, typeof(T));
                return null;
            }

            return LoadObject<T>(refId);
        }

        /// <summary>
        /// Only do this to Assets you already made persistent; Non-persistent assets are preloaded each run and don't need to be loaded from disk
        /// </summary>
        public void RegisterSpecialNameForAsset(string name, ObjectHandle asset)
        {
            // A name given to id zero would point at no asset, so the request is refused rather
            // than stored.
            if(asset.SerializedReferenceId == 0)
            {
                this.Log.LogErrorSource("Attempted to give name {0} to asset of type {1}, but ID is unassigned, unable to assign name", "AssetManifest", name, asset.GetHandleType());
                return;
            }

            this.assetManifest.RegisterSpecialName(name, asset.SerializedReferenceId);
        }


        public bool TryFindAssetSpecialName(ulong assetId, out string specialName)
        {
            return this.assetManifest.TryGetSpecialNameForAssetId(assetId, out specialName);
        }

        //Asset Group related methods were pulled through to make scripting-language usage easier
        public bool AssetHasGroup(ulong asset)
        {
            return this.assetManifest.AssetHasGroup(asset);
        }

        public ulong AssetGroupIdForAsset(ulong asset)
        {
            return this.assetManifest.AssetGroupIdForAsset(asset);
        }

        public List<ulong> AssetsInAssetGroup(ulong assetGroupId)
        {
            return this.assetManifest.AssetsInAssetGroup(assetGroupId);
        }

        public ulong RegisterToAssetGroup(List<ulong> assetsInGroup)
        {
            return this.assetManifest.RegisterToAssetGroup(assetsInGroup);
        }

        public async Task<ObjectHandle<T>> LoadObjectAsync<T>(UInt64 objectId) where T : ISerializableReferenceAsset
        {
            // The queue drains after the awaited load finishes, which matches TryLoadObject's
            // order.
            var retVal = await this.DoActualLoadAsync(objectId, false);
            LoadEverythingInLoadQueue();
            return (ObjectHandle<T>)retVal.RetVal;
        }

        public ObjectHandle<T> LoadObject<T>(UInt64 objectId) where T : ISerializableReferenceAsset
        {
            ObjectHandle retVal = null;
            // A failed load returns null. The cast throws if T is not exactly the loaded asset's
            // runtime type.
            if (this.TryLoadObject(objectId, out retVal))
            {
                return (ObjectHandle<T>)retVal;
            }

            return null;
        }

        public ObjectHandle<T> LoadObject<T>(UInt64 objectId, UInt64 ownerId, [CallerMemberName]string memberName = "", [CallerFilePath]string sourceFilePath = "", [CallerLineNumber]int sourceLineNumber = 0) where T : ISerializableReferenceAsset
        {
            ObjectHandle retVal = null;
            if (this.TryLoadObject(objectId, ownerId, out retVal, memberName, sourceFilePath, sourceLineNumber))
            {
                return (ObjectHandle<T>)retVal;
            }

            return null;
        }

        /// <summary>
        /// Checks if a game exists at a given path on a drive
        /// </summary>
        /// <param name="gameName"></param>
        /// <param name="driveLocation"></param>
        /// <returns></returns>
        public bool GameExistsAt(string gameName, FileDriveTypeDefinition driveLocation)
        {
            var fileManager = systemProvider.GetSystem<IFilePathSystem>();
            var fileAccessor = systemProvider.GetSystem<IFileSystemAccessor>();

            var locationOfGame = Path.Combine(fileManager.DefaultGameLocation(driveLocation.DriveType), gameName);
            this.Log.LogInfoSource("Checking if game exists at path {0}", "Assets", locationOfGame);
            return fileAccessor.DirectoryExists(locationOfGame);
        }

        //This will load a game, either for running the game itself, or loading it into the editor.
        public void LoadGame(string gameName, bool asNew, bool overrideConvert = false)
        {
            LoadGame(gameName, asNew, new FileDriveTypeDefinition(FileDriveType.Packaged), overrideConvert);
        }

        /// <summary>
        /// Loads the game into memory from disk and prepares everything necessary to run the game
        /// This needs the asset cache manifest and the assetCache to free up old assets and stuff
        /// This drive location will be the drive location used until the next call to this
        /// </summary>
        /// <param name="asNew"></param>
        public void LoadGame(string gameName, bool asNew, FileDriveTypeDefinition driveLocation, bool overrideConvert = false)
        {
            this.Log.LogInfoSource("Loading game with name {0}", "Assets", gameName);
            this.Log.GameName = gameName;

            //Ensure that if we're reloading from a previous game load, we eliminate any old references to the wrong drive at all for write purposes
            assetManifest.ChangeFileLocations(driveLocation);

            var filePathManager = systemProvider.GetSystem<IFilePathSystem>();

            filePathManager.SetGameDirectory(Path.Combine(filePathManager.DefaultGameLocation(driveLocation.DriveType), gameName), driveLocation);

            // A new game has nothing on disk yet. Its directory is only created if missing, so a
            // later zip export has something to zip.
            if (asNew)
            {
                this.systemProvider.GetSystem<IGameMetadataSystem>().SetLoadedGame(filePathManager.GameDirectory());

                //Need something to zip for the packaged drive
                var fileAccessor = systemProvider.GetSystem<IFileSystemAccessor>();
                if (!fileAccessor.DirectoryExists(filePathManager.GameDirectory()))
                {
                    fileAccessor.CreateDirectory(filePathManager.GameDirectory());
                }
            }

            if (!asNew) //If we're asNew we don't have anything that would have loaded anything into memory, otherwise we need to load the game back
            {
                this.systemProvider.GetSystem<IGameMetadataSystem>().SetLoadedGame(filePathManager.GameDirectory());

                //Load the manifest and then deserialize it, registering it to ourselves
                //Load the type manifest and merge ourselves into it
                serializationSystem.TryDeserializeAssetTree(new AssetInFileLocation(2, 0), 1, out var fetchedPackage);
                var loadedTypeManifest = fetchedPackage?.LoadedObjects[0];
                if (loadedTypeManifest != null)
                {
                    typeManifestSystem.Merge((TypeManifest)loadedTypeManifest);
                }
                else
                {
                    this.Log.LogWarningSource("Failed to load TypeManifest for game {0}", "AssetManifest", gameName);
                }

                //Load the property system and merge it into our own
                serializationSystem.TryDeserializeAssetTree(new AssetInFileLocation(3, 0), 1, out fetchedPackage);
                var loadedPropertySystem = fetchedPackage?.LoadedObjects[0];
                if (loadedPropertySystem != null)
                {
                    systemProvider.GetSystem<IPropertySystem>().Merge((PropertySystem)loadedPropertySystem);
                }
                else
                {
                    this.Log.LogWarningSource("Failed to load PropertySystem for game {0}", "AssetManifest", gameName);
                }

                serializationSystem.TryDeserializeAssetTree(new AssetInFileLocation(1, 0), 1, out fetchedPackage);
                var loadedAssetManifest = fetchedPackage?.LoadedObjects[0];
                if (loadedAssetManifest != null)
                {
                    Merge((AssetManifest)loadedAssetManifest);
                    // The loaded files are read from the drive the game was loaded from, whatever
                    // drive they were saved to.
                    assetManifest.ChangeFileLocations(driveLocation);
                }
                else
                {
                    this.Log.LogWarningSource("Failed to load AssetCache for game {0}", "AssetManifest", gameName);
                }

                //We just loaded an older version of the game and need to do our (temporary) conversions on it to boost it to 1.0 RC1 memory-layout compatibility
                if(!asNew && !overrideConvert)
                    DoTemporaryConversionsOnLoad();
            }
        }

        private void DoTemporaryConversionsOnLoad()
        {
            var metadataSystem = systemProvider.GetSystem<IGameMetadataSystem>();

            int currentRootVersion = metadataSystem.RootQuavaVanVersionNumber;

            //All New Game Versions registered after this get applied in the order they're defined, once, penalty free.
            if (currentRootVersion != 2)
            {
                GameVersionConverter.ConvertGame(systemProvider, this, currentRootVersion);
            }
        }

        /// <summary>
        /// Saves any game level components for 
        /// </summary>
        public void SaveGame()
        {
            SaveGame(new FileDriveTypeDefinition(FileDriveType.Packaged));
        }

        public void SaveGame(FileDriveTypeDefinition location)
        {
            this.Log.LogInfoSource("Saving Game {0}", "Assets", this.Log.GameName);
            var filePathManager = this.systemProvider.GetSystem<IFilePathSystem>();
            // The version is stamped as current before anything is written. A saved game is
            // therefore treated as current on its next load and is not converted again.
            this.systemProvider.GetSystem<IGameMetadataSystem>().SetLoadedGame(filePathManager.GameDirectory());
            this.systemProvider.GetSystem<IGameMetadataSystem>().UpdateGameVersionToCurrent();

            // Only the asset, property and type manifests are written here. Individual assets are
            // saved through SaveAssetToDisk or ResaveAsset.
            this.serializationSystem.SerializeAssetTree(this.assetManifest, filePathManager.CreateAssetFileLocation<AssetManifest>("AssetCache", location));
            this.serializationSystem.SerializeAssetTree((PropertySystem)systemProvider.GetSystem<IPropertySystem>(), filePathManager.CreateAssetFileLocation<PropertySystem>("PropertySystem", location));
            this.serializationSystem.SerializeAssetTree(this.typeManifestSystem.RootManifest(), filePathManager.CreateAssetFileLocation<TypeManifest>("TypeManifest", location));

            //Not serializing the context at the moment, if we discover we want to come back to that, well, I suppose we'll know then
            //We also don't save the launched game here, becauuse that is done only at runtime and editor primarily for a given project
        }

        public void SaveGameToNewDriveLocation(FileDriveTypeDefinition newLocation)
        {
            // The manifest's file locations move to the new drive first, so the manifests written
            // next point at that drive.
            assetManifest.ChangeFileLocations(newLocation);
            SaveGame(newLocation);
        }

        /// <summary>
        /// Ids 1 to 6 are marked preloaded before the shaders are built. Handles asking for them
        /// during startup then wait instead of going to disk.
        /// </summary>
        public void InitializeBuiltinAssets()
        {
            this.Log.LogVerboseSource("Initializing builtin assets", "Assets");
            preloadedAssetIds.Add(AssetCacheBuiltinIds.PrimitiveShaderId);
            preloadedAssetIds.Add(AssetCacheBuiltinIds.BasicEffectShaderId);
            preloadedAssetIds.Add(AssetCacheBuiltinIds.StrayComplexShaderId);
            preloadedAssetIds.Add(AssetCacheBuiltinIds.BasicEffectPositionNormalTextureColorShaderId);
            preloadedAssetIds.Add(AssetCacheBuiltinIds.BasicEffectPositionNormalTextureShaderId);
            preloadedAssetIds.Add(AssetCacheBuiltinIds.BasicEffectPositionTextureShaderId);
            var immutableColoredShader = assetFactorySystem.AssetFactory<ShaderFactory>().LoadBuiltinShader("Shaders\\StrayPrimitive", AssetCacheBuiltinIds.PrimitiveShaderId);
            // Each shader is cached under its fixed id before its native resources load, so
            // handles to that id already resolve from the cache.
            assetIdToLoadedRuntimeCache[AssetCacheBuiltinIds.PrimitiveShaderId] = immutableColoredShader.Ref;
            immutableColoredShader.SerializedReferenceId = AssetCacheBuiltinIds.PrimitiveShaderId;
            this.LoadNativeResources(immutableColoredShader);

            var ImmutableColoredLightedShader = assetFactorySystem.AssetFactory<ShaderFactory>().LoadBuiltinShader("Shaders\\StrayBasic", AssetCacheBuiltinIds.BasicEffectShaderId);
            assetIdToLoadedRuntimeCache[AssetCacheBuiltinIds.BasicEffectShaderId] = ImmutableColoredLightedShader.Ref;
            ImmutableColoredLightedShader.SerializedReferenceId = AssetCacheBuiltinIds.BasicEffectShaderId;
            this.LoadNativeResources(ImmutableColoredLightedShader);

            var complexShader = assetFactorySystem.AssetFactory<ShaderFactory>().LoadBuiltinShader("Shaders\\StrayComplex", AssetCacheBuiltinIds.StrayComplexShaderId);
            assetIdToLoadedRuntimeCache[AssetCacheBuiltinIds.StrayComplexShaderId] = complexShader.Ref;
            complexShader.SerializedReferenceId = AssetCacheBuiltinIds.StrayComplexShaderId;
            this.LoadNativeResources(complexShader);

            var positionNormalTextureColorShader = assetFactorySystem.AssetFactory<ShaderFactory>().LoadBuiltinShader("Shaders\\StrayBasicPositionNormalTextureColor", AssetCacheBuiltinIds.BasicEffectPositionNormalTextureColorShaderId);
            assetIdToLoadedRuntimeCache[AssetCacheBuiltinIds.BasicEffectPositionNormalTextureColorShaderId] = positionNormalTextureColorShader.Ref;
            positionNormalTextureColorShader.SerializedReferenceId = AssetCacheBuiltinIds.BasicEffectPositionNormalTextureColorShaderId;
            this.LoadNativeResources(positionNormalTextureColorShader);

            var positionNormalTextureShader = assetFactorySystem.AssetFactory<ShaderFactory>().LoadBuiltinShader("Shaders\\StrayBasicPositionNormalTexture", AssetCacheBuiltinIds.BasicEffectPositionNormalTextureShaderId);
            assetIdToLoadedRuntimeCache[AssetCacheBuiltinIds.BasicEffectPositionNormalTextureShaderId] = positionNormalTextureShader.Ref;
            positionNormalTextureShader.SerializedReferenceId = AssetCacheBuiltinIds.BasicEffectPositionNormalTextureShaderId;
            this.LoadNativeResources(positionNormalTextureShader);

            var positionTextureShader = assetFactorySystem.AssetFactory<ShaderFactory>().LoadBuiltinShader("Shaders\\StrayBasicPositionTexture", AssetCacheBuiltinIds.BasicEffectPositionTextureShaderId);
            assetIdToLoadedRuntimeCache[AssetCacheBuiltinIds.BasicEffectPositionTextureShaderId] = positionTextureShader.Ref;
            positionTextureShader.SerializedReferenceId = AssetCacheBuiltinIds.BasicEffectPositionTextureShaderId;
            this.LoadNativeResources(positionTextureShader);
        }

        /// <summary>
        /// Uses a platform-specific utility to zip up the entire directory of a game
        /// </summary>
        public static string DoCompleteGameExport(ISystemProvider systemProvider, string path, string outputFileExtra)
        {
            var fileAccessor = systemProvider.GetSystem<IFileSystemAccessor>();
            var zippedGame = fileAccessor.ZipDirectory(path);

            // The output name is the path with the extra text appended, not a changed extension.
            // For example, "Games/Demo" plus ".zip" gives "Games/Demo.zip".
            string gameOutFile = path + outputFileExtra;

            using (Stream gameZipStream = fileAccessor.FileWriteStream(gameOutFile, new FileDriveTypeDefinition(FileDriveType.Packaged)))
            {
                gameZipStream.Write(zippedGame, 0, zippedGame.Length);
            }

            return gameOutFile;
        }

        /// <summary>
        /// Uses a platform-specific utility to zip up the entire directory of a game
        /// </summary>
        public static async Task<bool> DoCompleteGameExportToUserSelectedFile(ISystemProvider systemProvider, string pathToGame, string outputFileExtra)
        {
            var fileAccessor = systemProvider.GetSystem<IFileSystemAccessor>();
            var zippedGame = fileAccessor.ZipDirectory(pathToGame);

            // A picker that the user cancels or that fails yields false, and the zip built above
            // is thrown away.
            var writeStreamOperation = await fileAccessor.FileWriteStreamWithWithDialogPicker("Export your Game", outputFileExtra, CommonFileLocations.Downloads, string.Empty,
                NativeFilePickerFileTypeFilter.PGD);
            if (writeStreamOperation.WasSuccess)
            {
                using (var stream = writeStreamOperation.FileStream)
                {
                    stream.Write(zippedGame, 0, zippedGame.Length);
                }
                return true;
            }
            return false;
        }

        public static string DoGameBackup(ISystemProvider systemProvider, string gamePath)
        {
            var fileAccessor = systemProvider.GetSystem<IFileSystemAccessor>();
            var assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();

            var zippedGame = fileAccessor.ZipDirectory(gamePath);
            // A backup sits beside the game directory with the extension appended, so "Games/Demo"
            // becomes "Games/Demo.PGDBAK". GameHasBackup and RenameBackup build the same name.
            string backupFilePath = gamePath + BackupFileExtension;

            using (Stream backupStream = fileAccessor.FileWriteStream(backupFilePath, new FileDriveTypeDefinition(FileDriveType.Packaged)))
            {
                backupStream.Write(zippedGame, 0, zippedGame.Length);
            }

            return backupFilePath;
        }

        /// <summary>
        /// Checks if there exists a backup for a given game path
        /// </summary>
        /// <param name="systemProvider"></param>
        /// <param name="pathToGame"></param>
        /// <returns></returns>
        public static bool GameHasBackup(ISystemProvider systemProvider, string pathToGame)
        {
            var fileAccessor = systemProvider.GetSystem<IFileSystemAccessor>();
            string backupFilePath = pathToGame + BackupFileExtension;
            return fileAccessor.FileExists(backupFilePath, new FileDriveTypeDefinition(FileDriveType.Packaged));
        }

        public static void RenameBackup(ISystemProvider systemProvider, string pathToGame, string pathToNewGame)
        {
            // The rename happens only when a backup exists, so renaming a game without one is a
            // no-op.
            if (GameHasBackup(systemProvider, pathToGame))
            {
                string backupFilePath = pathToGame + BackupFileExtension;
                string newBackupFilePath = pathToNewGame + BackupFileExtension;

                systemProvider.GetSystem<IFileSystemAccessor>().RenameFile(backupFilePath, newBackupFilePath);
            }
        }

        public void Merge(AssetManifest mergeWith)
        {
            this.assetManifest.Merge(mergeWith);
        }

        public string DumpLoadedMemory()
        {
            var sb = new StringBuilder();
            sb.AppendLine("In Memory Dump for SystemProvider "
                 + this.systemProvider.ToString());

            var allLoadedAssets = this.assetIdToLoadedRuntimeCache;
            var assetIds = allLoadedAssets.Keys.ToList();
            // Ids are sorted so repeated dumps list assets in the same order.
            assetIds.Sort();

            foreach (var assetId in assetIds)
            {
                BuildStringForEntity(allLoadedAssets[assetId], sb);
                sb.AppendLine();
            }

            return sb.ToString();
        }

        public string DumpSavedAsset(ulong savedAssetId)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Saved asset dump for asset " + savedAssetId);

            this.assetManifest.TryGetAssetLocationForAssetId(savedAssetId, out var loadLoc);
            var assetGroup = this.assetManifest.AssetGroupIdForAsset(savedAssetId);
            var allIdsInGroup = this.assetManifest.AssetsInAssetGroup(assetGroup);
            var blobForGroup = this.serializationSystem.ReadBlobForSerializedAssetTreeFromLocation(loadLoc, allIdsInGroup.Count);
            var deserialized = serializationSystem.DeserializeAssetTreeFromBlob(new PackageToDeserialize(blobForGroup, typeManifestSystem));
            // The package is built only for its combined list of assets. It is never registered,
            // so the dump does not change the cache.
            var deserializedToPunch = new DeserializedPackageToRegister(new Dictionary<ulong, List<ulong>> { { assetGroup, allIdsInGroup } }, new Dictionary<ulong, List<ISerializableReferenceAsset>>() { { assetGroup, deserialized.LoadedObjects } }, deserialized.HandlesToRectify, deserialized.SafeHandlesToRectify, 0);

            foreach (var asset in deserializedToPunch.AllAssets)
            {
                BuildStringForEntity(asset, sb);
                sb.AppendLine();
            }

            return sb.ToString();
        }

        public AssetManifest TEMP_GET_MANIFEST()
        {
            return this.assetManifest;
        }

        //This tries to detect any corruption of the game, loading it and other assorted maneuvers to determine if the game save is good or not
        public void ConsistencyCheckGame()
        {
            this.assetManifest.CheckSavedGameConsistency(true);

            var sb = new StringBuilder();
            
            var allAssetGroups = this.assetManifest.AllAssetGroups();
            var allLoadedAssets = new Dictionary<ulong, Type>();
            var allHandles = new List<ObjectHandle>();

            sb.AppendLine("Starting File Dump");
            var allFiles = this.assetManifest.AllFilesWithTheirContents();
            foreach (var file in allFiles.Keys)
            {
                var contents = allFiles[file];
                sb.AppendLine($"File:{file.Item1} Location:{file.Item2}");

                foreach (var asset in contents)
                {
                    this.assetManifest.TryGetAssetLocationForAssetId(asset, out var loc);
                    sb.AppendLine($"{asset} -> {loc} AssetGroup: {this.assetManifest.AssetGroupIdForAsset(asset)}");
                }
            }

            sb.AppendLine("Starting Entity Dump");
            foreach (var group in allAssetGroups)
            {
                sb.AppendLine($"Starting group {group}");
                var allAssetsInGroup = this.assetManifest.AssetsInAssetGroup(group);
                this.assetManifest.TryGetAssetLocationForAssetId(allAssetsInGroup[0], out var fileLoc);

                //There's a bug in serializing an assetId completely out of the context if it has a file/offset, but no group
                var fileBlob = serializationSystem.ReadBlobForSerializedAssetTreeFromLocation(fileLoc, allAssetsInGroup.Count);
                var dp = serializationSystem.DeserializeAssetTreeFromBlob(new PackageToDeserialize(fileBlob, typeManifestSystem));
                int assetIndex = 0;
                foreach(var asset in dp.LoadedObjects)
                {
                    // Manifest objects stored in groups are skipped without advancing assetIndex.
                    // The remaining objects must line up one to one with the group's id list.
                    if (asset.GetType() == typeof(AssetManifest) || asset.GetType() == typeof(TypeManifest) || asset.GetType() == typeof(PropertySystem))
                        continue;
                    asset.SerializedAssetId = allAssetsInGroup[assetIndex];
                    allLoadedAssets.Add(asset.SerializedAssetId, asset.GetType());
                    sb.AppendLine($"{asset.SerializedAssetId} -> {asset.GetType()}");
                    assetIndex++;
                }
                allHandles.AddRange(dp.HandlesToRectify);
            }

            foreach (var handle in allHandles)
            {
                var handleType = handle.GetHandleType();
                // A handle whose id is not in any group is reported as not loaded, and a handle
                // whose type differs from its asset's exact type is reported as a mismatch.
                if (allLoadedAssets.ContainsKey(handle.SerializedReferenceId))
                {
                    var assetType = allLoadedAssets[handle.SerializedReferenceId];
                    if (!handleType.Equals(assetType))
                        sb.AppendLine($"MISMATCH, Handle ID is {handle.SerializedReferenceId}, Asset type is {assetType} but handle wants type {handleType}");
                }
                else
                {
                    sb.AppendLine($"Handle of type {handleType} wants id {handle.SerializedReferenceId} which was not loaded");
                }
            }

            // The report is always written as a critical log, even when nothing was found.
            this.Log.LogCritical(sb.ToString());
        }

        public string TraceAliveCount()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("ALL LIVE THINGS");
            Dictionary<Type, int> typeToCount = new Dictionary<Type, int>();
            foreach(var live in this.assetIdToLoadedRuntimeCache)
            {
                var liveType = live.Value.GetType();
                if(typeToCount.ContainsKey(liveType))
                    typeToCount[liveType] = typeToCount[liveType] + 1;
                else
                    typeToCount[liveType] = 1;
            }

            sb.AppendLine(string.Join(",", typeToCount.Select(a => a.Key?.ToString() + ":" + a.Value.ToString())));

            return sb.ToString();
        }

        private void BuildStringForEntity(ISerializableReferenceAsset asset, StringBuilder sb)
        {
            // These are fixed column widths. PadRight only pads, so a longer value pushes later
            // columns to the right. For example, "Id: 42" is padded to 20 characters.
            int indexStep = 20;
            int objectToStringStep = 100;
            int typeStep = 22;
            int referenceCountColumnWidth = 30;

            sb.AppendLine(("Id: " + asset.SerializedAssetId.ToString()).PadRight(indexStep) +
                ("O: (" + asset.ToString() + ")").PadRight(objectToStringStep) +
                ("T: " + asset.GetType().Name).PadRight(typeStep) +
                ("HandlesToThis: " + (assetIdToActiveHandlesMapping.ContainsKey(asset.SerializedAssetId) ? assetIdToActiveHandlesMapping[asset.SerializedAssetId].Count : 0).ToString()).PadRight(referenceCountColumnWidth));
            var handles = this.serializationSystem.AllHandlesInSingleObject(asset);
            foreach(var handle in handles)
            {
                sb.AppendLine(("-> RefId: " + handle.SerializedReferenceId.ToString()).PadRight(indexStep) +
                ("O: (" + (handle.ReferenceIsValid ? handle.BaseRef.ToString() : "NONE") + ")").PadRight(objectToStringStep) +
                ("T: " + handle.GetHandleType().Name).PadRight(typeStep) +
                ("Loaded: " + handle.ReferenceIsValid.ToString()).PadRight(referenceCountColumnWidth));
            }
        }
    }
}
