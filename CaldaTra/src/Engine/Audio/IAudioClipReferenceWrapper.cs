using ProtoBuf;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.Engine.Audio
{
    /// <summary>
    /// Serializable reference to a stored clip. Only AudioClipId is written, and the clip itself is
    /// looked up the first time GetRawAudioClip is read.
    /// </summary>
    [ProtoContract]
    public class IAudioClipReferenceWrapper : ISerializableCallbacks
    {
        //used for referencing the clip when we serialize, we can use this object to get the new reference
        [ProtoMember(1)] public ulong AudioClipId { get; set; }

        //local caches
        IAudioClip rawAudioClip;
        /// <summary>
        /// This is set before the load runs, so a failed load is never retried. Later reads keep
        /// returning null while LoadFailed stays true.
        /// </summary>
        bool loadAttemptHasHAppened = false;
        ISystemProvider systemProvider;
        public bool LoadFailed { get; private set; }

        public IAudioClip GetRawAudioClip
        {
            get
            {
                this.TryLoad();
                return this.rawAudioClip;
            }
        }

        /// <summary>
        /// systemProvider stays unset until OnBeforeSerialize or OnAfterDeserialize copies it from the context. TryLoad
        /// needs it to reach the asset cache.
        /// </summary>
        public IAudioClipReferenceWrapper()
        {
            //no args constructor for implementingProtobufferContents
        }

        public IAudioClipReferenceWrapper(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
        }

        public IAudioClipReferenceWrapper(ulong audioClipId, ISystemProvider systemProvider)
        {
            this.AudioClipId = audioClipId;
            this.systemProvider = systemProvider;
        }

        //Loads the object if its considered "not yet loaded" else it leaves it alone
        private void TryLoad()
        {
            if (loadAttemptHasHAppened)
                return;

            loadAttemptHasHAppened = true;

            try
            {
                //load us baby
                ObjectHandle collectedObject;
                // Every failure path, whether a false return, an invalid reference or an
                // exception, logs the clip id and leaves rawAudioClip null with LoadFailed set.
                if (!systemProvider.GetSystem<IAssetCacheSystem>().TryLoadObject(AudioClipId, out collectedObject))
                {
                    this.systemProvider.GetSystem<IAnalyticsSystem>().CrashLog($"Failed to load audioclip id {AudioClipId} TryLoad ended up false");
                    LoadFailed = true;
                    rawAudioClip = null;
                    return;
                }
                if (!collectedObject.ReferenceIsValid)
                {
                    this.systemProvider.GetSystem<IAnalyticsSystem>().CrashLog($"Failed to load audioclip id {AudioClipId} reference ended up invalid");
                    LoadFailed = true;
                    rawAudioClip = null;
                    return;
                }

                // If the handle does not hold an IAudioClip, this cast throws and the catch below
                // records it as a failed load.
                IAudioClip collectedClip = (IAudioClip)collectedObject.BaseRef;
                rawAudioClip = collectedClip;
            }
            catch (Exception e)
            {
                this.systemProvider.GetSystem<IAnalyticsSystem>().CrashLog($"Failed to load audioclip with id {AudioClipId} exception {e.ToString()}");
                LoadFailed = true;
                rawAudioClip = null;
            }
        }

        public void OnBeforeSerialize(StraySerializationContext context)
        {
            this.systemProvider = context.SystemProvider;
        }

        public void OnAfterDeserialize(StraySerializationContext context)
        {
            this.systemProvider = context.SystemProvider;
        }
    }
}
