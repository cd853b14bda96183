/*
 * Groups several timelines under one parent timeline. Each control call runs the base timeline
 * first and then forwards the same call, in array order, to every child. Update passes each child
 * the same elapsed seconds.
 */
namespace CaldaTra.Engine.Properties.Animation
{
    public class TimelineCollection : Timeline
    {
        /// <summary>
        /// Shared with subclasses, which read the children back from it by index.
        /// </summary>
        protected ITimeline[] timelines;

        public TimelineCollection(ITimeline[] timelines, float duration)
            :base(duration)
        {
            this.timelines = timelines;
        }

        public TimelineCollection(ITimeline[] timelines, float duration, float startTime, bool repeat, bool autoReverse, bool removeOnFinish)
            : base(duration, startTime, repeat, autoReverse, removeOnFinish)
        {
            this.timelines = timelines;
        }

        public override void Play()
        {
            base.Play();

            for(int i = 0; i < timelines.Length; i++)
            {
                timelines[i].Play();
            }
        }

        public override void Reset()
        {
            base.Reset();

            // Reset is the only method that checks for a null array, so it alone can run while the
            // array is still unassigned; the other calls need the array set.
            if(timelines != null)
            {
                for (int i = 0; i < timelines.Length; i++)
                {
                    timelines[i].Reset();
                }
            }
        }

        public override void Stop()
        {
            base.Stop();

            for (int i = 0; i < timelines.Length; i++)
            {
                timelines[i].Stop();
            }
        }

        public override void Update(float deltaSeconds)
        {
            base.Update(deltaSeconds);

            for(int i = 0; i < timelines.Length; i++)
            {
                timelines[i].Update(deltaSeconds);
            }
        }

        public override void Finish()
        {
            base.Finish();

            for(int i = 0; i < timelines.Length; i++)
            {
                timelines[i].Finish();
            }
        }
    }
}
