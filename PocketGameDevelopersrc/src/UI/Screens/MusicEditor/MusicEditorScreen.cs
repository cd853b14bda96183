/*
 * Builds the music editor screen once, in the constructor: a top toolbar with back, play/pause and
 * export buttons, a BPM spinner and the song name with a rename button, then a track-section
 * toolbar, a row of beat-number headings and a scrolling list of tracks. Most controls reach the
 * view model through named data and event bindings rather than direct calls. The track list builds
 * its rows by calling ConstructForData through the template-selector interface. Each frame, Update
 * passes game time to the model after the base update. Renaming goes through the on-screen
 * keyboard, and a nested converter maps a float to a Vector2 and back.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    class MusicEditorScreen : UIControl, IUITemplateSelector
    {
        //Hook the vm up to the UI
        private MusicEditorModel model;

        /// <summary>
        /// The model is kept for Update and for renaming. Every other control reaches view-model
        /// state only through the binding names given below.
        /// </summary>
        public MusicEditorScreen(MusicEditorModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;

            // Root container with a grey background. The toolbar, the section toolbar, the beat
            // headings and the track scroller are all added to it, so they share its area.
            UIControl gl = new UIControl(systemProvider);
            gl.UIStyleVariant = 1;
            gl.BackgroundSkinColor = new Color(80, 80, 80);
            AddChild(gl);

            // Toolbar strip along the top. It stacks its children to the right, so each button's
            // Width sets how far the next child is pushed along.
            StackPanel ccScreen = new StackPanel(systemProvider);
            ccScreen.UIStyleVariant = 1;
            ccScreen.Height = 0.15f;
            ccScreen.Direction = StackPanelDirection.Right;
            gl.AddChild(ccScreen);
            
            //Back button
            ObjectHandle<SpriteImage> backButtonImage = null;
            backButtonImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow");
            SpriteImagePanel propertyEditorButtonImg = new SpriteImagePanel(backButtonImage, systemProvider);
            propertyEditorButtonImg.Width = 0.8f;
            propertyEditorButtonImg.Height = 0.8f;
            // The offsets of 0.1 on each side, with a size of 0.8, centre the arrow image inside
            // the button.
            propertyEditorButtonImg.X = 0.1f;
            propertyEditorButtonImg.Y = 0.1f;
            Button backButton = new Button(systemProvider);
            backButton.UIStyleVariant = 0;
            // Each event binding pairs a handler name with a control event. Pressed and clicked
            // are routed to separate handlers, so the handler can act on the press before release.
            backButton.AddEventBinding(new SimpleEventBinding("BackButton_ButtonPressed", "ButtonPressed", systemProvider));
            backButton.AddEventBinding(new SimpleEventBinding("BackButton_ButtonClicked", "ButtonClicked", systemProvider));
            backButton.Width = 0.1f;
            ccScreen.AddChild(backButton);
            backButton.AddChild(propertyEditorButtonImg);

            //Play button
            Button playButton = new Button(systemProvider);
            playButton.Width = 0.1f;
            // The play button holds two icon children, playHost and pauseHost, which are bound to
            // Playing in opposite senses. Exactly one of them is visible at a time.
            playButton.AddEventBinding(new SimpleEventBinding("TogglePlayBadBufferExplosion", "ButtonClicked", systemProvider));
            SpriteImagePanel playHost = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("playButton"), systemProvider);
            playHost.Height = 0.8f;
            playHost.Y = 0.1f;
            playHost.AddBinding(new DataBinding("UIIsVisible", "Playing", systemProvider));
            // Index 0 is the binding added on the line above. This holds only while playHost has
            // no earlier binding, or the negation would attach to the wrong one.
            playHost.DataBindings[0].DataConverter = new BoolNegateConverter();
            playButton.AddChild(playHost);
            ccScreen.AddChild(playButton);

            //Export wav button
            Button exportWavButton = new Button(systemProvider);
            exportWavButton.Width = 0.1f;
            exportWavButton.AddEventBinding(new SimpleEventBinding("HandleExportWavButton", "ButtonClicked", systemProvider));

            ccScreen.AddChild(exportWavButton);
            TextBlock exportWavText = new TextBlock(systemProvider);
            exportWavText.Text = "Export";
            exportWavText.TextHorizontalJustification = HorizontalAlignment.Right;
            exportWavText.TextVerticalJustfication = VerticalAlignment.Center;
            exportWavButton.AddChild(exportWavText);

            SpriteImagePanel exportHost = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("saveDisk"), systemProvider);
            exportHost.Height = 0.8f;
            exportWavButton.AddChild(exportHost);

            SpriteImagePanel pauseHost = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_pauseButton"), systemProvider);
            pauseHost.Height = 0.8f;
            pauseHost.Y = 0.1f;
            // Unlike playHost, this binding has no negating converter, so the pause icon is shown
            // while Playing is true.
            pauseHost.AddBinding(new DataBinding("UIIsVisible", "Playing", systemProvider));
            playButton.AddChild(pauseHost);

            //Spinners panel
            UIControl spinnerEmpty = new UIControl(systemProvider);
            spinnerEmpty.Width = 0.25f;
            // The negative X pulls the spinner block left, tucking it against the buttons before
            // it.
            spinnerEmpty.X = -0.1f;
            ccScreen.AddChild(spinnerEmpty);

            TextBlock bpmLabel = new TextBlock(systemProvider);
            bpmLabel.Text = "Speed (BPM)";
            bpmLabel.X = 0.35f;
            bpmLabel.TextHorizontalJustification = HorizontalAlignment.Right;
            bpmLabel.TextVerticalJustfication = VerticalAlignment.Top;

            spinnerEmpty.AddChild(bpmLabel);

            // The two numbers go to the panel alongside the SongSpeed binding. They are given here
            // rather than through the binding.
            IntPropertyEditorPanel bpmSelector = new IntPropertyEditorPanel(systemProvider, 40, 240);
            bpmSelector.TickCount = 5;
            bpmSelector.Height = 0.5f;
            bpmSelector.Y = 0.4f;
            spinnerEmpty.AddChild(bpmSelector);

            DataBinding db2Padawan = new DataBinding("IntPropertyEditorPanel_SpinnerValue", "SongSpeed", systemProvider);
            // Two-way binding, so spinner edits write back to SongSpeed as well as being read from
            // it. The sync mode is set to SourceToTarget.
            db2Padawan.BindMode = BindingMode.TwoWay;
            db2Padawan.TwoWaySyncMode = TwoWayBindingSyncMode.SourceToTarget;
            bpmSelector.AddBinding(db2Padawan);

            //Edit name control
            UIControl songNameBox = new UIControl(systemProvider);
            songNameBox.UIStyleVariant = 2;
            songNameBox.Width = 0.25f;
            songNameBox.Height = 0.75f;
            songNameBox.Y = 0.15f;
            songNameBox.BackgroundSkinColor = new Color(57, 65, 75);

            ccScreen.AddChild(songNameBox);
            TextBlock songName = new TextBlock(systemProvider);
            songName.Height = 0.75f;
            songName.Text = "Song Name:";
            songName.Y = -0.1f;
            songName.TextHorizontalJustification = HorizontalAlignment.Right;
            songNameBox.AddChild(songName);

            // Despite its name, this text block shows CurrentSongName, the same value that the
            // rename flow passes to the keyboard.
            TextBlock songSpeed = new TextBlock(systemProvider);
            songSpeed.AddBinding(new DataBinding("UITextBlockText", "CurrentSongName", systemProvider));
            songSpeed.TextHorizontalJustification = HorizontalAlignment.Right;
            songSpeed.TextVerticalJustfication = VerticalAlignment.Center;
            songNameBox.AddChild(songSpeed);

            Button editSongButton = new Button(systemProvider);
            // Wired as a plain C# event rather than an event binding. The click is handled by this
            // screen's renameAudio, not resolved by name on a data context.
            editSongButton.ButtonClicked += renameAudio;
            editSongButton.X = 0.85f;
            editSongButton.Width = 0.3f;
            songNameBox.AddChild(editSongButton);

            SpriteImagePanel editSongButtonImg = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_editText"), systemProvider);
            editSongButtonImg.Height = 0.8f;
            editSongButtonImg.Y = 0.1f;
            editSongButton.AddChild(editSongButtonImg);

            //Track melody screen
            TrackSectionToolbarScreen tss = new TrackSectionToolbarScreen(systemProvider);
            tss.Height = 0.1f;
            tss.Y = 0.155f;
            tss.UIStyleVariant = 1;
            // The section toolbar gets its own data context from the model, rather than sharing
            // the one used by the other bindings here.
            tss.DataContext = model.trackSectionToolsVM;
            gl.AddChild(tss);

            TextBlock title = new TextBlock(systemProvider);
            title.Text = "Music Tracks";
            title.Y = 0.255f;
            title.Height = 0.1f;
            title.TextHorizontalJustification = HorizontalAlignment.Right;
            title.TextVerticalJustfication = VerticalAlignment.Bottom;
            title.Width = 0.15f;

            ScrollPanel sp = new ScrollPanel(systemProvider);
            sp.Y = 0.26f;
            sp.Height = 0.75f;
            sp.VerticalScrollEnabled = true;
            gl.AddChild(sp);

            StackPanel tracksStack = new StackPanel(systemProvider);
            tracksStack.Direction = StackPanelDirection.Down;
            // Auto height lets the stack grow with the number of tracks, so the vertically
            // scrolling ScrollPanel has content taller than itself to scroll.
            tracksStack.HeightType = DimensionType.Auto;
            tracksStack.StackSpacing = 0.01f;
            tracksStack.AddBinding(new DataBinding("ItemsSource", "MusicTracks", systemProvider));
            // Passing this as the template makes the stack call ConstructForData once for each
            // item in MusicTracks to build that item's control.
            tracksStack.ItemsSourceTemplate = this;
            sp.AddChild(tracksStack);

            StackPanel sound = new StackPanel(systemProvider);
            sound.Height = 0.1f;
            sound.Y = 0.26f;
            // X of 0.15 with Width 0.85 fills the rest of the row. This leaves a 0.15-wide strip
            // on the left, the same width as the title text block.
            sound.X = 0.15f;
            sound.Width = 0.85f;
            sound.Direction = StackPanelDirection.Right;
            sound.StackSpacing = -0.01f;

            gl.AddChild(sound);
            // Headings are numbered from 1 up to NumberOfBeatsPerSection, each 0.125 wide. With 8
            // beats, that would be 8 × 0.125 = 1.0 of the strip. The negative spacing overlaps
            // neighbours slightly.
            for(int i = 1; i <= MusicTrackVM.NumberOfBeatsPerSection; i++)
            {
                TextBlock beatLabel = new TextBlock(systemProvider);
                beatLabel.Width = 0.125f;
                beatLabel.Text = i.ToString();
                beatLabel.TextHorizontalJustification = HorizontalAlignment.Right;
                beatLabel.TextVerticalJustfication = VerticalAlignment.Bottom;
                sound.AddChild(beatLabel);
            }
        }

        /// <summary>
        /// The data context must be a MusicTrackVM, or the cast throws. A track flagged as the add
        /// dummy becomes a blue "new" button that routes ButtonClicked to HandleClick. Any other
        /// track becomes a MusicTrackScreen whose data context is that track.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            MusicTrackVM track = (MusicTrackVM)dataContext;
            if(track.IsDummyForAdd)
            {
                Button add = new Button(systemProvider);
                add.Width = 0.15f;
                ObjectHandle<SpriteImage> addButtonImage = null;
                add.UIStyleVariant = 5;
                add.BackgroundSkinColor = new Color(41, 128, 185);
                add.Height = 0.15f;
                add.AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonClicked", systemProvider));
                addButtonImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");
                SpriteImagePanel addButtonImg = new SpriteImagePanel(addButtonImage, systemProvider);
                addButtonImg.Height = 0.8f;
                addButtonImg.Y = 0.1f;

                add.AddChild(addButtonImg);

                TextBlock label = new TextBlock(systemProvider);
                // The label is a child of the button's image, so it sits inside the image's area,
                // with the text centred vertically and justified right.
                label.AddBinding(new DataBinding("UITextBlockText", "ClipName", systemProvider));
                label.TextVerticalJustfication = VerticalAlignment.Center;
                label.TextHorizontalJustification = HorizontalAlignment.Right;
                addButtonImg.AddChild(label);

                return add;
            }

            MusicTrackVM trackVM = (MusicTrackVM)dataContext;
            MusicTrackScreen screen = new MusicTrackScreen(track, systemProvider);
            screen.UIStyleVariant = 1;
            screen.DataContext = track;

            return screen;
        }

        public override void Update(GameTime time)
        {
            // The base update runs first, then the model advances with the same GameTime. The
            // model only progresses while this screen is being updated.
            base.Update(time);
            model.Update(time);
        }

        //Don't need to get special about this- the button is sufficient
        private void SaveSoundButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
        }

        private void renameAudio(object sender, ScreenLocationClickedArgs e){
            // Starts the keyboard flow with the name currently held by the model, so the keyboard
            // opens prefilled with it.
            HandleRenameAudio(model.CurrentSongName);
        }

        private async Task HandleRenameAudio(string currentGameName)
        {
            IScreenKeyboardSystem keyboardSystem = systemProvider.GetSystem<IScreenKeyboardSystem>();
            // Waits until the user closes the on-screen keyboard. Alphabet input type is
            // requested.
            ScreenInputResult inputResult = await keyboardSystem.ShowScreenKeyboard("Rename your sound effect", "Choose a new name", currentGameName, CaldaTra.Engine.Systems.ScreenInputType.Alphabet);

            // On cancel or failure the model is left untouched, and the displayed name stays as it
            // was.
            if (inputResult.WasSuccess)
                model.RenameAudio(inputResult.Result);
        }

        /// <summary>
        /// This converter will take a vector two and cast it to a float.
        /// The first conversion turns the Vector2 into a float.
        /// The second conversion turns the float into a vector 2
        /// </summary>
        public class TargetVector2SourceFloat : IDataConverter
        {
            /// <summary>
            /// Unboxes the source as a float, then places it in X with Y set to 0. For example,
            /// 3.5f becomes (3.5, 0). A boxed int or double here throws InvalidCastException.
            /// </summary>
            public object ConvertFromSourceToTarget(object source)
            {
                float floatValue = (float)source;
                return new Vector2(floatValue, 0);
            }

            /// <summary>
            /// Returns only X, so Y is dropped on the way back. For example, (3.5, 7) becomes 3.5f.
            /// The target must be a boxed Vector2.
            /// </summary>
            public object ConvertFromTargetBackToSource(object target)
            {
                Vector2 v2 = (Vector2)target;
                return v2.X;
            }
        }
    }
}
