using CaldaTra.Structures;

namespace PocketGameDeveloper.src.LoadedGameModels
{
    /// <summary>
    /// The panel that lists the game's object folders; each FolderContentsVM belongs to one.
    /// </summary>
    public class FolderPanelViewModel : BasePropertyChangeNotifier
    {
    }
}
