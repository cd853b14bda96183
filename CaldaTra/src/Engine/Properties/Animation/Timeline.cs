/*
 * Tracks playback time for one animation run and turns it into a Percentage that subclasses such
 * as FloatAnimator read after calling base.Update. A timeline starts stopped: Play must be called
 * before Update advances anything, and after Finish Update does nothing until Reset clears
 * IsFinished. Repeat wraps time back to the start, and AutoReverse plays each pass forward and
 * then backward. When neither keeps it going, Finish pins Percentage and raises OnTimelineFinish.
 */
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.Engine.Properties.Animation
{
    public class Timeline : ITimeline
    {
        /// <summary>
        /// Raised from Finish with a null EventArgs argument, both on natural completion and on a
        /// zero-length Play.
        /// </summary>
        public event EventHandler OnTimelineFinish;

        public float Duration { get; set; }
        public bool Repeat { get; set; }
        public bool AutoReverse { get; set; }
        public bool RemoveOnFinish { get; set; }

        public float BeginTime { get; set; }
        public int RepetitionCount { get; private set; }
        public float ElapsedTime { get; private set; }
        public float CurrentRepetitionElapsedTime { get; private set; }
        /// <summary>
        /// True while playing forward, and false during the backward half of an AutoReverse pass.
        /// </summary>
        public bool CurrentDirection { get; private set; }
        public float Percentage { get; private set; }

        public bool IsFinished { get; private set; }
        public bool IsPlaying { get; private set; }

       public Timeline(float duration)
        {
            this.Reset();

            this.Duration = duration;
            this.Repeat = false;
            this.AutoReverse = false;
            this.CurrentDirection = true;
            this.RemoveOnFinish = true;
        }

        public Timeline(float duration, float beginTime, bool repeat, bool autoReverse, bool removeOnFinish)
        {
            this.Reset();

            this.Duration = duration;
            this.BeginTime = beginTime;
            this.Repeat = repeat;
            this.AutoReverse = autoReverse;
            this.CurrentDirection = true;
            this.RemoveOnFinish = removeOnFinish;
        }

        public virtual void Play()
        {
            // Resuming after Stop is allowed because Stop only clears IsPlaying and keeps elapsed
            // time. A second Play while already playing throws.
            if (IsPlaying)
            {
                throw new InvalidOperationException("Cannot call play on already playing Timeline");
            }

            this.IsPlaying = true;

            // if animation duartaion is zero then animation has already completed
            if (this.Duration <= 0)
            {
                // A duration of zero or below finishes at once, inside Play. That sets the final
                // Percentage and raises the event before Update is ever called.
                this.Finish();
            }
        }

        public virtual void Reset()
        {
            this.ElapsedTime = 0;

            this.IsPlaying = false;
            this.IsFinished = false;

            this.RepetitionCount = 0;
            this.CurrentDirection = true;
            this.CurrentRepetitionElapsedTime = 0;
        }

        public virtual void Stop()
        {
            this.IsPlaying = false;
        }

        public virtual void Finish()
        {
            this.IsPlaying = false;
            this.IsFinished = true;

            this.CurrentRepetitionElapsedTime = 0;
            this.CurrentDirection = true;
            if (this.AutoReverse)
            {
                // With AutoReverse, a completed run ends back at its starting point, so the final
                // Percentage is 0 rather than 1.
                this.Percentage = 0.0f;
            }
            else
            {
                this.Percentage = 1.0f;
            }

            if (this.OnTimelineFinish != null)
            {
                this.OnTimelineFinish(this, null);
            }
        }

        public virtual void Update(float deltaSeconds)
        {
            //early out if not playing or if already finished
            if (this.IsPlaying == false || this.IsFinished == true)
            {
                return;
            }

            // update total elpased time
            this.ElapsedTime = this.ElapsedTime + deltaSeconds;

            this.CurrentRepetitionElapsedTime += deltaSeconds;
            // This is a loop rather than a single check so that one large delta can cross several
            // boundaries. Example: with Duration 1, Repeat on, AutoReverse off and 3.4 seconds
            // added, RepetitionCount rises by 3 and 0.4 seconds carry into the current pass.
            while (this.CurrentRepetitionElapsedTime >= this.Duration &&
                    this.IsFinished == false)
            {
                if (this.AutoReverse)
                {
                    if (this.CurrentDirection == true)
                    {
                        // At the end of the forward half, the overshoot is kept and the direction
                        // turns around. RepetitionCount only rises once the backward half also
                        // completes.
                        this.CurrentRepetitionElapsedTime -= this.Duration;
                        this.CurrentDirection = false;
                    }
                    else
                    {
                        if (this.Repeat)
                        {
                            ++this.RepetitionCount;
                            this.CurrentRepetitionElapsedTime -= this.Duration;
                            this.CurrentDirection = true;
                        }
                        else
                        {
                            // Finish runs before the count is incremented, so OnTimelineFinish
                            // handlers see RepetitionCount one lower than it is after Update
                            // returns.
                            this.Finish();
                            ++this.RepetitionCount;
                        }
                    }
                }
                else
                {
                    if (this.Repeat)
                    {
                        ++this.RepetitionCount;
                        this.CurrentRepetitionElapsedTime -= this.Duration;
                    }
                    else
                    {
                        this.Finish();
                        ++this.RepetitionCount;
                    }
                }
            }

            // This is skipped when Finish ran during this call, so the final Percentage it set is
            // kept. Example: with Duration 2 and AutoReverse, at 2.5 seconds the forward half has
            // ended with 0.5 left over, so Percentage = 1 - 0.5 / 2 = 0.75.
            if (IsFinished == false)
            {
                if (this.CurrentDirection)
                {
                    // the percentage is just how far through this current repeition
                    this.Percentage = this.CurrentRepetitionElapsedTime / this.Duration;
                }
                else
                {
                    // flipped percentage
                    this.Percentage = 1.0f - this.CurrentRepetitionElapsedTime / this.Duration;
                }
            }
        }
    }
}
