/*
 * Presents a confirmation dialog before a purchase and reports the choice back to the screen that
 * opened it. ConfirmPurchaseActionVM is the data context. Its TransitionedToWithIntent stores the
 * screen manager and intent and unpacks the store, item and currency names from a
 * ConfirmPurchaseActionTransitionObject. ConfirmPurchaseAction builds the dialog and binds its
 * text, icon and button events to that view model by member name. Confirming returns the intent
 * marked OK with PurchaseActionState as its result, while declining marks it Cancel and goes back.
 * ConfirmButton is a separate check-mark control that returns its own intent as OK when clicked.
 */
using System.Collections.Generic;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets;
using CaldaTra.UI;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;
using System.Threading;
using System.Threading.Tasks;
using CaldaTra.Threading;
using PocketGameDeveloper.src.UI.Screens.Components.Styles;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class ConfirmPurchaseActionVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        #region Lifecycle

        /// <summary>
        /// The selected member of this enum reaches the calling screen as the intent's ResultValue
        /// when the user confirms.
        /// </summary>
        public enum ConfirmPurchaseActionsStates
        {
            Purchasing,
            PurchaseSuccess,
            PurchaseFailed,
            Loading,
            LoadingFailed,
            Leaving,
            unknownFailure
        }

        private ISystemProvider systemProvider;

        /// <summary>
        /// ScreenManager and sourceIntent stay null until TransitionedToWithIntent runs. Both click
        /// handlers dereference them, so a click before that transition throws
        /// NullReferenceException.
        /// </summary>
        private ScreenManager ScreenManager;

        private TransitionIntent sourceIntent;

        private string question;

        private string costText;

        private int playerMoney;

        private ObjectHandle<SpriteImage> affirmativeIcon;

        private IThreadingSyncSystem threading;

        private SemaphoreSlim purchaseLock;

        /// <summary>
        /// This field starts as Purchasing, the first enum member. Nothing in this class writes it,
        /// so ConfirmPurchaseClicked returns whatever value code outside the class has assigned.
        /// </summary>
        public ConfirmPurchaseActionsStates PurchaseActionState;
        private ConfirmPurchaseActionsStates asyncState;


        private string storeName;
        private string itemID;
        private string currencyString;

        private int CachedPlayerMoney;
        private int CachedItemPrice;
        #endregion


        #region Properties

        public string Question
        {
            get
            {
                return question;
            }
            set
            {
                question = value;
                NotifyPropertyChange("Question");
            }
        }

        public string CostText
        {
            get
            {
                return costText;
            }
            set
            {
                costText = value;
                NotifyPropertyChange("CostText");
            }
        }

        public int PlayerMoney
        {
            get
            {
                return playerMoney;
            }
            set
            {
                playerMoney = value;
                NotifyPropertyChange("PlayerMoney");
            }
        }

        public ObjectHandle<SpriteImage> AffirmativeIcon
        {
            get
            {
                return affirmativeIcon;
            }
            set
            {
                affirmativeIcon = value;
                NotifyPropertyChange("AffirmativeIcon");
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The icon is loaded from the asset cache by its special name and reaches the view through
        /// the AffirmativeIcon binding. CostText starts as a fixed message, not a price.
        /// </summary>
        public ConfirmPurchaseActionVM(string actionQuestion, string affimativeIconName, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            this.Question = actionQuestion;

            AffirmativeIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(affimativeIconName);

            purchaseLock = new SemaphoreSlim(1);
            CostText = "Have fun! Be safe.";
        }

        #endregion

        #region Click

        public void ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            // The cast assumes the event came from a Button; any other sender throws
            // InvalidCastException.
            Button senderButton = (Button)sender;

            // Variant 5 shows while the button is held down. Both click handlers set it back to 3,
            // which is the variant CreateUI gives both buttons.
            senderButton.UIStyleVariant = 5;
        }

        public void ConfirmPurchaseClicked(object sender, ScreenLocationClickedArgs e)
        { 
            Button senderButton = (Button)sender;

            senderButton.UIStyleVariant = 3;

            // The intent received in TransitionedToWithIntent is filled in and handed back, so the
            // calling screen reads OK and the state from that same object.
            sourceIntent.IntentResult = TransitionIntentResult.OK;
            sourceIntent.ResultValue = PurchaseActionState;
            ScreenManager.TransitionBackReturningIntent(null, null, sourceIntent);
        }

        public void DontPurchaseClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button senderButton = (Button)sender;

            senderButton.UIStyleVariant = 3;

            // The shared intent is marked Cancel, but this navigation uses TransitionBack, which
            // is not handed the intent.
            sourceIntent.IntentResult = TransitionIntentResult.Cancel;
            ScreenManager.TransitionBack(null, null);
        }

        public async Task GetInitialValuesAsync()
        {

        }

        public async Task HandlePurchaseClickAsync()
        {

        }

        #endregion

        #region Navigation

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.ScreenManager = screenManager;

            this.sourceIntent = intent;

            // SourceValue must be a ConfirmPurchaseActionTransitionObject. Any other type throws
            // InvalidCastException, and a null value makes the next line throw
            // NullReferenceException.
            ConfirmPurchaseActionTransitionObject transObject = (ConfirmPurchaseActionTransitionObject)sourceIntent.SourceValue;

            this.storeName = transObject.StoreID;
            this.itemID = transObject.ItemID;
            this.currencyString = transObject.CurrencyName;
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            
        }

        #endregion
    }

    /// <summary>
    /// Carries the store, item and currency identifiers from the calling screen into
    /// TransitionedToWithIntent, as the intent's SourceValue.
    /// </summary>
    public class ConfirmPurchaseActionTransitionObject
    {
        public string StoreID;
        public string ItemID;
        public string CurrencyName;

        public ConfirmPurchaseActionTransitionObject(string storeID, string itemID, string currecncyName)
        {
            this.StoreID = storeID;
            this.ItemID = itemID;
            this.CurrencyName = currecncyName;
        }
    }


   
    #region UI


    /// <summary>
    /// A subcomponent DO NOT UPDATE UNTIL YOUR READY!
    /// </summary>
    public class ConfirmPurchaseAction : UIControl
    {
        public ConfirmPurchaseAction(ISystemProvider systemProvider)
            : base(systemProvider)
        { 
            this.CreateUI();
        }

        /// <summary>
        /// Builds the dialog: a fade layer, then a container at 0.1 with size 0.8, which leaves a
        /// 0.1 margin on each side (0.1 + 0.8 + 0.1 = 1). Every binding resolves by name, so
        /// "Question", "AffirmativeIcon" and the handler names must match ConfirmPurchaseActionVM
        /// members.
        /// </summary>
        private void CreateUI()
        {
            UIControl fade = new UIControl(systemProvider);
            fade.UIStyleVariant = 4;
            this.AddChild(fade);

            UIControl container = new UIControl(systemProvider);
            container.Width = 0.8f;
            container.Height = 0.8f;
            container.X = 0.1f;
            container.Y = 0.1f;
            container.UIStyleVariant = 1;
            this.AddChild(container);
            
            TextBlock question = new TextBlock(systemProvider);
            question.AddBinding(new DataBinding("UITextBlockText", "Question", systemProvider));
            question.Width = 0.6f;
            question.Height = 0.6f;
            question.HorizontalAlignment = HorizontalAlignment.Center;
            question.VerticalAlignment = VerticalAlignment.Center;
            question.AllowWordWrap = true;
            container.AddChild(question);

            Button buy = new Button(systemProvider);
            buy.Width = 0.3f;
            buy.Height = 0.3f;
            // The buy button spans X 0.6 to 0.9 and Nevermind spans X 0.1 to 0.4, both from Y 0.45
            // to 0.75 inside the container, with a gap between them.
            buy.Y = 0.45f;
            buy.X = 0.6f;
            buy.UIStyleVariant = 3;
            // Each SimpleEventBinding pairs a data-context method with the control event that
            // invokes it. Pressing runs ButtonPressed, and clicking runs ConfirmPurchaseClicked.
            buy.AddEventBinding(new SimpleEventBinding("ButtonPressed", "ButtonPressed", systemProvider));
            buy.AddEventBinding(new SimpleEventBinding("ConfirmPurchaseClicked", "ButtonClicked", systemProvider));

            TextBlock buyText = new TextBlock(systemProvider);
            buyText.Text = "Open Picker";
            buyText.TextHorizontalJustification = HorizontalAlignment.Center;
            buyText.TextVerticalJustfication = VerticalAlignment.Center;
            buyText.X = 0.1f;
            buy.AddChild(buyText);

            container.AddChild(buy);

            SpriteImagePanel moneyIcon = new SpriteImagePanel(systemProvider);
            moneyIcon.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "AffirmativeIcon", systemProvider));
            moneyIcon.ImageColor = PocketStyles.AffirmativeActionColor;
            moneyIcon.X = 0.15f;
            moneyIcon.Y = 0.01f;
            moneyIcon.Width = 0.25f;
            buy.AddChild(moneyIcon);

            Button dontBuy = new Button(systemProvider);
            dontBuy.Width = 0.3f;
            dontBuy.Height = 0.3f;
            dontBuy.Y = 0.45f;
            dontBuy.X = 0.1f;
            dontBuy.UIStyleVariant = 3;
            dontBuy.BackgroundSkinColor = new Color(230, 230, 230, 255);
            dontBuy.AddEventBinding(new SimpleEventBinding("ButtonPressed", "ButtonPressed", systemProvider));
            dontBuy.AddEventBinding(new SimpleEventBinding("DontPurchaseClicked", "ButtonClicked", systemProvider));
            TextBlock dontButText = new TextBlock(systemProvider);
            dontButText.Text = "Nevermind";
            dontButText.TextHorizontalJustification = HorizontalAlignment.Center;
            dontButText.TextVerticalJustfication = VerticalAlignment.Center;
            dontBuy.AddChild(dontButText);

            container.AddChild(dontBuy);
            
            ExitButton closeButton = new ExitButton(systemProvider);
            container.AddChild(closeButton);
        }
        
    }

    /// <summary>
    /// A confirm button to be placed on the ui view.
    /// </summary>
    public class ConfirmButton : UIControl
    {
        private IAssetCacheSystem assetCache;

        private ObjectHandle<SpriteImage> confirmTexturePressed;

        private ObjectHandle<SpriteImage> confirmTexture;

        public Button confirmButton;

        private TransitionIntent sourceIntent;

        /// <summary>
        /// Builds a single check-mark button whose only child is the icon panel. Both handlers cast
        /// Children[0] to that panel, so adding another child ahead of it would make the cast fail.
        /// </summary>
        public ConfirmButton(ISystemProvider systemProvider) : base(systemProvider)
        {
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            confirmButton = new Button(systemProvider);
            confirmButton.X = 0.09f;
            confirmButton.HorizontalAlignment = HorizontalAlignment.Right;
            confirmButton.Y = 0.01f;
            confirmButton.Height = 0.15f;
            confirmButton.Width = 0.075f;
            // These handlers are subscribed here and removed in HandleAssetUnloaded.
            confirmButton.ButtonClicked += ConfirmButton_Clicked;
            confirmButton.ButtonPressed += ConfirmButton_Pressed;
            this.AddChild(confirmButton);

            confirmTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("default_checkmark");
            // confirmTexture is the icon at rest and confirmTexturePressed is the icon while held.
            // Both are reported in RetrieveAllHandles.
            confirmTexturePressed = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_dragHandle");

            SpriteImagePanel cancelIconControl = new SpriteImagePanel(this.confirmTexture, systemProvider);
            cancelIconControl.X = 0.2f;
            cancelIconControl.Y = 0.2f;
            cancelIconControl.Width = 0.6f;
            cancelIconControl.HeightType = DimensionType.Relative;
            cancelIconControl.Height = 0.6f;
            confirmButton.AddChild(cancelIconControl);
        }
        
        /// <summary>
        /// Unsubscribing has to come before clearing confirmButton, because afterwards this control
        /// no longer holds the reference it needs to detach its handlers.
        /// </summary>
        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();

            confirmButton.ButtonClicked -= ConfirmButton_Clicked;
            confirmButton.ButtonPressed -= ConfirmButton_Pressed;
            confirmButton = null;
        }
        
        /// <summary>
        /// Adds the two icon handles to the caller's list after the base class has added its own,
        /// so both textures count as owned by this control.
        /// </summary>
        public override void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            base.RetrieveAllHandles(allHandlesOwned);

            allHandlesOwned.Add(this.confirmTexture);
            allHandlesOwned.Add(this.confirmTexturePressed);
        }
        

        private void ConfirmButton_Pressed(object sender, ScreenLocationPressedArgs e)
        {
            // Flags the input as handled on the input system, then swaps the icon to its pressed
            // image.
            e.InputSystem.Handled = true;
            Button senderButton = (Button)sender;
            SpriteImagePanel icon = (SpriteImagePanel)senderButton.Children[0];
            icon.SpriteImage = confirmTexturePressed;
        }

        private void ConfirmButton_Clicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;

            Button senderButton = (Button)sender;
            SpriteImagePanel icon = (SpriteImagePanel)senderButton.Children[0];
            icon.SpriteImage = confirmTexture;

            // The screen manager comes from the button's own handle, because this control keeps no
            // manager field.
            ScreenManager sMan = senderButton.ScreenManager.Ref;
            // Without an intent, for example when this screen was entered without
            // TransitionedToWithIntent, the control simply goes back. Otherwise it marks the
            // intent OK and returns it to the calling screen.
            if (this.sourceIntent == null)
            {
                sMan.TransitionBack(null, null);
                return;
            }
            
            this.sourceIntent.IntentResult = TransitionIntentResult.OK;
            sMan.TransitionBackReturningIntent(null, null, sourceIntent);
        }

        /// <summary>
        /// Runs the base handler first, then keeps the intent for the click handler.
        /// </summary>
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            this.sourceIntent = intent;
        }
    }

    #endregion
}
