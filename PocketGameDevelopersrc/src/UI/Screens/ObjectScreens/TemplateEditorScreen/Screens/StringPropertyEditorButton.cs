/*
 * Edits a string property in one row. A narrow button carries the property's friendly-name label
 * and opens its tooltip in a popup. A wide grey button shows the current text and opens the
 * on-screen keyboard. The text on the grey button is a two-way binding to StringTextValue.
 * Keyboard input reaches StringTextValue through an action registered with the threading sync
 * system. A value can also arrive when a screen transition returns with intent code 70.
 */
using Microsoft.Xna.Framework;

using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;

using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

using System;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class StringPropertyEditorButton : UIControl
    {
        #region Properties
        /// <summary>
        /// The key string shared by the property registration and the label binding.
        /// </summary>
        public const string PropertyNameStringTextValue = "StringPropertyEditorPanel_TextValue";
        private PropertyMetadata<string> StringTextValueMetaData;
        private Property<string> StringTextValueProperty;
        public string StringTextValue
        {
            get { return StringTextValueProperty.Value; }
            set { StringTextValueProperty.Value = value; }
        }
        #endregion

        /// <summary>
        /// Holds the intent this control was last shown with, saved by TransitionedToWithIntent.
        /// </summary>
        private TransitionIntent sourceIntent;
        /// <summary>
        /// The two-way link between the grey button's text block and StringTextValue.
        /// </summary>
        private DataBinding labelBinding;

        public StringPropertyEditorButton(ISystemProvider systemProvider) : base(systemProvider)
        {
            var iacs = systemProvider.GetSystem<IAssetCacheSystem>();
            var sp = new StackPanel(systemProvider);
            // The stack panel places the label button and the value button one after the other,
            // 0.01 apart.
            sp.StackSpacing = 0.01f;
            sp.Y = 0.0f;
            this.AddChild(sp);

            var tbElt = new TextBlock(systemProvider);
            tbElt.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));
            tbElt.UIStyleVariant = 0;
            tbElt.TextVerticalJustfication = VerticalAlignment.Middle;
            tbElt.AllowWordWrap = true;

            var b = new Button(systemProvider);
            b.ButtonClicked += this.ToopTipButton_ButtonClicked;
            // The widths 0.25 and 0.7 plus the 0.01 spacing add up to 0.96 of the row.
            b.Width = 0.25f;
            b.X = 0.01f;
            b.AddChild(tbElt);
            sp.AddChild(b);

            var tvb = new Button(systemProvider);
            tvb.Width = 0.7f;
            tvb.ButtonClicked += OpenKeyboardButton_ButtonClicked;
            tvb.UIStyleVariant = 1;
            tvb.BackgroundSkinColor = new Color(230, 230, 230);
            
            sp.AddChild(tvb);

            var tbElt2 = new TextBlock(systemProvider);
            tbElt2.TextVerticalJustfication = VerticalAlignment.Middle;
            tbElt2.TextHorizontalJustification = HorizontalAlignment.Middle;
            tbElt2.AllowWordWrap = true;
            tvb.AddChild(tbElt2);
            // The label binding is fully configured before Bind runs: it is two-way, with its sync
            // mode set and no converter, so the string passes between the text block and the
            // property unchanged.
            labelBinding = new DataBinding(tbElt2, "UITextBlockText", this, PropertyNameStringTextValue, systemProvider);
            labelBinding.BindMode = BindingMode.TwoWay;
            labelBinding.TwoWaySyncMode = TwoWayBindingSyncMode.TargetToSourceOnDetach;
            labelBinding.DataConverter = null;
            labelBinding.Bind();
        }

        private void ToopTipButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button btn = (Button)sender;
            // Any EditablePropertyModel, including subclasses, opens the popup; a null
            // DataContext opens nothing.
            if (btn.DataContext is EditablePropertyModel)
            {
                EditablePropertyModel editVm = (EditablePropertyModel)btn.DataContext;

                GenericPopupWindow popup = new GenericPopupWindow(editVm.PropertyToolTip, "jordan", systemProvider);
                ScreenManager.Ref.TransitionToNewScreenForControl(popup, null, null, null);
            }
        }

        private void OpenKeyboardButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Ignores clicks the input system already marks as handled, so a click consumed
            // elsewhere does not open the keyboard.
            if (e.InputSystem.Handled)
                return;
            // Starts the keyboard flow without awaiting it, so the handler returns at once and the
            // property changes later.
            HandleRenameGame(this.StringTextValueProperty.Value);
        }

        private async Task HandleRenameGame(string currentGameName)
        {
            IScreenKeyboardSystem screenKeyboardSystem = systemProvider.GetSystem<IScreenKeyboardSystem>();
            // The keyboard opens prefilled with the current value and set to alpha input.
            ScreenInputResult screenInputResult = await screenKeyboardSystem.ShowScreenKeyboard("Rename your game", "Choose a new name", currentGameName, ScreenInputType.alpha);
            // Cancelled or failed input leaves the property unchanged.
            if (screenInputResult.WasSuccess)
            {
                IThreadingSyncSystem syncSystem = systemProvider.GetSystem<IThreadingSyncSystem>();
                // The new value is applied through the sync system's registered action and not
                // directly after the await, so the property changes wherever that system runs its
                // actions.
                syncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
                {
                    this.StringTextValueProperty.Value = screenInputResult.Result;
                }));
            }
        }

        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            sourceIntent = intent;
        }
        
        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);
            // A return without an intent leaves the value as it is.
            if (intent == null)
                return;
            // Only code 70 carries a new string, and any other code is ignored. ResultValue must
            // be a string or null, or the cast throws.
            if (intent.IntCode == 70)
            {
                this.StringTextValueProperty.Value = (string)intent.ResultValue;
            }
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // The text starts as "Hello!" until it is set, bound or replaced from the keyboard.
            StringTextValueMetaData = CreateProperty<string>(StringPropertyEditorButton.PropertyNameStringTextValue, "category", "description", true, "Hello!");
            StringTextValueProperty = GetProperty(StringTextValueMetaData, false);
        }
    }
}
