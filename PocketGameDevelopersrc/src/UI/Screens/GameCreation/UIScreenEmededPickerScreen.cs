/*
 * Builds a narrow side panel that lists the scene picker model's UI screens as buttons in a
 * vertically scrolling stack, plus a one-button context menu. The control is set as the stack
 * panel's item template, and ConstructForData builds the button for one data item. The constructor
 * hands the context menu and the container that holds it to the model, which positions the menu
 * through the bound UIContextMenuYPos and receives its rename and press events.
 */
using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Input;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
	internal class UIScreenEmededPickerScreen : UIControl, IUITemplateSelector
	{
        PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule.ContextMenuPanel contextMenu;

		public Button lastPuhsedGameButton;

		public UIControl measurmentForContextMenu2;

		private StackPanel UIScreencontainerFlow;

		public UIScreenEmededPickerScreen(PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models.ScenePickerModel scenePickerModel, CaldaTra.Engine.Systems.ISystemProvider systemProvider) : base(systemProvider)

		{
			base.X = 0.8f;
			base.Y = 0.19f;
			base.Width = 0.2f;
			this.UIStyleVariant = 5;

			ScrollPanel scrollPanel = new ScrollPanel(systemProvider);
			scrollPanel.VerticalScrollEnabled = true;
			scrollPanel.Y = 0.175f;
			scrollPanel.Height = 0.625f;
			this.AddChild(scrollPanel);

			UIControl Panelcontainer = new UIControl(systemProvider);
			Panelcontainer.HeightType = CaldaTra.UI.DimensionType.FromFixed;
			scrollPanel.AddChild(Panelcontainer);
			this.UIScreencontainerFlow = new StackPanel(systemProvider);
			this.UIScreencontainerFlow.HeightType = CaldaTra.UI.DimensionType.FromFixed;
			this.UIScreencontainerFlow.Direction = StackPanelDirection.Vertical;
			this.UIScreencontainerFlow.StackSpacing = 0.01f;

			// ItemsSource follows the model's UIScreens property, so the buttons in the stack
			// track that collection.
			this.UIScreencontainerFlow.AddBinding(new DataBinding(nameof(this.UIScreencontainerFlow.ItemsSource), nameof(scenePickerModel.UIScreens), systemProvider));
			this.UIScreencontainerFlow.ItemsSourceTemplate = this;
			Panelcontainer.AddChild(this.UIScreencontainerFlow);

			measurmentForContextMenu2 = new UIControl(systemProvider);
			Panelcontainer.AddChild(measurmentForContextMenu2);
			ContextMenuPanel contextMenu = new ContextMenuPanel(systemProvider);
			// Clicking the one visible button starts the model's rename process; pressing it goes
			// to the model's handleInputPressed.
			contextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding(nameof(scenePickerModel.startAsyncRenameProcessForUI), nameof(contextMenu.upperLeftButton.ButtonClicked), systemProvider));
			contextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding(nameof(scenePickerModel.handleInputPressed), nameof(contextMenu.upperLeftButton.ButtonPressed), systemProvider));
			// The other three buttons are hidden, leaving only the upper-left action.
			contextMenu.lowerLeftButton.IsVisible = false;
			contextMenu.upperRightButton.IsVisible = false;
			contextMenu.lowerRightButton.IsVisible = false;
			contextMenu.Width = 0.9f;
			contextMenu.Height = 0.25f;
			// The model keeps this container and the menu so it can place and show the menu
			// itself, while the menu's Y is bound to the model's UIContextMenuYPos.
			scenePickerModel.measurmentForContextMenuForUI = this.measurmentForContextMenu2;
			contextMenu.AddBinding(new DataBinding(UIControl.PropertyNameY, nameof(scenePickerModel.UIContextMenuYPos), systemProvider));
			this.measurmentForContextMenu2.AddChild(contextMenu);

			scenePickerModel.contextMenuForUI = contextMenu;
		}

		public UIControl ConstructForData(object dataContext, UIControl parent)
		{
			Button RootButton = new Button(base.systemProvider);
			ImagePanel imagePanel = new ImagePanel(base.systemProvider);
			// The icon image, its source and the caption below are bound by property name to
			// SceneIconTexture, SceneIconTextureSource and SceneFriendlyName.
			imagePanel.AddBinding(new CaldaTra.Engine.Binding.DataBinding("UIImagePanelImage", "SceneIconTexture", base.systemProvider));
			imagePanel.AddBinding(new CaldaTra.Engine.Binding.DataBinding("UIImageSource", "SceneIconTextureSource", base.systemProvider));
			imagePanel.Width = 0.9f;
			imagePanel.Height = 0.8f;
			imagePanel.Y = 0;
			RootButton.AddChild(imagePanel);
			TextBlock textBlock = new TextBlock(base.systemProvider);
			textBlock.AddBinding(new CaldaTra.Engine.Binding.DataBinding("UITextBlockText", "SceneFriendlyName", base.systemProvider));
			textBlock.TextVerticalJustfication = 
				CaldaTra.UI.VerticalAlignment.FromCenter;
			textBlock.TextHorizontalJustification = 
				CaldaTra.UI.HorizontalAlignment.FromCenter;
			RootButton.AddChild(textBlock);
			RootButton.X = 0.05f;
			RootButton.Width = 0.9f;
			RootButton.Height = 0.25f;
			RootButton.UIStyleVariant = 3;
			// The press is routed by name to a handler called RootButton_ButtonPressed rather than
			// handled in this control.
			RootButton.AddEventBinding(new SimpleEventBinding("RootButton_ButtonPressed", nameof(RootButton.ButtonPressed), systemProvider));

			return RootButton;
		}

	}
}
