/*
 * Shows and edits the shape style of a selected in-game UI component. The panel has a Shape
 * caption that opens an explanatory popup, a box showing the current style name, and a button that
 * opens a picker listing the five style names. The box's text is bound two-way to this panel's own
 * string property. The picker opens on a new screen with intent code 63; when that transition
 * returns successfully, TransitionReturnedWithIntentResult maps the chosen name to a style number
 * and writes it to the component, its view model and the displayed property. The result is applied
 * only when DataContext is a UIEditorComponentViewModel.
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

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    public class UIStyleVariantOptionsPanel : UIControl
    {
        /// <summary>
        /// The picker offers these names in this order, and TransitionReturnedWithIntentResult maps
        /// each back to the number in its constant name, 0 to 4, so text and numbering must stay in
        /// step.
        /// </summary>
        public const string stylevariant0 = "Invisible";
        public const string stylevariant1 = "Square";
        public const string stylevariant2 = "Soft Corners";
        public const string stylevariant3 = "Rounded";
        public const string stylevariant4 = "Outline";

        IAssetCacheSystem assetCache;

        public UIStyleVariantOptionsPanel(CaldaTra.Engine.Systems.ISystemProvider systemProvider) : base(systemProvider)
        {
            var asset = systemProvider.GetSystem<CaldaTra.Engine.Systems.IAssetCacheSystem>();
            var stackPanel = new StackPanel(systemProvider);
            stackPanel.Width = 1.0f;
            stackPanel.Height = 1.0f;
            stackPanel.X = 0.01f;
            stackPanel.Y = 0.0f;
            stackPanel.Direction = StackPanelDirection.Horizontal;
            AddChild(stackPanel);

            var textBlock = new TextBlock(systemProvider);
            textBlock.Text = "Shape: ";
            textBlock.UIStyleVariant = (int)UIStyle.Invisible;
            textBlock.TextVerticalJustfication = VerticalAlignment.Center;

            var infoButton = new Button(systemProvider);
            infoButton.ButtonClicked += ToopTipButton_ButtonClicked;
            // The caption button, info box and change button take 0.4 + 0.4 + 0.2 = 1.0 of the
            // row.
            infoButton.Width = 0.4f;
            infoButton.AddChild(textBlock);

            stackPanel.AddChild(infoButton);

            //infobox

            var propertyInfoBox = new UIControl(systemProvider);
            propertyInfoBox.UIStyleVariant = (int)UIStyle.Square;
            propertyInfoBox.Width = 0.4f;
            propertyInfoBox.BackgroundSkinColor = new Color(150, 150, 150);
            stackPanel.AddChild(propertyInfoBox);


            var actionText = new TextBlock(systemProvider);
            actionText.UIStyleVariant = (int)UIStyle.Invisible;
            actionText.TextVerticalJustfication = VerticalAlignment.Center;
            // The label's source is this panel's own property named PropertyNameActionValue, so
            // any write to ActionValue or actionPropertyValue updates the text; Bind() must be
            // called explicitly to activate it.
            DataBinding actionBinding = new DataBinding(actionText, "UITextBlockText", this, PropertyNameActionValue, systemProvider);
            actionBinding.BindMode = BindingMode.TwoWay;
            actionBinding.TwoWaySyncMode = TwoWayBindingSyncMode.BindingSyncsToComponent;
            actionBinding.Bind();
            propertyInfoBox.AddChild(actionText);


            var changeButton = new Button(systemProvider);
            changeButton.UIStyleVariant = (int)UIStyle.Square;
            changeButton.BackgroundSkinColor = new Color(150, 150, 150);
            changeButton.ButtonPressed += PropertyCheckBox_ButtonPressed;
            changeButton.ButtonClicked += ChangeButton_ButtonClicked;
            changeButton.Width = 0.2f;
            ObjectHandle<SpriteImage> changeButtonImageHandle = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_tri");
            var changeButtonImage = new SpriteImagePanel(changeButtonImageHandle, systemProvider);
            changeButtonImage.X = 0.2f;
            changeButtonImage.Y = 0.2f;
            changeButtonImage.Width = 0.6f;
            changeButtonImage.HeightType = DimensionType.ManualSpecifiedAsPercent;
            changeButtonImage.Height = 0.60f;
            changeButton.AddChild(changeButtonImage);
            stackPanel.AddChild(changeButton);

            

        }

        public override void Update(GameTime time)
        {


            base.Update(time);
        }

        private void ToopTipButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var button = (Button)sender;

            // Opened through the global ScreenManager.Ref rather than the sender's screen manager.
            GenericPopupWindow popup = new GenericPopupWindow("This sets the type of action in the game the button will have.", "morgan",systemProvider);
            
            ScreenManager.Ref.TransitionToNewScreenForControl(popup, null, null, null);
        }

        private void PropertyCheckBox_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            var button = (Button)sender;
            


        }

        /// <summary>
        /// Fills a picker model with the five names in constant order, then hosts the picker on a
        /// newly activated screen. The choice comes back as a transition result, not as a return
        /// value here.
        /// </summary>
        private void ChangeButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var button = (Button)sender;

            ButtonActionPickerModel popupModel = new ButtonActionPickerModel();
            popupModel.OptionNames.Add(stylevariant0);
            popupModel.OptionNames.Add(stylevariant1);
            popupModel.OptionNames.Add(stylevariant2);
            popupModel.OptionNames.Add(stylevariant3);
            popupModel.OptionNames.Add(stylevariant4);

            ButtonActionPickerScreen popup = new ButtonActionPickerScreen(systemProvider);
            popup.DataContext = popupModel;

            // A blank screen is activated first so the picker can be added to it before the
            // transition starts.
            var newWindowHandle = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();


            newWindowHandle.Ref.AddChild(popup);

            // 63 is the same code TransitionReturnedWithIntentResult checks, so both must change
            // together.
            TransitionIntent intent = new TransitionIntent(63, null);

            ((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(newWindowHandle, null, null, intent);

        }

        #region PropertySupport

        /// <summary>
        /// Must equal the property name the constructor's label binding uses, or the box shows
        /// nothing.
        /// </summary>
        public const string PropertyNameActionValue = "ActionEditorPanel_Variant";        
        PropertyMetadata<string> ActionValueMetaData;        
        Property<string> actionPropertyValue;
        public string ActionValue
        {
            get { return actionPropertyValue.Value; }
            set { actionPropertyValue.Value = value; }
        }


        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Registers the string property under PropertyNameActionValue with the Square name
            // among its arguments; ActionValue depends on this running before it is read.
            ActionValueMetaData = CreateProperty<string>(PropertyNameActionValue, "category", "description", true,  string.Empty, UIStyleVariantOptionsPanel.stylevariant1);
            
            
            actionPropertyValue = GetProperty<string>(ActionValueMetaData, false);
            
        }

        #endregion

        /// <summary>
        /// Handles the picker's return: a null intent, a different code or a non-success result is
        /// ignored.
        /// </summary>
        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);
            if (intent == null)
                return;

            if (intent.IntCode == 63 && intent.IntentResult == TransitionIntentResult.Success)
            {
                // This is an exact type comparison, so a subclass of UIEditorComponentViewModel or
                // any other context leaves the result unapplied.
                if (DataContext.GetType() == typeof(UIEditorComponentViewModel))
                {
                    var editorStyle = (UIEditorComponentViewModel)DataContext;
                    var control = editorStyle.InGameUIControl;
                    // Starts at 1, so a result matching none of the names sets the Square number;
                    // for example, choosing Rounded matches the third check and gives 3.
                    int number = 1;

                    if ((string)intent.ResultValue == UIStyleVariantOptionsPanel.stylevariant1)
                        number = 1;
                    if ((string)intent.ResultValue == UIStyleVariantOptionsPanel.stylevariant2)
                        number = 2;
                    if ((string)intent.ResultValue == UIStyleVariantOptionsPanel.stylevariant3)
                        number = 3;
                    if ((string)intent.ResultValue == UIStyleVariantOptionsPanel.stylevariant4)
                        number = 4;
                    if ((string)intent.ResultValue == UIStyleVariantOptionsPanel.stylevariant0)
                        number = 0;

                    // The choice is written in three places: the live control's number, the view
                    // model's name string, and this panel's property, which updates the label
                    // through its binding.
                    control.UIStyleVariant = number;
                    editorStyle.StyleVariant = (string)intent.ResultValue;
                    
                    actionPropertyValue.Value = (string)intent.ResultValue;

                }

            }
        }
    }

    

}
