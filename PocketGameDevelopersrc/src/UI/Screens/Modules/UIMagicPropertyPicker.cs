/*
 * A full-screen picker that lists the Properties of its data context and returns the chosen one to
 * the screen that opened it. TransitionedToWithIntent stores the incoming intent. Picking a
 * property, or pressing the clear button, fills that intent's result and transitions back with it.
 * The flow panel uses this control as its item template, so ConstructForData builds one button per
 * property, and a help button opens a popup about connecting properties.
 */
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class UIMagicPropertyPicker : UIControl, IUITemplateSelector
    {
        private FlowPanel propertyStack;

        /// <summary>
        /// The intent received on arrival. Both result buttons write into it, so the screen must be
        /// entered with an intent before either button is used.
        /// </summary>
        private TransitionIntent sourceIntent;

        public UIMagicPropertyPicker(CaldaTra.Engine.Systems.ISystemProvider systemProvider) : base(systemProvider)
        {
            this.ConstructUI();
        }

        private void ConstructUI()
        {
            UIControl background = new UIControl(this.systemProvider);
            background.UIStyleVariant = 4;

            this.AddChild(background);

            // Margins of 0.025 plus a size of 0.95 leave equal gaps on all four sides.
            UIControl container = new UIControl(this.systemProvider);

            container.UIStyleVariant = 1;
            container.Width = 0.95f;
            container.Height = 0.95f;
            container.X = 0.025f;
            container.Y = 0.025f;

            this.AddChild(container);


            var tooltipImage = new Button(this.systemProvider);

            tooltipImage.X = 0.2f;
            tooltipImage.HorizontalAlignment = HorizontalAlignment.middle;
            tooltipImage.Y = 0.025f;
            tooltipImage.Height = 0.15f;
            tooltipImage.Width = 0.075f;

            tooltipImage.ButtonClicked += this.tooltipclicked;

            this.AddChild(tooltipImage);

            // Icon for the help button, loaded by its special name.
            CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.SpriteImage> image = systemProvider.GetSystem<CaldaTra.Engine.Systems.IAssetCacheSystem>()
                                                                                                   .LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("heart");

            SpriteImagePanel tooltipPanel = new SpriteImagePanel(image, systemProvider);

            tooltipPanel.X = 0.2f;
            tooltipPanel.Y = 0.2f;
            tooltipPanel.Width = 0.6f;
            tooltipPanel.HeightType = DimensionType.FillParentBasedOnGenericRatio;
            tooltipPanel.Height = 0.6f;

            tooltipImage.AddChild(tooltipPanel);


            TextBlock headerText = new TextBlock(this.systemProvider);

            headerText.X = 0.2f;
            headerText.Y = 0.01f;
            headerText.Text = "Pick something to connect to";
            headerText.Width = 0.5f;
            headerText.TextHorizontalJustification = HorizontalAlignment.left;

            container.AddChild(headerText);

            ScrollPanel panel = new ScrollPanel(this.systemProvider);

            panel.VerticalScrollEnabled = true;

            panel.Y = 0.1f;
            panel.X = 0.0f;
            panel.Width = 1.0f;
            panel.Padding = new Microsoft.Xna.Framework.Vector4(0.045f, 0.1f, 0.0f, 0.0f);
            container.AddChild(panel);

            this.propertyStack = new FlowPanel(this.systemProvider);

            this.propertyStack.Direction = StackPanelDirection.vertical;
            this.propertyStack.WidthType = DimensionType.Static;
            this.propertyStack.HorizontalFlowSpacing = 0.01f;
            this.propertyStack.VerticalFlowSpacing = 0.01f;

            // Items come from the data context's Properties. Because this control is the template
            // selector, each item is built by ConstructForData.
            this.propertyStack.AddBinding(new DataBinding("ItemsSource", "Properties", this.systemProvider));

            this.propertyStack.ItemsSourceTemplate = this;

            panel.AddChild(this.propertyStack);

            var clearBindingButton = new Button(this.systemProvider);

            clearBindingButton.X = 0.09f;
            clearBindingButton.HorizontalAlignment = HorizontalAlignment.middle;
            clearBindingButton.Y = 0.025f;
            clearBindingButton.Height = 0.1f;
            clearBindingButton.Width = 0.1f;
            clearBindingButton.UIStyleVariant = 2;
            clearBindingButton.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(57, 65, 75);

            clearBindingButton.ButtonClicked += this.ClearBindingButton_ButtonClicked;

            container.AddChild(clearBindingButton);


            var text = new TextBlock(this.systemProvider);

            text.Text = "Clear Connection";

            text.TextVerticalJustfication = VerticalAlignment.bottom;
            text.TextHorizontalJustification = HorizontalAlignment.left;
            text.AllowWordWrap = true;

            clearBindingButton.AddChild(text);

            ExitButton exitButton = new ExitButton(this.systemProvider);

            container.AddChild(exitButton);
        }

        private void ClearBindingButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Clearing is reported as Cancel with the string "clear" as the result value, which
            // sets it apart from a Success that carries a property.
            this.sourceIntent.IntentResult = TransitionIntentResult.Cancel;
            this.sourceIntent.ResultValue = "clear";

            this.ScreenManager.Ref.TransitionBackReturningIntent(null, null, this.sourceIntent, true);
        }

        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            Button button = new Button(this.systemProvider);

            // The cast throws InvalidCastException for an item that is not an
            // EditablePropertyModel. The label is bound to PropertyFriendlyName rather than set
            // from this value.
            EditablePropertyModel data = (EditablePropertyModel)dataContext;

            TextBlock text = new TextBlock(this.systemProvider);

            text.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", this.systemProvider));

            text.TextVerticalJustfication = VerticalAlignment.bottom;
            text.TextHorizontalJustification = HorizontalAlignment.left;
            text.AllowWordWrap = true;

            button.AddChild(text);

            button.Width = 0.225f;
            button.Height = 0.175f;
            button.UIStyleVariant = 3;


            button.ButtonClicked += this.RootButton_ButtonClicked;

            return button;
        }

        private void RootButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button senderButton = (Button)sender;

            // The chosen property is read from the clicked button's DataContext, not captured when
            // the button was built.
            EditablePropertyModel property = (EditablePropertyModel)senderButton.DataContext;

            this.sourceIntent.IntentResult = TransitionIntentResult.Success;
            this.sourceIntent.ResultValue = property;

            // Transitions back with the filled intent so the opening screen receives the property.
            this.ScreenManager.Ref.TransitionBackReturningIntent(null, null, this.sourceIntent, true);
        }

        private void tooltipclicked(object sender, ScreenLocationClickedArgs e)
        {
            GenericPopupWindow screen = new GenericPopupWindow("Connecting properties makes the value of the property driven by the thing in game." + Environment.NewLine + "For example, if you connect isVisible to touchingNPC the thing that you connect will become visible when ever you touch an NPC.", "charles", this.systemProvider);
            this.ScreenManager.Ref.TransitionToNewScreenForControl(screen);
        }

        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);

            // Stored so the result buttons can answer the screen that opened this one.
            this.sourceIntent = intent;
        }
    }
}
