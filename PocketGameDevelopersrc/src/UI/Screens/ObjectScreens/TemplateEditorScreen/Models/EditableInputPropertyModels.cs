/*
 * Three thin editor models bind an int, a float or a string engine property to the UI. Each value
 * setter writes straight into the wrapped property and then raises its change event. Each
 * constructor copies the label, the tooltip and the property's metadata name into the shared base
 * fields.
 */
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class EditableIntPropertyModel : EditablePropertyModel
    {
        Property<int> wrappedProperty;
        /// <summary>
        /// The getter reads the wrapped property on every call, so changes made elsewhere show on
        /// the next read, though only this setter raises the change event.
        /// </summary>
        public int IntValue { get { return wrappedProperty.Value; } set { wrappedProperty.Value = value; NotifyPropertyChange(nameof(IntValue)); } }

        public EditableIntPropertyModel(Property<int> prop, ISystemProvider loadedGameEngine, string friendlyName, string toolTip, ISystemProvider systemProvider) : base(loadedGameEngine, systemProvider)
        {
            wrappedProperty = prop;
            PropertyFriendlyName = friendlyName;
            PropertyToolTip = toolTip;
            // PropertyName comes from the property's own metadata, while the shown label is
            // whatever friendlyName was passed.
            PropertyName = prop.BaseMetadata.Name;
        }
    }

    public class EditableFloatPropertyModel : EditablePropertyModel
    {
        Property<float> wrappedProperty;
        public float FloatValue { get { return wrappedProperty.Value; } set { wrappedProperty.Value = value; NotifyPropertyChange(nameof(FloatValue)); } }

        /// <summary>
        /// This public value defaults to 0.1 and is replaced by setTickCount; changing it raises no
        /// change event.
        /// </summary>
        public float tickCount = .1f;

        public EditableFloatPropertyModel(Property<float> prop, ISystemProvider loadedGameEngine, string friendlyName, string toolTip, ISystemProvider systemProvider) : base(loadedGameEngine, systemProvider)
        {
            wrappedProperty = prop;
            PropertyFriendlyName = friendlyName;
            PropertyToolTip = toolTip;
            PropertyName = prop.BaseMetadata.Name;
        }
        public void setTickCount(float tick)
        {
            this.tickCount = tick;
        }
    }

    public class EditableStringPropertyModel : EditablePropertyModel
    {
        Property<string> wrappedProperty;
        public string StringValue { get { return wrappedProperty.Value; } set { wrappedProperty.Value = value; NotifyPropertyChange(nameof(StringValue)); } }

        public EditableStringPropertyModel(Property<string> prop, ISystemProvider loadedGameEngine, string friendlyName, string toolTip, ISystemProvider systemProvider) : base(loadedGameEngine, systemProvider)
        {
            wrappedProperty = prop;
            PropertyFriendlyName = friendlyName;
            PropertyToolTip = toolTip;
            PropertyName = prop.BaseMetadata.Name;
        }
    }
}
