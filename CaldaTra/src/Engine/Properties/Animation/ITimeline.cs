/*
 * Contract for a playable timeline: duration, repeat, auto-reverse, remove-on-finish and
 * begin-time settings; read-only progress state; play, stop, reset and finish controls; an Update
 * that advances it by deltaSeconds; and an OnTimelineFinish event.
 */
using System;

namespace CaldaTra.Engine.Properties.Animation
{
    public interface ITimeline
    {
        event EventHandler OnTimelineFinish;

        float Duration { get; set; }
        bool Repeat { get; set; }
        bool AutoReverse { get; set; }
        bool RemoveOnFinish { get; set; }
        float BeginTime { get; set; }

        // Readonly properties
        int RepetitionCount { get; }
        float ElapsedTime { get; }
        float CurrentRepetitionElapsedTime { get; }
        bool CurrentDirection { get; }
        bool IsPlaying { get; }
        float Percentage { get; }
        bool IsFinished { get; }

        void Play();
        void Stop();
        void Reset();
        void Update(float deltaSeconds);
        void Finish();
    }
}
