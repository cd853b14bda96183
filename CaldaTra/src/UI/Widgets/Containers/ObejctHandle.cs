/*
 * Declares an empty generic class with one type parameter and no members.
 */
namespace CaldaTra.UI.Widgets.Containers
{
    class ObejctHandle<T1>
    {
    }
}
