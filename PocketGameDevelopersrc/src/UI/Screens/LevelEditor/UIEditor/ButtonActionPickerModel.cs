/*
 * Holds a notifying list of option names for a button action picker; the list starts empty and a
 * change notification fires whenever it is replaced.
 */
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor
{
    public class ButtonActionPickerModel : BasePropertyChangeNotifier
    {
        NotifyingList<string> optionNames;
        public NotifyingList<string> OptionNames
        {
            get { return optionNames; }
            set
            {
                optionNames = value;
                NotifyPropertyChange(nameof(OptionNames));
            }
        }


        public ButtonActionPickerModel()
        {
            this.OptionNames = new NotifyingList<string>();
        }


    }
}
