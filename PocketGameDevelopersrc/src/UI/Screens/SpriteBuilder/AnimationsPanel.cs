/*
 * Builds the sprite editor's animation picker: a vertically scrolling flow of square buttons, one
 * per item in a bound AllAnimations list, plus a context menu whose position is data-bound. The
 * panel is its own template selector, so the flow panel calls ConstructForData for each item.
 * Items flagged isBlankForAdd become an "add animation" button, and the rest become
 * AnimationAnimatedButton previews whose style follows IsActiveAnimation. Clicks and presses reach
 * handlers by name through event bindings. The constructor gives the model the control that hosts
 * the context menu, and ConstructForData gives the model the active button when it builds one.
 */
using PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System.Collections.Generic;
using Button = CaldaTra.UI.Widgets.Button;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    /// <summary>
    /// Implements IUITemplateSelector so the flow panel below can ask this panel to build one
    /// control per item.
    /// </summary>
    public class AnimationsPanel : UIControl, IUITemplateSelector
    {
        private SpriteEditorAnimationCollectionModel model;
        private FlowPanel animationButtonHolder;
        private List<SpriteEditorAnimationModel> modelMapping;
        
        /// <summary>
        /// An empty control that sits next to the flow panel inside the fill-height context and
        /// acts as the context menu's parent. The same reference is handed to the model.
        /// </summary>
        private UIControl measurmentForContextMenu;
        private ContextMenuPanel contextMenu;

        private IAssetCacheSystem assetCache;

        /// <summary>
        /// Only the base control is set up here. The model, flow panel, context menu and asset
        /// cache all stay unset.
        /// </summary>
        public AnimationsPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public AnimationsPanel(SpriteEditorAnimationCollectionModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            // Fetched first because the gear icon below and the plus icon in ConstructForData both
            // load through this cache.
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            this.model = model;

            var scrollWrapper = new ScrollPanel(systemProvider);
            scrollWrapper.VerticalScrollEnabled = true;
            this.AddChild(scrollWrapper);

            // this is necessary to prevent some double-measure issues from having a grid/flow/scroll
            // this forces the flow context to always desire to be large vertically, thus overflowing
            // and scrolling
            var fillHeightContext = new UIControl(systemProvider);
            fillHeightContext.HeightType = DimensionType.FillContext;
            scrollWrapper.AddChild(fillHeightContext);

            animationButtonHolder = new FlowPanel(systemProvider);
            animationButtonHolder.X = 0;
            animationButtonHolder.Width = 1;
            animationButtonHolder.HeightType = DimensionType.FillContext;
            animationButtonHolder.HorizontalFlowSpacing = 0.005f;
            animationButtonHolder.VerticalFlowSpacing = 0.01f;
            // ItemsSource follows AllAnimations on the data context, and each item in it is later
            // passed to ConstructForData.
            animationButtonHolder.AddBinding(new DataBinding("ItemsSource", "AllAnimations", systemProvider));
            // Registering this panel as the template means the flow panel calls ConstructForData
            // once per item, passing that item as dataContext.
            animationButtonHolder.ItemsSourceTemplate = this;
            fillHeightContext.AddChild(animationButtonHolder);

            measurmentForContextMenu = new UIControl(systemProvider);
            fillHeightContext.AddChild(measurmentForContextMenu);

            contextMenu = new ContextMenuPanel(systemProvider);
            contextMenu.Width = 0.32f;
            // Uses the same 0.32 width and aspect-ratio height as the animation buttons, so the
            // menu is sized like one of them.
            contextMenu.HeightType = DimensionType.AspectRatio;
            contextMenu.Height = 0.32f;
            contextMenu.upperLeftButton.X = -0.1f;
            contextMenu.upperLeftButton.Width = 0.5f;
            contextMenu.upperLeftButton.Height = 0.5f;
            // Two corner buttons are hidden, leaving the upper-left one as the settings button.
            contextMenu.upperRightButton.IsVisible = false;
            contextMenu.lowerLeftButton.IsVisible = false;
            var gearHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("gears");
            // Relies on the upper-left button's second child being a SpriteImagePanel. The cast
            // throws InvalidCastException if it is another type, and the index throws if there are
            // fewer than two children.
            var gearPanel = (SpriteImagePanel)contextMenu.upperLeftButton.Children[1];
            gearPanel.SpriteImage = gearHandle;
            // Clicks go to AnimationButton_ContextSettings and presses go to handleInputPressed.
            // Both handlers are resolved by name through the binding system.
            contextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding("AnimationButton_ContextSettings", "ButtonClicked", systemProvider));
            contextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));
            // Binding both coordinates lets the model move the menu by changing ContextMenuXPos
            // and ContextMenuYPos.
            contextMenu.AddBinding(new DataBinding("UIXPosition", "ContextMenuXPos", systemProvider));
            contextMenu.AddBinding(new DataBinding("UIYPosition", "ContextMenuYPos", systemProvider));

            measurmentForContextMenu.AddChild(contextMenu);
            // Gives the model a reference to the control that holds the context menu.
            this.model.measurmentForContextMenu = measurmentForContextMenu;
        }

        /// <summary>
        /// Casts the item to SpriteEditorAnimationModel, so any other item type throws
        /// InvalidCastException. A fresh control is built on every call, and the parent argument is
        /// not used.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            var castedData = (SpriteEditorAnimationModel)dataContext;

            // construct an add button
            if(castedData.isBlankForAdd)
            {
                // The add button gets the same 0.32 aspect-ratio size as the animation buttons, so
                // it lines up in the flow like them.
                var newAnimButton = new Button(systemProvider);

                newAnimButton.Width = 0.32f;
                newAnimButton.HeightType = DimensionType.AspectRatio;
                newAnimButton.Height = 0.32f;
                newAnimButton.UIStyleVariant = 3;

                // Unlike the animation buttons, this button routes clicks and presses to the
                // NewAnimationButton_ handlers.
                newAnimButton.AddEventBinding(new SimpleEventBinding("NewAnimationButton_ButtonClicked", "ButtonClicked", systemProvider));
                newAnimButton.AddEventBinding(new SimpleEventBinding("NewAnimationButton_ButtonPressed", "ButtonPressed", systemProvider));
                
                var plusSign = assetCache.LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");
                var plusPanel = new SpriteImagePanel(plusSign, systemProvider);
                plusPanel.UIStyleVariant = 0;
                plusPanel.Width = 0.5f;
                plusPanel.Height = 0.5f;
                // The plus icon is drawn at half the button's size, offset by 0.2 on both axes.
                plusPanel.X = 0.2f;
                plusPanel.Y = 0.2f;
                newAnimButton.AddChild(plusPanel);

                var imageLabel = new TextBlock(systemProvider);
                imageLabel.Text = "Animation";
                imageLabel.TextHorizontalJustification = HorizontalAlignment.Center;
                imageLabel.TextVerticalJustfication = VerticalAlignment.Top;
                newAnimButton.AddChild(imageLabel);

                return newAnimButton;
            }

            var desiredAnimationButton = new AnimationAnimatedButton(castedData, systemProvider);

            var activeAnimationBind = new DataBinding("UIStyleVariant", "IsActiveAnimation", systemProvider);
            // The converter is given 5 and 1. The value 1 is also the style the button constructor
            // sets, so the inactive look matches the button's default.
            activeAnimationBind.DataConverter = new BoolToIntConverter(5, 1);
            desiredAnimationButton.AddBinding(activeAnimationBind);

            // Setting the DataContext lets the bindings on this button and its children resolve
            // against this animation. These are IsActiveAnimation, AnimationToPlay and
            // AnimationNameShort.
            desiredAnimationButton.DataContext = dataContext;
            if (castedData.IsActiveAnimation)
            {
                // Each time the active item's button is built, the model is handed that button, so
                // a rebuilt list registers the new instance.
                model.SetActiveAnimation(desiredAnimationButton);
            }

            // return that animation
            return desiredAnimationButton;
        }

        /// <summary>
        /// A button that plays a preview of one animation, with the animation's short name
        /// underneath.
        /// </summary>
        public class AnimationAnimatedButton : Button
        {
            /// <summary>
            /// Holds the model passed to the constructor, separately from the DataContext that
            /// ConstructForData assigns afterwards.
            /// </summary>
            public SpriteEditorAnimationModel AnimationModel { get; private set; }

            private TextBlock animNameText;

            public AnimationAnimatedButton(SpriteEditorAnimationModel model, ISystemProvider systemProvider) : base(systemProvider)
            {
                this.AnimationModel = model;
                this.UIStyleVariant = 1;
                this.Width = 0.32f;
                this.Height = 0.32f;
                this.HeightType = DimensionType.AspectRatio;
                // Presses go to the same handleInputPressed handler as the context menu's settings
                // button.
                this.AddEventBinding(new SimpleEventBinding("AnimationButton_ButtonClicked", "ButtonClicked", systemProvider));
                this.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));

                var animationPanel = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
                var animBind = new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "AnimationToPlay", systemProvider);
                // The converter is built with the model's LoadedGameEngine, so handles are
                // converted against that engine.
                animBind.DataConverter = new HandleToNewHandleConverter(model.LoadedGameEngine);
                animationPanel.AddBinding(animBind);
                animationPanel.Width = 0.8f;
                // The preview is centred horizontally, because 0.1 margin + 0.8 width + 0.1 margin
                // = 1.
                animationPanel.X = 0.1f;
                this.AddChild(animationPanel);

                animNameText = new TextBlock(systemProvider);
                animNameText.AddBinding(new DataBinding("UITextBlockText", "AnimationNameShort", systemProvider));
                // The name text occupies a band from 0.75 to 0.95 of the button's height.
                animNameText.Y = 0.75f;
                animNameText.X = 0.05f;
                animNameText.Width = 0.9f;
                animNameText.Height = 0.2f;
                this.AddChild(animNameText);
            }
        }
    }
}
