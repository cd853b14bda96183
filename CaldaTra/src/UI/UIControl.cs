using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Structures;
using CaldaTra.UI.UIRendering;

namespace CaldaTra.UI
{
    /// <summary>
    /// Base of every widget, container and screen. A control has children, a data context that
    /// its children inherit through LogicalParent, a measure pass (desired sizes) and a layout
    /// pass (actual rectangle in UI coordinates, Y growing downwards), a style taken from the
    /// theme by (UIStyleType, UIStyleVariant), input dispatch to its children and itself, and a
    /// render pass that draws its background skin, then its children.
    /// </summary>
    public class UIControl : BaseObject
    {
        #region Properties
        public const string PropertyNameX = "UIXPosition";
        private PropertyMetadata<float> XMetadata;
        private Property<float> XProperty;
        public float X { get { return XProperty.Value; } set { XProperty.Value = value; } }

        public const string PropertyNameY = "UIYPosition";
        private PropertyMetadata<float> YMetadata;
        private Property<float> YProperty;
        public float Y { get { return YProperty.Value; } set { YProperty.Value = value; } }

        public const string PropertyNamePositionXType = "UIPositionXType";
        private PropertyMetadata<PositionType> PositionXTypeMetadata;
        private Property<PositionType> PositionXTypeProperty;
        public PositionType PositionXType { get { return PositionXTypeProperty.Value; } set { PositionXTypeProperty.Value = value; } }

        public const string PropertyNamePositionYType = "UIPositionYType";
        private PropertyMetadata<PositionType> PositionYTypeMetadata;
        private Property<PositionType> PositionYTypeProperty;
        public PositionType PositionYType { get { return PositionYTypeProperty.Value; } set { PositionYTypeProperty.Value = value; } }

        public const string PropertyNameWidth = "UIWidth";
        private PropertyMetadata<float> WidthMetadata;
        private Property<float> WidthProperty;
        public float Width { get { return WidthProperty.Value; } set { WidthProperty.Value = value; } }

        public const string PropertyNameHeight = "UIHeight";
        private PropertyMetadata<float> HeightMetadata;
        private Property<float> HeightProperty;
        public float Height { get { return HeightProperty.Value; } set { HeightProperty.Value = value; } }

        public const string PropertyNameWidthType = "UIWidthType";
        private PropertyMetadata<DimensionType> WidthTypeMetadata;
        private Property<DimensionType> WidthTypeProperty;
        public DimensionType WidthType { get { return WidthTypeProperty.Value; } set { WidthTypeProperty.Value = value; } }

        public const string PropertyNameHeightType = "UIHeightType";
        private PropertyMetadata<DimensionType> HeightTypeMetadata;
        private Property<DimensionType> HeightTypeProperty;
        public DimensionType HeightType { get { return HeightTypeProperty.Value; } set { HeightTypeProperty.Value = value; } }

        public const string PropertyNameHorizontalAlignment = "UIHorizontalAlignment";
        private PropertyMetadata<HorizontalAlignment> HorizontalAlignmentMetadata;
        private Property<HorizontalAlignment> HorizontalAlignmentProperty;
        public HorizontalAlignment HorizontalAlignment { get { return HorizontalAlignmentProperty.Value; } set { HorizontalAlignmentProperty.Value = value; } }

        public const string PropertyNameVerticalAlignment = "UIVerticalAlignment";
        private PropertyMetadata<VerticalAlignment> VerticalAlignmentMetadata;
        private Property<VerticalAlignment> VerticalAlignmentProperty;
        public VerticalAlignment VerticalAlignment { get { return VerticalAlignmentProperty.Value; } set { VerticalAlignmentProperty.Value = value; } }

        /// <summary>
        /// Left, top, right and bottom (X, Y, Z, W) space kept inside the control for its children.
        /// </summary>
        public const string PropertyNamePadding = "UIPadding";
        private PropertyMetadata<Vector4> PaddingMetadata;
        private Property<Vector4> PaddingProperty;
        public Vector4 Padding { get { return PaddingProperty.Value; } set { PaddingProperty.Value = value; } }

        public const string PropertyNamePaddingType = "UIPaddingType";
        private PropertyMetadata<PaddingMarginType> PaddingTypeMetadata;
        private Property<PaddingMarginType> PaddingTypeProperty;
        public PaddingMarginType PaddingType { get { return PaddingTypeProperty.Value; } set { PaddingTypeProperty.Value = value; } }

        /// <summary>
        /// Left, top, right and bottom (X, Y, Z, W) space kept around the control inside the slot
        /// its parent gives it.
        /// </summary>
        public const string PropertyNameMargin = "UIMargin";
        private PropertyMetadata<Vector4> MarginMetadata;
        private Property<Vector4> MarginProperty;
        public Vector4 Margin { get { return MarginProperty.Value; } set { MarginProperty.Value = value; } }

        public const string PropertyNameMarginType = "UIMarginType";
        private PropertyMetadata<PaddingMarginType> MarginTypeMetadata;
        private Property<PaddingMarginType> MarginTypeProperty;
        public PaddingMarginType MarginType { get { return MarginTypeProperty.Value; } set { MarginTypeProperty.Value = value; } }

        public const string PropertyNameIsVisible = "UIIsVisible";
        private PropertyMetadata<bool> IsVisibleMetadata;
        private Property<bool> IsVisibleProperty;
        public bool IsVisible { get { return IsVisibleProperty.Value; } set { IsVisibleProperty.Value = value; } }
        /// <summary>IsVisible under its property name, as callers name it in bindings (nameof).</summary>
        public bool UIIsVisible { get { return IsVisible; } set { IsVisible = value; } }

        public const string PropertyNameBackgroundSkin = "UIBackgroundSkin";
        private PropertyMetadata<ObjectHandle<SkinLayoutElement>> BackgroundSkinMetadata;
        private Property<ObjectHandle<SkinLayoutElement>> BackgroundSkinProperty;
        public ObjectHandle<SkinLayoutElement> BackgroundSkin { get { return BackgroundSkinProperty.Value; } set { BackgroundSkinProperty.Value = value; } }

