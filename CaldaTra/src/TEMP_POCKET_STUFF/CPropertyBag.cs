/*
 * Holds three string-to-string dictionaries as engine properties of a component: display names,
 * tool tips and editor categories. InitializeProperties creates metadata for each dictionary under
 * a fixed constant name, gets the matching property handle, then stores a new empty dictionary
 * through the public accessor. The accessors only read and write through those handles, so they
 * can be used only after InitializeProperties has run.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF;

// represents a bag of properties. usual flags which can be set in C#, but also within an editor for custom properties (scripts)
public class CPropertyBag : ComponentBase
{
    // language name for given property. allows renaming of any property
    public const string PropertyNameFriendlyNameMapping = "CPropertyBag_FriendlyNameMapping";
    /// <summary>
    /// Metadata and handle pair, both assigned in InitializeProperties; the handle holds the live
    /// dictionary.
    /// </summary>
    private PropertyMetadata<Dictionary<string, string>> FriendlyNameMappingMetadata;
    private Property<Dictionary<string, string>> FriendlyNameMappingProperty;
    /// <summary>
    /// Reads and writes go through FriendlyNameMappingProperty, so this throws
    /// NullReferenceException until InitializeProperties has set the handle.
    /// </summary>
    public Dictionary<string, string> FriendlyNameMapping { get { return FriendlyNameMappingProperty.Value; } set { FriendlyNameMappingProperty.Value = value; } }

    // tool tip displayed on mouse hover for given property
    public const string PropertyNameToolTipMapping = "CPropertyBag_ToolTipMapping";
    private PropertyMetadata<Dictionary<string, string>> ToolTipMappingMetadata;
    private Property<Dictionary<string, string>> ToolTipMappingProperty;
    public Dictionary<string, string> ToolTipMapping { get { return ToolTipMappingProperty.Value; } set { ToolTipMappingProperty.Value = value; } }

    // maps a property name to a category within the editor UI
    public const string PropertyNamePropertyCategory = "CPropertyBag_PropertyCategory";
    private PropertyMetadata<Dictionary<string, string>> PropertyCategoryMetaData;
    private Property<Dictionary<string, string>> propertyCategoryProperty;
    public Dictionary<string, string> PropertyCategory { get { return propertyCategoryProperty.Value; } set { propertyCategoryProperty.Value = value; } }

    // declare custom categories
    public const string physicsPropertyCategoryName = "CPropBagCategory_physics";
    public const string soundPropertyCategoryName = "CPropBagCategory_sound";

    /// <summary>
    /// The system provider is passed straight to ComponentBase.
    /// </summary>
    public CPropertyBag(Engine.Systems.ISystemProvider systemProvider) : base(systemProvider) { }

    public override void InitializeProperties()
    {
        base.InitializeProperties();

        // Each dictionary follows the same three steps: create metadata under its constant name,
        // get its handle, then assign a value.
        FriendlyNameMappingMetadata = this.CreateProperty<Dictionary<string, string>>(PropertyNameFriendlyNameMapping, "category", "description", true, string.Empty, null);
        FriendlyNameMappingProperty = this.GetProperty(FriendlyNameMappingMetadata, false);
        // This assignment goes through the accessor, so it must come after GetProperty; each
        // instance gets its own empty dictionary.
        FriendlyNameMapping = new Dictionary<string, string>();

        ToolTipMappingMetadata = this.CreateProperty<Dictionary<string, string>>(PropertyNameToolTipMapping, "category", "description", true, string.Empty, null);
        ToolTipMappingProperty = this.GetProperty(ToolTipMappingMetadata, false);
        ToolTipMapping = new Dictionary<string, string>();

        PropertyCategoryMetaData = this.CreateProperty<Dictionary<string, string>>(PropertyNamePropertyCategory, "category", "description", true, string.Empty, null);
        propertyCategoryProperty = this.GetProperty(PropertyCategoryMetaData, false);
        // Same order as above: PropertyCategory is only usable once propertyCategoryProperty is
        // set.
        PropertyCategory = new Dictionary<string, string>();
    }
}
