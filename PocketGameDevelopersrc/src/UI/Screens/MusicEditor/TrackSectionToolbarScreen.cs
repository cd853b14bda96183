/*
 * Builds the section toolbar of the music editor and its view models. The left part shows the
 * section counter with previous and next-or-new buttons. The right part is a row of note-length
 * buttons generated from NoteTimingButtonVM items through ConstructForData. TrackSectionToolbarVM
 * tracks the zero-based current and highest section, refreshes IsFirstSection, IsLastSection and
 * the counter text after each move, and forwards section and note-length changes to
 * MusicEditorModel. Each NoteTimingButtonVM keeps a reference back to the toolbar, so a click can
 * move the selection to itself.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    public class TrackSectionToolbarScreen : UIControl, IUITemplateSelector
    {
        public TrackSectionToolbarScreen(ISystemProvider sysmtemProvider) : base(sysmtemProvider)
        {
            StackPanel notesStack = new(sysmtemProvider);
            notesStack.Direction = StackPanelDirection.Horizontal;
            // Positions are fractions of the parent: the note row starts at 0.305, just right of
            // the 0.3-wide section manager.
            notesStack.Width = 0.6f;
            notesStack.StackSpacing = 0.01f;
            notesStack.X = 0.305f;
            notesStack.ItemsSourceTemplate = this;
            notesStack.AddBinding(new DataBinding("ItemsSource", "NoteTimingButtons", sysmtemProvider));
            AddChild(notesStack);

            UIControl sectionManager = new(sysmtemProvider);
            sectionManager.UIStyleVariant = 5;
            sectionManager.Width = 0.3f;
            AddChild(sectionManager);

            StackPanel sectionTextStack = new(sysmtemProvider);
            sectionTextStack.Width = 0.5f;
            sectionTextStack.Direction = StackPanelDirection.Vertical;
            sectionManager.AddChild(sectionTextStack);

            TextBlock sectionText = new(systemProvider);
            sectionText.TextHorizontalJustification = HorizontalAlignment.Middle;
            sectionText.Height = 0.4f;
            sectionText.TextHorizontalJustification = HorizontalAlignment.Middle;
            sectionText.Text = "Sections";
            sectionText.X = -0.2f;
            sectionText.Y = 0.01f;
            sectionTextStack.AddChild(sectionText);

            StackPanel numStack = new(systemProvider);
            numStack.Direction = StackPanelDirection.Horizontal;
            numStack.StackSpacing = -0.05f;
            numStack.Height = 0.6f;
            numStack.X = 0.15f;
            sectionTextStack.AddChild(numStack);

            TextBlock numText = new(systemProvider);
            numText.AddBinding(new DataBinding("UITextBlockText", "SectionOutOfSectionFormattedString", systemProvider));
            numText.Width = 0.85f;
            numStack.AddChild(numText);

            Button nextOrNew = new(systemProvider);
            nextOrNew.Width = 0.25f;
            nextOrNew.Height = 0.8f;
            nextOrNew.Y = 0.1f;
            nextOrNew.X = 0.725f;
            nextOrNew.UIStyleVariant = 6;
            nextOrNew.BackgroundSkinColor = new Color(51, 57, 65);
            nextOrNew.AddEventBinding(new SimpleEventBinding("NextOrNewSection", "ButtonClicked", systemProvider));
            sectionManager.AddChild(nextOrNew);

            TextBlock nextNewText = new(systemProvider);
            nextNewText.AddBinding(new DataBinding("UITextBlockText", "IsLastSection", systemProvider));
            // The converter is attached by index, so it depends on this being the label's first
            // binding; the label text switches on IsLastSection, where a click creates a new
            // section instead of moving to an existing one.
            nextNewText.DataBindings[0].DataConverter = new BoolToStringConverter("+", ">");
            nextNewText.TextHorizontalJustification = HorizontalAlignment.Middle;
            nextNewText.TextVerticalJustfication = VerticalAlignment.Middle;
            nextOrNew.AddChild(nextNewText);

            Button prev = new(systemProvider);
            prev.Width = 0.25f;
            prev.Height = 0.8f;
            prev.Y = 0.1f;
            prev.X = 0.465f;
            prev.UIStyleVariant = 6;
            prev.BackgroundSkinColor = new Color(51, 57, 65);
            prev.AddBinding(new DataBinding("UIIsVisible", "IsFirstSection", systemProvider));
            // Negating IsFirstSection hides the back button on section 0, where PreviousSection
            // would return without doing anything.
            prev.DataBindings[0].DataConverter = new BoolNegateConverter();
            prev.AddEventBinding(new SimpleEventBinding("PreviousSection", "ButtonClicked", systemProvider));
            sectionManager.AddChild(prev);

            TextBlock prevText = new(systemProvider);
            prevText.Text = "<";
            prevText.TextHorizontalJustification = HorizontalAlignment.Middle;
            prevText.TextVerticalJustfication = VerticalAlignment.Middle;
            prev.AddChild(prevText);
        }

        /// <summary>
        /// Builds one note-length button per NoteTimingButtonVM; the click is bound by name to that
        /// view model's HandleClick, and the label shows its NoteName.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            Button button = new(systemProvider);
            button.Width = 0.2f;
            button.AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonClicked", systemProvider));
            button.AddBinding(new DataBinding("UIStyleVariant", "IsSelected", systemProvider));
            // Converters are attached by index, so DataBindings[0] and [1] depend on the two
            // AddBinding calls staying in this order; both switch on IsSelected, one choosing
            // style 6 or 5 and the other the dark or white fill.
            button.DataBindings[0].DataConverter = new BoolToIntConverter(6, 5);
            button.AddBinding(new DataBinding("UIBackgroundSkinColor", "IsSelected", systemProvider));
            button.DataBindings[1].DataConverter = new BoolToColorConverter(new Color(51, 57, 65), Color.White);

            TextBlock label = new(systemProvider);
            label.AddBinding(new DataBinding("UITextBlockText", "NoteName", systemProvider));
            label.TextHorizontalJustification = HorizontalAlignment.Middle;
            label.TextVerticalJustfication = VerticalAlignment.Middle;
            button.AddChild(label);

            return button;
        }
    }

    /// <summary>
    /// Section state is zero-based: currentSectionNumber is the section shown and highestSectionId
    /// is the last one that exists.
    /// </summary>
    public class TrackSectionToolbarVM : BasePropertyChangeNotifier
    {
        private MusicEditorModel ParentVM;
        private int currentSectionNumber;
        private int highestSectionId;

        private string sectionOutOfSectionFormattedString;
        private bool isLastSection;
        private bool isFirstSection;
        private NoteTimingButtonVM currentNoteTimingButton;

        private NotifyingList<NoteTimingButtonVM> noteTimingButtons;

        public string SectionOutOfSectionFormattedString { get => sectionOutOfSectionFormattedString; set { sectionOutOfSectionFormattedString = value; NotifyPropertyChange(); } }
        public bool IsLastSection { get => isLastSection; set { isLastSection = value; NotifyPropertyChange(); } }
        public bool IsFirstSection { get => isFirstSection; set { isFirstSection = value; NotifyPropertyChange(); } }
        public NotifyingList<NoteTimingButtonVM> NoteTimingButtons { get => noteTimingButtons; set { noteTimingButtons = value; NotifyPropertyChange(); } }

        public TrackSectionToolbarVM(MusicEditorModel parentVM, int initialNumberOfSections, ISystemProvider systemProvider)
        {
            ParentVM = parentVM;
            NoteTimingButtons = new NotifyingList<NoteTimingButtonVM>();
            // The number passed is the denominator of the note fraction (4 is a quarter note), and
            // the order of the Add calls below is the left-to-right button order.
            NoteTimingButtonVM wholeNote = new NoteTimingButtonVM(1, this);
            NoteTimingButtonVM halfNote = new NoteTimingButtonVM(2, this);
            NoteTimingButtonVM quarterNote = new NoteTimingButtonVM(4, this);
            // Starting with the quarter note selected means currentNoteTimingButton is already set
            // when ChangeNoteTiming first clears it.
            quarterNote.IsSelected = true;
            currentNoteTimingButton = quarterNote;
            NoteTimingButtonVM eighthNote = new NoteTimingButtonVM(8, this);
            NoteTimingButtonVM sixteenthNote = new NoteTimingButtonVM(16, this);

            NoteTimingButtons.Add(wholeNote);
            NoteTimingButtons.Add(halfNote);
            NoteTimingButtons.Add(quarterNote);
            NoteTimingButtons.Add(eighthNote);
            NoteTimingButtons.Add(sixteenthNote);

            currentSectionNumber = 0;
            // With 3 initial sections, highestSectionId is 2, so the counter reads "1/3",
            // IsFirstSection is true and IsLastSection is false.
            highestSectionId = initialNumberOfSections - 1;
            UpdateFirstLastBools();

            UpdateFormattedString();
        }

        /// <summary>
        /// Moves the selection by clearing the previously selected button before marking the new
        /// one. Clicking the button that is already selected clears and then re-sets the same flag,
        /// so it stays selected. The timing is then forwarded to the editor model.
        /// </summary>
        public void ChangeNoteTiming(int newTime, NoteTimingButtonVM vm)
        {
            currentNoteTimingButton.IsSelected = false;
            vm.IsSelected = true;
            currentNoteTimingButton = vm;
            ParentVM.ChangeNoteTiming(newTime);
        }

        /// <summary>
        /// There is no upper limit: moving past the highest section raises highestSectionId. At
        /// "3/3" (current 2, highest 2), a click gives current 3, highest 3 and "4/4".
        /// </summary>
        public void NextOrNewSection(object src, ScreenLocationClickedArgs args)
        {
            currentSectionNumber += 1;
            if (currentSectionNumber > highestSectionId)
            {
                highestSectionId = currentSectionNumber;
            }
            // The editor model is switched to the new section before the flags and counter text
            // are refreshed.
            ParentVM.SetCurrentSection(currentSectionNumber);
            UpdateFirstLastBools();
            UpdateFormattedString();
        }

        public void PreviousSection(object src, ScreenLocationClickedArgs args)
        {
            // Returns without change on section 0, so the index never goes negative.
            if (currentSectionNumber <= 0) return;
            currentSectionNumber -= 1;
            ParentVM.SetCurrentSection(currentSectionNumber);
            UpdateFirstLastBools();
            UpdateFormattedString();
        }

        private void UpdateFirstLastBools()
        {
            // IsLastSection drives the next-or-new button label, and IsFirstSection drives the
            // visibility of the back button.
            if (currentSectionNumber == highestSectionId) 
            {
                IsLastSection = true;
            }
            else
            {
                IsLastSection= false;
            }

            if (currentSectionNumber <= 0) 
            { 
                IsFirstSection = true; 
            }
            else
            {
                IsFirstSection = false; 
            }
        }

        private void UpdateFormattedString()
        {
            // Adds 1 to both zero-based values for display; for example, current 0 and highest 4
            // give "1/5".
            SectionOutOfSectionFormattedString = (currentSectionNumber + 1).ToString() + "/" + (highestSectionId + 1).ToString();
        }

    }

    /// <summary>
    /// View model for one note-length button; NoteTiming is the denominator of the note fraction.
    /// </summary>
    public class NoteTimingButtonVM : BasePropertyChangeNotifier
    {
        private bool isSelected;
        private int noteTiming;
        private string noteName;

        private TrackSectionToolbarVM ParentVM;

        public bool IsSelected { get => isSelected; set { isSelected = value; NotifyPropertyChange(); } }
        public int NoteTiming { get => noteTiming; set { noteTiming = value; NotifyPropertyChange(); } }
        public string NoteName { get => noteName; set { noteName = value; NotifyPropertyChange(); } }

        public NoteTimingButtonVM(int noteTiming, TrackSectionToolbarVM parentVM)
        {
            ParentVM = parentVM;
            NoteTiming = noteTiming;
            switch (noteTiming)
            {
                case 1: NoteName = "whole"; break;
                case 2: NoteName = "half"; break;
                case 4: NoteName = "quarter"; break;
                case 8: NoteName = "eighth"; break;
                case 16: NoteName = "sixteenth"; break;
                // Any value other than 1, 2, 4, 8 or 16, including 3, leaves NoteName null.
                case 3: break;
            }
        }

        public void HandleClick(object src, ScreenLocationClickedArgs args)
        {
            // The toolbar's ChangeNoteTiming sets IsSelected again and clears the previously
            // selected button, so the single selection is managed there.
            IsSelected = true;
            ParentVM.ChangeNoteTiming(NoteTiming, this);
        }
    }
}