        public const string PropertyNameBackgroundSkinColor = "UIBackgroundSkinColor";
        private PropertyMetadata<Color> BackgroundSkinColorMetadata;
        private Property<Color> BackgroundSkinColorProperty;
        public Color BackgroundSkinColor { get { return BackgroundSkinColorProperty.Value; } set { BackgroundSkinColorProperty.Value = value; } }

        /// <summary>
        /// Which style family of the theme the control takes (see UIStyleTypes).
        /// </summary>
        public const string PropertyNameUIStyleType = "UIStyleType";
        private PropertyMetadata<int> UIStyleTypeMetadata;
        private Property<int> UIStyleTypeProperty;
        public int UIStyleType { get { return UIStyleTypeProperty.Value; } set { UIStyleTypeProperty.Value = value; } }

        /// <summary>
        /// Named UIStyleVariant values, numbered as the default theme's designs (DefaultThemeDesigns):
        /// 0 the empty design that leaves the control's own look, 1 pure white, 2 drop shadow,
        /// 3 rounded white (Default: the tiles of the scene picker, which return to it when deselected),
        /// 4 grey, 5 inset grey, 7 grey transparent.
        /// </summary>
        public enum StyleVariants { Default = 3, defaultStyle = 0, Custom = 0, Neon = 1, grassGreen = 2, Medium = 4, Dark = 5, DarkHighlighted = 7 }

        public const string PropertyNameUIStyleVariant = "UIStyleVariant";
        private PropertyMetadata<int> UIStyleVariantMetadata;
        private Property<int> UIStyleVariantProperty;
        public int UIStyleVariant { get { return UIStyleVariantProperty.Value; } set { UIStyleVariantProperty.Value = value; } }

        /// <summary>
        /// The theme style currently applied. It is also made the control's Template, so any
        /// property inheriting from Template (the look properties, and those a subclass adds such
        /// as a text block's font) that is not set on the control reads the style's value.
        /// </summary>
        public const string PropertyNameUIStyle = "UIStyle";
        private PropertyMetadata<ObjectHandle> UIStyleMetadata;
        private Property<ObjectHandle> UIStyleProperty;

        /// <summary>
        /// Items shown as generated children: one control per item, built by ItemsSourceTemplate
        /// with the item as its DataContext.
        /// </summary>
        public const string PropertyNameItemsSource = "ItemsSource";
        private PropertyMetadata<IEnumerable> ItemsSourceMetadata;
        private Property<IEnumerable> ItemsSourceProperty;
        public IEnumerable ItemsSource { get { return ItemsSourceProperty.Value; } set { ItemsSourceProperty.Value = value; } }

        public const string PropertyNameItemsSourceTemplate = "ItemsSourceTemplate";
        private PropertyMetadata<IUITemplateSelector> ItemsSourceTemplateMetadata;
        private Property<IUITemplateSelector> ItemsSourceTemplateProperty;
        public IUITemplateSelector ItemsSourceTemplate { get { return ItemsSourceTemplateProperty.Value; } set { ItemsSourceTemplateProperty.Value = value; } }

        public const string PropertyNameUIRenderTransform = "UIRenderTransform";
        private PropertyMetadata<RenderTransform> UIRenderTransformMetadata;
        private Property<RenderTransform> UIRenderTransformProperty;
        public RenderTransform UIRenderTransform { get { return UIRenderTransformProperty.Value; } set { UIRenderTransformProperty.Value = value; } }

        public const string PropertyNameChildren = "UIChildren";
        private PropertyMetadata<ObjectHandleWrapperList<UIControl>> ChildrenMetadata;
        private Property<ObjectHandleWrapperList<UIControl>> ChildrenProperty;
        public ObjectHandleWrapperList<UIControl> Children { get { return ChildrenProperty.Value; } private set { ChildrenProperty.Value = value; } }

        /// <summary>
        /// Set on each screen by its screen manager and inherited by every control below it
        /// through LogicalParent; not serialized.
        /// </summary>
        public const string PropertyNameScreenManager = "UIControlScreenManager";
        private PropertyMetadata<ObjectHandle<ScreenManager>> ScreenManagerMetadata;
        private Property<ObjectHandle<ScreenManager>> ScreenManagerProperty;
        public ObjectHandle<ScreenManager> ScreenManager { get { return ScreenManagerProperty.Value; } set { ScreenManagerProperty.Value = value; } }
        #endregion

        #region State
        /// <summary>
        /// The parent control; children are linked to it as their LogicalParent.
        /// </summary>
        public ObjectHandle Parent { get { return LogicalParent; } }

        public float ActualX { get; set; }
        public float ActualY { get; set; }
        public float ActualWidth { get; set; }
        public float ActualHeight { get; set; }

        /// <summary>
        /// Outer size wanted by the last measure, margins included.
        /// </summary>
        public float DesiredWidth { get; protected set; }
        public float DesiredHeight { get; protected set; }

        /// <summary>
        /// Margin and padding in UI units, worked out from their types by the last measure.
        /// </summary>
        public Vector4 DesiredMargin { get; protected set; }
        public Vector4 DesiredPadding { get; protected set; }

        public bool HasDefinedWidth { get { return WidthType != DimensionType.Auto; } }
        public bool HasDefinedHeight { get { return HeightType != DimensionType.Auto; } }

        /// <summary>
        /// Visible only when this control and every ancestor are visible.
        /// </summary>
        public bool IsActuallyVisible
        {
            get
            {
                if (!IsVisible)
                {
                    return false;
                }
                UIControl parent = ParentControl;
                return parent == null || parent.IsActuallyVisible;
            }
        }

        /// <summary>
        /// When false, children get no input (a scroll panel blocks them while dragging).
        /// </summary>
        public bool SendInputToChildren { get; set; }
        /// <summary>
        /// When true, children only get input that lands inside this control's rectangle.
        /// </summary>
        public bool ClipInputToChildren { get; set; }

