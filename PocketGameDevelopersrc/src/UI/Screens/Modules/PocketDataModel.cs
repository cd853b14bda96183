/*
 * Declares PocketDataModel, a class with no members.
 */
namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class PocketDataModel
    {
    }
}
