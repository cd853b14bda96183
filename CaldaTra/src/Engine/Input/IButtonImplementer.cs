/*
 * Contract for a button source initialized from SInput that reports its held state plus press and
 * release flags.
 */
namespace CaldaTra.Engine.Input
{
    public interface IButtonImplementer
    {
        bool ButtonStatus { get; }
        bool ButtonPressed { get; }
        bool ButtonReleased { get; }

        void Initialize(SInput input);
    }
}
