/*
 * Keeps a list of texture handles read from the loaded game's Textures folder and raises
 * TexturesChanged each time that list is rebuilt. SetGameProvider must be called first, because
 * every lookup goes through ThisGameProvider, and it also performs the first scan. Creating a
 * texture makes a blank point-sampled, clamped texture, saves it under a random name, saves the
 * game and then rescans.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Platform;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System.Collections.Generic;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework.Graphics;
using System;
using CaldaTra.Engine.Properties.Animation;

namespace PocketGameDeveloper.src.UI.Screens.SpriteViewingScreen
{
    public class SpriteViewingModel
    {
        /// <summary>
        /// Raised with null event args at the end of every rescan.
        /// </summary>
        public event EventHandler TexturesChanged;

        public ISystemProvider ThisGameProvider { get; set; }

        public List<ObjectHandle<STexture>> AllTextures { get; private set; }

        public SpriteViewingModel()
        {
            AllTextures = new List<ObjectHandle<STexture>>();
        }

        public void SetGameProvider(ISystemProvider systemProvider)
        {
            ThisGameProvider = systemProvider;
            UpdateTextures();
        }

        private void CreateNewTexture(int width, int height)
        {
            // The number is drawn from 0 to 99999, so for example 4821 gives the asset name
            // "random_4821".
            var rand = new System.Random().Next(0, 100000);
            var name = "random_" + rand;
            var fileSystem = ThisGameProvider.GetSystem<IFilePathSystem>();

            var newTexture = ThisGameProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(width, height, new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp));
            ThisGameProvider.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(newTexture, fileSystem.CreateAssetFileLocation<STexture>(name));
            // The game is saved after the asset is written, and the rescan only runs after both
            // saves.
            ThisGameProvider.GetSystem<IAssetCacheSystem>().SaveGame();

            UpdateTextures();
        }

        private void UpdateTextures()
        {
            // Clearing first means the list holds only the files present now, and every handle is
            // loaded again on each scan.
            AllTextures.Clear();

            var assetCache = ThisGameProvider.GetSystem<IAssetCacheSystem>();
            var fileSystem = ThisGameProvider.GetSystem<IFilePathSystem>();
            var fileAccess = ThisGameProvider.GetSystem<IFileSystemAccessor>();

            var directory = fileSystem.GameDirectory();
            // Lists the files in the game directory's Textures folder, joined onto the directory
            // with a backslash.
            var children = fileAccess.EnumerateDirectory(directory + "\\Textures", FileEnumerationType.File);
            foreach (var child in children)
            {
                // The last path segment is taken first, then the text from its last '.' is dropped,
                // e.g. "...\Textures\hero.png" gives "hero.png", then "hero".
                var splitForPath = child.Split('\\');
                var onlyName = splitForPath[splitForPath.Length - 1];
                var extensionStart = onlyName.LastIndexOf('.');
                if (extensionStart >= 0) onlyName = onlyName.Substring(0, extensionStart);
                // Maps the stripped name to a file id and loads the asset at offset 0 of that
                // file.
                var textureHandle = assetCache.LoadObject<STexture>(assetCache.AssetIdForFileAndOffset(assetCache.FileIdForFileLocation(fileSystem.CreateAssetFileLocation<STexture>(onlyName)), 0));
                AllTextures.Add(textureHandle);
            }

            // The null check lets a rescan run safely when nothing has subscribed yet.
            if (TexturesChanged != null)
            {
                TexturesChanged(this, null);
            }
        }

        public void UI_Response_CreateTexture(object source, EventArgs e)
        {
            CreateNewTexture(32, 32);
        }
    }
}
