/*
 * Lists the entries found at the platform's default local game location. The list is read once,
 * when the model is constructed, and is not refreshed afterwards.
 */
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using CaldaTra.Engine.Systems;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.Arcade
{
    public class ManageUploadModel
    {
        private ISystemProvider systemProvider;

        public string GameDirectory { get; private set; }
        public List<string> GamesInDirectory { get; private set; }

        public ManageUploadModel(ISystemProvider systemProvider)
        {
            GamesInDirectory = new List<string>();
            this.systemProvider = systemProvider;

            var fs = systemProvider.GetSystem<CaldaTra.Platform.IFileSystemAccessor>();
            string defaultPath = systemProvider.GetSystem<CaldaTra.Platform.IFileSystemAccessor>().DefaultGameLocation(CaldaTra.Platform.FileDriveType.Local);
            // Replaces the empty list that was assigned at the start of the constructor with the
            // directory listing.
            this.GamesInDirectory = fs.EnumerateDirectory(defaultPath, CaldaTra.Platform.FileEnumerationType.Directory);
        }
    }
}
