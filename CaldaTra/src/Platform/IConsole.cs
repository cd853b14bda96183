/*
 * Console lifetime contract: Create and Destroy each return an int.
 */
namespace CaldaTra.Platform
{
    public interface IConsole
    {
        int Create();

        int Destroy();
    }
}