        /// <summary>
        /// The first gathered press is over this control (and inside the input clip).
        /// </summary>
        public bool IsMouseOver { get; private set; }
        /// <summary>
        /// The first gathered press is over this control and over no control drawn above it.
        /// </summary>
        public bool IsMouseDirectlyOver { get; private set; }

        public bool IsFocussable { get; set; }
        public bool IsFocussed { get; set; }
        public bool IsFocusWithin { get; set; }

        private readonly HashSet<int> touchesOver = new HashSet<int>();
        private readonly List<ScreenPressIdLocation> childPresses = new List<ScreenPressIdLocation>();
        private readonly List<UIControl> itemsSourceChildren = new List<UIControl>();
        private INotifyingCollection subscribedItemsSource;
        private ObjectHandle<UITheme> appliedTheme;

        private ObjectHandle<Shader> backgroundShader;
        private readonly List<DrawCommandIndexedPrimitives> backgroundDraws = new List<DrawCommandIndexedPrimitives>();
        private readonly List<UITextureRenderQuad> backgroundQuads = new List<UITextureRenderQuad>();
        private bool backgroundDirty = true;
        private Vector2 backgroundBuiltSize;
        private float lifetime;
        #endregion

        public UIControl(ISystemProvider systemProvider) : base(systemProvider)
        {
            SendInputToChildren = true;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Sizes and positions default to fractions of the parent, so a new control fills the
            // slot its parent gives it.
            XMetadata = CreateProperty(PropertyNameX, "category", "description", true, "Template", 0.0f);
            XProperty = GetProperty(XMetadata, false);
            YMetadata = CreateProperty(PropertyNameY, "category", "description", true, "Template", 0.0f);
            YProperty = GetProperty(YMetadata, false);
            PositionXTypeMetadata = CreateProperty(PropertyNamePositionXType, "category", "description", true, "Template", PositionType.RelativeToWidth);
            PositionXTypeProperty = GetProperty(PositionXTypeMetadata, false);
            PositionYTypeMetadata = CreateProperty(PropertyNamePositionYType, "category", "description", true, "Template", PositionType.RelativeToHeight);
            PositionYTypeProperty = GetProperty(PositionYTypeMetadata, false);
            WidthMetadata = CreateProperty(PropertyNameWidth, "category", "description", true, "Template", 1.0f);
            WidthProperty = GetProperty(WidthMetadata, false);
            HeightMetadata = CreateProperty(PropertyNameHeight, "category", "description", true, "Template", 1.0f);
            HeightProperty = GetProperty(HeightMetadata, false);
            WidthTypeMetadata = CreateProperty(PropertyNameWidthType, "category", "description", true, "Template", DimensionType.RelativeToWidth);
            WidthTypeProperty = GetProperty(WidthTypeMetadata, false);
            HeightTypeMetadata = CreateProperty(PropertyNameHeightType, "category", "description", true, "Template", DimensionType.RelativeToHeight);
            HeightTypeProperty = GetProperty(HeightTypeMetadata, false);
            HorizontalAlignmentMetadata = CreateProperty(PropertyNameHorizontalAlignment, "category", "description", true, "Template", HorizontalAlignment.Left);
            HorizontalAlignmentProperty = GetProperty(HorizontalAlignmentMetadata, false);
            VerticalAlignmentMetadata = CreateProperty(PropertyNameVerticalAlignment, "category", "description", true, "Template", VerticalAlignment.Top);
            VerticalAlignmentProperty = GetProperty(VerticalAlignmentMetadata, false);
            IsVisibleMetadata = CreateProperty(PropertyNameIsVisible, "category", "description", true, "Template", true);
            IsVisibleProperty = GetProperty(IsVisibleMetadata, false);

            // The look properties read the applied style (the Template) when they have no value of
            // their own.
            UIStyleMetadata = CreateProperty(PropertyNameUIStyle, "category", "description", false, string.Empty, true, (ObjectHandle)null);
            UIStyleProperty = GetProperty(UIStyleMetadata, false);
            PaddingMetadata = CreateProperty(PropertyNamePadding, "category", "description", true, "Template", Vector4.Zero);
            PaddingProperty = GetProperty(PaddingMetadata, false);
            PaddingTypeMetadata = CreateProperty(PropertyNamePaddingType, "category", "description", true, "Template", PaddingMarginType.Relative);
            PaddingTypeProperty = GetProperty(PaddingTypeMetadata, false);
            MarginMetadata = CreateProperty(PropertyNameMargin, "category", "description", true, "Template", Vector4.Zero);
            MarginProperty = GetProperty(MarginMetadata, false);
            MarginTypeMetadata = CreateProperty(PropertyNameMarginType, "category", "description", true, "Template", PaddingMarginType.Relative);
            MarginTypeProperty = GetProperty(MarginTypeMetadata, false);
            BackgroundSkinMetadata = CreateProperty(PropertyNameBackgroundSkin, "category", "description", true, "Template", (ObjectHandle<SkinLayoutElement>)null);
            BackgroundSkinProperty = GetProperty(BackgroundSkinMetadata, false);
            BackgroundSkinColorMetadata = CreateProperty(PropertyNameBackgroundSkinColor, "category", "description", true, "Template", Color.White);
            BackgroundSkinColorProperty = GetProperty(BackgroundSkinColorMetadata, false);

            UIStyleTypeMetadata = CreateProperty(PropertyNameUIStyleType, "category", "description", true, "Template", UIStyleTypes.UIControlType);
            UIStyleTypeProperty = GetProperty(UIStyleTypeMetadata, false);
            UIStyleVariantMetadata = CreateProperty(PropertyNameUIStyleVariant, "category", "description", true, "Template", 0);
            UIStyleVariantProperty = GetProperty(UIStyleVariantMetadata, false);

            ItemsSourceMetadata = CreateProperty(PropertyNameItemsSource, "category", "description", false, string.Empty, (IEnumerable)null);
            ItemsSourceProperty = GetProperty(ItemsSourceMetadata, false);
            ItemsSourceTemplateMetadata = CreateProperty(PropertyNameItemsSourceTemplate, "category", "description", false, string.Empty, (IUITemplateSelector)null);
            ItemsSourceTemplateProperty = GetProperty(ItemsSourceTemplateMetadata, false);

            UIRenderTransformMetadata = CreateProperty(PropertyNameUIRenderTransform, "category", "description", true, string.Empty, (RenderTransform)null);
            UIRenderTransformProperty = GetProperty(UIRenderTransformMetadata, false);
            UIRenderTransform = new RenderTransform(this, systemProvider);

            ChildrenMetadata = CreateProperty(PropertyNameChildren, "category", "description", true, string.Empty, (ObjectHandleWrapperList<UIControl>)null);
            ChildrenProperty = GetProperty(ChildrenMetadata, false);
            Children = new ObjectHandleWrapperList<UIControl>(systemProvider);

            ScreenManagerMetadata = CreateProperty(PropertyNameScreenManager, "category", "description", false, PropertyNameLogicalParent, true, (ObjectHandle<ScreenManager>)null);
            ScreenManagerProperty = GetProperty(ScreenManagerMetadata, false);

            XProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            YProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            PositionXTypeProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            PositionYTypeProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            WidthProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            HeightProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            WidthTypeProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            HeightTypeProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            HorizontalAlignmentProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            VerticalAlignmentProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            PaddingProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            PaddingTypeProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            MarginProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            MarginTypeProperty.BasePropertyChanged += LayoutProperty_BasePropertyChanged;
            BackgroundSkinProperty.BasePropertyChanged += BackgroundSkinProperty_BasePropertyChanged;
            UIStyleTypeProperty.BasePropertyChanged += StyleSelectorProperty_BasePropertyChanged;
            UIStyleVariantProperty.BasePropertyChanged += StyleSelectorProperty_BasePropertyChanged;
            ItemsSourceProperty.BasePropertyChanged += ItemsSourceProperty_BasePropertyChanged;
            ItemsSourceTemplateProperty.BasePropertyChanged += ItemsSourceProperty_BasePropertyChanged;
        }

