using ProtoBuf;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Audio
{
    /// <summary>
    /// One track of a composed song: the sound effect it plays, at what volume and how a note's
    /// length stretches that sound. Only the clip's asset id is stored; the clip itself is loaded
    /// from the asset cache the first time InstrumentAsset is read.
    /// </summary>
    [ProtoContract]
    public class ComposedMusicAudioClipInstrumentEntry
    {
        [ProtoMember(1)] public ulong InstrumentAssetId { get; set; }

        /// <summary>
        /// Replaces the clip's own volume when the instrument's notes are made, 0 to 1.
        /// </summary>
        [ProtoMember(2)] public float Volume { get; set; }

        [ProtoMember(3)] public InstrumentDurationModificationMode DurationModificationMode { get; set; }

        private ObjectHandle<AudioClip> instrumentAsset;
        internal ISystemProvider SystemProvider { get; set; }

        public ObjectHandle<AudioClip> InstrumentAsset
        {
            get
            {
                if (instrumentAsset == null)
                {
                    instrumentAsset = SystemProvider.GetSystem<IAssetCacheSystem>().LoadObject<AudioClip>(InstrumentAssetId);
                }
                return instrumentAsset;
            }
        }

        public ComposedMusicAudioClipInstrumentEntry()
        {
            //no args for protobuf
        }

        public ComposedMusicAudioClipInstrumentEntry(AudioClip instrument, float volume, ISystemProvider systemProvider)
        {
            SystemProvider = systemProvider;
            Volume = volume;
            DurationModificationMode = InstrumentDurationModificationMode.EnvelopeSustainOnly;
            SetInstrument(instrument);
        }

        internal void SetInstrument(AudioClip instrument)
        {
            instrumentAsset = SystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(instrument);
            InstrumentAssetId = instrumentAsset.SerializedReferenceId;
        }
    }
}
