/*
 * Stores an asset id and loads the asset from the asset cache lazily, the first time LoadFailed or
 * LoadedReferenceAsset is read. Failures become a logged flag instead of an exception. Its one
 * serialized member is the id; the system provider comes from a constructor or from
 * OnAfterDeserialize and has to be present before the first read. A runtime asset can be wrapped
 * directly, and an asset with no id yet is given a handle by the cache.
 */
using ProtoBuf;
using System;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Engine.Referencing
{
    /// <summary>
    /// The protobuf-net ProtoInclude tags 10 to 14 map each concrete generic subtype, so a stored
    /// reference deserializes as the right SafeLoadAssetReference&lt;T&gt;. The tags must stay
    /// unique and unchanged for existing data to read back.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(10, typeof(SafeLoadAssetReference<Audio.IAudioClip>))]
    [ProtoInclude(11, typeof(SafeLoadAssetReference<Animation.SpriteAnimation>))]
    [ProtoInclude(12, typeof(SafeLoadAssetReference<TEMP_POCKET_STUFF.StateMachineStuff.StateGraph>))]
    [ProtoInclude(13, typeof(SafeLoadAssetReference<TEMP_POCKET_STUFF.StateMachineStuff.StateGraphV2>))]
    [ProtoInclude(14, typeof(SafeLoadAssetReference<Scripting.ExecutionGraphs.ExecutionGraph>))]
    public abstract class SafeLoadAssetReference : ISerializableCallbacks
    {
        [ProtoMember(1)]
        public ulong ReferencedAssetId { get; set; }
        /// <summary>
        /// Reading either property triggers the single load attempt.
        /// </summary>
        public bool LoadFailed { get { TryLoad(); return loadFailed; } }
        public ISerializableReferenceAsset LoadedReferenceAsset { get { TryLoad(); return loadedReferenceAsset; } }
        /// <summary>
        /// Virtual so subtypes can keep a typed copy. The asset is only taken from a valid handle,
        /// and a null handle leaves loadedReferenceAsset as it was.
        /// </summary>
        protected virtual void SetLoadedAsset(ObjectHandle loadedHandle)
        {
            loadedReferenceAssetHandle = loadedHandle;
            if (loadedHandle != null && loadedHandle.ReferenceIsValid)
            {
                loadedReferenceAsset = loadedHandle.BaseRef;
            }
        }

        public abstract Type TypeOfAsset { get; }

        bool loadFailed = false;
        ObjectHandle loadedReferenceAssetHandle;
        ISerializableReferenceAsset loadedReferenceAsset;
        bool loadAttemptHasHappened;

        ISystemProvider systemProvider;

        public SafeLoadAssetReference()
        {

        }

        public SafeLoadAssetReference(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
        }

        public SafeLoadAssetReference(ulong referenceAssetId, ISystemProvider systemProvider)
        {
            ReferencedAssetId = referenceAssetId;
            this.systemProvider = systemProvider;
        }

        public SafeLoadAssetReference(ISerializableReferenceAsset runtimeAsset, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            LoadFromExisting(runtimeAsset);
        }

        protected void TryLoad()
        {
            if (loadAttemptHasHappened == true)
            {
                return;
            }
            // Set before the attempt, so a failed or throwing load is not retried and a re-entrant
            // read returns at once.
            loadAttemptHasHappened = true; //we have done it!

            try
            {
                ObjectHandle resultHandle = null;
                // Each of the three failure paths (cache miss, invalid handle, exception) logs to
                // analytics, sets loadFailed and clears the stored handle.
                if (!systemProvider.GetSystem<IAssetCacheSystem>().TryLoadObject(ReferencedAssetId, out resultHandle))
                {
                    systemProvider.GetSystem<IAnalyticsSystem>().CrashLog($"Failed to load {TypeOfAsset} id {ReferencedAssetId} TryLoad ended up false");
                    loadFailed = true;
                    SetLoadedAsset(null);
                    return;
                }

                if (!resultHandle.ReferenceIsValid)
                {
                    systemProvider.GetSystem<IAnalyticsSystem>().CrashLog($"Failed to load {TypeOfAsset} id {ReferencedAssetId} reference ended up invalid");
                    loadFailed = true;
                    SetLoadedAsset(null);
                    return;
                }

                SetLoadedAsset(resultHandle);
            }
            catch (Exception e)
            {
                systemProvider.GetSystem<IAnalyticsSystem>().CrashLog($"Failed to load asset reference of type {TypeOfAsset} with id {ReferencedAssetId} exception {e}");
                loadFailed = true;
                SetLoadedAsset(null);
            }
        }

        private void LoadFromExisting(ISerializableReferenceAsset runtimeAsset)
        {
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            // Id 0 means the asset has no id yet, so a handle is requested from the cache.
            // ReferencedAssetId is read after that request, picking up any id set during it. This
            // branch does not mark a load attempt, so the first later read of LoadedReferenceAsset
            // still runs TryLoad with that id.
            if (runtimeAsset.SerializedAssetId == 0) {
                ObjectHandle newHandle = assetCache.RequestHandleForAsset(runtimeAsset);

                loadFailed = false;
                ReferencedAssetId = runtimeAsset.SerializedAssetId;
                SetLoadedAsset(newHandle);
            }
            else {
                // A known id is loaded immediately rather than on first read.
                ReferencedAssetId = runtimeAsset.SerializedAssetId;
                TryLoad();
            }
        }

        public void OnBeforeSerialize(StraySerializationContext context)
        {

        }

        public void OnAfterDeserialize(StraySerializationContext context)
        {
            // Keeps the existing provider when the context brings none.
            if (context.SystemProvider != null)
            {
                systemProvider = context.SystemProvider;
            }
        }
    }
}
