using System;

namespace CaldaTra.Engine.Audio
{
    /// <summary>
    /// Makes random SFXRSoundParams of a familiar kind (coin, laser, explosion ...), each kind
    /// keeping its values in a range that sounds like it.
    /// </summary>
    public class SFXRParamsGenerator
    {
        public enum SoundType
        {
            PickupCoin,
            LaserShoot,
            Explosion,
            Powerup,
            HitHurt,
            Jump,
            BlipSelect,
            Random
        }

        private readonly Random random;

        public SFXRParamsGenerator()
        {
            random = new Random();
        }

        /// <summary>
        /// Every call starts from a new SFXRSoundParams. Any field a case does not set keeps the
        /// value a new instance holds, never one from an earlier call.
        /// </summary>
        public SFXRSoundParams Generate(SoundType type)
        {
            SFXRSoundParams p = new SFXRSoundParams();
            switch (type)
            {
                case SoundType.PickupCoin:
                    p.WaveType = SFXRWaveType.Square;
                    p.BaseFreq = Range(800f, 1600f);
                    p.FreqSlide = Chance(0.5f) ? Range(5f, 15f) : 0f;
                    p.EnvSustain = Range(0.04f, 0.1f);
                    p.EnvDecay = Range(0.1f, 0.3f);
                    break;
                case SoundType.LaserShoot:
                    p.WaveType = Pick(SFXRWaveType.Square, SFXRWaveType.Sawtooth, SFXRWaveType.Sine);
                    p.BaseFreq = Range(500f, 1800f);
                    // This is negated, so the slide here always runs from -20 to -60. That is the
                    // opposite sign to the coin, powerup and jump slides.
                    p.FreqSlide = -Range(20f, 60f);
                    p.EnvSustain = Range(0.05f, 0.15f);
                    p.EnvDecay = Range(0.05f, 0.2f);
                    p.SquareDuty = Range(0.2f, 0.5f);
                    break;
                case SoundType.Explosion:
                    p.WaveType = SFXRWaveType.Noise;
                    p.BaseFreq = Range(100f, 800f);
                    p.FreqSlide = -Range(0f, 20f);
                    p.EnvSustain = Range(0.1f, 0.3f);
                    p.EnvDecay = Range(0.3f, 0.6f);
                    p.VibratoAmount = Chance(0.3f) ? Range(0.1f, 0.3f) : 0f;
                    p.VibratoSpeed = Range(5f, 20f);
                    break;
                case SoundType.Powerup:
                    p.WaveType = Pick(SFXRWaveType.Square, SFXRWaveType.Sawtooth);
                    p.BaseFreq = Range(200f, 600f);
                    p.FreqSlide = Range(10f, 30f);
                    p.EnvSustain = Range(0.1f, 0.3f);
                    p.EnvDecay = Range(0.1f, 0.4f);
                    p.VibratoAmount = Chance(0.5f) ? Range(0.05f, 0.2f) : 0f;
                    p.VibratoSpeed = Range(10f, 30f);
                    break;
                case SoundType.HitHurt:
                    p.WaveType = Pick(SFXRWaveType.Square, SFXRWaveType.Sawtooth, SFXRWaveType.Noise);
                    p.BaseFreq = Range(200f, 800f);
                    p.FreqSlide = -Range(30f, 60f);
                    p.EnvSustain = Range(0.02f, 0.08f);
                    p.EnvDecay = Range(0.05f, 0.2f);
                    break;
                case SoundType.Jump:
                    p.WaveType = SFXRWaveType.Square;
                    p.BaseFreq = Range(250f, 500f);
                    p.FreqSlide = Range(15f, 30f);
                    p.EnvSustain = Range(0.1f, 0.2f);
                    p.EnvDecay = Range(0.05f, 0.2f);
                    p.SquareDuty = Range(0.2f, 0.5f);
                    break;
                case SoundType.BlipSelect:
                    p.WaveType = Pick(SFXRWaveType.Square, SFXRWaveType.Sawtooth);
                    p.BaseFreq = Range(400f, 1200f);
                    p.EnvSustain = Range(0.03f, 0.08f);
                    p.EnvDecay = Range(0.01f, 0.05f);
                    break;
                case SoundType.Random:
                    p.WaveType = Pick(SFXRWaveType.Square, SFXRWaveType.Sawtooth, SFXRWaveType.Sine, SFXRWaveType.Noise);
                    p.BaseFreq = Range(60f, 2000f);
                    // Range also works with a negative min. Here the width is 120, so a draw of
                    // 0.25 gives -30.
                    p.FreqSlide = Range(-60f, 60f);
                    p.EnvAttack = Chance(0.3f) ? Range(0f, 0.3f) : 0f;
                    p.EnvSustain = Range(0.05f, 0.5f);
                    p.EnvDecay = Range(0.05f, 0.5f);
                    p.VibratoAmount = Chance(0.4f) ? Range(0f, 0.5f) : 0f;
                    p.VibratoSpeed = Range(1f, 40f);
                    p.SquareDuty = Range(0.1f, 0.9f);
                    break;
                default:
                    // This is reached by any value cast to SoundType that is not one of its named
                    // members.
                    throw new NotSupportedException($"Sound type {type} is not supported");
            }
            return p;
        }

        /// <summary>
        /// Scales a draw from [0, 1) onto the span: Range(800, 1600) with a draw of 0.25 gives
        /// 1000. The cast to float can round a draw just under 1 up to max.
        /// </summary>
        private float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        /// <summary>
        /// A probability of 0 is never true and 1 is always true, since the draw is always below 1.
        /// </summary>
        private bool Chance(float probability)
        {
            return random.NextDouble() < probability;
        }

        /// <summary>
        /// Each choice is equally likely. At least one must be given; with none, the index is out
        /// of range.
        /// </summary>
        private SFXRWaveType Pick(params SFXRWaveType[] choices)
        {
            return choices[random.Next(choices.Length)];
        }
    }
}
