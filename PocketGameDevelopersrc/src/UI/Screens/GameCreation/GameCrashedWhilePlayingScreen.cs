/*
 * Shows a crash notice for a game that failed while playing, made of an explanation, an "Email
 * Game" button and an exit button. The screen holds no handler of its own: the email button is
 * bound by name to EmailButton_ButtonClicked, which crashplayingvm provides. That handler zips the
 * crashed game's directory, writes the archive beside that directory, and opens the platform mail
 * app with the exception text and the archive attached. GameCrashedWhilePlayingModel carries no
 * state.
 */
using System;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

using CaldaTra.Platform;
using CaldaTra.Engine.Binding;
using Microsoft.Xna.Framework;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
	public class GameCrashedWhilePlayingModel : BasePropertyChangeNotifier
	{
		public GameCrashedWhilePlayingModel()
		{
		}
	}

	/// <summary>
	/// The screen covers 0.9 of its parent with a 0.05 margin on every side.
	/// </summary>
	public class GameCrashedWhilePlayingScreen : UIControl
	{
		public GameCrashedWhilePlayingScreen(ISystemProvider systemProvider) : base(systemProvider)
		{
			this.UIStyleVariant = 1;

			this.Width = 0.9f;
			this.Height = 0.9f;
			this.X = 0.05f;
			this.Y = 0.05f;

			var explainerText = new TextBlock(systemProvider);
			explainerText.Y = 0.2f;
			explainerText.Text = "There is no nice way to put this, we suck at programming and your game crashed." +
								 Environment.NewLine +
								 "It would be really helpful if you could email us this game so we can fix the crash." +
								 Environment.NewLine +
								 "     - Northwind Studio";
			explainerText.TextHorizontalJustification = HorizontalAlignment.Center;
			explainerText.TextVerticalJustfication = VerticalAlignment.Top;
			this.AddChild(explainerText);


			var text = new TextBlock(systemProvider);
			text.Y = 0.01f;
			text.Text = "Email Game";
			text.TextHorizontalJustification = HorizontalAlignment.Center;
			text.TextVerticalJustfication = VerticalAlignment.Center;

			var resendButton = new Button(systemProvider);
			resendButton.X = 0.4f;
			resendButton.Y = 0.6f;
			resendButton.Width = 0.2f;
			resendButton.Height = 0.25f;
			resendButton.AddChild(text);
			resendButton.UIStyleVariant = 3;
            // The handler is resolved by name, so the DataContext must expose a method with this
            // exact name, as crashplayingvm does.
            resendButton.AddEventBinding(new SimpleEventBinding("EmailButton_ButtonClicked", "ButtonClicked", systemProvider));
			this.AddChild(resendButton);

			var backButton = new PocketGameDeveloper.src.UI.Screens.Modules.ExitButton(systemProvider);
			

			this.AddChild(backButton);
		}
	}

    public class crashplayingvm : BasePropertyChangeNotifier{
        private GameCrashedInfo crashInfo;
        private ISystemProvider systemProvider;

        public crashplayingvm(GameCrashedInfo crashInfo, ISystemProvider systemProvider){
            this.systemProvider = systemProvider;
            this.crashInfo = crashInfo;
        }
        /// <summary>
        /// Zips first and writes the archive to disk before opening email, because the mail call
        /// attaches the file by its path.
        /// </summary>
        public void EmailButton_ButtonClicked(object sender, ScreenLocationClickedArgs e) {
            var loadedGame = crashInfo.LoadedGame;
            IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            // The path system is taken from the loaded game rather than from the app's provider,
            // so the directory zipped is that game's own directory.
            IFilePathSystem gamePathSystem = loadedGame.GetSystem<IFilePathSystem>();
            
            string pathToGame = gamePathSystem.GameDirectory();

            byte[] gameContents = fileSystem.ZipDirectory(pathToGame);

            // Appends to the directory path itself, so "/games/MyGame" becomes the sibling file
            // "/games/MyGame_zipped.PGD".
            string resultingFilepath = pathToGame + "_zipped.PGD";
            using (System.IO.Stream saveFileStream = fileSystem.FileWriteStream(resultingFilepath, new FileDriveTypeDefinition(FileDriveType.Internal))){
                saveFileStream.Write(gameContents, 0, gameContents.Length);
            }

            string explainerText = "" +
                "What were you doing when it crashed?" + System.Environment.NewLine +
                "Pocketdev nonsense: " + crashInfo.ResultingException.ToString();

            fileSystem.NavigateToEmail("support@northwind-studio.example", "Game crashed!", explainerText, "Email of crashed game", resultingFilepath);
        }
    }
}
