/*
 * Adapts a boolean engine property for binding in the template editor. BoolPropertyOnModel reads
 * and writes the wrapped Property<bool> directly, so each edit lands on the engine value at once
 * and raises a change notification under that accessor's name.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class EditableBoolPropertyModel : EditablePropertyModel
    {
        Property<bool> wrappedProperty;

        public bool BoolPropertyOnModel
        {
            get
            {
                return wrappedProperty.Value;
            }
            set
            {
                wrappedProperty.Value = value;
                NotifyPropertyChange("BoolPropertyOnModel");
            }
        }
        public EditableBoolPropertyModel(Property<bool> prop, ISystemProvider loadedGameEngine, string friendlyName, string toolTip, ISystemProvider systemProvider) : base(loadedGameEngine, systemProvider)
        {
            wrappedProperty = prop;
            PropertyFriendlyName = friendlyName;
            PropertyToolTip = toolTip;
            // The bound name comes from the property's own metadata, while the friendly name and
            // tooltip are the display strings handed in by the caller.
            PropertyName = prop.BaseMetadata.Name;
        }
    }
}
