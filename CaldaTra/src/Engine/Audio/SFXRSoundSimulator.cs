using System;

namespace CaldaTra.Engine.Audio
{
    /// <summary>
    /// Renders SFXRSoundParams into 16-bit little-endian mono PCM. The same parameters always give
    /// the same bytes, since the noise generator is seeded the same way every time.
    /// </summary>
    public class SFXRSoundSimulator
    {
        public const int DefaultSampleRate = 44100;

        private const int NoiseSeed = 0x5F3759;
        private const float MinFrequency = 20f;
        /// <summary>
        /// Noise takes this many new random values per cycle of BaseFreq.
        /// </summary>
        private const int NoiseValuesPerCycle = 32;

        /// <summary>
        /// Renders the full envelope (attack + sustain + decay, at least one sample). Each output
        /// sample is the average of oversampling sub-samples, which softens the aliasing of square,
        /// saw and noise waves.
        /// </summary>
        public byte[] GenerateFullSound(SFXRSoundParams parms, int oversampling, int sampleRate = DefaultSampleRate)
        {
            oversampling = Math.Max(1, oversampling);

            float attack = Math.Max(0f, parms.EnvAttack);
            float sustain = Math.Max(0f, parms.EnvSustain);
            float decay = Math.Max(0f, parms.EnvDecay);
            int sampleCount = Math.Max(1, (int)Math.Ceiling((attack + sustain + decay) * sampleRate));

            float maxFrequency = sampleRate / 2f;
            float volume = Math.Clamp(parms.Volume, 0f, 1f);
            float duty = parms.SquareDuty <= 0f || parms.SquareDuty >= 1f ? 0.5f : parms.SquareDuty;
            double subSampleTime = 1.0 / ((double)sampleRate * oversampling);

            Random noise = new Random(NoiseSeed);
            float noiseValue = (float)(noise.NextDouble() * 2.0 - 1.0);
            double phase = 0.0;
            int noiseSlot = 0;

            byte[] buffer = new byte[sampleCount * 2];
            for (int i = 0; i < sampleCount; i++)
            {
                float sum = 0f;
                for (int s = 0; s < oversampling; s++)
                {
                    double t = (i * oversampling + s) * subSampleTime;

                    double frequency = parms.BaseFreq * Math.Pow(2.0, parms.FreqSlide * t / 12.0);
                    if (parms.VibratoAmount != 0f && parms.VibratoSpeed != 0f)
                    {
                        frequency *= 1.0 + parms.VibratoAmount * Math.Sin(2.0 * Math.PI * parms.VibratoSpeed * t);
                    }
                    frequency = Math.Clamp(frequency, MinFrequency, maxFrequency);

                    phase += frequency * subSampleTime;
                    if (phase >= 1.0)
                    {
                        phase -= Math.Floor(phase);
                    }
                    int slot = (int)(phase * NoiseValuesPerCycle);
                    if (slot != noiseSlot)
                    {
                        noiseSlot = slot;
                        noiseValue = (float)(noise.NextDouble() * 2.0 - 1.0);
                    }

                    sum += Wave(parms.WaveType, phase, duty, noiseValue);
                }

                float sample = (sum / oversampling) * Envelope(i / (float)sampleRate, attack, sustain, decay) * volume;
                short pcm = (short)(Math.Clamp(sample, -1f, 1f) * short.MaxValue);
                buffer[i * 2] = (byte)(pcm & 0xFF);
                buffer[i * 2 + 1] = (byte)((pcm >> 8) & 0xFF);
            }

            return buffer;
        }

        private static float Wave(SFXRWaveType waveType, double phase, float duty, float noiseValue)
        {
            switch (waveType)
            {
                case SFXRWaveType.Square:
                    return phase < duty ? 1f : -1f;
                case SFXRWaveType.Sawtooth:
                    return (float)(1.0 - 2.0 * phase);
                case SFXRWaveType.Sine:
                    return (float)Math.Sin(2.0 * Math.PI * phase);
                case SFXRWaveType.Noise:
                    return noiseValue;
                default:
                    throw new NotSupportedException($"Wave type {waveType} is not supported");
            }
        }

        /// <summary>
        /// Linear rise over the attack, flat over the sustain and linear fall over the decay.
        /// </summary>
        private static float Envelope(float time, float attack, float sustain, float decay)
        {
            if (time < attack)
            {
                return time / attack;
            }
            time -= attack;
            if (time < sustain)
            {
                return 1f;
            }
            time -= sustain;
            if (time < decay)
            {
                return 1f - time / decay;
            }
            return 0f;
        }
    }
}
