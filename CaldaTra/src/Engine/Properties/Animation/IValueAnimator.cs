/*
 * A timeline that also exposes the current animated value of type T.
 */
namespace CaldaTra.Engine.Properties.Animation
{
    public interface IValueAnimator<T> : ITimeline
    {
        T CurrentValue { get; }
    }
}
