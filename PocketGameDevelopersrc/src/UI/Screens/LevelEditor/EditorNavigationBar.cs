using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// The editor's top left navigation bar: back (save and quit), levels, background and camera,
    /// music, game settings and play. Every button is bound by name to an EditorNavigationVM.
    /// </summary>
    public class EditorNavigationBar : UIControl
    {
        private IAssetCacheSystem assetCache;

        public EditorNavigationBar(ISystemProvider systemProvider) : base(systemProvider)
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            this.X = 0.0025f;
            this.Y = 0f;
            this.Width = 0.36f;
            this.Height = 0.1f;

            StackPanel buttons = new StackPanel(systemProvider);
            buttons.Direction = StackPanelDirection.Horizontal;
            buttons.StackSpacing = 0.005f;
            this.AddChild(buttons);

            // The back button's first child must be its arrow: BackButton_ButtonPressed swaps it.
            buttons.AddChild(CreateButton("sprTool_back_arrow", "BackButton_ButtonPressed", "BackButton_ButtonClicked", systemProvider));
            buttons.AddChild(CreateButton("levels", "Pressed", "SceneSelectButton_ButtonClicked", systemProvider));
            buttons.AddChild(CreateButton("background", "Pressed", "BackgroundButton_ButtonClicked", systemProvider));
            buttons.AddChild(CreateButton("music", "Pressed", "MusicButton_ButtonClicked", systemProvider));
            // Handler names must match the view model's methods exactly as spelled here.
            buttons.AddChild(CreateButton("gears", "Pressed", "GearButon_ButtonClicked1", systemProvider));

            Button play = CreateButton("playGameButton", "Pressed", "PlayButton_ButtonClicked", systemProvider);
            // The negating converter makes the play button visible only while HidePlayButton is
            // false.
            play.AddBinding(new DataBinding("UIIsVisible", "HidePlayButton", systemProvider) { DataConverter = new BoolNegateConverter() });
            buttons.AddChild(play);
        }

        private Button CreateButton(string iconName, string pressedHandler, string clickedHandler, ISystemProvider systemProvider)
        {
            Button button = new Button(systemProvider);
            // Six buttons of 0.16 with five gaps of 0.005 sum to 0.985, just under the full width.
            button.Width = 0.16f;
            button.UIStyleVariant = 3;
            button.AddEventBinding(new SimpleEventBinding(pressedHandler, "ButtonPressed", systemProvider));
            button.AddEventBinding(new SimpleEventBinding(clickedHandler, "ButtonClicked", systemProvider));

            // Each icon is looked up by special name once, when its button is built.
            SpriteImagePanel icon = new SpriteImagePanel(assetCache.LoadAssetBySpecialName<SpriteImage>(iconName), systemProvider);
            icon.X = 0.1f;
            icon.Y = 0.1f;
            icon.Width = 0.8f;
            icon.Height = 0.8f;
            button.AddChild(icon);

            return button;
        }
    }
}
