/*
 * Declares a class whose two methods, one instance and one static, have empty bodies.
 */
namespace PocketGameDeveloper
{
    public class DllBuilder
    {
        public void DoThing()
        {
        }

        public static void MakeCompilerHappy()
        {
        }
    }
}
