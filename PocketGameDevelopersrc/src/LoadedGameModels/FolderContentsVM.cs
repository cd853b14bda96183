using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using System;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.LoadedGameModels
{
    /// <summary>
    /// One object folder of the game as the folder panel shows it: its id, its name and the ids of
    /// the objects filed in it.
    /// </summary>
    public class FolderContentsVM : BasePropertyChangeNotifier
    {
        public Guid FolderID { get; private set; }

        string folderName;
        public string FolderName { get { return folderName; } set { folderName = value; NotifyPropertyChange(nameof(FolderName)); } }

        public List<ulong> AssetIDs { get; private set; }

        public FolderContentsVM(Guid folderID, string folderName, FolderPanelViewModel parentVM, ISystemProvider systemProvider)
        {
            FolderID = folderID;
            FolderName = folderName;
            AssetIDs = new List<ulong>();
        }
    }
}
