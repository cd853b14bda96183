/*
 * Contract for an axis input source initialized from SInput that exposes processed and raw float
 * values.
 */
namespace CaldaTra.Engine.Input
{
    public interface IAxisImplementer
    {
        float AxisValue { get; }
        float AxisValueRaw { get; }

        void Initialize(SInput input);
    }
}
