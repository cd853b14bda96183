/*
 * Animates a 3D vector by running one float animator per axis as children of a timeline
 * collection. Each Update advances the parent and the three children first, then rebuilds
 * CurrentValue from the three axis values, so CurrentValue stays at zero until the first Update.
 * Start, End and Dif are set only in the constructors, as copies, so they do not follow later
 * changes to the children.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.Properties.Animation
{
    public class Vector3Animator : TimelineCollection, IValueAnimator<Vector3>, ITimeline
    {
        public Vector3 CurrentValue
        {
            get;
            private set;
        }

        public Vector3 Start
        {
            get;
            private set;
        }

        public Vector3 End
        {
            get;
            private set;
        }

        /// <summary>
        /// End minus Start per axis: start (0, 0, 0) and end (4, 2, -1) give (4, 2, -1).
        /// </summary>
        public Vector3 Dif
        {
            get;
            private set;
        }

        private FloatAnimator xAnimator;
        private FloatAnimator yAnimator;
        private FloatAnimator zAnimator;

        /// <summary>
        /// Starts at time 0 with no repeat or auto-reverse, and passes true for removeOnFinish.
        /// </summary>
        public Vector3Animator(FloatAnimator xAnimator, FloatAnimator yAnimator, FloatAnimator zAnimator, float totalDuration)
            :this(xAnimator, yAnimator, zAnimator, totalDuration, 0f, false, false, true)
        {

        }

        public Vector3Animator(FloatAnimator xAnimator, FloatAnimator yAnimator, FloatAnimator zAnimator, float totalDuration, float beginTime, bool actualRepeats, bool actualAutoReverse, bool removeOnFinish)
            : base(new ITimeline[]{xAnimator, yAnimator, zAnimator}, totalDuration, beginTime, actualRepeats, actualAutoReverse, removeOnFinish)
        {
            // These casts read back the same three animators from the array built above, so the
            // fields and the collection share the same objects.
            this.xAnimator = (FloatAnimator)timelines[0];
            this.yAnimator = (FloatAnimator)timelines[1];
            this.zAnimator = (FloatAnimator)timelines[2];

            // Built from each child's own Start and End rather than from separate arguments.
            this.Start = new Vector3(xAnimator.Start, yAnimator.Start, zAnimator.Start);
            this.End = new Vector3(xAnimator.End, yAnimator.End, zAnimator.End);
            this.Dif = End - Start;
        }

        /// <summary>
        /// Creates its own axis animators, each starting at time 0 with no repeat or auto-reverse
        /// and with removeOnFinish false. Each axis runs for its own duration, so axisDurations (1,
        /// 2, 0.5) lets Z finish after half a second and Y after two.
        /// </summary>
        public Vector3Animator(Tuple<EasingFunctionTypes, EasingFunctionTypes, EasingFunctionTypes> axisEasingFunctions, Vector3 start, Vector3 end, Vector3 axisDurations, float totalDuration)
            :base(new ITimeline[]{new FloatAnimator(axisEasingFunctions.Item1, start.X, end.X, axisDurations.X, 0f, false, false, false),
                  new FloatAnimator(axisEasingFunctions.Item2, start.Y, end.Y, axisDurations.Y, 0f, false, false, false),
                   new FloatAnimator(axisEasingFunctions.Item3, start.Z, end.Z, axisDurations.Z, 0f, false, false, false)},
                  totalDuration)
        {
            this.Start = start;
            this.End = end;
            this.Dif = end - start;
            xAnimator = (FloatAnimator)timelines[0];
            yAnimator = (FloatAnimator)timelines[1];
            zAnimator = (FloatAnimator)timelines[2];
        }

        /// <summary>
        /// Works like the constructor above, except that each axis takes its repeat and
        /// auto-reverse flags from the matching tuple item, and the last five arguments configure
        /// the parent timeline.
        /// </summary>
        public Vector3Animator(Tuple<EasingFunctionTypes, EasingFunctionTypes, EasingFunctionTypes> axisEasingFunctions, Vector3 start, Vector3 end, Vector3 axisDurations, Tuple<Boolean, Boolean, Boolean> axisRepeats, Tuple<Boolean, Boolean, Boolean> axisAutoReverse, float totalDuration,
                                            float beginTime, bool actualRepeats, bool autoReverse, bool removeOnFinish)
            :base(new ITimeline[]{new FloatAnimator(axisEasingFunctions.Item1, start.X, end.X, axisDurations.X, 0f, axisRepeats.Item1, axisAutoReverse.Item1, false),
                  new FloatAnimator(axisEasingFunctions.Item2, start.Y, end.Y, axisDurations.Y, 0f, axisRepeats.Item2, axisAutoReverse.Item2, false),
                   new FloatAnimator(axisEasingFunctions.Item3, start.Z, end.Z, axisDurations.Z, 0f, axisRepeats.Item3, axisAutoReverse.Item3, false)}, 
                  totalDuration, beginTime, actualRepeats, autoReverse, removeOnFinish)
        {
            this.Start = start;
            this.End = end;
            this.Dif = end - start;
            xAnimator = (FloatAnimator)timelines[0];
            yAnimator = (FloatAnimator)timelines[1];
            zAnimator = (FloatAnimator)timelines[2];
        }

        public override void Update(float deltaSeconds)
        {
            base.Update(deltaSeconds);

            // Read after base.Update so the value reflects this frame's child updates.
            CurrentValue = new Vector3(xAnimator.CurrentValue, yAnimator.CurrentValue, zAnimator.CurrentValue);
        }
    }
}
