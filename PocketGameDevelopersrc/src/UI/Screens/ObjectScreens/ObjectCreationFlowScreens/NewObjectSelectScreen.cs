/*
 * Builds the screen for choosing a new object to create. A scrolling list of object groups sits on
 * the left, and a detail panel on the right shows an icon, a title, a description, the object
 * count and the increase-max, create and exit buttons. The constructor stores the model and calls
 * CreateUI, which fetches the asset cache before building anything, because createIncreasMaxButton
 * reads that cache. The screen is also its own template selector: the group list binds its
 * ItemsSource to ObjectGroups and builds each entry through ConstructForData. Each entry is an
 * ObjectCreationGroupPanel that shares this screen's model.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Components.Styles;
using PocketGameDeveloper.src.UI.Screens.Modules;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.ObjectCreationFlowScreens
{
    /// <summary>
    /// Implementing IUITemplateSelector lets this screen be assigned as ItemsSourceTemplate on the
    /// group list inside CreateUI.
    /// </summary>
    public class NewObjectSelectScreen : UIControl, IUITemplateSelector
    {
        /// <summary>
        /// Passed unchanged to every ObjectCreationGroupPanel that ConstructForData creates.
        /// </summary>
        private NewObjectSelectModel model;
        /// <summary>
        /// Null until CreateUI assigns it, so createIncreasMaxButton must not run before that
        /// assignment.
        /// </summary>
        private IAssetCacheSystem assetCache;
        public NewObjectSelectScreen(NewObjectSelectModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            // The whole control tree is built during construction, using the systemProvider
            // already set by the base constructor.
            CreateUI(); 
                
        }



        private void CreateUI()
        {

            // Fetched first because createIncreasMaxButton, called further down this method, loads
            // the coin sprite through this cache.
            this.assetCache = this.systemProvider.GetSystem<IAssetCacheSystem>();

            // The root container for all other widgets on this screen.
            UIControl backPanel = new UIControl(systemProvider);
            backPanel.UIStyleVariant = 1;
            AddChild(backPanel);
       


            TextBlock titleText = new TextBlock(systemProvider);
            // Positions look like fractions of the parent: X .4 with Width .2 spans .4 to .6,
            // which centres the title.
            titleText.X = .4f;
            titleText.Y = .01f;
            titleText.Text = "Pick something to create";
            titleText.Width = .2f;

            backPanel.AddChild(titleText);

            ScrollPanel categoriesPanel = new ScrollPanel(systemProvider);
            categoriesPanel.VerticalScrollEnabled = true;
            // Starting at Y .1 with Height .89, the list ends at .99 and leaves the top band for
            // the title.
            categoriesPanel.Height = .89f;
            categoriesPanel.Y = .1f;
            backPanel.AddChild(categoriesPanel);

            var itemScrollPanel = new StackPanel(systemProvider);
            itemScrollPanel.Direction = StackPanelDirection.Vertical;
            itemScrollPanel.StackSpacing = .01f;
            itemScrollPanel.HeightType = DimensionType.Stars;
            // ItemsSource follows the ObjectGroups property by name.
            itemScrollPanel.AddBinding(new DataBinding("ItemsSource", "ObjectGroups", systemProvider));
            // Entries for ObjectGroups are built by this screen's ConstructForData.
            itemScrollPanel.ItemsSourceTemplate = this;
            categoriesPanel.AddChild(itemScrollPanel);

            

            var itemsPanel = new StackPanel(systemProvider);
            // X .575 plus Width .415 puts the right edge at .99, matching the bottom margin of the
            // list.
            itemsPanel.X = .575f;
            itemsPanel.Y = .1f;
            itemsPanel.Height = .85f;
            itemsPanel.Width = .415f;
            itemsPanel.UIStyleVariant = 2;
            itemsPanel.BackgroundSkinColor = PocketStyles.IndentedColor;
            itemsPanel.Direction = StackPanelDirection.Vertical;
            backPanel.AddChild(itemsPanel);
          

            var itemIcon = new SpriteImagePanel(systemProvider);
            // This binding and the Title and Description bindings below take their values from
            // properties named by string.
            itemIcon.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "Icon", systemProvider));
            itemIcon.Width = .2f;
            itemIcon.Height = .2f;
            itemIcon.X = .4f;
            itemIcon.Y = .01f;
            itemsPanel.AddChild(itemIcon);

            var itemNameText = new TextBlock(systemProvider);
            itemNameText.AddBinding(new DataBinding("UITextBlockText", "Title", systemProvider));
            itemNameText.Height = .1f;
            itemNameText.TextHorizontalJustification = HorizontalAlignment.Center;
            itemNameText.TextVerticalJustfication = VerticalAlignment.Center;
            itemsPanel.AddChild(itemNameText);

            var itemDescriptionText = new TextBlock(systemProvider);
            itemDescriptionText.AddBinding(new DataBinding("UITextBlockText", "Description", systemProvider));
            itemDescriptionText.X = .05f;
            itemDescriptionText.Width = .8f;
            itemDescriptionText.Height = .45f;
            itemDescriptionText.AllowWordWrap = true;
            itemDescriptionText.TextHorizontalJustification = HorizontalAlignment.Center;
            itemDescriptionText.TextVerticalJustfication = VerticalAlignment.Center;
            itemsPanel.AddChild(itemDescriptionText);

            var actionsPanel = new StackPanel(systemProvider);
            actionsPanel.Height = .2f;
            actionsPanel.StackSpacing = .01f;
            actionsPanel.X = .015f;
            itemsPanel.AddChild(actionsPanel);

            var horizontalPanel = new StackPanel(systemProvider);
            // The width of .625 here plus .35 for the create button comes to .975 of actionsPanel.
            horizontalPanel.Width = .625f;
            horizontalPanel.Direction = StackPanelDirection.Vertical;
            horizontalPanel.AddChild(createObjectCountText());
            horizontalPanel.AddChild(createIncreasMaxButton());
            actionsPanel.AddChild(horizontalPanel);

            var useObjectPanel = new Button(systemProvider);
            useObjectPanel.Width = .35f;
            useObjectPanel.UIStyleVariant = 6;
            useObjectPanel.BackgroundSkinColor = PocketStyles.AffirmativeActionColor;
            // With BoolNegateConverter, the create button is hidden while AsyncThingsHappening is
            // true.
            useObjectPanel.AddBinding(new DataBinding("UIIsVisible", "AsyncThingsHappening", systemProvider));
            // Index 0 is the binding added just above, since it is the first binding on this new
            // button.
            useObjectPanel.DataBindings[0].DataConverter = new BoolNegateConverter();
            // Press and click are routed by string to separate handlers, so those names must match
            // handlers exactly.
            useObjectPanel.AddEventBinding(new SimpleEventBinding("UseObjectButton_ButtonPressed", "ButtonPressed", systemProvider));
            useObjectPanel.AddEventBinding(new SimpleEventBinding("UseObjectButton_ButtonClicked", "ButtonClicked", systemProvider));
            actionsPanel.AddChild(useObjectPanel);

            TextBlock useObjectText = new TextBlock(systemProvider);
            useObjectText.Text = "Create!";
            useObjectText.TextHorizontalJustification = HorizontalAlignment.Center;
            useObjectText.TextVerticalJustfication = VerticalAlignment.Center;
            useObjectPanel.AddChild(useObjectText);


            var exitButton = new ExitButton(systemProvider);
            backPanel.AddChild(exitButton);
        }

        /// <summary>
        /// Builds a button that shows a label, a coin icon and a fixed cost text. Like the create
        /// button, it is hidden while AsyncThingsHappening is true, and a click is routed to
        /// IncreaseMaxButtonClicked.
        /// </summary>
        public Button createIncreasMaxButton()
        {
            var increaseMaxButton = new Button(systemProvider);
            increaseMaxButton.Height = .5f;
            increaseMaxButton.UIStyleVariant = 3;
            increaseMaxButton.AddBinding(new DataBinding("UIIsVisible", "AsyncThingsHappening", systemProvider));
            increaseMaxButton.DataBindings[0].DataConverter = new BoolNegateConverter();
            increaseMaxButton.AddEventBinding(new SimpleEventBinding("IncreaseMaxButtonClicked", "ButtonClicked", systemProvider));

            var increaseMaxPanel = new StackPanel(systemProvider);
            increaseMaxButton.AddChild(increaseMaxPanel);

            TextBlock increaseText = new TextBlock(systemProvider);
            increaseText.Text = "Increase Max:";
            increaseText.TextVerticalJustfication = VerticalAlignment.Center;
            increaseText.Width = .65f;
            increaseText.X = .01f;
            increaseMaxPanel.AddChild(increaseText);


            // Loaded by special name, so this depends on assetCache having been assigned in
            // CreateUI.
            var increaseMaxCostImage = assetCache.LoadAssetBySpecialName<SpriteImage>("coins");
            var coinSpriteImage = new SpriteImagePanel(increaseMaxCostImage, systemProvider);
            coinSpriteImage.Height = .8f;
            coinSpriteImage.Y = .1f;
            coinSpriteImage.Width = .175f;
            increaseMaxPanel.AddChild(coinSpriteImage);


            TextBlock increaseCostText = new TextBlock(systemProvider);
            increaseCostText.Width = .2f;
            // The leading space keeps the cost from touching the coin icon.
            increaseCostText.Text = " 10";
            increaseCostText.TextVerticalJustfication = VerticalAlignment.Center;
            increaseMaxPanel.AddChild(increaseCostText);

            return increaseMaxButton;
        }




        /// <summary>
        /// Pairs a static "Objects:" label with a text block bound to ItemCountText.
        /// </summary>
        public StackPanel createObjectCountText()
        {
            StackPanel objectCount = new StackPanel(systemProvider);
            objectCount.Height = .5f;

            TextBlock itemCountText = new TextBlock(systemProvider);
            itemCountText.Text = "Objects:";
            itemCountText.Width = .5f;
            objectCount.AddChild(itemCountText);

            TextBlock actualItemCountText = new TextBlock(systemProvider);
            actualItemCountText.Width = .3f;
            actualItemCountText.AddBinding(new DataBinding("UITextBlockText", "ItemCountText", systemProvider));
            objectCount.AddChild(actualItemCountText);

            return objectCount;
        }

        /// <summary>
        /// Wraps one data item in a vertical ObjectCreationGroupPanel that shares this screen's
        /// model, and returns it as the child for that item.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            var dataTemplate = new ObjectCreationGroupPanel(model, systemProvider);
            dataTemplate.StackSpacing = .01f;
            dataTemplate.HeightType = DimensionType.Stars;
            dataTemplate.Direction = StackPanelDirection.Vertical;
            // The item itself becomes the panel's data context, so the panel's own bindings
            // resolve against that group.
            dataTemplate.DataContext = dataContext;


            return dataTemplate;
        }
    }
}
