using System;

namespace CaldaTra.Engine.Audio
{
    /// <summary>
    /// Tracks one playback. Play, Pause and Stop only raise events and never change Status; Status
    /// and CurrentPosition are set internally.
    /// </summary>
    public class PlayingAudioClip
    {
        public IAudioClip ClipBeingPlayed { get; private set; }
        public TimeSpan CurrentPosition { get; internal set; }
        public ClipStatus Status { get; internal set; }

        public bool IsLooping { get; private set; }

        public enum ClipStatus
        {
            NotStarted = 0,
            /// <summary>
            /// Another name for NotStarted: the clip is set up but has not played yet.
            /// </summary>
            Initialized = NotStarted,
            Playing = 1,
            Paused = 2,
            Stopped = 3,
            Finished = 4
        }

        public event EventHandler OnClipPlay;
        public event EventHandler OnClipStop;
        public event EventHandler OnClipPause;

        public PlayingAudioClip(IAudioClip clipToPlay, bool isLooping)
        {
            this.ClipBeingPlayed = clipToPlay;
            Status = ClipStatus.NotStarted;
            CurrentPosition = TimeSpan.Zero;
            this.IsLooping = isLooping;
        }

        public void Play()
        {
            switch (Status)
            {
                // Only a clip that has not started or is paused raises OnClipPlay. Playing an
                // already playing clip does nothing.
                case ClipStatus.NotStarted:
                case ClipStatus.Paused:
                    
                    // The events pass null EventArgs, so handlers must not read them.
                    if (OnClipPlay!=null)
                    OnClipPlay(this, null);
                    
                    break;
                case ClipStatus.Playing:
                case ClipStatus.Stopped:
                case ClipStatus.Finished:
                    //do nothing, audio system has a track of this and will clean up our overtly played clips
                    break;
                // This is reached only by a Status value outside the enum, such as one cast from
                // an int.
                default: throw new NotSupportedException($"Banana man take me by the hand for the state {Status} for play");
            }
        }

        public void Pause()
        {
            switch (Status)
            {
                // Pause only acts on a clip that is playing.
                case ClipStatus.Playing:

                    if(OnClipPause != null)
                    OnClipPause(this, null);

                    break;
                case ClipStatus.NotStarted:
                case ClipStatus.Paused:
                case ClipStatus.Stopped:
                case ClipStatus.Finished:
                    //do nothing, audio system has a track of this and will clean up our overtly played clips
                    break;
                default: throw new NotSupportedException($"Banana man take me by the hand for the state {Status} for Pause");
            }
        }

        public void Stop()
        {
            switch (Status)
            {
                // Stop raises its event from any state except Stopped and Finished, including a
                // clip that never started.
                case ClipStatus.NotStarted:
                case ClipStatus.Playing:
                case ClipStatus.Paused:

                    if (OnClipStop != null)
                        OnClipStop(this, null);

                    break;
                case ClipStatus.Stopped:
                case ClipStatus.Finished:
                    //do nothing, audio system has a track of this and will clean up our overtly played clips
                    break;
                default: throw new NotSupportedException($"Banana man take me by the hand for the state {Status} for Stop");
            }
        }
    }
}
