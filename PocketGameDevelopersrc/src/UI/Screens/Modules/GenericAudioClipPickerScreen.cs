/*
 * Builds a full-screen audio clip picker whose widgets send clicks to, and take their displayed
 * values from, a GenericAudioClipPickerModel through named data and event bindings. A top bar
 * holds a title prompt and the new sound, new song and clear buttons. Below it, a scrolling
 * FlowPanel uses this class as its template selector to build one tile for each entry of the
 * model's AllAudioClips list. A bottom panel holds Select and Edit. The model does the work behind
 * every button, and the screen forwards each frame's Update to it after its own.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.Modules;

/// <summary>
/// An audio clip picker that has all the standard organization/file management functions
/// </summary>
class GenericAudioClipPickerScreen : UIControl, IUITemplateSelector
{
	/// <summary>
	/// Intent codes a caller opens the picker with; every code but 42 shows the accept buttons.
	/// </summary>
	public enum ReturnCodes
	{
		SaveCodeReturn = 57,
	}

	/// <summary>
	/// Kept so the screen can forward Update and wire the back button; the other widgets only name
	/// its members in bindings.
	/// </summary>
	private GenericAudioClipPickerModel model;

	/// <summary>
	/// The model is stored before createUI runs, because createUI hands it to the back button and
	/// subscribes to its BackClicked handler.
	/// </summary>
	public GenericAudioClipPickerScreen(GenericAudioClipPickerModel model, ISystemProvider systemProvider) : base(systemProvider)
	{
		this.model = model;
		createUI();
	}

	private void createUI()
	{
		UIStyleVariant = 1;
		BackgroundSkinColor = new Color(230, 230, 230);

		#region Top Selection Area

		// The bar is 1.1 wide at X -0.05, so it overhangs its parent by 0.05 on each side;
		// starting at Y -0.01 with height 0.2 it ends at 0.19, just above the scroll area at 0.21.
		UIControl topSelectorBar = new UIControl(systemProvider);
		topSelectorBar.Height = 0.2f;
		topSelectorBar.Width = 1.1f;
		topSelectorBar.X = -.05f;
		topSelectorBar.Y = -.01f;
		topSelectorBar.UIStyleVariant = 5;
		AddChild(topSelectorBar);

		TextBlock selectSpritePrompt = new TextBlock(systemProvider);
		selectSpritePrompt.TextHorizontalJustification = HorizontalAlignment.Center;
		selectSpritePrompt.TextVerticalJustfication = VerticalAlignment.Center;
		// The prompt's visibility follows the model's ListIsEmpty, and its text comes from
		// TitleBar.
		selectSpritePrompt.AddBinding(new DataBinding("UIIsVisible", nameof(GenericAudioClipPickerModel.ListIsEmpty), systemProvider));
		selectSpritePrompt.Y = 0.01f;
		selectSpritePrompt.AddBinding(new DataBinding("UITextBlockText", nameof(GenericAudioClipPickerModel.TitleBar), systemProvider));
		AddChild(selectSpritePrompt);

		Button createNewButton = new Button(systemProvider);
		createNewButton.UIStyleVariant = 2;
		createNewButton.BackgroundSkinColor = new Color(41, 128, 185);
		// Clicking invokes the model's CreateNewAudio by name; using nameof keeps these binding
		// names in step with the model when members are renamed.
		createNewButton.AddEventBinding(new SimpleEventBinding(nameof(GenericAudioClipPickerModel.CreateNewAudio), "ButtonClicked", systemProvider));
		createNewButton.Width = 0.15f;
		createNewButton.Height = 0.8f;
		createNewButton.Y = 0.1f;
		createNewButton.X = 0.05f;

		SpriteImagePanel newSoundImage = new SpriteImagePanel(systemProvider);
		newSoundImage.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", nameof(GenericAudioClipPickerModel.NewSoundImage), systemProvider));
		newSoundImage.Width = 0.25f;
		newSoundImage.Height = 0.8f;
		newSoundImage.X = 0.05f;
		newSoundImage.Y = 0.1f;
		createNewButton.AddChild(newSoundImage);

		TextBlock newSpriteText = new TextBlock(systemProvider);
		newSpriteText.Text = "New Sound";
		newSpriteText.Y = 0.05f;
		newSpriteText.X = 0.3f;
		newSpriteText.Width = 0.65f;
		newSpriteText.Height = 0.9f;
		newSpriteText.TextVerticalJustfication = VerticalAlignment.Center;
		newSpriteText.TextHorizontalJustification = HorizontalAlignment.Center;
		createNewButton.AddChild(newSpriteText);

		topSelectorBar.AddChild(createNewButton);

		Button createNewMusicButton = new Button(systemProvider);
		createNewMusicButton.UIStyleVariant = 2;
		createNewMusicButton.BackgroundSkinColor = new Color(41, 128, 185);
		createNewMusicButton.AddEventBinding(new SimpleEventBinding(nameof(GenericAudioClipPickerModel.CreateNewMusicAudio), "ButtonClicked", systemProvider));
		// Visible only while the model's ShowMusic is true; X 0.225 places it one 0.15-wide button
		// plus a 0.025 gap to the right of the sound button at 0.05.
		createNewMusicButton.AddBinding(new DataBinding("UIIsVisible", nameof(GenericAudioClipPickerModel.ShowMusic), systemProvider));
		createNewMusicButton.Width = 0.15f;
		createNewMusicButton.Height = 0.8f;
		createNewMusicButton.X = 0.225f;
		createNewMusicButton.Y = 0.1f;

		SpriteImagePanel newMusicImage = new SpriteImagePanel(systemProvider);
		newMusicImage.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", nameof(GenericAudioClipPickerModel.NewMusicImage), systemProvider));
		newMusicImage.Width = 0.25f;
		newMusicImage.Height = 0.8f;
		newMusicImage.X = 0.05f;
		newMusicImage.Y = 0.1f;
		createNewMusicButton.AddChild(newMusicImage);

		TextBlock newTileText = new TextBlock(systemProvider);
		newTileText.Text = "New Song";
		newTileText.Y = 0.05f;
		newTileText.X = 0.3f;
		newTileText.Width = 0.65f;
		newTileText.Height = 0.9f;
		newTileText.TextVerticalJustfication = VerticalAlignment.Center;
		newTileText.TextHorizontalJustification = HorizontalAlignment.Center;
		createNewMusicButton.AddChild(newTileText);

		topSelectorBar.AddChild(createNewMusicButton);

		#endregion

		// The back button gets the model as its DataContext directly, and its click is wired with
		// a plain event subscription to model.BackClicked rather than an event binding.
		ExitButton backButton = new ExitButton(systemProvider);
		AddChild(backButton);
		backButton.DataContext = model;
		backButton.exitButton.ButtonClicked += model.BackClicked;

		// The scroll area runs from Y 0.21 to 0.81 (height 0.6), leaving room for the accept panel
		// at 0.85.
		ScrollPanel assetScroll = new ScrollPanel(systemProvider);
		assetScroll.VerticalScrollEnabled = true;
		assetScroll.Y = 0.21f;
		assetScroll.X = 0.05f;
		assetScroll.Height = 0.6f;
		AddChild(assetScroll);

		FlowPanel templatePanel = new FlowPanel(systemProvider);
		// AutoGrow lets the flow panel's height follow its items, so the enclosing ScrollPanel has
		// content to scroll.
		templatePanel.HeightType = DimensionType.AutoGrow;
		templatePanel.VerticalFlowSpacing = 0.01f;
		templatePanel.HorizontalFlowSpacing = 0.01f;
		// The source name is a string literal rather than nameof, so the compiler does not catch a
		// rename of AllAudioClips. Setting ItemsSourceTemplate to this makes ConstructForData the
		// builder for each item.
		templatePanel.AddBinding(new DataBinding("ItemsSource", "AllAudioClips", systemProvider));
		templatePanel.ItemsSourceTemplate = this;
		assetScroll.AddChild(templatePanel);

		// The panel spans X 0.345 to 0.605; its two buttons each take half of it, Select at 0.01
		// and Edit at 0.51.
		UIControl acceptButtonPanel = new UIControl(systemProvider);
		acceptButtonPanel.Width = 0.26f;
		acceptButtonPanel.Height = 0.125f;
		acceptButtonPanel.X = 0.345f;
		acceptButtonPanel.Y = 0.85f;
		AddChild(acceptButtonPanel);

		Button acceptButton = new Button(systemProvider);
		acceptButton.UIStyleVariant = 3;
		acceptButton.Width = 0.5f;
		acceptButton.Height = 0.9f;
		// Select calls HandleClipSelected and, like the clear button, is visible only while
		// ShowAcceptButtons is true.
		acceptButton.AddEventBinding(new SimpleEventBinding(nameof(GenericAudioClipPickerModel.HandleClipSelected), "ButtonClicked", systemProvider));
		acceptButton.AddBinding(new DataBinding("UIIsVisible", nameof(GenericAudioClipPickerModel.ShowAcceptButtons), systemProvider));
		acceptButton.X = 0.01f;
		acceptButtonPanel.AddChild(acceptButton);

		// Icons are fetched by special asset name from the asset cache system that the system
		// provider supplies.
		var approveImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("default_checkmark");
		SpriteImagePanel imgPanel = new SpriteImagePanel(approveImage, systemProvider);
		imgPanel.Height = 0.8f;
		imgPanel.Y = 0.025f;
		acceptButton.AddChild(imgPanel);

		TextBlock acceptTextBlock = new TextBlock(systemProvider);
		acceptTextBlock.TextHorizontalJustification = HorizontalAlignment.Center;
		acceptTextBlock.TextVerticalJustfication = VerticalAlignment.Up;
		acceptTextBlock.Text = "Select";
		acceptButton.AddChild(acceptTextBlock);

		Button editButton = new Button(systemProvider);
		editButton.UIStyleVariant = 3;
		editButton.Width = 0.5f;
		editButton.Height = 0.9f;
		// Edit has no visibility binding, so it stays shown regardless of ShowAcceptButtons; it
		// calls EditExistingAudio.
		editButton.AddEventBinding(new SimpleEventBinding(nameof(GenericAudioClipPickerModel.EditExistingAudio), "ButtonClicked", systemProvider));
		editButton.X = 0.51f;
		acceptButtonPanel.AddChild(editButton);

		var editImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("sprTool_pencil");
		SpriteImagePanel editImgPanel = new SpriteImagePanel(editImage, systemProvider);
		editImgPanel.Y = 0.025f;
		editImgPanel.Height = 0.8f;
		editButton.AddChild(editImgPanel);

		TextBlock editTextBlock = new TextBlock(systemProvider);
		editTextBlock.TextHorizontalJustification = HorizontalAlignment.Center;
		editTextBlock.TextVerticalJustfication = VerticalAlignment.Up;
		editTextBlock.Text = "Edit";
		editButton.AddChild(editTextBlock);

		Button clearButton = new Button(systemProvider);
		clearButton.UIStyleVariant = 2;
		clearButton.Width = 0.1f;
		clearButton.Height = 0.6f;
		// Clear calls HandleClipNullSelected and, although built here, is placed in the top bar at
		// X 0.751 rather than in the bottom panel.
		clearButton.AddEventBinding(new SimpleEventBinding(nameof(GenericAudioClipPickerModel.HandleClipNullSelected), "ButtonClicked", systemProvider));
		clearButton.AddBinding(new DataBinding("UIIsVisible", nameof(GenericAudioClipPickerModel.ShowAcceptButtons), systemProvider));
		clearButton.X = 0.751f;
		clearButton.Y = 0.2f;
		clearButton.BackgroundSkinColor = new Color(57, 65, 75);
		topSelectorBar.AddChild(clearButton);

		TextBlock clearTextBlock = new TextBlock(systemProvider);
		clearTextBlock.TextHorizontalJustification = HorizontalAlignment.Center;
		clearTextBlock.TextVerticalJustfication = VerticalAlignment.Center;
		clearTextBlock.Text = "Clear Sound";
		clearButton.AddChild(clearTextBlock);
	}

	/// <summary>
	/// Template callback that returns one 0.2 by 0.175 tile for an item. The hard cast throws
	/// InvalidCastException for any item that is not an IndividualAudioClipModel.
	/// </summary>
	public UIControl ConstructForData(object dataContext, UIControl parent)
	{
		Button backPanel = new Button(systemProvider);
		IndividualAudioClipModel audioClip = (IndividualAudioClipModel)dataContext;
		// The add-placeholder item gets a fixed blue style. Real clips bind their style to
		// IsSelected, which BoolToIntConverter maps to variant 5 or 3, so a selection change
		// restyles the tile without rebuilding it.
		if (audioClip.IsDummyForAdd)
		{
			backPanel.UIStyleVariant = 2;
			backPanel.BackgroundSkinColor = new Color(41, 128, 185);
		}
		else
		{
			backPanel.AddBinding(new DataBinding("UIStyleVariant", nameof(IndividualAudioClipModel.IsSelected), systemProvider) { DataConverter = new CaldaTra.Engine.Binding.Converters.BoolToIntConverter(5, 3) });
		}
		// Every tile, the placeholder included, names HandleClick on IndividualAudioClipModel, so
		// the clip item rather than the screen decides what a click does.
		backPanel.AddEventBinding(new SimpleEventBinding(nameof(IndividualAudioClipModel.HandleClick), "ButtonClicked", systemProvider));
		backPanel.Width = 0.2f;
		backPanel.Height = 0.175f;

		SpriteImagePanel imagePreview = new SpriteImagePanel(systemProvider);
		imagePreview.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", nameof(IndividualAudioClipModel.PreviewImage), systemProvider));
		imagePreview.Width = 0.25f;
		imagePreview.Height = 0.8f;
		imagePreview.X = 0.05f;
		imagePreview.Y = 0.1f;
		backPanel.AddChild(imagePreview);

		TextBlock spriteName = new TextBlock(systemProvider);
		spriteName.AddBinding(new DataBinding("UITextBlockText", nameof(IndividualAudioClipModel.ClipName), systemProvider));
		spriteName.Y = 0.05f;
		spriteName.X = 0.3f;
		spriteName.Width = 0.65f;
		spriteName.Height = 0.9f;
		spriteName.TextVerticalJustfication = VerticalAlignment.Center;
		spriteName.TextHorizontalJustification = HorizontalAlignment.Center;
		backPanel.AddChild(spriteName);

		return backPanel;
	}

	/// <summary>
	/// The base update runs first, then the model's Update receives the same GameTime, once per
	/// frame while this screen is updated.
	/// </summary>
	public override void Update(GameTime time)
	{
		base.Update(time);
		model.Update(time);
	}
}
