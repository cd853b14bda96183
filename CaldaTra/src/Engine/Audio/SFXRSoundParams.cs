using ProtoBuf;

namespace CaldaTra.Engine.Audio
{
    /// <summary>
    /// Settings of one generated sound effect. SFXRSoundSimulator turns them into samples: one
    /// oscillator at BaseFreq, bent by FreqSlide and vibrato, shaped by a linear attack, sustain
    /// and decay envelope and scaled by Volume. Field numbers are the stored format. Loading skips
    /// the constructor, so a saved 0 (which protobuf leaves out) is not replaced by its default.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class SFXRSoundParams
    {
        [ProtoMember(1)] public SFXRWaveType WaveType { get; set; }

        /// <summary>
        /// Start pitch in Hz. For Noise it is the rate at which new random values are taken.
        /// </summary>
        [ProtoMember(2)] public float BaseFreq { get; set; }

        /// <summary>
        /// Pitch change in semitones per second: below zero slides down, above zero slides up.
        /// </summary>
        [ProtoMember(3)] public float FreqSlide { get; set; }

        /// <summary>
        /// Seconds from silence to full volume.
        /// </summary>
        [ProtoMember(4)] public float EnvAttack { get; set; }

        /// <summary>
        /// Seconds held at full volume.
        /// </summary>
        [ProtoMember(5)] public float EnvSustain { get; set; }

        /// <summary>
        /// Seconds from full volume back to silence.
        /// </summary>
        [ProtoMember(6)] public float EnvDecay { get; set; }

        /// <summary>
        /// 0 is silent, 1 is full scale.
        /// </summary>
        [ProtoMember(7)] public float Volume { get; set; }

        /// <summary>
        /// Vibrato depth as a fraction of the pitch, e.g. 0.1 swings it 10% up and down.
        /// </summary>
        [ProtoMember(8)] public float VibratoAmount { get; set; }

        /// <summary>
        /// Vibrato cycles per second.
        /// </summary>
        [ProtoMember(9)] public float VibratoSpeed { get; set; }

        /// <summary>
        /// Share of each square wave cycle spent high; only Square reads it.
        /// </summary>
        [ProtoMember(10)] public float SquareDuty { get; set; }

        /// <summary>
        /// A short mid-pitch square beep.
        /// </summary>
        public SFXRSoundParams()
        {
            WaveType = SFXRWaveType.Square;
            BaseFreq = 440f;
            EnvAttack = 0f;
            EnvSustain = 0.2f;
            EnvDecay = 0.2f;
            Volume = 0.5f;
            SquareDuty = 0.5f;
        }

        /// <summary>
        /// Length of the whole envelope in seconds.
        /// </summary>
        public float TotalDuration
        {
            get { return System.Math.Max(0f, EnvAttack) + System.Math.Max(0f, EnvSustain) + System.Math.Max(0f, EnvDecay); }
        }

        public SFXRSoundParams Clone()
        {
            return (SFXRSoundParams)MemberwiseClone();
        }
    }
}
