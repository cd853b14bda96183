/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
namespace CaldaTra.Threading
{
    public class ThreadedPropertyModifier
    {
        public ThreadedPropertyModifier()
        {

        }
    }
}
