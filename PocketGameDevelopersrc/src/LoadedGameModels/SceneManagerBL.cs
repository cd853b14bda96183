/*
 * Defines an empty scene manager with only a parameterless constructor.
 */
namespace PocketGameDeveloper.src.LoadedGameModels
{
    public class SceneManagerBL
    {
        public SceneManagerBL()
        {

        }
    }
}
