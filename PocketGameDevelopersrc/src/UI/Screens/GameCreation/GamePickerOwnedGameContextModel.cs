/*
 * Backs the owned-games area of the game picker with bindable text, images and a busy flag, and
 * handles its button events. Each setter raises a property-change notification so bound widgets
 * refresh. Most changes to bound properties are queued as actions on the threading sync system,
 * and most of those actions check asyncState first so nothing changes once the picker is marked
 * Leaving. The async load reads the user's in-app inventory to work out the maximum game count and
 * ends in a success or failure state. Returning from a child screen can also reset the game count
 * from the parent model's directory list.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
	public class GamePickerOwnedGameContextModel : BasePropertyChangeNotifier, ITransitionEventDataContext
	{
		/// <summary>
		/// Progress of the inventory lookup; the queued updates that check for Leaving skip their
		/// changes once it is set.
		/// </summary>
		public enum GamePickerAsyncStates
		{
			Initial,
			Loading,
			Leaving,
			LoadFailed,
			LoadEnough,
			LoadNotEnough
		}

		private string gameCountText;

		public string GameCountText
		{
			get
			{
				return gameCountText;
			}
			set
			{
				gameCountText = value;
				NotifyPropertyChange(nameof(this.GameCountText));
			}
		}

		private string increaseMaxText;

		public string IncreaseMaxText
		{
			get
			{
				return increaseMaxText;
			}
			set
			{
				increaseMaxText = value;
				NotifyPropertyChange(nameof(this.IncreaseMaxText));
			}
		}

		private ObjectHandle<SpriteImage> coinImage;

		public ObjectHandle<SpriteImage> CoinImage
		{
			get
			{
				return coinImage;
			}
			set
			{
				coinImage = value;
				NotifyPropertyChange(nameof(this.CoinImage));
			}
		}

		private string newGameButtonText;

		public string NewGameButtonText
		{
			get
			{
				return newGameButtonText;
			}
			set
			{
				newGameButtonText = value;
				NotifyPropertyChange(nameof(this.NewGameButtonText));
			}
		}

		private ObjectHandle<SpriteImage> newGameButtonImage;

		public ObjectHandle<SpriteImage> NewGameButtonImage
		{
			get
			{
				return newGameButtonImage;
			}
			set
			{
				newGameButtonImage = value;
				NotifyPropertyChange(nameof(this.NewGameButtonImage));
			}
		}

		private bool asyncThingsHappening;

		public bool AsyncThingsHappening
		{
			get
			{
				return asyncThingsHappening;
			}
			set
			{
				asyncThingsHappening = value;
				NotifyPropertyChange(nameof(this.AsyncThingsHappening));
			}
		}

		private GamePickerAsyncStates asyncState;

		private ISystemProvider systemProvider;

		private IThreadingSyncSystem threadSyncSystem;

		/// <summary>
		/// Games the user already has; replaced by refreshCurrentNumberofGames or after a
		/// successful return from a child screen.
		/// </summary>
		private int CurrentNumberofGames;

		/// <summary>
		/// Starts at 0 and is set only by the inventory lookup, to 2 plus the purchased remaining
		/// uses.
		/// </summary>
		private int CurrentNumberofMaxGames;

		private ExistingGamePickerModel ParentModel;

		public GamePickerOwnedGameContextModel(int currentNumberofGames, ExistingGamePickerModel parentModel, ISystemProvider systemProvider)
		{
			this.systemProvider = systemProvider;
			threadSyncSystem = systemProvider.GetSystem<IThreadingSyncSystem>();
			ParentModel = parentModel;
			CurrentNumberofGames = currentNumberofGames;
			CurrentNumberofMaxGames = 0;
			NewGameButtonImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");
		}

		public void UpdateGameCount(int curUserGameCount)
		{
		}

		public void UpdateMaxCount(int curMaxCount)
		{
		}

		private void UpdateGameCountText(string cur, string max)
		{
			GameCountText = cur;
		}

		public void refreshCurrentNumberofGames(int numberofgames)
		{
			// The change is queued instead of applied here, so it runs when the threading sync
			// system processes it and is dropped if the picker is leaving by then.
			threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(delegate
			{
				if (asyncState != GamePickerAsyncStates.Leaving)
				{
					CurrentNumberofGames = numberofgames;
					UpdateGameCountText(CurrentNumberofGames.ToString(), CurrentNumberofMaxGames.ToString());
				}
			}));
		}

		public void IncreaseMaxButtonClicked(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			// Variant 3 is the same style NewGameButton_ButtonClicked restores after the pressed
			// variant 5.
			button.UIStyleVariant = 3;
		}

		public void NewGameButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
		{
			Button button = (Button)sender;
			button.UIStyleVariant = 5;
		}

		public void NewGameButton_ButtonClicked(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			button.UIStyleVariant = 3;
			// Intent code 202 is passed to the template picker, which transitions using the parent
			// model's screen manager.
			TransitionIntent intent = new TransitionIntent(202, null);
			GameTemplatePickerScreen.ConstructAndTransitionToGameTemplatePicker(intent, ParentModel.ScreenManager, systemProvider);
		}

		private async Task StartInitialAsyncGet()
		{
			ThreadsafeUpdateVMState_Loading();
			IInAppPurchasing inAppPurchasing = systemProvider.GetSystem<ICloudServiceSystem>().InAppPurchasing;
			// The Loading update is only queued, so asyncState here still shows any earlier
			// failure or leave request; this check and the one after the await stop work once
			// either is set.
			if (asyncState == GamePickerAsyncStates.LoadFailed || asyncState == GamePickerAsyncStates.Leaving)
			{
				return;
			}
			CloudOperationResult<IAPUserInventory> userInventory = await inAppPurchasing.GetUserInventory();
			if (userInventory == null || !userInventory.WasSuccess)
			{
				ThreadsafeUpdateVMState_LoadFailed();
				return;
			}
			if (asyncState == GamePickerAsyncStates.LoadFailed || asyncState == GamePickerAsyncStates.Leaving)
			{
				return;
			}
			if (userInventory.Result == null || userInventory.Result.Items == null)
			{
				ThreadsafeUpdateVMState_LoadFailed();
				return;
			}
			// Only the first inventory entry whose id is max_games counts.
			IAPUserInventoryItem iAPUserInventoryItem = userInventory.Result.Items.FirstOrDefault((IAPUserInventoryItem a) => a.ItemId.Equals("max_games"));
			if (iAPUserInventoryItem != null)
			{
				// Two games are the base; each remaining use adds one, so 3 remaining uses give a
				// maximum of 5.
				CurrentNumberofMaxGames = iAPUserInventoryItem.RemainingUses.Value + 2;
				ThreadsafeUpdateVMState_LoadSuccess();
			}
			else
			{
				// Without a max_games entry the maximum stays at the base of 2.
				CurrentNumberofMaxGames = 2;
				ThreadsafeUpdateVMState_LoadSuccess();
			}
		}

		private void SetInitialVMState()
		{
			asyncState = GamePickerAsyncStates.Initial;
		}

		public void ThreadsafeUpdateVMState_Leaving()
		{
			threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(delegate
			{
				if (asyncState != GamePickerAsyncStates.Leaving)
				{
					// The busy flag stays true while leaving, unlike the load outcomes, which
					// clear it.
					asyncState = GamePickerAsyncStates.Leaving;
					AsyncThingsHappening = true;
				}
			}));
		}

		private void ThreadsafeUpdateVMState_Loading()
		{
			threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(delegate
			{
				asyncState = GamePickerAsyncStates.Loading;
				if (asyncState != GamePickerAsyncStates.Leaving)
				{
					GameCountText = "Loading max game count...";
					AsyncThingsHappening = true;
				}
			}));
		}

		private void ThreadsafeUpdateVMState_LoadFailed()
		{
			// Set at once rather than in the queued action, so the checks in StartInitialAsyncGet
			// see the failure straight away; the queued part passes ? as the maximum.
			asyncState = GamePickerAsyncStates.LoadFailed;
			threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(delegate
			{
				if (asyncState != GamePickerAsyncStates.Leaving)
				{
					UpdateGameCountText(CurrentNumberofGames.ToString(), "?");
					AsyncThingsHappening = false;
				}
			}));
		}

		private void ThreadsafeUpdateVMState_LoadSuccess()
		{
			threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(delegate
			{
				if (asyncState != GamePickerAsyncStates.Leaving)
				{
					// For example 3 games against a maximum of 5 gives LoadNotEnough, 6 against 5
					// gives LoadEnough, and equal counts give LoadNotEnough.
					if (CurrentNumberofGames > CurrentNumberofMaxGames)
					{
						asyncState = GamePickerAsyncStates.LoadEnough;
					}
					else
					{
						asyncState = GamePickerAsyncStates.LoadNotEnough;
					}
					AsyncThingsHappening = false;
					UpdateGameCountText(CurrentNumberofGames.ToString(), CurrentNumberofMaxGames.ToString());
				}
			}));
		}

		public void TransitionReturnedWithIntentResult(TransitionIntent intent)
		{
			if (intent != null)
			{
				// Only a successful return carrying code 75 recounts the games, as one less than
				// the parent's directory list, so 4 entries give 3.
				if (intent.IntentResult == TransitionIntentResult.Success && intent.IntCode == 75)
				{
					CurrentNumberofGames = ParentModel.GamesInDirectory.Count - 1;
					UpdateGameCountText(CurrentNumberofGames.ToString(), CurrentNumberofMaxGames.ToString());
				}
			}
		}

		public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
		{
		}
	}
}
