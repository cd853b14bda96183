/*
 * Describes a playable slice of a raw audio byte buffer: the slice's start and end as buffer
 * indices and as times, its duration, its channel layout and sample rate, and a flag marking
 * buffer changes.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Engine.Audio;

public interface IAudioClip : ISerializableReferenceAsset
{
    bool BufferHasChanged { get; set; }
    byte[] Buffer { get; }
    TimeSpan RawAudioStartTime { get; }
    TimeSpan RawAudioEndTime { get; }
    TimeSpan ClipDuration { get; }
    int BufferIndexStart { get; }
    int BufferIndexEnd { get; }
    int BufferIndexLength { get; }
    AudioChannels AudioChannel { get; }
    int SampleRate { get; }
    string Name { get; }
}
