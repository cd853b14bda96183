/*
 * Stores raw audio sample bytes with their sample rate and channel layout, serialized by protobuf.
 * Duration is derived from the byte count through SoundEffect.GetSampleDuration.
 */
using Microsoft.Xna.Framework.Audio;
using ProtoBuf;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.Audio
{
    [ProtoContract]
    public class RawAudioSource : ISerializableReferenceAsset
    {
        public ulong SerializedAssetId { get; set; }
        /// <summary>
        /// Only the four-argument constructor sets this, so instances built by protobuf through the
        /// empty constructor leave it null.
        /// </summary>
        public ISystemProvider OriginSystemProvider { get; private set; }

        [ProtoMember(1)] public byte[] Buffer { get; set; }
        [ProtoMember(2)] public TimeSpan Duration { get; set; }
        [ProtoMember(3)] public int SampleRate { get; set; }
        [ProtoMember(4)] public AudioChannels Channels { get; set; } //Mono or Stereo, doesn't matter all sounds get converted to stereo playback

        public RawAudioSource()
        {
            //no args for protobuf
        }

        public RawAudioSource(byte[] buffer, int sampleRate, AudioChannels channels, ISystemProvider systemProvider)
        {
            this.OriginSystemProvider = systemProvider;

            this.Buffer = buffer;
            this.SampleRate = sampleRate;
            this.Duration = SoundEffect.GetSampleDuration(Buffer.Length, sampleRate, channels);
            this.Channels = channels;
        }

        /// <summary>
        /// Keeps SampleRate and Channels and recomputes Duration from the new length, so it treats
        /// the new bytes as having the same rate and channel layout.
        /// </summary>
        public void setNewBuffer(byte[] buffer)
        {
            this.Buffer = buffer;
            this.Duration = SoundEffect.GetSampleDuration(Buffer.Length, this.SampleRate, this.Channels);
        }

        /// <summary>
        /// There are no owned handles or dependent assets, so the unload hooks do nothing.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
        }

        public void HandleAssetUnloaded()
        {
        }

    }


}
