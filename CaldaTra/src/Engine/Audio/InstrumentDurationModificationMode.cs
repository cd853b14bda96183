/*
 * Three options: no duration change, changing the sustain stage only, or changing the whole
 * envelope.
 */
namespace CaldaTra.Engine.Audio;

public enum InstrumentDurationModificationMode
{
    None,
    EnvelopeSustainOnly,
    EnvelopeAll
}
