/*
 * Holds a sound effect generated from SFXR parameters. Protobuf serializes its parameters, timing
 * and buffer indices, not its sample bytes. The byte buffer is built lazily from parms on the
 * first read of Buffer, so a deserialized clip regenerates its samples when it is first used. The
 * three-argument constructor triggers that generation and derives the duration, end time and index
 * range from the buffer length. The reference-asset hooks are empty because the clip owns no
 * handles.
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
    public class AudioClip : IAudioClip, ISerializableReferenceAsset
    {
        /// <summary>
        /// Not a protobuf member; null means the samples have not been generated yet.
        /// </summary>
        byte[] buffer;
        public bool BufferHasChanged { get; set; }
        public byte[] Buffer
        {
            get
            {
                if (this.buffer == null)
                {
                    SFXRSoundSimulator simulator = new SFXRSoundSimulator();
                    // Generation runs once. Later reads return the cached array until the setter
                    // replaces it, and setting it to null makes the next read generate again from
                    // parms.
                    this.buffer = simulator.GenerateFullSound(this.parms, 4);
                }
                return this.buffer;
            }
            set { this.buffer = value; }
        }

        //Sound Simulation is always mono
        public AudioChannels AudioChannel { get { return AudioChannels.Mono; } }

        public int SampleRate { get { return SFXRSoundSimulator.DefaultSampleRate; } }


        /// <summary>
        /// UTC TIME
        /// </summary>
        [ProtoMember(1)] public TimeSpan RawAudioStartTime { get; set; }

        /// <summary>
        /// UTC TIME
        /// </summary>
        [ProtoMember(2)] public TimeSpan RawAudioEndTime { get; set; }

        /// <summary>
        /// Duration of the raw clip
        /// </summary>
        //(don't think anyone should use this variable in game loop)
        [ProtoMember(3)] public TimeSpan ClipDuration { get; set; }

        [ProtoMember(4)] public string Name { get; set; }

        [ProtoMember(5)] public int BufferIndexStart { get; set; }
        [ProtoMember(6)] public int BufferIndexEnd { get; set; }
        [ProtoMember(7)] public int BufferIndexLength { get; set; }

        [ProtoMember(8)] public SFXRSoundParams parms { get; set; }

        public ulong SerializedAssetId { get; set; }

        public ISystemProvider OriginSystemProvider { get; set; }

        public AudioClip()
        {

        }

        public AudioClip(ISystemProvider systemProvider)
        {
            this.OriginSystemProvider = systemProvider;
        }

        public AudioClip(SFXRSoundParams parms, string name, ISystemProvider systemProvider)
            : this(systemProvider)
        {
            this.parms = parms;

            this.Name = name;
            // Reading Buffer here generates the samples, so parms must already be assigned, as the
            // line above does.
            ClipDuration = SoundEffect.GetSampleDuration(Buffer.Length, SFXRSoundSimulator.DefaultSampleRate, AudioChannel);
            RawAudioStartTime = TimeSpan.Zero;
            RawAudioEndTime = SoundEffect.GetSampleDuration(Buffer.Length, SFXRSoundSimulator.DefaultSampleRate, AudioChannel);
            BufferIndexStart = 0;
            BufferIndexEnd = Buffer.Length;
            // Start is 0, so the length equals the exclusive end index, which is the buffer's byte
            // count.
            BufferIndexLength = BufferIndexEnd;
        }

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