        private UIControl ParentControl
        {
            get
            {
                ObjectHandle parent = Parent;
                if (parent != null && parent.ReferenceIsValid)
                {
                    return parent.BaseRef as UIControl;
                }
                return null;
            }
        }

        #region Children
        /// <summary>
        /// Adds the control as the last (topmost) child; it takes this control as its logical
        /// parent, so it inherits the data context and the screen manager, and gets the current
        /// theme's style.
        /// </summary>
        public void AddChild(UIControl child)
        {
            Children.Add(child);
            child.LogicalParent = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset((ISerializableReferenceAsset)this);
            if (appliedTheme != null)
            {
                child.UpdateStyle(appliedTheme, true);
            }
            RequestMeasure();
        }

        public void RemoveChild(UIControl child)
        {
            int index = Children.IndexOf(child);
            if (index >= 0)
            {
                RemoveChildAt(index);
            }
        }

        public void RemoveChildAt(int index)
        {
            UIControl child = Children[index];
            Children.RemoveAt(index);
            if (child != null)
            {
                child.LogicalParent = null;
            }
            RequestMeasure();
        }
        #endregion

        #region Items source
        private void ItemsSourceProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (subscribedItemsSource != null)
            {
                subscribedItemsSource.OnCollectionModified -= ItemsSource_OnCollectionModified;
                subscribedItemsSource = null;
            }
            subscribedItemsSource = ItemsSource as INotifyingCollection;
            if (subscribedItemsSource != null)
            {
                subscribedItemsSource.OnCollectionModified += ItemsSource_OnCollectionModified;
            }
            RebuildItemsSourceChildren();
        }

        private void ItemsSource_OnCollectionModified(object sender, CollectionModifiedEventArgs e)
        {
            IList list = ItemsSource as IList;
            // Single inserts and removals touch one generated child; anything else rebuilds them all.
            if (list != null && ItemsSourceTemplate != null && e.ModificationType == CollectionModificationType.Inserted && e.Index >= 0 && e.Index <= itemsSourceChildren.Count)
            {
                UIControl created = CreateItemControl(list[e.Index]);
                if (created != null)
                {
                    itemsSourceChildren.Insert(e.Index, created);
                    Children.Insert(ChildIndexForItem(e.Index), created);
                    created.LogicalParent = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset((ISerializableReferenceAsset)this);
                    if (appliedTheme != null)
                    {
                        created.UpdateStyle(appliedTheme, true);
                    }
                    RequestMeasure();
                    return;
                }
            }
            else if (e.ModificationType == CollectionModificationType.Removed && e.Index >= 0 && e.Index < itemsSourceChildren.Count)
            {
                UIControl removed = itemsSourceChildren[e.Index];
                itemsSourceChildren.RemoveAt(e.Index);
                RemoveChild(removed);
                return;
            }
            RebuildItemsSourceChildren();
        }

        /// <summary>
        /// Generated children follow the children added by hand, in the order of their items.
        /// </summary>
        private int ChildIndexForItem(int itemIndex)
        {
            if (itemIndex < itemsSourceChildren.Count - 1)
            {
                return Children.IndexOf(itemsSourceChildren[itemIndex + 1]);
            }
            return Children.Count;
        }

        private UIControl CreateItemControl(object item)
        {
            UIControl created = ItemsSourceTemplate.ConstructForData(item, this);
            if (created != null)
            {
                created.DataContext = item;
            }
            return created;
        }

        private void RebuildItemsSourceChildren()
        {
            for (int i = 0; i < itemsSourceChildren.Count; i++)
            {
                RemoveChild(itemsSourceChildren[i]);
            }
            itemsSourceChildren.Clear();

            if (ItemsSource == null || ItemsSourceTemplate == null)
            {
                return;
            }

            foreach (object item in ItemsSource)
            {
                UIControl created = CreateItemControl(item);
                if (created != null)
                {
                    itemsSourceChildren.Add(created);
                    AddChild(created);
                }
            }
        }
        #endregion

