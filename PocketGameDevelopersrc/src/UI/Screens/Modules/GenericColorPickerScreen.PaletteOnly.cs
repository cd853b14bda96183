using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.Modules;

/// <summary>
/// Shows a titled palette of colors. Each swatch is a button coloured from its list item.
/// </summary>
class GenericColorPickerScreen : UIControl
{
	private GenericColorPickerModel model;
	public GenericColorPickerScreen(GenericColorPickerModel model, ISystemProvider systemProvider) : base(systemProvider)
	{
		this.model = model;
		createUI();
	}

	private void createUI()
	{
		UIStyleVariant = 1;

		ExitButton exitButton = new ExitButton(systemProvider);
		AddChild(exitButton);

		ScrollPanel mainScrollPanel = new ScrollPanel(systemProvider);
		mainScrollPanel.VerticalScrollEnabled = true;
		mainScrollPanel.Width = 0.95f;
		mainScrollPanel.Height = 0.8f;
		mainScrollPanel.Y = 0.1f;
		mainScrollPanel.X = 0.025f;
		AddChild(mainScrollPanel);

		FlowPanel colorList = new FlowPanel(systemProvider);
		colorList.HeightType = DimensionType.AutoGrow;
		colorList.VerticalFlowSpacing = 0.01f;
		colorList.HorizontalFlowSpacing = 0.01f;
		// The list is re-read when ColorPalette is replaced, since the model raises a change for
		// that property.
		colorList.AddBinding(new DataBinding("ItemsSource", nameof(GenericColorPickerModel.ColorPalette), systemProvider));
		colorList.ItemsSourceTemplate = new UITemplateSelector((dataContext, uiControl) =>
		{
			Button b = new Button(systemProvider);
			// This binding takes no property path and converts through ToColor. The swatch colour
			// therefore comes from the item itself.
			DataBinding db = new DataBinding("BackgroundSkinColor", new ToColor());
			b.AddBinding(db);
			b.Width = 0.1f;
			b.Height = 0.1f;
			// The handler is looked up by name on the swatch's data context when the button is
			// clicked.
			b.AddEventBinding(new SimpleEventBinding(nameof(PlaymodeColorPickerModel.AcceptColor), "ButtonClicked", systemProvider));
			return b;
		});
		// Width 0.8 at X 0.1 centres the swatch grid inside the scroll panel.
		colorList.Width = 0.8f;
		colorList.X = 0.1f;
		mainScrollPanel.AddChild(colorList);

		TextBlock titleText = new TextBlock(systemProvider);
		titleText.AddBinding(new DataBinding("UITextBlockText", nameof(GenericColorPickerModel.TitleBarText), systemProvider));
		// This fixed text is what shows unless a binding on the block replaces it.
		titleText.Text = "Select Color";
		titleText.TextHorizontalJustification = HorizontalAlignment.Center;
		titleText.TextVerticalJustfication = VerticalAlignment.Center;
		titleText.Width = 0.8f;
		titleText.Height = 0.1f;
		AddChild(titleText);
	}
}
