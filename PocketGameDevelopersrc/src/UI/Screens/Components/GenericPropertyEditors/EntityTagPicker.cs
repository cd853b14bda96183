/*
 * Builds the popup screen that lists one button per object tag in a scrolling flow panel, with a
 * title, a help button and an exit button. The items come from EntityTagPickerVM.Tags through a
 * data binding, and the picker itself serves as the item template, so ConstructForData builds each
 * tag's button. Each item button routes its click by name to its own EntityTagVM, which reports
 * the choice to the picker's view model, while the help button routes tooltipclicked to that view
 * model.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using PocketGameDeveloper.src.UI.Screens.Modules;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
    public class EntityTagPicker : UIControl, IUITemplateSelector
    {
        private TransitionIntent sourceIntent;

        public EntityTagPicker(ISystemProvider systemProvider):base(systemProvider)
        {
            ConstructUI();

        }

        private void ConstructUI()
        {
            var frame = new UIControl(systemProvider);
            frame.UIStyleVariant = CaldaTra.UI.UIStyleVariant.Window1Backing;
            AddChild(frame);

			var contentPanel = new UIControl(systemProvider);
			contentPanel.UIStyleVariant = CaldaTra.UI.UIStyleVariant.Window1;
			// A size of 0.95 with 0.025 offsets centres the panel in the frame: 0.025 + 0.95 +
			// 0.025 = 1.
			contentPanel.Width = 0.95f;
			contentPanel.Height = 0.95f;
			contentPanel.X = 0.025f;
			contentPanel.Y = 0.025f;
			AddChild(contentPanel);

            var helpButton = new Button(systemProvider);
            helpButton.X = 0.2f;
            helpButton.HorizontalAlignment = HorizontalAlignment.Right;
            helpButton.Y = 0.025f;
            helpButton.Height = 0.15f;
            helpButton.Width = 0.075f;
            // tooltipclicked must match the method name EntityTagPickerVM.tooltipclicked on the
            // picker's data context.
            helpButton.AddEventBinding(new SimpleEventBinding("tooltipclicked", EntityEventType.ButtonClicked.ToString(), systemProvider));
            // The help button is a child of the picker itself, not of the content panel, so its
            // position is relative to the whole popup.
            AddChild(helpButton);

			var image = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("heart");
			var helpImage = new SpriteImagePanel(image, systemProvider);
            // Offsets of 0.2 with a size of 0.6 centre the image inside the help button (0.2 + 0.6
            // + 0.2 = 1).
            helpImage.X = 0.2f;
            helpImage.Y = 0.2f;
            helpImage.Width = 0.6f;
            helpImage.HeightType = DimensionType.Relative;
            helpImage.Height = 0.6f;
            helpButton.AddChild(helpImage);

            var titleBlock = new TextBlock(systemProvider);
            titleBlock.X = 0.2f;
			titleBlock.Y = 0.01f;
			titleBlock.Text = "Pick an object tag";
            titleBlock.Width = 0.5f;
            titleBlock.TextHorizontalJustification = HorizontalAlignment.Left;
            contentPanel.AddChild(titleBlock);

            //the section I want to scroll
            var section = new ScrollPanel(systemProvider);
            section.VerticalScrollEnabled = true;
            section.Y = 0.1f;
            section.X = 0f;
            section.Width = 1f;
            section.Padding = new Microsoft.Xna.Framework.Vector4(0.045f, 0.1f, 0, 0);

            contentPanel.AddChild(section);

            var inner = new FlowPanel(systemProvider);
            inner.Direction = StackPanelDirection.RightToLeft;
            inner.WidthType = DimensionType.Dependent;

            inner.HorizontalFlowSpacing = 0.01f;
            inner.VerticalFlowSpacing = 0.01f;

            // Tags is read by name from the data context, which must be an EntityTagPickerVM for
            // the list to fill.
            inner.AddBinding(new DataBinding("ItemsSource", nameof(EntityTagPickerVM.Tags), systemProvider));
            // Setting the picker as template hands the construction of each listed item to
            // ConstructForData.
            inner.ItemsSourceTemplate = this;
            section.AddChild(inner);

            var exitButton = new ExitButton(systemProvider);
            contentPanel.AddChild(exitButton);
		}

        /// <summary>
        /// dataContext must be an EntityTagVM or the cast throws; the returned button binds its
        /// caption to the item's Name, and its click handler name matches
        /// EntityTagVM.RootButton_ButtonClicked, so the item view model receives the click.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            var rootButton = new Button(systemProvider);
            var entitySelection = (EntityTagVM)dataContext;

            var descriptionText = new TextBlock(systemProvider);
            descriptionText.AddBinding(new DataBinding("UITextBlockText", nameof(EntityTagVM.Name), systemProvider));
            descriptionText.TextVerticalJustfication = VerticalAlignment.Bottom;
            descriptionText.TextHorizontalJustification = HorizontalAlignment.Left;
            descriptionText.AllowWordWrap = true;
            rootButton.AddChild(descriptionText);

            rootButton.Width = 0.225f;
            rootButton.Height = 0.175f;
            rootButton.UIStyleVariant = CaldaTra.UI.UIStyleVariant.Custom1;

            rootButton.AddEventBinding(new SimpleEventBinding("RootButton_ButtonClicked", EntityEventType.ButtonClicked.ToString(), systemProvider));
            return rootButton;
        }
    }	
}
