/*
 * Shows a failure screen for a game that could not be loaded. The constructor first works out a
 * display name and a full path from its input. CreateUI then builds the message, an exit button,
 * an e-mail button when the platform allows it, and a restore button when the backup system has a
 * backup under the "INL" scenario key for that path. The restore handler loads the newest backup
 * over the game and goes back one screen. The send handler zips the game folder and hands it to
 * the mail app, showing a popup if either step throws.
 */
using System;
using System.Linq;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
	public class GameLoadFailedScreen : UIControl
	{
		private string gameName;
		private string fullPathToGame;
		private IAssetCacheSystem assetCache;
		/// <summary>
		/// When true, a longer message replaces the default one and the e-mail button is not
		/// offered.
		/// </summary>
		private bool isUnsupported;
		private readonly Exception loadException;

		public GameLoadFailedScreen(string pathToLoadedGame, bool isUnsupported, ISystemProvider systemProvider, Exception loadException = null) : base(systemProvider)
		{
			var fileAccessor = systemProvider.GetSystem<CaldaTra.Platform.IFileSystemAccessor>();
			var defaultGamePath = systemProvider.GetSystem<IFilePathSystem>().DefaultGameLocation(CaldaTra.Platform.FileDriveType.Internal);

			// A value that contains a separator or starts with "saf-" is treated as a full path.
			// For example, "MyGame" is a bare name and becomes Combine(defaultLocation, "MyGame"),
			// while "saf-abc" counts as a path even though it has no separator.
			var isSAFPath = pathToLoadedGame.Contains("/") || pathToLoadedGame.Contains("\\") || pathToLoadedGame.StartsWith("saf-", StringComparison.OrdinalIgnoreCase);
			if (isSAFPath)
			{
                this.fullPathToGame = pathToLoadedGame;
                // The display name is taken from the last directory of the path.
                this.gameName = fileAccessor.DirectoryNameFromPathActual(pathToLoadedGame);
			}
			else
			{
				this.gameName = pathToLoadedGame;
				this.fullPathToGame = System.IO.Path.Combine(defaultGamePath, this.gameName);
			}
			
			this.isUnsupported = isUnsupported;
			this.loadException = loadException;
			this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
			CreateUI();
		}



		/// <summary>
		/// A simple UI to show that a game has failed to load.
		/// </summary>
		private void CreateUI()
		{
			var backgroundOverlayImage = new UIControl(systemProvider);
			backgroundOverlayImage.UIStyleVariant = 4;
			this.AddChild(backgroundOverlayImage);

			var backgroundPanel = new UIControl(systemProvider);
			backgroundPanel.Width = 0.9f;
			backgroundPanel.Height = 0.95f;
			backgroundPanel.X = 0.05f;
			backgroundPanel.Y = 0.025f;
			backgroundPanel.UIStyleVariant = 1;
			this.AddChild(backgroundPanel);

			var text = new TextBlock(systemProvider);
			// The default message gives the name and the location. The unsupported message below
			// repeats both and adds its explanation.
			string baseException = $"Failed to load game: " + gameName + "\n\n" +
				$"Location: " + fullPathToGame + "\n\n";

			if (isUnsupported) 
				baseException = $"Failed to load game: " + gameName + "\n\n" +
				$"Location: " + fullPathToGame + "\n\n" + 
				$"Your file is from an old version and appears to be corrupted. If you still see this message, please contact support. We may be able to recover your game.";
				
            // The exception details are added to whichever message was chosen, after a blank line.
            if (loadException != null)
				baseException += $"\n\nException Details:\n{loadException}";

            // Needed only for the e-mail support check further down.
            var fileSystem = systemProvider.GetSystem<CaldaTra.Platform.IFileSystemAccessor>();


            text.Text = baseException;
            text.Width = 0.6f;
			text.Height = 0.6f;
			text.AllowWordWrap = true;
			text.HorizontalAlignment = HorizontalAlignment.Center;
			text.VerticalAlignment = VerticalAlignment.Center;
			backgroundPanel.AddChild(text);

			var backButton = new PocketGameDeveloper.src.UI.Screens.Modules.ExitButton(systemProvider);

			backgroundPanel.AddChild(backButton);

			// The e-mail option is offered only when the platform can open a mail app and the file
			// is not flagged unsupported.
			if (fileSystem.PlatformSupportsNavigateToEmail() && !isUnsupported)
			{

				var sendEmailButton = new Button(systemProvider);
				sendEmailButton.Width = 0.3f;
				sendEmailButton.Height = 0.3f;
				sendEmailButton.Y = 0.65f;
				sendEmailButton.X = 0.1f;
				sendEmailButton.UIStyleVariant = 3;
				sendEmailButton.ButtonClicked += SendButton_ButtonClicked;
				var resendText = new TextBlock(systemProvider);
				resendText.Text = "Send an Email";
				resendText.TextHorizontalJustification = HorizontalAlignment.Center;
				resendText.TextVerticalJustfication = VerticalAlignment.Center;
				sendEmailButton.AddChild(resendText);

				backgroundPanel.AddChild(sendEmailButton);
			}

			// The backup check happens once, when the screen is built. The restore button exists
			// only if a backup was found at that moment.
			var backupSystem = systemProvider.GetSystem<IBackupSystem>();
			// The scenario key and the path must match the ones the restore handler uses, or it
			// would look up a different backup.
			var hasBackup = backupSystem.HasBackupForScenario("INL", fullPathToGame);
			if (hasBackup)
			{
				var restoreBackupButton = new Button(systemProvider);
				restoreBackupButton.Width = 0.3f;
				restoreBackupButton.Height = 0.3f;
				restoreBackupButton.Y = 0.65f;
				restoreBackupButton.X = 0.6f;
				restoreBackupButton.UIStyleVariant = 3;
				restoreBackupButton.ButtonClicked += RestoreBackupButton_ButtonClicked;


				var restoreBackupText = new TextBlock(systemProvider);
				restoreBackupText.Text = "Restore from Backup";
				restoreBackupText.TextHorizontalJustification = HorizontalAlignment.Center;
				restoreBackupText.TextVerticalJustfication = VerticalAlignment.Center;
				restoreBackupButton.AddChild(restoreBackupText);

				backgroundPanel.AddChild(restoreBackupButton);
			}

		}

		/// <summary>
		/// Replaces the game at fullPathToGame with the newest "INL" backup, overwriting what is
		/// there.
		/// </summary>
		private void RestoreBackupButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
		{
			var backupSystem = systemProvider.GetSystem<IBackupSystem>();
			var backup = backupSystem.GetMostRecentBackupForScenario("INL", fullPathToGame);
			var result = backupSystem.TryLoadBackup(backup, fullPathToGame, overwriteExistingGame: true);
			
			// Always attempt to transition back to the Main Menu, even on failure.
			this.ScreenManager.Ref.TransitionBack();
		}

		/// <summary>
		/// ZipDirectory and the path build sit inside one try. A failure in either shows the popup
		/// and leaves one of the two values unset, which the check below catches.
		/// </summary>
		private void SendButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
		{
			var fileSystem = this.systemProvider.GetSystem<CaldaTra.Platform.IFileSystemAccessor>();
			byte[] gameContents = null;
			string resultingFilepath = "";
            try
            {
				gameContents = fileSystem.ZipDirectory(fullPathToGame);
				// With gameName "MyGame" the archive becomes "<default internal
				// location>/MyGame_crashed.PGD". For a full-path input, gameName is the directory
				// name worked out in the constructor.
				resultingFilepath = System.IO.Path.Combine(systemProvider.GetSystem<IFilePathSystem>().DefaultGameLocation(CaldaTra.Platform.FileDriveType.Internal), gameName + "_crashed.PGD");
			}
            catch
            {
				var genericPopup = new GenericPopupWindow("We can't find the game file." + Environment.NewLine +
				                                          "You should join our discord server and tell us about it. :(", systemProvider);
				this.ScreenManager.Ref.TransitionToNewScreenForControl(genericPopup);
			}
            
            // Both values are required, because ZipDirectory can succeed while the path build
            // after it throws.
            if(gameContents != null && resultingFilepath != ""){


                // The using block disposes the stream, so the archive is fully written before the
                // mail app is asked to attach it.
                using (System.IO.Stream saveFileStream = fileSystem.FileWriteStream(resultingFilepath, new CaldaTra.Platform.FileDriveTypeDefinition(CaldaTra.Platform.FileDriveType.Internal)))
                {
                    saveFileStream.Write(gameContents, 0, gameContents.Length);
                }

                // Only the mail call is guarded. If it fails, a popup replaces the mail app and
                // the archive stays on disk.
                try
                {
                    fileSystem.NavigateToEmail("support@northwind-studio.example", "My save file is broken!", "Please look at it so this stops happening!", "Email us your broken game!", resultingFilepath);
                }
                catch
                {
                    var genericPopup = new GenericPopupWindow("Somehow we weren't able to pull up the email app" + Environment.NewLine +
                                                              "You should join our discord server and tell us about it.", systemProvider);
                    this.ScreenManager.Ref.TransitionToNewScreenForControl(genericPopup);

                }
            }
		}
	}
}
