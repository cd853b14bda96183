/*
 * Builds a store catalog panel that also acts as a template selector, turning each
 * StoreItemPreviewModel into a clickable button whose text, icon and background colour come from
 * data bindings. The constructor that takes a model makes it the panel's DataContext, then
 * CreateUI fetches the asset cache and adds a root child control. ConstructForData wires every
 * button it builds to HandleBundleClick, which restyles whichever button was clicked. The nested
 * converter maps a true or false ownership flag to a colour.
 */
using Microsoft.Xna.Framework;
using CaldaTra;
using CaldaTra.UI;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens;
using PocketGameDeveloper.src.UI.Screens.Modules.Store;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{


    public class StoreCatalogDisplayPanel : UIControl, IUITemplateSelector
    {
        private StoreCatalogModel model;
        private IAssetCacheSystem assetCache;

        private UIControl rootScreen;

        /// <summary>
        /// This constructor leaves model unset and does not call CreateUI, so model, assetCache and
        /// rootScreen all stay null.
        /// </summary>
        public StoreCatalogDisplayPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public StoreCatalogDisplayPanel(StoreCatalogModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            DataContext = model;

            CreateUI();
        }

        public UIControl ConstructForData(object dataContext, UIControl parent)
        {

            // Only a StoreItemPreviewModel gets the full button. Any other object, including null,
            // fails the pattern test and falls through to the plain text block at the end.
            if (dataContext is StoreItemPreviewModel model)
            {

                Button display = new Button(systemProvider);

                TextBlock childText = new TextBlock(systemProvider);
                childText.Width = 1f;
                childText.AddBinding(new DataBinding("UITextBlockText", "ItemDisplayName", systemProvider));
                childText.TextVerticalJustfication = VerticalAlignment.Center;
                childText.TextHorizontalJustification = HorizontalAlignment.Middle;
                display.AddChild(childText);

                display.Height = 0.25f;
                display.Width = 0.3f;
                display.UIStyleVariant = 2;

                // The background colour follows UserOwnsThis through TEMP_COLOR_DATA_CONVERTER.
                // For example, true gives green and false gives white.
                DataBinding colorBinding = new DataBinding("UIBackgroundSkinColor", "UserOwnsThis", systemProvider);
                colorBinding.DataConverter = new TEMP_COLOR_DATA_CONVERTER();

                display.AddBinding(colorBinding);

                // Every button built here shares this one handler, which finds the clicked button
                // through sender rather than through a field.
                display.ButtonClicked += HandleBundleClick;

                ImagePanel iconPanel = new ImagePanel(systemProvider);
                iconPanel.Width = 0.3f;
                iconPanel.AddBinding(new DataBinding("UIImagePanelImage", "ImageIcon", systemProvider));
                iconPanel.AddBinding(new DataBinding("UIImageSource", "ImageIconSource", systemProvider));
                iconPanel.HeightType = DimensionType.Relative;
                iconPanel.Height = 0.3f;
                iconPanel.X = 0.33f;
                iconPanel.Y = 0.1f;

                display.AddChild(iconPanel);

                TextBlock descriptionText = new TextBlock(systemProvider);
                descriptionText.Width = 0.7f;
                descriptionText.X = 0.4f;

                descriptionText.AddBinding(new DataBinding("UITextBlockText", "ItemDescription", systemProvider));

                return display;
            }

            // This is returned for any data that is not a StoreItemPreviewModel, so the caller
            // always gets a control back.
            return new TextBlock(systemProvider)
            {
                Text = "IM POOP"
            };
        }

        void CreateUI()
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            rootScreen = new UIControl(systemProvider);
            rootScreen.UIStyleVariant = 2;

            base.AddChild(rootScreen);
        }

        /// <summary>
        /// The converter works in one direction only: source values become colours, and converting
        /// back throws NotSupportedException.
        /// </summary>
        class TEMP_COLOR_DATA_CONVERTER : IDataConverter
        {
            public object ConvertFromSourceToTarget(object source)
            {
                // The source must be a boxed bool. A null source throws NullReferenceException on
                // unboxing, and any other type throws InvalidCastException, before a colour is
                // returned.
                bool input = (bool)source;
                if (input)
                {
                    return Color.Green;
                }

                return Color.White;
            }

            public object ConvertFromTargetBackToSource(object target)
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// The handler assumes sender is a Button, as wired in ConstructForData. Any other sender
        /// throws InvalidCastException at the first cast. The clicked button switches to style
        /// variant 1 with a mid-grey background of RGB(100, 100, 100).
        /// </summary>
        public void HandleBundleClick(object sender, ScreenLocationClickedArgs e)
        {
            Button clickedButton = (Button)sender;
            clickedButton.UIStyleVariant = 1;
            clickedButton.BackgroundSkinColor = new Color(100, 100, 100);

            StoreItemPreviewModel model = (StoreItemPreviewModel)((UIControl)sender).DataContext;
        }
    }
}
