/*
 * Builds the editor row for a string property in the UI editor, along with the handlers its
 * buttons call. The panel holds a text editor button bound two-way to StringValue, plus a small
 * connect button. When the component's TextPropertyBound is true, an indicator button covers part
 * of the editor and a full-cable icon appears with the empty one. Clicking the indicator shows a
 * popup naming the property the text is connected to. Clicking the connect button opens a property
 * picker on a newly activated screen layer.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Structures;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.ContentTypes;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor.UIEditorPropertyEditors
{
	public class UIEditorStringEditorPanel : UIControl
	{
		UIEditorComponentViewModel ComponentVM;
		public UIEditorStringEditorPanel(EditableStringPropertyModel propVM, UIEditorComponentViewModel componentVM, ISystemProvider systemProvider) : base(systemProvider)
		{
			ComponentVM = componentVM;
			var stringpropbutton = new StringPropertyEditorButton(systemProvider);
			// nameof yields only the name "StringValue", so the binding reads from whatever data
			// context the panel has, not from the propVM instance passed in.
			var dataB = new DataBinding("StringPropertyEditorPanel_TextValue", nameof(propVM.StringValue), systemProvider);
			dataB.BindMode = BindingMode.TwoWay;
			// The binding is two-way so edits in the button flow back to StringValue, and this
			// sync mode lets view model changes refresh the binding.
			dataB.TwoWaySyncMode = TwoWayBindingSyncMode.ViewModelChangeCausesThisBindingToUpdate;
			stringpropbutton.AddBinding(dataB);
			AddChild(stringpropbutton);

			Button connectedIndicatorButton = new Button(systemProvider);
			// The indicator is visible only while the component's text property is bound, and it
			// is again resolved by name.
			connectedIndicatorButton.AddBinding(new DataBinding(UIControl.PropertyNameIsVisible, nameof(componentVM.TextPropertyBound), systemProvider));
			connectedIndicatorButton.UIStyleVariant = 4; //Fancy skin
			connectedIndicatorButton.Width = 0.75f;
			// An X of 0.25 plus a width of 0.75 reaches the right edge, covering the editor's
			// right three quarters while bound, so clicks there reach the cancel handler.
			connectedIndicatorButton.X = 0.25f;
			connectedIndicatorButton.AddEventBinding(new SimpleEventBinding(nameof(UIEditorStringEditorPanelVM.CancleButton_ButtonClicked), nameof(connectedIndicatorButton.ButtonClicked), systemProvider));
			stringpropbutton.AddChild(connectedIndicatorButton);

			Button connectTextTempButton = new Button(systemProvider);
			
			connectTextTempButton.UIStyleVariant = 0; //default style;
			connectTextTempButton.X = 0.01f;
			connectTextTempButton.Width = 0.25f;
			connectTextTempButton.AddEventBinding(new SimpleEventBinding(nameof(UIEditorStringEditorPanelVM.ConnectTextTempButton_ButtonClicked), nameof(connectTextTempButton.ButtonClicked), systemProvider));
			AddChild(connectTextTempButton);

			var cableImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("connect_empty");
			SpriteImagePanel setButtonIcon = new SpriteImagePanel(cableImage, systemProvider);
			connectTextTempButton.AddChild(setButtonIcon);

			var fullCableImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("connect_full");
			var connectedIndicator = new SpriteImagePanel(fullCableImage, systemProvider);
			// This uses the same TextPropertyBound binding as the indicator button, so the
			// full-cable icon is shown exactly while the text is bound.
			connectedIndicator.AddBinding(new DataBinding(UIControl.PropertyNameIsVisible, nameof(componentVM.TextPropertyBound), systemProvider));
			connectTextTempButton.AddChild(connectedIndicator);

		}
	}

	public class UIEditorStringEditorPanelVM : BasePropertyChangeNotifier
	{
		ISystemProvider systemProvider;
		UIEditorModel Uimodel;
		public UIEditorStringEditorPanelVM(UIEditorModel uimodel, ISystemProvider systemProvider)
		{
			this.systemProvider = systemProvider;
			Uimodel = uimodel;
		}

		public void CancleButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
		{
			Button me = (Button)sender;
			// Marking the input handled first keeps the click from being processed further by
			// other input handling.
			e.InputSystem.Handled = true; //We handled things here.
			// Uimodel.SelectedControl must be non-null here, and its bound property name is placed
			// on its own line between the two newlines of the message.
			var boundTo = Uimodel.SelectedControl.TextBoundToPropertyName;
			var modal = new GenericPopupWindow("This property is connected to " + Environment.NewLine + boundTo+ Environment.NewLine + "so you can't set it. Clear the connection if you want to set it.", "connect_full", systemProvider);
			((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(modal, null, null, null);
		}

		public void ConnectTextTempButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
		{
			e.InputSystem.Handled = true; //We handled things here.

			// Each click builds a fresh picker view model from the level editor model.
			var vm = new UIMagicPropertyViewModel(Uimodel.levelEditorModel, systemProvider);
			var magicPropPicker = new UIMagicPropertyPicker(systemProvider);
			magicPropPicker.DataContext = vm;
			// The picker goes onto a newly activated screen layer, which then becomes the target
			// of a transition with intent 66 and no payload.
			var newScreenLayer = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
			newScreenLayer.Ref.AddChild(magicPropPicker);
			var trans = new TransitionIntent(66, null);
			((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(newScreenLayer, null, null, trans);

		}
	}

}
