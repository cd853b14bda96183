/*
 * Builds the card for owned games, with the same frame and right-half button layout as the import
 * card but bound by name to GamePickerOwnedGameContextModel. The right half first gets an inner
 * layer holding a sprite panel and a "Loading..." label, then the "New Game" button placed in the
 * same box. That button hides while AsyncThingsHappening is true. The left half shows a "Games:"
 * label next to a text block bound to GameCountText.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Engine.Referencing;

using CaldaTra.Threading;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Binding;
using PocketGameDeveloper.src.UI.Screens.Components.Styles;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
	public class GamePickerOwnedGameContextControl : UIControl
	{
		IAssetCacheSystem assetCache;

		public GamePickerOwnedGameContextControl(ISystemProvider systemProvider) : base(systemProvider)
		{
			assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
			ConstructUI();
		}

		void ConstructUI()
		{
			Width = 0.425f;
			HeightType = DimensionType.Ratio;
			Height = 0.17f;
			UIStyleVariant = 6;
			BackgroundSkinColor = PocketStyles.IndentedColor;

			UIControl leftSide = new UIControl(systemProvider);
			leftSide.Width = 0.5f;
			UIControl rightSide = new UIControl(systemProvider);
			rightSide.Width = 0.5f;
			rightSide.X = 0.5f;


			this.AddChild(leftSide);
			this.AddChild(rightSide);

			// This layer uses the same box as the button added below (0.05 offset, 0.9 size), so
			// while the button is hidden its loading label fills that space.
			UIControl inneerSide = new UIControl(systemProvider);
			inneerSide.Width = 0.9f;
			inneerSide.Height = 0.9f;
			inneerSide.X = 0.05f;
			inneerSide.Y = 0.05f;
			rightSide.AddChild(inneerSide);

			ObjectHandle<SpriteImage> coin_image = assetCache.LoadAssetBySpecialName<SpriteImage>("gamepad");

			SpriteImagePanel coinImagePanel = new SpriteImagePanel(systemProvider);
			coinImagePanel.Width = 0.5f;
			coinImagePanel.X = 0.25f;
			coinImagePanel.Y = 0.01f;
			inneerSide.AddChild(coinImagePanel);


			TextBlock loadingText = new TextBlock(systemProvider);
			loadingText.Text = "Loading...";
			loadingText.X = 0.025f;
			loadingText.TextHorizontalJustification = HorizontalAlignment.Right;
			loadingText.TextVerticalJustfication = VerticalAlignment.Text;
			inneerSide.AddChild(loadingText);


			Button newGameButton = new Button(systemProvider);
			newGameButton.Width = 0.9f;
			newGameButton.Height = 0.9f;
			newGameButton.X = 0.05f;
			newGameButton.Y = 0.05f;
			newGameButton.UIStyleVariant = 3; //fancy skin

			newGameButton.AddBinding(new DataBinding(UIControl.PropertyNameIsVisible, "AsyncThingsHappening", systemProvider));
			// The converter goes on index 0 because the visibility binding is the first one added
			// to this button, so binding order matters here.
			newGameButton.DataBindings[0].DataConverter = new BoolNegateConverter();
			// The pressed and clicked events are routed to model handlers by method name, resolved
			// against the data context.
			newGameButton.AddEventBinding(new SimpleEventBinding(nameof(GamePickerOwnedGameContextModel.NewGameButton_ButtonPressed), nameof(Button.ButtonPressed), systemProvider));
			newGameButton.AddEventBinding(new SimpleEventBinding(nameof(GamePickerOwnedGameContextModel.NewGameButton_ButtonClicked), nameof(Button.ButtonClicked), systemProvider));
			rightSide.AddChild(newGameButton);

			SpriteImagePanel newGameButtonIcon = new SpriteImagePanel(systemProvider);
			newGameButtonIcon.AddBinding(new DataBinding(SpriteImagePanel.PropertyNameSpriteImage, nameof(GamePickerOwnedGameContextModel.NewGameButtonImage), systemProvider));
			newGameButtonIcon.Width = 0.5f;
			newGameButtonIcon.X = 0.25f;
			newGameButtonIcon.Y = 0.01f;

			newGameButton.AddChild(newGameButtonIcon);

			TextBlock gameCountText = new TextBlock(systemProvider);
			gameCountText.Text = "New Game";
			gameCountText.X = 0.025f;
			gameCountText.TextHorizontalJustification = HorizontalAlignment.Right;
			gameCountText.TextVerticalJustfication = VerticalAlignment.Text;
			newGameButton.AddChild(gameCountText);


			// This horizontal stack fills the left half and holds the panel with the label and the
			// count.
			StackPanel gameCountPanel = new StackPanel(systemProvider);
			gameCountPanel.Direction = StackPanelDirection.Horizontal;
			leftSide.AddChild(gameCountPanel);

			StackPanel gameCoinPanel = new StackPanel(systemProvider);
			// The panel is half the height, and the label and count below each take half its width
			// (0.5 + 0.5 = 1).
			gameCoinPanel.Height = 0.5f;
			TextBlock gameCountLabel = new TextBlock(systemProvider);
			gameCountLabel.Text = "Games:";
			gameCountLabel.Width = 0.5f;
			gameCoinPanel.AddChild(gameCountLabel);

			TextBlock gameCountTextBlock = new TextBlock(systemProvider);
			gameCountTextBlock.Width = 0.5f;
			// The text comes from the model's GameCountText and stays empty until the model sets
			// it.
			gameCountTextBlock.AddBinding(new DataBinding(TextBlock.PropertyNameText, nameof(GamePickerOwnedGameContextModel.GameCountText), systemProvider));
			gameCoinPanel.AddChild(gameCountTextBlock);
			gameCountPanel.AddChild(gameCoinPanel);
		}
	}
}
