namespace CaldaTra.Engine.Audio;

/// <summary>
/// The oscillator shape an SFXR sound is made from. Stored by value in saved sounds, so the order
/// must not change.
/// </summary>
public enum SFXRWaveType
{
    Square,
    Sawtooth,
    Sine,
    Noise
}
