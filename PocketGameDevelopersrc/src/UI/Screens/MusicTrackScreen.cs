/*
 * Builds the view for one music track, driven mostly by data bindings to the track's data context.
 * The constructor sizes the track from UIHeightOfThisTrack, draws a note grid whose row count
 * comes from the model, and hands that grid back to the model. Two header variants and the section
 * stack switch on IsCollapsed, so collapsing swaps the expanded header and sections for a gray
 * header and an uncollapse button. Sections are built by this class's ConstructForData, and
 * overlay notes and toolbar notes by the two nested template selectors.
 */
using Microsoft.Xna.Framework;

using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using PocketGameDeveloper.src.UI.Screens.Components.UILineDrawing;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.UI.Widgets;
using PocketGameDeveloper.src.UI.Screens.MusicEditor;

namespace PocketGameDeveloper.src.UI.Screens
{
    internal class MusicTrackScreen : UIControl, IUITemplateSelector
    {
        ScrollPanel parentOfStackForSizingControl;

        public MusicTrackScreen(MusicTrackVM model, ISystemProvider systemProvider)
        : base(systemProvider)
        {
            this.Width = 1f;
            // Height is absolute and comes from UIHeightOfThisTrack rather than from the parent,
            // so each track can have its own height.
            this.HeightType = DimensionType.Absolute;
            DataBinding heightBinding = new DataBinding("UIHeight", "UIHeightOfThisTrack", systemProvider);
            this.AddBinding(heightBinding);

            UIControl gridContainer = new UIControl(systemProvider);
            // The left 0.15 of the track is kept for the headers. The grid, the section stack and
            // the overlay scroller all use X 0.15 and width 0.85 so they line up.
            gridContainer.Width = 0.85f;
            gridContainer.X = 0.15f;
            this.AddChild(gridContainer);

            // The row count passed is MidiNoteIds.Count at construction time. The model then gets
            // the grid through model.Grid, so this constructor changes the model it is given.
            DrawGridForControl grid = new DrawGridForControl(model.MidiNoteIds.Count, 8, Color.White, this.systemProvider);
            gridContainer.AddChild(grid);

            model.Grid = grid;

            StackPanel collectionOfLooks = new StackPanel(systemProvider);
            collectionOfLooks.Direction = StackPanelDirection.Down;
            collectionOfLooks.Width = 0.85f;
            collectionOfLooks.X = 0.15f;
            collectionOfLooks.AddBinding(new DataBinding("ItemsSource", "NotifyingListOfJustOneSectionCauseRaisins", systemProvider));
            // BoolNegateConverter makes the section stack visible only while IsCollapsed is false.
            DataBinding e = new DataBinding("UIIsVisible", "IsCollapsed", systemProvider);
            e.DataConverter = new BoolNegateConverter();
            collectionOfLooks.AddBinding(e);
            // Each item in the bound list becomes a MusicSectionScreen via ConstructForData below.
            collectionOfLooks.ItemsSourceTemplate = this;

			this.AddChild(collectionOfLooks);

            ScrollPanel overlayContainerScroller = new ScrollPanel(systemProvider);
            overlayContainerScroller.X = 0.15f;
            overlayContainerScroller.Width = 0.85f;
            overlayContainerScroller.HorizontalScrollEnabled = true;
			// Touch scrolling is off, so the horizontal offset is tied to the SectionXLocation
			// binding rather than to the user's drag.
			overlayContainerScroller.ScrollAllowTouchInput = false;
			overlayContainerScroller.AddBinding(new DataBinding("ScrollPanel_ScrolledXPosition", "SectionXLocation", systemProvider));

			this.AddChild(overlayContainerScroller);

            UIControl overlayContainer = new UIControl(this.systemProvider);
            overlayContainer.AddBinding(new DataBinding("ItemsSource", "OverlayNotes", systemProvider));
			// Overlay note buttons take their provider from the parent control, so this template
			// needs no state.
			overlayContainer.ItemsSourceTemplate = new MusicTrackScreen.OverlayNoteButtonTemplateSource();
			overlayContainerScroller.AddChild(overlayContainer);

			// This button is added after the grid, sections and overlay, has no size set, and
			// routes its click to HandleClick.
			Button sectionClickButtonOverBottomTrack = new Button(systemProvider);
			sectionClickButtonOverBottomTrack.AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonClicked", systemProvider));
			this.AddChild(sectionClickButtonOverBottomTrack);

			// Collapsed Track Displayer
			UIControl collapsedTrackHeader = new UIControl(systemProvider);
            collapsedTrackHeader.UIStyleVariant = 1;
            collapsedTrackHeader.Width = 0.15f;
			collapsedTrackHeader.BackgroundSkinColor = Color.Gray;
			// With no converter, this header is visible only while IsCollapsed is true, the
			// opposite of the expanded header below, so exactly one header shows at a time.
			DataBinding collpasedTrackBinding = new DataBinding("UIIsVisible", "IsCollapsed", systemProvider);
			collapsedTrackHeader.AddBinding(collpasedTrackBinding);
			this.AddChild(collapsedTrackHeader);

			TextBlock textCollapsedTrack = new TextBlock(systemProvider);
            textCollapsedTrack.AddBinding(new DataBinding("UITextBlockText", "ClipName", systemProvider));
            textCollapsedTrack.TextVerticalJustfication = VerticalAlignment.Center;
            textCollapsedTrack.TextHorizontalJustification = HorizontalAlignment.Center;
            collapsedTrackHeader.AddChild(textCollapsedTrack);

            // Expanded Header Stuffins
            UIControl expandendTrackHeader = new UIControl(systemProvider);
            expandendTrackHeader.UIStyleVariant = 1;
            expandendTrackHeader.Width = 0.15f;
			DataBinding uncollpasedUIOptionsBinding = new DataBinding("UIIsVisible", "IsCollapsed", systemProvider);
			uncollpasedUIOptionsBinding.DataConverter = new BoolNegateConverter();
			expandendTrackHeader.AddBinding(uncollpasedUIOptionsBinding);
			this.AddChild(expandendTrackHeader);

			SpriteImagePanel previewImage = new SpriteImagePanel(systemProvider);
			previewImage.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "PreviewImage", systemProvider));
            previewImage.Height = 0.25f;
            // This uses a proportional height type, unlike the track's absolute height.
            previewImage.HeightType = DimensionType.Proportional;
            previewImage.Width = 0.25f;
            previewImage.X = 0.4f;
            previewImage.Y = 0.01f;
            expandendTrackHeader.AddChild(previewImage);

