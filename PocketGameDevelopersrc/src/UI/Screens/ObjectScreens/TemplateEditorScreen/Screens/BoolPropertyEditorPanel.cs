/*
 * Edits one bool property as a row made of a name button and a checkbox button. The checkbox's
 * checkmark image is bound to this panel's BoolValue property, and each click on the checkbox
 * flips BoolValue. Pressing the checkbox darkens its first child image and releasing the click
 * sets it back to white. Clicking the name opens a popup showing the property's tooltip text, but
 * only when the row's data is an EditableBoolPropertyModel.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class BoolPropertyEditorPanel : UIControl
    {
        /// <summary>
        /// Name the BoolValue property is registered under; the checkmark binding refers to it by
        /// this name.
        /// </summary>
        public const string PropertyNameBoolValue = "BoolEditorPanel_bool";
        private PropertyMetadata<bool> BoolValueMetaData;
        private Property<bool> BoolValueProperty;

        public bool BoolValue
        {
            get
            {
                return BoolValueProperty.Value;
            }
            set
            {
                BoolValueProperty.Value = value;
            }
        }

        private DataBinding checkboxBinding;

        public BoolPropertyEditorPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            var assetCacheSys = systemProvider.GetSystem<IAssetCacheSystem>();
            // Horizontal row that fills the panel: the name button takes 0.7 of the width and the
            // checkbox takes 0.3.
            StackPanel BoolEditorPanelContainer = new StackPanel(systemProvider);
            BoolEditorPanelContainer.Width = 1f;
            BoolEditorPanelContainer.Height = 1f;
            BoolEditorPanelContainer.X = 0.01f;
            BoolEditorPanelContainer.Y = 0f;

            AddChild(BoolEditorPanelContainer);

            BoolEditorPanelContainer.Direction = StackPanelDirection.Horizontal;

            Button toolTipButton = new Button(systemProvider);
            toolTipButton.ButtonClicked += ToopTipButton_ButtonClicked;

            TextBlock property1TextBlock = new TextBlock(systemProvider);
            property1TextBlock.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));
            property1TextBlock.UIStyleVariant = 0;
            property1TextBlock.TextVerticalJustfication = VerticalAlignment.Middle;

            Button propertyCheckBox = new Button(systemProvider);
            // Press and click are handled separately so the press can darken the image and the
            // click can restore it and toggle the value.
            propertyCheckBox.ButtonPressed += PropertyCheckBox_ButtonPressed;
            propertyCheckBox.ButtonClicked += ChangeButton_ButtonClicked;

            toolTipButton.Width = 0.7f;
            toolTipButton.AddChild(property1TextBlock);
            BoolEditorPanelContainer.AddChild(toolTipButton);
            BoolEditorPanelContainer.AddChild(propertyCheckBox);

            propertyCheckBox.Width = 0.3f;

            // The drag handle image is added first, so it is Children[0] of the checkbox, which
            // the press and click handlers recolour; the checkmark is added later.
            ObjectHandle<SpriteImage> imageHandle = assetCacheSys.LoadAssetBySpecialName<SpriteImage>("icon_dragHandle");
            SpriteImagePanel dragImage = new SpriteImagePanel(imageHandle, systemProvider);
            propertyCheckBox.AddChild(dragImage);

            ObjectHandle<SpriteImage> imageCheckmarkHandle = assetCacheSys.LoadAssetBySpecialName<SpriteImage>("default_checkmark");
            SpriteImagePanel propertyCheckBoxCheckmark = new SpriteImagePanel(imageCheckmarkHandle, systemProvider);
            propertyCheckBoxCheckmark.Width = 0.7f;
            propertyCheckBoxCheckmark.WidthType = DimensionType.RelativeToWidth;
            propertyCheckBoxCheckmark.Height = 0.7f;
            propertyCheckBoxCheckmark.X = 0.25f;
            propertyCheckBoxCheckmark.Y = 0.15f;

          
            // Joins the checkmark's UIIsVisible to this panel's BoolValue; mode and sync settings
            // are set before Bind is called.
            checkboxBinding = new DataBinding(propertyCheckBoxCheckmark, "UIIsVisible", this, PropertyNameBoolValue, systemProvider);
            checkboxBinding.BindMode = BindingMode.OneWayToSource;
            checkboxBinding.TwoWaySyncMode = TwoWayBindingSyncMode.SyncWithRootValue;
            checkboxBinding.Bind();

            propertyCheckBox.AddChild(propertyCheckBoxCheckmark);

        }

        /// <summary>
        /// Compares exact runtime types, so only a DataContext whose type is exactly
        /// EditableBoolPropertyModel opens the tooltip popup, and subclasses do not.
        /// </summary>
        private void ToopTipButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button theButton = (Button)sender;

            if (theButton.DataContext.GetType() == typeof(Models.EditableBoolPropertyModel))
            {
                Models.EditablePropertyModel model = (Models.EditablePropertyModel)theButton.DataContext;
                GenericPopupWindow genericPopup = new GenericPopupWindow(model.PropertyToolTip, "morgan", systemProvider);
                ScreenManager.Ref.TransitionToNewScreenForControl(genericPopup, null, null, null);
            }

        }

        /// <summary>
        /// Darkens the checkbox's first child image while it is pressed.
        /// </summary>
        private void PropertyCheckBox_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button theButton = (Button)sender;
            SpriteImagePanel pressedImage = theButton.Children[0] as SpriteImagePanel;
            pressedImage.BackgroundSkinColor = Color.Black;
        }

        /// <summary>
        /// Sets the first child image back to white, then flips BoolValue.
        /// </summary>
        private void ChangeButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button theButton = (Button)sender;
            SpriteImagePanel pressedImage = theButton.Children[0] as SpriteImagePanel;
            pressedImage.BackgroundSkinColor = Color.White;

            if (BoolValue)
            {
                BoolValue = false;
            }
            else
            {
                BoolValue = true;
            }
        }

        /// <summary>
        /// Registers the BoolValue property under its constant name and keeps its value holder for
        /// the accessor.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            BoolValueMetaData = CreateProperty(PropertyNameBoolValue, "category", "description", true, string.Empty, true);

            BoolValueProperty = GetProperty(BoolValueMetaData);

        }

    }
}
