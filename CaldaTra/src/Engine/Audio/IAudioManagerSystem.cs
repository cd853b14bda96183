/*
 * Engine system that plays clips, optionally looped or as one-offs, queues clips for disposal, and
 * updates the audio that is playing.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Audio;

public interface IAudioManagerSystem : ISystem
{
    void QueueAudioClipForDisposal(IAudioClip toDispose);
    PlayingAudioClip PlayAudioClip(IAudioClip clipToPlay, bool loop = false, bool fireAsOneOff = false);
    void UpdatePlayingAudio();
}
