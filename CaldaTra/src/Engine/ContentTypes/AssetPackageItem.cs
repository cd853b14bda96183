namespace CaldaTra.Engine.ContentTypes;

using System;
using System.Collections.Generic;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

/// <summary>
/// Serializable object which represents a subsection of the complete game data (specifically readable-only content like sprites and materials).
/// These containers provide the means of cross-game binary data compatibility in content deployment, where an entity template can be spliced in
/// to another game (or a separate asset pack, in a dlc-like manner).
/// </summary>
public class AssetPackageItem : BaseObject
{
    /// <summary>
    /// Property name strings act as lookup keys in the property system; renaming them can break
    /// stored packages.
    /// </summary>
    public const string PropertyNameRootItem = "AssetPackageRootItem";
    private PropertyMetadata<ObjectHandle> RootItemMetadata;
    private Property<ObjectHandle> RootItemProperty;

    public const string PropertyNameSupportingItems = "AssetPackageSupportingItems";
    private PropertyMetadata<List<ObjectHandle>> SupportingItemsMetadata;
    private Property<List<ObjectHandle>> SupportingItemsProperty;

    public const string PropertyNameIdentifiers = "AssetPackageIdentifiers";
    private PropertyMetadata<Dictionary<string, object>> IdentifiersMetadata;
    private Property<Dictionary<string, object>> IdentifiersProperty;

    public const string PropertyNameAssetPackageTypeGroupings = "AssetPackageItem_AssetPackageTypeGroupings";
    private PropertyMetadata<HashSet<string>> AssetPackageTypeGroupingsMetadata;
    private Property<HashSet<string>> AssetPackageTypeGroupingsProperty;

    public const string PropertyNameAssetPackageType = "AssetPackageItem_AssetPackageType";
    private PropertyMetadata<PackageType> AssetPackageTypeMetadata;
    private Property<PackageType> AssetPackageTypeProperty;

    /// <summary>
    /// Handle to the main asset this package exists to carry; set by the second constructor.
    /// </summary>
    public ObjectHandle RootItem
    {
        get => RootItemProperty.Value;
        set => RootItemProperty.Value = value;
    }

    /// <summary>
    /// A list of all additional assets which are required by the <see cref="RootItem"/> in order for the <see cref="RootItem"/> to be fully loadable and/or functional.
    /// </summary>
    public List<ObjectHandle> SupportingItems
    {
        get => SupportingItemsProperty.Value;
        set => SupportingItemsProperty.Value = value;
    }

    /// <summary>
    /// Named key-value pairs to easily determine the type, purpose, and any metadata about the items contained in this asset pack.
    /// Examples: "isVertical"  --> false, "isTouchLayout" --> "true"
    /// </summary>
    public Dictionary<string, object> Identifiers
    {
        get => IdentifiersProperty.Value;
        set => IdentifiersProperty.Value = value;
    }

    /// <summary>
    /// Free-form grouping labels; a HashSet silently drops duplicates.
    /// </summary>
    public HashSet<string> AssetPackageTypeGroupings
    {
        get => AssetPackageTypeGroupingsProperty.Value;
        set => AssetPackageTypeGroupingsProperty.Value = value;
    }

    /// <summary>
    /// Defaults to Unknown through the property's default value.
    /// </summary>
    public PackageType AssetPackageType
    {
        get => AssetPackageTypeProperty.Value;
        set => AssetPackageTypeProperty.Value = value;
    }

    public AssetPackageItem(ISystemProvider systemProvider)
        : base(systemProvider)
    {

    }

    /// <summary>
    /// base(systemProvider) has to initialize properties before RootItem is assigned, as the setter
    /// writes through RootItemProperty.
    /// </summary>
    public AssetPackageItem(ObjectHandle rootItem, ISystemProvider systemProvider)
        : base(systemProvider)
    {
        RootItem = rootItem;
    }

    /// <inheritdoc />
    public override void InitializeProperties()
    {
        // Each GetProperty call must follow its CreateProperty, and the collections are assigned
        // only after their property exists, otherwise the setters would dereference a null
        // property.
        base.InitializeProperties();

        RootItemMetadata = CreateProperty<ObjectHandle>(PropertyNameRootItem, "category", "description", true, string.Empty, null);
        RootItemProperty = GetProperty<ObjectHandle>(RootItemMetadata);

        SupportingItemsMetadata = CreateProperty<List<ObjectHandle>>(PropertyNameSupportingItems, "category", "description", true, string.Empty, null);
        SupportingItemsProperty = GetProperty<List<ObjectHandle>>(SupportingItemsMetadata);
        // Starts empty rather than null so callers can add without checking.
        SupportingItems = new List<ObjectHandle>();

        IdentifiersMetadata = CreateProperty<Dictionary<string, object>>(PropertyNameIdentifiers, "category", "description", true, string.Empty, null);
        IdentifiersProperty = GetProperty<Dictionary<string, object>>(IdentifiersMetadata);


        AssetPackageTypeGroupingsMetadata = CreateProperty<HashSet<string>>(PropertyNameAssetPackageTypeGroupings, "category", "description", true, string.Empty, null);
        AssetPackageTypeGroupingsProperty = GetProperty<HashSet<string>>(AssetPackageTypeGroupingsMetadata);

        AssetPackageTypeMetadata = CreateProperty<PackageType>(PropertyNameAssetPackageType, "category", "description", true, string.Empty, PackageType.Unknown);
        AssetPackageTypeProperty = GetProperty<PackageType>(AssetPackageTypeMetadata);


        // Assigned after all properties are created; before this they hold the null default.
        Identifiers = new Dictionary<string, object>();
        AssetPackageTypeGroupings = new HashSet<string>();
    }

    /// <summary>
    /// New members should be appended so existing stored values keep their meaning.
    /// </summary>
    public enum PackageType
    {
        Unknown,
        GameTemplate,
        EntityTemplate,

        // The other version's names: the game template builder's packages, and the packs of
        // object templates offered when adding an object.
        Template = GameTemplate,
        StarterAssetPack = EntityTemplate,
    }
}
