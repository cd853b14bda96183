/*
 * Drives a Property<T> from an inner value animator. The inner animator goes to the
 * TimelineCollection base as its sole timeline, along with copies of its duration, begin time and
 * flags taken at construction. Each Update then writes the inner animator's CurrentValue into the
 * property's Value after the base update runs.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Properties.Animation
{
    public class PropertyAnimator<T> : TimelineCollection, IValueAnimator<Property<T>>
    {
        public Property<T> PropertyToAnimate { get; private set; }
        public IValueAnimator<T> AnimatorToUse { get; private set; }

        /// <summary>
        /// Exposes the animated property object itself, not a copy of its value.
        /// </summary>
        public Property<T> CurrentValue => PropertyToAnimate;

        public PropertyAnimator(Property<T> propertyToAnimate, IValueAnimator<T> animatorToUse)
            :base(
                 new ITimeline[] { animatorToUse}, 
                 animatorToUse.Duration,
                 animatorToUse.BeginTime,
                 animatorToUse.Repeat,
                 animatorToUse.AutoReverse,
                 animatorToUse.RemoveOnFinish)
        {
            PropertyToAnimate = propertyToAnimate;
            AnimatorToUse = animatorToUse;
        }

        public override void Update(float deltaSeconds)
        {
            base.Update(deltaSeconds);

            PropertyToAnimate.Value = AnimatorToUse.CurrentValue;
        }
    }
}
