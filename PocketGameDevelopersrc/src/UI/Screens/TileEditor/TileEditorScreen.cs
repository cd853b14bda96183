/*
 * Builds a tile editing screen for one TileEditorModel. A gray background holds a scroll panel, a
 * top toolbar and a vertical stack whose first entry is a large preview area. A title naming the
 * prefab and a back arrow are added directly to the screen. The preview area holds two buttons of
 * identical size and position, both bound to the entity template's HasAnimations, one through a
 * negating converter, so only one shows at a time: a plus icon when there is no animation, or the
 * default animation playing when there is. Clicks are bound by method name to the entity template
 * model for the preview buttons and to the editor model for the back arrow.
 */
using PocketGameDeveloper.src.UI.Screens.ObjectScreens;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using PocketGameDeveloper.src.LoadedGameModels;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.TileEditor
{
    public class TileEditorScreen : UIControl
    {
        TileEditorModel model;

        bool temp_was_empty = false;
        SpriteImagePanel plusImage;
        TransitionIntent sourceIntent;

        LoadedGameManagerModel loadedGame;
        IAssetCacheSystem assetCache;

        /// <summary>
        /// This constructor leaves model, loadedGame and assetCache null and adds no children.
        /// </summary>
        public TileEditorScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public TileEditorScreen(TileEditorModel model, LoadedGameManagerModel loadedGame, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            this.loadedGame = loadedGame;

            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            UIControl background = new UIControl(systemProvider);
            background.UIStyleVariant = 1;
            background.BackgroundSkinColor = new Color(180, 180, 180);
            AddChild(background);

            ScrollPanel panel;

            panel = new ScrollPanel(systemProvider);
            panel.VerticalScrollEnabled = true;
            panel.Height = 0.85f;
            panel.Width = 1.0f;
            panel.X = 0.01f;
            panel.Y = 0.15f;
            background.AddChild(panel);

            UIControl top_toolbar = new UIControl(systemProvider);
            top_toolbar.Height = 0.15f;
            top_toolbar.Y = -0.01f;
            top_toolbar.UIStyleVariant = 1;
            background.AddChild(top_toolbar);

            TextBlock title = new TextBlock(systemProvider);
            title.X = 0.35f;
            title.Y = 0.01f;
            title.UIStyleVariant = 0;
            title.Width = 0.6f;
            title.Height = 0.15f;

            // PrefabName is read once here, not bound, so the title does not change if the prefab
            // is renamed while the screen is open.
            title.Text = "Tile Editor - " + model.PrefabName;
            title.TextColor = Color.White;

            // The title is a child of the screen itself, not of the toolbar or the background.
            AddChild(title);

            StackPanel stackPanel;

            stackPanel = new StackPanel(systemProvider);
            stackPanel.Direction = StackPanelDirection.VERTICAL;
            stackPanel.HeightType = DimensionType.FLEX;
            stackPanel.StackSpacing = 0.025f;

            background.AddChild(stackPanel);



            UIControl largeTilePreviewPanel = new UIControl(systemProvider);
            largeTilePreviewPanel.Height = 0.7f;
            largeTilePreviewPanel.UIStyleVariant = 1;
            stackPanel.AddChild(largeTilePreviewPanel);

            Button button = new Button(systemProvider);
            button.Width = 0.8f;
            button.Height = 0.6f;
            button.X = 0.05f;
            button.Y = 0.125f;

            button.AddBinding(new DataBinding("UIIsVisible", "HasAnimations", systemProvider));
            // DataBindings[0] is the HasAnimations binding just added, because it is the first
            // binding on this new button. Negating it makes the add button visible only when
            // HasAnimations is false.
            button.DataBindings[0].DataConverter = new CaldaTra.Engine.Binding.Converters.BoolNegateConverter();

            button.UIStyleVariant = 1;
            button.BackgroundSkinColor = new Color(230, 230, 230);
            // Both events resolve to methods named on model.entityTemplateModel, the DataContext
            // set just below. The visibility binding reads HasAnimations from that same object.
            button.AddEventBinding(new SimpleEventBinding("ButtonPressed", "ButtonPressed", systemProvider));
            button.AddEventBinding(new SimpleEventBinding("AddNewTileSprite_ButtonClicked", "ButtonClicked", systemProvider));
            button.DataContext = model.entityTemplateModel;
            largeTilePreviewPanel.AddChild(button);

            

            ObjectHandle<SpriteImage> addIcon = null;

            addIcon = assetCache.LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");

            plusImage = new SpriteImagePanel(addIcon, systemProvider);

            plusImage.Width = 0.5f;
            plusImage.X = 0.25f;
            plusImage.Y = 0.0f;

            button.AddChild(plusImage);

            // This button has the same Width, Height, X and Y as the add button, so the two
            // overlap exactly. Because this binding has no converter, it shows when HasAnimations
            // is true, which is exactly when the add button hides.
            Button button2 = new Button(systemProvider);
            button2.Width = 0.8f;
            button2.Height = 0.6f;
            button2.X = 0.05f;
            button2.Y = 0.125f;

            button2.AddBinding(new DataBinding("UIIsVisible", "HasAnimations", systemProvider));

            button2.UIStyleVariant = 3;
            // A click here calls GoToSpriteEditor on the entity template model, while a click on
            // the add button calls AddNewTileSprite_ButtonClicked.
            button2.AddEventBinding(new SimpleEventBinding("GoToSpriteEditor", "ButtonClicked", systemProvider));
            button2.DataContext = model.entityTemplateModel;
            largeTilePreviewPanel.AddChild(button2);



            SpriteAnimationAnimatedImagePanel sprite;



            sprite = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);

            var binder = new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "DefaultSpriteAnimation", systemProvider);
            // The converter is given the loaded game's engine, so the DefaultSpriteAnimation value
            // passes through it before it reaches the panel.
            binder.DataConverter = new CaldaTra.Engine.Binding.Converters.HandleToNewHandleConverter(model.LoadedGameEngine);

            sprite.AddBinding(binder);
            sprite.Width = 0.8f;
            sprite.X = 0.1f;

            button2.AddChild(sprite);

            Button backBtn = new Button(systemProvider);

            backBtn.Height = 0.1f;
            backBtn.Width = 0.05f;

            backBtn.X = 0.01f;
            backBtn.Y = 0.01f;

            ObjectHandle<SpriteImage> btnSprite = null;

            btnSprite = assetCache.LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow");

            backBtn.AddEventBinding(new SimpleEventBinding("BackArrowButton_ButtonPressed", "ButtonPressed", systemProvider));
            backBtn.AddEventBinding(new SimpleEventBinding("BackArrowButton_ButtonClicked", "ButtonClicked", systemProvider));
            // The back arrow's handlers are looked up on the editor model itself, unlike the
            // preview buttons, which use its entityTemplateModel.
            backBtn.DataContext = model;

            SpriteImagePanel spritePanel = new SpriteImagePanel(btnSprite, systemProvider);
            backBtn.AddChild(spritePanel);

            // The back arrow is the last child added to the screen.
            this.AddChild(backBtn);
        }
    }
}
