/*
 * A bindable pair of a text string and a display height, where each setter stores its value and
 * raises a notification named after its property on every assignment, even when the value is
 * unchanged.
 */
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    public class MusicTrackDisplayNoteVM : BasePropertyChangeNotifier
    {
        string noteString;
        float displayHeight;

        public string NoteString
        {
            get
            {
                return noteString;
            }
            set
            {
                noteString = value;
                NotifyPropertyChange("NoteString");
            }
        }

        public float DisplayHeight
        {
            get
            {
                return displayHeight;
            }
            set
            {
                displayHeight = value;
                NotifyPropertyChange("DisplayHeight");
            }
        }
    }
}
