/*
 * Contract for interpolating a value of type T between start and end at fraction perc.
 */
namespace CaldaTra.Engine.Properties.Animation
{
    public interface ITweenable<T>
    {
        T Tween(T start, T end, float perc);
    }
}
