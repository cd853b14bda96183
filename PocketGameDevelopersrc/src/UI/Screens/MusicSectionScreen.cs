/*
 * Lays out one music section: a downward stack that turns each item of the bound Beats collection
 * into a MusicBeatsScreen, plus a button whose click is bound to AddNoteByLocation. The control
 * serves as its own template selector for that stack.
 */
using PocketGameDeveloper.src.UI.Screens.MusicEditor;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;


namespace PocketGameDeveloper.src.UI.Screens
{
    public class MusicSectionScreen : UIControl, IUITemplateSelector
    {
        public MusicSectionScreen(ISystemProvider systemProvider)
        : base(systemProvider)
        {
            this.Width = 1f;
            StackPanel collectionOfLooks = new StackPanel(systemProvider);
            collectionOfLooks.Direction = StackPanelDirection.Down;
            collectionOfLooks.AddBinding(new DataBinding("ItemsSource", "Beats", systemProvider));
            // Setting this makes ConstructForData below run once per Beats item. Each item becomes
            // the new screen's DataContext, and parent is ignored.
            collectionOfLooks.ItemsSourceTemplate = this;
            this.AddChild(collectionOfLooks);
            
			Button buttonOverBottomTrack = new Button(systemProvider);
            buttonOverBottomTrack.AddEventBinding(new SimpleEventBinding("AddNoteByLocation", "ButtonClicked", systemProvider));
			this.AddChild(buttonOverBottomTrack);
		}
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            var beatScreen = new MusicBeatsScreen(this.systemProvider);
            beatScreen.DataContext = dataContext;
            return beatScreen;
        }
    }
}
