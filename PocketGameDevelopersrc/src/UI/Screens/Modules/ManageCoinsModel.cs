/*
 * Declares an empty model with only a parameterless constructor and no data.
 */
namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class ManageCoinsModel
    {
        public ManageCoinsModel()
        {
        }
    }
}
