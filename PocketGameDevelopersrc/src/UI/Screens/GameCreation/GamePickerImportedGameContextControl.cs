/*
 * Builds a game-picker card for importing a game, along with the view model it binds to. The
 * control splits itself into two halves and puts a skinned button, a bound icon and a label in the
 * right half. The button's visibility, icon and handlers are all wired by property or method name,
 * so they only work once a GamePickerImportedGameContextModel is the data context. The model
 * raises a change notice from every setter and keeps an async state. It queues its state updates
 * through the threading sync system, and a Leaving state makes later queued Loading, LoadFailed
 * and LoadSuccess actions return early. Clicking the button opens a confirmation modal through the
 * parent model's screen manager.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.Structures;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Threading;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Binding;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.Components.Styles;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
	public class GamePickerImportedGameContextControl : UIControl
	{
		IAssetCacheSystem assetCache;

		public GamePickerImportedGameContextControl(ISystemProvider systemProvider) : base(systemProvider)
		{
			assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
			ConstructUI();
		}


		void ConstructUI()
		{
			Width = 0.425f;
			// Only the height is switched to a ratio, and the width keeps whatever dimension type
			// the base control gives it.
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

			Button newGameButton = new Button(systemProvider);
			newGameButton.Width = 0.9f;
			newGameButton.Height = 0.9f;
			// The 0.05 offsets and 0.9 size centre the button in the right half, because 0.05 +
			// 0.9 + 0.05 = 1 on each axis.
			newGameButton.X = 0.05f;
			newGameButton.Y = 0.05f;
		
			newGameButton.UIStyleVariant = 3; //fancy skin

			// The string must match the model property name exactly. Together with the next line's
			// negating converter, the button is shown only while AsyncThingsHappening is false.
			newGameButton.AddBinding(new DataBinding(UIControl.PropertyNameIsVisible, "AsyncThingsHappening", systemProvider));
			// Index 0 is the visibility binding only because it is the first binding added to this
			// button. Adding another binding before it would attach the converter to the wrong
			// one.
			newGameButton.DataBindings[0].DataConverter = new BoolNegateConverter();
			// Press and click go to different model handlers: the press handler switches the skin
			// to variant 5, and the click handler sets it back to 3 before opening the modal.
			newGameButton.AddEventBinding(new SimpleEventBinding(nameof(GamePickerImportedGameContextModel.NewGameButton_ButtonPressed), nameof(Button.ButtonPressed), systemProvider));
			newGameButton.AddEventBinding(new SimpleEventBinding(nameof(GamePickerImportedGameContextModel.ImportButton_ButtonClicked), nameof(Button.ButtonClicked), systemProvider));
			rightSide.AddChild(newGameButton);

			SpriteImagePanel newGameButtonIcon = new SpriteImagePanel(systemProvider);
			newGameButtonIcon.AddBinding(new DataBinding(SpriteImagePanel.PropertyNameSpriteImage, nameof(GamePickerImportedGameContextModel.NewGameButtonImage), systemProvider));
			newGameButtonIcon.Width = 0.5f;
			// An X of 0.25 with a width of 0.5 centres the icon horizontally, since 0.25 + 0.5 +
			// 0.25 = 1.
			newGameButtonIcon.X = 0.25f;
			newGameButtonIcon.Y = 0.01f;

			newGameButton.AddChild(newGameButtonIcon);

			TextBlock gameCountText = new TextBlock(systemProvider);
			gameCountText.Text = "Import Game";
			gameCountText.X = 0.025f;
			gameCountText.TextHorizontalJustification = HorizontalAlignment.Right;
			gameCountText.TextVerticalJustfication = VerticalAlignment.Text;
			newGameButton.AddChild(gameCountText);
		}
	}

	public class GamePickerImportedGameContextModel : BasePropertyChangeNotifier, ITransitionEventDataContext
	{
		string gameCountText;
		/// <summary>
		/// Every setter raises a change notice even when the value is unchanged, so bound controls
		/// refresh on each assignment.
		/// </summary>
		public string GameCountText { get { return gameCountText; } 
			set { gameCountText = value; NotifyPropertyChange(nameof(GameCountText)); } }

		string increaseMaxText;
		public string IncreaseMaxText { get { return increaseMaxText; } 
			set { increaseMaxText = value; NotifyPropertyChange(nameof(IncreaseMaxText)); } }

		ObjectHandle<SpriteImage> coinImage;
		public ObjectHandle<SpriteImage> CoinImage { get { return coinImage; }
			set { coinImage = value; NotifyPropertyChange(nameof(CoinImage)); } }

		string newGameButtonText;
		public string NewGameButtonText { get { return newGameButtonText; }
			set { newGameButtonText = value; NotifyPropertyChange(nameof(NewGameButtonText)); } }

		ObjectHandle<SpriteImage> newGameButtonImage;
		public ObjectHandle<SpriteImage> NewGameButtonImage { get { return newGameButtonImage; }
			set { newGameButtonImage = value; NotifyPropertyChange(nameof(NewGameButtonImage)); } }

		bool loadingState = false;
		/// <summary>
		/// Setting this to true hides the card's button through the negating converter, and setting
		/// it to false shows the button again.
		/// </summary>
		public bool AsyncThingsHappening { get { return loadingState; }
			set { loadingState = value; NotifyPropertyChange(nameof(AsyncThingsHappening)); } }

		public enum GamePickerAsyncStates
		{
			Initial,
			Loading,
			Leaving,
			LoadFailed,
			LoadEnough,
			LoadNotEnough
		}
		/// <summary>
		/// The update methods write this either directly on the calling thread or inside queued
		/// actions, and only Leaving is checked to turn later queued updates away.
		/// </summary>
		GamePickerAsyncStates asyncState;

		ISystemProvider systemProvider;
		IThreadingSyncSystem threadSyncSystem;
		ExistingGamePickerModel ParentModel;
		public GamePickerImportedGameContextModel(ExistingGamePickerModel parentModel, ISystemProvider systemProvider)
		{
			this.systemProvider = systemProvider;
			threadSyncSystem = systemProvider.GetSystem<IThreadingSyncSystem>();

			this.ParentModel = parentModel;

			SetInitialVMState();
			// This icon is loaded once at construction, and the card's icon panel binds to this
			// property.
			NewGameButtonImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("icon_folderMove");

		}

		public void NewGameButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
		{
			// The sender must be a Button, otherwise the cast throws.
			Button me = (Button)sender;
			me.UIStyleVariant = 5;
		}

		public void ImportButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
		{
			Button me = (Button)sender;
			me.UIStyleVariant = 3;

			ConfirmPurchaseAction modal = new ConfirmPurchaseAction(systemProvider);
			modal.DataContext = new ConfirmPurchaseActionVM("We hope that you have a nice time and be safe.", "default_checkmark", systemProvider);

			// The return object and intent id 21 are handed to the screen manager together with
			// the modal, and ParentModel must be non-null for that call.
			var returnResult = new ConfirmPurchaseActionTransitionObject("action_enable_store", "buy_for_share", "MC");
			TransitionIntent t = new TransitionIntent(21, returnResult);
			ParentModel.ScreenManager.TransitionToNewScreenForControl(modal, null, null, t);

		}

		void SetInitialVMState()
		{
			asyncState = GamePickerAsyncStates.Initial;
		}

		/// <summary>
		/// Updates the state of the vm to "Leaving". This also causes it to no longer respond update functions.
		/// </summary>
		public void ThreadsafeUpdateVMState_Leaving()
		{
			// The body runs when the threading sync system executes the queued action, not during
			// this call. A repeated call is harmless because its action finds Leaving and returns.
			threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
			{
				if (asyncState == GamePickerAsyncStates.Leaving) return; //We were already in "leaving" state.
				asyncState = GamePickerAsyncStates.Leaving;
				// This hides the card's button through its negated visibility binding.
				AsyncThingsHappening = true;

			}));
		}

		/// <summary>
		/// Unlike the failure and success updates, this one changes asyncState only inside the
		/// queued action, so a Leaving set earlier takes precedence.
		/// </summary>
		void ThreadsafeUpdateVMState_Loading()
		{
			threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
			{
				if (asyncState == GamePickerAsyncStates.Leaving) return; //We were already in "leaving" state.
				asyncState = GamePickerAsyncStates.Loading;
				GameCountText = "Loading max game count...";
				AsyncThingsHappening = true;
			}));
		}

		void ThreadsafeUpdateVMState_LoadFailed()
		{
			// The state is written on the calling thread before queuing. The queued part only
			// clears AsyncThingsHappening, which shows the button again unless Leaving was set in
			// the meantime.
			asyncState = GamePickerAsyncStates.LoadFailed;
			threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
			{
				if (asyncState == GamePickerAsyncStates.Leaving) return; //We were already in "leaving" state.
				AsyncThingsHappening = false;
			}));
		}

		void ThreadsafeUpdateVMState_LoadSuccess()
		{
			// Records LoadEnough at once, and the queued action only checks for Leaving and
			// changes nothing else.
			asyncState = GamePickerAsyncStates.LoadEnough;
			threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
			{
				if (asyncState == GamePickerAsyncStates.Leaving) return; //We were already in "leaving" state.
			}));
		}



		public void TransitionReturnedWithIntentResult(TransitionIntent intent)
		{
			if (intent == null)
				return;
		}
	

		public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
		{
		}
	}
}
