/*
 * Builds a window control from child parts: a top bar that holds a title text block and a close
 * button, followed by a content container. The style type and variant of each of these four parts
 * are exposed as eight integer properties on the window. InitializeProperties creates these
 * properties with their defaults. The constructor copies their current values onto the parts and
 * subscribes to their changes, and each change handler forwards the new value to its part. After
 * deserialization, the handles to the parts are rebuilt from the child tree by position.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;

namespace CaldaTra.UI.Widgets.Containers
{
    public class UIWindow : UIControl, ISerializableCallbacks
    {
        /// <summary>
        /// Each style property follows the same pattern: a name constant, a metadata field and a
        /// Property&lt;int&gt; filled in by InitializeProperties, plus a wrapper that reads and
        /// writes the property's Value.
        /// </summary>
        public const string PropertyNameUIWindowTopBarStyleType = "UIWindowTopBarStyleType";
        private PropertyMetadata<int> UIWindowTopBarStyleTypeMetadata;
        public int UIWindowTopBarStyleType
        {
            get { return UIWindowTopBarStyleTypeProperty.Value; }
            set { UIWindowTopBarStyleTypeProperty.Value = value; }
        }
        /// <summary>
        /// Null until InitializeProperties runs, so the wrapper above throws NullReferenceException
        /// if it is used before then.
        /// </summary>
        private Property<int> UIWindowTopBarStyleTypeProperty;

        public const string PropertyNameUIWindowTopBarStyleVariant = "UIWindowTopBarStyleVariant";
        private PropertyMetadata<int> UIWindowTopBarStyleVariantMetadata;
        public int UIWindowTopBarStyleVariant
        {
            get { return UIWindowTopBarStyleVariantProperty.Value; }
            set { UIWindowTopBarStyleVariantProperty.Value = value; }
        }
        private Property<int> UIWindowTopBarStyleVariantProperty;

        public const string PropertyNameUIWindowContainerStyleType = "UIWindowContainerStyleType";
        private PropertyMetadata<int> UIWindowContainerStyleTypeMetadata;
        public int UIWindowContainerStyleType
        {
            get { return UIWindowContainerStyleTypeProperty.Value; }
            set { UIWindowContainerStyleTypeProperty.Value = value; }
        }
        private Property<int> UIWindowContainerStyleTypeProperty;

        public const string PropertyNameUIWindowContainerStyleVariant = "UIWindowContainerStyleVariant";
        private PropertyMetadata<int> UIWindowContainerStyleVariantMetadata;
        public int UIWindowContainerStyleVariant
        {
            get { return UIWindowContainerStyleVariantProperty.Value; }
            set { UIWindowContainerStyleVariantProperty.Value = value; }
        }
        private Property<int> UIWindowContainerStyleVariantProperty;

        public const string PropertyNameUIWindowTitleBarTextStyleType = "UIWindowTitleBarTextStyleType";
        private PropertyMetadata<int> UIWindowTitleBarTextStyleTypeMetadata;
        public int UIWindowTitleBarTextStyleType
        {
            get { return UIWindowTitleBarTextStyleTypeProperty.Value; }
            set { UIWindowTitleBarTextStyleTypeProperty.Value = value; }
        }
        private Property<int> UIWindowTitleBarTextStyleTypeProperty;

        public const string PropertyNameUIWindowTitleBarTextStyleVariant = "UIWindowTitleBarTextStyleVariant";
        private PropertyMetadata<int> UIWindowTitleBarTextStyleVariantMetadata;
        public int UIWindowTitleBarTextStyleVariant
        {
            get { return UIWindowTitleBarTextStyleVariantProperty.Value; }
            set { UIWindowTitleBarTextStyleVariantProperty.Value = value; }
        }
        private Property<int> UIWindowTitleBarTextStyleVariantProperty;

        public const string PropertyNameUIWindowCloseButtonStyleType = "UIWindowCloseButtonStyleType";
        private PropertyMetadata<int> UIWindowCloseButtonStyleTypeMetadata;
        public int UIWindowCloseButtonStyleType
        {
            get { return UIWindowCloseButtonStyleTypeProperty.Value; }
            set { UIWindowCloseButtonStyleTypeProperty.Value = value; }
        }
        private Property<int> UIWindowCloseButtonStyleTypeProperty;

        public const string PropertyNameUIWindowCloseButtonStyleVariant = "UIWindowCloseButtonStyleVariant";
        private PropertyMetadata<int> UIWindowCloseButtonStyleVariantMetadata;
        public int UIWindowCloseButtonStyleVariant
        {
            get { return UIWindowCloseButtonStyleVariantProperty.Value; }
            set { UIWindowCloseButtonStyleVariantProperty.Value = value; }
        }
        private Property<int> UIWindowCloseButtonStyleVariantProperty;

        /// <summary>
        /// Handles to the four parts, obtained from the asset cache; the title text accessor and
        /// the change handlers reach each part through Ref.
        /// </summary>
        private ObjectHandle<UIControl> topBarObject;
        private ObjectHandle<UIControl> containerObject;
        private ObjectHandle<TextBlock> titleBarText;
        private ObjectHandle<Button> closeButton;
        
        /// <summary>
        /// Reads and writes the title text block's Text directly, so the title is not stored as one
        /// of the window's own properties.
        /// </summary>
        public string TitleBarText
        {
            get
            {
                return titleBarText.Ref.Text;
            }
            set
            {
                titleBarText.Ref.Text = value;
            }
        }
        
        /// <summary>
        /// The constructor body reads the style properties, so InitializeProperties must already
        /// have created them by the time the body runs.
        /// </summary>
        public UIWindow(ISystemProvider systemProvider) : base(systemProvider)
        {
            // The window's own style type, kept separate from the 500 to 503 defaults used for its
            // parts.
            UIStyleType = 499;

            var styleSystem = systemProvider.GetSystem<IAssetCacheSystem>();
            // Each part is registered with the asset cache and then given the current style type
            // and variant, which at this point are the defaults from InitializeProperties.
            topBarObject = styleSystem.RequestHandleForAsset(new UIControl(systemProvider));
            topBarObject.Ref.UIStyleType = UIWindowTopBarStyleType;
            topBarObject.Ref.UIStyleVariant = UIWindowTopBarStyleVariant;

            containerObject = styleSystem.RequestHandleForAsset(new UIControl(systemProvider));
            containerObject.Ref.UIStyleType = UIWindowContainerStyleType;
            containerObject.Ref.UIStyleVariant = UIWindowContainerStyleVariant;

            titleBarText = styleSystem.RequestHandleForAsset(new TextBlock(systemProvider));
            titleBarText.Ref.UIStyleType = UIWindowTitleBarTextStyleType;
            titleBarText.Ref.UIStyleVariant = UIWindowTitleBarTextStyleVariant;

            closeButton = styleSystem.RequestHandleForAsset(new Button(systemProvider));
            closeButton.Ref.UIStyleType = UIWindowCloseButtonStyleType;
            closeButton.Ref.UIStyleVariant = UIWindowCloseButtonStyleVariant;

            // The order of these AddChild calls fixes the child indexes that OnAfterDeserialize
            // reads. The top bar is at index 0 and the container at 1. Inside the top bar, the
            // title text is at 0 and the close button at 1.
            AddChild(topBarObject.Ref);
            AddChild(containerObject.Ref);

            topBarObject.Ref.AddChild(titleBarText.Ref);
            topBarObject.Ref.AddChild(closeButton.Ref);

            // From here on, setting any of the eight properties restyles its part; values that
            // were set before these subscriptions were already copied above.
            UIWindowTopBarStyleTypeProperty.PropertyChanged += UIWindowTopBarStyleTypeProperty_PropertyChanged;
            UIWindowTopBarStyleVariantProperty.PropertyChanged += UIWindowTopBarStyleVariantProperty_PropertyChanged;
            UIWindowContainerStyleTypeProperty.PropertyChanged += UIWindowContainerStyleTypeProperty_PropertyChanged;
            UIWindowContainerStyleVariantProperty.PropertyChanged += UIWindowContainerStyleVariantProperty_PropertyChanged;
            UIWindowTitleBarTextStyleTypeProperty.PropertyChanged += UIWindowTitleBarTextStyleTypeProperty_PropertyChanged;
            UIWindowTitleBarTextStyleVariantProperty.PropertyChanged += UIWindowTitleBarTextStyleVariantProperty_PropertyChanged;
            UIWindowCloseButtonStyleTypeProperty.PropertyChanged += UIWindowCloseButtonStyleTypeProperty_PropertyChanged;
            UIWindowCloseButtonStyleVariantProperty.PropertyChanged += UIWindowCloseButtonStyleVariantProperty_PropertyChanged;
        }

        /// <summary>
        /// Each handler applies only the new value, and only to the one part it serves.
        /// </summary>
        private void UIWindowCloseButtonStyleVariantProperty_PropertyChanged(object sender, PropertyChangedEventArgs<int> e)
        {
            closeButton.Ref.UIStyleVariant = e.NewValue;
        }

        private void UIWindowCloseButtonStyleTypeProperty_PropertyChanged(object sender, PropertyChangedEventArgs<int> e)
        {
            closeButton.Ref.UIStyleType = e.NewValue;
        }

        private void UIWindowTitleBarTextStyleVariantProperty_PropertyChanged(object sender, PropertyChangedEventArgs<int> e)
        {
            titleBarText.Ref.UIStyleVariant = e.NewValue;
        }

        private void UIWindowTitleBarTextStyleTypeProperty_PropertyChanged(object sender, PropertyChangedEventArgs<int> e)
        {
            titleBarText.Ref.UIStyleType = e.NewValue;
        }

        private void UIWindowContainerStyleVariantProperty_PropertyChanged(object sender, PropertyChangedEventArgs<int> e)
        {
            containerObject.Ref.UIStyleVariant = e.NewValue;
        }

        private void UIWindowContainerStyleTypeProperty_PropertyChanged(object sender, PropertyChangedEventArgs<int> e)
        {
            containerObject.Ref.UIStyleType = e.NewValue;
        }

        private void UIWindowTopBarStyleVariantProperty_PropertyChanged(object sender, PropertyChangedEventArgs<int> e)
        {
            topBarObject.Ref.UIStyleVariant = e.NewValue;
        }

        private void UIWindowTopBarStyleTypeProperty_PropertyChanged(object sender, PropertyChangedEventArgs<int> e)
        {
            topBarObject.Ref.UIStyleType = e.NewValue;
        }

        /// <summary>
        /// Base properties are created first. The eight window properties then get these defaults:
        /// type 500 for the top bar, 501 for the container, 502 for the title text and 503 for the
        /// close button, each with variant 0.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            UIWindowTopBarStyleTypeMetadata = CreateProperty(PropertyNameUIWindowTopBarStyleType,
                "category", "description", true, 500);
            // The Property<int> returned here is the object that the wrapper reads and that the
            // constructor subscribes to.
            UIWindowTopBarStyleTypeProperty = GetProperty(UIWindowTopBarStyleTypeMetadata, false);

            UIWindowTopBarStyleVariantMetadata = CreateProperty(PropertyNameUIWindowTopBarStyleVariant,
                "category", "description", true, 0);
            UIWindowTopBarStyleVariantProperty = GetProperty(UIWindowTopBarStyleVariantMetadata, false);

            UIWindowContainerStyleTypeMetadata = CreateProperty(PropertyNameUIWindowContainerStyleType,
                "category", "description", true, 501);
            UIWindowContainerStyleTypeProperty = GetProperty(UIWindowContainerStyleTypeMetadata, false);

            UIWindowContainerStyleVariantMetadata = CreateProperty(PropertyNameUIWindowContainerStyleVariant,
                "category", "description", true, 0);
            UIWindowContainerStyleVariantProperty = GetProperty(UIWindowContainerStyleVariantMetadata, false);

            UIWindowTitleBarTextStyleTypeMetadata = CreateProperty(PropertyNameUIWindowTitleBarTextStyleType,
                "category", "description", true, 502);
            UIWindowTitleBarTextStyleTypeProperty = GetProperty(UIWindowTitleBarTextStyleTypeMetadata, false);

            UIWindowTitleBarTextStyleVariantMetadata = CreateProperty(PropertyNameUIWindowTitleBarTextStyleVariant,
                "category", "description", true, 0);
            UIWindowTitleBarTextStyleVariantProperty = GetProperty(UIWindowTitleBarTextStyleVariantMetadata, false);

            UIWindowCloseButtonStyleTypeMetadata = CreateProperty(PropertyNameUIWindowCloseButtonStyleType,
                "category", "description", true, 503);
            UIWindowCloseButtonStyleTypeProperty = GetProperty(UIWindowCloseButtonStyleTypeMetadata, false);

            UIWindowCloseButtonStyleVariantMetadata = CreateProperty(PropertyNameUIWindowCloseButtonStyleVariant,
                "category", "description", true, 0);
            UIWindowCloseButtonStyleVariantProperty = GetProperty(UIWindowCloseButtonStyleVariantMetadata, false);
        }


        /// <summary>
        /// Nothing needs to be prepared before saving.
        /// </summary>
        public void OnBeforeSerialize(StraySerializationContext context)
        {
            
        }

        /// <summary>
        /// Rebuilds the four handles from the loaded children by index, so the saved tree must keep
        /// the order set in the constructor. A child of the wrong type in the title or close-button
        /// position makes its cast throw InvalidCastException.
        /// </summary>
        public void OnAfterDeserialize(StraySerializationContext context)
        {
            topBarObject = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<UIControl>(Children[0]);
            containerObject = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<UIControl>(Children[1]);
            titleBarText = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<TextBlock>((TextBlock)topBarObject.Ref.Children[0]);
            closeButton = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<Button>((Button)topBarObject.Ref.Children[1]);
        }
    }
}
