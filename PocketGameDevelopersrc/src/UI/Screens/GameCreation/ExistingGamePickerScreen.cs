/*
 * Builds the game picker screen: a feedback button, a profile bar, a "Missing Games?" button, a
 * vertically scrolling list of game tiles, a context menu, a right-hand strip holding an arrow
 * image, and an exit button. Widgets talk to the screen's DataContext only through string-named
 * DataBinding and SimpleEventBinding entries, so the static factory must assign an
 * ExistingGamePickerModel as DataContext before the screen is shown. The screen is also the flow
 * panel's item template: ConstructForData builds one control for each item in the bound
 * GamesInDirectory collection. The control that holds the context menu is also stored on the
 * model.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule;
using PocketGameDeveloper.src.UI.Screens.Modules.RatingModule;
using CaldaTra;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    /// <summary>
    /// Pairs a folder path with a picker context; the factory hands it to the screen manager as the
    /// payload of the TransitionIntent.
    /// </summary>
    public class GamePickerContextTransitionObject
	{
        public string pathToFolder;
        public ExistingGamePickerModel.PickerContext Context;
		public GamePickerContextTransitionObject(string setPath, ExistingGamePickerModel.PickerContext theContext)
		{
            pathToFolder = setPath;
            Context = theContext;
		}
    }
	/// <summary>
	/// Implements IUITemplateSelector so the screen itself can be assigned as the flow panel's
	/// ItemsSourceTemplate.
	/// </summary>
	public class ExistingGamePickerScreen : UIControl, IUITemplateSelector
	{
		#region fields
		/// <summary>
		/// Child of the scrolling content that hosts the context menu; the same instance is also
		/// written to the model's measurmentForContextMenu field.
		/// </summary>
		private UIControl measurmentForContextMenu;
		private IAssetCacheSystem assetCache;
		private ExistingGamePickerModel model;
        #endregion fields

        #region constructors
        /// <summary>
        /// The asset cache and model must be assigned before ConstructUI runs, because ConstructUI
        /// loads sprites through the cache and writes into the model.
        /// </summary>
        public ExistingGamePickerScreen(ExistingGamePickerModel model, ISystemProvider systemProvider) : base(systemProvider)
		{
			this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
			this.model = model;
			this.ConstructUI();
		}
		#endregion constructors

		#region eventing
		public event EventHandler GamePickerCancelled;
		#endregion eventing


		#region methods
		/// <summary>
		/// Positions and sizes below are given as 0–1 values, as fractions of the parent. Children
		/// are attached in order, so later siblings come after earlier ones in the tree.
		/// </summary>
		private void ConstructUI()
		{
            this.UIStyleVariant = 1;

			// The rating button gets its own FeedbackViewModel as DataContext instead of the
			// picker model.
			FeedbackViewModel dataContext = new FeedbackViewModel(systemProvider);
			FeedbackButtonScreen ratingScreen = new FeedbackButtonScreen(systemProvider);
			ratingScreen.Y = 0.01f;
			ratingScreen.X = 0.55f;
			ratingScreen.Width = 0.15f;
			ratingScreen.Height = 0.115f;
            ratingScreen.DataContext = dataContext;
			this.AddChild(ratingScreen);

			var profileBar = new ProfileBarScreen(systemProvider);
			// Left of "Missing Games?" (X 0.39), in line with the game list; added first, so the label
			// (wider than its button) is drawn over it.
			profileBar.X = 0.075f;
			profileBar.DataContext = new ProfileBarModel(systemProvider);
			this.AddChild(profileBar);

			Button missingButton = new Button(systemProvider);
			missingButton.Y = 0.01f;
			missingButton.X = 0.39f;
			missingButton.Width = 0.15f;
			missingButton.Height = 0.115f;
            missingButton.UIStyleVariant = 3;
			// The first string names a handler that is resolved through the binding rather than by
			// a compile-time reference, so renaming that handler on the bound model must be
			// mirrored here.
			missingButton.AddEventBinding(new SimpleEventBinding("MissingGamesButton_ButtonClicked", "ButtonClicked", systemProvider));
			this.AddChild(missingButton);

			TextBlock missingText = new TextBlock(systemProvider);
			missingText.Text = "Missing Games?";
			missingText.TextColor = Color.White;
			missingText.TextHorizontalJustification = HorizontalAlignment.Center;
			missingText.TextVerticalJustfication = VerticalAlignment.Center;
			missingText.Width = 0.95f;
			missingText.Height = 0.95f;
			missingButton.AddChild(missingText);

			var panelBackground = new UIControl(systemProvider);
			panelBackground.UIStyleVariant = 2;
			panelBackground.Width = 0.85f;
			panelBackground.Height = 0.85f;
			panelBackground.X = 0.075f;
			panelBackground.Y = 0.135f;
			panelBackground.BackgroundSkinColor = new Color(77, 85, 95);

			// The strip spans X 0.87–0.92, which lies inside the right end of the scroller's
			// 0.075–0.925 span.
			var scrollPanelBackground = new UIControl(systemProvider);
			scrollPanelBackground.X = 0.87f;
			scrollPanelBackground.Y = 0.15f;
			scrollPanelBackground.Width = 0.05f;
			scrollPanelBackground.Height = 0.85f;
			scrollPanelBackground.UIStyleVariant = 1;
			scrollPanelBackground.BackgroundSkinColor = new Color(230, 230, 230);
			this.AddChild(scrollPanelBackground);

			// The arrow image is created here but is only attached later, to backButtonForMe.
			var buttonOne = assetCache.LoadAssetBySpecialName<SpriteImage>("vertArrows");
			var imageScreen = new SpriteImagePanel(buttonOne, systemProvider);
			imageScreen.ImageColor = new Color(200, 200, 200);


			// The top padding of 0.025 pushes the first row of tiles down from the scroller's top
			// edge at Y 0.15.
			var scroller = new ScrollPanel(systemProvider);
			scroller.VerticalScrollEnabled = true;
			scroller.Width = 0.85f;
			scroller.Height = 0.85f;
			scroller.X = 0.075f;
			scroller.Y = 0.15f;
            scroller.Padding = new Vector4(0f, 0.025f, 0, 0);
			this.AddChild(scroller);

			var scrollPanel = new UIControl(systemProvider);
			// Unbounded height lets the content grow past the scroller's own 0.85 height, which
			// gives it something to scroll.
			scrollPanel.HeightType = DimensionType.Infinity;
			scroller.AddChild(scrollPanel);

			// Tiles flow left to right and wrap, with gaps of 0.05 across and 0.03 down. Each item
			// of GamesInDirectory is turned into a control by ConstructForData, because this
			// screen is set as the template.
			var gameButtons = new FlowPanel(systemProvider);
			gameButtons.Direction = StackPanelDirection.LeftToRight;
			gameButtons.X = 0.025f;
			gameButtons.HorizontalFlowSpacing = 0.05f;
			gameButtons.VerticalFlowSpacing = 0.03f;
			gameButtons.HeightType = DimensionType.Infinity;
			gameButtons.WidthType = DimensionType.Infinity;
			gameButtons.AddBinding(new DataBinding("ItemsSource", "GamesInDirectory", systemProvider));
			gameButtons.ItemsSourceTemplate = this;
			scrollPanel.AddChild(gameButtons);

			// Added after the flow panel, at the same X of 0.025 and inside the same scrolling
			// content, so the context menu shares the tiles' origin and scrolls with them.
			measurmentForContextMenu = new UIControl(systemProvider);
			measurmentForContextMenu.X = 0.025f;
			scrollPanel.AddChild(measurmentForContextMenu);



			// Only the upper buttons are wired: upper left to renameGame and upper right to
			// SlotTwoButton_ButtonClicked, with both also sending ButtonPressed to
			// handleInputPressed. The upper-left and lower-left buttons start hidden.
			var anotherContextMenu = new ContextMenuPanel(systemProvider);
            anotherContextMenu.lowerLeftButton.IsVisible = false;
            anotherContextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding("renameGame", "ButtonClicked", systemProvider));
            anotherContextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));
            anotherContextMenu.upperLeftButton.IsVisible = false;
            anotherContextMenu.upperRightButton.AddEventBinding(new SimpleEventBinding("SlotTwoButton_ButtonClicked", "ButtonClicked", systemProvider));
            anotherContextMenu.upperRightButton.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));
            anotherContextMenu.Width = 0.2f;
			anotherContextMenu.HeightType = DimensionType.AspectRatio;
			anotherContextMenu.Height = 0.175f;
			// Position and visibility are driven by the model: the menu appears at
			// ContextMenuXPos/ContextMenuYPos while EntitySelected is true.
			anotherContextMenu.AddBinding(new DataBinding("UIXPosition", "ContextMenuXPos", systemProvider));
			anotherContextMenu.AddBinding(new DataBinding("UIYPosition", "ContextMenuYPos", systemProvider));
			anotherContextMenu.AddBinding(new DataBinding("UIIsVisible", "EntitySelected", systemProvider));
			measurmentForContextMenu.AddChild(anotherContextMenu);
			// The model gets the measurement control only after the context menu has been added to
			// it.
			model.measurmentForContextMenu = measurmentForContextMenu;




			// Placed at Y 0.45 with height 0.1, so the arrow button covers 0.45–0.55 of the strip,
			// centred vertically.
			var backButtonForMe = new Button(systemProvider);
			backButtonForMe.X = 0.05f;
			backButtonForMe.Y = 0.45f;
			backButtonForMe.Width = 0.9f;
			backButtonForMe.Height = 0.1f;


			scrollPanelBackground.AddChild(backButtonForMe);
			backButtonForMe.AddChild(imageScreen);






			var backButton = new Button(systemProvider);
			backButton.X = 0.015f;
			backButton.HorizontalAlignment = HorizontalAlignment.Right;
			backButton.Y = 0.01f;
			backButton.Height = 0.15f;
			backButton.Width = 0.075f;
			// The exit button sends both its clicked and pressed events to separate handlers on
			// the model.
			backButton.AddEventBinding(new SimpleEventBinding("ExitButton_ButtonClicked", "ButtonClicked", systemProvider));
			backButton.AddEventBinding(new SimpleEventBinding("ExitButton_ButtonPressed", "ButtonPressed", systemProvider));
			this.AddChild(backButton);

         

			var backButtonVisual = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit");
			var backImageScreen = new SpriteImagePanel(backButtonVisual, systemProvider);
			// A 0.2 inset on each side plus a width of 0.6 adds up to 1, which centres the exit
			// icon inside its button.
			backImageScreen.X = 0.2f;
			backImageScreen.Y = 0.2f;
			backImageScreen.Width = 0.6f;
			backImageScreen.HeightType = DimensionType.AspectRatio;
			backImageScreen.Height = 0.6f;
			backButton.AddChild(backImageScreen);
		}

        
        /// <summary>
        /// FYI only to be invoked for the game context's ItemsSourceTemplate
        /// </summary>
        //This is effectively an ItemsSourceTemplate
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            // An exact type comparison is used, so subclasses of the two context model types fall
            // through and get the default tile.
            if (dataContext.GetType() == typeof(GamePickerOwnedGameContextModel))
            {
                return new GamePickerOwnedGameContextControl(systemProvider);
            }
            else if(dataContext.GetType() == typeof(GamePickerImportedGameContextModel))
            {
                return new GamePickerImportedGameContextControl(systemProvider);
            }

            // Default tile for any other item; its bindings resolve against the item it is built
            // for.
            Button dataGroupButton = new Button(systemProvider);
			dataGroupButton.ClipInputToChildren = true;
			dataGroupButton.Width = 0.2f;
			dataGroupButton.HeightType = DimensionType.AspectRatio;
			dataGroupButton.Height = 0.17f;
			// The Selected flag drives the style variant through the converter below.
			// DataBindings[0] is this binding only because it is the first one added to this new
			// button.
			dataGroupButton.AddBinding(new DataBinding("UIStyleVariant", "Selected", systemProvider));
			dataGroupButton.DataBindings[0].DataConverter = new BoolToIntConverter(5, 3);
			// Variant 3 is one of the converter's two outputs, and it is also set as the starting
			// style.
			dataGroupButton.UIStyleVariant = 3;
			dataGroupButton.Padding = new Vector4(0.01f, 0.01f, 0.01f, 0.01f);


			var dataGroupImagePanel = new UIControl(systemProvider);
			dataGroupButton.AddChild(dataGroupImagePanel);

			var dataGroupImage = new ImagePanel(systemProvider);
			// The image is bound both to a ready texture and to a source, so either property on
			// the item can supply the icon.
			dataGroupImage.AddBinding(new DataBinding("UIImagePanelImage", "GameIconTexture", systemProvider));
			dataGroupImage.AddBinding(new DataBinding("UIImageSource", "GameIconSource", systemProvider));
			// Width is the same fraction of the panel's height as Height, so the icon is square.
			dataGroupImage.WidthType = DimensionType.AbsolutePixels;
			dataGroupImage.X = 0.2f;
			dataGroupImage.Y = 0.05f;
			dataGroupImage.Height = 0.65f;
			dataGroupImage.Width = 0.65f;
            dataGroupImage.ImageFillOptions = AspectRatioFillOptions.Fill;
			dataGroupImagePanel.AddChild(dataGroupImage);

			// The tile reacts to ButtonPressed rather than ButtonClicked, so HandleClick fires on
			// press.
			dataGroupButton.AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonPressed", systemProvider));


			var dataGameTitle = new TextBlock(systemProvider);
			dataGameTitle.AddBinding(new DataBinding("UITextBlockText", "FriendlyGameName", systemProvider));
			dataGameTitle.TextColor = Color.White;
			dataGameTitle.Width = 0.95f;
			dataGameTitle.Height = 0.95f;
			dataGameTitle.UIStyleVariant = 0;
			dataGameTitle.TextHorizontalJustification = HorizontalAlignment.Center;
			// The title is anchored to the bottom of the tile, below the icon, which spans Y
			// 0.05–0.70.
			dataGameTitle.TextVerticalJustfication = VerticalAlignment.Bottom;
			dataGroupButton.AddChild(dataGameTitle);



            return dataGroupButton;
        }
        #endregion methods
        #region factorymethods
        /// <summary>
        /// The DataContext is assigned before the transition so that every string-named binding
        /// resolves against the new model. The context object travels in the TransitionIntent.
        /// </summary>
        public static void ConstructAndTransitionToGamePicker(GamePickerContextTransitionObject context, ScreenManager screenManager, ISystemProvider systemProvider)
		{
			var model = new ExistingGamePickerModel(systemProvider);
            var screen = new ExistingGamePickerScreen(model, systemProvider);
            screen.DataContext = model;
            screenManager.TransitionToNewScreenForControl(screen, null, null, new TransitionIntent(201, context));
		}
        #endregion factorymethods
    }
}