            TextBlock textExpandedTrack = new TextBlock(systemProvider);
            textExpandedTrack.AddBinding(new DataBinding("UITextBlockText", "ClipName", systemProvider));
            textExpandedTrack.TextVerticalJustfication = VerticalAlignment.Top;
            textExpandedTrack.TextHorizontalJustification = HorizontalAlignment.Center;
            expandendTrackHeader.AddChild(textExpandedTrack);

			Button optionsDots = new Button(systemProvider);
            optionsDots.Width = 0.3f;
            optionsDots.HeightType = DimensionType.Proportional;
            optionsDots.Height = 0.3f;
            optionsDots.UIStyleVariant = 2;
            // At 0.05 + 0.3, the dots button stays on the header's left, clear of the preview
            // image that starts at 0.4.
            optionsDots.X = 0.05f;
            optionsDots.Y = 0.01f;
            optionsDots.BackgroundSkinColor = new Color(51, 57, 65);
            optionsDots.AddEventBinding(new SimpleEventBinding("OpenTrackOptions", "ButtonClicked", systemProvider));
            expandendTrackHeader.AddChild(optionsDots);

			UIControl optionsHeader = new UIControl(this.systemProvider);
			optionsHeader.UIStyleVariant = 1;
			optionsHeader.BackgroundSkinColor = new Color(200, 200, 200);
			// Negative offsets shift the label 0.05 up and left of the options button it belongs
			// to.
			optionsHeader.X = -0.05f;
			optionsHeader.Y = -0.05f;
			optionsDots.AddChild(optionsHeader);

			TextBlock textOptionsDots = new TextBlock(systemProvider);
			textOptionsDots.TextHorizontalJustification = HorizontalAlignment.Center;
			textOptionsDots.TextVerticalJustfication = VerticalAlignment.Center;
			textOptionsDots.Text = ". . .";
			optionsHeader.AddChild(textOptionsDots);

			StackPanel availableNotes = new StackPanel(systemProvider);
			availableNotes.Width = 0.2f;
			availableNotes.X = 0.8f;
			// Notes stack leftward in the header's rightmost 0.2 (0.8 to 1.0), one TextBlock per
			// item in AvailableNotesDisplayList.
			availableNotes.Direction = StackPanelDirection.Left;
			availableNotes.AddBinding(new DataBinding("ItemsSource", "AvailableNotesDisplayList", systemProvider));
			availableNotes.ItemsSourceTemplate = new AvailableNoteToolbarDisplay(systemProvider);
			expandendTrackHeader.AddChild(availableNotes);

			Button unhide = new Button(systemProvider);
			// Bound without negation, so this button is visible only while the track is collapsed.
			// Its click goes to HandleUncollapseTrackButtonClicked.
			unhide.AddBinding(new DataBinding("UIIsVisible", "IsCollapsed", systemProvider));
			unhide.AddEventBinding(new SimpleEventBinding("HandleUncollapseTrackButtonClicked", "ButtonClicked", systemProvider));
			this.AddChild(unhide);
		}
        /// <summary>
        /// Template for the section stack: builds a MusicSectionScreen with the item as its
        /// DataContext. parent is not used.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            var musicSectionScreen = new MusicSectionScreen(this.systemProvider);
            musicSectionScreen.DataContext = dataContext;
            return musicSectionScreen;
        }

        /// <summary>
        /// Builds a MusicNoteWithDurationButton for each OverlayNotes item using the parent's
        /// OriginSystemProvider. It sets no DataContext on the button itself.
        /// </summary>
        private class OverlayNoteButtonTemplateSource : IUITemplateSelector
        {
            public UIControl ConstructForData(object dataContext, UIControl parent)
            {
                return new MusicNoteWithDurationButton(parent.OriginSystemProvider);
            }
        }

        /// <summary>
        /// Holds the provider given at construction and turns each available-note item into a
        /// TextBlock whose text and height come from the item's NoteString and DisplayHeight.
        /// </summary>
        private class AvailableNoteToolbarDisplay : IUITemplateSelector
        {
            ISystemProvider systemProvider;

            public AvailableNoteToolbarDisplay(ISystemProvider systemProvider)
            {
                this.systemProvider = systemProvider;
            }

            public UIControl ConstructForData(object dataContext, UIControl parent)
            {
                TextBlock newDisplay = new TextBlock(systemProvider);
                newDisplay.AddBinding(new DataBinding("UITextBlockText", "NoteString", systemProvider));
                newDisplay.AddBinding(new DataBinding("UIHeight", "DisplayHeight", systemProvider));
                return newDisplay;
            }
        }

    }
}
