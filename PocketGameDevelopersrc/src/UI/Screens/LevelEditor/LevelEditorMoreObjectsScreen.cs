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
    /// Full list of the game's objects, opened from the level editor's "More" button: every
    /// available object as a tile that selects it, and the back arrow of a LevelEditorMoreObjectsVM
    /// (going back rebuilds the quick access bar).
    /// </summary>
    public class LevelEditorMoreObjectsScreen : UIControl
    {
        public LevelEditorMoreObjectsScreen(LevelEditorVM levelModel, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.UIStyleVariant = 1;

            // The back button's first child must be its arrow: BackArrowButton_ButtonPressed swaps it.
            Button backButton = new Button(systemProvider);
            backButton.X = 0.01f;
            backButton.Y = 0.01f;
            backButton.Width = 0.1f;
            backButton.Height = 0.1f;
            backButton.UIStyleVariant = 3;
            backButton.AddEventBinding(new SimpleEventBinding("BackArrowButton_ButtonPressed", "ButtonPressed", systemProvider));
            backButton.AddEventBinding(new SimpleEventBinding("BackArrowButton_ButtonClicked", "ButtonClicked", systemProvider));
            this.AddChild(backButton);

            SpriteImagePanel backArrow = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow"), systemProvider);
            backArrow.Width = 0.8f;
            backArrow.Height = 0.8f;
            backArrow.X = 0.1f;
            backArrow.Y = 0.1f;
            backButton.AddChild(backArrow);

            TextBlock title = new TextBlock(systemProvider);
            title.Text = "All Objects";
            title.Y = 0.01f;
            title.Height = 0.1f;
            title.TextHorizontalJustification = HorizontalAlignment.Center;
            this.AddChild(title);

            ScrollPanel scrollPanel = new ScrollPanel(systemProvider);
            scrollPanel.VerticalScrollEnabled = true;
            scrollPanel.X = 0.05f;
            scrollPanel.Y = 0.15f;
            scrollPanel.Width = 0.9f;
            scrollPanel.Height = 0.8f;
            this.AddChild(scrollPanel);

            FlowPanel objects = new FlowPanel(systemProvider);
            objects.Direction = StackPanelDirection.Horizontal;
            objects.HorizontalFlowSpacing = 0.01f;
            objects.VerticalFlowSpacing = 0.01f;
            objects.HeightType = DimensionType.Auto;
            scrollPanel.AddChild(objects);

            // Same tile as the quick access bar: the object's first frame, highlighted while
            // selected; a tap selects the object.
            foreach (AvailableEntityVM entity in levelModel.AvailableEntities)
            {
                Button tile = new Button(systemProvider);
                tile.Width = 0.15f;
                tile.Height = 0.25f;
                tile.DataContext = entity;
                tile.AddBinding(new DataBinding("UIStyleVariant", "Selected", systemProvider) { DataConverter = new BoolToIntConverter(5, 3) });
                tile.AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonClicked", systemProvider));
                objects.AddChild(tile);

                SpriteImagePanel frame = new SpriteImagePanel(systemProvider);
                frame.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "DefaultFrame", systemProvider));
                frame.Width = 0.85f;
                frame.Height = 0.85f;
                frame.X = 0.08f;
                frame.Y = 0.08f;
                tile.AddChild(frame);
            }
        }
    }
}
