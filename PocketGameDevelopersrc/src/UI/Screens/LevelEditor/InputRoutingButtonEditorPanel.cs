/*
 * Lets the user choose an input-routing action string for the edited component, showing the
 * current value and picking a new one on a separate screen. InitializeProperties creates the
 * string property behind ActionValue, and the constructor binds a text label one way to it, so
 * changes to the property update the label. The triangle button fills a ButtonActionPickerModel
 * with six action names, puts a ButtonActionPickerScreen on a newly activated screen and
 * transitions there with an ActionPicker intent. When that screen returns the intent with Yes,
 * TransitionReturnedWithIntentResult copies the chosen string into the UIEditorComponentViewModel
 * data context and into the property. The label button opens an explanatory popup.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    public class InputRoutingButtonEditorPanel : UIControl
    {
        //editor plumbing
        IAssetCacheSystem assetCache;

        //properties
        public const string PropertyNameActionValue = "ActionEditorPanel_action";
        /// <summary>
        /// actionPropertyValue is assigned only in InitializeProperties, so ActionValue reads and
        /// writes work only after that call.
        /// </summary>
        PropertyMetadata<string> ActionValueMetaData;
        Property<string> actionPropertyValue;
        public string ActionValue { get { return actionPropertyValue.Value; } set { actionPropertyValue.Value = value; } }


        public InputRoutingButtonEditorPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            //first we define and build the panel with the action name
            UIControl actionNameStack = new StackPanel(systemProvider);
            actionNameStack.Width = 1f;//622 represent 100% of the editor panel
            actionNameStack.Height = 1f;
            actionNameStack.X = 0.01f;
            actionNameStack.Y = 0f;
            ((StackPanel)actionNameStack).Direction = StackPanelDirection.Horizontal;
            AddChild(actionNameStack);

            UIControl actionText = new TextBlock(systemProvider);
            ((TextBlock)actionText).Text = "Action: ";
            actionText.UIStyleVariant = UIStyles.TitleTextStyle;
            ((TextBlock)actionText).TextVerticalJustfication = VerticalAlignment.Center;


            UIControl toolTipButton = new Button(systemProvider);
            ((Button)toolTipButton).ButtonClicked += ToopTipButton_ButtonClicked;
            toolTipButton.Width = 0.4f;
            toolTipButton.AddChild(actionText);
            actionNameStack.AddChild(toolTipButton);

            UIControl panel = new UIControl(systemProvider);
            panel.UIStyleVariant = UIStyles.PanelStyle;
            panel.Width = 0.4f;
            panel.BackgroundSkinColor = new Color(150, 150, 150);

            actionNameStack.AddChild(panel);

            UIControl orientationNameText = new TextBlock(systemProvider);
            ((TextBlock)orientationNameText).Text = "A Button";
            orientationNameText.UIStyleVariant = UIStyles.TitleTextStyle;
            ((TextBlock)orientationNameText).TextVerticalJustfication = VerticalAlignment.Center;


            // The source is this control's property named PropertyNameActionValue, and the target
            // is the label's UITextBlockText.
            DataBinding textBinding = new DataBinding(orientationNameText, "UITextBlockText", this, PropertyNameActionValue, systemProvider);
            // One way: property changes reach the label, and nothing on the label flows back into
            // the property.
            textBinding.BindMode = BindingMode.OneWay;
            textBinding.TwoWaySyncMode = TwoWayBindingSyncMode.BindingValueChanged;
            textBinding.Bind();


            panel.AddChild(orientationNameText);



            //the button for the type of orientation sensor
            UIControl orientationSensorButton = new Button(systemProvider);
            orientationSensorButton.UIStyleVariant = UIStyles.PanelStyle;
            orientationSensorButton.BackgroundSkinColor = new Color(150, 150, 150);
            ((Button)orientationSensorButton).ButtonPressed += PropertyCheckBox_ButtonPressed;
            ((Button)orientationSensorButton).ButtonClicked += ChangeButton_ButtonClicked;
            orientationSensorButton.Width = 0.2f;

            //the sprite for the button
            ObjectHandle<SpriteImage> expandIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_tri");
            //the size does not matter on this because it will fit into the height of the parent
            UIControl optionsIconImage = new SpriteImagePanel(expandIcon, systemProvider);
            optionsIconImage.X = 0.2f;
            optionsIconImage.Y = 0.2f;
            optionsIconImage.Width = 0.6f;
            optionsIconImage.HeightType = DimensionType.Scaled;
            optionsIconImage.Height = 0.6f;
            orientationSensorButton.AddChild(optionsIconImage);

            actionNameStack.AddChild(orientationSensorButton);
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
        }

        private void ToopTipButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;

            //build an instance of the toolTip
            GenericPopupWindow tooltip = new GenericPopupWindow("This sets the type of action in the game the button will have.", "charles", systemProvider);
            // Shows the tooltip as its own screen through this control's screen manager, with the
            // remaining arguments left null.
            base.ScreenManager.Ref.TransitionToNewScreenForControl(tooltip, null, null, null);
        }

        private void PropertyCheckBox_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button button = (Button)sender;
        }


        private void ChangeButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;

            // These six strings become the picker's rows. The one clicked comes back unchanged as
            // the intent's ResultValue, which is the value that gets stored.
            ButtonActionPickerModel modelDescriptor = new ButtonActionPickerModel();
            modelDescriptor.OptionNames.Add("PGDLeft");
            modelDescriptor.OptionNames.Add("PGDRight");
            modelDescriptor.OptionNames.Add("PGDUp");
            modelDescriptor.OptionNames.Add("PGDDown");
            modelDescriptor.OptionNames.Add("PGDA");
            modelDescriptor.OptionNames.Add("PGDB");

            ButtonActionPickerScreen pickerScreen = new ButtonActionPickerScreen(systemProvider);
            pickerScreen.DataContext = modelDescriptor;

            //build the new clean screen
            ObjectHandle<UIScreen> screenHandle = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
            screenHandle.Ref.AddChild(pickerScreen);

            // The ActionPicker code is what TransitionReturnedWithIntentResult checks to recognise
            // this picker's reply.
            TransitionIntent intent = new TransitionIntent((int)TransitionIntents.ActionPicker, null);
            ((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(screenHandle, null, null, intent);
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            //the property for the button action
            ActionValueMetaData = base.CreateProperty<string>(
                PropertyNameActionValue,
                "category",
                "description",
                true,
                string.Empty,
                "none"
                );
            actionPropertyValue = this.GetProperty<string>(ActionValueMetaData);
        }

        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);
            // Returns without an intent are ignored. Cancel results and other intent codes fail
            // the check below and change nothing.
            if (intent == null)
                return;

            //handle the return value for the action picker
            if (intent.IntCode == (int)TransitionIntents.ActionPicker && intent.IntentResult == TransitionIntentResult.Yes)
            {
                // The type must match UIEditorComponentViewModel exactly; a derived type or any
                // other data context leaves both values unchanged.
                if (base.DataContext.GetType() == typeof(UIEditorComponentViewModel))
                {
                    UIEditorComponentViewModel model = (UIEditorComponentViewModel)base.DataContext;
                    model.InputroutingAction = (string)intent.ResultValue;
                    // Setting the property also refreshes the label through the one-way binding.
                    this.actionPropertyValue.Value = (string)intent.ResultValue;
                }
            }
        }
    }
}
