/*
 * Builds the track options layout: a title, a vertically scrolling stack of setting rows, a delete
 * button, and confirm and exit buttons. Rows bind by name to the data context: the properties
 * IsDrumTrack, StartingNote, NumOctaves, ClipName, PreviewImage and Volume and the handlers
 * ToggleButtonClicked, ChangeInstrument and DeleteTrack all match members of TrackOptionsModel.
 * The two integer spinners and the volume spinner use two-way bindings that push every change into
 * the model as it happens, while the buttons raise events handled there. The constructor only
 * builds controls and does not set a data context itself.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    /// <summary>
    /// Holds no state beyond its child controls; every shown value arrives through bindings.
    /// </summary>
    public class TrackOptionsScreen : UIControl
    {
        public TrackOptionsScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Style variants are numbers used as given: 1 for the screen, 5 for each setting
            // holder, 2 for the instrument button.
            UIStyleVariant = 1;
            TextBlock topBlock = new TextBlock(systemProvider);
            topBlock.TextVerticalJustfication = VerticalAlignment.Top;
            topBlock.TextHorizontalJustification = HorizontalAlignment.Middle;
            topBlock.Text = "Track Options";
            topBlock.Y = 0.01f;
            AddChild(topBlock);

            // The scroll panel wraps the stack, whose height type is INFINITY, so rows past the
            // visible area can be reached by scrolling.
            ScrollPanel panel = new ScrollPanel(systemProvider);
            panel.VerticalScrollEnabled = true;
            AddChild(panel);

            StackPanel stackPanel = new StackPanel(systemProvider);
            stackPanel.X = 0.1f;
            stackPanel.Y = 0.05f;
            stackPanel.Width = 0.8f;
            stackPanel.HeightType = DimensionType.INFINITY;
            // Rows go in this order, top to bottom with 0.01 spacing: drum toggle, starting note,
            // octaves, instrument, volume.
            stackPanel.StackSpacing = 0.01f;
            stackPanel.Direction = StackPanelDirection.Vertical;
            panel.AddChild(stackPanel);

            // Every value holder uses the same 0.2 height and 0.3 width, keeping rows uniform;
            // match them when adding a row.
            UIControl isDrumTrackHolder = new UIControl(systemProvider);
            isDrumTrackHolder.Height = 0.2f;
            isDrumTrackHolder.Width = 0.3f;
            isDrumTrackHolder.UIStyleVariant = 5;
            stackPanel.AddChild(isDrumTrackHolder);

            TextBlock drumTrackName = new TextBlock(systemProvider);
            drumTrackName.Text = "Drum Track";
            drumTrackName.X = 0.025f;
            drumTrackName.TextVerticalJustfication = VerticalAlignment.Bottom;
            isDrumTrackHolder.AddChild(drumTrackName);

            Button drumTrackToggleButton = new Button(systemProvider);
            drumTrackToggleButton.X = 0.6f;
            drumTrackToggleButton.Width = 0.4f;
            // The event binding names the model method called on ButtonClicked, so renaming
            // ToggleButtonClicked in the model requires renaming it here too.
            drumTrackToggleButton.AddEventBinding(new SimpleEventBinding("ToggleButtonClicked", "ButtonClicked", systemProvider));
            isDrumTrackHolder.AddChild(drumTrackToggleButton);

            ObjectHandle<SpriteImage> dragHandleSprite = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("icon_dragHandle");
            SpriteImagePanel dragHandle = new SpriteImagePanel(dragHandleSprite, systemProvider);
            dragHandle.X = 0.1f;
            dragHandle.Y = 0.1f;
            dragHandle.Width = 0.8f;
            dragHandle.Height = 0.8f;
            // The drag handle must stay the button's first child, since ToggleButtonClicked reads
            // Children[0] as a SpriteImagePanel.
            drumTrackToggleButton.AddChild(dragHandle);

            ObjectHandle<SpriteImage> checkMarkSprite = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("default_checkmark");
            SpriteImagePanel checkMark = new SpriteImagePanel(checkMarkSprite, systemProvider);
            checkMark.Width = 0.7f;
            checkMark.WidthType = DimensionType.RelativeToHeight;
            checkMark.Height = 0.7f;
            checkMark.X = 0.25f;
            checkMark.Y = 0.15f;
            // Shows the check mark only while IsDrumTrack is true, updating when the model raises
            // its change notification.
            checkMark.AddBinding(new DataBinding("UIIsVisible", "IsDrumTrack", systemProvider));
            dragHandle.AddChild(checkMark);

            UIControl startingNoteHolder = new UIControl(systemProvider);
            startingNoteHolder.Height = 0.2f;
            startingNoteHolder.Width = 0.3f;
            startingNoteHolder.UIStyleVariant = 5;
            stackPanel.AddChild(startingNoteHolder);

            TextBlock startingNoteLabel = new TextBlock(systemProvider);
            startingNoteLabel.Text = "Starting Note:";
            startingNoteLabel.Width = 0.9f;
            startingNoteLabel.Y = 0.01f;
            startingNoteLabel.TextHorizontalJustification = HorizontalAlignment.Middle;
            startingNoteHolder.AddChild(startingNoteLabel);

            IntPropertyEditorPanel startingNoteEditor = new IntPropertyEditorPanel(systemProvider, 21, 100);
            // Width 2.5 with X -1.505 is repeated for all three spinners, keeping them aligned
            // across rows; changing one alone shifts only that row.
            startingNoteEditor.Width = 2.5f;
            startingNoteEditor.X = -1.505f;
            startingNoteEditor.Y = 0.4f;
            startingNoteEditor.Height = 0.5f;
            // Two-way, on-change sync means each spinner step calls the StartingNote setter, so
            // the result marks the starting note as changed even if the user steps back to the
            // original value.
            DataBinding startingNoteEditorToModelBinding = new DataBinding("IntPropertyEditorPanel_SpinnerValue", "StartingNote", systemProvider);
            startingNoteEditorToModelBinding.BindMode = BindingMode.TwoWay;
            startingNoteEditorToModelBinding.TwoWaySyncMode = TwoWayBindingSyncMode.OnChange;
            startingNoteEditor.AddBinding(startingNoteEditorToModelBinding);
            startingNoteHolder.AddChild(startingNoteEditor);


            UIControl numOctavesHolder = new UIControl(systemProvider);
            numOctavesHolder.Height = 0.2f;
            numOctavesHolder.Width = 0.3f;
            numOctavesHolder.UIStyleVariant = 5;
            stackPanel.AddChild(numOctavesHolder);

            TextBlock numOctavesLabel = new TextBlock(systemProvider);
            numOctavesLabel.Text = "Number of Octaves:";
            numOctavesLabel.Width = 0.9f;
            numOctavesLabel.Y = 0.01f;
            numOctavesLabel.TextHorizontalJustification = HorizontalAlignment.Middle;
            numOctavesHolder.AddChild(numOctavesLabel);

            IntPropertyEditorPanel numOctavesEditor = new IntPropertyEditorPanel(systemProvider, 1, 4);
            numOctavesEditor.Width = 2.5f;
            numOctavesEditor.X = -1.505f;
            numOctavesEditor.Y = 0.4f;
            numOctavesEditor.Height = 0.5f;
            // Same binding setup as the starting note; every step sets ShouldChangeOctave in the
            // model's result.
            DataBinding numOctaveEditorToModelBinding = new DataBinding("IntPropertyEditorPanel_SpinnerValue", "NumOctaves", systemProvider);
            numOctaveEditorToModelBinding.BindMode = BindingMode.TwoWay;
            numOctaveEditorToModelBinding.TwoWaySyncMode = TwoWayBindingSyncMode.OnChange;
            numOctavesEditor.AddBinding(numOctaveEditorToModelBinding);
            numOctavesHolder.AddChild(numOctavesEditor);

            StackPanel instrumentSelector = new StackPanel(systemProvider);
            instrumentSelector.Width = 0.3f;
            instrumentSelector.Height = 0.3f;
            instrumentSelector.UIStyleVariant = 5;
            instrumentSelector.Direction = StackPanelDirection.Vertical;
            // The single-value Vector4 constructor gives 0.05 padding on all four sides.
            instrumentSelector.Padding = new Vector4(0.05f);
            stackPanel.AddChild(instrumentSelector);

            TextBlock instrumentHeader = new TextBlock(systemProvider);
            instrumentHeader.Text = "Change Instrument";
            instrumentHeader.Height = 0.4f;
            instrumentHeader.TextHorizontalJustification = HorizontalAlignment.Middle;
            instrumentHeader.TextVerticalJustfication = VerticalAlignment.Bottom;
            instrumentSelector.AddChild(instrumentHeader);

            Button instrumentButton = new Button(systemProvider);
            instrumentButton.UIStyleVariant = 2;
            instrumentButton.BackgroundSkinColor = new Color(51, 57, 65);
            instrumentButton.Height = 0.6f;
            // Clicking runs ChangeInstrument; the text and image inside refresh when the model
            // changes ClipName and PreviewImage after an accepted pick.
            instrumentButton.AddEventBinding(new SimpleEventBinding("ChangeInstrument", "ButtonClicked", systemProvider));
            instrumentSelector.AddChild(instrumentButton);

            TextBlock instrumentText = new TextBlock(systemProvider);
            instrumentText.AddBinding(new DataBinding("UITextBlockText", "ClipName", systemProvider));
            instrumentText.TextVerticalJustfication = VerticalAlignment.Top;
            instrumentText.TextHorizontalJustification = HorizontalAlignment.Middle;
            instrumentButton.AddChild(instrumentText);

            SpriteImagePanel instrumentImage = new SpriteImagePanel(systemProvider);
            instrumentImage.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "PreviewImage", systemProvider));
            instrumentImage.Height = 0.7f;
            instrumentImage.WidthType = DimensionType.RelativeToHeight;
            instrumentImage.Width = 0.5f;
            instrumentImage.X = 0.35f;
            instrumentImage.Y = 0.3f;
            instrumentButton.AddChild(instrumentImage);


            UIControl currentVolumeHolder = new UIControl(systemProvider);
            currentVolumeHolder.Height = 0.2f;
            currentVolumeHolder.Width = 0.3f;
            currentVolumeHolder.UIStyleVariant = 5;
            stackPanel.AddChild(currentVolumeHolder);

            TextBlock currentVolumeLabel = new TextBlock(systemProvider);
            currentVolumeLabel.Text = "Volume:";
            currentVolumeLabel.Width = 0.9f;
            currentVolumeLabel.TextVerticalJustfication = VerticalAlignment.Top;
            currentVolumeLabel.TextHorizontalJustification = HorizontalAlignment.Middle;
            currentVolumeHolder.AddChild(currentVolumeLabel);

            FloatPropertyEditorPanel currentVolumeEditor = new FloatPropertyEditorPanel(systemProvider);
            currentVolumeEditor.Width = 2.5f;
            currentVolumeEditor.X = -1.505f;
            currentVolumeEditor.Y = 0.4f;
            currentVolumeEditor.Height = 0.5f;
            // Unlike the other rows, each volume step also reaches the track at once, because the
            // model's Volume setter writes TrackVM.TrackVolume.
            DataBinding currentVolumeEditorToModelBinding = new DataBinding("FloatPropertyEditorPanel_SpinnerValue", "Volume", systemProvider);
            currentVolumeEditorToModelBinding.BindMode = BindingMode.TwoWay;
            currentVolumeEditorToModelBinding.TwoWaySyncMode = TwoWayBindingSyncMode.OnChange;
            currentVolumeEditor.AddBinding(currentVolumeEditorToModelBinding);
            // The volume range is set here through MaxValue and minValue, 0 through 1, while the
            // integer spinners get their two numbers through their constructors.
            currentVolumeEditor.MaxValue = 1f;
            currentVolumeEditor.minValue = 0f;
            currentVolumeHolder.AddChild(currentVolumeEditor);

            Button deleteButton = new Button(systemProvider);
            deleteButton.Width = 0.1f;
            deleteButton.HeightType = DimensionType.Ratio;
            deleteButton.Height = 0.1f;
            deleteButton.X = 0.75f;
            // DeleteTrack first opens a confirmation; the track is flagged for deletion only after
            // the user confirms.
            deleteButton.AddEventBinding(new SimpleEventBinding("DeleteTrack", "ButtonClicked", systemProvider));
            // Added to the screen root rather than the scrolling stack, so it does not move with
            // the rows.
            AddChild(deleteButton);

            ObjectHandle<SpriteImage> trashSprite = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("trash");
            SpriteImagePanel trashSpritePanel = new SpriteImagePanel(trashSprite, systemProvider);
            trashSpritePanel.Width = 0.8f;
            trashSpritePanel.Height = 0.8f;
            trashSpritePanel.X = 0.1f;
            deleteButton.AddChild(trashSpritePanel);




            // Confirm and exit buttons are added last, directly to the root, outside the scrolling
            // stack.
            ConfirmButton confirmButton = new ConfirmButton(systemProvider);
            AddChild(confirmButton);

            ExitButton exitButton = new ExitButton(systemProvider);
            AddChild(exitButton);
        }
    }
}