        #region Measure and layout
        private void LayoutProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RequestMeasure();
        }

        /// <summary>
        /// Asks the screen manager for a measure and layout pass before the next draw.
        /// </summary>
        protected void RequestMeasure()
        {
            ObjectHandle<ScreenManager> manager = ScreenManager;
            if (manager != null && manager.ReferenceIsValid)
            {
                manager.Ref.RequestMeasure();
            }
        }

        /// <summary>
        /// Works out the desired size for the space the parent offers. Margin and padding are
        /// resolved first, since HandleMeasure reads them; DesiredWidth and DesiredHeight include
        /// the margin.
        /// </summary>
        public void Measure(Vector2 availableSize)
        {
            DesiredMargin = CalculateSpacing(Margin, MarginType, availableSize);
            Vector2 ownSize = new Vector2(CalculateDesiredWith(availableSize, availableSize), CalculateDesiredHeight(availableSize, availableSize));
            DesiredPadding = CalculateSpacing(Padding, PaddingType, ownSize);

            Vector2 measured = HandleMeasure(availableSize, availableSize);
            DesiredWidth = measured.X + DesiredMargin.X + DesiredMargin.Z;
            DesiredHeight = measured.Y + DesiredMargin.Y + DesiredMargin.W;
        }

        /// <summary>
        /// Returns the size wanted without the margin. A defined dimension takes its value; an Auto
        /// one wraps the children plus padding.
        /// </summary>
        protected virtual Vector2 HandleMeasure(Vector2 parentSize, Vector2 availableSize)
        {
            Vector2 marginSize = new Vector2(DesiredMargin.X + DesiredMargin.Z, DesiredMargin.Y + DesiredMargin.W);
            Vector2 paddingSize = new Vector2(DesiredPadding.X + DesiredPadding.Z, DesiredPadding.Y + DesiredPadding.W);
            Vector2 calculatedSize = new Vector2(CalculateDesiredWith(parentSize, availableSize), CalculateDesiredHeight(parentSize, availableSize)) - marginSize;

            Vector2 childMaxSize = Vector2.Zero;
            foreach (UIControl child in Children)
            {
                child.Measure(calculatedSize - paddingSize);
                childMaxSize.X = Math.Max(childMaxSize.X, child.DesiredWidth);
                childMaxSize.Y = Math.Max(childMaxSize.Y, child.DesiredHeight);
            }

            return new Vector2(HasDefinedWidth ? calculatedSize.X : childMaxSize.X + paddingSize.X,
                               HasDefinedHeight ? calculatedSize.Y : childMaxSize.Y + paddingSize.Y);
        }

        /// <summary>
        /// The outer width (margin included) from Width and WidthType; Auto gives the whole
        /// available width, for the content to be measured in.
        /// </summary>
        protected float CalculateDesiredWith(Vector2 parentSize, Vector2 availableSize)
        {
            switch (WidthType)
            {
                case DimensionType.Absolute:
                    return Width;
                case DimensionType.RelativeToWidth:
                    return Width * parentSize.X;
                case DimensionType.RelativeToHeight:
                    return Width * parentSize.Y;
            }
            return availableSize.X;
        }

        protected float CalculateDesiredHeight(Vector2 parentSize, Vector2 availableSize)
        {
            switch (HeightType)
            {
                case DimensionType.Absolute:
                    return Height;
                case DimensionType.RelativeToWidth:
                    return Height * parentSize.X;
                case DimensionType.RelativeToHeight:
                    return Height * parentSize.Y;
            }
            return availableSize.Y;
        }

        /// <summary>
        /// Resolves a margin or padding to UI units: Relative scales X and Z by the width and Y
        /// and W by the height; the other relative types scale all four by one side.
        /// </summary>
        private static Vector4 CalculateSpacing(Vector4 spacing, PaddingMarginType spacingType, Vector2 size)
        {
            switch (spacingType)
            {
                case PaddingMarginType.Relative:
                    return new Vector4(spacing.X * size.X, spacing.Y * size.Y, spacing.Z * size.X, spacing.W * size.Y);
                case PaddingMarginType.RelativeX:
                    return spacing * size.X;
                case PaddingMarginType.RelativeY:
                    return spacing * size.Y;
                case PaddingMarginType.RelativeMin:
                    return spacing * Math.Min(size.X, size.Y);
                case PaddingMarginType.RelativeMax:
                    return spacing * Math.Max(size.X, size.Y);
            }
            return spacing;
        }

        /// <summary>
        /// Places the control inside the slot its parent gives: the margin is kept, the control
        /// takes its desired size (or the whole slot when stretched), is aligned, and is moved by
        /// X and Y (from the right or bottom edge when aligned there).
        /// </summary>
        public void Layout(Vector2 position, Vector2 size)
        {
            Vector2 marginSize = new Vector2(DesiredMargin.X + DesiredMargin.Z, DesiredMargin.Y + DesiredMargin.W);
            float width = HorizontalAlignment == HorizontalAlignment.Stretch ? size.X - marginSize.X : DesiredWidth - marginSize.X;
            float height = VerticalAlignment == VerticalAlignment.Stretch ? size.Y - marginSize.Y : DesiredHeight - marginSize.Y;

            float offsetX = ResolvePosition(X, PositionXType, size);
            float offsetY = ResolvePosition(Y, PositionYType, size);

            float x;
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Right:
                    x = position.X + size.X - DesiredMargin.Z - width - offsetX;
                    break;
                case HorizontalAlignment.Center:
                    x = position.X + DesiredMargin.X + (size.X - marginSize.X - width) / 2.0f + offsetX;
                    break;
                default:
                    x = position.X + DesiredMargin.X + offsetX;
                    break;
            }

            float y;
            switch (VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    y = position.Y + size.Y - DesiredMargin.W - height - offsetY;
                    break;
                case VerticalAlignment.Center:
                    y = position.Y + DesiredMargin.Y + (size.Y - marginSize.Y - height) / 2.0f + offsetY;
                    break;
                default:
                    y = position.Y + DesiredMargin.Y + offsetY;
                    break;
            }

            ActualX = x;
            ActualY = y;
            ActualWidth = width;
            ActualHeight = height;

            HandleLayout(new Vector2(ActualX, ActualY), new Vector2(ActualWidth, ActualHeight));
        }

        private static float ResolvePosition(float value, PositionType positionType, Vector2 size)
        {
            switch (positionType)
            {
                case PositionType.RelativeToWidth:
                    return value * size.X;
                case PositionType.RelativeToHeight:
                    return value * size.Y;
            }
            return value;
        }

        /// <summary>
        /// Lays the children out over the padded inside of the control; containers override this
        /// to arrange them.
        /// </summary>
        protected virtual void HandleLayout(Vector2 position, Vector2 size)
        {
            Vector2 paddedPosition = position + new Vector2(DesiredPadding.X, DesiredPadding.Y);
            Vector2 paddedSize = size - new Vector2(DesiredPadding.X + DesiredPadding.Z, DesiredPadding.Y + DesiredPadding.W);
            foreach (UIControl child in Children)
            {
                LayoutElement(child, paddedPosition, paddedSize);
            }
        }

        protected void LayoutElement(UIControl child, Vector2 position, Vector2 size)
        {
            child.Layout(position, size);
        }
        #endregion

        #region Transforms
        /// <summary>
        /// Local to world transform for drawing (world Y grows upwards): the control's render
        /// transform, its position, then each ancestor's render transform about that ancestor.
        /// </summary>
        public Matrix AbsoluteTransform
        {
            get
            {
                Vector3 position = new Vector3(ActualX, -ActualY, 0.0f);
                return Matrix.CreateTranslation(position) * RenderChain(false);
            }
        }

        /// <summary>
        /// Maps a point in root UI coordinates (Y down) into this control's local coordinates.
        /// </summary>
        public Matrix AbsoluteInvertedTransform
        {
            get
            {
                Vector3 position = new Vector3(ActualX, ActualY, 0.0f);
                return Matrix.Invert(Matrix.CreateTranslation(position) * RenderChain(true));
            }
        }

        private Matrix RenderChain(bool uiSpace)
        {
            Vector3 position = uiSpace ? new Vector3(ActualX, ActualY, 0.0f) : new Vector3(ActualX, -ActualY, 0.0f);
            Matrix renderMatrix = uiSpace ? UIRenderTransform.RenderTransformUISpaceMatrix : UIRenderTransform.RenderTransformMatrix;
            Matrix own = Matrix.CreateTranslation(-position) * renderMatrix * Matrix.CreateTranslation(position);
            UIControl parent = ParentControl;
            return parent == null ? own : own * parent.RenderChain(uiSpace);
        }
        #endregion

        #region Style
        private void StyleSelectorProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (appliedTheme != null)
            {
                UpdateStyle(appliedTheme, false);
            }
        }

        /// <summary>
        /// Takes the theme's style for this control's type and variant as its Template; the
        /// properties not set on the control then read that style. With applyToChildren the whole
        /// subtree follows.
        /// </summary>
        public virtual void UpdateStyle(ObjectHandle<UITheme> currentTheme, bool applyToChildren)
        {
            appliedTheme = currentTheme;
            if (currentTheme != null && currentTheme.ReferenceIsValid)
            {
                ObjectHandle<UIControlStyle> style = currentTheme.Ref.GetStyle(UIStyleType, UIStyleVariant);
                ObjectHandle oldStyleHandle = UIStyleProperty.Value;
                BaseObject oldStyle = oldStyleHandle != null && oldStyleHandle.ReferenceIsValid ? oldStyleHandle.BaseRef as BaseObject : null;
                BaseObject newStyle = style != null && style.ReferenceIsValid ? style.Ref : null;
                if (!ReferenceEquals(oldStyle, newStyle))
                {
                    UIStyleProperty.Value = style;
                    // The control holds its own handle to the style: the theme's handle is shared by
                    // every control of that style, and unloading a control disposes its Template.
                    Template = newStyle == null ? null : systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset((ISerializableReferenceAsset)newStyle);
                }
            }

            if (applyToChildren)
            {
                foreach (UIControl child in Children)
                {
                    child.UpdateStyle(currentTheme, true);
                }
            }
        }
        #endregion

        #region Update and transitions
        public virtual void Update(GameTime time)
        {
            lifetime += (float)time.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].Update(time);
            }
        }

        /// <summary>
        /// Called on a screen's controls when it is opened with an intent. A data context set on
        /// the control itself (not inherited) that takes transition events hears it too.
        /// </summary>
        public virtual void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            if (DataContextProperty.ValueSourceType == Property.ValueSource.Local && DataContext is ITransitionEventDataContext context)
            {
                context.TransitionedToWithIntent(intent, screenManager);
            }
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].TransitionedToWithIntent(intent, screenManager);
            }
        }

        /// <summary>
        /// Called on the screen's controls when a screen it opened closes; the intent is null when
        /// that screen closed without returning one. A model that closes its own screen on the
        /// return unloads the controls, which then hear no more of it.
        /// </summary>
        public virtual void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if (DataContextProperty.ValueSourceType == Property.ValueSource.Local && DataContext is ITransitionEventDataContext context)
            {
                context.TransitionReturnedWithIntentResult(intent);
            }
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i]?.TransitionReturnedWithIntentResult(intent);
            }
        }
        #endregion

        #region Input
        public bool IsTouchOverById(int pressId)
        {
            return touchesOver.Contains(pressId);
        }

        /// <summary>
        /// Gives the presses to the children first, topmost (last added) first, each with the
        /// press location made relative to that child; then works out which presses are over this
        /// control. The first control found under a press claims it in directlyOverFound. When
        /// the first press leaves the control, ResetInputState runs before the children take the
        /// presses, so a child lying outside this control keeps a press it takes there.
        /// </summary>
        public virtual void HandleInput(IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, float deltaSeconds, RectangleFloat clippedInputRegion, ref Dictionary<int, bool> directlyOverFound)
        {
            bool visible = IsActuallyVisible;
            Matrix toLocal = AbsoluteInvertedTransform;
            if (IsMouseOver && gatheredPresses.Count > 0 && !IsPressOver(gatheredPresses[0], visible, toLocal, clippedInputRegion))
            {
                ResetInputState();
            }

            if (SendInputToChildren)
            {
                RectangleFloat childClip = clippedInputRegion;
                if (ClipInputToChildren)
                {
                    childClip = RectangleFloat.Intersect(clippedInputRegion, new RectangleFloat(ActualX, ActualY, ActualWidth, ActualHeight));
                }
                for (int i = Children.Count - 1; i >= 0; i--)
                {
                    UIControl child = Children[i];
                    if (child == null || !child.IsVisible)
                    {
                        continue;
                    }
                    Matrix toChild = child.AbsoluteInvertedTransform;
                    childPresses.Clear();
                    for (int p = 0; p < gatheredPresses.Count; p++)
                    {
                        ScreenPressIdLocation press = gatheredPresses[p];
                        press.RelativeToUIPressLocation = Vector2.Transform(press.RelativeToRootUIPressLocation, toChild);
                        childPresses.Add(press);
                    }
                    child.HandleInput(input, childPresses, deltaSeconds, childClip, ref directlyOverFound);
                }
            }

            touchesOver.Clear();
            IsMouseOver = false;
            IsMouseDirectlyOver = false;
            for (int p = 0; p < gatheredPresses.Count; p++)
            {
                ScreenPressIdLocation press = gatheredPresses[p];
                if (!IsPressOver(press, visible, toLocal, clippedInputRegion))
                {
                    continue;
                }
                touchesOver.Add(press.PressId);
                directlyOverFound.TryGetValue(press.PressId, out bool alreadyFound);
                if (!alreadyFound)
                {
                    directlyOverFound[press.PressId] = true;
                }
                if (p == 0)
                {
                    IsMouseOver = true;
                    IsMouseDirectlyOver = !alreadyFound;
                }
            }
        }

        private bool IsPressOver(ScreenPressIdLocation press, bool visible, Matrix toLocal, RectangleFloat clippedInputRegion)
        {
            Vector2 local = Vector2.Transform(press.RelativeToRootUIPressLocation, toLocal);
            return visible && local.X >= 0 && local.Y >= 0 && local.X <= ActualWidth && local.Y <= ActualHeight
                && clippedInputRegion.Contains(press.RelativeToRootUIPressLocation);
        }

        /// <summary>
        /// Clears press tracking; runs when a press leaves the control, and is passed down to the
        /// children.
        /// </summary>
        public virtual void ResetInputState()
        {
            IsMouseOver = false;
            IsMouseDirectlyOver = false;
            touchesOver.Clear();
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].ResetInputState();
            }
        }
        #endregion

        #region Rendering
        private void BackgroundSkinProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            backgroundDirty = true;
        }

        /// <summary>
        /// Adds this control's draw commands, then its children's in order (later children draw
        /// above), then runs PostCalculateTextureRenderQuads over them all. A control that closes
        /// its screen while drawing (a game crash in the level editor) unloads the children below.
        /// </summary>
        public void CalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i]?.CalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);
            }
            PostCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);
        }

        /// <summary>
        /// Draws the background skin stretched over the control, tinted by BackgroundSkinColor;
        /// the quads are rebuilt only when the skin or the size changes.
        /// </summary>
        protected virtual void HandleCalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            ObjectHandle<SkinLayoutElement> skin = BackgroundSkin;
            if (skin == null || !skin.ReferenceIsValid)
            {
                return;
            }

            Vector2 size = new Vector2(ActualWidth, ActualHeight);
            if (forceRecalculation || backgroundDirty || size != backgroundBuiltSize)
            {
                RebuildBackground(skin.Ref, size, currentControlDepth);
            }

            if (!IsActuallyVisible)
            {
                return;
            }

            Matrix absolute = AbsoluteTransform * world;
            Vector4 color = BackgroundSkinColor.ToVector4();
            for (int i = 0; i < backgroundDraws.Count; i++)
            {
                DrawCommandIndexedPrimitives draw = backgroundDraws[i];
                draw.CanBeFrustrumCulled = false;
                draw.MaterialPropertyBlocks[0].Ref.MaterialProperties["World"].BaseValue = absolute;
                draw.MaterialPropertyBlocks[0].Ref.MaterialProperties["DiffuseColor"].BaseValue = color;
                draw.SpriteRenderDepth = currentControlDepth++;
                drawCommands.Add(draw);
            }
        }

        /// <summary>
        /// Runs after the children have added their draw commands (a scroll panel clips them here).
        /// The base control has nothing to add at that point.
        /// </summary>
        protected virtual void PostCalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
        }

        /// <summary>
        /// One draw command per texture used by the skin, each holding a triangle list of its
        /// quads in control-local coordinates (Y negated for world space).
        /// </summary>
        private void RebuildBackground(SkinLayoutElement skin, Vector2 size, int currentControlDepth)
        {
            ReturnBackgroundDraws();
            backgroundDirty = false;
            backgroundBuiltSize = size;

            backgroundQuads.Clear();
            List<UITextureRenderQuad> quads = backgroundQuads;
            int depth = currentControlDepth;
            skin.CalculateRenderPoints(Vector2.Zero, size, Vector2.Zero, lifetime, ref depth, ref quads);

            if (backgroundShader == null)
            {
                backgroundShader = systemProvider.GetSystem<IAssetCacheSystem>().LoadObject<Shader>(2UL);
            }

            IGraphicsSystem graphics = systemProvider.GetSystem<IGraphicsSystem>();
            NativeAssetFactory factory = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>();
            ulong runtimeId = systemProvider.GetSystem<IEngineSystem>().Engine.RuntimeInstanceId;

            List<ObjectHandle<STexture>> textures = new List<ObjectHandle<STexture>>();
            for (int i = 0; i < quads.Count; i++)
            {
                if (quads[i].Texture != null && quads[i].Texture.ReferenceIsValid && !textures.Exists(t => ReferenceEquals(t.Ref, quads[i].Texture.Ref)))
                {
                    textures.Add(quads[i].Texture);
                }
            }

            foreach (ObjectHandle<STexture> texture in textures)
            {
                List<VertexPositionColorTexture> vertices = new List<VertexPositionColorTexture>();
                List<Int16> indices = new List<Int16>();
                float textureWidth = texture.Ref.Width;
                float textureHeight = texture.Ref.Height;
                foreach (UITextureRenderQuad quad in quads)
                {
                    if (quad.Texture == null || !ReferenceEquals(quad.Texture.Ref, texture.Ref))
                    {
                        continue;
                    }
                    float u0 = quad.SrcX / textureWidth;
                    float v0 = quad.SrcY / textureHeight;
                    float u1 = (quad.SrcX + quad.SrcWidth) / textureWidth;
                    float v1 = (quad.SrcY + quad.SrcHeight) / textureHeight;
                    Int16 first = (Int16)vertices.Count;
                    vertices.Add(new VertexPositionColorTexture(new Vector3(quad.DestX, -quad.DestY - quad.DestHeight, 0.0f), Color.White, new Vector2(u0, v1)));
                    vertices.Add(new VertexPositionColorTexture(new Vector3(quad.DestX, -quad.DestY, 0.0f), Color.White, new Vector2(u0, v0)));
                    vertices.Add(new VertexPositionColorTexture(new Vector3(quad.DestX + quad.DestWidth, -quad.DestY - quad.DestHeight, 0.0f), Color.White, new Vector2(u1, v1)));
                    vertices.Add(new VertexPositionColorTexture(new Vector3(quad.DestX + quad.DestWidth, -quad.DestY, 0.0f), Color.White, new Vector2(u1, v0)));
                    indices.Add(first);
                    indices.Add((Int16)(first + 1));
                    indices.Add((Int16)(first + 2));
                    indices.Add((Int16)(first + 2));
                    indices.Add((Int16)(first + 1));
                    indices.Add((Int16)(first + 3));
                }

                VertexBuffer vertexBuffer = factory.CreateVertexBuffer(vertices.ToArray(), vertices.Count, BufferUsage.None);
                IndexBuffer indexBuffer = factory.CreateIndexBuffer<Int16>(indices.ToArray(), IndexElementSize.SixteenBits, indices.Count, BufferUsage.None);

                DrawCommandIndexedPrimitives draw = graphics.GetDrawCommandPool().GetDrawCommandFromPool<DrawCommandIndexedPrimitives>();
                MaterialPropertyBlock block = new MaterialPropertyBlock(systemProvider);
                block.AddMaterialProperty(new MaterialPropertyMatrix("World", Matrix.Identity));
                block.AddMaterialProperty(new MaterialPropertyVector4("DiffuseColor", BackgroundSkinColor.ToVector4()));
                block.AddMaterialProperty(new MaterialPropertyVector4("UVFlip", Shader.UV_FLIP_DEFAULT));
                draw.AddMaterialPropertyBlock(new ObjectHandle<MaterialPropertyBlock>(block));
                draw.MaterialPropertyBlocks[0].Ref.SetTexture(texture, 0);
                draw.Setup(backgroundShader, DrawCommandBase.BlendState.AlphaBlend, DrawCommandBase.DepthBuffer.DepthRead, vertexBuffer, indexBuffer, PrimitiveType.TriangleList, 0, 0, indices.Count / 3, runtimeId, SerializedAssetId);
                draw.SortType = DrawCommandBase.DrawCommandSortType.SpriteOrderBased;
                backgroundDraws.Add(draw);
            }
        }

        private void ReturnBackgroundDraws()
        {
            if (backgroundDraws.Count == 0)
            {
                return;
            }
            DrawCommandPool pool = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool();
            for (int i = 0; i < backgroundDraws.Count; i++)
            {
                backgroundDraws[i].DisposeBuffers();
                pool.ReturnDrawCommandToPool(backgroundDraws[i]);
            }
            backgroundDraws.Clear();
        }
        #endregion

        #region Asset life cycle
        /// <summary>
        /// A control is unloaded together with its children and its render transform.
        /// </summary>
        public override void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
            base.AssembleUnloadGroup(allToUnload);
            allToUnload.Add(UIRenderTransform);
            foreach (UIControl child in Children)
            {
                if (child != null)
                {
                    allToUnload.Add(child);
                }
            }
        }

        public override void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            base.RetrieveAllHandles(allHandlesOwned);
            allHandlesOwned.AddRange(Children.ListOfHandles);
            if (backgroundShader != null)
            {
                allHandlesOwned.Add(backgroundShader);
            }
        }

        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();

            XProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            YProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            PositionXTypeProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            PositionYTypeProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            WidthProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            HeightProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            WidthTypeProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            HeightTypeProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            HorizontalAlignmentProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            VerticalAlignmentProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            PaddingProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            PaddingTypeProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            MarginProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            MarginTypeProperty.BasePropertyChanged -= LayoutProperty_BasePropertyChanged;
            BackgroundSkinProperty.BasePropertyChanged -= BackgroundSkinProperty_BasePropertyChanged;
            UIStyleTypeProperty.BasePropertyChanged -= StyleSelectorProperty_BasePropertyChanged;
            UIStyleVariantProperty.BasePropertyChanged -= StyleSelectorProperty_BasePropertyChanged;
            ItemsSourceProperty.BasePropertyChanged -= ItemsSourceProperty_BasePropertyChanged;
            ItemsSourceTemplateProperty.BasePropertyChanged -= ItemsSourceProperty_BasePropertyChanged;

            if (subscribedItemsSource != null)
            {
                subscribedItemsSource.OnCollectionModified -= ItemsSource_OnCollectionModified;
                subscribedItemsSource = null;
            }
            ReturnBackgroundDraws();
        }
        #endregion
    }
}
