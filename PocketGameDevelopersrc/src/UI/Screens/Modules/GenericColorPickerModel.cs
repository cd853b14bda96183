/*
 * Holds the palette and title text that a color picker screen binds to, and raises a change
 * notification whenever either property is replaced.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules;

public class GenericColorPickerModel : BasePropertyChangeNotifier
{
	private NotifyingList<Color> colorPalette;
	public NotifyingList<Color> ColorPalette { get { return colorPalette; } set { colorPalette = value; NotifyPropertyChange(nameof(ColorPalette)); } }

	private string titleBarText;
	public string TitleBarText { get { return titleBarText; } set { titleBarText = value; NotifyPropertyChange(nameof(TitleBarText)); } }

	public GenericColorPickerModel(NotifyingList<Color> colorPalette, string titleBarText)
	{
		// Each color is copied into a new NotifyingList, so later additions to this list do not
		// touch the caller's list. A null palette throws NullReferenceException at Count.
		ColorPalette = new NotifyingList<Color>();
		for(int i = 0; i < colorPalette.Count; i++)
		{
			ColorPalette.Add(colorPalette[i]);
		}
		TitleBarText = titleBarText;
	}
}
