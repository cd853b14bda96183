/*
 * Builds the sound-effect editor screen. The left panel holds a back or save button and a list of
 * generator buttons, and this class acts as the list's item template. The right panel holds the
 * clip name with a rename button, a play button, a save-state message and a scrollable column of
 * parameter spinners. Widgets bind by property name to their data context, and event bindings name
 * the data-context methods that button events call. Renaming goes through the on-screen keyboard
 * to model.RenameAudio. AudioGeneratorButtonVM backs each generator button: pressing it highlights
 * the button, and clicking it clears the highlight and asks the parent model for a new sound of
 * that button's type.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Graphics;
using System;
using System.Linq;
using System.Text.Unicode;
using System.Threading.Tasks;

using Color = Microsoft.Xna.Framework.Color;

namespace PocketGameDeveloper.src.UI.Screens.AudioEditor
{
    internal class AudioEditorScreen : UIControl, IUITemplateSelector
    {
        /// <summary>
        /// The model is used directly only for renaming; all other interaction goes through
        /// bindings.
        /// </summary>
        AudioEditorModel model;
        public AudioEditorScreen(AudioEditorModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;


            UIControl mainPanel = new UIControl(systemProvider) { UIStyleVariant = 1, BackgroundSkinColor = new Color(80, 80, 80) };
            this.AddChild(mainPanel);

            UIControl leftPanel = new UIControl(systemProvider) { Width = .4f };
            leftPanel.UIStyleVariant= 1;
            mainPanel.AddChild(leftPanel);

            // The right panel starts at .405, leaving a .005 gap after the left panel's .4 width.
            UIControl rightPanel = new UIControl(systemProvider) { X = .405f };
            rightPanel.UIStyleVariant = 1;
            rightPanel.Width = .6f;
            mainPanel.AddChild(rightPanel);

            UIControl audioNamePanel = new UIControl(systemProvider) { UIStyleVariant = 2, X = .2f, Width = .4f, Height = .075f, Y = .07f };
            // Many widgets bind UIIsVisible to AudioClipReady, so they stay hidden until a clip is
            // ready.
            audioNamePanel.AddBinding(new DataBinding("UIIsVisible", "AudioClipReady", systemProvider));
            audioNamePanel.BackgroundSkinColor = new Color(57, 65, 75);
            rightPanel.AddChild(audioNamePanel);

            TextBlock soundNameTextBlock = new(systemProvider) { X = .2f, Width = .35f, Height = .075f, Text = "Sound Name:", Y=.01f };  
            soundNameTextBlock.AddBinding(new DataBinding("UIIsVisible", "AudioClipReady", systemProvider));
            soundNameTextBlock.TextHorizontalJustification = HorizontalAlignment.RIGHT;
            rightPanel.AddChild(soundNameTextBlock);


            TextBlock soundNameValue = new(systemProvider);
            soundNameValue.AddBinding(new DataBinding("UITextBlockText", "CurrentSFXName", systemProvider));
            soundNameValue.TextHorizontalJustification = HorizontalAlignment.RIGHT;
            soundNameValue.TextVerticalJustfication = VerticalAlignment.CENTER;
            audioNamePanel.AddChild(soundNameValue);

            Button renameSoundNameButton = new(systemProvider);
            // Rename uses a direct event handler, while play, save and the generator buttons use
            // SimpleEventBinding by method name.
            renameSoundNameButton.ButtonClicked += renameAudio;
            renameSoundNameButton.X = .85f;
            renameSoundNameButton.Width = .3f;

            audioNamePanel.AddChild(renameSoundNameButton);

            SpriteImagePanel pencilImage = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_editText"), systemProvider) { Height = .8f, Y = .1f };
            renameSoundNameButton.AddChild(pencilImage);

            TextBlock keepMessage = new TextBlock(systemProvider);
            // The save message has two bindings: ShowSaveState controls whether it is visible, and
            // SaveState supplies its text.
            keepMessage.AddBinding(new DataBinding("UIIsVisible", "ShowSaveState", systemProvider));
            keepMessage.TextHorizontalJustification = HorizontalAlignment.RIGHT;
            keepMessage.TextVerticalJustfication = VerticalAlignment.BOTTOM;
            keepMessage.AddBinding(new DataBinding("UITextBlockText", "SaveState", systemProvider));
            rightPanel.AddChild(keepMessage);


            TextBlock listOfGens = new(systemProvider);
            listOfGens.Text = "Sound Generators";
            listOfGens.TextHorizontalJustification = HorizontalAlignment.RIGHT;

            leftPanel.AddChild(listOfGens);

            ScrollPanel genScrollPanel = new(systemProvider);
            genScrollPanel.X = .05f;
            genScrollPanel.Y = .15f;
            genScrollPanel.Width = 1f;
            genScrollPanel.VerticalScrollEnabled = true;
            // The spinner column goes in the right panel and scrolls vertically.
            rightPanel.AddChild(genScrollPanel);

            StackPanel genStackPanel = new(systemProvider);
            genStackPanel.Direction = StackPanelDirection.vertical;
            genStackPanel.StackSpacing = .01f;
            genScrollPanel.AddChild(genStackPanel);


            Button playButton = new Button(systemProvider);
            playButton.Width = .15f;
            playButton.Height = .1f;
            playButton.X = .01f;
            playButton.Y = .04f;
            // ButtonClicked is routed to a data-context method named CallPlay, in the same way
            // that ConstructForData routes generator buttons to AudioGeneratorButtonVM.HandleClick
            // and HandlePress.
            playButton.AddEventBinding(new SimpleEventBinding("CallPlay", "ButtonClicked", systemProvider));

            TextBlock testText = new TextBlock(systemProvider);
            testText.Width = .15f;
            testText.Height = .15f;
            testText.X = .01f;
            testText.Y = .01f;
            testText.Text = "Test";
            testText.TextHorizontalJustification = HorizontalAlignment.RIGHT;
            testText.TextVerticalJustfication = VerticalAlignment.TOP;
            testText.AddBinding(new DataBinding("UIIsVisible", "AudioClipReady", systemProvider));

            rightPanel.AddChild(testText);

            SpriteImagePanel playButtonImage = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("playButton"), systemProvider) { Height = .8f, Y = .1f };
            playButton.AddBinding(new DataBinding("UIIsVisible", "AudioClipReady", systemProvider));
            playButton.AddChild(playButtonImage);
            rightPanel.AddChild(playButton);

            TextBlock saveText = new TextBlock(systemProvider);
            saveText.Width = .15f;
            saveText.Height = .15f;
            saveText.X = .675f;
            saveText.Y = .01f;
            saveText.Text = "Save";
            saveText.AddBinding(new DataBinding("UIIsVisible", "AudioClipReady", systemProvider));
            saveText.TextHorizontalJustification = HorizontalAlignment.RIGHT;
            saveText.TextVerticalJustfication = VerticalAlignment.TOP;
            

            Button saveButton = new Button(systemProvider);
            saveButton.Width = .15f;
            saveButton.Height = .1f;
            saveButton.X = .01f;
            saveButton.Y = .01f;
            // Clicks go to the data-context method CallSaveOrBack, and the button shows a
            // back-arrow sprite.
            saveButton.AddEventBinding(new SimpleEventBinding("CallSaveOrBack", "ButtonClicked", systemProvider));


            SpriteImagePanel saveButtonImage = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow"), systemProvider) { Height = .8f, Y = .1f };
            saveButton.AddChild(saveButtonImage);
            leftPanel.AddChild(saveButton);


            StackPanel buttonsStackPanel = new StackPanel(systemProvider);
            buttonsStackPanel.Direction = StackPanelDirection.vertical;
            buttonsStackPanel.X = .15f;
            buttonsStackPanel.Y = .115f;
            buttonsStackPanel.Width = .7f;
            // Items come from the GenButtons collection, and setting ItemsSourceTemplate to this
            // makes ConstructForData build one control per item.
            buttonsStackPanel.AddBinding(new DataBinding("ItemsSource", "GenButtons", systemProvider));
            buttonsStackPanel.ItemsSourceTemplate = this;
            
            leftPanel.AddChild(buttonsStackPanel);



            // Each spinner binds to the property named by its first argument. For example,
            // FreqSlide gets a step of .1 and a range of -100 to 100, shown with one decimal
            // place.
            genStackPanel.AddChild(createSpinner("BaseFreq", "Frequency", "The makes the sound effect higher or lower.", "{0:0.00}",  .01f, 60f));
            genStackPanel.AddChild(createSpinner("FreqSlide", "Slide", "Below zero makes it slide down, above zero makes it slide up. Adjust it to get those wooosheeee sounds. I hope that helps. Good luck.", "{0:0.0}", .1f, 100f, -100));
            genStackPanel.AddChild(createSpinner("EnvAttack", "Attack", "This is how long the sound takes to go from start to peak of the noise. Make softer starting stuff with this. Like weeooaah", "{0:0.0}", .1f, 1f));
            genStackPanel.AddChild(createSpinner("EnvDecay", "Decay", "This is how long a sound effect goes from peak to off. I honestly don't understand how it works with the slide. But it does.", "{0:0.0}", .1f, 1f));
            genStackPanel.AddChild(createSpinner("EnvSustain", "Duration", "This is how long the sound effect will last. But not exactly? Pair it with Decay to make stuff that will hurt your ears.", "{0:0.0}", .1f, 1f));
            genStackPanel.AddChild(createSpinner("Volume", "Volume", "The volume of the sound.", "{0:0.0}", .1f, 1f));
            genStackPanel.AddChild(createSpinner("VibratoAmount", "Waveyness", "Vibrato. Just mess around with it and see what it does. Combine it with wavy speed to make stuff go woobeewoobeewoobee.", "{0:0.0}", .1f, .6f));
            genStackPanel.AddChild(createSpinner("VibratoSpeed", "Wavyness Speed", "How fast the wavyness is.", "{0:0.0}", .1f, 60f));
        }

        /// <summary>
        /// Returns the title TextBlock with the editor as its child, so the caller adds one control
        /// per parameter. The defaults give a step of .1 and a range of 0 to 60.
        /// </summary>
        private UIControl createSpinner(string bindingPath, string spinnertitle, string tooltip, string format, float tickAmount = .1f, float maxValue = 60f, float minValue = 0f)
        {
            
            TextBlock spinnerText = new TextBlock(systemProvider);
            spinnerText.Text = spinnertitle;
            spinnerText.X = .05f;
            spinnerText.Width = .9f;
            spinnerText.Height = .125f;
            spinnerText.TextHorizontalJustification = HorizontalAlignment.LEFT;
            spinnerText.TextVerticalJustfication = VerticalAlignment.BOTTOM;
            spinnerText.AddBinding(new DataBinding("UIIsVisible", "AudioClipReady", systemProvider));

            FloatPropertyEditorPanel editor = new FloatPropertyEditorPanel(systemProvider, FloatPropertyEditorPanel.spinnerDirection.horizontal, format);
            editor.setOutsideTooltip(tooltip);
            editor.TickCount = tickAmount;
            editor.MaxValue = maxValue;
            editor.minValue = minValue;

            DataBinding dataBinding = new DataBinding("FloatPropertyEditorPanel_SpinnerValue", bindingPath, systemProvider);
            // Two-way binding that updates the source on property change means each spinner edit
            // is written straight into the bound property.
            dataBinding.BindMode = CaldaTra.Engine.Binding.BindingMode.TWOWAY;
            dataBinding.TwoWaySyncMode = CaldaTra.Engine.Binding.TwoWayBindingSyncMode.UPDATE_SOURCE_ON_PROPERTY_CHANGE;
            editor.AddBinding(dataBinding);

            spinnerText.AddChild(editor);
            return spinnerText;
        }


        private void renameAudio(object sender, ScreenLocationClickedArgs e)
        {
            // The returned Task is not awaited, so this handler returns at once and the rename
            // happens after the keyboard closes.
            HandleRenameAudio(model.CurrentSFXName);
        }

        private async Task HandleRenameAudio(string currentGameName)
        {

            IScreenKeyboardSystem keyboardSystem = systemProvider.GetSystem<IScreenKeyboardSystem>();
            // The keyboard opens prefilled with the current name.
            ScreenInputResult screenInputResult = await keyboardSystem.ShowScreenKeyboard("Rename your sound effect", "Choose a new name", currentGameName, ScreenInputType.text);
            // If the input does not succeed, the name stays unchanged.
            if (screenInputResult.WasSuccess)
            {
                model.RenameAudio(screenInputResult.Result);
            }
        }

        /// <summary>
        /// Called once for each GenButtons item. The item, an AudioGeneratorButtonVM, is the data
        /// context that the bindings below resolve against.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {


            Button button = new Button(systemProvider);
            button.Height = .125f;
            DataBinding buttonStyleDataBinding = new DataBinding("UIStyleVariant", "IsSelected", systemProvider);
            // IsSelected is converted to style variant 5 or 3, so the button's look follows the
            // press state.
            buttonStyleDataBinding.DataConverter = new CaldaTra.Engine.Binding.Converters.BoolToIntConverter(5, 3);

            button.AddBinding(buttonStyleDataBinding);
            // Click and press are bound to HandleClick and HandlePress on the item's view model.
            button.AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonClicked", systemProvider));
            button.AddEventBinding(new SimpleEventBinding("HandlePress", "ButtonPressed", systemProvider));

            TextBlock buttonText  = new TextBlock(systemProvider);

            buttonText.AddBinding(new DataBinding("UITextBlockText", "ClipName", systemProvider));
            buttonText.TextHorizontalJustification = HorizontalAlignment.RIGHT;
            buttonText.TextVerticalJustfication = VerticalAlignment.BOTTOM;
            button.AddChild(buttonText);

            SpriteImagePanel buttonImage = new SpriteImagePanel(systemProvider);
            buttonImage.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "PreviewImage", systemProvider));
            buttonImage.Width = .2f;
            buttonImage.Height = .8f;
            buttonImage.X = .05f;
            buttonImage.Y = .1f;

            button.AddChild(buttonImage);

            return button;
        }
    }






    public class AudioGeneratorButtonVM : BasePropertyChangeNotifier
    {

        private bool isSelected = false;
        public bool IsSelected { get => isSelected; set { isSelected = value; NotifyPropertyChange(); } }

        private ObjectHandle<SpriteImage> previewImage;
        public ObjectHandle<SpriteImage> PreviewImage { get => previewImage; set { previewImage = value; NotifyPropertyChange(); } }

        private ObjectHandle availableClip;
        public ObjectHandle AvailableClip { get => availableClip; set { availableClip = value; NotifyPropertyChange(); } }

        private string clipName;
        public string ClipName  { get => clipName; set { clipName = value; NotifyPropertyChange(); } }

        /// <summary>
        /// The generator kind passed to the parent model when the button is clicked.
        /// </summary>
        private Enum type;

        private AudioEditorModel ParentVM;

        public AudioGeneratorButtonVM(string buttonname, string texture, Enum type, AudioEditorModel parentVM, ISystemProvider systemProvider)
        {
            this.ParentVM = parentVM;
            // The name is assigned to the field directly, so no change notification fires during
            // construction, while PreviewImage goes through its notifying setter.
            this.clipName = buttonname;
            this.type = type;
            this.PreviewImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(texture);
        }

        public void HandlePress(object src, ScreenLocationPressedArgs args)
        {
            // The button stays highlighted through the IsSelected style binding until the click
            // handler clears it.
            IsSelected = true;
            
        }

        public void HandleClick(object src, ScreenLocationClickedArgs args)
        {
            IsSelected = false;
            // The highlight is cleared before the parent model generates the new sound for this
            // type.
            ParentVM.GenerateNewSound(type);
        }
    }
}
