/*
 * Produces a float that moves from Start to End over a timed run. The Timeline base advances time
 * and Percentage, and each Update maps that Percentage through the chosen easing curve onto the
 * range. CurrentValue holds the latest result.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Properties.Animation
{
    public class FloatAnimator : Timeline, IValueAnimator<float>
    {
        private EasingFunctionTypes easingType;

        public float CurrentValue { get; private set; }

        public float Start { get; private set; }
        public float End { get; private set; }
        public float Dif { get; private set; }

        public FloatAnimator(EasingFunctionTypes easingType, float start, float end, float duration)
            : base(duration)
        {
            Start = start;
            End = end;
            // Dif is cached once, so Update needs only one multiply-add. It is negative when end
            // is below start, which gives a falling value.
            Dif = end - start;
            this.easingType = easingType;
        }

        public FloatAnimator(
            EasingFunctionTypes easingType, 
            float start, float end, float duration, 
            float beginTime, bool repeat = false, bool autoReverse = false, bool removeOnFinish = true)
            : base(duration, beginTime, repeat, autoReverse, removeOnFinish)
        {
            Start = start;
            End = end;
            Dif = end - start;
            this.easingType = easingType;
        }

        public override void Update(float deltaSeconds)
        {
            base.Update(deltaSeconds);

            // base.Update must run first because it sets the Percentage read here. Example: with
            // Start 10, End 30 and Dif 20, if Interpolate returns 0.25 then CurrentValue becomes
            // 10 + 20 * 0.25 = 15.
            var lerpPercentage = EasingFunctions.Interpolate(Percentage, this.easingType);
            CurrentValue = this.Start + (this.Dif) * (float)lerpPercentage;
        }
    }
}
