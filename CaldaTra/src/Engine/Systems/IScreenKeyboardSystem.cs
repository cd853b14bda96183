/*
 * Contract for showing an on-screen keyboard and awaiting its ScreenInputResult as a Task.
 */
using System.Threading.Tasks;

namespace CaldaTra.Engine.Systems
{
    public interface IScreenKeyboardSystem : ISystem
    {
        Task<ScreenInputResult> ShowScreenKeyboard(string title, string description, string defaultText, ScreenInputType inputType);
    }
}
