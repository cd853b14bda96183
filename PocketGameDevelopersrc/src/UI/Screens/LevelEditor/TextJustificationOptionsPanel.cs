using System;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// Panel showing how a text element's text is aligned, as "Vertical, Horizontal" (for example "Top, Left").
    /// The change button opens ButtonActionPickerScreen with the options, and the pick is applied
    /// to the selected UIEditorComponentViewModel (the DataContext).
    /// </summary>
    public class TextJustificationOptionsPanel : UIControl
    {
        // Only this panel opens the picker with this code, so only it acts on the return.
        const int pickerIntentCode = 64;

        /// <summary>
        /// The row is label 0.4, value box 0.4 and change button 0.2 wide, 1.0 in all, starting at
        /// X 0.01.
        /// </summary>
        public TextJustificationOptionsPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            StackPanel stackPanel = new StackPanel(systemProvider);
            stackPanel.X = 0.01f;
            stackPanel.Direction = StackPanelDirection.Horizontal;
            AddChild(stackPanel);

            TextBlock label = new TextBlock(systemProvider);
            label.Text = "Alignment: ";
            label.Width = 0.4f;
            label.TextVerticalJustfication = VerticalAlignment.Center;
            stackPanel.AddChild(label);

            UIControl valueBox = new UIControl(systemProvider);
            valueBox.UIStyleVariant = 1;
            valueBox.Width = 0.4f;
            valueBox.BackgroundSkinColor = new Color(150, 150, 150);
            stackPanel.AddChild(valueBox);

            TextBlock valueText = new TextBlock(systemProvider);
            valueText.TextVerticalJustfication = VerticalAlignment.Center;
            valueText.AllowWordWrap = true;
            // One-way binding from this panel's own property, so setting actionPropertyValue after
            // a pick is what updates the shown text.
            DataBinding valueBinding = new DataBinding(valueText, "UITextBlockText", this, PropertyNameActionValue, systemProvider);
            valueBinding.BindMode = BindingMode.SourceToTarget;
            valueBinding.Bind();
            valueBox.AddChild(valueText);

            Button changeButton = new Button(systemProvider);
            changeButton.UIStyleVariant = 1;
            changeButton.Width = 0.2f;
            changeButton.BackgroundSkinColor = new Color(150, 150, 150);
            changeButton.ButtonClicked += ChangeButton_ButtonClicked;
            stackPanel.AddChild(changeButton);

            SpriteImagePanel changeImage = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("sprTool_tri"), systemProvider);
            changeImage.X = 0.2f;
            changeImage.Y = 0.2f;
            changeImage.Width = 0.6f;
            changeImage.Height = 0.6f;
            changeButton.AddChild(changeImage);
        }

        private void ChangeButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            ButtonActionPickerModel pickerModel = new ButtonActionPickerModel();
            // Nine options, every vertical and horizontal pair, vertical first and joined by ", "
            // (for example "Bottom, Right"). The return path depends on this order and separator.
            foreach (string vertical in new string[] { "Top", "Center", "Bottom" })
            {
                foreach (string horizontal in new string[] { "Left", "Center", "Right" })
                {
                    pickerModel.OptionNames.Add(vertical + ", " + horizontal);
                }
            }
            ButtonActionPickerScreen picker = new ButtonActionPickerScreen(systemProvider);
            picker.DataContext = pickerModel;

            var pickerScreen = ScreenManager.Ref.ActivateNewScreen();
            pickerScreen.Ref.AddChild(picker);
            ScreenManager.Ref.TransitionToWithIntent(pickerScreen, null, null, new TransitionIntent(pickerIntentCode, null));
        }

        #region PropertySupport

        public const string PropertyNameActionValue = "ActionEditorPanel_Alignment";
        PropertyMetadata<string> ActionValueMetaData;
        Property<string> actionPropertyValue;

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            ActionValueMetaData = CreateProperty<string>(PropertyNameActionValue, "category", "description", true, string.Empty, string.Empty);
            actionPropertyValue = GetProperty<string>(ActionValueMetaData);
        }

        #endregion

        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);
            if (intent == null)
                return;

            // Any other code, or a result other than Success, leaves the element, the model and
            // the shown text unchanged.
            if (intent.IntCode == pickerIntentCode && intent.IntentResult == TransitionIntentResult.Success)
            {
                UIEditorComponentViewModel model = (UIEditorComponentViewModel)DataContext;
                string picked = (string)intent.ResultValue;
                // Splitting on ", " gives exactly [vertical, horizontal]. Each word must be a
                // member name of its enum for Enum.Parse to succeed.
                string[] parts = picked.Split(new string[] { ", " }, StringSplitOptions.None);
                // Unlike the image panel, the edited element here must itself be a TextBlock; the
                // cast throws otherwise.
                TextBlock text = (TextBlock)model.InGameUIControl;
                text.TextVerticalJustfication = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), parts[0]);
                text.TextHorizontalJustification = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), parts[1]);
                // The element, the model's stored text and the shown value are all set from the
                // same picked string.
                model.TextJustificationOption = picked;
                actionPropertyValue.Value = picked;
            }
        }
    }
}
