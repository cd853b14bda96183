using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PocketGameDeveloper.src.LoadedGameModels;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// One game folder as the game picker tiles and the level settings show it: its folder name
    /// (GameName), display name, developer name and icon. The icon is read from the folder's
    /// Icon.png; a new icon set on GameIconTexture is written back there.
    /// </summary>
    public class ExistingGameModel : BasePropertyChangeNotifier
    {
        private ISystemProvider systemProvider;
        private IFileSystemAccessor fileSystem;

        public GameMetadataBL GameMetadata { get; private set; }

        public string PathToGame { get; set; }

        private string gameName;
        public string GameName
        {
            get { return gameName; }
            set { gameName = value; NotifyPropertyChange("GameName"); }
        }

        public string FriendlyGameName { get; private set; }

        private string developerName;
        public string DeveloperName
        {
            get { return developerName; }
            set { developerName = value; NotifyPropertyChange("DeveloperName"); }
        }

        private ObjectHandle<STexture> gameIconTexture;
        /// <summary>
        /// Setting a new icon saves it as the game's Icon.png, in the folder PathToGame names now
        /// (a rename in the level settings moves it).
        /// </summary>
        public ObjectHandle<STexture> GameIconTexture
        {
            get { return gameIconTexture; }
            set
            {
                gameIconTexture = value;
                using (Stream stream = fileSystem.FileWriteStream(Path.Combine(PathToGame, "Icon.png"), new FileDriveTypeDefinition()))
                {
                    value.Ref.Texture.SaveAsPng(stream, value.Ref.Width, value.Ref.Height);
                }
                NotifyPropertyChange("GameIconTexture");
            }
        }

        private Rectangle gameIconSource;
        public Rectangle GameIconSource
        {
            get { return gameIconSource; }
            set { gameIconSource = value; NotifyPropertyChange("GameIconSource"); }
        }

        private bool selected;
        public bool Selected
        {
            get { return selected; }
            set { selected = value; NotifyPropertyChange("Selected"); }
        }

        /// <summary>
        /// Raised by a tap on the game's tile, with the tile's button as the sender.
        /// </summary>
        public event EventHandler<ScreenLocationPressedArgs> GameClicked;

        public ExistingGameModel(string pathToGame, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            this.PathToGame = pathToGame;

            GameMetadata = new GameMetadataBL(pathToGame, systemProvider);
            GameName = GameMetadata.GameFolderName;
            FriendlyGameName = GameMetadata.GameFriendlyName;
            DeveloperName = GameMetadata.GameDeveloperName;

            if (GameMetadata.HasIcon)
            {
                Texture2D icon;
                using (Stream stream = fileSystem.FileReadStream(GameMetadata.PathToIcon, new FileDriveTypeDefinition()))
                {
                    icon = Texture2D.FromStream(systemProvider.GetSystem<IGraphicsSystem>().Graphics, stream);
                }

                TextureSamplerKey samplerKey = new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp);
                ObjectHandle<STexture> iconTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(icon.Width, icon.Height, samplerKey);
                Color[] iconColorData = new Color[icon.Width * icon.Height];
                icon.GetData(iconColorData);
                iconTexture.Ref.SetColor(iconColorData);

                gameIconTexture = iconTexture;
                GameIconSource = new Rectangle(0, 0, icon.Width, icon.Height);
            }
        }

        public void HandleClick(object sender, ScreenLocationPressedArgs e)
        {
            // Skips a press the options menu over the tile has taken.
            if (e.InputSystem.Handled)
            {
                return;
            }
            if (GameClicked != null)
            {
                GameClicked(sender, e);
            }
        }
    }
}
